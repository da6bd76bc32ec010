/*
 * Fetches quotes for many symbols with a single HTTP GET and offers each as a Security. Symbols
 * only wraps the array in a YahooQuery. QueryAsync joins the symbols into the URL, passes that
 * through Global.MapUrl, downloads and parses the JSON, and turns each object under
 * quoteResponse.result into a Security. Security copies the JSON fields named by Field into a map
 * that its typed properties read, giving null for any field not sent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using vStock.Common.Services;

namespace vStock.Common.Utils
{
    /// <summary>
    /// Client of the quote API: one GET of /v7/finance/quote?symbols=A,B for the whole list, each
    /// result read under the keys the Field enum names (camelCase).
    /// </summary>
    public static class YahooService
    {
        /// <summary>
        /// Makes no request; the array is kept by reference, so changing it before QueryAsync
        /// changes the query.
        /// </summary>
        public static YahooQuery Symbols(params string[] symbols)
        {
            return new YahooQuery(symbols);
        }
    }

    public class YahooQuery
    {
        private readonly string[] symbols;

        public YahooQuery(string[] symbols)
        {
            this.symbols = symbols;
        }

        /// <summary>
        /// The securities the service knows, keyed by the symbol it returns; unknown symbols are
        /// simply absent. An HTTP error throws.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, Security>> QueryAsync()
        {
            // A new client is made on each call; a reply slower than 15 seconds makes
            // GetStringAsync throw TaskCanceledException.
            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);
            // Symbols("AAPL", "MSFT") gives ...quote?symbols=AAPL,MSFT before Global.MapUrl.
            string webRequestString = Global.MapUrl("https://query1.finance.yahoo.com/v7/finance/quote?symbols=" + string.Join(",", symbols));

            // A reply without quoteResponse or result makes the indexer chain reach null and
            // throw.
            JObject j = JObject.Parse(await http.GetStringAsync(webRequestString));
            // Keys ignore case, so "aapl" finds "AAPL"; a repeated symbol overwrites the earlier
            // entry instead of throwing.
            Dictionary<string, Security> result = new Dictionary<string, Security>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject quote in j["quoteResponse"]["result"])
            {
                Security security = new Security(quote);
                if (security.Symbol != null)
                    result[security.Symbol] = security;
            }
            return result;
        }
    }

    /// <summary>
    /// One quote of the API; a value the service did not send is null.
    /// </summary>
    public class Security
    {
        private readonly Dictionary<Field, JToken> fields = new Dictionary<Field, JToken>();

        public Security(JObject quote)
        {
            // The key is the Field name with its first letter lowered, so RegularMarketPrice reads
            // regularMarketPrice; absent keys and JSON nulls both stay out of the map.
            foreach (Field field in Enum.GetValues(typeof(Field)))
            {
                string name = field.ToString();
                JToken value = quote[char.ToLowerInvariant(name[0]) + name.Substring(1)];
                if (value != null && value.Type != JTokenType.Null)
                    fields[field] = value;
            }
        }

        /// <summary>
        /// An absent field gives null rather than a default; a present one is converted by ToObject
        /// to the requested double or long.
        /// </summary>
        private T? Get<T>(Field field) where T : struct
        {
            return fields.TryGetValue(field, out JToken value) ? value.ToObject<T>() : (T?)null;
        }

        /// <summary>
        /// Cast to string here, since Get only takes value types.
        /// </summary>
        public string Symbol { get { return fields.TryGetValue(Field.Symbol, out JToken value) ? (string)value : null; } }
        public double? RegularMarketPrice { get { return Get<double>(Field.RegularMarketPrice); } }
        public double? RegularMarketChange { get { return Get<double>(Field.RegularMarketChange); } }
        public double? RegularMarketChangePercent { get { return Get<double>(Field.RegularMarketChangePercent); } }
        public double? RegularMarketPreviousClose { get { return Get<double>(Field.RegularMarketPreviousClose); } }
        public double? RegularMarketOpen { get { return Get<double>(Field.RegularMarketOpen); } }
        public double? RegularMarketDayLow { get { return Get<double>(Field.RegularMarketDayLow); } }
        public double? RegularMarketDayHigh { get { return Get<double>(Field.RegularMarketDayHigh); } }
        public long? RegularMarketVolume { get { return Get<long>(Field.RegularMarketVolume); } }
        public long? MarketCap { get { return Get<long>(Field.MarketCap); } }
        public double? TrailingPE { get { return Get<double>(Field.TrailingPE); } }
        public long? SharesOutstanding { get { return Get<long>(Field.SharesOutstanding); } }
        public double? FiftyTwoWeekHighChangePercent { get { return Get<double>(Field.FiftyTwoWeekHighChangePercent); } }
    }
}

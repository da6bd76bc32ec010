// Stand-in for the Yahoo Finance APIs and feeds: the quote API /v7/finance/quote?symbols=A,B
// (query1.finance.yahoo.com), the symbol autocomplete /v6/finance/autocomplete?query= (yfapi.net)
// and the RSS headlines /rss/headline?s=SYM (finance.yahoo.com and its regional hosts; a host
// "xx.finance.yahoo.com" gives the items in language xx, any other host those in English).
using System.Net;
using System.Text.Json.Nodes;

namespace FinanceServer
{
    public static class YahooApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/v7/finance/quote", (string symbols) =>
            {
                var result = new JsonArray();
                foreach (var s in symbols.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    if (FinanceData.Current.Find(s) is Instrument i)
                        result.Add(Quote(i));
                return Results.Text(new JsonObject { ["quoteResponse"] = new JsonObject { ["result"] = result, ["error"] = null } }.ToJsonString(), "application/json");
            });
            app.MapGet("/{host}/v6/finance/autocomplete", (string query) =>
            {
                var found = new JsonArray();
                foreach (var i in FinanceData.Current.Instruments.Where(i => !string.IsNullOrWhiteSpace(query)
                    && (i.Symbol.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase) || i.Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase))))
                    found.Add(new JsonObject
                    {
                        ["symbol"] = i.Symbol, ["name"] = i.Name, ["exch"] = i.Exchange, ["exchDisp"] = i.Exchange,
                        ["type"] = i.Type == "EQUITY" ? "S" : "I", ["typeDisp"] = i.Type == "EQUITY" ? "Equity" : "Index",
                    });
                return Results.Text(new JsonObject { ["ResultSet"] = new JsonObject { ["Query"] = query ?? "", ["Result"] = found } }.ToJsonString(), "application/json");
            });
            app.MapGet("/{host}/rss/headline", (string host, string s) =>
            {
                var first = host.Split('.')[0];
                var lang = host.EndsWith("finance.yahoo.com") && first.Length == 2 && first != "uk" ? first : "en";
                var items = FinanceData.Current.News.Where(n => n.Lang == lang && n.Symbols.Contains(s, StringComparer.OrdinalIgnoreCase))
                    .OrderByDescending(n => n.Date)
                    .Select(n => "<item><title>" + WebUtility.HtmlEncode(n.Title) + "</title><link>" + WebUtility.HtmlEncode(n.Link) + "</link><description>"
                        + WebUtility.HtmlEncode(n.Description) + "</description><guid isPermaLink=false>" + WebUtility.HtmlEncode(n.Link) + "</guid><pubDate>"
                        + n.Date.ToString("r") + "</pubDate></item>\n");
                // As the feed has it: the guid attribute is unquoted, which the app quotes before parsing.
                return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>Yahoo! Finance: " + WebUtility.HtmlEncode(s)
                    + " News</title><link>https://" + host + "/quote/" + WebUtility.HtmlEncode(s) + "</link><description>Latest Financial News for "
                    + WebUtility.HtmlEncode(s) + "</description><language>" + lang + "</language>\n" + string.Concat(items) + "</channel></rss>", "application/rss+xml");
            });
        }

        /// <summary>One result of the quote API, with the fields the app reads; ChangePercent values are percentages.</summary>
        static JsonObject Quote(Instrument i)
        {
            var b = i.Last;
            var q = new JsonObject
            {
                ["symbol"] = i.Symbol, ["regularMarketPrice"] = b.Close, ["regularMarketChange"] = i.Change, ["regularMarketChangePercent"] = i.ChangePercent,
                ["regularMarketPreviousClose"] = i.Previous.Close, ["regularMarketOpen"] = b.Open, ["regularMarketDayLow"] = b.Low,
                ["regularMarketDayHigh"] = b.High, ["regularMarketVolume"] = b.Volume,
                ["fiftyTwoWeekHighChangePercent"] = Math.Round((b.Close - i.High52) / i.High52 * 100, 4),
            };
            if (i.Type == "EQUITY")
            {
                q["marketCap"] = (long?)i.MarketCap;
                q["sharesOutstanding"] = (long?)i.Stat("sharesOutstanding");
                q["trailingPE"] = i.TrailingPE;
            }
            return q;
        }
    }
}

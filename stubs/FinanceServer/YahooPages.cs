// Stand-in for the Yahoo Finance web pages (any *.finance.yahoo.com host): the quote page
// /quote/SYM, the history page /quote/SYM/history?period1=&period2= and the screener pages
// /gainers and /losers. The data sits in a script as the page's stores; numbers are
// {"raw":..,"fmt":..} objects. Pages are padded to PageLength, as the app parses the quote and
// history pages only once it holds one read step (50000 chars) of text.
using System.Text;
using static FinanceServer.Server;

namespace FinanceServer
{
    public static class YahooPages
    {
        const int PageLength = 60000;

        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/quote/{symbol}", (string host, string symbol) =>
            {
                var i = FinanceData.Current.Find(symbol);
                return i == null || !host.EndsWith("finance.yahoo.com") ? NotFound(symbol) : Page(i.Name, "\"QuoteSummaryStore\":{" + QuoteBlocks(i) + "}");
            });
            app.MapGet("/{host}/quote/{symbol}/history", (string host, string symbol, long period1, long period2) =>
            {
                var i = FinanceData.Current.Find(symbol);
                if (i == null || !host.EndsWith("finance.yahoo.com"))
                    return NotFound(symbol);
                // The adjclose value always equals the close here, while Yahoo adjusts it for
                // splits and dividends.
                var rows = i.Bars.Select(b => (b.Time, "{\"date\":" + b.Time + ",\"open\":" + N(b.Open) + ",\"high\":" + N(b.High) + ",\"low\":" + N(b.Low)
                        + ",\"close\":" + N(b.Close) + ",\"volume\":" + b.Volume + ",\"adjclose\":" + N(b.Close) + "}"))
                    .Concat(i.Dividends.Select(d => (Bar.UnixTime(d.Date), "{\"amount\":" + N(d.Amount) + ",\"date\":" + Bar.UnixTime(d.Date)
                        + ",\"type\":\"DIVIDEND\",\"data\":" + N(d.Amount) + "}")))
                    .Where(r => r.Item1 >= period1 && r.Item1 <= period2).OrderByDescending(r => r.Item1).Select(r => r.Item2);
                return Page(i.Name + " history", "\"HistoricalPriceStore\":{\"prices\":[" + string.Join(",", rows)
                    + "],\"isPending\":false,\"firstTradeDate\":" + i.Bars[0].Time + ",\"id\":\"1d\",\"eventsData\":[]}");
            });
            app.MapGet("/{host}/gainers", () => Screener(true));
            app.MapGet("/{host}/losers", () => Screener(false));
        }

        /// <summary>
        /// The blocks as the app's markers need them: each closes at its first "}}", and
        /// calendarEvents is followed at once by summaryDetail. Indices have only summary and price.
        /// </summary>
        static string QuoteBlocks(Instrument i)
        {
            var b = i.Last;
            var blocks = new List<string>();
            if (i.Type == "EQUITY")
            {
                blocks.Add(Block("defaultKeyStatistics", Extra(i.Statistics).Append(R("forwardPE", i.ForwardPE))
                    .Append(R("52WeekChange", Math.Round(b.Close / i.Bars[0].Close - 1, 4)))));
                blocks.Add(Block("financialData", Extra(i.Financial).Prepend(R("currentPrice", b.Close))));
                blocks.Add(Block("calendarEvents", new[] { "\"earnings\":{\"earningsDate\":[" + Date((string)i.Calendar["earningsDate"]) + "]}",
                    "\"dividendDate\":" + Date((string)i.Calendar["dividendDate"]), "\"exDividendDate\":" + Date((string)i.Calendar["exDividendDate"]) }));
            }
            blocks.Add(Block("summaryDetail", new[] { R("previousClose", i.Previous.Close), R("open", b.Open), R("dayLow", b.Low), R("dayHigh", b.High),
                R("volume", b.Volume), R("averageVolume", i.AverageVolume3Month), R("bid", i.Type == "EQUITY" ? i.Bid : null), R("ask", i.Type == "EQUITY" ? i.Ask : null),
                R("trailingPE", i.TrailingPE), R("marketCap", i.MarketCap), R("fiftyTwoWeekLow", i.Low52), R("fiftyTwoWeekHigh", i.High52) }.Concat(Extra(i.Summary))));
            blocks.Add(Block("price", new[] { "\"symbol\":" + Q(i.Symbol), "\"shortName\":" + Q(i.ShortName), "\"longName\":" + Q(i.Name),
                "\"quoteType\":" + Q(i.Type), "\"currency\":" + Q(i.Currency), "\"exchangeName\":" + Q(i.Exchange),
                R("regularMarketPrice", b.Close), R("regularMarketOpen", b.Open), R("regularMarketPreviousClose", i.Previous.Close),
                R("regularMarketDayLow", b.Low), R("regularMarketDayHigh", b.High), R("regularMarketVolume", b.Volume), R("marketCap", i.MarketCap),
                R("averageDailyVolume3Month", i.AverageVolume3Month), R("regularMarketChange", i.Change),
                R("regularMarketChangePercent", i.Change / i.Previous.Close) }));
            return string.Join(",", blocks);
        }

        static IResult Screener(bool gainers)
        {
            var rows = FinanceData.Current.Instruments.Where(i => i.Type == "EQUITY" && (gainers ? i.Change > 0 : i.Change < 0))
                .OrderByDescending(i => gainers ? i.ChangePercent : -i.ChangePercent)
                .Select(i => "{\"symbol\":" + Q(i.Symbol) + ",\"shortName\":" + Q(i.ShortName) + ",\"longName\":" + Q(i.Name) + ",\"quoteType\":\"EQUITY\",\"currency\":"
                    + Q(i.Currency) + ",\"exchange\":" + Q(i.Exchange) + "," + R("regularMarketPrice", i.Last.Close) + "," + R("regularMarketChange", i.Change)
                    + "," + R("regularMarketChangePercent", i.ChangePercent) + "}").ToList();
            return Page(gainers ? "Top gainers" : "Top losers",
                "\"ScreenerResultsStore\":{\"results\":{\"rows\":[" + string.Join(",", rows) + "],\"total\":" + rows.Count + "}}");
        }

        static string Block(string name, IEnumerable<string> members) =>
            "\"" + name + "\":{" + string.Join(",", members.Where(m => m != null)) + "}";

        static string R(string key, decimal? v) =>
            v == null ? null : "\"" + key + "\":{\"raw\":" + N(v.Value) + ",\"fmt\":\"" + v.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\"}";

        static string Date(string ymd) =>
            "{\"raw\":" + Bar.UnixTime(DateTime.Parse(ymd)) + ",\"fmt\":\"" + ymd + "\"}";

        /// <summary>The data's extra fields: numbers as raw objects, dates (text) as date objects.</summary>
        static IEnumerable<string> Extra(System.Text.Json.Nodes.JsonObject o) =>
            o == null ? Enumerable.Empty<string>() : o.Select(p => p.Value.GetValueKind() == System.Text.Json.JsonValueKind.String
                ? "\"" + p.Key + "\":" + Date((string)p.Value) : R(p.Key, (decimal)p.Value));

        static IResult NotFound(string symbol) => Page("Symbol Lookup", null, 404);

        static IResult Page(string title, string store, int status = 200)
        {
            var head = "<!DOCTYPE html><html><head><title>" + System.Net.WebUtility.HtmlEncode(title) + "</title></head><body>";
            var tail = (store == null ? "" : "<script>root.App.main = {\"context\":{\"dispatcher\":{\"stores\":{" + store + "}}}};</script>") + "</body></html>";
            var pad = new string(' ', Math.Max(0, PageLength - head.Length - tail.Length - 7));
            return Results.Content(head + "<!--" + pad + "-->" + tail, "text/html; charset=utf-8", Encoding.UTF8, status);
        }
    }
}

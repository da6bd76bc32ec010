// Stand-in data for the outside finance services (Yahoo Finance pages and APIs, OANDA, the
// BTP-Bund spread page): read from data/*.json. Each instrument and exchange rate gets one bar
// per weekday for "days" weekdays ending on the last weekday up to today: the bars end with the
// closes written in the file, and the earlier ones are drawn backwards from them by a random walk
// seeded from the file, so every answer follows from the files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace FinanceServer
{
    public class Bar
    {
        public DateTime Date { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
        public long Volume { get; set; }
        /// <summary>Unix seconds of the bar: 07:00 UTC of its day, the European open.</summary>
        public long Time => UnixTime(Date);
        public static long UnixTime(DateTime day) => new DateTimeOffset(day.Year, day.Month, day.Day, 7, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
    }

    public class Instrument
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        /// <summary>EQUITY, INDEX or CURRENCY.</summary>
        public string Type { get; set; }
        public string Exchange { get; set; }
        public string Currency { get; set; }
        public int Decimals { get; set; }
        /// <summary>Oldest first; the last one is today's (or the last weekday's).</summary>
        public List<Bar> Bars { get; set; }
        public List<(DateTime Date, decimal Amount)> Dividends { get; set; } = new();
        /// <summary>Extra page fields under their Yahoo key names, per block.</summary>
        public JsonObject Summary { get; set; }
        public JsonObject Statistics { get; set; }
        public JsonObject Financial { get; set; }
        public JsonObject Calendar { get; set; }

        public Bar Last => Bars[^1];
        public Bar Previous => Bars[^2];
        public decimal Change => Last.Close - Previous.Close;
        public decimal ChangePercent => Change / Previous.Close * 100;
        /// <summary>
        /// Low52 and High52 span every bar held, which is the file's "days" weekdays, not the
        /// calendar 52 weeks Yahoo's range covers.
        /// </summary>
        public decimal Low52 => Bars.Min(b => b.Low);
        public decimal High52 => Bars.Max(b => b.High);
        /// <summary>
        /// Bid and ask are fixed at 0.05% below and above the last close, rounded to the
        /// instrument's decimals, rather than quoted on their own as on a real market.
        /// </summary>
        public decimal Bid => Math.Round(Last.Close * 0.9995m, Decimals);
        public decimal Ask => Math.Round(Last.Close * 1.0005m, Decimals);
        public long AverageVolume3Month => (long)Bars.TakeLast(63).Average(b => b.Volume);
        public decimal? Stat(string key) => (decimal?)Statistics?[key];
        public decimal? MarketCap => Stat("sharesOutstanding") * Last.Close;
        public decimal? TrailingPE => Stat("trailingEps") is decimal e && e > 0 ? Math.Round(Last.Close / e, 4) : null;
        public decimal? ForwardPE => Stat("forwardEps") is decimal e && e > 0 ? Math.Round(Last.Close / e, 4) : null;
    }

    public class NewsItem
    {
        public string[] Symbols { get; set; }
        public string Lang { get; set; }
        public DateTime Date { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        /// <summary>The Teleborsa feed section (e.g. banche) the item also shows in, or null.</summary>
        public string Section { get; set; }
        /// <summary>The item's picture, or null.</summary>
        public string Image { get; set; }
    }

    public class YieldsRow
    {
        public DateTime Time { get; set; }
        public decimal Btp3 { get; set; }
        public decimal Bund3 { get; set; }
        public decimal Btp10 { get; set; }
        public decimal Bund10 { get; set; }
        /// <summary>BTP-Bund 10Y spread in basis points.</summary>
        public decimal Spread => (Btp10 - Bund10) * 100;
    }

    public class FinanceData
    {
        public static FinanceData Current { get; set; }

        public List<Instrument> Instruments { get; } = new();
        public List<Instrument> Rates { get; } = new();
        public List<NewsItem> News { get; } = new();
        public List<YieldsRow> Yields { get; } = new();

        public Instrument Find(string symbol) =>
            Instruments.FirstOrDefault(i => string.Equals(i.Symbol, symbol, StringComparison.OrdinalIgnoreCase));

        /// <summary>OANDA's instruments: the pairs it quotes, in its orientation.</summary>
        public List<string> Catalogue { get; } = new();

        /// <summary>A pair of the data, or one of the catalogue computed across the two currencies' USD rates.</summary>
        public Instrument Rate(string pair)
        {
            pair = pair.ToUpperInvariant();
            lock (Rates)
                return Rates.FirstOrDefault(i => i.Symbol == pair) ?? Cross(pair);
        }

        Instrument Cross(string pair)
        {
            if (!Catalogue.Contains(pair))
                return null;
            var a = InUsd(pair.Substring(0, 3));
            var b = InUsd(pair.Substring(4, 3));
            if (a == null || b == null)
                return null;
            // A catalogue pair missing from the data is not quoted but derived by dividing the two
            // currencies' USD bars day by day. The high divides by the other currency's low and
            // the low by its high, so each bar's range still covers its open and close. Volume
            // stays 0, and the result is added to Rates, so later calls find it directly.
            var rate = new Instrument { Symbol = pair, Name = pair, Type = "CURRENCY", Decimals = 5, Bars = a.Zip(b, (x, y) => new Bar
            {
                Date = x.Date, Open = Math.Round(x.Open / y.Open, 5), Close = Math.Round(x.Close / y.Close, 5),
                High = Math.Round(x.High / y.Low, 5), Low = Math.Round(x.Low / y.High, 5),
            }).ToList() };
            Rates.Add(rate);
            return rate;
        }

        /// <summary>The bars of one unit of the currency in USD.</summary>
        List<Bar> InUsd(string currency)
        {
            if (currency == "USD")
                return Rates[0].Bars.Select(x => new Bar { Date = x.Date, Open = 1, High = 1, Low = 1, Close = 1 }).ToList();
            var direct = Rates.FirstOrDefault(i => i.Symbol == currency + "_USD");
            if (direct != null)
                return direct.Bars;
            return Rates.FirstOrDefault(i => i.Symbol == "USD_" + currency)?.Bars.Select(x => new Bar
            {
                Date = x.Date, Open = 1 / x.Open, High = 1 / x.Low, Low = 1 / x.High, Close = 1 / x.Close,
            }).ToList();
        }

        public static FinanceData Load(string folder)
        {
            var data = new FinanceData();
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "instruments.json")));
            int days = (int)root["days"];
            foreach (var n in root["instruments"].AsArray())
                data.Instruments.Add(Read(n, days));
            foreach (var n in root["rates"].AsArray())
                data.Rates.Add(Read(n, days));
            data.Catalogue.AddRange(root["catalogue"].AsArray().Select(c => (string)c));
            foreach (var n in JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "news.json"))).AsArray())
                data.News.Add(new NewsItem
                {
                    Symbols = n["symbols"].AsArray().Select(s => (string)s).ToArray(),
                    Lang = (string)n["lang"],
                    Date = DateTime.Parse((string)n["date"], null, System.Globalization.DateTimeStyles.AdjustToUniversal),
                    Title = (string)n["title"],
                    Description = (string)n["description"],
                    Link = (string)n["link"],
                    Section = (string)n["section"],
                    Image = (string)n["image"],
                });
            foreach (var n in JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "spread.json"))).AsArray())
                data.Yields.Add(new YieldsRow
                {
                    Time = DateTime.Parse((string)n["time"]),
                    Btp3 = (decimal)n["btp3"], Bund3 = (decimal)n["bund3"],
                    Btp10 = (decimal)n["btp10"], Bund10 = (decimal)n["bund10"],
                });
            return data;
        }

        static Instrument Read(JsonNode n, int days)
        {
            DateTime today = DateTime.Today;
            var ins = new Instrument
            {
                Symbol = (string)n["symbol"],
                Name = (string)n["name"] ?? (string)n["symbol"],
                ShortName = (string)n["short"] ?? (string)n["name"],
                Type = (string)n["type"] ?? "CURRENCY",
                Exchange = (string)n["exchange"],
                Currency = (string)n["currency"],
                Decimals = (int?)n["dp"] ?? 2,
                Summary = n["summary"]?.AsObject(),
                Statistics = n["statistics"]?.AsObject(),
                Financial = n["financial"]?.AsObject(),
                Calendar = n["calendar"]?.AsObject(),
            };
            var rnd = new Random((int)n["seed"]);
            double vol = (double)n["vol"];
            long volume = (long?)n["volume"] ?? 0;
            var given = n["closes"].AsArray().Select(c => (decimal)c).ToList();
            var closes = new decimal[days];
            int k = days - given.Count;
            given.CopyTo(closes, k);
            for (int i = k - 1; i >= 0; i--)
                closes[i] = Math.Round(closes[i + 1] / (decimal)(1 + vol * 1.7 * (rnd.NextDouble() * 2 - 1)), ins.Decimals);

            var dates = new DateTime[days];
            for (int i = days - 1; i >= 0; i--)
            {
                var d = i == days - 1 ? today.AddDays(1) : dates[i + 1];
                // Only Saturdays and Sundays are skipped, so public holidays still get a bar,
                // unlike a real exchange calendar.
                do d = d.AddDays(-1); while (d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday);
                dates[i] = d;
            }

            ins.Bars = new List<Bar>();
            for (int i = 0; i < days; i++)
            {
                decimal close = closes[i];
                decimal open = i == 0 ? close : Math.Round(closes[i - 1] * (decimal)(1 + vol * 0.3 * (rnd.NextDouble() * 2 - 1)), ins.Decimals);
                ins.Bars.Add(new Bar
                {
                    Date = dates[i],
                    Open = open,
                    Close = close,
                    High = Math.Round(Math.Max(open, close) * (decimal)(1 + vol * 0.5 * rnd.NextDouble()), ins.Decimals),
                    Low = Math.Round(Math.Min(open, close) * (decimal)(1 - vol * 0.5 * rnd.NextDouble()), ins.Decimals),
                    Volume = (long)(volume * (0.5 + rnd.NextDouble())),
                });
            }
            foreach (var dv in n["dividends"]?.AsArray() ?? new JsonArray())
                ins.Dividends.Add((dates[days - 1 - (int)dv["ago"]], (decimal)dv["amount"]));
            return ins;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FinanceServer;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The quote, history, news, search, currency, spread and gainers/losers services against the stand-in server.</summary>
    [Collection("server")]
    public class StockServicesTests
    {
        readonly FinanceData data;
        readonly StockServices svc = new StockServices();

        public StockServicesTests(ServerFixture fixture) { data = fixture.Data; }

        static void Near(decimal expected, decimal? actual) => Assert.InRange(actual.Value, expected - 0.01m, expected + 0.01m);

        static async Task<T> InCulture<T>(string culture, Func<Task<T>> call)
        {
            var saved = Global.CurrentCulture;
            Global.CurrentCulture = new CultureInfo(culture);
            try { return await call(); }
            finally { Global.CurrentCulture = saved; }
        }

        [Fact]
        public async Task StockQuoteByApiAndByPage()
        {
            var eni = data.Find("ENI.MI");
            var symbols = new List<string> { "ENI.MI", "^gdaxi" };
            var api = await svc.GetStockQuote(symbols);
            var page = await new BaseStockServices().GetStockQuote(symbols);
            foreach (var list in new[] { api, page })
            {
                Assert.Equal(2, list.Count);
                var e = list.Single(s => s.Symbol == "ENI.MI");
                Assert.Equal(eni.Last.Close, e.LastPrice);
                Assert.Equal(eni.Previous.Close, e.Chiusura);
                Assert.Equal(eni.Last.Open, e.Apertura);
                Assert.Equal(eni.Change, e.GainLoss);
                Near(eni.ChangePercent, e.GainLossPerc);
                Assert.Equal("up", e.TipoGainLoss);
                Assert.Equal(data.Find("^GDAXI").Last.Close, list.Single(s => s.Symbol.ToUpper() == "^GDAXI").LastPrice);
            }
            Assert.Equal(eni.TrailingPE, api[0].RapportoPE);
            Assert.Equal(eni.Stat("sharesOutstanding"), api[0].Flottante);

            // The answer follows the data: a new last close is the new quote.
            eni.Last.Close += 1;
            try { Assert.Equal(eni.Last.Close, (await svc.GetStockQuote("ENI.MI"))[0].LastPrice); }
            finally { eni.Last.Close -= 1; }
        }

        [Fact]
        public async Task StockQuoteCompleteReadsEveryBlockOfEachSymbol()
        {
            var eni = data.Find("ENI.MI");
            var list = await svc.GetStockQuoteComplete(new List<string> { "ENI.MI", "^GDAXI" }, false);
            var e = list[0];
            Assert.Equal((eni.Last.Close, eni.Previous.Close, eni.Last.Open), (e.LastPrice.Value, e.Chiusura.Value, e.Apertura.Value));
            Assert.Equal((eni.Bid, eni.Ask, eni.Low52, eni.High52), (e.Denaro.Value, e.Lettera.Value, e.Min52Week.Value, e.Max52Week.Value));
            Assert.Equal((eni.TrailingPE, eni.ForwardPE, eni.Stat("trailingEps")), (e.RapportoPE, e.PEForward, e.EPS));
            Assert.Equal((eni.Stat("floatShares"), eni.Stat("sharesOutstanding")), (e.Flottante, e.AzioniInCircolazione));
            Assert.Equal(Math.Round(eni.Last.Close / eni.Bars[0].Close - 1, 4) * 100, e.Week52ChangePerc);
            Assert.Equal((decimal)eni.Financial["ebitda"], e.EBITDA);
            Assert.Equal(DateTime.Parse((string)eni.Calendar["earningsDate"]), e.DataUtili);
            Assert.Equal(DateTime.Parse((string)eni.Statistics["lastFiscalYearEnd"]), e.DataChiusuraAnnoFiscale);
            // The index has its own price and no statistics: nothing is carried over from ENI.
            Assert.Equal(data.Find("^GDAXI").Last.Close, list[1].LastPrice);
            Assert.Null(list[1].EPS);
            Assert.Null(list[1].Denaro);
        }

        [Fact]
        public async Task StoricoIsTheSliceOfThePeriod()
        {
            var eni = data.Find("ENI.MI");
            var rows = await svc.GetStorico("ENI.MI", DateTime.Today, 60);
            var expected = eni.Bars.Where(b => b.Date >= DateTime.Today.AddDays(-60) && b.Date < DateTime.Today).ToList();
            var prices = rows.Where(r => r.Type == StockHistoricalEnum.Prezzo).OrderBy(r => r.Data).ToList();
            Assert.Equal(expected.Select(b => (b.Time, b.Open, b.High, b.Low, b.Close, (decimal)b.Volume)),
                prices.Select(r => ((long)r.Data, r.Open, r.High, r.Low, r.Close, r.Volume)));
            var dividend = Assert.Single(rows, r => r.Type == StockHistoricalEnum.Dividendo);
            Assert.Equal(eni.Dividends[0].Amount, dividend.Dividendo);
        }

        [Fact]
        public async Task NotizieTitoloFromTheFeedOfTheCulture()
        {
            var stock = new StockEnt { Codice = "ENI.MI" };
            var it = await InCulture("it-IT", () => svc.GetNotizieTitolo(stock, "1"));
            var en = await InCulture("it-IT", () => svc.GetNotizieTitolo(stock, "2"));
            foreach (var (lang, items) in new[] { ("it", it), ("en", en) })
            {
                var expected = data.News.Where(n => n.Lang == lang && n.Symbols.Contains("ENI.MI")).OrderByDescending(n => n.Date).ToList();
                Assert.Equal(expected.Select(n => (n.Title, n.Description, n.Link)), items.Select(r => (r.Title, r.Description, r.Url.ToString())));
                Assert.Equal(expected[0].Date, DateTime.Parse(items[0].Data).ToUniversalTime());
            }
        }

        [Fact]
        public async Task ListStockByDescrGivesMatchesWithTheirMarket()
        {
            var found = await svc.ListStockByDescr("en");
            var expected = data.Instruments.Where(i => (i.Symbol + " " + i.Name).Contains("en", StringComparison.OrdinalIgnoreCase)).Select(i => i.Symbol).ToList();
            Assert.Equal(expected, found.Select(s => s.Codice));   // the second pass adds no code listed
            var mi = new StockExchangeList()[".MI"];
            var eni = found.First(s => s.Codice == "ENI.MI");
            Assert.Equal((mi.Divisa, mi.Codice, mi.Descrizione, data.Find("ENI.MI").Exchange, "S"), (eni.Divisa, eni.CodiceMkt, eni.DescrizioneMkt, eni.MercatoRiferimento, eni.Tipo));
            var vod = (await svc.ListStockByDescr("vodaf"))[0];
            Assert.Equal(("VOD.L", "GBP", 100), (vod.Codice, vod.Divisa, vod.DivisoreDivisa));
        }

        [Fact]
        public async Task CambiFromPricesAndCandles()
        {
            var eurUsd = data.Rate("EUR_USD");
            Assert.Equal(eurUsd.Last.Close, await svc.GetSingoloCambio("EUR", "USD"));
            Assert.Equal(1 / eurUsd.Last.Close, await svc.GetSingoloCambio("USD", "EUR"));   // USD_EUR fails, EUR_USD is inverted

            var cambi = await svc.GetCambiAttuali("USD", new List<string> { "EUR", "JPY", "USD" });
            Assert.Equal(new[] { "USD_EUR", "USD_JPY" }, cambi.Select(c => c.Codice).OrderBy(c => c));
            var eur = cambi.Single(c => c.Codice == "USD_EUR");
            Assert.Equal((true, "USD", "EUR", 1 / Math.Round(eurUsd.Last.Close, 4)), (eur.IsInverted, eur.DivisaDa, eur.DivisaA, eur.Valore));
            Assert.Equal(Math.Round(data.Rate("USD_JPY").Last.Close, 4), cambi.Single(c => c.Codice == "USD_JPY").Valore);

            DateTime da = DateTime.Today.AddDays(-30), a = DateTime.Today;
            var bars = eurUsd.Bars.Where(b => b.Date >= da.ToUniversalTime() && b.Date <= a.ToUniversalTime()).ToList();
            Assert.Equal(bars.Select(b => Math.Round(b.Close, 4)), (await svc.GetStoricoCambio(da, a, "EUR", "USD")).Select(c => c.Valore));
            Assert.Equal(bars.TakeLast(5).Select(b => Math.Round(b.Close, 4)), (await svc.GetStoricoCambio(da, a, "EUR", "USD", 5)).Select(c => c.Valore));
            Global.DiviseListEnt = new DiviseEnt("USD");
            try { Assert.Equal(bars.Select(b => Math.Round(1 / b.Close, 4)), (await svc.GetStoricoCambio(da, a, "USD", "EUR")).Select(c => c.Valore)); }
            finally { Global.DiviseListEnt = new DiviseEnt("EUR"); }
        }

        [Fact]
        public async Task IntradaySpreadFromTheYields()
        {
            var last = data.Yields.OrderBy(y => y.Time).Last();
            var spread = await svc.GetIntradaySpreadValue(new SpreadEnt { Link = "https://www.teleborsa.it/Spread/Spread-Btp-Bund" });
            Assert.True(spread.ValoreIsEnabled && spread.OrarioIsEnabled);
            Assert.Equal((double)last.Spread, spread.Valore);
            Assert.Equal(last.Time.TimeOfDay, spread.Orario.TimeOfDay);
        }

        [Fact]
        public async Task MiglioriPeggioriFromTheDayChange()
        {
            var ent = new MiglioriPeggioriEnt { Link = "https://it.finance.yahoo.com/gainers", StartQuote_Tag = "\"rows\":", EndQuote_Tag = ",\"total\"" };
            var equities = data.Instruments.Where(i => i.Type == "EQUITY").OrderByDescending(i => i.ChangePercent).ToList();
            var gainers = await InCulture("it-IT", () => svc.LeggiMiglioriPeggiori(ent, ""));
            Assert.Equal(equities.Where(i => i.Change > 0 && i.Symbol.EndsWith(".MI")).Select(i => i.Symbol), gainers.Select(s => s.Codice));
            ent.Link = "https://finance.yahoo.com/losers";
            var losers = await svc.LeggiMiglioriPeggiori(ent, "");
            var expected = equities.Where(i => i.Change < 0).Reverse().ToList();
            Assert.Equal(expected.Select(i => (i.Symbol, i.ShortName, i.Currency, i.Last.Close, Math.Round(i.ChangePercent, 10))),
                losers.Select(s => (s.Codice, s.Descrizione, s.Divisa, s.Valore.Value, Math.Round(s.Percentuale.Value, 10))));
        }

        [Fact]
        public async Task ErrorPathsGiveEmptyOrNull()
        {
            // An unknown symbol: the API leaves it out, the quote page has no block.
            Assert.Empty(await svc.GetStockQuote("XXX.MI"));
            Assert.Empty(await new BaseStockServices().GetStockQuote("XXX.MI"));
            var bare = Assert.Single(await new BaseStockServices().GetStockQuoteSingle(new List<string> { "XXX.MI" }));
            Assert.Equal(("XXX.MI", "down"), (bare.Symbol, bare.TipoGainLoss));
            Assert.Null(bare.LastPrice);
            Assert.Null(Assert.Single(await svc.GetStockQuoteComplete("XXX.MI", false)).LastPrice);
            Assert.Empty(await svc.GetStorico("XXX.MI", DateTime.Today, 30));
            Assert.Empty(await svc.GetNotizieTitolo(new StockEnt { Codice = "XXX.MI" }, "2"));
            Assert.Empty(await svc.ListStockByDescr("zzzz"));
            // HTTP errors: a pair the server does not quote in either direction, and no server.
            Assert.Null(await svc.GetSingoloCambio("EUR", "THB"));
            var server = Environment.GetEnvironmentVariable("VSTOCK_SERVER");
            Environment.SetEnvironmentVariable("VSTOCK_SERVER", "http://127.0.0.1:9");
            try
            {
                Assert.Null(await svc.GetCambiAttuali("EUR", new List<string> { "USD", "ZAR" }));
                Assert.Empty(await svc.GetStoricoCambio(DateTime.Today.AddDays(-10), DateTime.Today, "EUR", "ZAR"));
            }
            finally { Environment.SetEnvironmentVariable("VSTOCK_SERVER", server); }
        }
    }
}

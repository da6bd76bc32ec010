using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FinanceServer;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The stock detail's quote blocks and the services' error paths against the stand-in server.</summary>
    [Collection("server")]
    public class StockServicesTests
    {
        readonly FinanceData data;
        readonly StockServices svc = new StockServices();

        public StockServicesTests(ServerFixture fixture) { data = fixture.Data; }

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
        public async Task QuotesReadFromThePagesKeepTheFoundWhenOthersFailTwice()
        {
            // Each unknown symbol fails on the first round and again when it is read once more.
            var l = await new BaseStockServices("", true).GetStockQuote(new List<string> { "ENI.MI", "XXX.MI", "YYY.MI", "ENEL.MI" });
            Assert.Equal(new[] { "ENEL.MI", "ENI.MI" }, l.Select(v => v.Symbol).OrderBy(s => s));
        }

        [Fact]
        public async Task ErrorPathsGiveEmptyOrNull()
        {
            // An unknown symbol: the quote page has no block.
            Assert.Null(Assert.Single(await svc.GetStockQuoteComplete("XXX.MI", false)).LastPrice);
            Assert.Empty(await svc.GetStorico("XXX.MI", DateTime.Today, 30));
            Assert.Empty(await svc.GetNotizieTitolo(new StockEnt { Codice = "XXX.MI" }, "2"));
            Assert.Empty(await svc.ListStockByDescr("zzzz"));
            // HTTP errors: a pair the server does not quote in either direction, and every URL not found.
            Assert.Null(await svc.GetSingoloCambio("EUR", "THB"));
            var server = Environment.GetEnvironmentVariable("VSTOCK_SERVER");
            Environment.SetEnvironmentVariable("VSTOCK_SERVER", server + "/nothing-here");
            try
            {
                Assert.Null(await svc.GetCambiAttuali("EUR", new List<string> { "USD", "ZAR" }));
                Assert.Empty(await svc.GetStoricoCambio(DateTime.Today.AddDays(-10), DateTime.Today, "EUR", "ZAR"));
            }
            finally { Environment.SetEnvironmentVariable("VSTOCK_SERVER", server); }
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The catalogues and settings loaders of the common library.</summary>
    public class CommonTests
    {
        [Fact]
        public void CurrencyPairsAreOrientedFromTheReferenceCurrency()
        {
            var usd = new DiviseEnt("USD");
            var eur = usd.GetDivise.Single(d => d.DivisaA == "EUR");
            Assert.Equal("USD_EUR", eur.Key);
            Assert.True(eur.IsInverted);          // the catalogue quotes it as EUR_USD
            Assert.False(usd.GetDivise.Single(d => d.DivisaA == "JPY").IsInverted);
            Assert.DoesNotContain("USD", usd.GetDiviseGestite);
            Assert.Equal(-1, usd.GetIndexFromCodice("XXX"));
        }

        [Fact]
        public void ExchangeSuffixesGiveCurrencyAndDivisor()
        {
            var list = new StockExchangeList();
            Assert.Equal(100, list[".L"].Divisore);
            Assert.Equal("EUR", list[".MI"].Divisa);
            Assert.Equal(1, list[".MI"].Divisore);
            Assert.False(list.ContainsKey(".mi"));
        }

        [Fact]
        public void DefaultIndicesFollowTheLanguage()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("it-IT");
                var it = new Mercati().MercatiAzionari();
                Assert.Equal("ftsemib.mi", it[0].Codice);
                Assert.Equal("FTSE MIB", it[0].Descrizione);
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                var en = new Mercati().MercatiAzionari();
                Assert.Equal("^DJI", en[0].Codice);
                Assert.Equal(it.Count, en.Count);
                Assert.Contains(en, m => m.IsEnabled && m.Codice == "^HSI");
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        [Fact]
        public void YahooHtmlDataDefaultsAndOverrides()
        {
            var price = new YahooHtmlData().LoadYahooHtmlData(null, "price", false);
            Assert.Equal("\"price\":", price.Start);
            Assert.Equal(50000, price.ReadStep);
            var json = "{\"price\":{\"casesensitive\":\"N\",\"start\":\"\\\"Price\\\":\",\"end\":\"}}\"}}";
            var over = new YahooHtmlData().LoadYahooHtmlData(json, "price", false);
            Assert.Equal("\"price\":", over.Start);          // lowered, as case is ignored
            Assert.Equal("", over.Check);
            Assert.Equal(100000, over.ReadStep);
            Assert.ThrowsAny<JsonReaderException>(() => new YahooHtmlData().LoadYahooHtmlData("{price:", "price", false));
        }

        [Fact]
        public void OtherOptionsLoad()
        {
            var o = new OtherOptions();
            o.Load("{\"usahmsperhuaweidevice\":\"S\",\"oanda_userid\":\"acc\"}");
            Assert.True(o.UsaHMSperHuaweiDevice);
            Assert.Equal("acc", o.Oanda_UserId);
            Assert.Equal("<OANDA_API_TOKEN>", o.Oanda_AuthId);
            o.Load("");
            Assert.False(o.UsaHMSperHuaweiDevice);
            Assert.Equal("acc", o.Oanda_UserId);
            Assert.ThrowsAny<JsonReaderException>(() => o.Load("{oanda"));
        }

        [Fact]
        public void FullVersionIdsAreKeyedByUserAndId()
        {
            FullVersionIds.Load(JToken.Parse("[{\"appname\":\"a\",\"username\":\"mario\",\"id\":\"dev1\"},{\"appname\":\"a\"}]"));
            Assert.Equal(2, Global.FullVersionIds.Count);
            Assert.Same(Global.FullVersionIds["mario"], Global.FullVersionIds["dev1"]);
            Assert.Throws<ArgumentException>(() => FullVersionIds.Load(JToken.Parse("[{\"username\":\"x\",\"id\":\"x\"}]")));
        }

        [Fact]
        public void EntitiesRoundTripThroughDataContractXml()
        {
            var stock = new StockEnt { Codice = "ENI.MI", QuantitaTot = 100, ControvaloreAttuale = 1234.5m };
            stock.Operazioni.Add(new OperazioneEnt { Codice = "ENI.MI", Quantita = 100, Controvalore = 1000 });
            var backup = new BackupEnt
            {
                TitoliPortafoglioList = new System.Collections.Generic.List<StockEnt> { stock },
                TitoliPushList = new System.Collections.Generic.List<PushItem> { new PushItem { Codice = "ENI.MI", AlertValore = 9.5m } },
                TitoliDayStockList = new System.Collections.Generic.List<System.Collections.Generic.IList<DayStockEnt>> { new System.Collections.Generic.List<DayStockEnt> { new DayStockEnt { Codice = "ENI.MI", Prezzo = 10.5 } } },
            };
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(BackupEnt));
            var stream = new System.IO.MemoryStream();
            serializer.WriteObject(stream, backup);
            stream.Position = 0;
            var back = (BackupEnt)serializer.ReadObject(stream);
            var s = back.TitoliPortafoglioList.Single();
            Assert.Equal(1234.5m, s.ControvaloreAttuale);
            Assert.Equal(1000, s.Operazioni.Single().Controvalore);
            Assert.Equal(stock.Operazioni[0].Guid, s.Operazioni[0].Guid);
            Assert.Equal(9.5m, back.TitoliPushList[0].AlertValore);
            Assert.Equal(10.5, back.TitoliDayStockList[0][0].Prezzo);
        }

        [Fact]
        public void AdMonetizeLoad()
        {
            var ads = new AdMonetize();
            ads.Load("{\"a\":{\"Key\":\"k\",\"IsEnabled\":\"S\",\"OraMinima\":\"6\"},\"b\":{\"IsEnabled\":\"s\"}}");
            Assert.Equal(2, ads.Count);
            Assert.True(ads[0].IsEnabled);
            Assert.Equal(6, ads[0].OraMinima);
            Assert.Equal(21, ads[0].OraMassima);
            Assert.Equal("admob", ads[1].AdType);
            Assert.False(ads[1].IsEnabled);
            Assert.Throws<FormatException>(() => ads.Load("{\"a\":{\"Priorita\":\"x\"}}"));
            Assert.Empty(ads);
        }
    }
}

/*
 * Builds a small portfolio on the simulated phone and checks the chart page against figures
 * recomputed from the same data. The slices give each stock's or each currency's share of the
 * current value, with the smallest holdings folded into one slice. The net-worth tab pairs stored
 * daily rows with a benchmark's closes rebased to 100. Day by day compares the portfolio with the
 * latest stored snapshot and then stores today's snapshot. The tests assert both on the screen
 * text and on App.GraficiPortafoglioViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FinanceServer;
using vStock.Common;
using vStock.Common.Entities;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The portfolio's charts through the phone: by stock, by currency, net worth against a benchmark, day by day.</summary>
    public class GraficiTests
    {
        /// <summary>
        /// The '%' is quoted so the format prints it as a literal; unquoted, it would multiply the
        /// value by 100. For example, 12.345 is printed as 12.35%.
        /// </summary>
        static string Fette(IEnumerable<CodiceDescr> fette) => string.Join(", ", fette.Select(f => f.Descrizione + "=" + f.Percentuale.Value.ToString("0.##'%'")));

        static PhoneDevice.Handset PortafoglioConEniEApple()
        {
            var phone = PortafoglioTests.ApriPortafoglio();
            // Gives the app one EUR to USD rate taken from the server's last close, before the two
            // stocks are bought.
            App.MainModel.CambiWatchList = new List<CambioEnt> { new CambioEnt { DivisaDa = "EUR", DivisaA = "USD", Valore = FinanceData.Current.Rate("EUR_USD").Last.Close } };
            // The arguments are quantity and then price: 100 shares of eni at 10 and 10 of apple
            // at 150.
            PortafoglioTests.Compra(phone, "eni", 100, 10);
            PortafoglioTests.Compra(phone, "apple", 10, 150);
            return phone;
        }

        [Fact]
        public void TheSlicesByStockAndByCurrencyAreTheirShareOfTheValue()
        {
            var phone = PortafoglioConEniEApple();
            var titoli = App.MainModel.TitoliPortafoglioList.OrderByDescending(t => t.ControvaloreAttuale).ToList();
            decimal totale = titoli.Sum(t => t.ControvaloreAttuale.Value);
            // Each slice is a percent of the total value: two stocks worth 1500 and 500 give 75
            // and 25, in descending order of value.
            var fette = titoli.Select(t => new CodiceDescr { Descrizione = t.Descrizione, Percentuale = t.ControvaloreAttuale * 100 / totale }).ToList();

            Assert.Contains("chart: By stock: " + Fette(fette), phone.Run("tap Chart"));
            Assert.Equal(fette.Select(f => f.Percentuale), App.GraficiPortafoglioViewModel.SezioniGraficoTitoli.Select(f => f.Percentuale));
            // The currency slices reuse each stock's value, labelled by its currency instead of
            // its name.
            fette = titoli.Select(t => new CodiceDescr { Descrizione = t.Divisa, Percentuale = t.ControvaloreAttuale * 100 / totale }).ToList();
            Assert.Contains("chart: By currency: " + Fette(fette), phone.Run("tap btnPerDivisa"));
        }

        [Fact]
        public void PastTenStocksTheSmallestMakeOneOthersSlice()
        {
            var phone = PortafoglioTests.ApriPortafoglio();
            // Twelve stocks worth 100 × i, from 100 to 1200, which makes 7800 in all.
            App.MainModel.TitoliPortafoglioList = Enumerable.Range(1, 12).Select(i => new StockEnt
            { Codice = "T" + i, Descrizione = "T" + i, Divisa = "EUR", QuantitaTot = i, Valore = 100, ValoreCambio = 1, ControvaloreAttuale = 100 * i }).ToList();
            phone.Run("tap Chart");

            var fette = App.GraficiPortafoglioViewModel.SezioniGraficoTitoli;
            // The ten largest keep their own slices in descending order, and the rest become one
            // Others slice.
            Assert.Equal(new[] { "T12", "T11", "T10", "T9", "T8", "T7", "T6", "T5", "T4", "T3", "Others" }, fette.Select(f => f.Codice));
            Assert.Equal(300, fette.Last().Valore);
            // Others sums T1 and T2, 100 + 200 = 300, which is about 3.85% of 7800.
            Assert.Equal(300m * 100 / 7800, fette.Last().Percentuale);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheNetWorthFollowsTheStoredRowsAndTheBenchmarkItsClosesOverThePeriod()
        {
            var phone = PortafoglioConEniEApple();
            Global.ImpostazioniApp.UserId = "u1";
            // Forty daily rows at noon for the past forty days, where row d is worth 100 + d/4:
            // yesterday's is 100.25 and the row from forty days back is 110.
            var righe = Enumerable.Range(1, 40).Select(d => new PatrimonioEnt { UserId = "u1", Data = DateTime.Today.AddDays(-d).AddHours(12), PercPlusMinus = 100 + d / 4m }).ToList();
            foreach (var riga in righe)
                await Global.CloudService.InserisciPatrimonio(riga);

            phone.Run("tap Chart");
            // The net-worth tab is shown because a user id is set;
            // TheNetWorthTabWithoutAUserAsksToSignIn covers the case without one.
            Assert.True(App.GraficiPortafoglioViewModel.TabPatrimonioVisible);
            // Searches for eni and picks it as the benchmark.
            phone.Run("tap btnCercaTitolo");
            phone.Run("type txtDescrizioneParziale eni");
            phone.Run("tap row 1");
            // The period's reload changes the chart's lists on the main thread, which reads them.
            var fuoriDalMain = new List<string>();
            // Records every property change raised off the main thread while the period is picked;
            // the handler is removed right afterwards, so no other action is tracked.
            System.ComponentModel.PropertyChangedEventHandler traccia = (s, e) => { if (!Android.MainThread.IsMainThread) fuoriDalMain.Add(e.PropertyName); };
            App.GraficiPortafoglioViewModel.PropertyChanged += traccia;
            // Period index 0 is the five-day period, as the screen then shows.
            var screen = phone.Run("pick pckPeriodo 0");
            App.GraficiPortafoglioViewModel.PropertyChanged -= traccia;
            Assert.Empty(fuoriDalMain);
            Assert.Contains("Period: 5 days v", screen);

            // The benchmark's bars in the five days before today, oldest first, with today left
            // out.
            var barre = FinanceData.Current.Find("ENI.MI").Bars.Where(b => b.Date >= DateTime.Today.AddDays(-5) && b.Date < DateTime.Today).ToList();
            var punti = App.GraficiPortafoglioViewModel.PatrimonioList;
            Assert.NotEmpty(punti);
            foreach (var punto in punti)
            {
                // Each point's percentage is that day's stored row, matched by date.
                Assert.Equal(righe.Single(r => r.Data.Date == punto.Data.Date).PercPlusMinus, punto.Percentuale);
                // Each close is rebased to the period's first close: the first point is 100, and a
                // later close 2% higher gives 102.
                Assert.Equal(barre.Single(b => b.Date == punto.Data.Date).Close * 100 / barre[0].Close, punto.PercentualeConfronto);
            }
            Assert.Contains("chart: Benchmark: " + string.Join(", ", punti.Select(p => p.Codice + "=" + p.PercentualeConfronto.Value.ToString("0.##"))), screen);
            Assert.Contains("Eni S.p.A.", screen);
        }

        [Fact]
        public void TheNetWorthTabWithoutAUserAsksToSignIn()
        {
            var phone = PortafoglioConEniEApple();
            phone.Run("tap Chart");
            // With no user id set, the net-worth tab asks the user to sign in and stays hidden.
            Assert.Contains("dialog: vStock - Sign in to see your net worth history. [Ok] [Cancel]", phone.Run("tap btnPatrimonio"));
            Assert.False(App.GraficiPortafoglioViewModel.TabPatrimonioVisible);
            // Answering Ok runs the sign-in, which sets the account's user name.
            Assert.Contains("<mario.rossi@example.com>", phone.Run("answer Ok"));
            Assert.Equal("mario.rossi@example.com", Global.ImpostazioniApp.UserName);
        }

        [Fact]
        public async System.Threading.Tasks.Task DayByDayComparesWithTheLastEarlierSnapshotAndKeepsTodays()
        {
            var phone = PortafoglioConEniEApple();
            // One snapshot for yesterday that holds only ENI, worth 1000 (100 × 10).
            var ieri = new List<DayStockEnt> { new DayStockEnt { Data = DateTime.Today.AddDays(-1), Codice = "ENI.MI", Descrizione = "Eni S.p.A.", Controvalore = 1000, Quantita = 100, Prezzo = 10, Cambio = 1 } };
            await App.Storage.PersistTitoliDayStockPF(new List<IList<DayStockEnt>> { ieri });
            phone.Run("tap Chart");
            var screen = phone.Run("tap btnDayByDay");

            decimal eni = App.MainModel.TitoliPortafoglioList.Single(t => t.Codice == "ENI.MI").ControvaloreAttuale.Value;
            decimal totale = App.PortafoglioViewModel.ValoreTotalePF;
            var righe = App.GraficiPortafoglioViewModel.DayStockList;
            // The first row totals the portfolio, setting yesterday's 1000 against today's full
            // value.
            Assert.Equal(("Your portfolio", 1000m, totale), (righe[0].Codice, righe[0].ControvalorePrecedente.Value, righe[0].ControvaloreAttuale.Value));
            Assert.Equal(eni - 1000, righe.Single(r => r.Codice == "ENI.MI").PlusMinus);
            // Apple is missing from yesterday's snapshot, so its earlier value is null rather than
            // zero.
            Assert.Null(righe.Single(r => r.Codice == "AAPL").ControvalorePrecedente);
            Assert.Contains("chart: Day by day: " + DateTime.Today.AddDays(-1).ToString("m") + "=1000, Now=" + totale, screen);

            var salvati = await App.Storage.LoadTitoliDayStockPF<IList<IList<DayStockEnt>>>(new List<IList<DayStockEnt>>());
            // Opening day by day stores today's snapshot ahead of yesterday's, so the newest comes
            // first.
            Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddDays(-1) }, salvati.Select(s => s[0].Data));
            Assert.Equal(totale, salvati[0].Sum(d => d.Controvalore));
        }
    }
}

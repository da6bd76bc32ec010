/*
 * Drives the portfolio page through the simulated phone and checks the app's model against prices
 * from FinanceData.Current, so expected values follow whatever closes the server holds.
 * ApriPortafoglio opens the page with EUR as the reference currency. Compra fills the add-stock
 * form and returns the screen after Confirm. Valutato checks one held stock's quantity, cost,
 * value, gain and gain percentage. Tests share the phone and the App statics, and
 * ApriPortafoglio(newUser: false) relaunches on the same stored data to show what survives a
 * restart.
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
    /// <summary>The portfolio through the phone: buying, values and gains in the reference currency, deleting, a restart.</summary>
    public class PortafoglioTests
    {
        /// <summary>
        /// The close of the last bar is the price the expected values are built from.
        /// </summary>
        static decimal Close(string symbol) => FinanceData.Current.Find(symbol).Last.Close;

        /// <summary>
        /// With newUser the phone starts on a fresh empty data folder and the tour is skipped; with
        /// false it relaunches on the stored data, where no tour is shown, so btnSalta is not
        /// tapped. The reference currency is set after the start and before the page opens, so
        /// values are computed in EUR.
        /// </summary>
        internal static PhoneDevice.Handset ApriPortafoglio(bool newUser = true)
        {
            var phone = TestData.Phone(newUser);
            if (newUser)
                phone.Run("tap btnSalta");
            Global.ImpostazioniApp.DivisaDiRiferimento = "EUR";
            phone.Run("menu");
            phone.Run("tap Portfolio");
            return phone;
        }

        /// <summary>
        /// The first search row is picked, so the search text must put the wanted stock first.
        /// btnCommissioni has to be tapped before txtCommissioni is typed into.
        /// </summary>
        internal static string Compra(PhoneDevice.Handset phone, string cerca, int quantita, int prezzo, int commissioni = 0)
        {
            phone.Run("tap Add");
            phone.Run("type txtDescrizioneParziale " + cerca);
            phone.Run("tap row 1");
            phone.Run("type txtQuantita " + quantita);
            phone.Run("type txtPrezzo " + prezzo);
            phone.Run("tap btnCommissioni");
            phone.Run("type txtCommissioni " + commissioni);
            return phone.Run("tap Confirm");
        }

        /// <summary>
        /// Single fails the test if the code is not held or is held on more than one row.
        /// </summary>
        static StockEnt Titolo(string codice) => App.MainModel.TitoliPortafoglioList.Single(t => t.Codice == codice);

        /// <summary>
        /// Cost is compared exactly and value rounded to two places; gain must be value minus cost
        /// and the percentage gain over cost, rounded to two places, e.g. cost 1605 and value 1650
        /// give 45 and 2.80.
        /// </summary>
        static void Valutato(StockEnt titolo, decimal quantita, decimal costo, decimal valore)
        {
            Assert.Equal(quantita, titolo.QuantitaTot);
            Assert.Equal(costo, titolo.ControvaloreStorico);
            Assert.Equal(Math.Round(valore, 2), titolo.ControvaloreAttuale);
            Assert.Equal(titolo.ControvaloreAttuale - costo, titolo.Risultato);
            Assert.Equal(Math.Round(titolo.Risultato / costo * 100, 2), titolo.RisultatoPerc);
        }

        [Fact]
        public void TwoBuysAddUpSurviveARestartAndDeletingThemRecomputesThenRemovesTheStock()
        {
            var phone = ApriPortafoglio();
            Compra(phone, "eni", 100, 10);
            // 50 at 12 plus 5 of commission is 605, which added to the 1000 of the first buy gives
            // the 1605 cost of 150 shares.
            var screen = Compra(phone, "eni", 50, 12, 5);
            decimal eni = Close("ENI.MI");
            Valutato(Titolo("ENI.MI"), 150, 1605, 150 * eni);
            Assert.Equal(150 * eni - 1605, App.PortafoglioViewModel.PlusMinusPF);
            // The row shows the summed quantity and the current close.
            Assert.Contains("row 1: [ENI.MI] | Eni S.p.A. | 150 | " + eni, screen);

            phone = ApriPortafoglio(newUser: false);
            // Both operations are read back from storage after the relaunch.
            Assert.Equal(2, Titolo("ENI.MI").Operazioni.Count);
            // The 50-share, 605 result expected next shows that this removes the 100 at 10 buy.
            phone.Run("tap imgEliminaOperazione");
            phone.Run("answer yes");
            Valutato(Titolo("ENI.MI"), 50, 605, 50 * eni);
            Assert.Equal(50 * eni - 605, App.PortafoglioViewModel.PlusMinusPF);
            phone.Run("tap imgEliminaOperazione");
            // Deleting the last operation removes the stock itself, leaving the empty-list text.
            Assert.Contains("No stock", phone.Run("answer yes"));
            Assert.Empty(App.MainModel.TitoliPortafoglioList);
        }

        [Fact]
        public void AStockInPenceAndOneInDollarsAreValuedInTheReferenceCurrency()
        {
            var phone = ApriPortafoglio();
            // Both are euro-to-currency rates, so an amount in dollars or pounds is divided by
            // them to get euros.
            decimal usd = FinanceData.Current.Rate("EUR_USD").Last.Close, gbp = FinanceData.Current.Rate("EUR_GBP").Last.Close;
            // The rates list as the currencies page keeps it; the pound is not in it yet, so the
            // buy takes its rate from the service.
            App.MainModel.CambiWatchList = new List<CambioEnt> { new CambioEnt { DivisaDa = "EUR", DivisaA = "USD", Valore = usd } };
            Compra(phone, "apple", 10, 150);
            Compra(phone, "vodafone", 1000, 70, 3);
            App.MainModel.CambiWatchList.Add(new CambioEnt { DivisaDa = "EUR", DivisaA = "GBP", Valore = gbp });
            // The refresh revalues the holdings now that the pound's rate is in the list.
            phone.Run("tap Refresh");

            // Cost is 10 × 150 = 1500 dollars in euros; with a rate of 1.10 that is 1363.64.
            Valutato(Titolo("AAPL"), 10, Math.Round(1500 / usd, 2), 10 * Close("AAPL") / usd);
            // The London price is in pence: 1000 × 70 = 70000 pence = 700 pounds, converted to
            // euros, then the 3 of commission is added without conversion; the value takes the
            // same pence-to-pounds step.
            Valutato(Titolo("VOD.L"), 1000, Math.Round(700 / gbp + 3, 2), 1000 * Close("VOD.L") / 100 / gbp);
        }

        [Fact]
        public void DeletingAllAsksFirstAndDeletingAStockRecomputesTheTotals()
        {
            var phone = ApriPortafoglio();
            Compra(phone, "eni", 100, 10);
            Compra(phone, "enel", 10, 8);
            phone.Run("tap More");
            // Answering no to the confirmation leaves both stocks held.
            Assert.Contains("dialog: vStock - Delete all the stocks?", phone.Run("tap Delete all"));
            phone.Run("answer no");
            Assert.Equal(2, App.MainModel.TitoliPortafoglioList.Count);

            phone.Run("tap ENEL.MI");
            phone.Run("tap Delete stock");
            phone.Run("answer yes");
            // With one stock left, the portfolio's gain equals that stock's.
            Assert.Equal(Titolo("ENI.MI").Risultato, App.PortafoglioViewModel.PlusMinusPF);
            Assert.Contains(Titolo("ENI.MI").ControvaloreAttuale.Value.ToString("N2"), phone.Run("screen"));
        }

        [Fact]
        public void AStockWithoutAQuoteLeavesTheOthersValued()
        {
            var phone = ApriPortafoglio();
            phone.Run("tap Add");
            // Picks a stock the server has no data for straight on the add view model, on the main
            // thread, instead of through the search.
            Android.MainThread.Invoke(() => App.AggiungiAlPortafoglioViewModel.TitoloScelto(
                new StockEnt { Codice = "NONE.MI", Descrizione = "Delisted", Divisa = "EUR", CodiceMkt = ".MI", IsEnabled = true }));
            phone.Run("type txtQuantita 1");
            phone.Run("type txtPrezzo 1");
            phone.Run("tap Confirm");
            Compra(phone, "eni", 100, 10);
            // The unquoted row does not stop the other stock from being fully valued.
            Valutato(Titolo("ENI.MI"), 100, 1000, 100 * Close("ENI.MI"));
            Assert.Contains("[NONE.MI]", phone.Run("screen"));
        }
    }
}

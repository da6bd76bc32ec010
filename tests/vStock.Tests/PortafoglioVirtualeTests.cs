/*
 * Drives the virtual portfolios page through the phone and checks the model's cash, value and
 * performance figures and what each screen shows. ApriPortafogli opens the page as
 * PortafoglioTests.ApriPortafoglio does the portfolio, Crea fills the new-portfolio form, and buys
 * go through PortafoglioTests.Compra into the portfolio last created. The tests check that a buy
 * moves money from cash to stocks, that deleting gives it back and recomputes totals across
 * relaunches, and that the trial limit blocks creation until the device has the full version.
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
    /// <summary>The virtual portfolios through the phone: cash, performance, the trial limit, deleting, a restart.</summary>
    public class PortafoglioVirtualeTests
    {
        /// <summary>
        /// Same steps as PortafoglioTests.ApriPortafoglio, ending on Virtual portfolios.
        /// </summary>
        static PhoneDevice.Handset ApriPortafogli(bool newUser = true)
        {
            var phone = TestData.Phone(newUser);
            if (newUser)
                phone.Run("tap btnSalta");
            Global.ImpostazioniApp.DivisaDiRiferimento = "EUR";
            phone.Run("menu");
            phone.Run("tap Virtual portfolios");
            return phone;
        }

        /// <summary>
        /// Returns the screen after Confirm, which is a dialog when the input is refused.
        /// </summary>
        static string Crea(PhoneDevice.Handset phone, string nome, int liquidita)
        {
            phone.Run("tap btnNuovo");
            phone.Run("type txtCodice " + nome);
            phone.Run("type txtLiquidita " + liquidita);
            return phone.Run("tap Confirm");
        }

        static PortafoglioVirtuale Portafoglio(string nome) => App.MainModel.PortafogliVirtualiList.Single(p => p.Codice == nome);

        [Fact]
        public void TheChartsOfAVirtualPortfolioShowItsOwnStocks()
        {
            var phone = ApriPortafogli();
            // The chart page with no portfolio at all, kept to compare with that of an empty
            // portfolio.
            var nessuno = phone.Run("tap Chart");
            phone.Run("back");
            Crea(phone, "Test", 10000);
            // Both empty charts must show zero value and gain and must not be left busy.
            foreach (var vuoto in new[] { nessuno, phone.Run("tap Chart") })
            {
                Assert.Contains($"Value\n{0m:N2}\nGain\n{0m:N2}", vuoto);
                Assert.DoesNotContain("(busy)", vuoto);
            }
            phone.Run("back");
            PortafoglioTests.Compra(phone, "eni", 100, 10);
            var screen = phone.Run("tap Chart");
            Assert.Contains("chart: ", screen);
            // A single stock makes a single slice holding 100%.
            var fetta = Assert.Single(App.GraficiPortafoglioViewModel.SezioniGraficoTitoli);
            Assert.Equal(("ENI.MI", 100m), (fetta.Codice, fetta.Percentuale));
            var pv = Portafoglio("Test");
            // The chart's gain figures must be the portfolio's own performance figures.
            Assert.Equal((pv.Performance.Value, pv.PerformancePerc.Value), (App.GraficiPortafoglioViewModel.PlusMinusAssoluto, App.GraficiPortafoglioViewModel.PlusMinusPerc));
            Assert.Contains(pv.Performance.Value.ToString("N2"), screen);
            Assert.DoesNotContain("[Net worth]", screen);
            Assert.DoesNotContain("[Day by day]", screen);
        }

        [Fact]
        public void DeletingAStockLeavesTheTotalsOfTheRestAndDeletingAllHidesThem()
        {
            var phone = ApriPortafogli();
            Crea(phone, "Test", 10000);
            PortafoglioTests.Compra(phone, "eni", 100, 10);
            PortafoglioTests.Compra(phone, "apple", 10, 180);
            phone.Run("tap AAPL");
            phone.Run("tap Delete stock");
            // Removing the dollar stock must leave the portfolio's value and performance equal to
            // those of the one left.
            var screen = phone.Run("answer yes");
            var eni = App.MainModel.TitoliPVList.Single();
            var pv = Portafoglio("Test");
            Assert.Equal((eni.ControvaloreAttuale.Value, eni.Risultato), (pv.Controvalore.Value, pv.Performance.Value));
            Assert.Contains(eni.Risultato.ToString("N2"), screen);

            // Kept as text to check that it is gone from both the list and the chart.
            var valore = pv.Controvalore.Value.ToString("N2");
            phone.Run("tap More");
            phone.Run("tap Delete all");
            screen = phone.Run("answer yes");
            Assert.Contains("No stock", screen);
            Assert.DoesNotContain(valore, screen);
            Assert.DoesNotContain(valore, phone.Run("tap Chart"));
        }

        [Fact]
        public void ABuyTakesItsAmountFromTheCashWithThePerformanceAndDeletingItGivesItBackAcrossRestarts()
        {
            var phone = ApriPortafogli();
            // A zero cash amount is refused with a dialog, and going back creates nothing.
            Assert.Contains("dialog: vStock - Type a name and the cash amount.", Crea(phone, "Zero", 0));
            phone.Run("answer Ok");
            phone.Run("back");
            Assert.DoesNotContain(App.MainModel.PortafogliVirtualiList, p => p.Codice == "Zero");
            Crea(phone, "Test", 10000);
            var screen = PortafoglioTests.Compra(phone, "eni", 100, 10);
            var pv = Portafoglio("Test");
            // Rounded to two places as the app rounds the portfolio's value.
            decimal valore = Math.Round(100 * FinanceData.Current.Find("ENI.MI").Last.Close, 2);
            // 10000 of cash less the 100 × 10 bought.
            Assert.Equal(9000, pv.Liquidita);
            Assert.Equal(valore, pv.Controvalore);
            Assert.Equal(valore - 1000, pv.Performance);
            // Performance over the 1000 cost in percent, i.e. divided by 10 and rounded; the next
            // figure is over cost plus cash, 10000, unrounded; a value of 1200 gives 20.00 and 2.
            Assert.Equal(Math.Round((valore - 1000) / 10, 2), pv.PerformancePerc);
            Assert.Equal((valore - 1000) / (1000 + 9000) * 100, pv.PerformanceConLiquiditaPerc);
            Assert.Contains((valore - 1000).ToString("N2"), screen);
            Assert.Contains(9000m.ToString("N2"), screen);

            phone = ApriPortafogli(newUser: false);
            Assert.Equal(9000, Portafoglio("Test").Liquidita);
            // The stock is stored with its portfolio's Id, which links them after the relaunch.
            Assert.Equal(Portafoglio("Test").Id, App.MainModel.TitoliPVList.Single(t => t.Codice == "ENI.MI").PortafoglioVirtuale);
            phone.Run("tap imgEliminaOperazione");
            // Deleting the only operation returns its 1000, bringing cash back to 10000.
            Assert.Contains(10000m.ToString("N2"), phone.Run("answer yes"));
            Assert.Empty(App.MainModel.TitoliPVList);

            // The returned cash is still there after another relaunch.
            ApriPortafogli(newUser: false);
            Assert.Equal(10000, Portafoglio("Test").Liquidita);
        }

        [Fact]
        public void PastTheTrialLimitOnlyTheFullVersionCreatesAndDeletingAPortfolioRemovesItsStocks()
        {
            var phone = ApriPortafogli();
            Crea(phone, "A", 1000);
            PortafoglioTests.Compra(phone, "eni", 10, 10);
            Crea(phone, "B", 1000);
            PortafoglioTests.Compra(phone, "enel", 10, 8);
            // Two portfolios must be the trial maximum for the next tap to be refused.
            Assert.Equal(Global.NumeroMaxPortVirtualiTrial, App.MainModel.PortafogliVirtualiList.Count);
            Assert.Contains("dialog: vStock - This needs the full version of the app.", phone.Run("tap btnNuovo"));
            phone.Run("answer Ok");
            try
            {
                // Gives this device a full-version entry so the new-portfolio form opens; finally
                // puts back null so later tests run as trial.
                Global.FullVersionIds = new Dictionary<string, FullVersionId> { { Global.InfoDevice.DeviceId, new FullVersionId() } };
                Assert.Contains("<Name>", phone.Run("tap btnNuovo"));
            }
            finally
            {
                Global.FullVersionIds = null;
            }
            phone.Run("back");

            // Index 0 selects the first portfolio, A.
            phone.Run("pick pickerPortafogli 0");
            phone.Run("tap btnElimina");
            // After deleting A the page shows B as the selected portfolio.
            Assert.Contains("B v", phone.Run("answer yes"));
            ApriPortafogli(newUser: false);
            Assert.Equal("B", App.MainModel.PortafogliVirtualiList.Single().Codice);
            // A's stock is deleted with it and B's stock stays.
            Assert.Equal("ENEL.MI", App.MainModel.TitoliPVList.Single().Codice);
        }
    }
}

/*
 * Buys stocks into the real portfolio and into a virtual one on the simulated phone, then checks
 * the performance page's rows and detail at the server's last prices. Expected values are
 * recomputed with Valore and formatted with N, so that the screen text can be matched exactly.
 */
using System;
using System.Linq;
using FinanceServer;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The performance page through the phone: the real and the virtual portfolios at the server's prices.</summary>
    public class PerformanceTests
    {
        /// <summary>
        /// Quantity times the server's last close, rounded to cents: 100 shares at 10.234 give
        /// 1023.40.
        /// </summary>
        static decimal Valore(string symbol, int quantita) => Math.Round(quantita * FinanceData.Current.Find(symbol).Last.Close, 2);
        /// <summary>
        /// Two decimals with thousands separators, as the page shows them: 1000 becomes 1,000.00.
        /// </summary>
        static string N(decimal d) => d.ToString("N2");

        static PhoneDevice.Handset ApriPortafogliVirtuali(PhoneDevice.Handset phone)
        {
            phone.Run("menu");
            phone.Run("tap Virtual portfolios");
            return phone;
        }

        [Fact]
        public void EachPortfolioIsARowAtTheServersPricesAndARowShowsItsFigures()
        {
            var phone = PortafoglioTests.ApriPortafoglio();
            PortafoglioTests.Compra(phone, "eni", 100, 10);
            ApriPortafogliVirtuali(phone).Run("tap btnNuovo");
            phone.Run("type txtCodice Test");
            phone.Run("type txtLiquidita 10000");
            phone.Run("tap Confirm");
            PortafoglioTests.Compra(phone, "enel", 10, 8);
            // A value saved at an older price: the page shows the stock at the server's.
            var enel = App.MainModel.TitoliPVList.Single();
            // Saves stale figures, so the page has to value ENEL at the server's price instead.
            enel.Valore = 1;
            enel.ControvaloreAttuale = 10;
            phone.Run("menu");
            var screen = phone.Run("tap Performance");

            decimal eni = Valore("ENI.MI", 100), pv = Valore("ENEL.MI", 10);
            // The gain over the 1000 invested, as a percent: dividing by 10 is the same as × 100 /
            // 1000.
            Assert.Contains($"row 1: [Your portfolio] | {N(eni)} | {N(eni - 1000)} | {N(Math.Round((eni - 1000) / 10, 2))}%", screen);
            Assert.Contains($"row 2: [Test] | {N(pv)} | {N(pv - 80)} | {N(Math.Round((pv - 80) / 80 * 100, 2))}%", screen);
            Assert.Contains("Your portfolio\nInvested\n1,000.00", screen);
            Assert.DoesNotContain("Cash", screen);

            screen = phone.Run("tap row 2");
            Assert.Contains($"Test\nInvested\n80.00\nValue\n{N(pv)}", screen);
            // Cash is the 10000 deposit less the 80 spent; "With cash" relates the gain to the
            // whole 10000.
            Assert.Contains($"Cash\n{N(9920)}\nWith cash\n{N((pv - 80) / 10000 * 100)}%\nENEL.MI", screen);
        }

        [Fact]
        public void WithNoVirtualPortfolioOnlyTheRealOneIsListed()
        {
            var phone = ApriPortafogliVirtuali(PortafoglioTests.ApriPortafoglio());
            phone.Run("menu");
            var screen = phone.Run("tap Performance");
            Assert.Contains("row 1: [Your portfolio] | 0.00 | 0.00 | 0.00%", screen);
            Assert.DoesNotContain("row 2", screen);
        }
    }
}

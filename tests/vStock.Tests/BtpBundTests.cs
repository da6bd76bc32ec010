/*
 * Tests the BTP-Bund spread page on a phone past the tour, reading the printed screen. The yields
 * and spread come from the seeded cloud rows for the chosen period, and the intraday figures from
 * FinanceData.Current.Yields. ApriSpread stores the phone it builds in a static field, so later
 * taps in the same test use it.
 */
using System.Linq;
using FinanceServer;
using PhoneDevice;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The BTP-Bund spread page through the phone: the cloud row, the intraday spread and the periods.</summary>
    public class BtpBundTests
    {
        /// <summary>
        /// Each call to ApriSpread replaces this shared phone.
        /// </summary>
        static Handset phone;

        static string ApriSpread()
        {
            phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            return phone.Run("tap BTP-Bund spread");
        }

        [Fact]
        public void TheSpreadShowsTheNewestCloudRowTheIntradayPageAndChangesWithThePeriod()
        {
            var screen = ApriSpread();
            // The newest seeded row (2026-12-11): it 3.49 / de 2.69, spread 80.
            Assert.Contains(string.Format("Italy (BTP) {0:0.00}%\nGermany (Bund) {1:0.00}%\nSpread (bp) 80", 3.49m, 2.69m), screen.Replace("\r", ""));
            // The intraday figure shown is the newest yield by time.
            var last = FinanceData.Current.Yields.OrderBy(y => y.Time).Last();
            Assert.Contains(string.Format("Intraday spread (10Y) {0:0.00}\n{1:HH:mm}", (double)last.Spread, last.Time), screen.Replace("\r", ""));

            // For the 3-year period, 2.38% minus 2.04% is 0.34 points, which the page shows as 34
            // basis points.
            var treAnni = phone.Run("tap 3 years");
            Assert.Contains(string.Format("3 years\nItaly (BTP) {0:0.00}%\nGermany (Bund) {1:0.00}%\nSpread (bp) 34", 2.38m, 2.04m), treAnni.Replace("\r", ""));
        }

        [Fact]
        public void ASpreadPageWithoutTheValueHidesTheIntradayFigures()
        {
            Server.Start();
            // FinanceData.Current is shared, so the yields are copied and put back in the finally
            // block.
            var yields = FinanceData.Current.Yields.ToList();
            FinanceData.Current.Yields.Clear();
            try
            {
                var screen = ApriSpread();
                Assert.Contains("Spread (bp) 80", screen);
                Assert.DoesNotContain("Intraday", screen);
                // With no intraday value, the view model turns ValoreIsEnabled off, and the
                // intraday figures are hidden.
                Assert.False(App.BtpBundViewModel.Intraday.ValoreIsEnabled);
            }
            finally
            {
                FinanceData.Current.Yields.AddRange(yields);
            }
        }
    }
}

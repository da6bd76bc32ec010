/*
 * Checks the home-screen widgets on the phone: the watch-list widget the alarm fills, the
 * portfolio widget's row and open tap, and the time the indices widget shows after a refresh.
 * Widget finds one placed widget by the end of its provider's name, and Riga builds the expected
 * row from the server's data the way the widget formats it.
 */
using System;
using System.Linq;
using MainThread = Android.MainThread;
using Android.App;
using Android.Appwidget;
using FinanceServer;
using vStock.Droid;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The home-screen widgets (watch list, portfolio, indices) through the phone.</summary>
    public class WidgetTests
    {
        /// <summary>
        /// Single fails if no widget or more than one is placed for the provider.
        /// </summary>
        static PlacedWidget Widget(string provider) => AppWidgetManager.Placed.Single(w => w.Provider.EndsWith("." + provider));

        /// <summary>The row the widget shows for a stock at the server's last price (a JSON number, read as a double), in the app's culture.</summary>
        static string Riga(string codice, string descrizione)
        {
            var dati = FinanceData.Current.Find(codice);
            // Run on the main thread so the app's culture formats the numbers; the change is
            // rounded to two places as the widget shows it.
            return MainThread.Invoke(() => codice + " | " + descrizione + " | " + (decimal)(double)dati.Last.Close + " | " + Math.Round((decimal)(double)dati.ChangePercent, 2) + "%");
        }

        [Fact]
        public void TheAlarmShowsTheStoredWatchListAtTheServersPricesOnItsWidget()
        {
            AlarmManager.Reboot();
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            TitoliWatchTests.Aggiungi(phone, "eni");
            phone.Run("tap row 1");

            // Firing the alarm refreshes the widgets from the stored watch list.
            phone.Run("alarm");
            var widgets = phone.Run("widgets");
            Assert.Contains("widget watchlist (WordWidgetWatchList)", widgets);
            Assert.Contains("row 1: " + Riga("ENI.MI", App.MainModel.TitoliWatchList[0].Descrizione), widgets);
            // The indices widget has one row set with one row for each enabled index.
            Assert.Equal(App.MainModel.MercatiAllList.Count(m => m.IsEnabled), Widget("WordWidgetIndexes").Rows.Values.Single().Count);   // the indices followed
        }

        [Fact]
        public void ThePortfolioWidgetCutsTheDescriptionTo20LessTheCodeAndItsOpenTapStartsTheAppOnThePortfolio()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            phone.Run("tap Portfolio");
            PortafoglioTests.Compra(phone, "vodafone", 1000, 70);
            // Refreshes the portfolio widget after the buy.
            phone.Run("tap-widget pf refresh");
            // "Vodafone Group Public Limited Company" in 20 - 5 characters.
            Assert.Contains("row 1: " + Riga("VOD.L", "Vodafone Group "), phone.Run("widgets"));

            // A plain relaunch opens on Indices, so the Portfolio reached by the open tap comes
            // from the widget.
            Assert.StartsWith("== Indices", TestData.Phone(newUser: false).Run("screen"));
            Assert.Contains("== Portfolio", phone.Run("tap-widget pf open"));
        }

        [Fact]
        public void TheRefreshUpdatesTheWidgetsTime()
        {
            var phone = TestData.Phone();
            var widget = Widget("WordWidgetIndexes");
            // The shown text and the time it is read; the second of sleep lets the refreshed time
            // differ.
            var (prima, ora) = (widget.Views.Texts[Resource.Id.lbl_data], DateTime.Now);
            System.Threading.Thread.Sleep(1000);

            phone.Run("tap-widget indexes refresh");
            var shown = widget.Views.Texts[Resource.Id.lbl_data];
            Assert.NotEqual(prima, shown);
            // Parsed in the app's culture, it must fall between the reading and now.
            Assert.InRange(MainThread.Invoke(() => DateTime.Parse(shown)), ora, DateTime.Now);
        }
    }
}

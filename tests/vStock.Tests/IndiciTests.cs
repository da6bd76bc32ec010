/*
 * Runs the indices pages on the simulated phone against the test finance server: the list, the
 * defaults that depend on the culture, choosing indices, the detail's tabs and an alert. Indici
 * starts a new user and skips the tour, which lands on the indices list. Expected values are
 * recomputed from FinanceData.Current's bars and news and compared with the screen text and with
 * the view models in App. Changes are checked again after a restart with newUser: false.
 */
using System;
using System.Globalization;
using System.Linq;
using FinanceServer;
using vStock.Common;
using vStock.Common.Entities;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The indices (their defaults by language), choosing them, and the stock detail with its tabs, through the phone.</summary>
    public class IndiciTests
    {
        static PhoneDevice.Handset Indici()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            return phone;
        }

        [Fact]
        public void TheIndicesShowTheServerQuotes()
        {
            var screen = Indici().Run("screen");
            var enabled = App.MainModel.MercatiAllList.Where(m => m.IsEnabled).ToList();
            // The list must be exactly the enabled indices, in the same order as the full list.
            Assert.Equal(enabled, App.IndiciModel.MercatiList);
            foreach (var indice in enabled)
            {
                var i = FinanceData.Current.Find(indice.Codice);
                // The value is the last close and the change is rounded to two decimals; the row
                // prints the close with thousands separators.
                Assert.Equal((i.Last.Close, Math.Round(i.ChangePercent, 2)), (indice.Valore, indice.Percentuale));
                Assert.Contains("[" + indice.Descrizione + "] | " + indice.Codice + " | " + i.Last.Close.ToString("N2"), screen);
            }
        }

        [Fact]
        public void DefaultIndicesFollowTheLanguage()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("it-IT");
                // The defaults follow CultureInfo.CurrentCulture, which is set before each read
                // and restored in finally.
                var it = new Mercati().MercatiAzionari();
                Assert.Equal("ftsemib.mi", it[0].Codice);
                Assert.Equal("FTSE MIB", it[0].Descrizione);
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                var en = new Mercati().MercatiAzionari();
                Assert.Equal("^DJI", en[0].Codice);
                // Both languages give the same number of indices.
                Assert.Equal(it.Count, en.Count);
                Assert.Contains(en, m => m.IsEnabled && m.Codice == "^HSI");
                // Japanese (as Chinese) puts Asia first.
                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                Assert.Equal("^BSESN", new Mercati().MercatiAzionari()[0].Codice);
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        [Fact]
        public void AnIndexUntickedAndConfirmedIsGoneWhileCancelKeepsIt()
        {
            var phone = Indici();
            var all = App.MainModel.MercatiAllList;
            // Takes the first two enabled indices; the chooser's rows follow the full list, so a
            // row number is the index in that list plus one.
            var (first, second) = (all.First(m => m.IsEnabled), all.Where(m => m.IsEnabled).ElementAt(1));
            phone.Run("tap Choose indices");
            phone.Run("tap row " + (all.IndexOf(first) + 1) + " swIndice");
            Assert.DoesNotContain(first.Descrizione, phone.Run("tap btnConferma"));

            // A second choice cancelled leaves the first confirmed one as it was.
            phone.Run("tap Choose indices");
            phone.Run("tap row " + (all.IndexOf(second) + 1) + " swIndice");
            // Cancel drops the second untick, and the refresh and restart then show the state that
            // was confirmed.
            phone.Run("tap btnAnnulla");
            phone.Run("tap Refresh");
            var screen = TestData.Phone(newUser: false).Run("screen");
            Assert.DoesNotContain(first.Descrizione, screen);
            Assert.Contains("[" + second.Descrizione + "]", screen);
        }

        [Fact]
        public void TheDetailShowsTheDayTheHistoryAndTheNewsOfTwoSources()
        {
            var phone = Indici();
            var dji = FinanceData.Current.Find("^DJI");
            Assert.Contains("Last | " + dji.Last.Close.ToString("#,0.####"), phone.Run("tap Dow Jones"));

            phone.Run("tap btnStorico");
            // The last thirty days before today, newest first, compared on open, high, low and
            // close.
            var expected = dji.Bars.Where(b => b.Date >= DateTime.Today.AddDays(-30) && b.Date < DateTime.Today).OrderByDescending(b => b.Date);
            Assert.Equal(expected.Select(b => (b.Open, b.High, b.Low, b.Close)), App.DettaglioTitoloViewModel.StoricoList.Select(r => (r.Apertura, r.Massimo, r.Minimo, r.Chiusura)));
            phone.Run("back");

            // The country's feed first, then the global one, each newest first.
            TitoliWatchTests.Aggiungi(phone, "eni");
            phone.Run("tap row 1");
            var eni = FinanceData.Current.News.Where(n => n.Symbols.Contains("ENI.MI")).OrderByDescending(n => n.Date).ToList();
            // Compares the news shown with the server's items for one language, in the same
            // newest-first order.
            void Fonte(string lang) => Assert.Equal(eni.Where(n => n.Lang == lang).Select(n => (n.Title, n.Description, n.Link)),
                App.DettaglioTitoloViewModel.NotizieList.Select(r => (r.Title, r.Description, r.Url.ToString())));
            // Global.CurrentCulture chooses the country's feed; it is reset in finally.
            Global.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                phone.Run("tap btnNotizie");
                Fonte("it");
                Assert.Contains("(web page " + eni[0].Link + ")", phone.Run("tap row 1"));
                phone.Run("back");
                // The swap icon switches to the global feed, in English.
                phone.Run("tap ic_swap_horiz_white_24dp.png");
                Fonte("en");
                Assert.NotEmpty(App.DettaglioTitoloViewModel.NotizieList);
            }
            finally { Global.CurrentCulture = CultureInfo.CurrentCulture; }
        }

        [Fact]
        public void TheDailyTabsChartShowsThePeriodsClosesAndTheListBringsTheValuesBack()
        {
            var phone = Indici();
            phone.Run("tap Nasdaq Composite");
            var closes = FinanceData.Current.Find("^IXIC").Bars.Where(b => b.Date >= DateTime.Today.AddDays(-30) && b.Date < DateTime.Today).OrderBy(b => b.Date);
            // The closes run oldest first, with dates in the app's short format; adding "\n" to
            // both sides makes the expected list end at the line's end, so no further point may
            // follow.
            Assert.Contains("chart: History: " + string.Join(", ", closes.Select(b => b.Date.ToString("d", Global.CurrentCulture) + "=" + b.Close.ToString("0.####"))) + "\n",
                phone.Run("tap ic_insert_chart_white_48dp.png") + "\n");
            Assert.Contains("row 1: Last |", phone.Run("tap ic_view_list_white_48dp.png"));
        }

        [Fact]
        public void AnAlertSetOnTheAlertTabIsKeptAfterARestart()
        {
            var phone = Indici();
            phone.Run("tap FTSE MIB");
            phone.Run("tap btnAlert");
            phone.Run("tap swAlert");
            phone.Run("pick pckOperatore 1");
            // Sets operator index 1 with a threshold of 39000.
            phone.Run("type txtAlertValore 39000");
            Assert.Contains("toast: Alert saved", phone.Run("tap btnSalvaAlert"));

            phone = TestData.Phone(newUser: false);
            var push = Assert.Single(App.MainModel.TitoliPush);
            // After the restart there is one push entry for FTSE MIB, enabled, with the operator
            // and value as they were saved.
            Assert.Equal(("ftsemib.mi", true, 1, 39000m), (push.Codice, push.AlertAbilitato, push.AlertOperatoreIndex, push.AlertValore));
            phone.Run("tap FTSE MIB");
            Assert.Contains("<39000>", phone.Run("tap btnAlert"));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using vStock.Common;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The best and worst page, through the phone.</summary>
    public class MiglioriPeggioriTests
    {
        // On a busy machine the phone can fall idle while the app still works off the main thread:
        // the tests wait for the app's own signs (the start's info loaded, the page's result shown).
        static PhoneDevice.Handset Avvia(bool newUser = true)
        {
            var phone = TestData.Phone(newUser);
            SpinWait.SpinUntil(() => Global.InfoInizialiCaricate, 20000);
            return phone;
        }

        static PhoneDevice.Handset ApriMenu()
        {
            var phone = Avvia();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            return phone;
        }

        /// <summary>Runs the command, then gives the best/worst page once it shows its rows or the unavailable message.</summary>
        static string Mostra(PhoneDevice.Handset phone, string command)
        {
            phone.Run(command);
            string screen = "";
            SpinWait.SpinUntil(() => (screen = phone.Run("screen")).StartsWith("== Best and worst") && !screen.Contains("(busy)")
                && (screen.Contains("row 1:") || screen.Contains("Server unavailable")), 20000);
            return screen;
        }

        static List<string> Codici(string screen) =>
            screen.Split('\n').Where(l => l.StartsWith("row ")).Select(l => l.Split(": ")[1].Split(" | ")[0]).ToList();

        /// <summary>The server's gainers, then its losers, each from the largest change.</summary>
        static (List<string>, List<string>) DalServer(Func<string, bool> filtro)
        {
            var azioni = FinanceServer.FinanceData.Current.Instruments.Where(i => i.Type == "EQUITY" && filtro(i.Symbol)).OrderByDescending(i => i.ChangePercent).ToList();
            return (azioni.Where(i => i.Change > 0).Select(i => i.Symbol).ToList(), azioni.Where(i => i.Change < 0).Reverse().Select(i => i.Symbol).ToList());
        }

        [Fact]
        public void BothTabsListTheServerStocksInTheOrderOfTheirChange()
        {
            var phone = ApriMenu();
            var (migliori, peggiori) = DalServer(s => true);
            Assert.Equal(migliori, Codici(Mostra(phone, "tap Best and worst")));
            var screen = Mostra(phone, "tap btnPeggiori");
            Assert.Equal(peggiori, Codici(screen));
            foreach (var (i, riga) in peggiori.Select((c, n) => (FinanceServer.FinanceData.Current.Find(c), n + 1)))   // the name, price and change
                Assert.Contains("row " + riga + ": " + i.Symbol + " | " + i.ShortName + " | " + (decimal)(double)i.Last.Close + " | " + i.ChangePercent.ToString("0.00") + "%", screen);
        }

        [Fact]
        public void WithTheItalianLanguageOnlyMilanStocksShow()
        {
            // The phone's language: Java's locale follows the UI thread's culture, which the app reads at start.
            var (cultura, globale) = (Android.MainThread.Invoke(() => CultureInfo.CurrentCulture), Global.CurrentCulture);
            Android.MainThread.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("it-IT"));
            try
            {
                var phone = ApriMenu();
                var (migliori, peggiori) = DalServer(s => s.EndsWith(".MI"));
                Assert.Equal(migliori, Codici(Mostra(phone, "tap Best and worst")));
                Assert.Equal(peggiori, Codici(Mostra(phone, "tap btnPeggiori")));
                Assert.NotEmpty(peggiori);
            }
            finally
            {
                Android.MainThread.Invoke(() => CultureInfo.CurrentCulture = cultura);
                Global.CurrentCulture = globale;
            }
        }

        [Fact]
        public void AddToWatchListPutsTheStockInTheWatchList()
        {
            var phone = ApriMenu();
            Mostra(phone, "tap Best and worst");
            var codice = Codici(Mostra(phone, "tap btnPeggiori"))[0];
            Assert.Contains("slide menu: " + codice, phone.Run("tap row 1"));
            Assert.Contains("dialog: vStock - " + codice, phone.Run("tap Add to watch list"));
            Assert.DoesNotContain("slide menu:", phone.Run("answer ok"));
            Assert.Equal(codice, Assert.Single(App.MainModel.TitoliWatchList).Codice);
            Avvia(newUser: false);
            Assert.Equal(codice, Assert.Single(App.MainModel.TitoliWatchList).Codice);
        }

        [Fact]
        public void WithTheSourceDownThePageSaysTheServerIsUnavailable()
        {
            var phone = ApriMenu();
            var server = Environment.GetEnvironmentVariable("VSTOCK_SERVER");
            Environment.SetEnvironmentVariable("VSTOCK_SERVER", server + "/nothing-here");   // every URL not found
            string screen;
            try { screen = Mostra(phone, "tap Best and worst"); }
            finally { Environment.SetEnvironmentVariable("VSTOCK_SERVER", server); }
            Assert.Contains("Server unavailable", screen);
            Assert.Empty(Codici(screen));
            // Nothing is kept from the failed load: the refresh asks again.
            screen = Mostra(phone, "tap Refresh");
            Assert.DoesNotContain("Server unavailable", screen);
            Assert.Equal(DalServer(s => true).Item1, Codici(screen));
        }
    }
}

/*
 * Drives the watch list and the stock search on the phone. ApriWatchList starts a new user past
 * the tour on the watch list; Aggiungi, also used by the widget tests, adds the first search row
 * from the menu. The tests check the rows, the currency taken from the exchange, the server's
 * price and change, that adding and removing survive a relaunch, and that a blank search empties
 * the rows.
 */
using System.Linq;
using vStock.Common.Entities;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The watch list and the stock search, through the phone.</summary>
    public class TitoliWatchTests
    {
        static PhoneDevice.Handset ApriWatchList()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            phone.Run("tap Watch list");
            return phone;
        }

        /// <summary>From the menu, adds to the watch list the first stock the search finds for the text.</summary>
        internal static string Aggiungi(PhoneDevice.Handset phone, string testo)
        {
            phone.Run("menu");
            phone.Run("tap Watch list");
            phone.Run("tap Add");
            phone.Run("type txtDescrizioneParziale " + testo);
            return phone.Run("tap row 1");
        }

        [Fact]
        public void ASearchedStockIsAddedWithItsServerPriceKeptAndRemoved()
        {
            var phone = ApriWatchList();
            phone.Run("tap Add");
            var ricerca = phone.Run("type txtDescrizioneParziale apple");
            Assert.Contains("row 1: AAPL | Apple Inc. | NasdaqGS | USD", ricerca);
            Assert.Single(App.RicercaTitoloViewModel.TitoliList, t => t.Codice == "AAPL");   // listed once, though searched twice
            // A Copenhagen stock is in Danish krone, as its exchange.
            var novo = new FinanceServer.Instrument { Symbol = "NOVO-B.CO", Name = "Novo Nordisk A/S", Type = "EQUITY", Exchange = "CPH", Currency = "DKK" };
            // Added to the server's instruments for one search and removed in finally so later
            // tests never find it.
            FinanceServer.FinanceData.Current.Instruments.Add(novo);
            try { Assert.Contains("row 1: NOVO-B.CO | Novo Nordisk A/S | CPH | DKK", phone.Run("type txtDescrizioneParziale novo")); }
            finally { FinanceServer.FinanceData.Current.Instruments.Remove(novo); }
            // Searches again so row 1 is the dollar stock before it is picked.
            phone.Run("type txtDescrizioneParziale apple");
            // The server's change, -0.93495%, at the app's two places.
            Assert.Contains("row 1: AAPL | Apple Inc. | 199.2 | -0.93%", phone.Run("tap row 1"));

            // The relaunch reads the list back from storage.
            phone = TestData.Phone(newUser: false);
            phone.Run("menu");
            Assert.Contains("row 1: AAPL", phone.Run("tap Watch list"));
            Assert.Contains("No stock", phone.Run("tap Remove"));
            Assert.Empty(App.MainModel.TitoliWatchList);
            // Another relaunch shows the removal was stored.
            TestData.Phone(newUser: false);
            Assert.Empty(App.MainModel.TitoliWatchList);
        }

        [Fact]
        public void AnEmptySearchClearsTheRows()
        {
            ApriWatchList().Run("tap Add");
            var ricerca = App.RicercaTitoloViewModel;
            ricerca.DescrizioneParziale = "eni";
            // Run on the main thread and awaited so the rows are updated before the assert.
            Android.MainThread.Invoke(() => ricerca.AggiornaRicerca()).Wait();
            Assert.NotEmpty(ricerca.TitoliList);
            // Spaces alone count as an empty search.
            ricerca.DescrizioneParziale = "  ";
            Android.MainThread.Invoke(() => ricerca.AggiornaRicerca()).Wait();
            Assert.Empty(ricerca.TitoliList);
        }
    }
}

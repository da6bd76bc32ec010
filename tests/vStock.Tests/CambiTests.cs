/*
 * Drives the currencies page on a simulated phone and checks it against the test finance server's
 * rate series. ApriCambi skips the start tour and opens the page through the menu. Each test then
 * compares the phone's screen text, and the view models in App, with values recomputed from
 * FinanceData.Current. A pair that the server quotes only the other way round is expected as the
 * reciprocal of the server's close, both for the list's rate and for the detail's history.
 */
using System;
using System.Linq;
using FinanceServer;
using PhoneDevice;
using vStock.Common;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The currencies: the rates from the reference currency, the favourites, the converter and the history of a pair.</summary>
    public class CambiTests
    {
        /// <summary>
        /// Returns the screen text after the final tap, which is the currencies page as it first
        /// appears.
        /// </summary>
        internal static string ApriCambi(Handset phone)
        {
            phone.Run("tap btnSalta");
            phone.Run("menu");
            return phone.Run("tap Currencies");
        }

        [Fact]
        public void TheListHoldsTheServerRatesFromTheReferenceCurrency()
        {
            var screen = ApriCambi(TestData.Phone());
            string rif = Global.ImpostazioniApp.DivisaDiRiferimento;
            // First below throws if no pair is inverted, so the seeded data must hold at least one
            // such pair.
            var coppie = Global.DiviseListEnt.GetDivise.Where(d => !d.DivisaDiRiferimento).ToList();
            // The phone's culture gives USD: the server quotes GBP_USD, EUR_USD... and no USD_GBP.
            var invertita = coppie.First(d => d.IsInverted);
            foreach (var d in coppie)
            {
                // The close is rounded to four decimals before it is inverted: for an inverted
                // pair with a GBP_USD close of 1.25, the expected value is 1 / 1.2500 = 0.8.
                var bid = Math.Round(FinanceData.Current.Rate(d.IsInverted ? d.DivisaA + "_" + rif : d.Key).Last.Close, 4);
                var cambio = App.MainModel.CambiWatchList.Single(c => c.DivisaA == d.DivisaA);
                Assert.Equal((d.Key, rif, d.IsInverted ? 1 / bid : bid), (cambio.Codice, cambio.DivisaDa, cambio.Valore));
            }
            var valore = App.MainModel.CambiWatchList.Single(c => c.DivisaA == invertita.DivisaA).Valore;
            // The row shows the pair as reference/other currency, with the value at four decimals;
            // this is checked for the inverted pair.
            Assert.Contains(": " + rif + "/" + invertita.DivisaA + " | " + invertita.Description + " | " + valore.ToString("0.0000"), screen);
        }

        [Fact]
        public void AFavouriteSurvivesARestartAndCanBeRemoved()
        {
            var phone = TestData.Phone();
            ApriCambi(phone);
            // CambiList is zero-based while screen rows count from 1, so index 2 is row 3; once it
            // is a favourite, the item moves to row 1 with a star.
            var item = App.CambiWatchViewModel.CambiList[2];
            Assert.Contains("row 1: " + item.Cambio + " | " + item.Descrizione + " | " + item.Valore.Value.ToString("0.0000") + " | ★", phone.Run("tap row 3 imgPreferitoAdd"));

            // newUser: false starts a new phone over the stored data, so the favourite has to come
            // back from storage.
            var screen = ApriCambi(TestData.Phone(newUser: false));
            Assert.Contains("row 1: " + item.Cambio + " | " + item.Descrizione, screen);
            Assert.Contains("★", screen);
            Assert.DoesNotContain("★", phone.Run("tap row 1 imgPreferitoRemove"));
            Assert.Empty(App.CambiWatchViewModel.CambiPreferiti);
        }

        [Fact]
        public void TheDetailConvertsAtTheCurrentRateAndShowsTheDailyRates()
        {
            var phone = TestData.Phone();
            ApriCambi(phone);
            // Takes the first pair whose series is quoted in its own direction; IndexOf + 1 turns
            // its list index into the screen row.
            var item = App.CambiWatchViewModel.CambiList.First(c => FinanceData.Current.Rate(c.Codice) != null);
            phone.Run("tap row " + (App.CambiWatchViewModel.CambiList.IndexOf(item) + 1));
            Assert.Equal(item.Cambio, App.DettaglioCambiViewModel.Titolo);

            var serie = FinanceData.Current.Rate(item.Codice);
            decimal cambio = serie.Last.Close;
            var screen = phone.Run("type txtImporto 250");
            // Both directions use the last close: with a rate of 1.1, the screen shows 275 one way
            // and 227.2727 the other, with 0.#### dropping trailing zeros.
            Assert.Contains("250 " + item.DivisaDa + " = " + (250 * cambio).ToString("0.####") + " " + item.DivisaA, screen);
            Assert.Contains("250 " + item.DivisaA + " = " + (250 / cambio).ToString("0.####") + " " + item.DivisaDa, screen);

            // Keeps the bars from one month before today up to today, both ends included, compared
            // in UTC.
            bool Mese(Bar b) => b.Date >= DateTime.Today.AddMonths(-1).ToUniversalTime() && b.Date <= DateTime.Today.ToUniversalTime();
            var barre = serie.Bars.Where(Mese).ToList();
            // The history entries must match the month's bars in order, date by date, with closes
            // rounded to four decimals.
            Assert.Equal(barre.Select(b => (b.Date.Date, Math.Round(b.Close, 4))), App.DettaglioCambiViewModel.StoricoCambi.Select(c => (c.Data.Date, c.Valore)));
            Assert.Contains("chart: History: " + barre[0].Date.ToShortDateString() + "=" + Math.Round(barre[0].Close, 4) + ", ", phone.Run("tap btnStorico"));
            Assert.Contains("row " + barre.Count + ": " + barre.Last().Date.ToShortDateString(), phone.Run("tap ic_view_list_white_48dp.png"));

            // A pair the server quotes the other way round: the rate and the history are inverted.
            phone.Run("back");
            // Takes a pair whose series exists only as DivisaA_DivisaDa, the reverse of how the
            // pair is listed.
            item = App.CambiWatchViewModel.CambiList.First(c => FinanceData.Current.Rate(c.DivisaA + "_" + c.DivisaDa) != null);
            phone.Run("tap row " + (App.CambiWatchViewModel.CambiList.IndexOf(item) + 1));
            serie = FinanceData.Current.Rate(item.DivisaA + "_" + item.DivisaDa);
            // ValoreCambio is the unrounded reciprocal, while the history rounds each reciprocal
            // to four decimals.
            Assert.Equal(1 / serie.Last.Close, App.DettaglioCambiViewModel.ValoreCambio);
            Assert.Equal(serie.Bars.Where(Mese).Select(b => Math.Round(1 / b.Close, 4)), App.DettaglioCambiViewModel.StoricoCambi.Select(c => c.Valore));
        }
    }
}

/*
 * Drives the 30-minute alarm's work and reads back what it left: posted notifications, cloud rows,
 * settings and pending alarms. Avvia gives every test the same start: no alarms, a fresh phone
 * past the tour, whose end sets the alarm, and no notifications. Each test prepares its state
 * through phone commands or directly in App.MainModel, Global and CrossSettings, then runs
 * "alarm". The alarm's hourly gates are passed by moving the saved timestamps in the settings back
 * 61 minutes instead of waiting. The shared FinanceData.Current news list is restored in a finally
 * block.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using FinanceServer;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Droid;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The 30-minute alarm's work through the phone: price alerts, news, the portfolio's value, boot, the start from a notification.</summary>
    public class BackgroundTests
    {
        /// <summary>
        /// Expectations follow the server's seeded prices: this is the last close of the symbol.
        /// </summary>
        static decimal Close(string symbol) => FinanceData.Current.Find(symbol).Last.Close;

        /// <summary>A new user past the tour, whose end sets the alarm; no other alarm or notification left.</summary>
        internal static PhoneDevice.Handset Avvia()
        {
            // Clears alarms left pending by earlier tests, so the only one is the alarm the tour
            // sets.
            AlarmManager.Reboot();
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            // Drops notifications from earlier tests and from startup, so "notifications" lists
            // only the alarm's output.
            NotificationManager.Posted.Clear();
            return phone;
        }

        [Fact]
        public void AnAlertMetIsNotifiedAndItsNotificationOpensTheAppOnItsPage()
        {
            var phone = Avvia();
            TitoliWatchTests.Aggiungi(phone, "eni");
            phone.Run("tap row 1");
            phone.Run("tap btnAlert");
            phone.Run("tap swAlert");
            phone.Run("pick pckOperatore 0");
            // valore is ENI's close rounded down, so the >= alert is met. For example, a close of
            // 14.37 gives 14, and 14.37 >= 14.
            decimal eni = Close("ENI.MI"), valore = Math.Floor(eni);
            phone.Run("type txtAlertValore " + valore);
            phone.Run("tap btnSalvaAlert");
            // This ENEL alert is added directly with a threshold one above its close, so it is not
            // met and only one notification is expected.
            App.MainModel.TitoliPush.Add(new PushItem { Codice = "ENEL.MI", AlertAbilitato = true, AlertOperatoreIndex = 0, AlertValore = Close("ENEL.MI") + 1 });

            phone.Run("alarm");
            // Each notification prints as "number. title - text".
            Assert.Equal("1. ENI.MI - ENI.MI " + eni + " >= " + valore, phone.Run("notifications"));
            var screen = phone.Run("open-notification 1");
            Assert.Contains("== Watch list", screen);
            Assert.Contains("row 1: ENI.MI", screen);
        }

        [Fact]
        public void NewsNewerThanTheLastCheckAreNotifiedOnce()
        {
            var phone = Avvia();
            Global.ImpostazioniApp.NotificaNuoveNotizie = true;
            // The item is two hours old, newer than the last check, which is set three hours back
            // below.
            var nuova = new NewsItem { Lang = Global.TwoLetterLanguage, Date = DateTime.UtcNow.AddHours(-2), Title = "Borse & tassi", Description = "-", Link = "https://finance.yahoo.com/news/borse", Symbols = new string[0] };
            FinanceData.Current.News.Add(nuova);
            try
            {
                CrossSettings.Current.AddOrUpdateValue("DataUltimaNotifica", DateTime.Now.AddHours(-3));
                phone.Run("alarm");
                Assert.Equal("1. 1 news - Borse & tassi", phone.Run("notifications"));

                // An hour later nothing newer has come.
                NotificationManager.Posted.Clear();
                // Whatever check time the first alarm left is moved back 61 minutes, so the next
                // check is due. The two-hour-old item is older than that mark, so nothing is
                // posted again.
                CrossSettings.Current.AddOrUpdateValue("DataUltimaNotifica", CrossSettings.Current.GetValueOrDefault("DataUltimaNotifica", DateTime.MinValue).AddMinutes(-61));
                phone.Run("alarm");
                Assert.Equal("(no notifications)", phone.Run("notifications"));
            }
            finally { FinanceData.Current.News.Remove(nuova); }
        }

        [Fact]
        public async Task ThePortfolioValueIsWrittenForTodayInTheReferenceCurrencyAtMostHourly()
        {
            var phone = Avvia();
            Global.ImpostazioniApp.DivisaDiRiferimento = "EUR";
            phone.Run("menu");
            phone.Run("tap Portfolio");
            PortafoglioTests.Compra(phone, "vodafone", 1000, 70);
            // A fresh user id makes ElencoPatrimoni list only this test's rows.
            Global.ImpostazioniApp.UserId = Guid.NewGuid().ToString("N");
            // sterlina is one VOD.L share in euros: the close divided by 100 and then by the
            // EUR_GBP close. For example, 150 / 100 / 0.85 ≈ 1.7647. costo is the position's
            // historical cost.
            decimal sterlina = Close("VOD.L") / 100 / FinanceData.Current.Rate("EUR_GBP").Last.Close, costo = App.MainModel.TitoliPortafoglioList[0].ControvaloreStorico;
            // Exactly one row is expected, so a later alarm must update today's row rather than
            // add a new one.
            async Task<PatrimonioEnt> Oggi() => Assert.Single(await Global.CloudService.ElencoPatrimoni(Global.ImpostazioniApp.UserId));

            phone.Run("alarm");
            var riga = await Oggi();
            decimal valore = Math.Round(1000 * sterlina, 2);
            // With sterlina 1.7647, 1000 shares give 1764.71. The gain is that value minus the
            // cost, and the row counts one stock.
            Assert.Equal((DateTime.Today, valore, valore - costo, 1m), (riga.Data.Date, riga.CtvTitoli, riga.PlusMinus, riga.NumeroTitoli));

            // Within the hour a second buy is not valued; an hour later today's row takes it.
            PortafoglioTests.Compra(phone, "vodafone", 1000, 70);
            phone.Run("alarm");
            Assert.Equal(valore, (await Oggi()).CtvTitoli);
            // Moving the last calculation back past the hour lets the next alarm value the 2000
            // shares.
            CrossSettings.Current.AddOrUpdateValue("DataUltimoCalcoloPortafoglio", DateTime.Now.AddMinutes(-61));
            phone.Run("alarm");
            Assert.Equal(Math.Round(2000 * sterlina, 2), (await Oggi()).CtvTitoli);
        }

        [Fact]
        public void WithoutTheAppUnderAnotherLanguageTheAlarmSetsTheAppsLanguageFirst()
        {
            var phone = Avvia();
            Global.ImpostazioniApp.NotificaNuoveNotizie = true;
            Global.ImpostazioniApp.UserId = Guid.NewGuid().ToString("N");
            // The settings are saved before they are dropped, so the alarm has to reload them from
            // storage.
            App.ImpostazioniViewModel.SalvaImpostazioni(false);
            Global.ImpostazioniApp = null;              // the app's process is gone
            // The main thread's culture is German while the alarm runs.
            Android.MainThread.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            try
            {
                phone.Run("alarm");
                Assert.Contains("news", phone.Run("notifications"));
                // The alarm works in the app's own en-US culture and USD currency, not the
                // thread's German culture.
                Assert.Equal(("en-US", "USD"), (Global.CurrentCulture.Name, Global.ImpostazioniApp.DivisaDiRiferimento));
            }
            finally { Android.MainThread.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("en-US")); }
        }

        [Fact]
        public void ABootSetsTheAlarmAgainOnlyWithTheCalculationOn()
        {
            var phone = Avvia();
            // Pending is the manager's live list, so it is read again after each boot.
            var alarms = ((AlarmManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AlarmService)).Pending;
            phone.Run("boot");
            // A boot with the calculation on leaves exactly one AlarmBroadcaster alarm, not a
            // second one beside the tour's.
            Assert.Single(alarms, a => a.Intent.ComponentType == typeof(AlarmBroadcaster));
            phone.Run("menu");
            phone.Run("tap Settings");
            // This tap turns the calculation off. After the next boot nothing is pending, the
            // tour's alarm included.
            phone.Run("tap swCalcolo");
            phone.Run("boot");
            Assert.Empty(alarms);
        }
    }
}

/*
 * Runs the background jobs one at a time or all in sequence. It first loads the app's services and
 * settings when no running app has done so. The watch list, alerts and portfolio are read from the
 * app's MainModel when it exists, and from Storage otherwise. The news and alert checks end in
 * Android notifications whose intent carries start parameters for MainActivity. The portfolio job
 * prices a copy of the portfolio and writes today's value row to the cloud service. The times of
 * the last news check and last calculation are kept in CrossSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Droid.Services;
using vStock.ViewModels;

namespace vStock.Droid
{
    /// <summary>
    /// The work the 30-minute alarm starts, with or without the app open: it notifies new news and
    /// the price alerts met, and keeps the portfolio's value in the cloud for the net-worth chart.
    /// </summary>
    public class AlarmBroadcasterTask
    {
        public enum TipoBackugroundJob { All, NotificaNotizie, VerificaTitoliPush, VerificaCalcoloPortafoglio, CalcolaPortafoglio }

        /// <summary>
        /// Every notification posts on this channel, which Notifica creates before each post.
        /// </summary>
        const string channelId = "com.personalstock.channelbase";
        /// <summary>
        /// News always uses the same id, so a newer news notification replaces the older one.
        /// Alerts take consecutive ids from idNotificaAlert in each run (1300, 1301, ...), so each
        /// alert shows separately.
        /// </summary>
        const int idNotificaNotizie = 1200;
        const int idNotificaAlert = 1300;

        /// <summary>
        /// Read only when App.MainModel is null, that is, when the app is not running.
        /// </summary>
        Storage storage = new Storage();

        /// <summary>
        /// Runs one job; the verification job answers whether the portfolio needs calculating,
        /// the others whether they ran. All runs each of them in turn.
        /// </summary>
        public async Task<bool> EseguiBackground(Context context, Intent intent, TipoBackugroundJob tipoJob)
        {
            await Inizializza();
            switch (tipoJob)
            {
                case TipoBackugroundJob.NotificaNotizie:
                    return await NotificaNotizie(context);
                case TipoBackugroundJob.VerificaTitoliPush:
                    return await VerificaTitoliPush(context);
                case TipoBackugroundJob.VerificaCalcoloPortafoglio:
                    // True only when the portfolio has stocks, background calculation is on and a
                    // user id exists, since the cloud row is saved under that id.
                    return (await TitoliPortafoglio()).Count > 0 && Global.ImpostazioniApp.CalcoloPtfBackground && Global.ImpostazioniApp.UserId != "";
                case TipoBackugroundJob.CalcolaPortafoglio:
                    return await CalcolaPortafoglio();
                default:
                    await NotificaNotizie(context);
                    // Only this path records the check time, so the next run notifies only items
                    // published after now.
                    CrossSettings.Current.AddOrUpdateValue("DataUltimaNotifica", DateTime.Now, null);
                    await VerificaTitoliPush(context);
                    // Reuses the verification case, so All calculates under the same conditions as
                    // a separate check.
                    if (await EseguiBackground(context, intent, TipoBackugroundJob.VerificaCalcoloPortafoglio))
                        await CalcolaPortafoglio();
                    return true;
            }
        }

        /// <summary>Without the app running, the services and settings are read as the app does at start.</summary>
        async Task Inizializza()
        {
            // Settings already loaded mean the app's start-up ran, so nothing is loaded twice.
            if (Global.ImpostazioniApp != null)
                return;
            App.ImpostaServizi(new CreateService());
            new Locale_Android().SetLocale();
            App.CaricaImpostazioni();
            try
            {
                // NotificaNotizie reads its news sources from GlobalSettings. When the cloud read
                // fails, whatever GlobalSettings held stays.
                Global.GlobalSettings = await Global.CloudService.LetturaSettings();
            }
            catch (Exception)
            {
                // The default settings stay.
            }
        }

        /// <summary>
        /// The running app's in-memory portfolio, or the saved one; with neither, an empty list.
        /// </summary>
        async Task<IList<StockEnt>> TitoliPortafoglio() =>
            App.MainModel?.TitoliPortafoglioList ?? await storage.LoadTitoliPF<IList<StockEnt>>(new List<StockEnt>());

        /// <summary>One notification for the news published since the last check, when the user wants them.</summary>
        async Task<bool> NotificaNotizie(Context context)
        {
            if (!Global.ImpostazioniApp.NotificaNuoveNotizie || Global.GlobalSettings.FontiNewsList == null)
                return false;
            // DateTime.MinValue when nothing has been saved, so the first run counts every dated
            // item.
            DateTime ultimaNotifica = CrossSettings.Current.GetValueOrDefault("DataUltimaNotifica", DateTime.MinValue, null);
            var nuove = new List<(DateTime Data, string Titolo)>();
            // Only the first five enabled sources, in list order, are read.
            foreach (var fonte in Global.GlobalSettings.FontiNewsList.Where(f => f.IsEnabled).Take(5))
            {
                try
                {
                    // Each feed gets its own 15-second limit. A timeout or parse error is caught
                    // below and skips only that feed.
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                    {
                        var feed = XElement.Parse(await client.GetStringAsync(Global.MapUrl(fonte.Url)));
                        foreach (var item in feed.Descendants("item"))
                        {
                            // Items without a parsable pubDate are skipped. Dates are compared in
                            // local time, the same time the check date is saved in.
                            if (DateTimeOffset.TryParse((string)item.Element("pubDate"), out var data) && data.LocalDateTime > ultimaNotifica)
                                nuove.Add((data.LocalDateTime, System.Net.WebUtility.HtmlDecode((string)item.Element("title"))));
                        }
                    }
                }
                catch (Exception)
                {
                    // A feed that cannot be read leaves the others.
                }
            }
            if (nuove.Count == 0)
                return false;
            // For example, three new items give the title "3 news" with the newest item's headline
            // as text.
            var ultima = nuove.OrderByDescending(n => n.Data).First();
            Notifica(context, idNotificaNotizie, nuove.Count + " news", ultima.Titolo, "news", "", "");
            return true;
        }

        /// <summary>Notifies each enabled price alert whose stock's price is past its value: 0 above, 1 below.</summary>
        async Task<bool> VerificaTitoliPush(Context context)
        {
            // Only alerts that are enabled and have a threshold are checked; with none, no quote
            // is requested.
            var titoliPush = (App.MainModel?.TitoliPush ?? await storage.LoadTitoliPush<IList<PushItem>>(new List<PushItem>()))
                .Where(p => p.AlertAbilitato && p.AlertValore.HasValue).ToList();
            if (titoliPush.Count == 0)
                return false;
            // Each code is quoted once, even when several alerts watch it.
            var quotazioni = await new StockServices("alert", true).GetStockQuote(titoliPush.Select(p => p.Codice).Distinct().ToList());
            var watch = App.MainModel?.TitoliWatchList ?? await storage.LoadTitoliWatch<IList<StockEnt>>(new List<StockEnt>());
            var portafoglio = await TitoliPortafoglio();
            int i = 0;
            foreach (var alert in titoliPush)
            {
                // Symbols are matched ignoring case. An alert with no quote is skipped.
                var prezzo = quotazioni.FirstOrDefault(q => q.Symbol.ToLower() == alert.Codice.ToLower())?.LastPrice;
                if (prezzo == null)
                    continue;
                // For example, a threshold of 10 and a price of 10.5: with index 0 the alert is
                // met and the text reads "CODE 10.5 >= 10"; with index 1 it is not met.
                bool raggiunto = alert.AlertOperatoreIndex == 0 ? prezzo >= alert.AlertValore : prezzo <= alert.AlertValore;
                if (!raggiunto)
                    continue;
                // The watch list is checked before the portfolio, and any other stock maps to
                // Indici. The value goes as a number in thirdinfo.
                var funzione = watch.Any(t => t.Codice == alert.Codice) ? FunzioneAttualeEnum.TitoliWatch
                    : portafoglio.Any(t => t.Codice == alert.Codice) ? FunzioneAttualeEnum.Portafoglio : FunzioneAttualeEnum.Indici;
                Notifica(context, idNotificaAlert + i++, alert.Codice,
                    alert.Codice + " " + prezzo + (alert.AlertOperatoreIndex == 0 ? " >= " : " <= ") + alert.AlertValore,
                    "alert", alert.Codice, ((int)funzione).ToString());
            }
            // True only when at least one notification was posted.
            return i > 0;
        }

        /// <summary>
        /// Values the portfolio at the current prices and rates, as the portfolio page does, and keeps
        /// today's value and result in the cloud.
        /// </summary>
        async Task<bool> CalcolaPortafoglio()
        {
            // A serialized copy, so the prices set below do not change the running app's stocks.
            var titoli = Global.CopyObject((await TitoliPortafoglio()).ToList());
            var quotazioni = await new StockServices("portfolio stock", true).GetStockQuote(titoli.Select(t => t.Codice).ToList());
            string riferimento = Global.ImpostazioniApp.DivisaDiRiferimento;
            // Rates are requested only for currencies other than the reference one. With none, no
            // call is made, and a null answer becomes an empty list.
            var divise = titoli.Select(t => t.Divisa).Where(d => d != riferimento).Distinct().ToList();
            var cambi = divise.Count == 0 ? new List<CambioEnt>() : await new StockServices("cambi", true).GetCambiAttuali(riferimento, divise) ?? new List<CambioEnt>();
            foreach (var titolo in titoli)
            {
                var prezzo = quotazioni.FirstOrDefault(q => q.Symbol.ToLower() == titolo.Codice.ToLower())?.LastPrice;
                if (prezzo == null)
                    continue;
                // A currency without a rate is valued at 1. A stock without a quote keeps its
                // previous current value.
                decimal cambio = titolo.Divisa == riferimento ? 1 : cambi.FirstOrDefault(c => c.DivisaA == titolo.Divisa)?.Valore ?? 1;
                // A stock with no total quantity is valued with quantity 0.
                titolo.ControvaloreAttuale = PortafoglioViewModel.Controvalore(titolo, titolo.QuantitaTot ?? 0, prezzo.Value, cambio);
            }
            decimal plusMinus = 0, plusMinusPerc = 0, storico = 0, attuale = 0, totale = 0;
            // Only stocks with a current value count in the totals, as on the portfolio page.
            Global.CalcolPlusMinusPF(titoli, ref plusMinus, ref plusMinusPerc, ref storico, ref attuale, ref totale);
            var patrimonio = new PatrimonioEnt
            {
                UserId = Global.ImpostazioniApp.UserId,
                Data = DateTime.Now,
                CtvTitoli = attuale,
                PlusMinus = plusMinus,
                // The net-worth chart plots this against a base of 100.
                PercPlusMinus = 100 + plusMinusPerc,
                NumeroTitoli = titoli.Count
            };
            // LeggiPatrimonio gives an empty row (no user) when today has none yet.
            bool salvato = (await Global.CloudService.LeggiPatrimonio(patrimonio.UserId, DateTime.Today))?.UserId != null
                ? await Global.CloudService.AggiornaPatrimonio(patrimonio)
                : await Global.CloudService.InserisciPatrimonio(patrimonio);
            // Stored whether or not the cloud save succeeded.
            CrossSettings.Current.AddOrUpdateValue("DataUltimoCalcoloPortafoglio", DateTime.Now, null);
            return salvato;
        }

        /// <summary>A notification that opens the app with the given start parameters.</summary>
        static void Notifica(Context context, int id, string titolo, string testo, string maininfo, string secondinfo, string thirdinfo)
        {
            // ClearTop, so the activity is brought to the top with these extras rather than
            // another being stacked over it.
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("maininfo", maininfo);
            intent.PutExtra("secondinfo", secondinfo);
            intent.PutExtra("thirdinfo", thirdinfo);
            // The notification id doubles as the request code, so each alert keeps its own intent.
            // UpdateCurrent replaces the extras of an earlier intent with the same id.
            var pendingIntent = PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.UpdateCurrent);
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Creating a channel that already exists leaves it unchanged, so this is harmless on
            // every post.
            notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, "Personal stock notification", NotificationImportance.Default));
            var notification = new Notification.Builder(context)
                .SetSmallIcon(Resource.Drawable.NotificationIcon)
                .SetContentTitle(titolo)
                .SetContentText(testo)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetChannelId(channelId)
                .Build();
            // Posting with an id already shown replaces that notification.
            notificationManager.Notify(id, notification);
        }
    }
}

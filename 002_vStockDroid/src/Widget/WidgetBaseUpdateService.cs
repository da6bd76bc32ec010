/*
 * Runs a started service that refreshes one kind of home-screen stock widget, chosen by the
 * "widgetType" extra ("watchlist", "pf" or "indexes"). OnStart calls its steps in a fixed order.
 * Inizializza reads the extras and builds the shared header view. LetturaTitoliStorage loads the
 * stock list and the provider component. LetturaPrezziCloud fetches quotes when online and
 * serializes the list. CreateView wires the buttons and gives each widget instance a list adapter.
 * The steps share their state through fields. A failure while loading or pricing is logged, and
 * the widget is still drawn from whatever list is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Java.Lang;
using Plugin.Settings;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Droid.Services;
using Xamarin.Essentials;
using static Android.App.Notification;
using static Android.Widget.AdapterView;
using Application = Android.App.Application;

namespace vStock.Droid.Widget
{
    /// <summary>
    /// Abstract base: the subclasses only copy the extras and then call this OnStart.
    /// </summary>
    [Service]
    public abstract class WidgetBaseUpdateService : Service
    {
        /// <summary>
        /// Selects the storage list, header image, provider class and notification id; each switch
        /// below ignores any other value.
        /// </summary>
        public string tipoWidget = "";
        /// <summary>
        /// Notification id, set to 101, 102 or 103 by widget kind in PrepareForeground.
        /// </summary>
        private int numeroId = 101;
        
        private AppWidgetManager manager;
        public int[] appWidgetIds;
        
        /// <summary>
        /// Provider-wide view that carries the refresh timestamp, the header image and both click
        /// handlers.
        /// </summary>
        private RemoteViews stockListView;
        /// <summary>
        /// Provider component for the current kind, set in LetturaTitoliStorage and used for every
        /// full widget update.
        /// </summary>
        private ComponentName me;
        private Storage storage;
        private LocalStorageService storageService;
        /// <summary>
        /// Stocks to display; quotes are written into these entries in place.
        /// </summary>
        private IList<StockEnt> titoliList;
        /// <summary>
        /// Serialized titoliList, passed to WidgetService through the "titoliwatch" extra.
        /// </summary>
        private string titoliWatchSer = "";
        private string backgroundChannel = "";
        private IList<StockValues> stockValues;

        /// <summary>
        /// Async void: control goes back to the caller at the first await, while the foreground
        /// notification keeps the service running until StopSelf.
        /// </summary>
        public override async void OnStart(Intent intent, int startId)
        {
            if (Inizializza(intent, startId))
            {
                // Providers start this with StartForegroundService, so Android requires
                // StartForeground soon after; that is why it comes before any awaited work.
                PrepareForeground("Updating widget", true);

                try
                {
                    // Each step has its own try, so a storage failure doesn't stop the price
                    // fetch, and neither stops the view from being drawn.
                    await LetturaTitoliStorage();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Errore titoli storage: " + ex.ToString());
                }

                try
                {
                    await LetturaPrezziCloud();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Errore prezzi cloud: " + ex.ToString());
                }

                CreateView();

                // Passing true removes the foreground notification; then the service stops.
                StopForeground(true);
                // Stops the service only if startId is still the latest start request, so a newer
                // refresh that is already queued keeps it alive.
                StopSelf(startId);
            }
        }


        /// <summary>
        /// Builds fresh state on each start and returns false only if reading the extras throws.
        /// Missing extras leave tipoWidget and appWidgetIds null, and it still returns true.
        /// </summary>
        private bool Inizializza(Intent intent, int startId)
        {
            System.Console.WriteLine("PersonalStock - widget: Inizializza");
            storage = new Storage();
            titoliList = new List<StockEnt>();
            
            manager = AppWidgetManager.GetInstance(this);
            try
            {
                tipoWidget = intent.Extras?.GetString("widgetType");
                appWidgetIds = intent.Extras?.GetIntArray("appWidgetIds");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Inizializza Error: " + ex.ToString());
                return false;
            }

            stockListView = new RemoteViews(Application.Context.PackageName, Resource.Layout.appwidget);

            // Stamps the header with the local time of this refresh.
            stockListView.SetTextViewText(Resource.Id.lbl_data, DateTime.Now.ToString());

            return true;
        }

        /// <summary>
        /// Loads the list for the current kind, sets the header image and provider component, then
        /// pushes the header to every instance of that provider before any prices arrive.
        /// </summary>
        private async Task LetturaTitoliStorage()
        {
            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : LetturaTitoliStorage");

            switch (tipoWidget)
            {
                case "watchlist":
                    titoliList = await storage.LoadTitoliWatch<IList<StockEnt>>(titoliList);
                    me = new ComponentName(Application.Context, Class.FromType(typeof(WordWidgetWatchList)).Name);
                    stockListView.SetImageViewResource(Resource.Id.image, Resource.Drawable.widgetheaderwatchlist);
                    break;
                case "pf":
                    titoliList = await storage.LoadTitoliPF<IList<StockEnt>>(titoliList);
                    me = new ComponentName(Application.Context, Class.FromType(typeof(WordWidgetPF)).Name);
                    stockListView.SetImageViewResource(Resource.Id.image, Resource.Drawable.widgetheaderpf);
                    break;
                case "indexes":
                    // Only indexes marked IsEnabled are shown.
                    titoliList = (await storage.LoadIndexes<IList<StockEnt>>(titoliList)).Where(t => t.IsEnabled).ToList();
                    stockListView.SetImageViewResource(Resource.Id.image, Resource.Drawable.widgetheaderindexes);
                    me = new ComponentName(Application.Context, Class.FromType(typeof(WordWidgetIndexes)).Name);
                    break;
            }

            manager.UpdateAppWidget(me, stockListView);
        }

        /// <summary>
        /// Quotes are fetched only when Connectivity reports internet access. The list is always
        /// serialized afterwards, with null replaced by an empty list, so the adapter intent always
        /// carries a list.
        /// </summary>
        private async Task LetturaPrezziCloud()
        {
            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : LetturaPrezziCloud");

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                Task task = null;
                try
                {
                    task = LetturaPrezziTitoli();

                    // With a single task, WhenAll just awaits that task, and its exception lands
                    // in the catch below.
                    await Task.WhenAll(task);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Errore prezzi titoli: " + ex.ToString());
                }
            }
            storageService = new LocalStorageService();
            if (titoliList == null)
            {
                titoliList = new List<StockEnt>();
            }
            titoliWatchSer = storageService.Serialize(titoliList);
        }




        /// <summary>
        /// Records the widget kind in the settings under "widget_&lt;kind&gt;", then wires the
        /// buttons, then attaches a list adapter to each instance.
        /// </summary>
        private void CreateView()
        {
            switch (tipoWidget)
            {
                case "watchlist":
                    CrossSettings.Current.AddOrUpdateValue("widget_watchlist", "watchlist");
                    break;
                case "pf":
                    CrossSettings.Current.AddOrUpdateValue("widget_pf", "pf");
                    break;
                case "indexes":
                    CrossSettings.Current.AddOrUpdateValue("widget_indexes", "indexes");
                    break;
            }
            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : CreateView");

            // The click handlers join the header and timestamp in stockListView, so the full
            // update below keeps them all.
            RegisterClicks(tipoWidget, me, manager, Application.Context, appWidgetIds, stockListView);

            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : call updateWidgetListView");

            // Every instance gets its own RemoteViews and adapter intent, added to its views by a
            // partial update. A null appWidgetIds throws here.
            for (int i = 0; i < appWidgetIds.Length; ++i)
            {
                RemoteViews remoteViews = updateWidgetListView(Application.Context, appWidgetIds[i]);
                manager.PartiallyUpdateAppWidget(appWidgetIds[i], remoteViews);
            }

            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : end updateWidgetListView");
        }

        /// <summary>
        /// Builds the per-instance view whose list is filled by WidgetService from the serialized
        /// stocks.
        /// </summary>
        private RemoteViews updateWidgetListView(Context context, int appWidgetId)
        {
            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : updateWidgetListView");

            // which layout to show on widget
            RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.appwidget);

            // Intent to the service which populates the ListView
            string packageName = context.PackageName;
            Intent intent = new Intent(context, typeof(WidgetService));
            intent.SetPackage(packageName);

            intent.PutExtra("appWidgetId", appWidgetId);
            intent.PutExtra("titoliwatch", titoliWatchSer);
            // Intents that differ only in extras count as equal, so the intent's own URI, which
            // holds the extras, becomes its data; for example, ids 5 and 7 then produce two
            // different adapter intents rather than one shared adapter.
            intent.SetData(Android.Net.Uri.Parse(intent.ToUri(IntentUriType.AndroidAppScheme)));

            remoteViews.SetRemoteAdapter(Resource.Id.listViewStockWidget, intent);

            return remoteViews;
        }


        /// <summary>
        /// Registers two broadcasts to the provider class for the current kind. img_aggiorna sends
        /// APPWIDGET_UPDATE with the ids, which leads back to OnUpdate and a new run of this
        /// service. btn_refresh sends "settingstocks", which the provider turns into opening
        /// MainActivity.
        /// </summary>
        private void RegisterClicks(string tipoWidget, ComponentName me, AppWidgetManager manager, Context context, int[] appWidgetIds, RemoteViews widgetView)
        {
            Intent intentclick = null;

            switch (tipoWidget)
            {
                case "watchlist":
                    intentclick = new Intent(context, typeof(WordWidgetWatchList));
                    break;

                case "pf":
                    intentclick = new Intent(context, typeof(WordWidgetPF));
                    break;

                case "indexes":
                    intentclick = new Intent(context, typeof(WordWidgetIndexes));
                    break;
            }

            // AppWidgetProvider turns APPWIDGET_UPDATE carrying an "appWidgetIds" extra into an
            // OnUpdate call for those ids.
            intentclick.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            
            intentclick.PutExtra("appWidgetIds", appWidgetIds);

            // Both PendingIntents use request code 0 but have different actions, so they stay
            // separate. UpdateCurrent swaps in the newest ids on each run.
            PendingIntent pending = PendingIntent.GetBroadcast(context, 0, intentclick, PendingIntentFlags.UpdateCurrent);

            widgetView.SetOnClickPendingIntent(Resource.Id.img_aggiorna, pending);
            manager.UpdateAppWidget(me, widgetView);


            switch (tipoWidget)
            {
                case "watchlist":
                    intentclick = new Intent(context, typeof(WordWidgetWatchList));
                    break;

                case "pf":
                    intentclick = new Intent(context, typeof(WordWidgetPF));
                    break;

                case "indexes":
                    intentclick = new Intent(context, typeof(WordWidgetIndexes));
                    break;
            }


            // This action is handled only by the providers' own OnReceive.
            intentclick.SetAction("settingstocks");

            intentclick.PutExtra("appWidgetIds", appWidgetIds);
            intentclick.PutExtra("widgetType", tipoWidget);

            pending = PendingIntent.GetBroadcast(context, 0, intentclick, PendingIntentFlags.UpdateCurrent);
            
            widgetView.SetOnClickPendingIntent(Resource.Id.btn_refresh, pending);

            manager.UpdateAppWidget(me, widgetView);
        }


        /// <summary>
        /// Started-only service; binding is refused.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            //I don't need binding.
            return null;
        }


        /// <summary>
        /// Creates the notification channel on Android 8 and later, builds a minimum-priority
        /// ongoing notification, then posts it and makes it the foreground notification, using an
        /// id chosen by widget kind.
        /// </summary>
        private void PrepareForeground(string message, bool primoMessaggio)
        {
            System.Console.WriteLine("personalstock - widget  " + tipoWidget + " oncreate Widget LaunchForeground");

            backgroundChannel = "com.dradaria.personalstock.backgroundwidget";
            Context ctx = Application.Context;


            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                if (primoMessaggio)
                {

                    string name = "PersonalStock background for widget";

                    NotificationImportance notificationImportance = NotificationImportance.Default;
                    NotificationChannel notificationChannel = null;

                    try
                    {
                        notificationChannel = new NotificationChannel(backgroundChannel, name, notificationImportance);
                        notificationChannel.EnableVibration(true);
                        notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                        notificationChannel.SetShowBadge(true);
                        notificationChannel.EnableLights(false);
                        // The channel is built with Default importance but registered with Min,
                        // because this line runs before CreateNotificationChannel.
                        notificationChannel.Importance = NotificationImportance.Min;

                        NotificationManager notificationManager =
                            (NotificationManager)ctx.GetSystemService(Context.NotificationService);
                        notificationManager.CreateNotificationChannel(notificationChannel);


                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine("personalstock - job error: " + ex.ToString());
                    }

                }
            }

            NotificationCompat.Builder builder = new NotificationCompat.Builder(this);
            builder.SetSmallIcon(Resource.Drawable.widgeticon);
            builder.SetContentTitle("Personal stock");
            builder.SetContentText(message);
            builder.SetAutoCancel(true);
            builder.SetOngoing(true);
            builder.SetPriority(NotificationCompat.PriorityMin);
            // The notification is removed after 1000 ms if it is still showing.
            builder.SetTimeoutAfter(1000);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetChannelId(backgroundChannel);
            }
           
            NotificationManager notificationManager2 = (NotificationManager)GetSystemService(NotificationService);

            // Each kind has its own id, so refreshes of different kinds don't replace each other's
            // notification.
            switch (tipoWidget)
            {
                case "watchlist":
                    numeroId = 101;
                    break;

                case "pf":
                    numeroId = 102;
                    break;

                case "indexes":
                    numeroId = 103;
                    break;
            }
            
            notificationManager2.Notify(numeroId, builder.Build());

            // Uses the same id as the Notify call, so the foreground state is tied to the
            // notification already posted.
            StartForeground(numeroId, builder.Notification);
        }

        /// <summary>
        /// Builds a view from widget_bottomtext whose imgTitle opens the fixed URL in an activity
        /// that can view it.
        /// </summary>
        public RemoteViews buildUpdate(Context context)
        {
            Activity MainActx = MainActivity.mainActivity;
            RemoteViews updateViews = new RemoteViews(context.PackageName, Resource.Layout.widget_bottomtext);

            string url = "https://www.microsoft.com";

            if (!string.IsNullOrEmpty(url))
            {
                Intent defineIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, defineIntent, 0);
                updateViews.SetOnClickPendingIntent(Resource.Id.imgTitle, pendingIntent);
            }
            
            return updateViews;
        }


        /// <summary>
        /// Does nothing for an empty or null list; otherwise it requests quotes for every Codice
        /// and merges them with AggiornaPrezzi.
        /// </summary>
        private async Task LetturaPrezziTitoli()
        {
            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : LetturaTitoliWatch1");

            if (titoliList == null || titoliList.Count == 0)
            {
                System.Console.WriteLine("Personal Stock - Widtget " + tipoWidget + " : nessun titolo watch");
                return;
            }

            System.Console.WriteLine("PersonalStock - widget: LetturaTitoliWatch2");

            IStockService _StockService = new StockServices("widget_titoliwatch", true);
            var symbols = titoliList.Select(m => m.Codice).ToList();
            stockValues = await _StockService.GetStockQuote(symbols);

            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : LetturaTitoliWatch3");

            AggiornaPrezzi(stockValues, titoliList);

            System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : LetturaTitoliWatch4");

            _StockService = null;
        }

        /// <summary>
        /// Copies the price, percentage and gain/loss type from each quote onto every entry whose
        /// Codice matches Symbol case-insensitively. For example, a quote for "ENI.MI" updates both
        /// "eni.mi" and "ENI.MI". Null quotes and quotes with no match are ignored, and a null
        /// argument leaves everything unchanged.
        /// </summary>
        public void AggiornaPrezzi(IList<StockValues> stockValues, IList<StockEnt> stockList)
        {
            if (stockValues == null)
            {
                return;
            }
            if (stockList == null)
            {
                return;
            }

            // The given list becomes the list the widget displays.
            titoliList = stockList;

            foreach (StockValues stock in stockValues)
            {
                if (stock == null)
                {
                    continue;
                }
                var titoliInQuestione = stockList.Where(m => m.Codice.ToLower() == stock.Symbol.ToLower());

                if (titoliInQuestione != null && titoliInQuestione.Count() > 0)
                {
                    foreach (var tit in titoliInQuestione)
                    {
                        tit.Percentuale = stock.GainLossPerc;
                        tit.TipoVariazione = stock.TipoGainLoss;
                        tit.Valore = stock.LastPrice;
                    }
                }
            }
        }
    }
}

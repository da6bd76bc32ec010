/*
 * Feeds a scrollable stock list into an Android home-screen widget. The widget host binds
 * WidgetService, which reads a serialized watch list from the intent extra "titoliwatch" and hands
 * it to a WidgetStockListAdapter. The adapter deserializes that list once in its constructor and
 * turns each entry into one RemoteViews row. Its LetturaTitoliWatch and AggiornaPrezzi methods can
 * instead load the portfolio from storage, fetch quotes and copy prices and alert settings into
 * the same list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Common.Interfaces;
using vStock.Common.Services;
using vStock.Droid.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace vStock.Droid.Widget
{
    /// <summary>
    /// The BindRemoteviews permission and Exported = false restrict who can bind this service, so
    /// the widget host is what asks it for a factory.
    /// </summary>
    [Service(Permission = Android.Manifest.Permission.BindRemoteviews, Exported = false)]
    public class WidgetService : RemoteViewsService
    {
        public override IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            // If the intent has no extras the string is null, and the adapter starts with an empty
            // list, so Count is 0.
            var titoliWatchSer = intent.Extras?.GetString("titoliwatch");

            return new WidgetStockListAdapter(ApplicationContext,titoliWatchSer);
        }
    }

    [Service()]
    public class WidgetSettingsService : Android.App.Service
    {
         public override async void OnStart(Intent intent, int startId)
        {
        }

        /// <summary>
        /// Returning null means clients cannot bind to this service; it can only be started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {

            return null;
        }
    }

     /// <summary>
     /// Serves the rows of the widget list from titoliWatchList, whose size and order fix Count and
     /// each row's position.
     /// </summary>
     public class WidgetStockListAdapter : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
     {
        /// <summary>
        /// The single source for Count and GetViewAt; AggiornaPrezzi replaces it with the list it
        /// is given.
        /// </summary>
        IList<StockEnt> titoliWatchList;
        IList<StockValues> stockValues;
        Context context;
        public WidgetStockListAdapter(Context contextNew,string titoliWatchSer)
        {
            context = contextNew;
            titoliWatchList = new List<StockEnt>();
            // A null or empty string skips deserialization and keeps the empty list.
            if (titoliWatchSer != null && titoliWatchSer != "")
            {
                var ls = new LocalStorageService();
                // The runtime type of the empty List<StockEnt> tells Deserialize what to build.
                titoliWatchList = (IList<StockEnt>)ls.Deserialize(titoliWatchSer, titoliWatchList.GetType());
            }
            PopulateStockList();
        }
        
        async void PopulateStockList()
        {
            
          
        }

        public int Count
        {
            get
            {
 
                return titoliWatchList.Count;
            }
        }

        public long GetItemId(int position)
        {
            // Each row's id is its index, which HasStableIds reports as stable.
            return position;
        }

        public RemoteViews GetViewAt(int position)
        {
            // инициализируем элемент списка
      
            RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.widget_stockwatch_item);
            // position is expected in the range 0 to Count - 1.
            StockEnt titolo = titoliWatchList[position];
            remoteViews.SetTextViewText(Resource.Id.widget_titolo, titolo.Codice);
            // Code and description share a 20-character budget; for Codice "ENI" (3 chars) the
            // description is cut to 17 chars. A code of exactly 20 chars leaves an empty
            // description, and a longer one makes the length negative, so Substring throws.
            int dimensioneDescrizione = 20 - titolo.Codice.Length;
            if (titolo.Descrizione.Length > dimensioneDescrizione)
            {
                remoteViews.SetTextViewText(Resource.Id.widget_descrizionetitolo, titolo.Descrizione.Substring(0, dimensioneDescrizione));
            }
            else
            {
                remoteViews.SetTextViewText(Resource.Id.widget_descrizionetitolo, titolo.Descrizione);
            }
            // ToString formats the price with the current culture.
            remoteViews.SetTextViewText(Resource.Id.widget_valoretitolo, titolo.Valore.ToString());
            remoteViews.SetTextViewText(Resource.Id.widget_percentualetitolo, titolo.Percentuale.ToString() + "%");

            return remoteViews;
        }

        // возвращаем RemoteViews, который показывается, пока загружаются данные для GetView. Можем вернуть null.
        public RemoteViews LoadingView
        {
            get { return null; }
        }

        // здесь возвращаем количество типов View, которые мы используем в ListView, если у элементов списка
        // может быть несколько типов макетов.Если используется один тип View для всех элементов, возвращаем 1.
        public int ViewTypeCount
        {
            get { return 1; }
        }

        public bool HasStableIds
        {
            get { return true; }
        }
        public void OnCreate()
        {
         
        }
        // срабатывает, при вызове метода NotifyAppWidgetViewDataChanged и ждет завершения метода onDataSetChanged(),
        // и вызывает getViewAt(int), getLoadingView() для обновления вида ListView.
        public void OnDataSetChanged()
        {
        }
        public void OnDestroy()
        {
        }

        /// <summary>
        /// Loads the portfolio from Storage and returns early if it is null or empty. Otherwise it
        /// requests quotes for every Codice in one call and merges them into the list through
        /// AggiornaPrezzi.
        /// </summary>
        private async Task LetturaTitoliWatch()
        {
            Storage storage = new Storage();
            titoliWatchList = new List<StockEnt>();
            titoliWatchList = await storage.LoadTitoliPF(titoliWatchList);
            if (titoliWatchList ==null || titoliWatchList.Count == 0)
            {
                System.Console.WriteLine("Personal Stock - Widtget: nessun titolo watch");
                return;
             
            }
            IStockService StockService = new StockServices("widget_titoliwatch", true);
            var symbolsPF = titoliWatchList.Select(m => m.Codice).ToList();
            stockValues = await StockService.GetStockQuote(symbolsPF);
            await AggiornaPrezzi(stockValues, titoliWatchList);
           
            StockService = null;


        }


        /// <summary>
        /// Does nothing if either list is null. Otherwise it adopts stockList as the widget list
        /// and updates its entries in place from the matching quotes.
        /// </summary>
        public async Task AggiornaPrezzi(IList<StockValues> stockValues, IList<StockEnt> stockList)
        {
            if (stockValues == null)
            {
                return;
            }
            if (stockList == null)
            {
                return;
            }
            titoliWatchList = stockList;
            foreach (var stock in stockValues)
            {
                if (stock != null)
                {
                    // The match ignores case by lowercasing both sides, so "eni" matches "ENI";
                    // every entry with that code is updated.
                    var titoloAggiorna = stockList.Where(m => m.Codice.ToLower() == stock.Symbol.ToLower());
                    if (titoloAggiorna != null && titoloAggiorna.Count() > 0)
                    {
                       
                        foreach (StockEnt titolo in titoloAggiorna)
                        {
                            titolo.Percentuale = stock.GainLossPerc;
                            titolo.TipoVariazione = stock.TipoGainLoss;
                            titolo.Valore = stock.LastPrice;

                            /* Aggiorna il dato per l'alert */
                            var alert = App.MainModel.TitoliPush.Where(t => t.Codice.ToLower() == stock.Symbol.ToLower() && t.AlertAbilitato).FirstOrDefault();
                            // Only an enabled alert for the symbol is copied; without one, the
                            // entry's existing alert fields stay as they were.
                            if (alert != null)
                            {
                                titolo.AlertAbilitato = true;
                                titolo.AlertOperatoreIndex = alert.AlertOperatoreIndex;
                                titolo.AlertValore = alert.AlertValore;
                            }
                        }
                       
                    }
                }
                else
                {
                    // A null quote shows a dialog on the main view and is awaited before the loop
                    // moves on to the next quote.
                    await App.MainModel.MasterView.DisplayAlert("Aggiornadati run stock ", "null", "ok");
                }
            }
             
           
        }
    }
}

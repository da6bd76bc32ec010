/*
 * Backs a page that shows two stock lists, one tab for "migliori" and one for "peggiori", plus a
 * context menu for adding a listed stock to the watch list. The swMigliori flag picks the active
 * tab, and MiglioriPeggioriList returns that tab's list. VisualizzaMigliori and VisualizzaPeggiori
 * each reuse their cached list and fetch only when it is null or empty. They find the first
 * GlobalSettings.MiglioriPeggioriList entry whose type and culture match, then load that entry's
 * stocks through StockServices. Picking a row opens the popup menu and stores the stock in
 * TitoloSelezionato, which the add-to-watch command then uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Auth;
using vStock.Common.Entities;
using static vStock.Common.Global;
using vStock.Common.Services;
using vStock.Common.Services.NotificationManager;
using vStock.Resx;
using vStock.Views;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    public class MiglioriPeggioriViewModel : BaseViewModel
    {
        /// <summary>
        /// Must hold a MiglioriPeggioriPage, because the menu handlers cast it to that type to show
        /// and hide the popup.
        /// </summary>
        public override ContentPage View { get; set; }

        /// <summary>
        /// Settings entries last used to fetch each list; they are reassigned only when the
        /// matching list has to be reloaded.
        /// </summary>
        private MiglioriPeggioriEnt migliori;
        private MiglioriPeggioriEnt peggiori;
        /// <summary>
        /// True while the "migliori" tab is active; it decides which backing list
        /// MiglioriPeggioriList returns.
        /// </summary>
        private bool swMigliori = true;
        private StockEnt miglioriPeggioriCurrentItem;
        /// <summary>
        /// Cache for each tab: a null or empty list triggers a fetch, and any other list is shown
        /// as is.
        /// </summary>
        private List<StockEnt> miglioriList;
        private List<StockEnt> peggioriList;


        /// <summary>
        /// The active tab button gets 1 and the inactive one 0.9, so the selected tab looks solid
        /// and the other is slightly faded.
        /// </summary>
        private double opacityVisibilityValue = 0.9;
        private double normalVisibilityValue = 1;
        private double tabMiglioriButtonOpacity = 0.9;
        private double tabPeggioriButtonOpacity = 0.9;

        public MiglioriPeggioriViewModel()
        {
            VisualizzaMiglioriPeggioriCommand = new AsyncCommand(VisualizzaMiglioriPeggiori, CanVisualizzaMiglioriPeggiori);
            AggiornaMiglioriPeggioriCommand = new AsyncCommand(AggiornaMiglioriPeggiori, CanAggiornaMiglioriPeggiori);
            VisualizzaMiglioriCommand = new AsyncCommand(VisualizzaMigliori, CanVisualizzaMigliori);
            VisualizzaPeggioriCommand = new AsyncCommand(VisualizzaPeggiori, CanVisualizzaPeggiori);

            StockContextMenuCommand = new AsyncCommand<StockEnt>(StockContextMenu, CanStockContextMenu);
            AggiungiATitoliWatchCommand = new AsyncCommand<StockEnt>(AggiungiATitoliWatch, CanAggiungiATitoliWatch);
        }

        public async Task Inizializza()
        {
            // Waits for the startup data before resetting the lists, so the first tab view finds
            // them empty and fetches.
            await AttendiInfoIniziali(View);

            MiglioriList = new List<StockEnt>();
            PeggioriList = new List<StockEnt>();

            // The first view opens on the "migliori" tab.
            swMigliori = true;
        }

        public AsyncCommand AggiornaMiglioriPeggioriCommand { get; private set; }
        private bool CanAggiornaMiglioriPeggiori()
        {
            return true;
        }
        public async Task AggiornaMiglioriPeggiori()
        {
            // The backing fields are cleared directly, with no change notification. This empties
            // the cache so the command below fetches again instead of reusing stale data.
            miglioriList =  new List<StockEnt>();
            peggioriList = new List<StockEnt>();

            // Only the visible tab is reloaded; the other tab refetches when next selected,
            // because its list is now empty too.
            if (swMigliori)
            {
                VisualizzaMiglioriCommand.TryExecute();
            }
            else
            {
                VisualizzaPeggioriCommand.TryExecute();
            }
        }
        public AsyncCommand VisualizzaMiglioriPeggioriCommand { get; private set; }
        private bool CanVisualizzaMiglioriPeggiori()
        {
            return true;
        }
        /// <summary>
        /// Visualizza i migliori peggiori
        /// </summary>
        public async Task VisualizzaMiglioriPeggiori()
        {
            // Unlike AggiornaMiglioriPeggiori, this keeps the cache, so switching back to a loaded
            // tab costs no request.
            if (swMigliori)
            {
                VisualizzaMiglioriCommand.TryExecute();
            }
            else
            {
                VisualizzaPeggioriCommand.TryExecute();
            }
        }

        public AsyncCommand VisualizzaMiglioriCommand { get; private set; }
        private bool CanVisualizzaMigliori()
        {
            return true;
        }

        /// <summary>
        /// Visualizza i migliori
        /// </summary>
        public async Task VisualizzaMigliori()
        {
            TabMiglioriButtonOpacity = normalVisibilityValue;
            TabPeggioriButtonOpacity = opacityVisibilityValue;

            // The status bar is hidden and the busy flag raised before any fetch, and both are
            // reset on every path below.
            StatusBarVisible = false;
            BusyRunning = true;
            swMigliori = true;

            // Legge migliori search se non presente    
            if (miglioriList == null || miglioriList.Count()==0)
            { 
                var listaMP = GlobalSettings.MiglioriPeggioriList;
                // For example, with TwoLetterLanguage "it" this takes the first entry of type
                // "migliori" with culture "it". If there is none, nothing is fetched and the
                // status bar reports the server as unavailable.
                migliori = listaMP.Where(m => m.Type == "migliori" && m.Culture == Global.TwoLetterLanguage).FirstOrDefault();

                IStockService stkService = new StockServices("portfolio stock");
                // Legge stock search per ogni migliori
                if (migliori != null)
                {
                    MiglioriList = await stkService.LeggiMiglioriPeggiori(migliori, "");
                }
            }

            // An empty result is treated the same as a failed fetch, because both leave nothing to
            // show.
            if (miglioriList == null || MiglioriList.Count == 0)
            {
                StatusBarText = "Server unavailable";
                StatusBarVisible = true;
            }
            else
            {
                StatusBarText = "";
            }

            BusyRunning = false;

            // MiglioriPeggioriList has no setter, so the view is told to reread it here after the
            // flag and list have changed.
            NotifyPropertyChanged("MiglioriPeggioriList");
        }

        public AsyncCommand VisualizzaPeggioriCommand { get; private set; }
        private bool CanVisualizzaPeggiori()
        {
            return true;
        }

        /// <summary>
        /// Visualizza peggiori
        /// </summary>
        public async Task VisualizzaPeggiori()
        {
            // Mirrors VisualizzaMigliori for the "peggiori" tab: it sets the opposite opacities,
            // clears the flag and uses the "peggiori" settings entry.
            TabMiglioriButtonOpacity = opacityVisibilityValue;
            TabPeggioriButtonOpacity = normalVisibilityValue;

            swMigliori = false;
            StatusBarVisible = false;
            BusyRunning = true;
           
            // Legge peggiori search se non presente    
            if (peggioriList == null || peggioriList.Count() == 0)
            {
                var listaMP = GlobalSettings.MiglioriPeggioriList;
                peggiori = listaMP.Where(m => m.Type == "peggiori" && m.Culture == Global.TwoLetterLanguage).FirstOrDefault();

                IStockService stkService = new StockServices("portfolio stock");
                // Legge stock search per ogni peggiori
                if (peggiori != null)
                {
                    PeggioriList = await stkService.LeggiMiglioriPeggiori(peggiori, "");
                }
            }

            if (PeggioriList == null || PeggioriList.Count == 0)
            {
                StatusBarText = "Server unavailable";
                StatusBarVisible = true;
            }
            else
            {
                StatusBarText = "";
            }

            BusyRunning = false;

            NotifyPropertyChanged("MiglioriPeggioriList");
        }


        /// <summary>
        /// Typed as object for the list binding. The setter casts to StockEnt, so any other
        /// non-null type throws.
        /// </summary>
        public object MiglioriPeggioriCurrentItem
        {
            get { return miglioriPeggioriCurrentItem; }
            set
            {
                miglioriPeggioriCurrentItem = (StockEnt)value;
                NotifyPropertyChanged("MiglioriPeggioriCurrentItem");
                // Selecting a row opens the context menu. Setting null, such as clearing the
                // selection, does not open it.
                if (miglioriPeggioriCurrentItem != null)
                {
                    StockContextMenuCommand.TryExecute(miglioriPeggioriCurrentItem);
                }
            }
        }

        public AsyncCommand<StockEnt> StockContextMenuCommand { get; private set; }
        bool CanStockContextMenu(StockEnt stockEnt)
        {
            return true;
        }

        /// <summary>
        /// Stock context menù
        /// </summary>
        async Task StockContextMenu(StockEnt stockEnt)
        {
            // Shows the stock menu and hides the settings menu so only one menu is visible in the
            // popup.
            StockMenuIsVisible = true;
            SettingsMenuIsVisible = false;

            // Stores the chosen stock for AggiungiATitoliWatch, which reads this field and not its
            // own parameter.
            TitoloSelezionato = stockEnt;

            ((MiglioriPeggioriPage)View).ShowPopUpMenu();
        }

        /// <summary>
        /// Comando ad aggiunta a lista in watch
        /// </summary>
        public AsyncCommand<StockEnt> AggiungiATitoliWatchCommand { get; set; }

        /// <summary>
        /// Abilito aggiunta a titoli in watch
        /// </summary>
        public bool CanAggiungiATitoliWatch(StockEnt stockEnt)
        {
            return true;
        }

        /// <summary>
        /// Aggiunta titolo in watch
        /// </summary>
        public async Task AggiungiATitoliWatch(StockEnt stockEnt)
        {
            ((MiglioriPeggioriPage)View).HideMenu();

            // The add only happens if a stock was stored by an earlier context menu selection;
            // otherwise the menu closes with no alert.
            if (TitoloSelezionato != null)
            {
                App.TitoliWatchViewModel.TitoloScelto(TitoloSelezionato);

                string messaggio = "";
                // The alert shows the stock code on one line and the localized confirmation text
                // on the next.
                messaggio = TitoloSelezionato.Codice + Environment.NewLine +
                            AppResources.aggiuntoatitoliwatch;

                await View.DisplayAlert(Global.AppName, messaggio, "Ok");
            }

        }

        public double TabMiglioriButtonOpacity
        {
            get { return tabMiglioriButtonOpacity; }
            set
            {
                tabMiglioriButtonOpacity = value;
                NotifyPropertyChanged("TabMiglioriButtonOpacity");
            }
        }

        public double TabPeggioriButtonOpacity
        {
            get { return tabPeggioriButtonOpacity; }
            set
            {
                tabPeggioriButtonOpacity = value;
                NotifyPropertyChanged("TabPeggioriButtonOpacity");
            }
        }

        /// <summary>
        /// Read-only view of whichever cached list matches swMigliori. Callers must raise its
        /// change notice themselves after changing either list or the flag.
        /// </summary>
        public List<StockEnt> MiglioriPeggioriList
        {
            get
            {
                if (swMigliori)
                {
                    return miglioriList;
                }

                return peggioriList;
            }
        }
        /// <summary>
        /// Setting through this property notifies "MiglioriList", unlike the direct field writes in
        /// AggiornaMiglioriPeggiori.
        /// </summary>
        public List<StockEnt> MiglioriList
        {
            get
            {
                return miglioriList;
            }
            set
            {
                miglioriList = value;
                NotifyPropertyChanged("MiglioriList");
            }
        }
        public List<StockEnt> PeggioriList
        {
            get
            {
                return peggioriList;
            }
            set
            {
                peggioriList = value;
                NotifyPropertyChanged("PeggioriList");
            }
        }
    }
}

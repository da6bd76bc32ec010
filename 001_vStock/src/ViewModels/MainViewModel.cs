/*
 * Holds the lists every page reads and swaps the detail page. The constructor gives each list a
 * default: the market indexes from Mercati, and empty lists for the rest. CaricaDati later
 * replaces each list with what Storage holds, passing the default in as the fallback. Each
 * Visualiz command builds a new page and hands it to MostraPagina. Some first await their view
 * model's Inizializza; others show the page first and initialise it after. TitoliPush is shared
 * with the stock detail's alert and pruned by RimuoviTitoliPushNonInEssere.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Views;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// The app's shell: the lists every page shares, loaded from Storage at start, and the
    /// commands that show each function as the detail of the master-detail page.
    /// </summary>
    public class MainViewModel : BaseModel
    {
        public MainViewModel()
        {
            VisualizzaIndiciCommand = new AsyncCommand(VisualizzaIndici);
            VisualizzaTitoliWatchCommand = new AsyncCommand(VisualizzaTitoliWatch);
            VisualizzaPortafoglioCommand = new AsyncCommand(VisualizzaPortafoglio);
            VisualizzaPortafoglioVirtualeCommand = new AsyncCommand(VisualizzaPortafoglioVirtuale);
            VisualizzaPerformanceCommand = new AsyncCommand(VisualizzaPerformance);
            VisualizzaMiglioriPeggioriCommand = new AsyncCommand(VisualizzaMiglioriPeggiori);
            VisualizzaCambiCommand = new AsyncCommand(VisualizzaCambi);
            VisualizzaSpreadCommand = new AsyncCommand(VisualizzaSpread);
            VisualizzaImpostazioniCommand = new AsyncCommand(VisualizzaImpostazioni);
            VisualizzaBackupCommand = new AsyncCommand(VisualizzaBackup);
            VisualizzaAboutCommand = new AsyncCommand(VisualizzaAbout);
            VisualizzaNotizieCommand = new AsyncCommand<string>(VisualizzaNotizie);
            UserSettingsCommand = new AsyncCommand(UserSettings);
            VisualizzaWelcomePageCommand = new AsyncCommand(VisualizzaWelcomePage);

            // These defaults are what the Storage loaders receive in CaricaDati, and what pages
            // see before it completes.
            MercatiAllList = new Mercati().MercatiAzionari();
            TitoliWatchList = new List<StockEnt>();
            TitoliPortafoglioList = new List<StockEnt>();
            TitoliPVList = new List<StockEnt>();
            PortafogliVirtualiList = new List<PortafoglioVirtuale>();
            CambiWatchList = new List<CambioEnt>();
            TitoliPush = new List<PushItem>();
        }

        public MasterDetailPage MasterView { get; set; }

        public IList<StockEnt> MercatiAllList { get; set; }
        public IList<StockEnt> TitoliWatchList { get; set; }
        public IList<StockEnt> TitoliPortafoglioList { get; set; }
        public IList<StockEnt> TitoliPVList { get; set; }
        public IList<PortafoglioVirtuale> PortafogliVirtualiList { get; set; }
        public IList<CambioEnt> CambiWatchList { get; set; }
        public IList<PushItem> TitoliPush { get; set; }

        public string UserName
        {
            get { return Global.ImpostazioniApp.UserName; }
        }

        public TemaEnt TemaAttuale
        {
            get { return Global.ImpostazioniApp.TemaAttuale; }
        }

        /// <summary>Loads the lists kept in Storage (a missing file keeps the list as it is) and starts reading the current rates.</summary>
        public async Task CaricaDati()
        {
            MercatiAllList = await App.Storage.LoadIndexes(MercatiAllList);
            TitoliWatchList = await App.Storage.LoadTitoliWatch(TitoliWatchList);
            TitoliPortafoglioList = await App.Storage.LoadTitoliPF(TitoliPortafoglioList);
            TitoliPVList = await App.Storage.LoadTitoliPV(TitoliPVList);
            PortafogliVirtualiList = await App.Storage.LoadPortafogliVirtuali(PortafogliVirtualiList);
            TitoliPush = await App.Storage.LoadTitoliPush(TitoliPush);
            // A null read keeps the default empty list, so CambiWatchList is never null after
            // loading.
            CambiWatchList = await App.Storage.LeggiDatiDaLocale("CambiWatch", CambiWatchList) ?? CambiWatchList;
            // The rate refresh is started without await, so CaricaDati returns without waiting for
            // it; on success it replaces CambiWatchList.
            App.CambiWatchViewModel.AggiornaDatiCommand.TryExecute();
        }

        public void AggiornaTemaAttuale()
        {
            // Both properties only read Global.ImpostazioniApp, so nothing raises their changes on
            // its own. Code that changes the user name or the theme calls this method.
            NotifyPropertyChanged("TemaAttuale");
            NotifyPropertyChanged("UserName");
        }

        /// <summary>Drops the price alerts of stocks that no list holds any more, and keeps the rest.</summary>
        public async void RimuoviTitoliPushNonInEssere()
        {
            // Codes are gathered from all four lists, so an alert survives while its stock is in
            // any of them; e.g. a stock removed from the watch list but still in the portfolio
            // keeps its alert.
            var codici = MercatiAllList.Concat(TitoliWatchList).Concat(TitoliPortafoglioList).Concat(TitoliPVList).Select(t => t.Codice).ToList();
            // A new list replaces TitoliPush, holding only the alerts whose code was found.
            TitoliPush = TitoliPush.Where(p => codici.Contains(p.Codice)).ToList();
            await App.Storage.PersistTitoliPush(TitoliPush);
        }

        /// <summary>Shows the page as the detail, in its own navigation, and closes the menu.</summary>
        private Task MostraPagina(Page page)
        {
            // A new NavigationPage each time drops the previous detail's navigation stack.
            MasterView.Detail = new NavigationPage(page);
            MasterView.IsPresented = false;
            return Task.CompletedTask;
        }

        public AsyncCommand VisualizzaIndiciCommand { get; private set; }
        private Task VisualizzaIndici()
        {
            return MostraPagina(new IndiciPage());
        }

        public AsyncCommand VisualizzaTitoliWatchCommand { get; private set; }
        private Task VisualizzaTitoliWatch()
        {
            return MostraPagina(new TitoliWatchPage());
        }

        public AsyncCommand VisualizzaPortafoglioCommand { get; private set; }
        private async Task VisualizzaPortafoglio()
        {
            // Inizializza is awaited before the page is shown, so the page appears with its data
            // ready.
            await App.PortafoglioViewModel.Inizializza();
            await MostraPagina(new PortafoglioPage());
        }

        public AsyncCommand VisualizzaPortafoglioVirtualeCommand { get; private set; }
        private async Task VisualizzaPortafoglioVirtuale()
        {
            await App.PortafoglioVirtualeViewModel.Inizializza();
            await MostraPagina(new PortafoglioVirtualePage());
        }

        public AsyncCommand VisualizzaPerformanceCommand { get; private set; }
        private async Task VisualizzaPerformance()
        {
            // Here the page is shown first and then initialised, as for the spread and backup
            // pages.
            await MostraPagina(new PerformancePage());
            await App.PerformanceViewModel.Inizializza();
        }

        public AsyncCommand VisualizzaMiglioriPeggioriCommand { get; private set; }
        private async Task VisualizzaMiglioriPeggiori()
        {
            await App.MiglioriPeggioriViewModel.Inizializza();
            await MostraPagina(new MiglioriPeggioriPage());
        }

        public AsyncCommand VisualizzaCambiCommand { get; private set; }
        private Task VisualizzaCambi()
        {
            return MostraPagina(new CambiWatchPage());
        }

        public AsyncCommand VisualizzaSpreadCommand { get; private set; }
        private async Task VisualizzaSpread()
        {
            await MostraPagina(new BtpBundPage());
            await App.BtpBundViewModel.Inizializza();
        }

        public AsyncCommand VisualizzaImpostazioniCommand { get; private set; }
        public Task VisualizzaImpostazioni()
        {
            return MostraPagina(new ImpostazioniPage());
        }

        public AsyncCommand VisualizzaBackupCommand { get; private set; }
        private async Task VisualizzaBackup()
        {
            await MostraPagina(new BackupRestorePage());
            await App.BackupRestoreViewModel.Inizializza();
        }

        public AsyncCommand VisualizzaAboutCommand { get; private set; }
        private Task VisualizzaAbout()
        {
            return MostraPagina(new AboutPage());
        }

        public AsyncCommand<string> VisualizzaNotizieCommand { get; private set; }
        private async Task VisualizzaNotizie(string filtro)
        {
            // The page reads the sources on appearing: they are set first.
            await App.NotizieViewModel.Inizializza();
            await MostraPagina(new NotiziePage());
        }

        public AsyncCommand UserSettingsCommand { get; private set; }
        private async Task UserSettings()
        {
            // The settings page becomes the detail first, then sign-in is started from its view
            // model.
            await VisualizzaImpostazioni();
            App.ImpostazioniViewModel.ImpostazioniUtenteCommand.TryExecute();
        }

        public AsyncCommand VisualizzaWelcomePageCommand { get; private set; }
        private Task VisualizzaWelcomePage()
        {
            var page = new WelcomePage();
            return MostraPagina(page);
        }
    }
}

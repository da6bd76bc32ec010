/*
 * Starts the app and holds the state its pages share. The platform must call SetService before
 * AppStart, because CaricaImpostazioni reads the app version and the default cloud settings
 * through those services. AppStart empties the view model cache and loads the saved settings. It
 * then applies the theme, builds the main view model and page, and starts CaricaInfoIniziali
 * without awaiting it. Pages can wait for that background load through
 * Global.InfoInizialiCaricate. View models are cached by type in a static dictionary, while the
 * page properties build a new page on every read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.ViewModels;
using vStock.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace vStock
{
    /// <summary>
    /// The application: the platform hands it its services (SetService), then AppStart reads the
    /// user's settings, builds the shell and loads the cloud settings and the lists in background.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Instance is set after InitializeComponent so ApplicaTema can reach the resources
            // through it; ApplicaTema must not run before an App exists.
            Instance = this;
        }

        public static App Instance { get; private set; }
        public static MainViewModel MainModel { get; private set; }
        public static Storage Storage { get; } = new Storage();

        // The view models are made when first asked for, once per start.
        static readonly Dictionary<Type, object> viewModels = new Dictionary<Type, object>();
        /// <summary>
        /// The first request for a T builds it with its parameterless constructor, and later
        /// requests return that same object until AppStart clears the cache.
        /// </summary>
        static T ViewModel<T>() where T : new()
        {
            if (!viewModels.TryGetValue(typeof(T), out var vm))
                viewModels[typeof(T)] = vm = new T();
            return (T)vm;
        }

        public static AboutViewModel AboutViewModel => ViewModel<AboutViewModel>();
        public static BtpBundViewModel BtpBundViewModel => ViewModel<BtpBundViewModel>();
        public static ImpostazioniViewModel ImpostazioniViewModel => ViewModel<ImpostazioniViewModel>();
        public static MiglioriPeggioriViewModel MiglioriPeggioriViewModel => ViewModel<MiglioriPeggioriViewModel>();
        public static TitoliWatchViewModel TitoliWatchViewModel => ViewModel<TitoliWatchViewModel>();
        public static RicercaTitoloViewModel RicercaTitoloViewModel => ViewModel<RicercaTitoloViewModel>();
        /// <summary>
        /// Unlike the view model properties, each read of a page property constructs a fresh page.
        /// </summary>
        public static RicercaTitoloPage RicercaTitoloPage => new RicercaTitoloPage();
        public static CambiWatchViewModel CambiWatchViewModel => ViewModel<CambiWatchViewModel>();
        public static DettaglioCambiViewModel DettaglioCambiViewModel => ViewModel<DettaglioCambiViewModel>();
        public static DettaglioCambiPage DettaglioCambiPage => new DettaglioCambiPage();
        public static PortafoglioViewModel PortafoglioViewModel => ViewModel<PortafoglioViewModel>();
        public static AggiungiAlPortafoglioViewModel AggiungiAlPortafoglioViewModel => ViewModel<AggiungiAlPortafoglioViewModel>();
        public static AggiungiPortafoglioPage AggiungiPortafoglioPage => new AggiungiPortafoglioPage();
        public static IndiciViewModel IndiciModel => ViewModel<IndiciViewModel>();
        public static ImpostazioneIndiciViewModel ImpostazioneIndiciViewModel => ViewModel<ImpostazioneIndiciViewModel>();
        public static DettaglioTitoloViewModel DettaglioTitoloViewModel => ViewModel<DettaglioTitoloViewModel>();
        public static BackupRestoreViewModel BackupRestoreViewModel => ViewModel<BackupRestoreViewModel>();
        public static PortafoglioVirtualeViewModel PortafoglioVirtualeViewModel => ViewModel<PortafoglioVirtualeViewModel>();
        public static GestionePortafoglioVirtualeViewModel GestionePortafoglioVirtualeViewModel => ViewModel<GestionePortafoglioVirtualeViewModel>();
        public static GestionePortafoglioVirtualePage GestionePortafoglioVirtualePage => new GestionePortafoglioVirtualePage();
        public static NotizieViewModel NotizieViewModel => ViewModel<NotizieViewModel>();
        public static PerformanceViewModel PerformanceViewModel => ViewModel<PerformanceViewModel>();
        public static GraficiPortafoglioViewModel GraficiPortafoglioViewModel => ViewModel<GraficiPortafoglioViewModel>();
        public static GraficoPortafoglioPage GraficoPortafoglioPage => new GraficoPortafoglioPage();

        public void SetService(ICreateService createService)
        {
            ImpostaServizi(createService);
        }

        /// <summary>
        /// Being static, it needs no App instance. It takes the Android services and the cloud
        /// service from the factory once and keeps them in Global for all later calls.
        /// </summary>
        public static void ImpostaServizi(ICreateService createService)
        {
            Global.CreateService = createService;
            Global.AndroidService = createService.AndroidServices();
            Global.CloudService = createService.CloudService();
        }

        public void AppStart(bool isPlayServicesAvailable)
        {
            // Clearing the cache gives a restart fresh view models. Resetting the flag makes pages
            // wait again for the new background load.
            viewModels.Clear();
            Global.InfoInizialiCaricate = false;
            Global.IsPlayServiceAvailable = isPlayServicesAvailable;
            // When Play Services are available the banner type is GMS; otherwise it is HMS.
            Global.TipoBanner = isPlayServicesAvailable ? Global.TipoBannerEnum.GMS : Global.TipoBannerEnum.HMS;
            L10n.SetLocale();
            // Settings must be loaded first, because the theme applied next is read from them.
            CaricaImpostazioni();
            ApplicaTema(Global.ImpostazioniApp.TemaAttuale);

            // MainModel is set before CaricaInfoIniziali, which calls its CaricaDati.
            MainModel = new MainViewModel();
            MainPage = new MainPage();
            // This call is not awaited, so AppStart returns while the cloud reads continue.
            CaricaInfoIniziali();
        }

        /// <summary>
        /// The state every part reads, from the saved settings: the app at start and the
        /// background work when the app is not running.
        /// </summary>
        public static void CaricaImpostazioni()
        {
            Global.CurrentCulture = CultureInfo.CurrentCulture;
            Global.AppVersion = Global.AndroidService.AppVersion();
            // These defaults stay in place until CaricaInfoIniziali replaces them with the cloud
            // copy, if that copy can be read.
            Global.GlobalSettings = Global.CloudService.SettaDefaultSettings();
            Global.ImpostazioniApp = LeggiImpostazioniApp();
            Global.DiviseListEnt = new DiviseEnt(Global.ImpostazioniApp.DivisaDiRiferimento);
            // The flag passed is whether no InstallationId has been saved yet. The next line keeps
            // a saved id, or otherwise the one InfoDevice already holds.
            Global.InfoDevice = new InfoDevice(CrossSettings.Current.GetValueOrDefault("InstallationId", "") == "");
            Global.InfoDevice.InstallationId = CrossSettings.Current.GetValueOrDefault("InstallationId", Global.InfoDevice.InstallationId);
        }

        /// <summary>The user's settings as last saved, over the defaults.</summary>
        public static ImpostazioniApp LeggiImpostazioniApp()
        {
            var impostazioni = new ImpostazioniApp();
            impostazioni.UserName = CrossSettings.Current.GetValueOrDefault("username", impostazioni.UserName);
            impostazioni.UserId = CrossSettings.Current.GetValueOrDefault("userid", impostazioni.UserId);
            impostazioni.NotificaNuoveNotizie = CrossSettings.Current.GetValueOrDefault("NotificaNuoveNotizie", impostazioni.NotificaNuoveNotizie);
            impostazioni.CalcoloPtfBackground = CrossSettings.Current.GetValueOrDefault("CalcoloPtfBackground", impostazioni.CalcoloPtfBackground);
            // A missing or unknown theme key makes the lookup yield null, so the default theme of
            // a new ImpostazioniApp stays.
            impostazioni.TemaAttuale = Global.TemiList.GetElementFromKey(CrossSettings.Current.GetValueOrDefault("tema", "")) ?? impostazioni.TemaAttuale;
            return impostazioni;
        }

        /// <summary>Replaces the theme dictionary, the first merged one, with the theme's own.</summary>
        public static void ApplicaTema(TemaEnt tema)
        {
            var dictionaries = Instance.Resources.MergedDictionaries;
            // This removes whatever merged dictionary comes first and adds the new theme at the
            // end. With a single merged dictionary, each call therefore swaps one theme for
            // another.
            if (dictionaries.Count > 0)
                dictionaries.Remove(dictionaries.First());
            // The key temascuro selects DarkTheme, temagrigio selects GrayTheme, and any other key
            // selects LightTheme. The cast gives both branches of the inner conditional one type.
            dictionaries.Add(tema.Key == "temascuro" ? new Themes.DarkTheme()
                : tema.Key == "temagrigio" ? (ResourceDictionary)new Themes.GrayTheme() : new Themes.LightTheme());
        }

        /// <summary>Reads the cloud settings, the lists and the device record, then lets the pages go on.</summary>
        async void CaricaInfoIniziali()
        {
            try
            {
                Global.GlobalSettings = await Global.CloudService.LetturaSettings();
            }
            catch (Exception)
            {
                // The defaults stay when the cloud settings cannot be read.
            }
            await MainModel.CaricaDati();
            // A device with no saved record counts as 0, so its first run stores 1. Otherwise the
            // saved count plus one is stored, for example 4 becomes 5.
            Global.InfoDevice.NumEsecuzioni = ((await Global.CloudService.LetturaInfoDevice(Global.InfoDevice.DeviceId))?.NumEsecuzioni ?? 0) + 1;
            await Global.CloudService.SalvaInfoDevice(Global.InfoDevice, "online");
            Global.CloudService.InizializzaPush();
            // This is set last, so code waiting on it finds the cloud settings, the lists and the
            // device record already loaded.
            Global.InfoInizialiCaricate = true;
        }

        /// <summary>
        /// The licence check: the full version belongs to the users and devices the cloud
        /// settings list. Without it the user is told so.
        /// </summary>
        public static bool CheckFullVersion()
        {
            // When FullVersionIds is null the check fails and the alert is shown. Either the
            // device id or the user name being a key is enough to pass.
            var ids = Global.FullVersionIds;
            if (ids != null && (ids.ContainsKey(Global.InfoDevice.DeviceId) || ids.ContainsKey(Global.ImpostazioniApp.UserName)))
                return true;
            MainModel.MasterView.DisplayAlert(Resx.AppResources.appname, Resx.AppResources.versionecompleta, "Ok");
            return false;
        }
    }
}

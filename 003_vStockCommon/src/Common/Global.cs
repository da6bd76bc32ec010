using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xamarin.Forms;

namespace vStock.Common
{
    /// <summary>
    /// The app's shared state: settings, services and catalogues that every part reads.
    /// </summary>
    public static class Global
    {
        public static string RunningJobId { get; set; }
        public static Settings GlobalSettings { get; set; }
        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentCulture;
        public static string TwoLetterLanguage => CurrentCulture.TwoLetterISOLanguageName;

        /// <summary>The day whose midnight (CEST) is YahooDataStartInt in Unix seconds.</summary>
        public static DateTime YahooDataStart = new DateTime(2012, 5, 22);
        public static int YahooDataStartInt = 1337637600;

        public static RefreshTimeList RefreshTimeList { get; set; } = new RefreshTimeList();
        public static TemiList TemiList { get; set; } = new TemiList();
        public static DiviseEnt DiviseListEnt { get; set; }
        public static ImpostazioniApp ImpostazioniApp { get; set; }
        public static Dictionary<string, FullVersionId> FullVersionIds { get; set; }
        // The virtual portfolios a user may keep: with the full version, and without it.
        public static int NumeroMaxPortVirtuali = 10;
        public static int NumeroMaxPortVirtualiTrial = 2;
        public static IAndroidServices AndroidService { get; set; }

        // The app's shell: its name, the page on screen, whether back navigates, and the wait for
        // the lists and settings loaded at start.
        public static string AppName = "vStock";
        public static bool XamarinFormTest = false;
        public static FunzioneAttualeEnum FunzioneAttuale { get; set; }
        public static bool ConsentiNavigationBack { get; set; }
        public static bool InfoInizialiCaricate { get; set; }

        /// <summary>
        /// On the root page of its navigation the back key follows the app's exit rule; elsewhere
        /// it goes to the page.
        /// </summary>
        public static void ControllaNavigationBack(Page page)
        {
            ConsentiNavigationBack = page.Navigation.NavigationStack.Count != 1;
        }

        public static async Task AttendiInfoInizialiTitoli()
        {
            while (!InfoInizialiCaricate)
                await Task.Delay(100);
        }

        // Ads: which network serves the banners and whether they show.
        public enum TipoBannerEnum { GMS, HMS }
        public static TipoBannerEnum TipoBanner { get; set; }
        public static bool IsPlayServiceAvailable { get; set; }
        public static bool ShowBanner { get; set; } = true;
        public static double BannerSmallHeight = 50;
        public static string AdMobSpace = "YOUR_ADMOB_BANNER_UNIT_ID";
        public static string AdTestDevice = "YOUR_TEST_DEVICE_ID";
        public static bool ResumeFromInterstitial { get; set; }

        /// <summary>A click on an ad (kept as "dataultimoclick") hides the banners for the rest of the day.</summary>
        public static bool HideBannerForToday =>
            Plugin.Settings.CrossSettings.Current.GetValueOrDefault("dataultimoclick", DateTime.MinValue).Date == DateTime.Today;

        /// <summary>Shows the page's banner area (relBanner) only while banners are on and not hidden for today.</summary>
        public static void CheckForBanner(ContentPage page)
        {
            var banner = page.FindByName<View>("relBanner");
            if (banner != null)
                banner.IsVisible = ShowBanner && !HideBannerForToday;
        }

        /// <summary>The users the cloud settings name as testers get test ads.</summary>
        public static bool IsTestUser()
        {
            return GlobalSettings?.SpecialUserList != null && ImpostazioniApp != null
                && GlobalSettings.SpecialUserList.Any(u => u.Type == "test" && u.IsEnabled && u.Value == ImpostazioniApp.UserName);
        }

        // The asset files ResourceService names.
        public const string RESOURCE_LEAGUES_BACK4APP = "leaguesback4app";
        public const string RESOURCE_TEAMS_BACK4APP = "teamsback4app";
        public const string RESOURCE_LEAGUES_SASHIDO = "leaguessashido";
        public const string RESOURCE_TEAMS_SASHIDO = "teamssashido";

        // Sign-in with the user's account (OAuth 2).
        public static string AuthAppName = "vStock";
        public static string AndroidClientId = "your-client-id.apps.googleusercontent.com";
        public static string AndroidRedirectUrl = "com.googleusercontent.apps.your-client-id:/oauth2redirect";
        public static string Scope = "https://www.googleapis.com/auth/userinfo.email";
        public static string AuthorizeUrl => MapUrl("https://accounts.google.com/o/oauth2/auth");
        public static string AccessTokenUrl => MapUrl("https://www.googleapis.com/oauth2/v4/token");
        public static string UserInfoUrl => MapUrl("https://www.googleapis.com/oauth2/v2/userinfo");

        // The device record, the app's services and the DataContract XML the cloud and the local
        // storage keep (the same format as the app's Storage).
        public static InfoDevice InfoDevice { get; set; }
        public static int AppVersion { get; set; }
        public static ICloudService CloudService { get; set; }
        public static ICreateService CreateService { get; set; }

        public static string Serialize<T>(T obj)
        {
            using (var memoryStream = new MemoryStream())
            using (var reader = new StreamReader(memoryStream))
            {
                new DataContractSerializer(obj.GetType()).WriteObject(memoryStream, obj);
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        public static T CopyObject<T>(T obj) => Deserialize<T>(Serialize(obj));

        // A stock's and a portfolio's result. Both values are in the reference currency: the
        // operations' amounts (ControvaloreStorico) and the stock's current value.
        public static void CalcolPlusMinus(StockEnt titolo, ref decimal plusMinus, ref decimal plusMinusPerc)
        {
            plusMinus = Math.Round((titolo.ControvaloreAttuale ?? 0) - titolo.ControvaloreStorico, 2);
            plusMinusPerc = titolo.ControvaloreStorico == 0 ? 0 : Math.Round(plusMinus / titolo.ControvaloreStorico * 100, 2);
        }

        /// <summary>
        /// Totals of the stocks that have a current value: the amount paid, the current value (also
        /// the total), and the result in amount and percent.
        /// </summary>
        public static void CalcolPlusMinusPF(IList<StockEnt> titoli, ref decimal plusMinus, ref decimal plusMinusPerc,
            ref decimal controvaloreStorico, ref decimal controvaloreAttuale, ref decimal valoreTotale)
        {
            var valutati = titoli.Where(t => t.ControvaloreAttuale.HasValue).ToList();
            controvaloreStorico = valutati.Sum(t => t.ControvaloreStorico);
            controvaloreAttuale = valutati.Sum(t => t.ControvaloreAttuale.Value);
            valoreTotale = controvaloreAttuale;
            plusMinus = Math.Round(controvaloreAttuale - controvaloreStorico, 2);
            plusMinusPerc = controvaloreStorico == 0 ? 0 : Math.Round(plusMinus / controvaloreStorico * 100, 2);
        }

        /// <summary>
        /// With the environment variable VSTOCK_SERVER set (e.g. http://127.0.0.1:5117), an outside
        /// URL https://HOST/PATH?Q (or http://) becomes VSTOCK_SERVER/HOST/PATH?Q, the stand-in
        /// server; unset, the URL is returned unchanged.
        /// </summary>
        public static string MapUrl(string url)
        {
            var server = Environment.GetEnvironmentVariable("VSTOCK_SERVER");
            int p = url == null ? -1 : url.IndexOf("://");
            if (string.IsNullOrEmpty(server) || p < 0)
                return url;
            return server.TrimEnd('/') + "/" + url.Substring(p + 3);
        }
    }
}

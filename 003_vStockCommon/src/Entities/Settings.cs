/*
 * Holds entity types for remotely supplied app configuration. Settings gathers typed lists and
 * option objects for ads, app versions, push notifications, charts, news sources, special users
 * and portfolios. It also holds one YahooHtmlData per page section. OtherOptions.Load and
 * YahooHtmlData.LoadYahooHtmlData turn JSON strings into values and fall back to built-in defaults
 * for keys that are missing. InfoDevice describes a device or installation; its bool constructor
 * gives a new installation id and starting counters.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;
using vStock.Common.Interfaces;
using Xamarin.Forms;

namespace vStock.Common.Entities
{
    public class Settings
    {
        public string Key { get; set; }
        public string AppIdentifier { get; set; }
        public string UserForTesting { get; set; }
        public bool PortfolioHistory { get; set; }
        public PushNotificationSettingsList PushNotificationSettingsList { get; set; }
        public ChartsSettingsList ChartsSettingsList { get; set; }
        public AppVersionList AppVersionList { get; set; }
        public bool AggiornamentoObbligatorio { get; set; }
        public AdvertisingList AdvertisingList { get; set; }
        public FontiNewsList FontiNewsList { get; set; }
        public SpecialUserList SpecialUserList { get; set; }
        public PortfolioList PortfolioList { get; set; }
        public OtherOptions OtherOptions { get; set; }
        public YahooHtmlData YahooHtmlPriceData { get; set; }
        public YahooHtmlData YahooHtmlSummaryData { get; set; }
        public YahooHtmlData YahooHtmlStatisticsData { get; set; }
        public YahooHtmlData YahooHtmlFinancialData { get; set; }
        public YahooHtmlData YahooHtmlCalendarData { get; set; }
        public YahooHtmlData YahooHtmlHistoricalPriceData { get; set; }
        /// <summary>
        /// A public field, not a property. Code that handles only properties through reflection
        /// will skip it, and it stays null until assigned.
        /// </summary>
        public MiglioriPeggioriList MiglioriPeggioriList;
        public bool PostAbilitati { get; set; }
    }

    /// <summary>
    /// Like the other List subclasses in this file, it only names a typed list and adds no
    /// behaviour.
    /// </summary>
    public class MiglioriPeggioriList : System.Collections.Generic.List<MiglioriPeggioriEnt>
    {
        public MiglioriPeggioriList() { }
    }
    public class MiglioriPeggioriEnt
    {
        public MiglioriPeggioriEnt()
        {
            this.IsEnabled = false;
        }
        public bool IsEnabled { get; set; }
        public string Type { get; set; }
        public string Culture { get; set; }
        public string Link { get; set; }
        public bool AddCodeToLink { get; set; }
        public string StartQuote_Tag { get; set; }
        public string EndQuote_Tag { get; set; }
    }
    public class SpecialUserList : System.Collections.Generic.List<SpecialUserEnt>
    {
        public SpecialUserList() { }
    }
    public class SpecialUserEnt
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsEnabled { get; set; }
        public string Type { get; set; }
    }
    public class PortfolioList : System.Collections.Generic.List<PortfolioEnt>
    {
        public PortfolioList() { }
    }
    public class PortfolioEnt
    {
        public string Key { get; set; }
        public bool IsEnabled { get; set; }
    }
    public class OtherOptions
    {
        public OtherOptions() { }
        /// <summary>
        /// Null or empty input only sets the HMS flag to false, so the Oanda fields keep whatever
        /// they held before (null on a new instance). Otherwise, each key that is present is read.
        /// A missing Oanda key gets a placeholder string, and malformed JSON makes Parse throw.
        /// </summary>
        public void Load(string data)
        {
            if (data == null || data == "")
            {
                this.UsaHMSperHuaweiDevice = false;
                return;
            }
            var dataList = Newtonsoft.Json.Linq.JObject.Parse(data);
            // Only the exact string "S" gives true. Values such as "s", "Y" or "true" give false,
            // and so does a missing key.
            this.UsaHMSperHuaweiDevice = dataList["usahmsperhuaweidevice"] != null ?
                        dataList.Value<string>("usahmsperhuaweidevice") == "S" ? true : false : false;
            this.Oanda_UserId = dataList["oanda_userid"] != null ?
                        dataList.Value<string>("oanda_userid") : "<OANDA_ACCOUNT_ID>";
            this.Oanda_AuthId = dataList["oanda_authid"] != null ?
                        dataList.Value<string>("oanda_authid") : "<OANDA_API_TOKEN>";
        }
        public bool UsaHMSperHuaweiDevice { get; set; }
        public string Oanda_UserId { get; set; }
        public string Oanda_AuthId { get; set; }
    }
    public class YahooHtmlData
    {
        public bool CaseSensitive { get; set; }
        public string Pre { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Check { get; set; }
        public int ReadStep { get; set; }
        public bool MultiHttpRequest { get; set; }
        /// <summary>
        /// Builds and returns a new YahooHtmlData and never reads or changes this instance. Each
        /// recognised tipo first gets built-in markers. When jsonString is given, the matching
        /// section of the JSON overrides them one key at a time, and finally the markers are
        /// lowercased if CaseSensitive ends up false.
        /// </summary>
        public YahooHtmlData LoadYahooHtmlData(string jsonString, string tipo, bool salvaJson)
        {
            YahooHtmlData yahooHtmlData = new YahooHtmlData();
            Newtonsoft.Json.Linq.JObject dataList = null;
            Newtonsoft.Json.Linq.JToken dataDetail = null;
            if (jsonString != null)
                dataList = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
            // Each recognised tipo reads the JSON section whose name equals the tipo, for example
            // "summary" reads dataList["summary"].
            switch (tipo)
            {
                case "price":
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "", Start = "\"price\":", End = "}}", Check = "regularMarketChangePercent",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["price"];
                    break;
                case "summary":
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "", Start = "\"summaryDetail\":", End = "}}", Check = "dayHigh",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["summary"];
                    break;
                case "statistics":
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "", Start = "\"defaultKeyStatistics\":", End = "}}", Check = "sharesShortPriorMonth",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["statistics"];
                    break;
                case "financial":
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "", Start = "\"financialData\":", End = "}}", Check = "recommendationMean",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["financial"];
                    break;
                case "calendar":
                    // Here the end marker includes the following "summaryDetail" key, so it
                    // differs from the plain "}}" used by the other sections.
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "", Start = "\"calendarEvents\":", End = "}},\"summaryDetail\"", Check = "dividendDate",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["calendar"];
                    break;
                case "historicalprice":
                    // This is the only section with a non-empty Pre.
                    yahooHtmlData = new YahooHtmlData() { CaseSensitive = true, Pre = "HistoricalPriceStore", Start = "\"prices\":", End = "}]", Check = "date",
                        ReadStep = 50000, MultiHttpRequest = true };
                    if (dataList != null) dataDetail = dataList["historicalprice"];
                    break;
            }
            // Once JSON is supplied, the per-key fallbacks replace the built-in markers. A section
            // holding only "start" ends up with End, Check and Pre set to "", and ReadStep becomes
            // 100000 instead of 50000. If the section for the tipo is missing, dataDetail is null.
            if (jsonString != null)
            {
                // Stores the whole JSON document, not just this section, under one key. Calling
                // this once per tipo with salvaJson true writes the same value each time.
                if (salvaJson) CrossSettings.Current.AddOrUpdateValue("YahooHtmlData", dataList.ToString());
                // An exact "S" gives true, any other value gives false, and a missing key gives
                // true. The same rule applies to multihttprequest below.
                yahooHtmlData.CaseSensitive = dataDetail["casesensitive"] != null ?
                                dataDetail.Value<string>("casesensitive") == "S" ? true : false : true;
                yahooHtmlData.Pre = dataDetail["pre"] != null ? dataDetail.Value<string>("pre") : "";
                yahooHtmlData.Start = dataDetail["start"] != null ? dataDetail.Value<string>("start") : "";
                yahooHtmlData.End = dataDetail["end"] != null ? dataDetail.Value<string>("end") : "";
                yahooHtmlData.Check = dataDetail["check"] != null ? dataDetail.Value<string>("check") : "";
                yahooHtmlData.ReadStep = dataDetail["readlengthstep"] != null ?
                                dataDetail.Value<int>("readlengthstep") : 100000;
                yahooHtmlData.MultiHttpRequest = dataDetail["multihttprequest"] != null ?
                                dataDetail.Value<string>("multihttprequest") == "S" ? true : false : true;
            }
            // Runs after the JSON overrides, so a section with casesensitive "N" and check
            // "dayHigh" ends with Check "dayhigh".
            if (!yahooHtmlData.CaseSensitive)
            {
                yahooHtmlData.Pre = yahooHtmlData.Pre.ToLower();
                yahooHtmlData.Start = yahooHtmlData.Start.ToLower();
                yahooHtmlData.End = yahooHtmlData.End.ToLower();
                yahooHtmlData.Check = yahooHtmlData.Check.ToLower();
            }
            return yahooHtmlData;
        }
    }
    public class FullVersionId
    {
        public string AppName { get; set; }
        public string Id { get; set; }
        public string UserName { get; set; }
    }
    public class InfoDevice
    {
        /// <summary>
        /// Each call makes a new GUID for InstallationId, and DeviceId comes from
        /// Global.AndroidService. The parameterless constructor below sets none of these values.
        /// </summary>
        public InfoDevice(bool newInstallation)
        {
            this.DeviceId = Global.AndroidService.DeviceId();
            this.InstallationId = Guid.NewGuid().ToString();
            this.IsEnabled = true;
            this.RiceviRispostePost = true;
            this.IsTrial = false;
            this.TotalePtf = 0;
            this.NumEsecuzioni = 0;
            this.ForzaFullVersion = false;
            this.NewInstallation = newInstallation;
        }
        public InfoDevice() { }
        public bool NewInstallation { get; set; }
        public string DeviceId { get; set; }
        public string InstallationId { get; set; }
        public bool IsEnabled { get; set; }
        public bool RiceviRispostePost { get; set; }
        public bool IsTrial { get; set; }
        public decimal TotalePtf { get; set; }
        public int NumEsecuzioni { get; set; }
        public bool ForzaFullVersion { get; set; }
        public string UserName { get; set; }
        public string AppVersion { get; set; }
        public bool IsValid { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }
        public string OSDevice { get; set; }
        /// <summary>The status text saved with the device record ("online"...).</summary>
        public string StatusPlaying { get; set; }
        /// <summary>2 for the installation's admin user, 1 for the others.</summary>
        public byte Status { get; set; }
    }
    public class Log
    {
        public string TipoLog { get; set; }
        public DateTime DataClick { get; set; }
        public string TipoClick { get; set; }
        public string Culture { get; set; }
        public string NoteLog { get; set; }
        public string AppVersion { get; set; }
    }

    public class PubCenterBanner
    {
        public string PubCenterId { get; set; }
        public string BannerId { get; set; }
        public bool IsEnabled { get; set; }
        public int Random { get; set; }
        public int AttesaTraBannerOk { get; set; }
        public int AttesaTraBannerKo { get; set; }
        public int Timer_IT { get; set; }
        public int Timer_NonIT { get; set; }
        public int RandomDaAggiungere { get; set; }
        public int NumeroBannerConWifi { get; set; }
        public int NumeroBannerSenzaWifi { get; set; }
    }
    /// <summary>
    /// Stores entries as they are given; this class checks no priority, hour or percentage range.
    /// </summary>
    public class AdvertisingList : System.Collections.Generic.List<AdvertisingEnt>
    {
        public AdvertisingList() { }
    }
    public class AdvertisingEnt
    {
        public int Priorita { get; set; }
        public string Key { get; set; }
        public string AdSource { get; set; }
        public string AdType { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsTesting { get; set; }
        public int RichiediOgniNumOre { get; set; }
        public int OraMinima { get; set; }
        public int OraMassima { get; set; }
        public string AppId { get; set; }
        public string UnitId { get; set; }
        public string AppHMSId { get; set; }
        public string UnitHMSId { get; set; }
        public int NumMinEsecuzioni { get; set; }
        public int NumGiorniValidita { get; set; }
        public int PercConRichiesta { get; set; }
        public int NumeroMaxDiRichieste { get; set; }
        public int PercUtilizzoAd { get; set; }
        public bool AlreadyUsed { get; set; }

    }
    public class AppVersionList : System.Collections.Generic.List<AppVersionEnt>
    {
        public AppVersionList() { }
    }
    public class AppVersionEnt
    {
        public string Key { get; set; }
        public bool IsEnabled { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string Descrizione { get; set; }
    }
    
    /// <summary>
    /// Despite its name, this is not a list. It wraps one in PushNotificationList, which stays null
    /// until assigned, next to the Type and Service strings.
    /// </summary>
    public class PushNotificationSettingsList
    {
        public string Type { get; set; }
        public string Service { get; set; }
        public System.Collections.Generic.List<PushNotificationEnt> PushNotificationList { get; set; }
    }
    public class PushNotificationEnt
    {
        public string Key { get; set; }
        public string AppId { get; set; }
        public string AppKey { get; set; }
    }
    /// <summary>
    /// Also not a list itself; IntradayList holds the entries and is null until set.
    /// </summary>
    public class ChartsSettingsList
    {
        public string SourceIntraday { get; set; }
        public string BaseUrl { get; set; }
        public System.Collections.Generic.List<CodiceDescr> IntradayList { get; set; }
    }
    public class DeviceEnt
    {
        public string DeviceId { get; set; }
    }
}

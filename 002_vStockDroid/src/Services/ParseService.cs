/*
 * Reads and writes app data in a Parse Server backend: settings rows whose JSON becomes settings
 * lists with built-in defaults, per-device rows, logs, spread and price history, patrimonio rows
 * and backups, plus a plain HTTP GET that reports download progress. Typically a public method
 * takes a FunzioneApp from CloudDb.FunzionalitaApp by a fixed key, then awaits a private ...Task
 * method either directly or inside Task.Run, depending on IsAsync. The fields query, parseObject
 * and parseObjectList are overwritten by many calls. jObjectDevice and parseObjectPatr hold rows
 * between calls, so SalvaInfoStatus and AggiornaPatrimonio write only after an earlier call has
 * filled them. Many failures are caught and turned into null, false, defaults or empty results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parse;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public partial class ParseService : vStock.Droid.Services.LocalStorageService, vStock.Common.Services.ICloudService
    {
        /// <summary>
        /// Each method that uses this field assigns it before use, so its value carries nothing
        /// from one call to the next.
        /// </summary>
        private ParseQuery<ParseObject> query;
        /// <summary>
        /// Holds the row last picked by LetturaInfoDeviceTask, LetturaUserNameTask or the spread
        /// read. SalvaInfoDeviceTask takes it as the device row right after its own
        /// LetturaInfoDeviceTask call, so that read must run just before the hand-over.
        /// </summary>
        private ParseObject parseObject;
        private IEnumerable<ParseObject> parseObjectList;
        /// <summary>
        /// The device row, kept for the life of the service once SalvaInfoDeviceTask has found or
        /// created it. Later saves update this same object, and SalvaInfoStatusTask writes only
        /// through it.
        /// </summary>
        private ParseObject jObjectDevice;
        /// <summary>
        /// The patrimonio row found by the last LeggiPatrimonioTask that had a match.
        /// AggiornaPatrimonio returns false while this is null and otherwise overwrites this row.
        /// </summary>
        private ParseObject parseObjectPatr;
        /// <summary>
        /// Content-Length of the last SendRequest response, or 0 when the header is absent or the
        /// request failed. It is reported as the total in every progress event of that request.
        /// </summary>
        private int httpContentLenght = 0;

        private enum BatchCodeEnum { App, Cloud, None };
        private BatchCodeEnum _batchCode = BatchCodeEnum.Cloud;
        private int moltiplicatoreTempo = 3;
        private int maxTimeOutServer = 10000;
        public String ParseAppId_vStock = "YOUR_PARSE_APPLICATION_ID";
        public String ParseNetKey_vStock = "YOUR_PARSE_WINDOWS_KEY";
        /// <summary>
        /// A round-trip style pattern with four fractional-second digits and a zzz offset, exposed
        /// through DateTimeFormat.
        /// </summary>
        private String _dateTimeFormat = "yyyy-MM-ddTHH:mm:ss.ffffzzz";


        public String DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set { _dateTimeFormat = value; }
        }

 
        /// <summary>
        /// Push registration starts only when the global settings carry a push list whose Service
        /// is onesignal and which has an entry keyed onesignal; if any piece is missing the method
        /// returns silently. The entry's AppId starts the client, then tags with the installation
        /// id, the device id and the run count as text are sent. A failure in SendTags is
        /// swallowed, but StartInit is outside the try and its failure is not caught here.
        /// </summary>
        public void InizializzaPush()
        {
            if (Common.Global.GlobalSettings == null || Common.Global.GlobalSettings.PushNotificationSettingsList == null)
                return;

            if (Common.Global.GlobalSettings.PushNotificationSettingsList.Service != "onesignal")
                return;

            var pushNotEnt = Common.Global.GlobalSettings.PushNotificationSettingsList.PushNotificationList.Where(p => p.Key == "onesignal").FirstOrDefault();
            if (pushNotEnt == null)
                return;

            Com.OneSignal.OneSignal.Current.StartInit(pushNotEnt.AppId).EndInit();
            Dictionary<string, string> tags = new Dictionary<string, string>();
            // The news tag is always sent as S, the same letter the settings parsers read as true.
            tags.Add("news", "S");
            tags.Add("installationid", Common.Global.InfoDevice.InstallationId);
            tags.Add("deviceid", Common.Global.InfoDevice.DeviceId);
            tags.Add("numesecuzioni", Common.Global.InfoDevice.NumEsecuzioni.ToString());
            try
            {
                Com.OneSignal.OneSignal.Current.SendTags(tags);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Whichever way IsAsync is set, LetturaSettingsTask is awaited directly on the caller's
        /// context, so a settings read never moves to Task.Run.
        /// </summary>
        public async Task<Settings> LetturaSettings()
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Settings"];

            Settings reti = null;
            if (!funz.IsAsync)
            {
                reti = await LetturaSettingsTask(funz);
            }
            else
            {
                reti = await LetturaSettingsTask(funz);
            }
            return reti;
        }

        /// <summary>
        /// Builds the settings from every row of the settings table. It starts from
        /// SettaDefaultSettings, then each row's key picks which part its data string replaces.
        /// Rows are applied in the order FindAsync returns them, so when two rows share a key the
        /// later one wins. Rows with unknown keys are ignored.
        /// </summary>
        private async Task<Settings> LetturaSettingsTask(vStock.Common.Services.FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            String guid = Guid.NewGuid().ToString();
            query = ParseObject.GetQuery(funz.NomeTabella);
            Settings Ret;
            JToken items;
            YahooHtmlData yahooHtmlData;
            try
            {
                // A failed query counts as an empty table, so the caller still gets the defaults
                // rather than an exception.
                parseObjectList = await query.FindAsync();
            }
            catch (Exception)
            {
                parseObjectList = null;
            }
            items = null;
            yahooHtmlData = new YahooHtmlData();
            // The defaults cover advertising, the gainerslosers list, app versions and the
            // page-data blocks. Charts, push, users, portfolio, news and other options keep
            // whatever a new Settings holds unless a row supplies them.
            Ret = SettaDefaultSettings();
            if (parseObjectList != null && parseObjectList.Count() > 0)
            {
                foreach (var parseObject in parseObjectList)
                {
                    // A row without a key gets an empty key and falls to default, so it is
                    // skipped. A row without data gets an empty string, which each loader treats
                    // as its own fallback. v is never null here, so only the empty test below can
                    // be true.
                    string k = parseObject.ContainsKey("key") ? parseObject["key"].ToString() : "";
                    string v = parseObject.ContainsKey("data") ? parseObject["data"].ToString() : "";
                    switch (k)
                    {
                        case "charts":
                            // An empty data string gives the loader's fallback. A non-empty one
                            // must be valid JSON: JObject.Parse throws on bad text and nothing in
                            // this method catches it, so one malformed row fails the whole
                            // settings read.
                            if (v == null || v == "")
                                Ret.ChartsSettingsList = CaricaDatiCharts("");
                            else
                                Ret.ChartsSettingsList = CaricaDatiCharts(v);
                            break;
                        case "pushnotification":
                            if (v == null || v == "")
                                Ret.PushNotificationSettingsList = CaricaDatiPushNotifications("");
                            else
                                Ret.PushNotificationSettingsList = CaricaDatiPushNotifications(v);
                            break;
                        case "appversion":
                            if (v == null || v == "")
                                Ret.AppVersionList = CaricaDatiAppVersion("");
                            else
                                Ret.AppVersionList = CaricaDatiAppVersion(v);
                            break;
                        case "users":
                            if (v == null || v == "")
                                Ret.SpecialUserList = CaricaDatiSpecialUser("");
                            else
                                Ret.SpecialUserList = CaricaDatiSpecialUser(v);
                            break;
                        case "advertising":
                            if (v == null || v == "")
                                Ret.AdvertisingList = CaricaDatiAdMob("");
                            else
                                Ret.AdvertisingList = CaricaDatiAdMob(v);
                            break;
                        case "portfolio":
                            if (v == null || v == "")
                                Ret.PortfolioList = CaricaDatiPortfolio("");
                            else
                                Ret.PortfolioList = CaricaDatiPortfolio(v);
                            break;
                        case "gainerslosers":
                            if (v == null || v == "")
                                Ret.MiglioriPeggioriList = CaricaDatiMiglioriPeggiori("");
                            else
                                Ret.MiglioriPeggioriList = CaricaDatiMiglioriPeggiori(v);
                            break;
                        case "news":
                            if (v == null || v == "")
                                Ret.FontiNewsList = CaricaDatiNews("");
                            else
                                Ret.FontiNewsList = CaricaDatiNews(v);

                            // Besides going into the result, the parsed news sources are
                            // serialized and stored under fontinewslist in the device settings,
                            // replacing any earlier copy.
                            var FontiNewsListNew = vStock.Common.Global.Serialize<FontiNewsList>(Ret.FontiNewsList);
                            CrossSettings.Current.AddOrUpdateValue("fontinewslist", FontiNewsListNew);
                            break;
                        case "otheroptions":
                            // Each such row gets a fresh OtherOptions, and its own Load parses the
                            // text, whether it is empty or not.
                            if (v == null || v == "")
                            {
                                Ret.OtherOptions = new OtherOptions();
                                Ret.OtherOptions.Load("");
                            }
                            else
                            {
                                Ret.OtherOptions = new OtherOptions();
                                Ret.OtherOptions.Load(v);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return Ret;
        }

        /// <summary>
        /// Reads the intraday chart options. source_intraday, lowercased, names the provider key to
        /// read from each element of the intraday array. Keys are matched case-sensitively, so
        /// provider keys must be lowercase in the JSON. Inside the chosen provider, an element
        /// holding base_url sets SourceIntraday and BaseUrl and adds nothing to the list; every
        /// other element becomes one CodiceDescr.
        /// </summary>
        private ChartsSettingsList CaricaDatiCharts(string value)
        {
            ChartsSettingsList Ret = new ChartsSettingsList();
            Ret.IntradayList = new List<CodiceDescr>();
            // Empty input gives an empty IntradayList, and neither the source nor the base URL is
            // set.
            if (value == null || value == "")
            {
                return Ret;
            }
            JObject jsonData = JObject.Parse(value);
            string source_intraday = jsonData["source_intraday"] != null ? jsonData["source_intraday"].ToString().ToLower() : "";
            var itemsIntraday = jsonData.ContainsKey("intraday") ? jsonData["intraday"] : null;
            if (itemsIntraday != null)
            {
                foreach (var itemIntraday in itemsIntraday)
                {
                    JObject jsonIntraday = JObject.Parse(itemIntraday.ToString());
                    if (jsonIntraday.ContainsKey(source_intraday))
                    {
                        List<CodiceDescr> list = new List<CodiceDescr>();
                        foreach (var item in jsonIntraday[source_intraday])
                        {
                            if (item["base_url"] != null)
                            {
                                Ret.SourceIntraday = source_intraday;
                                Ret.BaseUrl = item["base_url"].ToString();
                                continue;
                            }
                            CodiceDescr codDesc = new CodiceDescr();
                            JObject jsonItem = JObject.Parse(item.ToString());
                            // Each pass overwrites the pair, so for an element with several
                            // properties the last one wins: {"1d":"One day","5d":"Five days"}
                            // yields Codice 5d and Descrizione Five days.
                            foreach (JProperty jp in jsonItem.Properties())
                            {
                                codDesc.Codice = jp.Name;
                                codDesc.Descrizione = jsonItem[jp.Name].ToString();
                            }
                            // A pair with an empty code or an empty description is dropped.
                            if (codDesc.Codice != "" & codDesc.Descrizione != "")
                                Ret.IntradayList.Add(codDesc);
                        }
                    }
                }
            }
            return Ret;
        }

        /// <summary>
        /// Builds the fallback settings by calling each loader with null, which takes its built-in
        /// branch, and by setting fixed flags. The six page-data blocks come from one loader,
        /// called with null input and one section name each. LetturaSettingsTask starts from this
        /// object before it applies the cloud rows.
        /// </summary>
        public Settings SettaDefaultSettings()
        {
            YahooHtmlData yahooHtmlData = new YahooHtmlData();
            return new Settings
            {
                Key = "infoapp",
                AdvertisingList = CaricaDatiAdMob(null),
                MiglioriPeggioriList = CaricaDatiMiglioriPeggiori(null),
                PortfolioHistory = true,
                PostAbilitati = false,
                UserForTesting = "<none>",
                AppVersionList = CaricaDatiAppVersion(null),
                YahooHtmlPriceData = yahooHtmlData.LoadYahooHtmlData(null, "price", false),
                YahooHtmlSummaryData = yahooHtmlData.LoadYahooHtmlData(null, "summary", false),
                YahooHtmlStatisticsData = yahooHtmlData.LoadYahooHtmlData(null, "statistics", false),
                YahooHtmlFinancialData = yahooHtmlData.LoadYahooHtmlData(null, "financial", false),
                YahooHtmlCalendarData = yahooHtmlData.LoadYahooHtmlData(null, "calendar", false),
                YahooHtmlHistoricalPriceData = yahooHtmlData.LoadYahooHtmlData(null, "historicalprice", false)
            };
        }

        /// <summary>
        /// Without data, returns one enabled interstitial entry with fixed ids and limits.
        /// Otherwise each element of the advertising array becomes an entry. A flag counts as true
        /// only for the exact text S, so s or true read as false. The data must contain an
        /// advertising array, because a missing one makes the loop below throw.
        /// </summary>
        private AdvertisingList CaricaDatiAdMob(string value)
        {
            AdvertisingList Ret = new AdvertisingList();
            if (value == null || value == "")
            {
                AdvertisingEnt defaultEnt = new AdvertisingEnt() { Key = "", Priorita = 1, IsEnabled = true, AppId = "YOUR_ADMOB_APP_ID", UnitId = "YOUR_ADMOB_UNIT_ID", AppHMSId = "YOUR_HMS_APP_ID", UnitHMSId = "YOUR_HMS_UNIT_ID", IsTesting = false, NumGiorniValidita = 2, NumMinEsecuzioni = 2, OraMinima = 0, OraMassima = 24, RichiediOgniNumOre = 4, AdSource = "admob", AdType = "interstitial", PercConRichiesta = 0, NumeroMaxDiRichieste = 8, PercUtilizzoAd = 80 };
                Ret.Add(defaultEnt);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            foreach (var item in jsonData["advertising"])
            {
                // Missing numeric keys fall back to numgiornivalidita 2, numminesecuzioni 2,
                // oraminima 2, oramassima 2, richiediogninumore 4, percconrichiesta 0,
                // numeromaxdirichieste 8 and percutilizzoad 20. Keys that are present go through
                // int.Parse, so a value such as 2.5 or an empty string throws and fails the
                // settings read. Priorita is always 1, whatever the JSON holds.
                AdvertisingEnt add = new AdvertisingEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    Priorita = 1,
                    AdSource = (item["adsource"] != null ? item["adsource"].ToString() : ""),
                    AdType = (item["adtype"] != null ? item["adtype"].ToString() : ""),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false),
                    AppId = (item["appid"] != null ? item["appid"].ToString() : ""),
                    UnitId = (item["unitid"] != null ? item["unitid"].ToString() : ""),
                    AppHMSId = (item["apphmsid"] != null ? item["apphmsid"].ToString() : ""),
                    UnitHMSId = (item["unithmsid"] != null ? item["unithmsid"].ToString() : ""),
                    IsTesting = (item["istesting"] != null ? item["istesting"].ToString() == "S" ? true : false : false),
                    NumGiorniValidita = (item["numgiornivalidita"] != null ? int.Parse(item["numgiornivalidita"].ToString()) : 2),
                    NumMinEsecuzioni = (item["numminesecuzioni"] != null ? int.Parse(item["numminesecuzioni"].ToString()) : 2),
                    OraMinima = (item["oraminima"] != null ? int.Parse(item["oraminima"].ToString()) : 2),
                    OraMassima = (item["oramassima"] != null ? int.Parse(item["oramassima"].ToString()) : 2),
                    RichiediOgniNumOre = (item["richiediogninumore"] != null ? int.Parse(item["richiediogninumore"].ToString()) : 4),
                    PercConRichiesta = (item["percconrichiesta"] != null ? int.Parse(item["percconrichiesta"].ToString()) : 0),
                    NumeroMaxDiRichieste = (item["numeromaxdirichieste"] != null ? int.Parse(item["numeromaxdirichieste"].ToString()) : 8),
                    PercUtilizzoAd = (item["percutilizzoad"] != null ? int.Parse(item["percutilizzoad"].ToString()) : 20)
                };

                // An entry needs a key, an app id, a unit id and an ad type, and it must be
                // enabled; the HMS ids may be empty. An advertising array with no valid entries
                // gives an empty list, not the default entry.
                if (add.Key != "" & add.AppId != "" & add.UnitId != "" & add.AdType != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Without data, returns one disabled entry with an empty Type. Otherwise the data must
        /// hold a source array. A missing culture defaults to it, and AddCodeToLink is always
        /// false. An entry needs a type and a link, and it must be enabled.
        /// </summary>
        private MiglioriPeggioriList CaricaDatiMiglioriPeggiori(string value)
        {
            MiglioriPeggioriList Ret = new MiglioriPeggioriList();
            if (value == null || value == "")
            {
                MiglioriPeggioriEnt defaultEnt = new MiglioriPeggioriEnt() { Type = "", IsEnabled = false };
                Ret.Add(defaultEnt);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            foreach (var item in jsonData["source"])
            {
                MiglioriPeggioriEnt add = new MiglioriPeggioriEnt()
                {
                    Type = (item["type"] != null ? item["type"].ToString() : ""),
                    Culture = (item["culture"] != null ? item["culture"].ToString() : "it"),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false),
                    Link = (item["link"] != null ? item["link"].ToString() : ""),
                    StartQuote_Tag = (item["startquote_tag"] != null ? item["startquote_tag"].ToString() : ""),
                    EndQuote_Tag = (item["endquote_tag"] != null ? item["endquote_tag"].ToString() : ""),
                    AddCodeToLink = false
                };

                if (add.Type != "" & add.Link != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Without data, the result has type FCM, service onesignal and one onesignal entry, which
        /// is the shape InizializzaPush looks for. Otherwise type and service come from the top
        /// level of the JSON and the pushnotifications array supplies the entries. A service other
        /// than onesignal, or no entry keyed onesignal, makes InizializzaPush do nothing.
        /// </summary>
        private PushNotificationSettingsList CaricaDatiPushNotifications(string value)
        {
            PushNotificationSettingsList Ret = new PushNotificationSettingsList();
            Ret.PushNotificationList = new List<PushNotificationEnt>();
            PushNotificationEnt ent;

            //Impsto il default
            if (value == null || value == "")
            {
                Ret.Type = "FCM";
                Ret.Service = "onesignal";
                ent = new PushNotificationEnt() { Key = "onesignal", AppId = "YOUR_ONESIGNAL_APP_ID", AppKey = "YOUR_ONESIGNAL_APP_KEY" };
                Ret.PushNotificationList.Add(ent);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            Ret.Type = (jsonData["type"] != null ? jsonData["type"].ToString() : "");
            Ret.Service = (jsonData["service"] != null ? jsonData["service"].ToString() : "");
            foreach (var item in jsonData["pushnotifications"])
            {
                ent = new PushNotificationEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    AppId = (item["appid"] != null ? item["appid"].ToString() : ""),
                    AppKey = (item["appkey"] != null ? item["appkey"].ToString() : ""),
                };
                // An entry needs a key, an app id and an app key; any other entry is dropped
                // silently.
                if (ent.Key != "" & ent.AppId != "" & ent.AppKey != "")
                    Ret.PushNotificationList.Add(ent);
            }
            return Ret;
        }

        /// <summary>
        /// Without data, returns one disabled entry whose Value is 0. Otherwise each element of the
        /// version array is read. The description is picked by UI language: descrizione_it when the
        /// two-letter code is it, and descrizione_en for every other language.
        /// </summary>
        private AppVersionList CaricaDatiAppVersion(string value)
        {
            AppVersionList Ret = new AppVersionList();
            if (value == null || value == "")
            {
                AppVersionEnt defaultEnt = new AppVersionEnt() { Key = "", Descrizione = "", IsEnabled = false, Type = "", Value = "0" };
                Ret.Add(defaultEnt);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            foreach (var item in jsonData["version"])
            {
                AppVersionEnt add = new AppVersionEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    Type = (item["type"] != null ? item["type"].ToString() : ""),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false),
                    Value = (item["value"] != null ? item["value"].ToString() : ""),
                    Descrizione = (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "it" ? (item["descrizione_it"] != null ? item["descrizione_it"].ToString() : "") : (item["descrizione_en"] != null ? item["descrizione_en"].ToString() : ""))
                };
                // An entry also needs a description in the language picked above. On an English or
                // German device, for example, an element with only descrizione_it is dropped.
                if (add.Key != "" & add.Type != "" & add.Value != "" & add.Descrizione != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Without data, returns one enabled test entry keyed userfortest. Otherwise the users
        /// array is read, and an entry needs a key, a type and a value and must be enabled.
        /// </summary>
        private SpecialUserList CaricaDatiSpecialUser(string value)
        {
            SpecialUserList Ret = new SpecialUserList();
            if (value == null || value == "")
            {
                SpecialUserEnt defaultEnt = new SpecialUserEnt() { Key = "userfortest", IsEnabled = true, Type = "test", Value = "livetestingok" };
                Ret.Add(defaultEnt);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            foreach (var item in jsonData["users"])
            {
                SpecialUserEnt add = new SpecialUserEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    Type = (item["type"] != null ? item["type"].ToString() : ""),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false),
                    Value = (item["value"] != null ? item["value"].ToString() : ""),
                };
                if (add.Key != "" & add.Type != "" & add.Value != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Without data, returns one disabled history entry. Otherwise the history array supplies
        /// the entries, each of which needs a key and must be enabled.
        /// </summary>
        private PortfolioList CaricaDatiPortfolio(string value)
        {
            PortfolioList Ret = new PortfolioList();
            if (value == null || value == "")
            {
                PortfolioEnt defaultEnt = new PortfolioEnt() { Key = "history", IsEnabled = false };
                Ret.Add(defaultEnt);
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            foreach (var item in jsonData["history"])
            {
                PortfolioEnt add = new PortfolioEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false)
                };
                if (add.Key != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Unlike the other loaders, empty input gives an empty list with no default source. Every
        /// entry added is marked as selected, and it needs a key, a URL and a description and must
        /// be enabled.
        /// </summary>
        private FontiNewsList CaricaDatiNews(string value)
        {
            FontiNewsList Ret = new FontiNewsList();
            if (value == null || value == "")
            {
                return Ret;
            }

            JObject jsonData = JObject.Parse(value);
            // If source is missing, itemsNews is null and the language lookup below throws, which
            // fails the settings read.
            var itemsNews = jsonData["source"];
            String ci = vStock.Common.Global.TwoLetterLanguage;
            // Only the sources for the current two-letter language are read. If that language is
            // absent, there are no sources.
            if (itemsNews[ci] == null)
                return Ret;
            foreach (var item in itemsNews[ci])
            {
                FonteNewsEnt add = new FonteNewsEnt()
                {
                    Key = (item["key"] != null ? item["key"].ToString() : ""),
                    IsEnabled = (item["isenabled"] != null ? item["isenabled"].ToString() == "S" ? true : false : false),
                    Url = (item["url"] != null ? item["url"].ToString() : ""),
                    Descrizione = (item["description"] != null ? item["description"].ToString() : ""),
                    Language = (item["language"] != null ? item["language"].ToString() : ""),
                    Selezionato = true
                };
                if (add.Key != "" & add.Url != "" & add.Descrizione != "" & add.IsEnabled == true)
                    Ret.Add(add);
            }
            return Ret;
        }

        /// <summary>
        /// Runs the check on the thread pool and returns true when the name is free.
        /// </summary>
        public async Task<bool> ControlloUserNameAsync(String userName)
        {
            bool result = false;

            await Task.Run(async () =>
            {
                result = await ControlloUserNameAsyncTask(userName);
            });

            return result;
        }

        /// <summary>
        /// A name counts as free when no device row has a username_lc equal to the lowercased name,
        /// so the check ignores case. Any failure, a null userName included, returns false, so an
        /// outage reads as name taken. There is no AttivaCloud call here, so the check relies on
        /// the Parse client set up by an earlier call.
        /// </summary>
        private async Task<bool> ControlloUserNameAsyncTask(string userName)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();

            try
            {
                query = ParseObject.GetQuery(CloudDb.FunzionalitaApp["InfoDevice"].NomeTabella)
                .WhereEqualTo("username_lc", userName.ToLower())
                .OrderByDescending("updatedAt")
                .Take(10);

                parseObjectList = await query.FindAsync();
                return (parseObjectList.Count() == 0);
            }
            catch (Exception Ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same flow as LetturaSettings: the read is awaited on the caller's context whatever
        /// IsAsync says.
        /// </summary>
        public async Task<InfoDevice> LetturaInfoDevice(string deviceId)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["InfoDevice"];

            InfoDevice reti = null;
            if (!funz.IsAsync)
            {
                reti = await LetturaInfoDeviceTask(deviceId, funz);
            }
            else
            {
                reti = await LetturaInfoDeviceTask(deviceId, funz);
            }
            return reti;
        }

        /// <summary>
        /// Reads the device's newest row by updatedAt and maps the S/N text fields to booleans.
        /// Returns null when no row matches or anything throws. That includes Get on a field the
        /// row lacks, because every field here is read without a presence check. The chosen row is
        /// also left in parseObject for SalvaInfoDeviceTask.
        /// </summary>
        private async Task<InfoDevice> LetturaInfoDeviceTask(string deviceId, vStock.Common.Services.FunzioneApp funz)
        {
            InfoDevice InfoDevicePropert = null;
            string guid = "";
            Func<string> generateGuid = () =>
            {
                return guid = Guid.NewGuid().ToString();
            };

            try
            {
                AttivaCloud(funz.AppDb);
                var stockSchedeObject = from ss in ParseObject.GetQuery(funz.NomeTabella)
                                        where ss.Get<string>("deviceid") == deviceId
                                        orderby ss.Get<DateTime>("updatedAt") descending
                                        select ss;

                stockSchedeObject.Limit(5);
                IEnumerable<ParseObject> scList = null;

                scList = await stockSchedeObject.FindAsync();
                if (scList != null && scList.Count() > 0)
                {
                    parseObject = scList.FirstOrDefault();
                    string username = parseObject.Get<string>("username");
                    string installationid = parseObject.Get<string>("installationid");
                    string appversion = parseObject.Get<string>("appversion");
                    string istrial = parseObject.Get<string>("istrial");
                    string isenabled = parseObject.Get<string>("isenabled");
                    int numesecuzioni = parseObject.Get<int>("numesecuzioni");
                    string ricevirispostepost = parseObject.Get<string>("ricevirispostepost");
                    string forzafullversion = parseObject.Get<string>("forzafullversion");
                    string isvalid = parseObject.Get<string>("isvalid");
                    string password = parseObject.Get<string>("password");

                    double doubleTotalePtf = parseObject.Get<double>("totaleptf");
                    string status = parseObject.Get<string>("status");

                    // IsAdmin is true only for the user name installation. TotalePtf goes from
                    // double to text to decimal, with both steps in the current culture, so they
                    // use the same separator: 1234.5 becomes 1234.5m.
                    InfoDevicePropert = new InfoDevice()
                    {
                        UserName = username,
                        DeviceId = deviceId,
                        InstallationId = installationid,
                        AppVersion = appversion,
                        IsTrial = istrial == "S" ? true : false,
                        IsEnabled = isenabled == "S" ? true : false,
                        NumEsecuzioni = numesecuzioni,
                        IsValid = isvalid == "S" ? true : false,
                        RiceviRispostePost = ricevirispostepost == "S" ? true : false,
                        ForzaFullVersion = forzafullversion == "S" ? true : false,
                        Password = password,
                        IsAdmin = username == "installation",
                        TotalePtf = decimal.Parse(doubleTotalePtf.ToString()),
                        StatusPlaying = status
                    };
                }
            }
            catch (Exception ex)
            {
                return InfoDevicePropert;
            }
            finally
            {
            }
            return InfoDevicePropert;
        }

        /// <summary>
        /// With IsAsync set, the save runs on the thread pool. Either way the caller awaits it, so
        /// only the thread changes.
        /// </summary>
        public async Task SalvaInfoDevice(InfoDevice infoDevice, string status)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["InfoDevice"];

            if (!funz.IsAsync)
            {
                await SalvaInfoDeviceTask(infoDevice, status, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    await SalvaInfoDeviceTask(infoDevice, status, funz);
                });
            }
        }

        /// <summary>
        /// Creates or updates the single device row held in jObjectDevice. A new row gets the full
        /// field set, including fixed appname and os values, the timezone and the culture. An
        /// existing row only has the app version, user fields, run count, flags, portfolio total,
        /// status and widget refreshed, so the device id, installation id, timezone and culture
        /// keep their first values. Save failures are swallowed, and the held object stays for the
        /// next call.
        /// </summary>
        private async Task SalvaInfoDeviceTask(InfoDevice infoDevice, string status, FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            // The widget field joins the non-empty widget settings, each followed by a semicolon.
            // Watchlist A, no portfolio widget and indexes B give A;B;. With no widgets set, the
            // field is empty.
            var totalWidget = "";
            string widg_watchlist = CrossSettings.Current.GetValueOrDefault("widget_watchlist", "", null);
            if (widg_watchlist != "")
                totalWidget += widg_watchlist + ";";
            string widg_pf = CrossSettings.Current.GetValueOrDefault("widget_pf", "", null);
            if (widg_pf != "")
                totalWidget += widg_pf + ";";
            string widg_indexes = CrossSettings.Current.GetValueOrDefault("widget_indexes", "", null);
            if (widg_indexes != "")
                totalWidget += widg_indexes + ";";

            //Converto il totale dei portafogli c
            decimal totalePtf = infoDevice.TotalePtf;

            // The ids are stored locally before the cloud save, so they persist even when the save
            // fails.
            CrossSettings.Current.AddOrUpdateValue("InstallationId", infoDevice.InstallationId);
            CrossSettings.Current.AddOrUpdateValue("DeviceId", infoDevice.DeviceId);

            // When no row is held yet, the device's newest row is read and held, so a save after
            // a restart updates it instead of adding a second row.
            if (jObjectDevice == null && await LetturaInfoDeviceTask(infoDevice.DeviceId, funz) != null)
                jObjectDevice = parseObject;

            if (jObjectDevice == null)
            {
                jObjectDevice = new ParseObject(funz.NomeTabella);
                jObjectDevice.Add("appname", "personalstock");
                jObjectDevice.Add("appversion", Common.Global.AppVersion.ToString());
                jObjectDevice.Add("deviceid", infoDevice.DeviceId);
                jObjectDevice.Add("isenabled", infoDevice.IsEnabled == true ? "S" : "N");
                jObjectDevice.Add("username", Common.Global.ImpostazioniApp.UserName);
                jObjectDevice.Add("userid", Common.Global.ImpostazioniApp.UserId);
                // ImpostazioniApp.UserName must not be null. Its ToLower runs outside the try, so
                // a null throws out of the method before any save.
                jObjectDevice.Add("username_lc", Common.Global.ImpostazioniApp.UserName.ToLower());
                jObjectDevice.Add("ricevirispostepost", infoDevice.RiceviRispostePost == true ? "S" : "N");
                jObjectDevice.Add("installationid", infoDevice.InstallationId);
                jObjectDevice.Add("isvalid", "S");
                jObjectDevice.Add("password", "");
                jObjectDevice.Add("istrial", infoDevice.IsTrial == true ? "S" : "N");
                // DisplayName is localized display text, not a time zone id.
                jObjectDevice.Add("timezone", TimeZoneInfo.Local.DisplayName);
                jObjectDevice.Add("forzafullversion", infoDevice.ForzaFullVersion == true ? "S" : "N");
                jObjectDevice.Add("numesecuzioni", infoDevice.NumEsecuzioni);
                // The decimal total is written as a double. The reads turn it back into a decimal
                // through text.
                jObjectDevice.Add("totaleptf", (double)totalePtf);
                jObjectDevice.Add("culture", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
                jObjectDevice.Add("os", "droid");

                jObjectDevice.Add("status", status);
                jObjectDevice.Add("widget", totalWidget);
            }
            else
            {
                jObjectDevice["appversion"] = Common.Global.AppVersion.ToString();
                jObjectDevice["username"] = Common.Global.ImpostazioniApp.UserName;
                jObjectDevice["username_lc"] = Common.Global.ImpostazioniApp.UserName.ToLower();
                jObjectDevice["userid"] = Common.Global.ImpostazioniApp.UserId;
                jObjectDevice["numesecuzioni"] = infoDevice.NumEsecuzioni;
                jObjectDevice["istrial"] = infoDevice.IsTrial == true ? "S" : "N";
                jObjectDevice["isenabled"] = infoDevice.IsEnabled == true ? "S" : "N";
                jObjectDevice["ricevirispostepost"] = infoDevice.RiceviRispostePost == true ? "S" : "N";
                jObjectDevice["forzafullversion"] = infoDevice.ForzaFullVersion == true ? "S" : "N";
                jObjectDevice["totaleptf"] = (double)totalePtf;

                jObjectDevice["status"] = status;
                jObjectDevice["widget"] = totalWidget;
            }
            try
            {
                await jObjectDevice.SaveAsync();
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Same dispatch as SalvaInfoDevice: IsAsync only decides whether the awaited work runs on
        /// the thread pool.
        /// </summary>
        public async Task SalvaInfoStatus(InfoDevice infoDevice, string status)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["InfoDevice"];

            if (!funz.IsAsync)
            {
                await SalvaInfoStatusTask(infoDevice, status, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    await SalvaInfoStatusTask(infoDevice, status, funz);
                });
            }
        }

        /// <summary>
        /// Writes only the status and the portfolio total, and only through the row held by an
        /// earlier SalvaInfoDevice. Before that it does nothing and reports nothing. Save errors
        /// are swallowed.
        /// </summary>
        private async Task SalvaInfoStatusTask(InfoDevice infoDevice, string status, FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            //Converto il totale dei portafogli c
            decimal totalePtf = infoDevice.TotalePtf;

            if (jObjectDevice != null)
            {
                jObjectDevice["status"] = status;
                jObjectDevice["totaleptf"] = (double)totalePtf;
                try
                {
                    await jObjectDevice.SaveAsync();
                }
                catch (Exception Ex)
                {
                }
            }
        }

        /// <summary>
        /// Same flow as LetturaInfoDevice: the read is awaited on the caller's context whatever
        /// IsAsync says.
        /// </summary>
        public async Task<InfoDevice> LetturaUserName(string userName)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["InfoDevice"];

            InfoDevice reti = null;
            if (!funz.IsAsync)
            {
                reti = await LetturaUserNameTask(userName, funz);
            }
            else
            {
                reti = await LetturaUserNameTask(userName, funz);
            }
            return reti;
        }

        /// <summary>
        /// Finds the newest valid row (isvalid S) whose username_lc matches the lowercased name, so
        /// the lookup ignores case. Unlike LetturaInfoDeviceTask, a missing isenabled reads as S, a
        /// missing totaleptf as 0 and a missing status as empty. The other fields are still
        /// required: a missing one, or a null userName, makes the method return null. The row is
        /// also left in parseObject.
        /// </summary>
        private async Task<InfoDevice> LetturaUserNameTask(string userName, vStock.Common.Services.FunzioneApp funz)
        {
            InfoDevice InfoDevicePropert = null;

            try
            {
                AttivaCloud(funz.AppDb);
                var stockSchedeObject = from ss in ParseObject.GetQuery(funz.NomeTabella)
                                        where ss.Get<string>("username_lc") == userName.ToLower() && ss.Get<string>("isvalid") == "S"
                                        orderby ss.Get<DateTime>("updatedAt") descending
                                        select ss;

                stockSchedeObject.Limit(5);
                IEnumerable<ParseObject> scList = null;

                scList = await stockSchedeObject.FindAsync();
                if (scList != null && scList.Count() > 0)
                {
                    AttivaCloud(funz.AppDb);
                    parseObject = scList.FirstOrDefault();
                    string username = parseObject.Get<string>("username");
                    string deviceid = parseObject.Get<string>("deviceid");
                    string installationid = parseObject.Get<string>("installationid");
                    string appversion = parseObject.Get<string>("appversion");
                    string istrial = parseObject.Get<string>("istrial");
                    string isenabled = parseObject.ContainsKey("isenabled") ? parseObject.Get<string>("isenabled") : "S";
                    string isvalid = parseObject.ContainsKey("isvalid") ? parseObject.Get<string>("isvalid") : "S";
                    int numesecuzioni = parseObject.Get<int>("numesecuzioni");
                    string ricevirispostepost = parseObject.Get<string>("ricevirispostepost");
                    string forzafullversion = parseObject.Get<string>("forzafullversion");
                    string osdevice = parseObject.Get<string>("os");
                    string password = parseObject.Get<string>("password");
                    double doubleTotalePtf = parseObject.ContainsKey("totaleptf") ? parseObject.Get<double>("totaleptf") : 0;
                    string status = parseObject.ContainsKey("status") ? parseObject.Get<string>("status") : "";

                    // OSDevice comes from the os field, which SalvaInfoDeviceTask sets on new
                    // rows. Status is 2 for the user name installation and 1 otherwise, in step
                    // with IsAdmin.
                    InfoDevicePropert = new InfoDevice()
                    {
                        UserName = username,
                        DeviceId = deviceid,
                        InstallationId = installationid,
                        AppVersion = appversion,
                        IsTrial = istrial == "S" ? true : false,
                        IsEnabled = isenabled == "S" ? true : false,
                        NumEsecuzioni = numesecuzioni,
                        RiceviRispostePost = ricevirispostepost == "S" ? true : false,
                        ForzaFullVersion = forzafullversion == "S" ? true : false,
                        OSDevice = osdevice,
                        IsAdmin = username == "installation",
                        IsValid = isvalid == "S" ? true : false,
                        Password = password,
                        TotalePtf = decimal.Parse(doubleTotalePtf.ToString()),
                        StatusPlaying = status,
                        Status = (byte)(username == "installation" ? 2 : 1)
                    };
                }
            }
            catch (Exception ex)
            {
                return InfoDevicePropert;
            }
            finally
            {
            }
            return InfoDevicePropert;
        }

        /// <summary>
        /// Always runs on the thread pool and never reads IsAsync; the caller still awaits
        /// completion.
        /// </summary>
        public async Task InserisciLog(Log log)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Log"];

            bool result = false;
            await Task.Run(async () =>
            {
                await InserisciLogTask(log, funz);
            });
        }

        /// <summary>
        /// Same writer as InserisciLog, into the StoreLog table, with the usual IsAsync dispatch.
        /// </summary>
        public async Task InserisciStoreLog(Log log)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["StoreLog"];

            if (!funz.IsAsync)
            {
                await InserisciLogTask(log, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    await InserisciLogTask(log, funz);
                });
            }
        }

        /// <summary>
        /// Same writer as InserisciLog, into the UpdateLog table, with the usual IsAsync dispatch.
        /// </summary>
        public async Task InserisciUpdateLog(Log log)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["UpdateLog"];

            if (!funz.IsAsync)
            {
                await InserisciLogTask(log, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    await InserisciLogTask(log, funz);
                });
            }
        }

        /// <summary>
        /// Appends one new row per call, with no check for duplicates, so repeated calls give
        /// repeated rows. dataclick is text in the current culture: the short date, two spaces,
        /// then the short time, so rows from devices in different cultures do not share one format.
        /// installationid and deviceid are written empty. Save failures are swallowed.
        /// </summary>
        private async Task InserisciLogTask(vStock.Common.Entities.Log log, vStock.Common.Services.FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            ParseObject jsonDoc = new ParseObject(funz.NomeTabella);
            jsonDoc.Add("dataclick", System.DateTime.Now.ToString("d") + "  " + DateTime.Now.ToString("t"));
            jsonDoc.Add("tipoclick", log.TipoClick);
            jsonDoc.Add("culture", log.Culture);
            jsonDoc.Add("note", log.NoteLog);
            jsonDoc.Add("appversion", log.AppVersion);
            jsonDoc.Add("installationid", "");
            jsonDoc.Add("deviceid", "");

            try
            {
                await jsonDoc.SaveAsync();
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// With IsAsync set, the read runs on the thread pool and the captured result is returned
        /// after it finishes.
        /// </summary>
        public async Task<Dictionary<string, SpreadEnt>> LetturaSpreadBtpBund()
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Spread"];
            var result = new Dictionary<string, SpreadEnt>();

            if (!funz.IsAsync)
            {
                result = await LetturaSpreadBtpBundTask(funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await LetturaSpreadBtpBundTask(funz);
                });
            }
            return result;
        }

        /// <summary>
        /// Returns two entries keyed it and de, zero-filled and dated now. Both are then replaced
        /// from the newest spreadbtpbund row, ordered by its date field. That row's values field is
        /// JSON with it and de objects, each holding 3anni, 10anni and spread. The it object fills
        /// the Titolo fields and the de object fills the Valore fields. Numbers are parsed with
        /// decimal.Parse in the current culture.
        /// </summary>
        private async Task<Dictionary<string, SpreadEnt>> LetturaSpreadBtpBundTask(vStock.Common.Services.FunzioneApp funz)
        {
            Dictionary<string, SpreadEnt> ret = new Dictionary<string, SpreadEnt>();
            SpreadEnt spread = new SpreadEnt() { Data = DateTime.Now, Titolo3Anni = 0, Titolo10Anni = 0, Spread = 0 };
            ret.Add("it", spread);
            spread = new SpreadEnt() { Data = DateTime.Now, Valore3Anni = 0, Valore10Anni = 0, Spread = 0 };
            ret.Add("de", spread);

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("type") == "spreadbtpbund")
                .OrderByDescending("date")
                .Take(10);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    parseObject = parseObjectList.FirstOrDefault();
                    var dataIt = DateTime.Parse(parseObject["date"].ToString());
                    var value = parseObject["values"].ToString();
                    JObject jsonData = JObject.Parse(value);

                    spread = new SpreadEnt()
                    {
                        Data = dataIt,
                        Titolo3Anni = Decimal.Parse(jsonData["it"]["3anni"].ToString()),
                        Titolo10Anni = Decimal.Parse(jsonData["it"]["10anni"].ToString()),
                        Spread = Decimal.Parse(jsonData["it"]["spread"].ToString())
                    };
                    // The it entry is replaced before de is read. If the de part throws, the
                    // caller gets the new it entry with the zero de entry; a failure before this
                    // point leaves both entries zero.
                    ret.Remove("it");
                    ret.Add("it", spread);

                    spread = new SpreadEnt()
                    {
                        Data = dataIt,
                        Valore3Anni = Decimal.Parse(jsonData["de"]["3anni"].ToString()),
                        Valore10Anni = Decimal.Parse(jsonData["de"]["10anni"].ToString()),
                        Spread = Decimal.Parse(jsonData["de"]["spread"].ToString())
                    };
                    ret.Remove("de");
                    ret.Add("de", spread);
                }
                return ret;
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        /// <summary>
        /// With IsAsync set, the load runs on the thread pool. Either way, the caller gets the list
        /// built by ElencoPrezziTask.
        /// </summary>
        public async Task<List<PrezzoTitolo>> ElencoPrezzi(string codice, DateTime dtStorico, int periodoStorico)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Prezzi"];
            var result = new List<PrezzoTitolo>();

            if (!funz.IsAsync)
            {
                result = await ElencoPrezziTask(codice, dtStorico, periodoStorico, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await ElencoPrezziTask(codice, dtStorico, periodoStorico, funz);
                });
            }
            return result;
        }

        /// <summary>
        /// Loads the daily rows of one code whose data2 lies from periodoStorico days before
        /// dtStorico up to dtStorico, both ends included. yyyyMMdd text sorts like the dates it
        /// encodes, so string comparison bounds the range. Rows without close are skipped. The
        /// result is newest first, with Delta1 and Delta2 filled as percentage changes.
        /// </summary>
        private async Task<List<PrezzoTitolo>> ElencoPrezziTask(string codice, DateTime dtStorico, int periodoStorico, vStock.Common.Services.FunzioneApp funz)
        {
            List<PrezzoTitolo> retList = new List<PrezzoTitolo>();
            PrezzoTitolo quote = null;

            List<PrezzoTitolo> retListOrdProv = new List<PrezzoTitolo>();
            List<PrezzoTitolo> retListOrdFin = new List<PrezzoTitolo>();

            String dt2 = "";
            dt2 = dtStorico.ToString("yyyyMMdd");
            DateTime dtStco = dtStorico.AddDays(-periodoStorico);
            String dt1 = dtStco.ToString("yyyyMMdd");

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("code") == codice)
                .WhereGreaterThanOrEqualTo("data2", dt1)
                .WhereLessThanOrEqualTo("data2", dt2);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    foreach (var item in parseObjectList)
                    {
                        if (item.ContainsKey("close"))
                        {
                            DateTime dt = System.DateTime.Now;
                            decimal price = 0;
                            decimal delta1 = 0;
                            decimal delta2 = 0;
                            decimal vol = 0;

                            // data is parsed with DateTime.Parse in the current culture, and close
                            // and volume are read as decimals. A row lacking volume throws, which
                            // ends the load and returns an empty list.
                            dt = DateTime.Parse(item.Get<string>("data"));
                            price = item.Get<decimal>("close");
                            vol = item.Get<decimal>("volume");

                            quote = new PrezzoTitolo()
                            {
                                Codice = codice,
                                Prezzo = price,
                                Data = dt,
                                Delta1 = delta1,
                                Delta2 = delta2,
                                Volume = vol
                            };
                            retListOrdProv.Add(quote);
                        }
                    }
                    // Sorting newest first is what makes index i-1 the newer neighbour and i+1 the
                    // older one in the loop below.
                    retListOrdFin = retListOrdProv.OrderByDescending(r => r.Data).ToList();

                    PrezzoTitolo quotePrec = null;
                    double value = 0;
                    // Delta1 compares this quote with the newer one before it, and Delta2 with the
                    // older one after it. Prices 110, 100, 80 (newest first) give: 110 with Delta1
                    // 0 and Delta2 10; 100 with Delta1 10 and Delta2 25; 80 with Delta1 25 and
                    // Delta2 0. So a row's Delta1 equals the Delta2 of the row before it, and a
                    // zero divisor leaves the delta at 0.
                    for (int i = 0; i < retListOrdFin.Count; i++)
                    {
                        quotePrec = (i >= 1 ? retListOrdFin.ElementAt(i - 1) : null);
                        quote = retListOrdFin.ElementAt(i);
                        if (quotePrec != null)
                        {
                            if (double.Parse(quote.Prezzo.ToString()) != 0)
                            {
                                // Prices go from decimal to text to double in the current culture
                                // for the division, and the result is cast back to decimal.
                                value = ((double.Parse(quotePrec.Prezzo.ToString()) / double.Parse(quote.Prezzo.ToString()) - 1) * 100);
                                quote.Delta1 = (decimal)value;
                            }
                        }
                        if (i + 1 < retListOrdFin.Count)
                        {
                            quotePrec = retListOrdFin.ElementAt(i + 1);
                            if (quotePrec != null)
                            {
                                if (double.Parse(quotePrec.Prezzo.ToString()) != 0)
                                {
                                    value = ((double.Parse(quote.Prezzo.ToString()) / double.Parse(quotePrec.Prezzo.ToString()) - 1) * 100);
                                    quote.Delta2 = (decimal)value;
                                }
                            }
                        }
                    }
                }
                return retListOrdFin;
            }
            catch (Exception ex)
            {
            }
            return retListOrdFin;
        }

        /// <summary>
        /// Starts from an empty entity, which is what the caller gets when nothing matches.
        /// </summary>
        public async Task<AdHomeAdvertisingEnt> LetturaHomeAdvertising(string key)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Advertising"];

            AdHomeAdvertisingEnt result = new AdHomeAdvertisingEnt();

            if (!funz.IsAsync)
            {
                result = await LetturaHomeAdvertisingTask(key, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await LetturaHomeAdvertisingTask(key, funz);
                });
            }
            return result;
        }

        /// <summary>
        /// Every row with the given key is handed in turn to processJson, which always receives the
        /// same retValue by reference, in query order.
        /// </summary>
        private async Task<AdHomeAdvertisingEnt> LetturaHomeAdvertisingTask(string key, vStock.Common.Services.FunzioneApp funz)
        {
            AdHomeAdvertisingEnt retValue = new AdHomeAdvertisingEnt();

            try
            {
                AttivaCloud(funz.AppDb);
                query = ParseObject.GetQuery(funz.NomeTabella)
                 .Where(x => x.Get<string>("key") == key);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    foreach (var item in parseObjectList)
                    {
                        processJson(ref retValue, item);
                    }
                }
                return retValue;
            }
            catch (Exception Ex)
            {
            }
            return retValue;
        }

        /// <summary>
        /// Always runs on the thread pool and never reads IsAsync. Returns the list the task built,
        /// which is empty when nothing matches.
        /// </summary>
        public async Task<IList<PatrimonioEnt>> ElencoPatrimoni(string userId)
        {
            IList<PatrimonioEnt> result = null;
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Patrimonio"];

            await Task.Run(async () =>
            {
                result = await ElencoPatrimoniTask(userId, funz);
            });
            return result;
        }

        /// <summary>
        /// Reads the user's rows newest first by data and hands each to processJsonPatr with the
        /// list by reference. A failure partway returns the rows handled so far. It uses local
        /// query variables, so the shared fields are left untouched.
        /// </summary>
        private async Task<IList<PatrimonioEnt>> ElencoPatrimoniTask(string userId, vStock.Common.Services.FunzioneApp funz)
        {
            IList<PatrimonioEnt> retList = new List<PatrimonioEnt>();

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                var query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("userid") == userId)
                .OrderByDescending("data");

                var parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    foreach (var item in parseObjectList)
                    {
                        processJsonPatr(ref retList, item);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return retList;
        }

        /// <summary>
        /// Always runs on the thread pool and returns the task's result.
        /// </summary>
        public async Task<PatrimonioEnt> LeggiPatrimonio(string userId, DateTime data)
        {
            PatrimonioEnt result = null;
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Patrimonio"];

            await Task.Run(async () =>
            {
                result = await LeggiPatrimonioTask(userId, data, funz);
            });
            return result;
        }

        /// <summary>
        /// Finds the user's row for one day by data2, the yyyyMMdd text that
        /// InserisciPatrimonioTask writes, and keeps it in parseObjectPatr for AggiornaPatrimonio.
        /// With no match it returns an empty PatrimonioEnt and leaves parseObjectPatr as an earlier
        /// read left it.
        /// </summary>
        private async Task<PatrimonioEnt> LeggiPatrimonioTask(string userId, DateTime data, vStock.Common.Services.FunzioneApp funz)
        {
            PatrimonioEnt ret = new PatrimonioEnt();
            string stData = data.ToString("yyyyMMdd");

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("userid") == userId)
                .WhereEqualTo("data2", stData);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    ret = processJsonSinglePatr(parseObjectList.FirstOrDefault());
                    parseObjectPatr = parseObjectList.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        /// <summary>
        /// Returns false when the save fails. With IsAsync set, the insert runs on the thread pool.
        /// </summary>
        public async Task<bool> InserisciPatrimonio(PatrimonioEnt patrimonioEnt)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Patrimonio"];
            var result = false;

            if (!funz.IsAsync)
            {
                result = await InserisciPatrimonioTask(patrimonioEnt, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await InserisciPatrimonioTask(patrimonioEnt, funz);
                });
            }
            return result;
        }

        /// <summary>
        /// Always creates a new row without looking for an existing one for that day, so calling it
        /// twice for one day gives two rows. The date is stored both as a date in data and as
        /// yyyyMMdd text in data2, the field that day lookups match on. The new row is not kept in
        /// parseObjectPatr.
        /// </summary>
        private async Task<bool> InserisciPatrimonioTask(PatrimonioEnt patrimonioEnt, vStock.Common.Services.FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            var stData = patrimonioEnt.Data.ToString("yyyyMMdd");

            ParseObject jsonDoc = new ParseObject(funz.NomeTabella);
            jsonDoc.Add("userid", patrimonioEnt.UserId);
            jsonDoc.Add("data", patrimonioEnt.Data);
            jsonDoc.Add("data2", stData);
            jsonDoc.Add("totaletitoli", (double)patrimonioEnt.CtvTitoli);
            jsonDoc.Add("plusminus", (double)patrimonioEnt.PlusMinus);
            jsonDoc.Add("plusminus_perc", (double)patrimonioEnt.PercPlusMinus);
            jsonDoc.Add("numtitoli", (double)patrimonioEnt.NumeroTitoli);

            try
            {
                await jsonDoc.SaveAsync();
            }
            catch (Exception Ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false at once unless LeggiPatrimonio has found a row. The update then goes to
        /// that held row, whatever day or user patrimonioEnt names.
        /// </summary>
        public async Task<bool> AggiornaPatrimonio(PatrimonioEnt patrimonioEnt)
        {
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Patrimonio"];
            var result = false;

            if (parseObjectPatr == null)
                return result;
            if (!funz.IsAsync)
            {
                result = await AggiornaPatrimonioTask(patrimonioEnt, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await AggiornaPatrimonioTask(patrimonioEnt, funz);
                });
            }
            return result;
        }

        /// <summary>
        /// Overwrites the totals and appversion on the held row. numtitoli is written as the
        /// entity's own value, and the other totals as doubles.
        /// </summary>
        private async Task<bool> AggiornaPatrimonioTask(PatrimonioEnt patrimonioEnt, FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);

            parseObjectPatr["totaletitoli"] = (double)patrimonioEnt.CtvTitoli;
            parseObjectPatr["plusminus"] = (double)patrimonioEnt.PlusMinus;
            parseObjectPatr["plusminus_perc"] = (double)patrimonioEnt.PercPlusMinus;
            parseObjectPatr["numtitoli"] = patrimonioEnt.NumeroTitoli;
            parseObjectPatr["appversion"] = vStock.Common.Global.AppVersion;
            try
            {
                await parseObjectPatr.SaveAsync();
            }
            catch (Exception Ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds to the given object the app, device and user fields shared by uploaded rows, then
        /// returns it. os is always droid, fullversion is always N, and a null device id is written
        /// as empty.
        /// </summary>
        private ParseObject AggiungiCampiComuniJson(ParseObject jsonDoc)
        {
            jsonDoc.Add("appversion", Global.AppVersion);
            jsonDoc.Add("culture", CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
            jsonDoc.Add("installationid", Global.InfoDevice.InstallationId);
            jsonDoc.Add("userid", Global.ImpostazioniApp.UserId);
            jsonDoc.Add("deviceid", Global.InfoDevice.DeviceId != null ? Global.InfoDevice.DeviceId : "");
            jsonDoc.Add("os", "droid");
            jsonDoc.Add("fullversion", "N");

            return jsonDoc;
        }

        /// <summary>
        /// Runs the read on the thread pool. Returns null when no backup matches or the read fails.
        /// </summary>
        public async Task<BackupEnt> LeggiBackup(string userId, string guid, bool ultimoBackup)
        {
            BackupEnt result = null;
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Backup"];

            await Task.Run(async () =>
            {
                result = await LeggiBackupTask(userId, guid, ultimoBackup, funz);
            });
            return result;
        }

        /// <summary>
        /// Filters by user, then either by guid or, when ultimoBackup is true, by taking only the
        /// newest row by data, in which case guid is ignored. The first match is converted by
        /// JsonToBackupEnt.
        /// </summary>
        private async Task<BackupEnt> LeggiBackupTask(string userId, string guid, bool ultimoBackup, vStock.Common.Services.FunzioneApp funz)
        {
            BackupEnt retItem = null;

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("userid") == userId);
                if (!ultimoBackup)
                    query = query.WhereEqualTo("guid", guid);
                else
                    query = query.OrderByDescending("data")
                   .Take(1);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    retItem = JsonToBackupEnt(parseObjectList.FirstOrDefault());
                }
            }
            catch (Exception ex)
            {
            }
            return retItem;
        }

        /// <summary>
        /// Deletes the BackupList entry first, and the Backup content only if that step succeeded.
        /// The returned value reflects only the first step, so a failed content delete still
        /// returns true.
        /// </summary>
        public async Task<bool> EliminaBackup(string userId, string guid)
        {
            bool result = true;
            await Task.Run(async () =>
            {
                // 1
                vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["BackupList"];
                result = await EliminaBackupTask(userId, guid, funz);

                // 2
                if (result)
                {
                    funz = CloudDb.FunzionalitaApp["Backup"];
                    await EliminaBackupTask(userId, guid, funz);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns true even when nothing matched, and false only on an exception.
        /// FirstOrDefaultAsync runs the query again and deletes only that first row, so other rows
        /// with the same guid remain.
        /// </summary>
        private async Task<bool> EliminaBackupTask(string userId, string guid, vStock.Common.Services.FunzioneApp funz)
        {
            bool result = true;
            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);
                query = ParseObject.GetQuery(funz.NomeTabella)
                 .Where(x => x.Get<string>("userid") == userId)
                 .WhereEqualTo("guid", guid);

                parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    var order = await query.FirstOrDefaultAsync();
                    await order.DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs the listing on the thread pool and returns the task's list.
        /// </summary>
        public async Task<IList<Common.Entities.BackupListEnt>> ElencoBackup(string userId)
        {
            IList<Common.Entities.BackupListEnt> result = null;
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["BackupList"];

            await Task.Run(async () =>
            {
                result = await ElencoBackupTask(userId, funz);
            });
            return result;
        }

        /// <summary>
        /// Lists the user's rows newest first, one BackupListEnt per row. A row whose initializer
        /// throws adds a null entry. A failure while reading guid or data stops the loop and
        /// returns the entries built so far.
        /// </summary>
        private async Task<IList<Common.Entities.BackupListEnt>> ElencoBackupTask(string userId, vStock.Common.Services.FunzioneApp funz)
        {
            IList<Common.Entities.BackupListEnt> retList = new List<Common.Entities.BackupListEnt>();

            // CONTROLLO SE ESISTE
            try
            {
                AttivaCloud(funz.AppDb);

                var query = ParseObject.GetQuery(funz.NomeTabella)
                .Where(x => x.Get<string>("userid") == userId)
                .OrderByDescending("data");

                var parseObjectList = await query.FindAsync();
                if (parseObjectList != null && parseObjectList.Count() > 0)
                {
                    foreach (var item in parseObjectList)
                    {
                        retList.Add(JsonToBackupListEnt(item));
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return retList;
        }

        /// <summary>
        /// Missing fields give empty text, DateTime.MinValue or 0. The guid and date are read
        /// before the try, so a failure there escapes to the caller; a failure inside the
        /// initializer returns null.
        /// </summary>
        private vStock.Common.Entities.BackupListEnt JsonToBackupListEnt(ParseObject parseObject)
        {
            BackupListEnt retItem = null;

            string guid = parseObject.ContainsKey("guid") ? parseObject.Get<string>("guid") : "";
            DateTime dt = parseObject.ContainsKey("data") ? parseObject.Get<DateTime>("data") : DateTime.MinValue;
            try
            {
                retItem = new BackupListEnt()
                {
                    Guid = guid,
                    Data = dt,
                    UserId = parseObject.ContainsKey("userid") ? parseObject.Get<string>("userid") : "",
                    NumMercatiAll = parseObject.ContainsKey("num_indici") ? parseObject.Get<int>("num_indici") : 0,
                    NumTitoliWatch = parseObject.ContainsKey("num_titoliwatch") ? parseObject.Get<int>("num_titoliwatch") : 0,
                    NumTitoliPortafoglio = parseObject.ContainsKey("num_titolipf") ? parseObject.Get<int>("num_titolipf") : 0,
                    NumTitoliPV = parseObject.ContainsKey("num_titolipv") ? parseObject.Get<int>("num_titolipv") : 0,
                    NumTitoliPush = parseObject.ContainsKey("num_titolipush") ? parseObject.Get<int>("num_titolipush") : 0
                };
            }
            catch (Exception ex)
            {
            }
            return retItem;
        }

        /// <summary>
        /// Each stored JSON field is deserialized into its list or settings object, and an empty
        /// field gives null for that part. Any deserialization failure makes the whole result null.
        /// The field reads before the try are not caught here.
        /// </summary>
        private vStock.Common.Entities.BackupEnt JsonToBackupEnt(ParseObject parseObject)
        {
            BackupEnt retItem = null;

            string guid = parseObject.ContainsKey("guid") ? parseObject.Get<string>("guid") : "";
            DateTime dt = parseObject.ContainsKey("data") ? parseObject.Get<DateTime>("data") : DateTime.MinValue;
            string indici = parseObject.ContainsKey("indici") ? parseObject.Get<string>("indici") : "";
            string titoliwatch = parseObject.ContainsKey("titoliwatch") ? parseObject.Get<string>("titoliwatch") : "";
            string titolipf = parseObject.ContainsKey("titolipf") ? parseObject.Get<string>("titolipf") : "";
            string titolipv = parseObject.ContainsKey("titolipv") ? parseObject.Get<string>("titolipv") : "";
            string portafoglivirtuali = parseObject.ContainsKey("portafoglivirtuali") ? parseObject.Get<string>("portafoglivirtuali") : "";
            string titolipush = parseObject.ContainsKey("titolipush") ? parseObject.Get<string>("titolipush") : "";
            string impostazioniapp = parseObject.ContainsKey("impostazioniapp") ? parseObject.Get<string>("impostazioniapp") : "";
            string titolidaystock = parseObject.ContainsKey("titolidaystock") ? parseObject.Get<string>("titolidaystock") : "";
            string userid = parseObject.ContainsKey("userid") ? parseObject.Get<string>("userid") : "";
            try
            {
                retItem = new BackupEnt()
                {
                    UserId = userid,
                    Guid = guid,
                    Data = dt,
                    MercatiAllList = indici != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.StockEnt>>(indici) : null,
                    TitoliWatchList = titoliwatch != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.StockEnt>>(titoliwatch) : null,
                    TitoliPortafoglioList = titolipf != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.StockEnt>>(titolipf) : null,
                    TitoliPVList = titolipv != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.StockEnt>>(titolipv) : null,
                    PortafogliVirtualiList = portafoglivirtuali != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.PortafoglioVirtuale>>(portafoglivirtuali) : null,
                    TitoliPushList = titolipush != "" ? vStock.Common.Global.Deserialize<IList<vStock.Common.Entities.PushItem>>(titolipush) : null,
                    ImpostazioniApp = impostazioniapp != "" ? vStock.Common.Global.Deserialize<vStock.Common.Entities.ImpostazioniApp>(impostazioniapp) : null,
                    TitoliDayStockList = titolidaystock != "" ? vStock.Common.Global.Deserialize<IList<IList<vStock.Common.Entities.DayStockEnt>>>(titolidaystock) : null
                };
            }
            catch (Exception ex)
            {

            }

            return retItem;
        }

        /// <summary>
        /// Gives the caller's object a new guid and saves the full content to Backup. Only after
        /// that succeeds does it write the summary row to BackupList with the same guid, which is
        /// how LeggiBackup and EliminaBackup link the two. If the summary save fails, the content
        /// row stays and false is returned.
        /// </summary>
        public async Task<bool> SalvaBackup(BackupEnt backupEnt)
        {
            var result = false;
            backupEnt.Guid = Guid.NewGuid().ToString();

            // 1
            vStock.Common.Services.FunzioneApp funz = CloudDb.FunzionalitaApp["Backup"];
            if (!funz.IsAsync)
            {
                result = await SalvaBackupTask(backupEnt, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await SalvaBackupTask(backupEnt, funz);
                });
            }
            // A failed content save stops here, before any summary row exists, so the list never
            // shows a backup whose content was not saved.
            if (!result)
                return false;

            // 2
            result = false;
            funz = CloudDb.FunzionalitaApp["BackupList"];
            if (!funz.IsAsync)
            {
                result = await SalvaBackupListTask(backupEnt, funz);
            }
            else
            {
                await Task.Run(async () =>
                {
                    result = await SalvaBackupListTask(backupEnt, funz);
                });
            }

            return result;
        }

        /// <summary>
        /// Each list is serialized to text in its own field. The user and device come from the
        /// global app state, not from backupEnt.UserId.
        /// </summary>
        private async Task<bool> SalvaBackupTask(BackupEnt backupEnt, vStock.Common.Services.FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            ParseObject jsonDoc = new ParseObject(funz.NomeTabella);
            jsonDoc["guid"] = backupEnt.Guid;
            jsonDoc["installationid"] = vStock.Common.Global.InfoDevice.InstallationId;
            jsonDoc["userid"] = vStock.Common.Global.ImpostazioniApp.UserId;
            jsonDoc["deviceid"] = vStock.Common.Global.InfoDevice.DeviceId;
            jsonDoc["data"] = backupEnt.Data;
            jsonDoc["indici"] = vStock.Common.Global.Serialize<IList<vStock.Common.Entities.StockEnt>>(backupEnt.MercatiAllList);
            jsonDoc["titoliwatch"] = vStock.Common.Global.Serialize<IList<vStock.Common.Entities.StockEnt>>(backupEnt.TitoliWatchList);
            jsonDoc["titolipf"] = vStock.Common.Global.Serialize<IList<vStock.Common.Entities.StockEnt>>(backupEnt.TitoliPortafoglioList);
            jsonDoc["titolipv"] = vStock.Common.Global.Serialize<IList<vStock.Common.Entities.StockEnt>>(backupEnt.TitoliPVList);
            jsonDoc["portafoglivirtuali"] = vStock.Common.Global.Serialize<IList<PortafoglioVirtuale>>(backupEnt.PortafogliVirtualiList);
            jsonDoc["titolipush"] = vStock.Common.Global.Serialize<IList<PushItem>>(backupEnt.TitoliPushList);
            jsonDoc["titolidaystock"] = vStock.Common.Global.Serialize<IList<IList<DayStockEnt>>>(backupEnt.TitoliDayStockList);
            jsonDoc["impostazioniapp"] = vStock.Common.Global.Serialize<ImpostazioniApp>(backupEnt.ImpostazioniApp);
            try
            {
                await jsonDoc.SaveAsync();
            }
            catch (Exception Ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the counts of five lists as doubles for the list view. Each list must be
        /// non-null, because Count() on null throws outside the try and escapes to SalvaBackup.
        /// </summary>
        private async Task<bool> SalvaBackupListTask(BackupEnt backupEnt, vStock.Common.Services.FunzioneApp funz)
        {
            AttivaCloud(funz.AppDb);
            ParseObject jsonDoc = new ParseObject(funz.NomeTabella);
            jsonDoc["guid"] = backupEnt.Guid;
            jsonDoc["userid"] = vStock.Common.Global.ImpostazioniApp.UserId;
            jsonDoc["data"] = backupEnt.Data;
            jsonDoc["num_indici"] = (double)backupEnt.MercatiAllList.Count();
            jsonDoc["num_titoliwatch"] = (double)backupEnt.TitoliWatchList.Count();
            jsonDoc["num_titolipf"] = (double)backupEnt.TitoliPortafoglioList.Count();
            jsonDoc["num_titolipv"] = (double)backupEnt.TitoliPVList.Count();
            jsonDoc["num_titolipush"] = (double)backupEnt.TitoliPushList.Count();
            try
            {
                await jsonDoc.SaveAsync();
            }
            catch (Exception Ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Re-initializes the process-wide Parse client with the app id, key and server and a
        /// 15-second HTTP timeout. The Task methods call it before their queries and saves, so each
        /// operation runs against this configuration.
        /// </summary>
        private void AttivaCloud(string tipo)
        {
            ParseClient.Configuration configuration = new ParseClient.Configuration
            {
                ApplicationId = ParseAppId_vStock,
                WindowsKey = ParseNetKey_vStock,
                HttpTimeOut = TimeSpan.FromSeconds(15),
                Server = "https://parse-app.example/1/"
            };
            ParseClient.Initialize(configuration);
        }

        /// <summary>
        /// The JObject counterpart of AggiungiCampiComuniJson, without userid and fullversion;
        /// appversion is written as text. JObject.Add throws when a property already exists, so the
        /// object must not hold these names yet.
        /// </summary>
        private JObject AggiungiCampiJson(JObject jsonDoc)
        {
            jsonDoc.Add("appversion", Global.AppVersion.ToString());
            jsonDoc.Add("culture", CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
            jsonDoc.Add("installationid", Global.InfoDevice.InstallationId);
            jsonDoc.Add("deviceid", Global.InfoDevice.DeviceId != null ? Global.InfoDevice.DeviceId : "");
            jsonDoc.Add("os", "droid");

            return jsonDoc;
        }


        /// <summary>
        /// Downloads the body of a GET to url as text, with the Parse headers for funz's app, and
        /// reports progress through DownloadProgress. A failed request returns an empty string. Any
        /// response that arrives has its body read, whatever its status code.
        /// </summary>
        protected async Task<string> SendRequest(string url, FunzioneApp funz)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();

            //Creo la chiamata httpWeb
            using System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
            AttivaCloud(http, funz);
            http.Timeout = TimeSpan.FromSeconds(15); //15 seconds

            //Preparo i parametri per gestire 
            int maxLenght = 1000;
            string metodoChiamata = "headers";
            int index = 0;
            int numEsecuzioni = 0;
            int ProgressLength = 0;
            DateTime startTime = DateTime.Now;
            numEsecuzioni++;
            string bufferString = "";
            string webResponseAllString = "";
            int len = 0;
            System.Net.Http.HttpResponseMessage webResponse = null;
            bool eof = false;

            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed below and progress can be reported during the download. metodoChiamata
                // is always headers here.
                if (metodoChiamata == "headers")
                    webResponse = await http.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                else
                    webResponse = await http.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseContentRead);
            }
            catch (Exception excep)
            {
                Exception e = new Exception(excep.Message);
                webResponse = null;
            }

            // A missing Content-Length gives a total of 0, so listeners then get progress counts
            // against a zero total.
            httpContentLenght = webResponse != null ? (int)(webResponse.Content.Headers.ContentLength ?? 0) : 0;

            // The first event, with progress 0, tells listeners the total before any body bytes
            // arrive. The 10 ms sleep blocks the calling thread.
            this.DownloadProgressEvent(0, httpContentLenght, "");
            System.Threading.Thread.Sleep(10);

            if (webResponse != null)
            {
                webResponseAllString = "";
                int numGiri = 0;
                Decoder decoder = Encoding.UTF8.GetDecoder();
                using (webResponse)
                using (var stream = await webResponse.Content.ReadAsStreamAsync())
                {
                    do
                    {
                        numGiri++;
                        byte[] responseRead = new byte[maxLenght];
                        // Reads happen 1000 bytes at a time, and a read of 0 bytes ends the loop.
                        // One decoder reads every chunk, so a multi-byte UTF-8 character split
                        // across two chunks is decoded whole.
                        len = await stream.ReadAsync(responseRead, index, maxLenght);
                        // This counts bytes, not characters, so it can be compared with
                        // Content-Length.
                        ProgressLength += len;

                        char[] chars = new char[decoder.GetCharCount(responseRead, 0, len)];
                        decoder.GetChars(responseRead, 0, len, chars, 0);
                        bufferString = new string(chars);
                        webResponseAllString += bufferString;

                        // Progress is reported after each chunk once more than 15 characters have
                        // been decoded, including after the final empty read. For a 2500-byte body
                        // read in full 1000-byte chunks, the events are (0, 2500), (1000, 2500),
                        // (2000, 2500), (2500, 2500), then (2500, 2500) again.
                        if (len < 1)
                            eof = true;
                        //Scrivo solo se ho letto piu' di 15 caratteri
                        if (webResponseAllString.Length > 15)
                            this.DownloadProgressEvent(ProgressLength, httpContentLenght, "");
                    }
                    while (!eof);
                }
            }
            return webResponseAllString;
        }

        /// <summary>
        /// Raises DownloadProgress with the progress and the total; when no handler is attached,
        /// nothing happens.
        /// </summary>
        protected void DownloadProgressEvent(int progr, int total, string tag)
        {
            // Invoca l'evento 
            if (DownloadProgress != null)
            {
                DownloadProgress(this, new DownloadProgressEventArgs() { Progr = progr, Totale = total, Tag = "" });
            }
        }
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// Sets the timeout and adds the application id and key headers from CloudDb.DbApps for
        /// funz's app. SendRequest creates a new HttpClient per request, so the headers are added
        /// only once per client.
        /// </summary>
        private void AttivaCloud(System.Net.Http.HttpClient http, FunzioneApp funz)
        {
            http.Timeout = TimeSpan.FromMilliseconds(15000);
            http.DefaultRequestHeaders.Add("X-Parse-Application-Id", CloudDb.DbApps[funz.AppDb].ApiKey);
            http.DefaultRequestHeaders.Add("X-Parse-Windows-Key", CloudDb.DbApps[funz.AppDb].ApiSecret);
        }
    }
}

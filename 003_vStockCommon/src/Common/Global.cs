using System;
using System.Collections.Generic;
using System.Globalization;
using vStock.Common.Entities;
using vStock.Common.Services;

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
        public static IAndroidServices AndroidService { get; set; }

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

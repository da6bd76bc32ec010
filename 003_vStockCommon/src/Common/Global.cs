using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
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

        // The device record, the app's services and the DataContract XML the cloud and the local
        // storage keep (the same format as 001 Storage).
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

using Parse;
using System.Collections.Generic;
using vStock.Common.Entities;

namespace vStock.Droid.Services
{
    /// <summary>
    /// The readers of the PS_Advertising and PS_PortafoglioStorico rows.
    /// </summary>
    public partial class ParseService
    {
        // A row fills the texts it holds (download_it, header_en, text1_it...); the others keep
        // what an earlier row with the same key gave.
        private void processJson(ref AdHomeAdvertisingEnt ad, ParseObject item)
        {
            ad.Key = Testo(item, "key", ad.Key);
            ad.AppId = Testo(item, "appid", ad.AppId);
            ad.DownloadIT = Testo(item, "download_it", ad.DownloadIT);
            ad.DownloadEN = Testo(item, "download_en", ad.DownloadEN);
            ad.HeaderIT = Testo(item, "header_it", ad.HeaderIT);
            ad.HeaderEN = Testo(item, "header_en", ad.HeaderEN);
            ad.Text1IT = Testo(item, "text1_it", ad.Text1IT);
            ad.Text1EN = Testo(item, "text1_en", ad.Text1EN);
            ad.Text2IT = Testo(item, "text2_it", ad.Text2IT);
            ad.Text2EN = Testo(item, "text2_en", ad.Text2EN);
            ad.Text3IT = Testo(item, "text3_it", ad.Text3IT);
            ad.Text3EN = Testo(item, "text3_en", ad.Text3EN);
        }

        private void processJsonPatr(ref IList<PatrimonioEnt> list, ParseObject item)
        {
            list.Add(processJsonSinglePatr(item));
        }

        // "data" is stored as a date (UTC) and given back in local time, the day it was saved for.
        private PatrimonioEnt processJsonSinglePatr(ParseObject item)
        {
            return new PatrimonioEnt()
            {
                UserId = item.Get<string>("userid"),
                Data = item.Get<System.DateTime>("data").ToLocalTime(),
                CtvTitoli = Numero(item, "totaletitoli"),
                PlusMinus = Numero(item, "plusminus"),
                PercPlusMinus = Numero(item, "plusminus_perc"),
                NumeroTitoli = Numero(item, "numtitoli")
            };
        }

        private static string Testo(ParseObject item, string key, string precedente) => item.ContainsKey(key) ? item.Get<string>(key) : precedente;

        private static decimal Numero(ParseObject item, string key) => item.ContainsKey(key) ? item.Get<decimal>(key) : 0;
    }
}

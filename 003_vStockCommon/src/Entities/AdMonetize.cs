/*
 * Turns a JSON object of ad settings into a list of AdMonetizeEnt entries, one per property value
 * of the root object; the property names themselves are ignored. Load clears the list first, so
 * each call replaces the previous contents. A field missing from an entry gets a fixed default. A
 * numeric field that is present goes through int.Parse, so non-numeric text throws and leaves only
 * the entries added before it.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace vStock.Common.Entities
{
    public class AdMonetize : List<AdMonetizeEnt>
    {
        public void Load(string data)
        {
            Clear();
            // JObject.Parse needs an object at the root; each property value is then read as an
            // object with the named fields below.
            JObject items = JObject.Parse(data);
            foreach (var item in items.Values())
            {
                AdMonetizeEnt currentAdd = new AdMonetizeEnt();
                currentAdd.Key = item["Key"] != null ? item["Key"].ToString() : "";
                currentAdd.Priorita = item["Priorita"] != null ? int.Parse(item["Priorita"].ToString()) : 1;
                // Flags are true only for the exact string "S"; "s", "true" or any other text give
                // false.
                currentAdd.IsEnabled = item["IsEnabled"] != null ? item["IsEnabled"].ToString() == "S" : false;
                currentAdd.Nome = item["Nome"] != null ? item["Nome"].ToString() : "";
                currentAdd.AppId = item["AppId"] != null ? item["AppId"].ToString() : "";
                currentAdd.UnitId = item["UnitId"] != null ? item["UnitId"].ToString() : "";
                currentAdd.NumMinEsecuzioni = item["NumMinEsecuzioni"] != null ? int.Parse(item["NumMinEsecuzioni"].ToString()) : 0;
                // Without explicit hours the window is 4 to 21.
                currentAdd.OraMinima = item["OraMinima"] != null ? int.Parse(item["OraMinima"].ToString()) : 4;
                currentAdd.OraMassima = item["OraMassima"] != null ? int.Parse(item["OraMassima"].ToString()) : 21;
                currentAdd.NumGiorniValidita = item["NumGiorniValidita"] != null ? int.Parse(item["NumGiorniValidita"].ToString()) : 1;
                currentAdd.RichiediOgniNumOre = item["RichiediOgniNumOre"] != null ? int.Parse(item["RichiediOgniNumOre"].ToString()) : 24;
                currentAdd.IsTesting = item["IsTesting"] != null ? item["IsTesting"].ToString() == "S" : false;
                currentAdd.IsRewarded = item["IsRewarded"] != null ? item["IsRewarded"].ToString() == "S" : false;
                currentAdd.PercConRichiesta = item["PercConRichiesta"] != null ? int.Parse(item["PercConRichiesta"].ToString()) : 100;
                currentAdd.NumeroMaxDiAvvisi = item["NumeroMaxDiAvvisi"] != null ? int.Parse(item["NumeroMaxDiAvvisi"].ToString()) : 100;
                // The JSON keys for these two fields carry a "3" suffix, and the next two a "2"
                // suffix, that the property names do not, so a renamed key falls back to the
                // default silently.
                currentAdd.UseFakeBanner = item["UseFakeBanner3"] != null ? item["UseFakeBanner3"].ToString() == "S" : false;
                currentAdd.PercFakeBanner = item["PercFakeBanner3"] != null ? int.Parse(item["PercFakeBanner3"].ToString()) : 0;
                currentAdd.GiorniPerAttivareFakeBanner = item["GiorniPerAttivareFakeBanner"] != null ? int.Parse(item["GiorniPerAttivareFakeBanner"].ToString()) : 0;
                currentAdd.NumMinEsecuzioniFakeBanner = item["NumMinEsecuzioniFakeBanner2"] != null ? int.Parse(item["NumMinEsecuzioniFakeBanner2"].ToString()) : 2;
                currentAdd.NumMaxEsecuzioniFakeBanner = item["NumMaxEsecuzioniFakeBanner2"] != null ? int.Parse(item["NumMaxEsecuzioniFakeBanner2"].ToString()) : 100;
                // Entries without an AdType are treated as "admob".
                currentAdd.AdType = item["AdType"] != null ? item["AdType"].ToString() : "admob";
                currentAdd.StoreId = item["StoreId"] != null ? item["StoreId"].ToString() : "";
                currentAdd.PercUtilizzoAd = item["PercUtilizzoAd"] != null ? int.Parse(item["PercUtilizzoAd"].ToString()) : 0;
                Add(currentAdd);
            }
        }
    }

    /// <summary>
    /// Holds one ad configuration as filled by AdMonetize.Load; every property is settable, and
    /// Load fills all of them except AlreadyUsed.
    /// </summary>
    public class AdMonetizeEnt
    {
        public string Key { get; set; }
        public int Priorita { get; set; }
        public string Nome { get; set; }
        public bool IsEnabled { get; set; }
        public string AppId { get; set; }
        public string UnitId { get; set; }
        public int OraMinima { get; set; }
        public int OraMassima { get; set; }
        public int NumMinEsecuzioni { get; set; }
        public int NumGiorniValidita { get; set; }
        public int RichiediOgniNumOre { get; set; }
        public bool IsTesting { get; set; }
        public bool IsRewarded { get; set; }
        /// <summary>
        /// Load never reads or sets this, so it starts false on every loaded entry.
        /// </summary>
        public bool AlreadyUsed { get; set; }
        public int PercConRichiesta { get; set; }
        public bool UseFakeBanner { get; set; }
        public int PercFakeBanner { get; set; }
        public int GiorniPerAttivareFakeBanner { get; set; }
        public int NumMinEsecuzioniFakeBanner { get; set; }
        public int NumMaxEsecuzioniFakeBanner { get; set; }
        public string AdType { get; set; }
        public string StoreId { get; set; }
        public int PercUtilizzoAd { get; set; }
        public int NumeroMaxDiAvvisi { get; set; }
    }

    /// <summary>
    /// Adds no members of its own; its constructor only runs the base one.
    /// </summary>
    public class AdMonetizeBannerEnt : AdMonetizeEnt
    {
        public AdMonetizeBannerEnt() : base()
        {
        }
    }
}

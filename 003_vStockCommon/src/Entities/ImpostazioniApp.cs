/*
 * Defines app-wide user settings, a fixed set of colour themes and a blocked-word filter. The
 * ImpostazioniApp constructor sets defaults: a currency code inferred from the device, a refresh
 * time and a theme taken from lists on Global, and a random guest name. TemiList builds three
 * solid-colour themes and finds one by key. ParoleBloccate starts with a built-in list of
 * substrings. Load can replace that list from JSON, and ParolaCorretta tests a word against the
 * list without regard to case.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using vStockCommon.Resx;

namespace vStock.Common.Entities
{
    public class ImpostazioniApp
    {
        public ImpostazioniApp()
        {
            // Only the euro and pound symbols are recognised. Any other device currency symbol,
            // including "$" or "¥", falls back to "USD".
            switch (System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol)
            {
                case "€":
                    DivisaDiRiferimento = "EUR";
                    break;
                case "£":
                    DivisaDiRiferimento = "GBP";
                    break;
                default:
                    DivisaDiRiferimento = "USD";
                    break;
            }
            // GetElementFromKey returns null when the key is missing, so RefreshTime is null
            // unless Global's list has a "30S" entry.
            RefreshTime = Global.RefreshTimeList.GetElementFromKey("30S");
            CapitalGain = true;
            PercCapitalGain = 26;
            CalcoloPtfBackground = true;
            UserId = "";
            // Runs during construction, so every new settings object already has a fresh guest
            // UserName while UserId stays empty.
            GeneraUtenteRandom();
            // The stored "device_nightmode" flag picks the dark theme when true and the light
            // theme otherwise, and the setting defaults to false. The grey theme is never picked
            // here.
            if (CrossSettings.Current.GetValueOrDefault("device_nightmode", false))
                TemaAttuale = Global.TemiList.GetElementFromKey("temascuro");
            else
                TemaAttuale = Global.TemiList.GetElementFromKey("temachiaro");
        }
        public string DivisaDiRiferimento { get; set; }
        public RefreshTimeEnt RefreshTime { get; set; }
        public bool CapitalGain { get; set; }
        public double PercCapitalGain { get; set; }
        public bool CalcoloPtfBackground { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public TemaEnt TemaAttuale { get; set; }
        public bool NotificaNuoveNotizie { get; set; }
        public void GeneraUtenteRandom()
        {
            // Random.Next excludes its upper bound, so the suffix is a seven-digit number from
            // 1000000 to 9999998, for example "Guest_4821937".
            UserName = "Guest_" + new System.Random().Next(1000000, 9999999);
        }
    }
    /// <summary>
    /// Builds three themes in Progr order 0 to 2. Each theme uses one colour for both backgrounds,
    /// has ShowInList false, and uses white text (ScritteBianche) only on the grey and dark themes.
    /// </summary>
    public class TemiList : System.Collections.Generic.List<TemaEnt>
    {
        public TemiList()
        {
            TemaEnt d = null;
            d = new TemaEnt() { Progr = 0, Key = "temachiaro", Descrizione = AppResources.temachiaro, OpacityValue = 100,
                    ShowInList = false, FirstBackColor = System.Drawing.Color.White, SecondBackColor = System.Drawing.Color.White, 
                    ResourceName = "", ScritteBianche = false, IsChecked = false};
            Add(d);
            d = new TemaEnt() { Progr = 1, Key = "temagrigio", Descrizione = AppResources.temagrigio, OpacityValue = 100,
                    ShowInList = false, FirstBackColor = System.Drawing.Color.Gray, SecondBackColor = System.Drawing.Color.Gray,
                    ResourceName = "", ScritteBianche = true, IsChecked = false };
            Add(d);
            d = new TemaEnt() { Progr = 2, Key = "temascuro", Descrizione = AppResources.temascuro, OpacityValue = 100,
                    ShowInList = false, FirstBackColor = System.Drawing.Color.Black, SecondBackColor = System.Drawing.Color.Black, 
                    ResourceName = "", ScritteBianche = true, IsChecked = false};
            Add(d);
        }
        /// <summary>
        /// Returns the list itself, not a copy, so changes made through GetList change this
        /// TemiList.
        /// </summary>
        public System.Collections.Generic.IList<TemaEnt> GetList { get { return this; } }
        public TemaEnt GetElementFromKey(string value)
        {
            // Matches the key exactly, with case counting. If two themes share a key, the first
            // one wins; an unknown key gives null.
            return this.Where(d => d.Key == value).FirstOrDefault();
        }
    }
    /// <summary>
    /// The constructor fills the list with built-in substrings. Load replaces them entirely and
    /// does not add to them.
    /// </summary>
    public class ParoleBloccate : System.Collections.Generic.List<string>
    {
        public ParoleBloccate() 
        {
            Add("porco");Add("figa");Add("cazzo");Add("culo");Add("merda");Add("stronz");Add("troia");
            Add("puttan");Add("frocio");Add("checca");Add("fregna");Add("coglio");Add("pirla");Add("scemo");
            Add("scema");Add("minchi");Add("cacca");Add("piscia");Add("fuck");Add("musicduello");Add("dusic duello");
            Add("admin");Add("lanteto");
        }
        /// <summary>
        /// Clears the built-in entries first. For each property of the top-level JSON object, it
        /// appends that value's string children, so {"a":["x","y"],"b":["z"]} yields x, y, z. Text
        /// that is not a JSON object makes Parse throw after the list has already been cleared.
        /// </summary>
        public void Load(string data)
        {
            Clear();
            foreach (var jToken in Newtonsoft.Json.Linq.JObject.Parse(data).Values())
            {
                this.AddRange(jToken.Values<string>());
            }
        }
        /// <summary>
        /// Lowercases both sides and checks for a substring, so "SuperAdmin1" is rejected because
        /// it contains "admin". The method returns true only when no entry occurs anywhere inside
        /// the word.
        /// </summary>
        public bool ParolaCorretta(string parola)
        {
            if (this.Where(p => parola.ToLower().Contains(p.ToLower())).Count() > 0)
                return false;
            else
                return true;
        }
    }
}

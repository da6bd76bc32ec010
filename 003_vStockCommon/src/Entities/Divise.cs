/*
 * Builds, for one reference currency, the list of currency pairs that contain it, taken from an
 * instrument list embedded as JSON. The constructor first adds a pair of the reference with
 * itself, then checks every instrument name of the form "AAA_BBB" and adds a pair whenever the
 * reference is on either side. AggiungiDivisa keys every pair with the reference first, marks it
 * inverted when the reference was the second side, takes name, flag and zone from
 * DetailsCurrencyList and skips keys already present. The finished list is sorted by zone and then
 * by target code and read through GetDivise and the lookup helpers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace vStock.Common.Entities
{
    public class DiviseEnt
    {
        /// <summary>
        /// Replaced by a sorted copy at the end of the constructor; all getters read that sorted
        /// list.
        /// </summary>
        IList<DivisaEnt> diviseList;
        /// <summary>
        /// Used only as a source of descriptions, flags and zones for the target currencies.
        /// </summary>
        DetailsCurrencyList diviseAvailable;
        JObject jObject;
        /// <summary>
        /// Insertion counter shared by every AggiungiDivisa call; the self pair gets 1, and the
        /// numbers keep insertion order, not the order after sorting.
        /// </summary>
        int index;
        string divise = "";
        public DiviseEnt(string divisaRiferimento)
        {
            diviseAvailable = new DetailsCurrencyList();

            diviseList = new List<DivisaEnt>();
            divise = "";
            // Each instrument carries name, type, displayName, displayPrecision and
            // minimumTradeSize. The text is written with single quotes inside a verbatim string
            // and split across concatenations at arbitrary points, so the pieces are only valid
            // once joined.
            divise += @"{'instruments':[{'name':'CAD_CHF','type':'CURRENCY','displayName':'CAD/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'NZD_CHF','type':'CURRENCY','displayName':'NZD/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_GBP','type':'CURRENCY','displayName':'EUR/GBP','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_JPY','type':'CURRENCY','di";
            divise += @"splayName':'EUR/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'USD_CZK','type':'CURRENCY','displayName':'USD/CZK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_NZD','type':'CURRENCY','displayName':'GBP/NZD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'NZD_HKD','type':'CURRENCY','displayName':'NZD/HKD','displayPrecision':5,'minimumTrade";
            divise += @"Size':'1'},{'name':'SGD_JPY','type':'CURRENCY','displayName':'SGD/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'USD_NOK','type':'CURRENCY','displayName':'USD/NOK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_DKK','type':'CURRENCY','displayName':'EUR/DKK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_PLN','type':'CURRENCY','display";
            divise += @"Name':'EUR/PLN','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_AUD','type':'CURRENCY','displayName':'EUR/AUD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'TRY_JPY','type':'CURRENCY','displayName':'TRY/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'AUD_HKD','type':'CURRENCY','displayName':'AUD/HKD','displayPrecision':5,'minimumTradeSize'";
            divise += @":'1'},{'name':'AUD_NZD','type':'CURRENCY','displayName':'AUD/NZD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_HKD','type':'CURRENCY','displayName':'EUR/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_HKD','type':'CURRENCY','displayName':'USD/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_DKK','type':'CURRENCY','displayName'";
            divise += @":'USD/DKK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_PLN','type':'CURRENCY','displayName':'GBP/PLN','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_NZD','type':'CURRENCY','displayName':'EUR/NZD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'NZD_JPY','type':'CURRENCY','displayName':'NZD/JPY','displayPrecision':3,'minimumTradeSize':'1'}";
            divise += @",{'name':'EUR_CAD','type':'CURRENCY','displayName':'EUR/CAD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'AUD_USD','type':'CURRENCY','displayName':'AUD/USD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'AUD_CAD','type':'CURRENCY','displayName':'AUD/CAD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_SGD','type':'CURRENCY','displayName':'GBP";
            divise += @"/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_SEK','type':'CURRENCY','displayName':'USD/SEK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'CAD_SGD','type':'CURRENCY','displayName':'CAD/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_CHF','type':'CURRENCY','displayName':'USD/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'na";
            divise += @"me':'EUR_HUF','type':'CURRENCY','displayName':'EUR/HUF','displayPrecision':3,'minimumTradeSize':'1'},{'name':'USD_CAD','type':'CURRENCY','displayName':'USD/CAD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'HKD_JPY','type':'CURRENCY','displayName':'HKD/JPY','displayPrecision':5,'minimumTradeSize':'1'},{'name':'NZD_USD','type':'CURRENCY','displayName':'NZD/USD'";
            divise += @",'displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_JPY','type':'CURRENCY','displayName':'USD/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'EUR_TRY','type':'CURRENCY','displayName':'EUR/TRY','displayPrecision':5,'minimumTradeSize':'1'},{'name':'CHF_ZAR','type':'CURRENCY','displayName':'CHF/ZAR','displayPrecision':5,'minimumTradeSize':'1'},{'";
            divise += @"name':'GBP_HKD','type':'CURRENCY','displayName':'GBP/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'ZAR_JPY','type':'CURRENCY','displayName':'ZAR/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'CHF_JPY','type':'CURRENCY','displayName':'CHF/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'EUR_SEK','type':'CURRENCY','displayName':'EUR/SEK','dis";
            divise += @"playPrecision':5,'minimumTradeSize':'1'},{'name':'USD_SGD','type':'CURRENCY','displayName':'USD/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_THB','type':'CURRENCY','displayName':'USD/THB','displayPrecision':3,'minimumTradeSize':'1'},{'name':'GBP_CHF','type':'CURRENCY','displayName':'GBP/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_S";
            divise += @"GD','type':'CURRENCY','displayName':'EUR/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_INR','type':'CURRENCY','displayName':'USD/INR','displayPrecision':3,'minimumTradeSize':'1'},{'name':'AUD_CHF','type':'CURRENCY','displayName':'AUD/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'NZD_CAD','type':'CURRENCY','displayName':'NZD/CAD','displayP";
            divise += @"recision':5,'minimumTradeSize':'1'},{'name':'CHF_HKD','type':'CURRENCY','displayName':'CHF/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'SGD_HKD','type':'CURRENCY','displayName':'SGD/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'CAD_JPY','type':'CURRENCY','displayName':'CAD/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'NZD_SGD','";
            divise += @"type':'CURRENCY','displayName':'NZD/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'CAD_HKD','type':'CURRENCY','displayName':'CAD/HKD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_NOK','type':'CURRENCY','displayName':'EUR/NOK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_SAR','type':'CURRENCY','displayName':'USD/SAR','displayPrecis";
            divise += @"ion':5,'minimumTradeSize':'1'},{'name':'GBP_CAD','type':'CURRENCY','displayName':'GBP/CAD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_HUF','type':'CURRENCY','displayName':'USD/HUF','displayPrecision':3,'minimumTradeSize':'1'},{'name':'GBP_AUD','type':'CURRENCY','displayName':'GBP/AUD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_PLN','type'";
            divise += @":'CURRENCY','displayName':'USD/PLN','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_USD','type':'CURRENCY','displayName':'GBP/USD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_MXN','type':'CURRENCY','displayName':'USD/MXN','displayPrecision':5,'minimumTradeSize':'1'},{'name':'AUD_JPY','type':'CURRENCY','displayName':'AUD/JPY','displayPrecision':";
            divise += @"3,'minimumTradeSize':'1'},{'name':'EUR_CHF','type':'CURRENCY','displayName':'EUR/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'AUD_SGD','type':'CURRENCY','displayName':'AUD/SGD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_CZK','type':'CURRENCY','displayName':'EUR/CZK','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_ZAR','type':'CUR";
            divise += @"RENCY','displayName':'GBP/ZAR','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_USD','type':'CURRENCY','displayName':'EUR/USD','displayPrecision':5,'minimumTradeSize':'1'},{'name':'EUR_ZAR','type':'CURRENCY','displayName':'EUR/ZAR','displayPrecision':5,'tradeUnitsPrecision':0},{'name':'USD_ZAR','type':'CURRENCY','displayName':'USD/ZAR','pipLocation':-4,'displ";
            divise += @"ayPrecision':5,'minimumTradeSize':'1'},{'name':'SGD_CHF','type':'CURRENCY','displayName':'SGD/CHF','displayPrecision':5,'minimumTradeSize':'1'},{'name':'USD_CNH','type':'CURRENCY','displayName':'USD/CNH','displayPrecision':5,'minimumTradeSize':'1'},{'name':'GBP_JPY','type':'CURRENCY','displayName':'GBP/JPY','displayPrecision':3,'minimumTradeSize':'1'},{'name':'USD_TRY";
            divise += @"','type':'CURRENCY','displayName':'USD/TRY','displayPrecision':5,'minimumTradeSize':'1'}],'lastTransactionID':'3'}";
            // Turns the single quotes into double quotes so the text becomes standard JSON; any
            // apostrophe in the data would be turned as well.
            divise = divise.Replace("'", "\"");

            try
            {
                jObject = JObject.Parse(divise);
            }
            catch(Exception)
            {

            }
            string divisaStr1, divisaStr2;
            divisaStr1 = divisaStr2 = "";
            // The self pair has no instrument token, so it gets the defaults in AggiungiDivisa:
            // key and display name "USD_USD" for a reference of "USD", precision 4, minimum size
            // "1". DivisaDiRiferimento is true because both sides are equal.
            AggiungiDivisa(null, divisaRiferimento, divisaRiferimento, false);
            foreach (var item in jObject["instruments"])
            {
                // Splits names such as "EUR_USD" on the underscore.
                string[] divisaStr = item.Value<string>("name").Split("_".ToCharArray());
                if (divisaStr.Count() == 2)
                {
                    divisaStr1 = divisaStr.ElementAt(0);
                    divisaStr2 = divisaStr.ElementAt(1);
                }
                // Both sides are compared case-insensitively. With reference "USD", "USD_JPY"
                // matches here and adds key "USD_JPY" with IsInverted false.
                if (divisaRiferimento.ToLower() == divisaStr1.ToLower())
                {
                    AggiungiDivisa(item, divisaRiferimento, divisaStr2, false);
                }
                // Independent of the check above; with reference "USD", "EUR_USD" matches here and
                // adds key "USD_EUR" with IsInverted true. The instrument's own displayName,
                // "EUR/USD", is kept as it is.
                if (divisaRiferimento.ToLower() == divisaStr2.ToLower())
                {
                    AggiungiDivisa(item, divisaRiferimento, divisaStr1, true);
                }
            }

            // Currencies missing from DetailsCurrencyList get ZonaEnum.Vuoto, so their place in
            // this order depends on that member's position in the enum.
            diviseList = diviseList.OrderBy(o => o.Zone).ThenBy(o => o.DivisaA).ToList();
        }

        /// <summary>
        /// The key always puts divisaDa first, so a pair listed either way round yields the same
        /// key and the second one found is dropped. The key check is case-sensitive, while the
        /// catalogue lookup for divisaA ignores case.
        /// </summary>
        private void AggiungiDivisa(JToken jToken, string divisaDa, string divisaA, bool isInverted)
        {

            string key = divisaDa + "_" + divisaA;
            string descrizione = divisaDa + "/" + divisaA;

            var details = diviseAvailable.Where(d => d.Codice.ToLower() == divisaA.ToLower()).FirstOrDefault();
            if (diviseList.Where(d => d.Key == key).Count() == 0)
            {
                index++;
                // With no token, display name, minimum size, precision and type fall back to key,
                // "1", 4 and "CURRENCY". Description and Flag become empty strings when the target
                // is not in the catalogue.
                DivisaEnt divisa = new DivisaEnt() { Key = key, DisplayName = jToken != null ? jToken.Value<string>("displayName") : key, MinTradeSize = jToken != null ? jToken.Value<string>("minimumTradeSize") : "1", Precision = jToken != null ? jToken.Value<int>("displayPrecision") : 4, Type = jToken != null ? jToken.Value<string>("type") : "CURRENCY", DivisaDa = divisaDa, DivisaA = divisaA, IsInverted = isInverted, Index = index, DivisaDiRiferimento = (divisaDa == divisaA), Description = details != null ? details.Descrizione : "", Flag = details != null ? details.Immagine : "", Zone = details != null ? details.Zona : ZonaEnum.Vuoto };
                divisa.Index = index;
                diviseList.Add(divisa);
            }
        }

        /// <summary>
        /// Returns the instance's own list, so changes made through it change what every other
        /// getter sees.
        /// </summary>
        public IList<DivisaEnt> GetDivise
        {
            get { return diviseList; }
        }

        /// <summary>
        /// Target codes of all pairs except the self pair, in sorted order; a new list is built on
        /// each read.
        /// </summary>
        public IList<string> GetDiviseGestite
        {
            get
            {
                return diviseList.Where(d => d.DivisaDa != d.DivisaA).Select(d => d.DivisaA).ToList();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the target side. The reference code itself returns the
        /// self pair, since its DivisaA is the reference; returns null when absent.
        /// </summary>
        public DivisaEnt GetElementFromCodice(string value)
        {
            return GetDivise.Where(d => d.DivisaA == value).FirstOrDefault();
        }

        /// <summary>
        /// Position in the sorted list, or -1 when absent. Unlike DetailsCurrencyList, it does not
        /// write the position into Index.
        /// </summary>
        public int GetIndexFromCodice(string codice)
        {
            int i = 0;
            foreach (var item in GetDivise)
            {
                if (item.DivisaA == codice)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

    }

    /// <summary>
    /// Describes one pair as built by DiviseEnt, with the reference currency always in DivisaDa.
    /// </summary>
    public class DivisaEnt
    {
        public string Key { get; set; }
        public string DivisaDa { get; set; }
        public string DivisaA { get; set; }
        public string Description { get; set; }
        public string Flag { get; set; }
        public ZonaEnum Zone { get; set; }
        public string Type { get; set; }
        public string DisplayName { get; set; }
        public int Precision { get; set; }
        public string MinTradeSize { get; set; }
        /// <summary>
        /// True when the instrument listed the reference as its second currency, so its name and
        /// display name are the reverse of Key.
        /// </summary>
        public bool IsInverted { get; set; }
        /// <summary>
        /// True only for the self pair, where both sides are the same string.
        /// </summary>
        public bool DivisaDiRiferimento { get; set; }
        public int Index { get; set; }
    }
}

/*
 * Builds a fixed catalogue of currencies, each with an English name, a flag image file name and a
 * zone. The constructor fills it in an order that depends on the current culture: Italian puts the
 * European block before the American one, any other language puts America first, and Asia, Oceania
 * and Africa always follow. Lookups by code return either the entry or its position in that order,
 * so the same code has different indices under different cultures.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace vStock.Common.Entities
{
    public class DetailsCurrencyList : List<DetailsCurrency>
    {
        public DetailsCurrencyList()
        {
            // The two-letter name drops the region, so "it-IT" and "it-CH" both count as Italian
            // here.
            if (Global.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "it")
            {
                CaricaEuropa();
                CaricaAmerica();
            }
            else
            {
                CaricaAmerica();
                CaricaEuropa();
            }
            CaricaAsia();
            CaricaOceania();
            CaricaAfrica();
        }

        private void CaricaEuropa()
        {
            Add(new DetailsCurrency("EUR", "Euro", "Euro_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("CHF", "Swiss franc", "Svizzera_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("GBP", "British pound", "Uk_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("HUF", "Hungarian forint", "Hungary_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("NOK", "Norwegian krone", "Norway_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("PLN", "Polish złoty", "Poland_flag.png", ZonaEnum.Europa));
            Add(new DetailsCurrency("SEK", "Swedish krona/kronor", "Sweden_flag.png", ZonaEnum.Europa));
        }

        private void CaricaAmerica()
        {
            Add(new DetailsCurrency("USD", "Dollar", "Usa_flag.png", ZonaEnum.America));
            Add(new DetailsCurrency("CAD", "Canadian dollar", "Canada_flag.png", ZonaEnum.America));
            Add(new DetailsCurrency("MXN", "Mexican peso", "Mexico_flag.png", ZonaEnum.America));
        }

        private void CaricaAsia()
        {
            Add(new DetailsCurrency("JPY", "Yen Japanese", "Japan_flag.png", ZonaEnum.Asia));
            Add(new DetailsCurrency("CNY", "Yuan chinese", "China_flag.png", ZonaEnum.Asia));
            Add(new DetailsCurrency("INR", "Indian Rupee", "India_flag.png", ZonaEnum.Asia));
            Add(new DetailsCurrency("TRY", "Turkish Liras", "Turchia_flag.png", ZonaEnum.Asia));
            Add(new DetailsCurrency("HKD", "Hong Kong dollar", "Hong_Kong_flag.png", ZonaEnum.Asia));
            Add(new DetailsCurrency("SGD", "Singapore dollar", "Singapore_flag.png", ZonaEnum.Asia));
        }

        private void CaricaOceania()
        {
            Add(new DetailsCurrency("AUD", "Australian Dollar", "Australia_flag.png", ZonaEnum.Oceania));
            Add(new DetailsCurrency("NZD", "New Zealand dollar", "New_Zealand_flag.png", ZonaEnum.Oceania));
        }

        private void CaricaAfrica()
        {
            Add(new DetailsCurrency("ZAR", "South Africa Rand", "Sudafrica_flag.png", ZonaEnum.Africa));
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive match. Before returning, it writes the found
        /// position into the item's Index, so Index is current only on items that were looked up
        /// this way; returns null when nothing matches.
        /// </summary>
        public DetailsCurrency GetElementFromCodice(string codice)
        {
            int i = 0;
            foreach (var item in this)
            {
                if (item.Codice == codice)
                {
                    item.Index = i;
                    return item;
                }
                i++;
            }

            return null;
        }

        /// <summary>
        /// Same search as above but returns the position, or -1 when absent, and leaves Index
        /// untouched. With a non-Italian culture "USD" gives 0 and "EUR" gives 3.
        /// </summary>
        public int GetIndexFromCodice(string codice)
        {
            int i = 0;
            foreach (var item in this)
            {
                if (item.Codice == codice)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }
    }

    public class DetailsCurrency
    {
        public DetailsCurrency(string codice, string descrizione, string immagine, ZonaEnum zona)
        {
            Codice = codice;
            Descrizione = descrizione;
            Immagine = immagine;
            Zona = zona;
        }

        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public ZonaEnum Zona { get; set; }
        /// <summary>
        /// Stays 0 until GetElementFromCodice records the position.
        /// </summary>
        public int Index { get; set; }
        public string Immagine { get; set; }

        /// <summary>
        /// Combines code and name for display, e.g. "USD - Dollar".
        /// </summary>
        public string CodiceDescr
        {
            get
            {
                return Codice + " - " + Descrizione;
            }
        }
    }
}

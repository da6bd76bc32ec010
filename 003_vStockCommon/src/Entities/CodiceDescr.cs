/*
 * Holds a code and description with an optional value, percentages, date, URL and sort text.
 */
using System;

namespace vStock.Common.Entities
{
    public class CodiceDescr
    {
        public CodiceDescr()
        {
        }

        public CodiceDescr(string codice, string descrizione)
        {
            Codice = codice;
            Descrizione = descrizione;
        }

        /// <summary>
        /// Unlike the two-argument form, this one sets both percentages to 0 and Url to an empty
        /// string, which would otherwise stay null.
        /// </summary>
        public CodiceDescr(string codice, string descrizione, decimal valore)
        {
            Codice = codice;
            Descrizione = descrizione;
            Valore = valore;
            Percentuale = 0;
            PercentualeConfronto = 0;
            Url = "";
        }

        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public string DescrizioneSort { get; set; }
        public Decimal? Valore { get; set; }
        public Boolean ValoreInPercentuale { get; set; }
        public Decimal? Percentuale { get; set; }
        public Decimal? PercentualeConfronto { get; set; }
        /// <summary>
        /// Not nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime Data { get; set; }
        public string Url { get; set; }
    }
}

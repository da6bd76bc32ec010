using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// Yields of one country's 3- and 10-year bonds and the spread; as a period choice, Codice
    /// names the period and Link the page of the intraday spread.
    /// </summary>
    public class SpreadEnt
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public string Link { get; set; }
        public DateTime Data { get; set; }
        public decimal Titolo3Anni { get; set; }
        public decimal Titolo10Anni { get; set; }
        public decimal Valore3Anni { get; set; }
        public decimal Valore10Anni { get; set; }
        public decimal Spread { get; set; }
    }
}

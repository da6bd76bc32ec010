using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A stored closing price, with its change against the previous day (Delta1) and the first
    /// day of the list (Delta2), in percent.
    /// </summary>
    public class PrezzoTitolo
    {
        public string Codice { get; set; }
        public DateTime Data { get; set; }
        public decimal Prezzo { get; set; }
        public decimal Volume { get; set; }
        public decimal Delta1 { get; set; }
        public decimal Delta2 { get; set; }
    }
}

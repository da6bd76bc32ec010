using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// An exchange rate from DivisaDa to DivisaA at a time; Codice is the pair, as DA_A.
    /// </summary>
    public class CambioEnt
    {
        public string Codice { get; set; }
        public DateTime Data { get; set; }
        public decimal Valore { get; set; }
        public string DivisaDa { get; set; }
        public string DivisaA { get; set; }
        public bool IsInverted { get; set; }
    }
}

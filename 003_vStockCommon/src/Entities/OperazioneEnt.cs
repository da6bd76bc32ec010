using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// One buy operation of a stock: quantity, price, commissions and the amount paid.
    /// </summary>
    public class OperazioneEnt
    {
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        public string Codice { get; set; }
        public DateTime Data { get; set; }
        public TipoOperazioneEnum TipoOperazione { get; set; }
        public decimal Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public decimal Commissioni { get; set; }
        public decimal Controvalore { get; set; }
    }
}

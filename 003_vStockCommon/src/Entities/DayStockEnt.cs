using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A day's snapshot of one portfolio stock: quantity, price, exchange rate and value.
    /// </summary>
    public class DayStockEnt
    {
        public DateTime Data { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public decimal Controvalore { get; set; }
        public decimal Quantita { get; set; }
        public double Prezzo { get; set; }
        public double Cambio { get; set; }
    }
}

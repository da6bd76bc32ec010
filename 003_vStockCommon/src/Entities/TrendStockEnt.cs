/*
 * Record for one instrument on a given date, pairing current and previous values of holding value,
 * quantity, price and exchange rate with the resulting gain or loss and its percentage. Every
 * numeric field is nullable so that a missing figure can be told apart from zero.
 */
using System;
namespace vStock.Common.Entities
{
    public class TrendStockEnt
    {
        public DateTime Data { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public Nullable<decimal> ControvaloreAttuale { get; set; }
        public Nullable<decimal> ControvalorePrecedente { get; set; }
        public Nullable<decimal> QuantitaAttuale { get; set; }
        public Nullable<decimal> QuantitaPrecedente { get; set; }
        public Nullable<double> PrezzoAttuale { get; set; }
        public Nullable<double> PrezzoPrecedente { get; set; }
        public Nullable<double> CambioAttuale { get; set; }
        public Nullable<double> CambioPrecedente { get; set; }
        public Nullable<decimal> PlusMinus { get; set; }
        public Nullable<double> PercPlusMinus { get; set; }
        public string DivisaRiferimento { get; set; }
    }
}

/*
 * Carries a stock across lists with plain settable properties, grouped as identity and market,
 * last quote and change, a price alert in the same three members PushItem has, and portfolio
 * totals with the operations behind them. Nothing here computes the totals from Operazioni, so
 * they hold whatever was set.
 */
using System;
using System.Collections.Generic;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A stock or index as the lists keep it: its identity and market, its last quote, and, in a
    /// portfolio, its operations with their totals and results.
    /// </summary>
    public class StockEnt
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public string Tipo { get; set; }
        public string DescrizioneTipo { get; set; }
        public string Divisa { get; set; }
        public int DivisoreDivisa { get; set; }
        public string Immagine { get; set; }
        public string CodiceMkt { get; set; }
        public string DescrizioneMkt { get; set; }
        public string MercatoRiferimento { get; set; }
        public bool IsEnabled { get; set; }
        public ZonaEnum Zona { get; set; }
        public int Progressivo { get; set; }
        public decimal? Valore { get; set; }
        public decimal? Percentuale { get; set; }
        public string TipoVariazione { get; set; }
        public bool AlertAbilitato { get; set; }
        public int AlertOperatoreIndex { get; set; }
        public decimal? AlertValore { get; set; }
        public decimal? QuantitaTot { get; set; }
        /// <summary>
        /// Not nullable, unlike ControvaloreAttuale, so an unset historical value reads 0 while an
        /// unset current value reads null.
        /// </summary>
        public decimal ControvaloreStorico { get; set; }
        public decimal? ControvaloreAttuale { get; set; }
        public decimal? ValoreCambio { get; set; }
        public string ValoreCambiato { get; set; }
        public decimal Risultato { get; set; }
        public decimal RisultatoPerc { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new StockEnt can take operations without a null check.
        /// </summary>
        public IList<OperazioneEnt> Operazioni { get; set; } = new List<OperazioneEnt>();
        public int PortafoglioVirtuale { get; set; }
    }
}

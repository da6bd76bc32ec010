/*
 * Holds one symbol's quote and key figures as read: price and day range, volume, valuation ratios,
 * dividends, balance-sheet totals and the dates of fiscal and dividend events. Every number and
 * date is nullable, so a figure never set stays null rather than 0, and a reader can tell an
 * absent value from a zero one.
 */
using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// The quote of one symbol as the quote services read it.
    /// </summary>
    public class StockValues
    {
        public string Symbol { get; set; }
        /// <summary>
        /// A string kept beside the numeric GainLoss and GainLossPerc; nothing here derives it from
        /// them.
        /// </summary>
        public string TipoGainLoss { get; set; }
        public decimal? LastPrice { get; set; }
        public decimal? Chiusura { get; set; }
        public decimal? Apertura { get; set; }
        public decimal? MinGiorno { get; set; }
        public decimal? MaxGiorno { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Capitalizzazione { get; set; }
        public decimal? GainLoss { get; set; }
        public decimal? GainLossPerc { get; set; }
        public decimal? VolumeMedio3Mesi { get; set; }
        public decimal? Denaro { get; set; }
        public decimal? Lettera { get; set; }
        public decimal? RapportoPE { get; set; }
        public decimal? DividendoAnnuo { get; set; }
        public decimal? RendMedio5Anni { get; set; }
        public decimal? Min52Week { get; set; }
        public decimal? Max52Week { get; set; }
        public decimal? EPS { get; set; }
        public decimal? PEForward { get; set; }
        public decimal? Week52ChangePerc { get; set; }
        public decimal? Flottante { get; set; }
        public decimal? AzioniInCircolazione { get; set; }
        public decimal? ShortRatio { get; set; }
        public decimal? EBITDA { get; set; }
        public decimal? LiquiditaTotale { get; set; }
        public decimal? DebitiTotali { get; set; }
        public decimal? Ricavi { get; set; }
        public decimal? UtileLordo { get; set; }
        /// <summary>
        /// The dates are nullable too, so a missing date is null, never DateTime.MinValue.
        /// </summary>
        public DateTime? DataChiusuraAnnoFiscale { get; set; }
        public DateTime? DataFineUltimoTrim { get; set; }
        public DateTime? DataUtili { get; set; }
        public DateTime? DataDividendi { get; set; }
        public DateTime? DataExDividendo { get; set; }
    }
}

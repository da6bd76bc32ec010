using System.Collections.Generic;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A row of the performance page: the real portfolio or a virtual one (Virtuale, with its Id
    /// and cash), its stocks and their totals in the reference currency.
    /// </summary>
    public class PortafoglioItem
    {
        public int Id { get; set; }
        public bool Virtuale { get; set; }
        public string Descrizione { get; set; }
        public IList<StockEnt> Titoli { get; set; }
        public decimal ControvaloreStorico { get; set; }
        public decimal ControvaloreAttuale { get; set; }
        public decimal PlusMinus { get; set; }
        public decimal PlusMinusPerc { get; set; }
        public decimal? Liquidita { get; set; }
        public decimal? PerformanceConLiquiditaPerc { get; set; }
    }
}

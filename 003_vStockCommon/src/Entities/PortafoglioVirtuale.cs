namespace vStock.Common.Entities
{
    /// <summary>
    /// A virtual portfolio: its name, its cash and the totals of its stocks.
    /// </summary>
    public class PortafoglioVirtuale
    {
        public int Id { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public decimal? Liquidita { get; set; }
        public decimal? Controvalore { get; set; }
        public int NumTitoli { get; set; }
        public decimal? Performance { get; set; }
        public decimal? PerformancePerc { get; set; }
        public decimal? PerformanceConLiquiditaPerc { get; set; }
    }
}

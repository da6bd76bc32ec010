namespace vStock.Common.Entities
{
    /// <summary>
    /// A price alert on a stock: when enabled, it fires when the price compares with AlertValore
    /// as the operator at AlertOperatoreIndex says (0: above, 1: below).
    /// </summary>
    public class PushItem
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public bool AlertAbilitato { get; set; }
        public int AlertOperatoreIndex { get; set; }
        public decimal? AlertValore { get; set; }
    }
}

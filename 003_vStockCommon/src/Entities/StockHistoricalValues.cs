namespace vStock.Common.Entities
{
    /// <summary>
    /// One row of a stock's history: a day's prices, a dividend or a split. Data is in Unix
    /// seconds.
    /// </summary>
    public class StockHistoricalValues
    {
        public StockHistoricalEnum Type { get; set; }
        public int Data { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
        public decimal AdjustClose { get; set; }
        public decimal Volume { get; set; }
        public decimal Dividendo { get; set; }
    }
}

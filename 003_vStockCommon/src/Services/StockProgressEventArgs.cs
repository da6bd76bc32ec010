using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Progress of a quote download: how many of NumeroTotale are done, and the symbol in work.
    /// </summary>
    public class StockProgressEventArgs : EventArgs
    {
        public int Counter { get; set; }
        public int NumeroTotale { get; set; }
        public string symbolName { get; set; }
    }
}

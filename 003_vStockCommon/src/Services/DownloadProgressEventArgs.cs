using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Progress of a cloud download: Progr bytes read of Totale (0 when the size is not known).
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public int Progr { get; set; }
        public int Totale { get; set; }
        public string Tag { get; set; }
    }
}

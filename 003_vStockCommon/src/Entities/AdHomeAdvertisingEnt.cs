/*
 * Plain data record for one home-screen ad. It holds a key and an app id, plus Italian and English
 * variants of a download label, a header and three text lines.
 */
using vStockCommon.Resx;
using Xamarin.Forms;

namespace vStock.Common.Entities
{
    public class AdHomeAdvertisingEnt
    {
        public string Key { get; set; }
        public string AppId { get; set; }
        public string DownloadIT { get; set; }
        public string DownloadEN { get; set; }
        public string HeaderIT { get; set; }
        public string HeaderEN { get; set; }
        public string Text1IT { get; set; }
        public string Text1EN { get; set; }
        public string Text2IT { get; set; }
        public string Text2EN { get; set; }
        public string Text3IT { get; set; }
        public string Text3EN { get; set; }
    }
}

/*
 * Theme dictionary that ApplicaTema installs for the key temagrigio.
 */
using Xamarin.Forms;

namespace vStock.Themes
{
    public partial class GrayTheme : ResourceDictionary
    {
        public GrayTheme()
        {
            InitializeComponent();
        }
    }
}

/*
 * Theme dictionary that ApplicaTema installs for any other theme key.
 */
using Xamarin.Forms;

namespace vStock.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}

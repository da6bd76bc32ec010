/*
 * Theme dictionary that ApplicaTema installs for the key temascuro.
 */
using Xamarin.Forms;

namespace vStock.Themes
{
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}

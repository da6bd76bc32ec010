/*
 * Code-behind that only loads the view's XAML layout.
 */
using Xamarin.Forms;

namespace vStock.Views
{
    public partial class BackContent : ContentView
    {
        public BackContent()
        {
            InitializeComponent();
        }
    }
}

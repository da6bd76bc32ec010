/*
 * Code-behind for a page that binds to App.MainModel, the same view model MainPage uses as its
 * binding context.
 */
using vStock.Common;
using vStock.Resx;
using vStock.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialPage : ContentPage
    {
        MainViewModel _model;
        public InitialPage()
        {
            InitializeComponent();

            _model = App.MainModel;
            BindingContext = _model;
        }
    }
}

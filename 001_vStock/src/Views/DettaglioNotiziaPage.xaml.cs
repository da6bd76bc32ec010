/*
 * News detail page that reuses the stock detail view model as its BindingContext; its constructor
 * allows back navigation, shows the back button and sets the current function to news.
 */
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using Xamarin.Forms;

namespace vStock.Views
{
    public partial class DettaglioNotiziaPage : ContentPage
    {
        private DettaglioTitoloViewModel model;

        public DettaglioNotiziaPage()
        {
            InitializeComponent();
            model = App.DettaglioTitoloViewModel;
            BindingContext = model;
            Global.ConsentiNavigationBack = true;
            Global.FunzioneAttuale = FunzioneAttualeEnum.Notizie;
            NavigationPage.SetHasBackButton(this, true);
        }
    }
}

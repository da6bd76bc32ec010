/*
 * Code-behind for a page that takes its view model from App, binds to it and gives it a reference
 * back to the page, then enables the back button and records the current function in Global.
 */
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using vStock.ViewsPopUp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePortafoglioVirtualePage : ContentPage
    {
        GestionePortafoglioVirtualeViewModel model;

        public GestionePortafoglioVirtualePage()
		{
			InitializeComponent();

            // associo il view al viewmodel
            model = App.GestionePortafoglioVirtualeViewModel;

            BindingContext = model;

            model.View = this;

            Global.ConsentiNavigationBack = true;
            NavigationPage.SetHasBackButton(this, true);
            Global.FunzioneAttuale = FunzioneAttualeEnum.GestionePortafoglioVirtuale;
        }
	}
}

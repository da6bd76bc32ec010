/*
 * Code-behind for a page that binds to the shared ImpostazioneIndiciViewModel from App and gives
 * that view model a reference back to this page. It also turns on back navigation and records
 * ImpostazioniIndici as the current function.
 */
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioneIndiciPage : ContentPage
    {
        ImpostazioneIndiciViewModel _model;

        public ImpostazioneIndiciPage()
        {
            InitializeComponent();

            _model = App.ImpostazioneIndiciViewModel;
            _model.View = this;
            BindingContext = _model;

            // The flag makes MainPage pass back presses to normal handling instead of asking for
            // exit confirmation.
            Global.ConsentiNavigationBack = true;
            NavigationPage.SetHasBackButton(this, true);
            Global.FunzioneAttuale = FunzioneAttualeEnum.ImpostazioniIndici;
        }
    }
}

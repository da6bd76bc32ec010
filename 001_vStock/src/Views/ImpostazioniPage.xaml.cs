/*
 * Code-behind for the settings page bound to the view model held on App. The user name is copied
 * into the view model on every keystroke but saved only when the entry loses focus. The three
 * theme handlers keep exactly one theme checked, then apply and save it.
 */
using System;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Entities.ThemeColors;
using vStock.ViewModels;
using vStock.ViewsPopUp;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioniPage : ContentPage
    {
        ImpostazioniViewModel model;

        public ImpostazioniPage()
        {
            InitializeComponent();

            // associo il view al viewmodel
            model = App.ImpostazioniViewModel;
            model.View = this;

            BindingContext = model;
            // Back-navigation state is checked on every appearance, not only the first.
            Appearing += View_Appearing;
        }

        private void View_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);
        }

        private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            model.UserName = txtUserName.Text;
        }

        private void txtUserName_Unfocused(object sender, FocusEventArgs e)
        {
            // Saving here rather than in TextChanged writes the settings once per edit instead of
            // once per character.
            model.SalvaUserName();
            model.SalvaImpostazioni();
        }

        private void temaChiaro_Clicked(object sender, EventArgs e)
        {
            // The three flags are set by hand, so each theme handler must update all three to keep
            // the choice exclusive.
            model.TemaChiaro.IsChecked = true;
            model.TemaScuro.IsChecked = false;
            model.TemaGrigio.IsChecked = false;
            model.SettaTema(model.TemaChiaro);
            model.SalvaImpostazioni();
        }
        private void temaScuro_Clicked(object sender, EventArgs e)
        {
            model.TemaChiaro.IsChecked = false;
            model.TemaScuro.IsChecked = true;
            model.TemaGrigio.IsChecked = false;
            model.SettaTema(model.TemaScuro);
            model.SalvaImpostazioni();
        }

        private void temaGrigio_Clicked(object sender, EventArgs e)
        {
            model.TemaChiaro.IsChecked = false;
            model.TemaScuro.IsChecked = false;
            model.TemaGrigio.IsChecked = true;
            model.SettaTema(model.TemaGrigio);
            model.SalvaImpostazioni();
        }
    }
}

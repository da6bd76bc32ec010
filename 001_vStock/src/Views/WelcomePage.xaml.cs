/*
 * Creates its own WelcomePageViewModel instead of one shared through App. Each of the three
 * buttons passes one of the model's theme values to SettaTema.
 */
using System;
using vStock.Common;
using vStock.ViewModels;
using Xamarin.Forms;

namespace vStock.Views
{
    /// <summary>The welcome tour shown on the first start.</summary>
    public partial class WelcomePage : ContentPage
    {
        WelcomePageViewModel model;

        public WelcomePage()
        {
            InitializeComponent();
            model = new WelcomePageViewModel();
            model.View = this;
            BindingContext = model;
            // With this page at the root of its navigation stack, the back key follows the exit
            // rule; otherwise it returns to the previous page.
            Appearing += (sender, e) => Global.ControllaNavigationBack(this);
        }

        private void temaChiaro_Clicked(object sender, EventArgs e)
        {
            model.SettaTema(model.TemaChiaro);
        }

        private void temaGrigio_Clicked(object sender, EventArgs e)
        {
            model.SettaTema(model.TemaGrigio);
        }

        private void temaScuro_Clicked(object sender, EventArgs e)
        {
            model.SettaTema(model.TemaScuro);
        }
    }
}

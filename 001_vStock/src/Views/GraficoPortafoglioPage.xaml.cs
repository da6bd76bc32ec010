/*
 * Code-behind for a portfolio chart page whose view model, taken from App, is also published as an
 * application resource before the XAML is loaded. Four toolbar buttons each scroll the horizontal
 * toolbar to themselves and then ask the view model to switch to one tab.
 */
using System;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]   
    public partial class GraficoPortafoglioPage : ContentPage
    {
        GraficiPortafoglioViewModel model;

        public GraficoPortafoglioPage()
        {
            // Registered before InitializeComponent so XAML lookups by this key can resolve while
            // the page is built; the ContainsKey check keeps Add from throwing on a duplicate key
            // when the page is created again.
            if (!Application.Current.Resources.ContainsKey("GraficiPortafoglioViewModel"))
            {
                Application.Current.Resources.Add("GraficiPortafoglioViewModel", App.GraficiPortafoglioViewModel);
            }

            InitializeComponent();            

            model = App.GraficiPortafoglioViewModel;
            BindingContext = model;

            model.View = this;

            Global.ConsentiNavigationBack = true;
            NavigationPage.SetHasBackButton(this, true);
            Global.FunzioneAttuale = FunzioneAttualeEnum.GraficoTitolo;
        }

        private void btnPerTitolo_Clicked(object sender, EventArgs e)
        {
            var btn = (View)sender;
            // The tapped button's X becomes the toolbar's left scroll offset, e.g. a button at X
            // 240 scrolls to (240, 0); the scroll is not awaited, so the tab switch starts while
            // it animates.
            scrToolbar.ScrollToAsync(btn.X, 0, true);

            model.AbilitaTabPerTitolo();
        }

        private void btnPerDivisa_Clicked(object sender, EventArgs e)
        {
            var btn = (View)sender;
            scrToolbar.ScrollToAsync(btn.X, 0, true);
            model.AbilitaTabPerDivisa();
        }

        private void btnPatrimonio_Clicked(object sender, EventArgs e)
        {
            var btn = (View)sender;
            scrToolbar.ScrollToAsync(btn.X, 0, true);
            model.AbilitaTabPatrimonio();
        }

        private void btnDayByDay_Clicked(object sender, EventArgs e)
        {
            var btn = (View)sender;
            scrToolbar.ScrollToAsync(btn.X, 0, true);
            model.AbilitaTabDayStock();
        }
    }
}

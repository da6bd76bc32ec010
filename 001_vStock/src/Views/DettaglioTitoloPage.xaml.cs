/*
 * Code-behind for the stock detail page, bound to the shared stock detail view model on App. The
 * page registers itself as the model's View. Five tab buttons ask the model to switch between
 * daily, history, news, alert and summary views. Each time the page appears, CreaOpzioniMenu
 * rebuilds the toolbar from the model's current request type, and each toolbar item binds its
 * command by name to the BindingContext.
 */
using System;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using Xamarin.Forms;

namespace vStock.Views
{
    public partial class DettaglioTitoloPage : ContentPage
    {
        private DettaglioTitoloViewModel model;

        public DettaglioTitoloPage()
        {
            // The model is stored as an application resource before InitializeComponent, so markup
            // that looks up this key can find it. The ContainsKey check keeps a second page
            // instance from adding the key twice, which would throw.
            if (!App.Current.Resources.ContainsKey("DettaglioTitoloModel"))
                App.Current.Resources.Add("DettaglioTitoloModel", App.DettaglioTitoloViewModel);

            InitializeComponent();
            model = App.DettaglioTitoloViewModel;
            BindingContext = model;
            model.View = this;
            Global.ConsentiNavigationBack = true;
            NavigationPage.SetHasBackButton(this, true);
            Appearing += DettaglioTitoloPage_Appearing;
        }

        /// <summary>
        /// The toolbar is rebuilt on each appearing so it matches the request type the model holds
        /// at that moment.
        /// </summary>
        private void DettaglioTitoloPage_Appearing(object sender, System.EventArgs e)
        {
            CreaOpzioniMenu();
        }

        private void btnGiornaliero_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabGiornaliero();
        }

        private void btnStorico_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabStorico();
        }

        private void btnNotizie_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabNotizie();
        }

        private void btnAlert_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabAlert();
        }

        private void btnRiepilogo_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabRiepilogo();
        }

        public void CreaOpzioniMenu()
        {
            ToolbarItems.Clear();

            // This first item is replaced in the news case and used directly by the daily and
            // history cases.
            var item = new ToolbarItem();

            // Request types not listed here leave the toolbar empty, since it was already cleared.
            switch (model.RichiestaAttuale)
            {
                // News gets refresh and news-source switch buttons.
                case tipoRichiesta.dettTitoli_Notizie:
                    item = new ToolbarItem();
                    item.Icon = "ic_refresh_white_48dp.png";
                    item.SetBinding(ToolbarItem.CommandProperty, new Binding("AggiornaDatiCommand"));
                    ToolbarItems.Add(item);
                    item = new ToolbarItem();
                    item.Icon = "ic_swap_horiz_white_24dp.png";
                    item.SetBinding(ToolbarItem.CommandProperty, new Binding("CambioFonteNotizieCommand"));
                    ToolbarItems.Add(item);
                    break;
                // Daily values get chart and list view buttons.
                case tipoRichiesta.dettTitoli_ValGiornalieri:
                    item.Icon = "ic_insert_chart_white_48dp.png";
                    item.SetBinding(ToolbarItem.CommandProperty, new Binding("VisualizzaGraficoCambiCommand"));
                    ToolbarItems.Add(item);
                    item = new ToolbarItem();
                    item.Icon = "ic_view_list_white_48dp.png";
                    item.SetBinding(ToolbarItem.CommandProperty, new Binding("VisualizzaListaCambiCommand"));
                    ToolbarItems.Add(item);
                    break;
                // History gets only a refresh button.
                case tipoRichiesta.dettTitoli_Storico:
                    item.Icon = "ic_refresh_white_48dp.png";
                    item.SetBinding(ToolbarItem.CommandProperty, new Binding("AggiornaDatiCommand"));
                    ToolbarItems.Add(item);
                    break;
            }
        }
    }
}

/*
 * Binds the stock search page to the shared search view model, turns on back navigation and
 * records search as the current function. Each edit of the partial description box reruns the
 * search, and tapping a result stores it as the chosen stock before the add command runs.
 */
using System;
using Xamarin.Forms;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;

namespace vStock.Views
{
    public partial class RicercaTitoloPage : ContentPage
    {
        RicercaTitoloViewModel model;

        public RicercaTitoloPage()
        {
            InitializeComponent();

            model = App.RicercaTitoloViewModel;
            model.View = this;
            BindingContext = model;

            Global.ConsentiNavigationBack = true;

            NavigationPage.SetHasBackButton(this, true);

            Global.FunzioneAttuale = FunzioneAttualeEnum.RicercaTitolo;

            txtDescrizioneParziale.TextChanged += TxtDescrizioneParziale_TextChanged;

            this.Appearing += RicercaTitoloPage_Appearing;

            listView.ItemTapped += ListView_ItemTapped1;

        }

        private void ListView_ItemTapped1(object sender, ItemTappedEventArgs e)
        {
            // TitoloScelto has to be set first, because AggiungiTitoloCommand is executed without
            // a parameter.
            model.TitoloScelto = (StockEnt) e.Item;

            model.AggiungiTitoloCommand.TryExecute();
        }

        private void RicercaTitoloPage_Appearing(object sender, EventArgs e)
        {
            txtDescrizioneParziale.Focus();
        }

        private async void TxtDescrizioneParziale_TextChanged(object sender, TextChangedEventArgs e)
        {
            ListView lstTitoliWatchView = new ListView();

            await model.AggiornaRicerca();

        }
    }
}

/*
 * Uses the shared TitoliWatchViewModel from App, sets itself as its View for navigation, and binds
 * to it. Each appearance marks the watch list as the current function, sets the back-key rule and
 * redraws from the model.
 */
using System;
using vStock.Common;
using vStock.Common.Entities;
using vStock.UserControls;
using vStock.ViewModels;
using Xamarin.Forms;

namespace vStock.Views
{
    /// <summary>The watch list: add through the search, remove, refresh, and the detail of a stock.</summary>
    public partial class TitoliWatchPage : ContentPage
    {
        TitoliWatchViewModel model;
        bool firstAppearing = true;

        public TitoliWatchPage()
        {
            InitializeComponent();
            model = App.TitoliWatchViewModel;
            model.View = this;
            BindingContext = model;
            Appearing += TitoliWatchPage_Appearing;
        }

        private void TitoliWatchPage_Appearing(object sender, EventArgs e)
        {
            Global.FunzioneAttuale = FunzioneAttualeEnum.TitoliWatch;
            Global.ControllaNavigationBack(this);
            model.ShowDati();
            // Only the first appearance fetches quotes. Returning from the search or a detail
            // shows the prices already held, and adding a stock starts its own refresh.
            if (firstAppearing)
            {
                firstAppearing = false;
                model.AggiornaDatiCommand.TryExecute();
            }
        }

        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            model.DettaglioTitoloCommand.TryExecute((StockEnt)e.Item);
        }

        private void btnRimuovi_Click(object sender, EventArgs e)
        {
            // The remove button's Tag holds the stock of its row.
            model.EliminaTitoloCommand.TryExecute((StockEnt)((ICustomContentView)sender).Tag);
        }
    }
}

/*
 * Code-behind for the currency watch list page. It binds to the shared view model on App and
 * registers itself as that model's View. It can add a small ad banner. On appearing it builds the
 * list, asks for a refresh and shows the banner only when the list has items. Tapping a pair opens
 * the detail page and starts it on that pair. The favourite icons pass their ClassId to the add
 * and remove commands.
 */
using System;

using Xamarin.Forms;
using vStock.ViewModels;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels.Base;
using Plugin.Settings;

namespace vStock.Views
{
    public partial class CambiWatchPage : ContentPage
    {
        CambiWatchViewModel _model;
        UserControls.ICustomAdView ad1;
        bool firstAppearing = true;

        public CambiWatchPage()
        {
            InitializeComponent();
            _model = App.CambiWatchViewModel;
            _model.View = this;
            BindingContext = _model;
            Appearing += CambiWatchPage_Appearing;

            // The banner is added only when it is not hidden for today and banners are on; the ad
            // control depends on whether Play Services is available.
            if (!Global.HideBannerForToday && Global.ShowBanner)
            {
                if (Global.IsPlayServiceAvailable)
                    ad1 = new UserControls.CustomAdGMSView();
                else
                    ad1 = new UserControls.CustomAdHMSView();
                relBanner.HeightRequest = Global.BannerSmallHeight;
                relBanner.Children.Add((Xamarin.Forms.View)ad1);
            }
        }

        void CambiWatchPage_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);

            // firstAppearing starts true and no shown code clears it, so these two calls run on
            // each appearing.
            if (firstAppearing)
            {
                _model.CreaCambiWatch();
                _model.AggiornaDatiCommand.TryExecute();
            }

            // The banner check runs only for a non-empty watch list; an empty one hides the banner
            // area.
            if (App.MainModel.CambiWatchList.Count > 0)
                Global.CheckForBanner(this);
            else
                relBanner.IsVisible = false;
        }

        async void ItemSelected_Click(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (CambioItem)listView.SelectedItem;
            if (item == null)
                return;
            string divisaDa = item.DivisaDa;
            string divisaA = item.DivisaA;

            // A pair with an empty source or target currency code does not navigate.
            if (divisaDa == "" || divisaA == "")
                return;

            // The detail page is pushed first, then its model is initialized and then given the
            // two currencies, so the currencies are set after Inizializza finishes.
            await Navigation.PushAsync(App.DettaglioCambiPage);
            await App.DettaglioCambiViewModel.Inizializza();
            App.DettaglioCambiViewModel.InizializzaDivise(item.DivisaDa, item.DivisaA);
        }

        private void brdPreferitiAdd_Click(object sender, EventArgs e)
        {
            var button = (Image)sender;
            // The image's ClassId carries the string that the favourite commands receive.
            var item = button.ClassId;
            _model.AggiungiCambioPreferitoCommand.TryExecute(item);
        }

        private void brdPreferitiRemove_Click(object sender, EventArgs e)
        {
            var button = (Image)sender;
            var item = button.ClassId;
            _model.RimuoviCambioPreferitoCommand.TryExecute(item);
        }
    }
}

/*
 * Runs the portfolio screen on a slide-menu page, sharing the app-wide portfolio view model with
 * the page and its slide-out menu. The constructor wires these bindings and, when the global
 * banner flags allow it, adds an ad view whose type depends on Global.IsPlayServiceAvailable. Each
 * time the page appears it hides the menu, refreshes data the first time only, and shows or hides
 * the banner. Tap handlers pass the tapped item's Tag to view-model commands.
 */
using SlideOverKit;
using System;
using Xamarin.Forms;
using vStock.Common.Entities;
using vStock.Common;
using vStock.UserControls;
using vStock.ViewModels;
using vStock.ViewsPopUp;

namespace vStock.Views
{
    public partial class PortafoglioPage : MenuContainerPage
    {
        PortafoglioViewModel _model;

        public PortafoglioPage()
        {
            // The view model is registered before InitializeComponent so that XAML references to
            // this key can resolve, and only when absent because the resource dictionary rejects a
            // duplicate key.
            if (!Application.Current.Resources.ContainsKey("PortafoglioViewModel"))
            {
                Application.Current.Resources.Add("PortafoglioViewModel", App.PortafoglioViewModel);
            }

            InitializeComponent();

            _model = App.PortafoglioViewModel;
            // The shared view model keeps a back-reference to this page, so it talks to the most
            // recently constructed page.
            _model.View = this;
            BindingContext = _model;

            this.Appearing += PortafoglioPage_Appearing;

            menuPopUpTitolo = new PortafoglioView();

            SlideMenu = menuPopUpTitolo;

            SlideMenu.BindingContext = _model;
            menuPopUpTitolo.BindingContext = _model;

            // A banner is built only when it is not hidden for today and banners are enabled;
            // otherwise relBanner keeps the size set in the XAML.
            if (!Global.HideBannerForToday)
            {
                if (Global.ShowBanner)
                {
                    if (Global.IsPlayServiceAvailable)
                    {
                        ad1 = new CustomAdGMSView();
                    }
                    else
                    {
                        ad1 = new CustomAdHMSView();
                    }

                    relBanner.HeightRequest = Global.BannerSmallHeight;

                    // The cast requires each ICustomAdView implementation to be a Xamarin.Forms
                    // View.
                    relBanner.Children.Add((View)ad1);
                }

            }

        }

        ICustomAdView ad1;

        bool menuIsVisible;

        private void eliminaOperazione_Click(object sender, EventArgs e)
        {
            // The tapped image carries the operation in its Tag, so the cast throws if the
            // template puts anything else there.
            OperazioneEnt operazioneDaEliminare = (OperazioneEnt)((CustomImage)sender).Tag;

            _model.EliminaOperazioneCommand.TryExecute(operazioneDaEliminare);

        }

        bool firstAppearing = true;

        private void PortafoglioPage_Appearing(object sender, EventArgs e)
        {
            Global.FunzioneAttuale = FunzioneAttualeEnum.Portafoglio;

            Global.ControllaNavigationBack(this);

            RimuoviPopUpMenu();

            // Data is refreshed only on the first appearance; later returns to the page reuse what
            // the view model already holds.
            if (firstAppearing)
            {
                firstAppearing = false;

                _model.AggiornaDatiCommand.TryExecute();

            }

            // With an empty portfolio the banner area is hidden; otherwise Global.CheckForBanner
            // decides for this page.
            if (App.MainModel.TitoliPortafoglioList.Count > 0)
            {
                Global.CheckForBanner(this);
            }
            else
            {
                relBanner.IsVisible = false;
            }

        }

        PortafoglioView menuPopUpTitolo;

        public void ShowPopUpMenu()
        {
            ShowMenu();
        }

        public void RimuoviPopUpMenu()
        {
            HideMenu();

            menuIsVisible = false;
        }

        public void grdTitolo_Click(object sender, EventArgs e)
        {

            ICustomContentView customContentView = (ICustomContentView)sender;

            _model.StockContextMenuCommand.TryExecute((StockEnt)customContentView.Tag);

        }

        public void imgTitolo_Click(object sender, EventArgs e)
        {
            StockEnt titolo = (StockEnt)((ICustomContentView)sender).Tag;

            _model.DettaglioTitoloCommand.TryExecute(titolo);
        }

    }
}

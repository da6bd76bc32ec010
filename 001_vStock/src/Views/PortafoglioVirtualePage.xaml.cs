using System;
using SlideOverKit;
using vStock.Common;
using vStock.Common.Entities;
using vStock.UserControls;
using vStock.ViewModels;
using vStock.ViewsPopUp;

namespace vStock.Views
{
    /// <summary>
    /// The virtual portfolios: the picker with new, edit and delete; the chosen one's cash, value and
    /// performance with and without cash; its stocks and operations; the portfolio's slide menu.
    /// </summary>
    public partial class PortafoglioVirtualePage : MenuContainerPage
    {
        PortafoglioVirtualeViewModel _model;
        bool firstAppearing = true;

        public PortafoglioVirtualePage()
        {
            InitializeComponent();
            _model = App.PortafoglioVirtualeViewModel;
            _model.View = this;
            BindingContext = _model;
            SlideMenu = new PortafoglioView { BindingContext = _model };
            Appearing += PortafoglioVirtualePage_Appearing;
        }

        private void PortafoglioVirtualePage_Appearing(object sender, EventArgs e)
        {
            Global.FunzioneAttuale = FunzioneAttualeEnum.PortafoglioVirtuale;
            Global.ControllaNavigationBack(this);
            RimuoviPopUpMenu();
            _model.ShowDati();
            // The page opens on the first portfolio, whose choice starts the refresh.
            if (firstAppearing)
            {
                firstAppearing = false;
                _model.PortafogliVirtualiListIndex = 0;
            }
        }

        /// <summary>The charts of the chosen virtual portfolio, as the portfolio's Chart opens them.</summary>
        private async void grafico_Clicked(object sender, EventArgs e)
        {
            await App.GraficiPortafoglioViewModel.Inizializza();
            await Navigation.PushAsync(App.GraficoPortafoglioPage);
            await App.GraficiPortafoglioViewModel.Show(false);
        }

        public void ShowPopUpMenu()
        {
            ShowMenu();
        }

        public void RimuoviPopUpMenu()
        {
            HideMenu();
        }

        private void btnNuovo_Clicked(object sender, EventArgs e)
        {
            _model.NuovoPortafoglioVirtualeCommand.TryExecute();
        }

        private void btnModifica_Clicked(object sender, EventArgs e)
        {
            _model.ModificaPortafoglioVirtualeCommand.TryExecute();
        }

        private void btnElimina_Clicked(object sender, EventArgs e)
        {
            _model.EliminaPortafoglioVirtualeCommand.TryExecute();
        }

        private void eliminaOperazione_Click(object sender, EventArgs e)
        {
            _model.EliminaOperazioneCommand.TryExecute((OperazioneEnt)((ICustomContentView)sender).Tag);
        }

        public void grdTitolo_Click(object sender, EventArgs e)
        {
            _model.StockContextMenuCommand.TryExecute((StockEnt)((ICustomContentView)sender).Tag);
        }

        public void imgTitolo_Click(object sender, EventArgs e)
        {
            _model.DettaglioTitoloCommand.TryExecute((StockEnt)((ICustomContentView)sender).Tag);
        }
    }
}

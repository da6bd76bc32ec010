/*
 * Lets the user search for a stock and pick it for the portfolio, through a view model taken from
 * App rather than created here. The constructor registers the page as the model's View, binds to
 * it, marks the global current function and enables back navigation, then wires the search and
 * list handlers. Opening, closing and picking in the search panel toggle two visibility flags on
 * the model. Text changes run an asynchronous search unless the model has searching turned off. A
 * tapped stock is handed to the model.
 */
using System;
using Xamarin.Forms;
using vStock.Common;
using vStock.ViewModels;
using PCLStorage;
using FFImageLoading.Forms;
using SlideOverKit;
using vStock.Common.Entities;



namespace vStock.Views
{
	public partial class AggiungiPortafoglioPage : ContentPage
	{
        #region "Variabili private"
        private AggiungiAlPortafoglioViewModel model;
        #endregion
        #region "Costruttore"
        public AggiungiPortafoglioPage ()
		{
			InitializeComponent();
            model = App.AggiungiAlPortafoglioViewModel;
            // The page is registered on the model before it becomes the binding context, so the
            // model can reach this page from the start.
            model.View = this;
            this.BindingContext = model;

            // Global state is set on each construction, so it reflects the page most recently
            // created, not necessarily the one on screen.
            Global.ConsentiNavigationBack = true;
            Global.FunzioneAttuale = FunzioneAttualeEnum.AggiungiAPortafoglio;
            NavigationPage.SetHasBackButton(this, true);

            Appearing += AggiungiPortafoglioPage_Appearing;
            txtDescrizioneParziale.TextChanged += txtDescrizioneParziale_TextChanged;
            btnCloseRicerca.Click += BtnCloseRicerca_Click;
            btnOpenRicerca.Click += BtnOpenRicerca_Click;
            listView.ItemTapped+= ListView_ItemTapped1;
        }

        void AggiungiPortafoglioPage_Appearing(object sender, EventArgs e)
        {
            // Focusing on each Appearing puts the cursor straight in the search box.
            txtDescrizioneParziale.Focus();
        }
        #endregion
        #region "Gestione eventi di click"
        private void btnTitolo_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabTitolo();
        }

        private void btnCommissioni_Clicked(object sender, EventArgs e)
        {
            model.AbilitaTabCommissioni();
        }

        private void lblDescrTitolo_Click(object sender, EventArgs e)
        {
            model.CercaTitoloCommand.TryExecute();
        }

        private void CercaTitolo_Click(object sender, EventArgs e)
        {
            model.RicercaTitoliIsVisible = true;
            model.ElencoTitoliIsVisible = false;
            // Clearing the partial description resets the search each time the panel is opened.
            model.DescrizioneParziale = "";
            txtDescrizioneParziale.Focus();
        }

        async void txtDescrizioneParziale_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While CambioRicercaDisattivato is true, text edits are ignored and no search runs.
            if (!model.CambioRicercaDisattivato)
            {
                await model.AggiornaRicerca();
            }
        }

        void BtnCloseRicerca_Click(object sender, EventArgs e)
        {
            model.RicercaTitoliIsVisible = false;
            // Closing hides both the search panel and the results list, and discards the typed
            // text.
            model.ElencoTitoliIsVisible = false;
            model.DescrizioneParziale = "";
        }

        void BtnOpenRicerca_Click(object sender, EventArgs e)
        {
            model.RicercaTitoliIsVisible = true;
            model.ElencoTitoliIsVisible = false;
            model.DescrizioneParziale = "";
            txtDescrizioneParziale.Focus();
        }

        void ListView_ItemTapped1(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast directly, so list items must be StockEnt or this throws
            // InvalidCastException.
            model.TitoloScelto((StockEnt)e.Item);
            model.RicercaTitoliIsVisible = false;
            model.ElencoTitoliIsVisible = false;
        }
        #endregion
    }
}

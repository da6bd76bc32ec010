/*
 * Refreshing waits for the startup data and shows the enabled indices at once. It then asks the
 * quote service for their codes and prices them, reassigns the list so the binding redraws, and
 * stores every market entry. Picking a row opens its detail, and the settings command prepares its
 * view model before pushing its page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Views;

namespace vStock.ViewModels
{
    /// <summary>
    /// The market indices the user follows (the enabled entries of MainModel.MercatiAllList) with
    /// their last quote; the list is kept in Storage "Indexes" at each refresh.
    /// </summary>
    public class IndiciViewModel : BaseViewModel
    {
        public IndiciViewModel()
        {
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati);
            ImpostazioneIndiciCommand = new AsyncCommand(ImpostazioneIndici);
        }

        private IList<StockEnt> mercatiList = new List<StockEnt>();
        public IList<StockEnt> MercatiList
        {
            get { return mercatiList; }
            set { mercatiList = value; NotifyPropertyChanged("MercatiList"); }
        }

        /// <summary>A row chosen in the list opens the index's detail.</summary>
        public StockEnt IndiceSelezionato
        {
            // Always null, so no row stays selected and the same index can be picked again.
            get { return null; }
            set
            {
                if (value != null)
                    DettaglioTitoloCommand.TryExecute(value);
                NotifyPropertyChanged("IndiceSelezionato");
            }
        }

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        public override async Task AggiornaDati_run()
        {
            await AttendiInfoIniziali(View);
            // ToList copies references, not entries, so the markets stored below are these same
            // objects.
            var mercati = App.MainModel.MercatiAllList.Where(m => m.IsEnabled).ToList();
            MercatiList = mercati;
            var stockService = new StockServices(tipoRichiesta.indici.ToString());
            stockService.StockProgressEvent += StockService_StockProgressEvent;
            try
            {
                await AggiornaPrezzi(await stockService.GetStockQuote(mercati.Select(m => m.Codice).ToList()), mercati);
            }
            catch (Exception)
            {
                // Without the service the indices keep their last prices.
            }
            // Reached after a failed request too, since the catch swallows it.
            stockService.StockProgressEvent -= StockService_StockProgressEvent;
            // A new list instance makes the setter's notification redraw the rows with their new
            // prices.
            MercatiList = mercati.ToList();
            await App.Storage.PersistIndexesWatch(App.MainModel.MercatiAllList);
            RemovePriceChanged();
        }

        public AsyncCommand ImpostazioneIndiciCommand { get; private set; }
        private async Task ImpostazioneIndici()
        {
            // Initialized before the push, so the page opens on loaded settings.
            await App.ImpostazioneIndiciViewModel.Inizializza();
            await View.Navigation.PushAsync(new ImpostazioneIndiciPage());
        }
    }
}

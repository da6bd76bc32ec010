/*
 * Keeps the watch list in App.MainModel.TitoliWatchList and saves it to Storage after each change.
 * Adding and removing replace that list with a new one rather than changing it in place. ShowDati
 * then raises the change notifications for the page's bindings. A refresh asks the stock service
 * for quotes on every code in one call, applies them with AggiornaPrezzi, saves the list and
 * redraws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>The watch list: stocks followed with their last price and change, kept in Storage "TitoliWatch".</summary>
    public class TitoliWatchViewModel : BaseViewModel
    {
        public TitoliWatchViewModel()
        {
            // Refresh is allowed only while the list has at least one stock; ShowDati re-raises
            // CanExecute because adding or removing can change that.
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati, () => App.MainModel.TitoliWatchList.Count > 0);
            AggiungiTitoloCommand = new AsyncCommand(AggiungiTitolo);
            EliminaTitoloCommand = new AsyncCommand<StockEnt>(EliminaTitolo);
        }

        public override ContentPage View { get; set; }

        public IList<StockEnt> TitoliWatchList
        {
            // A new list on each read, so a notification for TitoliWatchList makes the bound list
            // show the current contents.
            get { return App.MainModel.TitoliWatchList.ToList(); }
        }

        public bool NessunTitoloIsVisible
        {
            get { return App.MainModel.TitoliWatchList.Count == 0; }
        }

        public override void ShowDati()
        {
            NotifyPropertyChanged("TitoliWatchList");
            NotifyPropertyChanged("NessunTitoloIsVisible");
            AggiornaDatiCommand.RaiseCanExecuteChanged();
        }

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        public override async Task AggiornaDati_run()
        {
            // The list taken here is the one whose prices are updated, then persisted and shown;
            // an empty list returns before any service call.
            var titoli = App.MainModel.TitoliWatchList;
            if (titoli.Count == 0)
                return;
            IStockService stockService = new StockServices("watch list stock");
            // The progress handler is attached only around the quote request.
            stockService.StockProgressEvent += StockService_StockProgressEvent;
            var quotazioni = await stockService.GetStockQuote(titoli.Select(t => t.Codice).ToList());
            stockService.StockProgressEvent -= StockService_StockProgressEvent;
            await AggiornaPrezzi(quotazioni, titoli);
            await App.Storage.PersistTitoliWatch(titoli);
            ShowDati();
            RemovePriceChanged();
        }

        public AsyncCommand AggiungiTitoloCommand { get; private set; }
        private async Task AggiungiTitolo()
        {
            // Inizializza clears the text, results and choice of the last search. TipoRicerca then
            // sends the chosen stock back to TitoloScelto here.
            await App.RicercaTitoloViewModel.Inizializza();
            App.RicercaTitoloViewModel.TipoRicerca = RicercaTitoloViewModel.TipoRicercaEnum.TitoliWatch;
            await View.Navigation.PushAsync(App.RicercaTitoloPage);
        }

        /// <summary>Adds the stock chosen elsewhere (search, best and worst), once, and refreshes.</summary>
        public void TitoloScelto(StockEnt titolo)
        {
            // A stock whose Codice is already listed is ignored, so adding it twice leaves one
            // entry.
            if (App.MainModel.TitoliWatchList.Any(t => t.Codice == titolo.Codice))
                return;
            App.MainModel.TitoliWatchList = App.MainModel.TitoliWatchList.Concat(new[] { titolo }).ToList();
            App.Storage.PersistTitoliWatch(App.MainModel.TitoliWatchList);
            ShowDati();
            // The list now has at least one stock, so the command can run and quotes the new stock
            // along with the rest.
            AggiornaDatiCommand.TryExecute();
        }

        public AsyncCommand<StockEnt> EliminaTitoloCommand { get; private set; }
        private async Task EliminaTitolo(StockEnt titolo)
        {
            // Every entry with the stock's Codice goes, not only the tapped object.
            App.MainModel.TitoliWatchList = App.MainModel.TitoliWatchList.Where(t => t.Codice != titolo.Codice).ToList();
            await App.Storage.PersistTitoliWatch(App.MainModel.TitoliWatchList);
            App.MainModel.RimuoviTitoliPushNonInEssere();
            ShowDati();
        }
    }
}

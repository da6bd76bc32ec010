using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// Base of the view models of stock lists: the refresh, the prices applied to the stocks, the
    /// progress of the download and the stock detail.
    /// </summary>
    public class BaseViewModel : BaseModel
    {
        public BaseViewModel()
        {
            DettaglioTitoloCommand = new AsyncCommand<StockEnt>(DettaglioTitolo, t => t != null);
        }

        public virtual Task AggiornaDati_run()
        {
            return Task.CompletedTask;
        }

        public virtual void ShowDati()
        {
        }

        /// <summary>The refresh, busy while it runs.</summary>
        protected async Task AggiornaDati()
        {
            BusyRunning = true;
            try
            {
                await AggiornaDati_run();
            }
            finally
            {
                BusyRunning = false;
            }
        }

        /// <summary>Puts each quote's price and change on the stocks of the same code; a changed price marks the stock "S".</summary>
        public Task AggiornaPrezzi(IList<StockValues> quotazioni, IList<StockEnt> titoli)
        {
            foreach (var quotazione in quotazioni.Where(q => q != null && q.Symbol != null))
            {
                foreach (var titolo in titoli.Where(t => t.Codice.ToLower() == quotazione.Symbol.ToLower()))
                {
                    if (titolo.Valore != quotazione.LastPrice)
                        titolo.ValoreCambiato = "S";
                    titolo.Valore = quotazione.LastPrice;
                    titolo.Percentuale = quotazione.GainLossPerc;
                    titolo.TipoVariazione = quotazione.TipoGainLoss;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>After a moment, the stocks no longer show their price as just changed.</summary>
        public void RemovePriceChanged()
        {
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                var main = App.MainModel;
                foreach (var titolo in main.MercatiAllList.Concat(main.TitoliWatchList).Concat(main.TitoliPortafoglioList).Concat(main.TitoliPVList))
                    titolo.ValoreCambiato = "";
                return false;
            });
        }

        private string percentualeCaricamento = "";
        public string PercentualeCaricamento
        {
            get { return percentualeCaricamento; }
            set { percentualeCaricamento = value; NotifyPropertyChanged("PercentualeCaricamento"); }
        }

        public void StockService_StockProgressEvent(object source, StockProgressEventArgs e)
        {
            PercentualeCaricamento = e.NumeroTotale > 0 ? (e.Counter * 100 / e.NumeroTotale) + "%" : "";
        }

        /// <summary>The reference currency, into which the values are converted.</summary>
        public string CambioRiferimento
        {
            get { return Global.ImpostazioniApp.DivisaDiRiferimento; }
        }

        public AsyncCommand<StockEnt> DettaglioTitoloCommand { get; private set; }
        /// <summary>Opens the stock's detail over the page shown.</summary>
        private Task DettaglioTitolo(StockEnt titolo)
        {
            var page = new Views.DettaglioTitoloPage();
            App.DettaglioTitoloViewModel.Inizializza(titolo);
            return View.Navigation.PushAsync(page);
        }
    }
}

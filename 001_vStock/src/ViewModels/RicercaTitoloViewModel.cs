using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Common.Services;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// Search of a stock by part of its name; the stock chosen goes back to whoever asked for it,
    /// as TipoRicerca says.
    /// </summary>
    public class RicercaTitoloViewModel : BaseModel
    {
        public enum TipoRicercaEnum { TitoliWatch, GraficoPatrimonio }

        public RicercaTitoloViewModel()
        {
            AggiungiTitoloCommand = new AsyncCommand(AggiungiTitolo, () => TitoloScelto != null);
        }

        public override ContentPage View { get; set; }

        public TipoRicercaEnum TipoRicerca { get; set; }

        public StockEnt TitoloScelto { get; set; }

        public override Task Inizializza()
        {
            TipoRicerca = TipoRicercaEnum.TitoliWatch;
            TitoloScelto = null;
            DescrizioneParziale = "";
            TitoliList = new List<StockEnt>();
            return Task.CompletedTask;
        }

        private string descrizioneParziale = "";
        public string DescrizioneParziale
        {
            get { return descrizioneParziale; }
            set { descrizioneParziale = value; NotifyPropertyChanged("DescrizioneParziale"); }
        }

        private IList<StockEnt> titoliList = new List<StockEnt>();
        public IList<StockEnt> TitoliList
        {
            get { return titoliList; }
            set { titoliList = value; NotifyPropertyChanged("TitoliList"); }
        }

        /// <summary>The stocks whose name holds the text typed; no text, no search.</summary>
        public async Task AggiornaRicerca()
        {
            // The text changes before the binding brings it here.
            await Task.Yield();
            string testo = DescrizioneParziale?.Trim();
            var trovati = await Cerca(this, testo);
            if (testo == DescrizioneParziale?.Trim())
                TitoliList = trovati;
        }

        /// <summary>The stocks whose name holds the text, busy while searched; no text, no search.</summary>
        public static async Task<IList<StockEnt>> Cerca(BaseModel model, string testo)
        {
            if (string.IsNullOrEmpty(testo))
                return new List<StockEnt>();
            model.BusyRunning = true;
            var trovati = await new StockServices("elenco titoli").ListStockByDescr(testo);
            model.BusyRunning = false;
            return trovati.ToList();
        }

        public AsyncCommand AggiungiTitoloCommand { get; private set; }
        private async Task AggiungiTitolo()
        {
            switch (TipoRicerca)
            {
                case TipoRicercaEnum.TitoliWatch:
                    App.TitoliWatchViewModel.TitoloScelto(TitoloScelto);
                    break;
                case TipoRicercaEnum.GraficoPatrimonio:
                    App.GraficiPortafoglioViewModel.TitoloScelto(TitoloScelto);
                    break;
            }
            await View.Navigation.PopAsync();
        }
    }
}

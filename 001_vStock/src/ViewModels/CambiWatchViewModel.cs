using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Services;
using vStock.ViewModels.Base;

namespace vStock.ViewModels
{
    /// <summary>
    /// The currencies page: the rates from the reference currency of the pairs DiviseEnt gives,
    /// the favourites first, and the refresh that keeps MainModel.CambiWatchList.
    /// </summary>
    public class CambiWatchViewModel : BaseViewModel
    {
        public CambiWatchViewModel()
        {
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati);
            AggiungiCambioPreferitoCommand = new AsyncCommand<string>(AggiungiCambioPreferito);
            RimuoviCambioPreferitoCommand = new AsyncCommand<string>(RimuoviCambioPreferito);
        }

        private ObservableCollection<CambioItem> cambiList;
        public ObservableCollection<CambioItem> CambiList
        {
            get { return cambiList; }
            set { cambiList = value; NotifyPropertyChanged("CambiList"); }
        }

        /// <summary>The favourite pairs (their codes), kept in the settings as "cambipreferiti".</summary>
        public List<string> CambiPreferiti
        {
            get { return CrossSettings.Current.GetValueOrDefault("cambipreferiti", "").Split(',').Where(c => c != "").ToList(); }
            set { CrossSettings.Current.AddOrUpdateValue("cambipreferiti", string.Join(",", value)); }
        }

        /// <summary>Builds the rows from the pairs, with the last rates known; favourites first.</summary>
        public void CreaCambiWatch()
        {
            var preferiti = CambiPreferiti;
            CambiList = new ObservableCollection<CambioItem>(Global.DiviseListEnt.GetDivise.Where(d => !d.DivisaDiRiferimento)
                .Select(d => new CambioItem
                {
                    Codice = d.Key,
                    DivisaDa = d.DivisaDa,
                    DivisaA = d.DivisaA,
                    Descrizione = d.Description,
                    Valore = App.MainModel.CambiWatchList.FirstOrDefault(c => c.DivisaA == d.DivisaA)?.Valore,
                    Preferito = preferiti.Contains(d.Key)
                })
                .OrderBy(c => c.NonPreferito));
        }

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        /// <summary>
        /// Reads the current rates from the reference currency into MainModel.CambiWatchList, kept
        /// in Storage ("CambiWatch"), then the rows; on an error the rates stay as they were.
        /// </summary>
        public override async Task AggiornaDati_run()
        {
            var cambi = await new StockServices("cambi").GetCambiAttuali(CambioRiferimento, Global.DiviseListEnt.GetDiviseGestite);
            if (cambi != null)
            {
                App.MainModel.CambiWatchList = cambi;
                await App.Storage.SalvaDatiInLocale("CambiWatch", cambi);
            }
            CreaCambiWatch();
        }

        public AsyncCommand<string> AggiungiCambioPreferitoCommand { get; private set; }
        private Task AggiungiCambioPreferito(string codice)
        {
            CambiPreferiti = CambiPreferiti.Where(c => c != codice).Concat(new[] { codice }).ToList();
            CreaCambiWatch();
            return Task.CompletedTask;
        }

        public AsyncCommand<string> RimuoviCambioPreferitoCommand { get; private set; }
        private Task RimuoviCambioPreferito(string codice)
        {
            CambiPreferiti = CambiPreferiti.Where(c => c != codice).ToList();
            CreaCambiWatch();
            return Task.CompletedTask;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Resx;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// The performance of the real portfolio and of each virtual one, computed from their stocks
    /// as the portfolio pages do, after their quotes are refreshed by those pages' own view models.
    /// </summary>
    public class PerformanceViewModel : BaseViewModel
    {
        public override ContentPage View { get; set; }

        public override async Task Inizializza()
        {
            await AttendiInfoIniziali(View);
            // The figures as last saved first, then at the current prices.
            ShowDati();
            await AggiornaDati();
        }

        public override async Task AggiornaDati_run()
        {
            await App.PortafoglioViewModel.AggiornaDati_run();
            // The virtual portfolios' refresh quotes the stocks of the current portfolio: each one
            // is made current in turn, then the one shown before is put back.
            var pvModel = App.PortafoglioVirtualeViewModel;
            var corrente = pvModel.CurrentPortafoglioVirtuale;
            foreach (var pv in PortafogliVirtuali)
            {
                pvModel.CurrentPortafoglioVirtuale = pv;
                if (pvModel.TitoliPVList.Count > 0)
                    await pvModel.AggiornaDati_run();
            }
            pvModel.CurrentPortafoglioVirtuale = corrente;
            ShowDati();
        }

        /// <summary>The user's virtual portfolios, without the placeholder (Id 0) shown when there is none.</summary>
        IEnumerable<PortafoglioVirtuale> PortafogliVirtuali
        {
            get { return App.MainModel.PortafogliVirtualiList.Where(p => p.Id != 0).ToList(); }
        }

        public override void ShowDati()
        {
            var portafogli = new List<PortafoglioItem> { Calcola(AppResources.tuoportafoglio, App.MainModel.TitoliPortafoglioList, null) };
            foreach (var pv in PortafogliVirtuali)
            {
                var item = Calcola(pv.Codice, App.MainModel.TitoliPVList.Where(t => t.PortafoglioVirtuale == pv.Id).ToList(), pv.Liquidita);
                item.Id = pv.Id;
                item.Virtuale = true;
                portafogli.Add(item);
            }
            var selezionato = PortafoglioSelezionato;
            PortafogliList = portafogli;
            PortafoglioSelezionato = portafogli.FirstOrDefault(p => selezionato != null && p.Virtuale == selezionato.Virtuale && p.Id == selezionato.Id) ?? portafogli[0];
            NotifyPropertyChanged(nameof(PortafogliList));
        }

        /// <summary>
        /// The totals by Global.CalcolPlusMinusPF; with cash, the gain over the amount paid plus
        /// the cash, as on the virtual portfolio page.
        /// </summary>
        static PortafoglioItem Calcola(string descrizione, IList<StockEnt> titoli, decimal? liquidita)
        {
            decimal plusMinus = 0, plusMinusPerc = 0, controvaloreStorico = 0, controvaloreAttuale = 0, valoreTotale = 0;
            Global.CalcolPlusMinusPF(titoli, ref plusMinus, ref plusMinusPerc, ref controvaloreStorico, ref controvaloreAttuale, ref valoreTotale);
            var investito = controvaloreStorico + liquidita;
            return new PortafoglioItem
            {
                Descrizione = descrizione,
                Titoli = titoli,
                ControvaloreStorico = controvaloreStorico,
                ControvaloreAttuale = controvaloreAttuale,
                PlusMinus = plusMinus,
                PlusMinusPerc = plusMinusPerc,
                Liquidita = liquidita,
                PerformanceConLiquiditaPerc = investito == 0 ? 0 : plusMinus / investito * 100
            };
        }

        public IList<PortafoglioItem> PortafogliList { get; private set; } = new List<PortafoglioItem>();

        private PortafoglioItem portafoglioSelezionato;
        /// <summary>The portfolio whose figures are shown under the list.</summary>
        public PortafoglioItem PortafoglioSelezionato
        {
            get { return portafoglioSelezionato; }
            set { portafoglioSelezionato = value; NotifyPropertyChanged(nameof(PortafoglioSelezionato)); }
        }

        public void CambiaPortafoglio(PortafoglioItem portafoglioItem)
        {
            PortafoglioSelezionato = portafoglioItem;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Resx;

namespace vStock.ViewModels
{
    /// <summary>
    /// View model of the BTP-Bund spread: the Italian and German yields of the chosen period
    /// (3 or 10 years, as the cloud's "3anni" and "10anni") from the latest cloud row, their spread,
    /// and the intraday spread read from the page the settings name.
    /// </summary>
    public class BtpBundViewModel : BaseModel
    {
        private SpreadEnt spreadItalia;
        private SpreadEnt spreadGermania;
        private SpreadEnt periodoSelezionato;
        private IntradaySpreadEnt intraday = new IntradaySpreadEnt();

        public BtpBundViewModel()
        {
            CambiaPeriodoSpreadCommand = new AsyncCommand<string>(CambiaPeriodoSpread);
        }

        /// <summary>Reads the latest cloud row and shows the 10-year period.</summary>
        public override async Task Inizializza()
        {
            await AttendiInfoIniziali(View);
            BusyRunning = true;
            var spread = await Global.CloudService.LetturaSpreadBtpBund();
            spreadItalia = spread["it"];
            spreadGermania = spread["de"];
            string link = Global.GlobalSettings.ChartsSettingsList.BaseUrl;
            PeriodiList = new List<SpreadEnt>
            {
                new SpreadEnt { Codice = "10anni", Descrizione = AppResources.spread_10anni, Link = link },
                new SpreadEnt { Codice = "3anni", Descrizione = AppResources.spread_3anni, Link = link },
            };
            NotifyPropertyChanged("PeriodiList");
            NotifyPropertyChanged("DataSpread");
            await CambiaPeriodoSpread("10anni");
            BusyRunning = false;
        }

        public List<SpreadEnt> PeriodiList { get; private set; }

        public SpreadEnt PeriodoSelezionato
        {
            get { return periodoSelezionato; }
            set
            {
                periodoSelezionato = value;
                NotifyPropertyChanged("PeriodoSelezionato");
                NotifyPropertyChanged("RendimentoItalia");
                NotifyPropertyChanged("RendimentoGermania");
                NotifyPropertyChanged("SpreadPeriodo");
            }
        }

        bool TreAnni => periodoSelezionato?.Codice == "3anni";

        public System.DateTime? DataSpread => spreadItalia?.Data;

        // ParseService keeps the Italian yields in Titolo3Anni/Titolo10Anni and the German ones in
        // Valore3Anni/Valore10Anni.
        public decimal? RendimentoItalia => spreadItalia == null ? (decimal?)null : TreAnni ? spreadItalia.Titolo3Anni : spreadItalia.Titolo10Anni;

        public decimal? RendimentoGermania => spreadGermania == null ? (decimal?)null : TreAnni ? spreadGermania.Valore3Anni : spreadGermania.Valore10Anni;

        /// <summary>The cloud's spread is the 10-year one; the 3-year one is the yields' difference in basis points.</summary>
        public decimal? SpreadPeriodo => spreadItalia == null ? (decimal?)null : TreAnni ? (spreadItalia.Titolo3Anni - spreadGermania.Valore3Anni) * 100 : spreadItalia.Spread;

        public IntradaySpreadEnt Intraday
        {
            get { return intraday; }
            set { intraday = value; NotifyPropertyChanged("Intraday"); }
        }

        public AsyncCommand<string> CambiaPeriodoSpreadCommand { get; private set; }

        /// <summary>Shows the period of the given code and reads the intraday spread from its page.</summary>
        async Task CambiaPeriodoSpread(string codice)
        {
            PeriodoSelezionato = PeriodiList.FirstOrDefault(p => p.Codice == codice) ?? PeriodiList[0];
            IStockService stkService = new StockServices("spread");
            Intraday = await stkService.GetIntradaySpreadValue(PeriodoSelezionato);
        }
    }
}

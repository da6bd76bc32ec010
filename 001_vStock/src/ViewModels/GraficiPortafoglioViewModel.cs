/*
 * Builds the data behind the portfolio charts: the current holdings split by security and by
 * currency, a day-by-day net-worth series with an optional comparison security, and a table
 * comparing current holdings with the last saved daily snapshot. Show is the entry point. It loads
 * saved snapshots, takes either the real portfolio or the selected virtual one, sorts its holdings
 * by current value, builds the breakdowns and the day comparison, and picks the first tab. For the
 * real portfolio it then saves today's snapshot. The net-worth tab loads its data from the cloud
 * service only when opened. Changing the period, choosing a comparison security or removing it
 * rebuilds that series from shared state: the cached net-worth list, the comparison list, its base
 * price and the period index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Resx;
using vStock.Views;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// View model for the chart pages; every list the views bind to is replaced as a whole and then
    /// announced through NotifyPropertyChanged, never edited in place after the notification.
    /// </summary>
    public class GraficiPortafoglioViewModel : BaseModel
    {
        /// <summary>
        /// Saved daily snapshots, one inner list per day. SalvaDayStock and VisualizzaDayStock both
        /// treat the date of an inner list's first entry as the date of the whole list.
        /// </summary>
        IList<IList<DayStockEnt>> titoliDayStocks;

        /// <summary>
        /// Only the two commands are created here; holdings, totals and chart lists stay null until
        /// Show has run.
        /// </summary>
        public GraficiPortafoglioViewModel()
        {
            CercaTitoloCommand = new AsyncCommand(CercaTitolo);
            RimuoviTitoloConfrontoCommand = new AsyncCommand(RimuoviTitoloConfronto);
        }

        /// <summary>
        /// Must run before any chart is shown, since every builder reads the sorted holdings and
        /// totals set here. BusyRunning is set at the start and cleared at the end, but an
        /// exception thrown by the snapshot load or save is not caught here and skips the reset.
        /// </summary>
        public async Task Show(bool portafoglioReale)
        {
            BusyRunning = true;
            // The empty list goes to the loader and is replaced by whatever the loader returns.
            titoliDayStocks = new List<IList<DayStockEnt>>();
            titoliDayStocks = await App.Storage.LoadTitoliDayStockPF(titoliDayStocks);

            PortafoglioReale = portafoglioReale;
            // A real portfolio copies its total value, gain and percentage from the portfolio view
            // model, so those figures must already be computed there.
            if (_portafoglioReale)
            {
                _titoliList = App.MainModel.TitoliPortafoglioList; 
                ValorePortafoglio = App.PortafoglioViewModel.ValoreTotalePF;
                PlusMinusPerc = App.PortafoglioViewModel.PerformancePF;
                PlusMinusAssoluto = App.PortafoglioViewModel.PlusMinusPF;
                Header = AppResources.menu_portafoglio;
            }
            else
            {
                // A virtual portfolio takes its value, gain and header from the selected virtual
                // portfolio.
                PortafoglioVirtuale pf = App.PortafoglioVirtualeViewModel.PortafogliVirtualiList[App.PortafoglioVirtualeViewModel.PortafogliVirtualiListIndex];
                _titoliList = App.PortafoglioVirtualeViewModel.TitoliPVList;
                ValorePortafoglio = pf.Controvalore ?? 0;
                PlusMinusPerc = pf.PerformancePerc ?? 0;
                PlusMinusAssoluto = pf.Performance ?? 0;
                Header = pf.Codice;
            }
            // Descending order puts the largest holdings first, so the ten largest get their own
            // slices. The default comparer ranks a null current value below any number, so
            // holdings with no value sort last.
            _titoliSort = _titoliList.OrderByDescending(tit => tit.ControvaloreAttuale).ToList();

            // Placeholder comparison security. Its empty Codice is the "nothing chosen" marker
            // checked by LetturaTitoloConfronto and CreaGraficoPatrimonio, so no history is
            // fetched for it. Its description is the label shown in the picker.
            _titoloConfronto = new StockEnt();
            _titoloConfronto.Codice = "";
            _titoloConfronto.Descrizione = AppResources.titoloconfronto;

            // An exception from any builder or from the tab choice is logged, and the remaining
            // steps in this block are skipped. The snapshot save below still runs for a real
            // portfolio.
            try
            {
                VisualizzaPerTitolo();
                VisualizzaPerDivisa();
                VisualizzaDayStock();
                // Opens the net-worth tab directly, with the one-month period, only when
                // background calculation is on, AccediAbilitato is false and the portfolio is
                // real. AbilitaTabPatrimonio is async void, so Show goes on to save the snapshot
                // while the cloud data loads.
                if (Global.ImpostazioniApp.CalcoloPtfBackground
                    && !this.AccediAbilitato
                    && _portafoglioReale)
                {
                    this._periodiConfrontoIndex = 1;
                    AbilitaTabPatrimonio();
                }
                else
                {
                    AbilitaTabPerTitolo();
                    // Rebuilds the by-security slices a second time, which raises
                    // SezioniGraficoTitoli again after that tab has become visible.
                    VisualizzaPerTitolo();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Personalstock - charts: " + ex.ToString());
            }
            // Only the real portfolio's snapshot is persisted; showing a virtual portfolio leaves
            // the stored snapshots unchanged.
            if (_portafoglioReale)
            {
                await SalvaDayStock();
            }
            BusyRunning = false;
        }

        /// <summary>
        /// Keeps today's snapshot of the portfolio first and the latest earlier one after it, the
        /// order VisualizzaDayStock reads them in.
        /// </summary>
        private async Task SalvaDayStock()
        {
            // Only holdings with a current value are saved. A missing quantity or price becomes 0
            // and a missing exchange rate becomes 1. The date is today with no time part, so
            // saving twice on one day produces the same date.
            IList<DayStockEnt> oggi = App.MainModel.TitoliPortafoglioList.Where(t => t.ControvaloreAttuale.HasValue)
                .Select(t => new DayStockEnt { Data = DateTime.Now.Date, Codice = t.Codice, Descrizione = t.Descrizione, Controvalore = t.ControvaloreAttuale.Value, Quantita = t.QuantitaTot ?? 0, Prezzo = (double)(t.Valore ?? 0), Cambio = (double)(t.ValoreCambio ?? 1) })
                .ToList();
            // With no valued holdings the method returns early and nothing is written.
            if (oggi.Count == 0)
            {
                return;
            }
            IList<IList<DayStockEnt>> elenco = new List<IList<DayStockEnt>>() { oggi };
            // The first loaded list dated before today becomes the previous snapshot, which skips
            // a list already saved today. For example, stored [today, yesterday] gives [new today,
            // yesterday], and stored [yesterday] on the first save of a day gives [today,
            // yesterday]. At most two lists are passed on.
            IList<DayStockEnt> precedente = titoliDayStocks.FirstOrDefault(d => d.Count > 0 && d.ElementAt(0).Data.Date.CompareTo(DateTime.Now.Date) < 0);
            if (precedente != null)
            {
                elenco.Add(precedente);
            }
            await App.Storage.PersistTitoliDayStockPF(elenco);
        }

        public GraficoPatrimonioPage GraficoPatrimonioPage { get; set; }
        public GraficoDayStockPage GraficoDayStockPage { get; set; }
        public GraficoPerTitoloPage GraficoPerTitoloPage { get; set; }
        public GraficoPerDivisaPage GraficoPerDivisaPage { get; set; }

        /// <summary>
        /// The cloud net-worth list is fetched only while the cached patrimonioList is null or
        /// empty; after that every call reuses it. forzaAggiornamento re-reads the comparison
        /// security's history for the current period. Every path ends with BusyRunning false.
        /// </summary>
        private async Task VisualizzaPatrimonio(bool forzaAggiornamento)
        {
            if (patrimonioList == null || patrimonioList.Count() == 0)
            {
                patrimonioList = await Global.CloudService.ElencoPatrimoni(Global.ImpostazioniApp.UserId);
            }
            // Nothing came back from the cloud, so the trend chart is hidden and the method stops.
            if (patrimonioList == null || patrimonioList.Count == 0)
            {
                GraficoAndamentoVisible = false;
                BusyRunning = false;
                return;
            }

            // The chart is shown only when at least one entry is dated before today, because the
            // series built by CreaGraficoPatrimonio ends yesterday.
            if (patrimonioList.Where(pt => pt.Data.Date.CompareTo(DateTime.Now.Date) < 0).Count() > 0)
            {

                GraficoAndamentoVisible = true;
                // _titoloConfronto is null after the comparison has been removed; in that case the
                // history is not re-read and the old comparison list is kept.
                if (_titoloConfronto != null
                    && forzaAggiornamento)
                {
                    await LetturaTitoloConfronto();
                }
                CreaGraficoPatrimonio();
            }
            else
            {
                GraficoAndamentoVisible = false;
            }
            BusyRunning = false;
        }

        /// <summary>
        /// Each slice's percentage is its value × 100 / ValorePortafoglio; for example 2,500 of
        /// 10,000 gives 25. Once ten slices exist, every later holding is summed into one "others"
        /// slice. With 13 holdings that makes ten slices plus one slice holding the three smallest.
        /// A zero ValorePortafoglio throws DivideByZeroException for any holding with a value, and
        /// Show catches it.
        /// </summary>
        private void VisualizzaPerTitolo()
        {
            int percentualeTot = 100;
            decimal totaleAltri;

            totaleAltri = 0;
            ///  TITOLI
            _sezioniGraficoTitoli = new List<CodiceDescr>();
            if (_titoliSort.Count() > 0)
            {
                CodiceDescr codice;
                foreach (StockEnt titolo in _titoliSort)
                {
                    codice = new CodiceDescr() { Codice = titolo.Codice, Descrizione = titolo.Descrizione, Valore = titolo.ControvaloreAttuale };
                    codice.Percentuale = (titolo.ControvaloreAttuale * percentualeTot) / ValorePortafoglio;
                    // Count > 9 means the list already holds ten slices. Holdings reaching this
                    // branch must have a current value, because Valore.Value is read.
                    if (_sezioniGraficoTitoli.Count > 9)
                    {
                        totaleAltri += codice.Valore.Value;
                    }
                    else
                    {
                        _sezioniGraficoTitoli.Add(codice);
                    }
                }
            }
            // The "others" slice is added only when its sum is positive.
            if (totaleAltri > 0)
            {
                CodiceDescr cod = new CodiceDescr()
                {
                    Codice = AppResources.altri,
                    Descrizione = AppResources.altri,
                    Valore = totaleAltri,
                    Percentuale = (totaleAltri * percentualeTot) / ValorePortafoglio
                };
                _sezioniGraficoTitoli.Add(cod);
            }
            // The backing field was replaced directly, so the change is announced here.
            NotifyPropertyChanged("SezioniGraficoTitoli");
        }

        /// <summary>
        /// Groups holdings by their Divisa code, keeping a running sum and a percentage for each
        /// currency. The cap counts currency slices, not holdings. Once ten currencies have slices,
        /// every later holding goes to "others", even one whose currency already has a slice.
        /// </summary>
        private void VisualizzaPerDivisa()
        {
            int percentualeTot = 100;
            decimal totaleAltri;

            totaleAltri = 0;
            //  DIVISE
            _sezioniGraficoPerDivisa = new List<CodiceDescr>();
            CodiceDescr c = null;
            if (_titoliSort.Count() > 0)
            {
                foreach (StockEnt titolo in _titoliSort)
                {
                    if (_sezioniGraficoPerDivisa.Count > 9)
                    {
                        totaleAltri += titolo.ControvaloreAttuale.Value;
                    }
                    else
                    {
                        c = null;
                        // Linear, case-sensitive search for an existing slice with the same
                        // currency code.
                        foreach (CodiceDescr cod in _sezioniGraficoPerDivisa)
                        {
                            if (cod.Codice == titolo.Divisa)
                            {
                                c = cod;
                                break;
                            }
                        }
                        if (c == null)
                        {
                                c = new CodiceDescr()
                                {
                                    Codice = titolo.Divisa,
                                    Descrizione = titolo.Divisa,
                                    Valore = titolo.ControvaloreAttuale,
                                    Percentuale = (titolo.ControvaloreAttuale * percentualeTot) / ValorePortafoglio,
                                };
                                _sezioniGraficoPerDivisa.Add(c);
                        }
                        else
                        {
                            c.Valore += titolo.ControvaloreAttuale;
                            // The percentage is recomputed from the running sum. For example, EUR
                            // 3,000 and then EUR 2,000 out of 10,000 gives 30 and then 50.
                            c.Percentuale = (c.Valore * percentualeTot) / ValorePortafoglio;
                        }
                    }
                }
            }
            if (totaleAltri > 0)
            {
                c = new CodiceDescr()
                {
                    Codice = AppResources.altri,
                    Descrizione = AppResources.altri,
                    Valore = totaleAltri,
                    Percentuale = (totaleAltri * percentualeTot) / ValorePortafoglio
                };
                _sezioniGraficoPerDivisa.Add(c);
            }
            NotifyPropertyChanged("SezioniGraficoPerDivisa");
        }

        /// <summary>
        /// Net-worth entries from the cloud service, cached for the life of this view model.
        /// </summary>
        IList<PatrimonioEnt> patrimonioList { get; set; }

        /// <summary>
        /// Index into PeriodiConfrontoList: 0 = 5 days, 1 = one month, 2 = three months, 3 = six
        /// months, 4 = one year. CreaGraficoPatrimonio and PrezziStoricoDaCloud map it to a span
        /// with their own switches, and LetturaTitoloConfronto reads the day count from the list,
        /// so all three must stay in step.
        /// </summary>
        private int _periodiConfrontoIndex = 1;

        /// <summary>
        /// Show assigns the backing field directly, so it raises no TitoliList notification.
        /// </summary>
        private IList<StockEnt> _titoliList;
        public IList<StockEnt> TitoliList
        {
            get => _titoliList;
            set
            {
                _titoliList = value;
                NotifyPropertyChanged("TitoliList");
            }
        }

        private List<StockEnt> _titoliSort;
        public List<StockEnt> TitoliSort
        {
            get => _titoliSort;
            set
            {
                _titoliSort = value;
                NotifyPropertyChanged("TitoliSort");
            }
        }

        /// <summary>
        /// The divisor for every slice percentage in both breakdowns.
        /// </summary>
        private decimal _valorePortafoglio;
        public decimal ValorePortafoglio
        {
            get => _valorePortafoglio;
            set
            {
                _valorePortafoglio = value;
                NotifyPropertyChanged("ValorePortafoglio");
            }
        }

        private bool _portafoglioReale;
        public bool PortafoglioReale
        {
            get => _portafoglioReale;
            set
            {
                _portafoglioReale = value;
                NotifyPropertyChanged("PortafoglioReale");
            }
        }

        private decimal _plusMinusAssoluto;
        public decimal PlusMinusAssoluto
        {
            get => _plusMinusAssoluto;
            set
            {
                _plusMinusAssoluto = value;
                NotifyPropertyChanged("PlusMinusAssoluto");
            }
        }

        private decimal _plusMinusPerc;
        public decimal PlusMinusPerc
        {
            get => _plusMinusPerc;
            set
            {
                _plusMinusPerc = value;
                NotifyPropertyChanged("PlusMinusPerc");
            }
        }

        /// <summary>
        /// Opacity for inactive tab buttons; the active tab's button uses the full value below.
        /// </summary>
        double opacityVisibilityValue = 0.9;
        double normalVisibilityValue = 1;

        /// <summary>
        /// Builds one point for each weekday from the start of the period up to yesterday, leaving
        /// out six fixed dates of the current year. Each point holds the portfolio's percentage
        /// and, when a comparison is loaded, the comparison's percentage. Days with no data repeat
        /// the last known value, starting from 100. The minimum and maximum also start at 100, so
        /// the axis range always includes 100.
        /// </summary>
        private void CreaGraficoPatrimonio()
        {
            int percentualeTot = 100;
            decimal valoreMinimo = 100;
            decimal valoreMassimo = 100;
            decimal valoreAttuale = 100;
            decimal valoreConfronto = 100;
            string shortDatePattern = Global.CurrentCulture.DateTimeFormat.ShortDatePattern;

            _patrimonioList = new List<CodiceDescr>();

            DateTime dataFrom;
            // Any index outside 0–4 falls back to one month.
            switch (_periodiConfrontoIndex)
            {
                case 0:
                    dataFrom = DateTime.Now.AddDays(-5);
                    break;
                case 1:
                    dataFrom = DateTime.Now.AddMonths(-1);
                    break;
                case 2:
                    dataFrom = DateTime.Now.AddMonths(-3);
                    break;
                case 3:
                    dataFrom = DateTime.Now.AddMonths(-6);
                    break;
                case 4:
                    dataFrom = DateTime.Now.AddYears(-1);
                    break;
                default:
                    dataFrom = DateTime.Now.AddMonths(-1);
                    break;
            }

            int year;
            bool saltaData;
            PatrimonioEnt patrimonio;
            decimal? valore;
            CodiceDescr codiceDescr;
            // dataFrom keeps the current time of day, so every comparison uses .Date. The loop
            // stops before today, so today never gets a point.
            do
            {
                // The year is always today's, so in a one-year window a date in the previous
                // calendar year is never matched as one of the excluded dates.
                year = DateTime.Now.Year;
                saltaData = false;
                // Weekends and 6 Jan, 1 May, 15 Aug, 8 Dec, 25 Dec and 26 Dec are skipped.
                if (dataFrom.DayOfWeek == System.DayOfWeek.Saturday
                    || dataFrom.DayOfWeek == System.DayOfWeek.Sunday
                    || dataFrom.Date == new DateTime(year, 1, 6)
                    || dataFrom.Date == new DateTime(year, 5, 1)
                    || dataFrom.Date == new DateTime(year, 12, 25)
                    || dataFrom.Date == new DateTime(year, 12, 26)
                    || dataFrom.Date == new DateTime(year, 12, 8)
                    || dataFrom.Date == new DateTime(year, 8, 15))
                {
                    saltaData = true;
                }
                if (!saltaData)
                {
                    // Default point: value and both percentages are 100, labelled day/month.
                    codiceDescr = new CodiceDescr()
                    {
                        Data = dataFrom,
                        Codice = dataFrom.ToString("dd/MM"),
                        Descrizione = "",
                        Valore = percentualeTot,
                        Percentuale = percentualeTot,
                        PercentualeConfronto = percentualeTot
                    };
                    // Matches a cloud entry by calendar day only; when several entries share a
                    // day, the first is used.
                    patrimonio = patrimonioList.Where(pt => pt.Data.Date.CompareTo(dataFrom.Date) == 0).FirstOrDefault();
                    if (patrimonio != null)
                    {
                        // A day with data takes that day's percentage and resets Valore to 0. The
                        // percentage also widens the range and becomes the carried-forward value.
                        codiceDescr.Percentuale = patrimonio.PercPlusMinus;
                        codiceDescr.Valore = 0;

                        if (patrimonio.PercPlusMinus > valoreMassimo)
                        {
                            valoreMassimo = patrimonio.PercPlusMinus;
                        }
                        if (patrimonio.PercPlusMinus < valoreMinimo)
                        {
                            valoreMinimo = patrimonio.PercPlusMinus;
                        }
                        valore = codiceDescr.Percentuale;
                        valoreAttuale = valore.Value;
                    }
                    else
                    {
                        // A day without data repeats the last known percentage, or 100 before the
                        // first entry.
                        codiceDescr.Percentuale = valoreAttuale;
                    }
                    // Comparison values are filled only when a real security is chosen and its
                    // list has been loaded; otherwise PercentualeConfronto stays at 100.
                    if (_titoloConfronto != null && _titoloConfronto.Codice != "" && _confrontoList != null)
                    {
                        CodiceDescr confrontoTitolo = _confrontoList.Where(pt => pt.Data.Date.CompareTo(dataFrom.Date) == 0).FirstOrDefault();
                        if (confrontoTitolo != null)
                        {
                            codiceDescr.PercentualeConfronto = confrontoTitolo.PercentualeConfronto;
                            valore = codiceDescr.PercentualeConfronto;
                            if (valore.Value > valoreMassimo)
                            {
                                valore = codiceDescr.PercentualeConfronto;
                                valoreMassimo = valore.Value;
                            }
                            valore = codiceDescr.PercentualeConfronto;
                            if (valore.Value < valoreMinimo)
                            {
                                valore = codiceDescr.PercentualeConfronto;
                                valoreMinimo = valore.Value;
                            }
                            valore = codiceDescr.PercentualeConfronto;
                            valoreConfronto = valore.Value;
                        }
                        else
                        {
                            // A day missing from the comparison list repeats the last comparison
                            // value, starting from 100.
                            codiceDescr.PercentualeConfronto = valoreConfronto;
                        }
                    }
                    // For cultures whose short date pattern does not start with "d", such as
                    // "M/d/yyyy", the label becomes month/day.
                    if (!shortDatePattern.StartsWith("d"))
                    {
                        codiceDescr.Codice = dataFrom.ToString("MM/dd");
                    }
                    _patrimonioList.Add(codiceDescr);
                }

                dataFrom = dataFrom.AddDays(1);
            } while (dataFrom.Date.CompareTo(DateTime.Now.Date) < 0);

            NotifyPropertyChanged("PatrimonioList");
            // The axis bounds add a 5% margin and the int cast truncates. For example, a minimum
            // of 92 gives 92 − 4.6 = 87.4 → 87, and a maximum of 110 gives 115.5 → 115.
            ValMinimoPercPlusMinus = (int)(valoreMinimo - ((valoreMinimo * 5) / 100));
            ValMassimoPercPlusMinus = (int)(valoreMassimo + ((valoreMassimo * 5) / 100));
        }

        private double _valMinimoPercPlusMinus;
        public double ValMinimoPercPlusMinus
        {
            get => _valMinimoPercPlusMinus;
            set
            {
                _valMinimoPercPlusMinus = value;
                NotifyPropertyChanged("ValMinimoPercPlusMinus");
            }
        }

        private double _valMassimoPercPlusMinus;
        public double ValMassimoPercPlusMinus
        {
            get => _valMassimoPercPlusMinus;
            set
            {
                _valMassimoPercPlusMinus = value;
                NotifyPropertyChanged("ValMassimoPercPlusMinus");
            }
        }

        private List<CodiceDescr> _patrimonioList;
        public List<CodiceDescr> PatrimonioList
        {
            get => _patrimonioList;
            set
            {
                _patrimonioList = value;
                NotifyPropertyChanged("PatrimonioList");
            }
        }


        public AsyncCommand CercaTitoloCommand { get; private set; }
        /// <summary>
        /// Resets the search view model and opens the search page in net-worth-comparison mode.
        /// </summary>
        private async Task CercaTitolo()
        {
            App.RicercaTitoloViewModel.Inizializza();
            App.RicercaTitoloViewModel.TipoRicerca = RicercaTitoloViewModel.TipoRicercaEnum.GraficoPatrimonio;
            await this.View.Navigation.PushAsync(App.RicercaTitoloPage);
        }

        public AsyncCommand RimuoviTitoloConfrontoCommand { get; private set; }
        /// <summary>
        /// With TitoloConfronto null, the rebuilt series leaves every comparison value at 100.
        /// _confrontoList itself is not cleared.
        /// </summary>
        private async Task RimuoviTitoloConfronto()
        {
            TitoloConfronto = null;
            CreaGraficoPatrimonio();
        }

        private StockEnt _titoloConfronto;
        public StockEnt TitoloConfronto
        {
            get => _titoloConfronto;
            set
            {
                _titoloConfronto = value;
                NotifyPropertyChanged("TitoloConfronto");
            }
        }

        /// <summary>
        /// Built lazily on first read with five periods whose Valore is a day count: 5, 30, 90,
        /// 180, 360. LetturaTitoloConfronto reads the backing field, so this getter must have run
        /// before any comparison is loaded.
        /// </summary>
        private List<CodiceDescr> _periodiConfrontoList;
        public List<CodiceDescr> PeriodiConfrontoList
        {
            get
            {
                if (_periodiConfrontoList == null || _periodiConfrontoList.Count == 0)
                {
                    _periodiConfrontoList = new List<CodiceDescr>();
                    _periodiConfrontoList.Add(new CodiceDescr(AppResources.periodo_abbrev_5d, AppResources.periodo_5d, 5));
                    _periodiConfrontoList.Add(new CodiceDescr(AppResources.periodo_abbrev_1m, AppResources.periodo_1m, 30));
                    _periodiConfrontoList.Add(new CodiceDescr(AppResources.periodo_abbrev_3m, AppResources.periodo_3m, 90));
                    _periodiConfrontoList.Add(new CodiceDescr(AppResources.periodo_abbrev_6m, AppResources.periodo_6m, 180));
                    _periodiConfrontoList.Add(new CodiceDescr(AppResources.periodo_abbrev_1y, AppResources.periodo_1y, 360));
                }
                return _periodiConfrontoList;
            }
            set
            {
                _periodiConfrontoList = value;
                NotifyPropertyChanged("PeriodiConfrontoList");
            }
        }

        /// <summary>
        /// Setting the same index again does nothing. A new index reloads the net-worth tab and
        /// forces the comparison history to be re-read.
        /// </summary>
        public int PeriodiConfrontoIndex
        {
            get => _periodiConfrontoIndex;
            set
            {
                if (_periodiConfrontoIndex != value)
                {
                    _periodiConfrontoIndex = value;
                    NotifyPropertyChanged("PeriodiConfrontoIndex");
                    // A property setter cannot await, so the reload runs as a started task, on
                    // the main thread that reads the chart's lists. Start's async lambda returns
                    // at its first await, and the busy flag is reset inside the lambda instead,
                    // where an error is caught and logged, as nothing awaits the lambda.
                    Task task = new Task(async () =>
                    {
                        BusyRunning = true;
                        try
                        {
                            await VisualizzaPatrimonio(true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Personalstock - net worth period: " + ex.ToString());
                        }
                        BusyRunning = false;
                    }
                    );
                    task.Start(TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// Loads the comparison security's history for the current period's day count ending now,
        /// turns it into percentages of its first close, and then adds cloud prices for dates the
        /// history lacks. The stock service call sits outside any try here, so its errors reach the
        /// caller.
        /// </summary>
        public async Task LetturaTitoloConfronto()
        {
            if (_titoloConfronto != null && _titoloConfronto.Codice != "")
            {
                IStockService stockService = new StockServices("storicostock");
                var historicalPriceList = await stockService.GetStorico(_titoloConfronto.Codice, DateTime.Now, (int)_periodiConfrontoList.ElementAt(_periodiConfrontoIndex).Valore);
                await this.ElaboraStoricoTitoloConfronto(historicalPriceList);

                await PrezziStoricoDaCloud();
            }
        }

        /// <summary>
        /// First non-zero price of the comparison series, used as the 100 base. It is reset for
        /// each new history, and PrezziStoricoDaCloud reuses it so cloud prices are scaled against
        /// the same base.
        /// </summary>
        private decimal? valoreBase;

        /// <summary>
        /// Rebuilds _confrontoList from scratch for each history load.
        /// </summary>
        private async Task ElaboraStoricoTitoloConfronto(IList<StockHistoricalValues> historicalPriceList)
        {
            decimal Valore;
            valoreBase = null;

            _confrontoList = new List<CodiceDescr>();

            CodiceDescr cod;
            // The history comes newest first: it is read in date order, so the base is the
            // period's first close.
            foreach (StockHistoricalValues quotazione in historicalPriceList.OrderBy(q => q.Data))
            {
                cod = new CodiceDescr();
                cod.Codice = _titoloConfronto.Codice;

                // Data is a count of seconds. Subtracting YahooDataStartInt and dividing by 86,400
                // gives whole days after YahooDataStart. For example, 266,400 seconds after the
                // start is 3 days.
                int dd = (quotazione.Data - Global.YahooDataStartInt);
                dd = dd / (24 * 60 * 60);
                cod.Data = Global.YahooDataStart.AddDays(dd);

                Valore = quotazione.Close;
                // A zero close is never used as the base and gets no point.
                if (valoreBase == null && Valore != decimal.Zero)
                {
                    valoreBase = Valore;
                }
                if (valoreBase != null && Valore != decimal.Zero)
                {
                    // Close × 100 / base; for example, a base of 50 and a close of 55 gives 110.
                    cod.PercentualeConfronto = (Valore * 100) / valoreBase;
                    if (Valore != decimal.Zero)
                    {
                        _confrontoList.Add(cod);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same period-to-days mapping as CreaGraficoPatrimonio. Cloud prices are added
        /// only for dates not already in _confrontoList. If the history gave no base, the first
        /// non-zero cloud price becomes the base.
        /// </summary>
        private async Task PrezziStoricoDaCloud()
        {
            decimal Valore;

            int giorni = 30;
            switch (_periodiConfrontoIndex)
            {
                case 0:
                    giorni = 5;
                    break;
                case 1:
                    giorni = 30;
                    break;
                case 2:
                    giorni = 90;
                    break;
                case 3:
                    giorni = 180;
                    break;
                case 4:
                    giorni = 360;
                    break;
                default:
                    giorni = 30;
                    break;
            }

            CodiceDescr cod;
            // This fetch is outside the try, so its exceptions reach LetturaTitoloConfronto.
            var prezzi = await this.RecuperaPrezziCloud(_titoloConfronto.Codice, DateTime.Now, giorni);
            try
            {
                // Any exception while merging is swallowed, and points added before it stay in the
                // list.
                foreach (PrezzoTitolo prz in prezzi
                .OrderBy(r => r.Data).ToList())
                {
                    // Dates are compared exactly, time of day included, unlike the calendar-day
                    // matching elsewhere. New points are appended after the history, but
                    // CreaGraficoPatrimonio looks them up by date, so their order does not matter.
                    var elencoPrezzi = _confrontoList.Where(pz => pz.Data.CompareTo(prz.Data) == 0).ToList();
                    if (elencoPrezzi.Count() == 0)
                    {
                        cod = new CodiceDescr();
                        cod.Data = prz.Data;
                        Valore = prz.Prezzo;
                        if (valoreBase == null && Valore != decimal.Zero)
                        {
                            valoreBase = Valore;
                        }
                        if (valoreBase != null && Valore != decimal.Zero)
                        {
                            cod.PercentualeConfronto = (Valore * 100) / valoreBase;
                            if (Valore != decimal.Zero)
                            {
                                _confrontoList.Add(cod);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        private async Task<List<PrezzoTitolo>> RecuperaPrezziCloud(string codiceTitolo, DateTime data, int giorni)
        {
            return await Global.CloudService.ElencoPrezzi(codiceTitolo, data, giorni);
        }


        private List<CodiceDescr> _confrontoList = null;
        public List<CodiceDescr> ConfrontoList
        {
            get => _confrontoList;
            set
            {
                _confrontoList = value;
                NotifyPropertyChanged("ConfrontoList");
            }
        }

        /// <summary>
        /// Copies the chosen security's fields into a new StockEnt instead of keeping the passed
        /// instance. It then reloads the net-worth series, forcing a fresh comparison history for
        /// the current period. Being async void, callers cannot await it.
        /// </summary>
        public async void TitoloScelto(StockEnt titoloScelto)
        {
            BusyRunning = true;
            _titoloConfronto = new StockEnt();
            _titoloConfronto.Codice = titoloScelto.Codice;
            _titoloConfronto.Descrizione = titoloScelto.Descrizione;
            _titoloConfronto.CodiceMkt = titoloScelto.CodiceMkt;
            _titoloConfronto.Divisa = titoloScelto.Divisa;
            _titoloConfronto.Tipo = titoloScelto.Tipo;
            _titoloConfronto.DescrizioneTipo = titoloScelto.DescrizioneTipo;
            _titoloConfronto.DivisoreDivisa = titoloScelto.DivisoreDivisa;
            _titoloConfronto.IsEnabled = true;
            NotifyPropertyChanged("TitoloConfronto");
            await VisualizzaPatrimonio(true);
            BusyRunning = false;
        }


        private bool _graficoAndamentoVisible;
        public bool GraficoAndamentoVisible
        {
            get => _graficoAndamentoVisible;
            set
            {
                _graficoAndamentoVisible = value;
                NotifyPropertyChanged("GraficoAndamentoVisible");
            }
        }

        /// <summary>
        /// Date and totals of the day comparison. VisualizzaDayStock resets the totals,
        /// CreaDayStock adds into them, and CreaGraficoDayStock reads them for the portfolio row.
        /// </summary>
        DateTime dataPrecedente = DateTime.MinValue;
        decimal totaleValorePrecedente;
        decimal totaleValoreAttuale;
        /// <summary>
        /// The snapshot that current holdings are compared against.
        /// </summary>
        IList<DayStockEnt> ultimoDayStockPF;
        /// <summary>
        /// Chooses the previous snapshot. With more than one list, the first is used if it is dated
        /// before today, otherwise the second. For example, [today, yesterday] gives yesterday.
        /// With a single list, that list is used. The first inner list must be non-empty, because
        /// its first entry is read.
        /// </summary>
        void VisualizzaDayStock()
        {

            if (this.titoliDayStocks == null || this.titoliDayStocks.Count == 0)
            {
                GraficoDayStockVisible = false;
                return;
            }

            if (this.titoliDayStocks.Count > 1)
            {
                DateTime dd = titoliDayStocks.ElementAt(0).ElementAt(0).Data;
                if (dd.CompareTo(DateTime.Now.Date) < 0)
                {
                    ultimoDayStockPF = titoliDayStocks.ElementAt(0);
                }
                else
                {
                    ultimoDayStockPF = titoliDayStocks.ElementAt(1);
                }
            }
            else
            {
                ultimoDayStockPF = titoliDayStocks.ElementAt(0);
            }
            // The comparison is shown only if the chosen snapshot has an entry before today. A
            // snapshot saved today hides it.
            if (ultimoDayStockPF.Where(pt => pt.Data.Date.CompareTo(DateTime.Now.Date) < 0).Count() > 0)
            {
                totaleValoreAttuale = 0;
                totaleValorePrecedente = 0;
                dataPrecedente = ultimoDayStockPF.ElementAt(0).Data;
                GraficoDayStockVisible = true;
                CreaDayStock();
            }
            else
            {
                GraficoDayStockVisible = false;
            }
        }

        /// <summary>
        /// Makes one row per current holding with current figures, then fills each row's previous
        /// figures from the snapshot by matching code. Snapshot entries with no current holding get
        /// rows with only previous figures. A total row goes first. Every current holding must have
        /// a current value, quantity, price and exchange rate, because each is read with .Value.
        /// </summary>
        private void CreaDayStock()
        {
            int percentualeTot = 100;

            _dayStockList = new List<TrendStockEnt>();
            TrendStockEnt trend;
            foreach (StockEnt titolo in App.MainModel.TitoliPortafoglioList)
            {
                trend = new TrendStockEnt()
                {
                    Codice = titolo.Codice,
                    Data = DateTime.Now.Date,
                    Descrizione = titolo.Descrizione,
                    ControvaloreAttuale = titolo.ControvaloreAttuale.Value,
                    QuantitaAttuale = titolo.QuantitaTot.Value,
                    PrezzoAttuale = (double)titolo.Valore.Value,
                    CambioAttuale = (double)titolo.ValoreCambio.Value,
                    CambioPrecedente = null,
                    PrezzoPrecedente = null,
                    QuantitaPrecedente = null,
                    ControvalorePrecedente = null,
                    PercPlusMinus = null,
                    PlusMinus = null,
                    DivisaRiferimento = Global.ImpostazioniApp.DivisaDiRiferimento,
                };
                _dayStockList.Add(trend);
                totaleValoreAttuale += titolo.ControvaloreAttuale.Value;
            }

            foreach (DayStockEnt dayStock in ultimoDayStockPF)
            {
                trend = null;
                foreach (TrendStockEnt tr in _dayStockList)
                {
                    if (tr.Codice == dayStock.Codice)
                    {
                        trend = tr;
                        break;
                    }
                }
                if (trend != null)
                {
                    trend.ControvalorePrecedente = dayStock.Controvalore;
                    trend.QuantitaPrecedente = dayStock.Quantita;
                    trend.PrezzoPrecedente = dayStock.Prezzo;
                    trend.CambioPrecedente = dayStock.Cambio;
                    // A matched row's date becomes the snapshot date, which CreaGraficoDayStock
                    // shows for that row.
                    trend.Data = dayStock.Data;
                    // Change per security: current 1,100 against previous 1,000 gives 100 and 10%.
                    // A previous value of zero makes the decimal division throw.
                    trend.PlusMinus = trend.ControvaloreAttuale - trend.ControvalorePrecedente;
                    trend.PercPlusMinus = (double?)(((trend.ControvaloreAttuale - trend.ControvalorePrecedente) / trend.ControvalorePrecedente) * percentualeTot);
                }
                else
                {
                    trend = new TrendStockEnt()
                    {
                        Codice = dayStock.Codice,
                        Data = dayStock.Data,
                        Descrizione = dayStock.Descrizione,
                        ControvalorePrecedente = dayStock.Controvalore,
                        QuantitaPrecedente = dayStock.Quantita,
                        PrezzoPrecedente = dayStock.Prezzo,
                        CambioPrecedente = dayStock.Cambio,
                        CambioAttuale = null,
                        PrezzoAttuale = null,
                        QuantitaAttuale = null,
                        ControvaloreAttuale = null,
                        PercPlusMinus = null,
                        PlusMinus = null,
                        DivisaRiferimento = Global.ImpostazioniApp.DivisaDiRiferimento,
                    };
                    _dayStockList.Add(trend);
                }
                // The previous total sums every snapshot entry, including securities no longer
                // held. The current total sums only current holdings.
                totaleValorePrecedente += dayStock.Controvalore;
            }

            trend = new TrendStockEnt()
            {
                Codice = AppResources.tuoportafoglio,
                Data = DateTime.Now.Date,
                Descrizione = "",
                ControvaloreAttuale = totaleValoreAttuale,
                ControvalorePrecedente = totaleValorePrecedente,
                QuantitaPrecedente = null,
                PrezzoPrecedente = null,
                CambioPrecedente = null,
                CambioAttuale = null,
                PrezzoAttuale = null,
                QuantitaAttuale = null,
                PlusMinus = totaleValoreAttuale - totaleValorePrecedente,
                PercPlusMinus = (double)((((totaleValoreAttuale - totaleValorePrecedente) / totaleValorePrecedente)) * percentualeTot),
                DivisaRiferimento = Global.ImpostazioniApp.DivisaDiRiferimento,
            };
            // Index 0 is the portfolio total, which CreaGraficoDayStock relies on when
            // IndiceTitolo1Day is 0.
            _dayStockList.Insert(0, trend);


            NotifyPropertyChanged("DayStockList");
            CreaGraficoDayStock();
        }

        /// <summary>
        /// Builds the two-bar chart, previous against current. Index 0 uses the portfolio totals
        /// and the snapshot date in month-day format. Any other index uses that row of DayStockList
        /// and must be below its count. Setting IndiceTitolo1Day does not rebuild the chart, so
        /// this method must be called afterwards.
        /// </summary>
        public void CreaGraficoDayStock()
        {
            if (_indiceTitolo1Day == 0)
            {
                _dayPortfolioList = new List<CodiceDescr>();
                CodiceDescr codice = new CodiceDescr() { Codice = "precedente", Descrizione = dataPrecedente.ToString("m"), Valore = totaleValorePrecedente };
                _dayPortfolioList.Add(codice);
                codice = new CodiceDescr() { Codice = "attuale", Descrizione = AppResources.attuale, Valore = totaleValoreAttuale };
                _dayPortfolioList.Add(codice);
            }
            else
            {
                TrendStockEnt titolo = _dayStockList.ElementAt(_indiceTitolo1Day);

                _dayPortfolioList = new List<CodiceDescr>();
                CodiceDescr codice = new CodiceDescr() { Codice = "precedente", Descrizione = titolo.Data.ToString("yyyy/MM/dd"), Valore = titolo.ControvalorePrecedente };
                _dayPortfolioList.Add(codice);
                // For a security no longer held, the current value is null.
                codice = new CodiceDescr() { Codice = "attuale", Descrizione = AppResources.attuale, Valore = titolo.ControvaloreAttuale };
                _dayPortfolioList.Add(codice);
            }
            NotifyPropertyChanged("DayPortfolioList");
        }

        private int _indiceTitolo1Day = 0;
        public int IndiceTitolo1Day
        {
            get => _indiceTitolo1Day;
            set
            {
                _indiceTitolo1Day = value;
                NotifyPropertyChanged("IndiceTitolo1Day");
            }
        }

        
        private double _valMinimoDayStock;
        public double ValMinimoDayStock
        {
            get => _valMinimoDayStock;
            set
            {
                _valMinimoDayStock = value;
                NotifyPropertyChanged("ValMinimoDayStock");
            }
        }

        private double _valMassimoDayStock;
        public double ValMassimoDayStock
        {
            get => _valMassimoDayStock;
            set
            {
                _valMassimoDayStock = value;
                NotifyPropertyChanged("ValMassimoDayStock");
            }
        }

        private List<TrendStockEnt> _dayStockList;
        public List<TrendStockEnt> DayStockList
        {
            get => _dayStockList;
            set
            {
                _dayStockList = value;
                NotifyPropertyChanged("DayStockList");
            }
        }

        private List<CodiceDescr> _dayPortfolioList;
        public List<CodiceDescr> DayPortfolioList
        {
            get => _dayPortfolioList;
            set
            {
                _dayPortfolioList = value;
                NotifyPropertyChanged("DayPortfolioList");
            }
        }

        private bool _graficoDayStockVisible;
        public bool GraficoDayStockVisible
        {
            get => _graficoDayStockVisible;
            set
            {
                _graficoDayStockVisible = value;
                NotifyPropertyChanged("GraficoDayStockVisible");
            }
        }

        private string _header;
        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                NotifyPropertyChanged("Header");
            }
        }

        private List<CodiceDescr> _sezioniGraficoTitoli = null;
        public List<CodiceDescr> SezioniGraficoTitoli
        {
            get => _sezioniGraficoTitoli;
            set
            {
                _sezioniGraficoTitoli = value;
                NotifyPropertyChanged("SezioniGraficoTitoli");
            }
        }

        private List<CodiceDescr> _sezioniGraficoPerDivisa = null;
        public List<CodiceDescr> SezioniGraficoPerDivisa
        {
            get => _sezioniGraficoPerDivisa;
            set
            {
                _sezioniGraficoPerDivisa = value;
                NotifyPropertyChanged("SezioniGraficoPerDivisa");
            }
        }

        private double _tabPerTitoloButtonOpacity;
        private double _tabPerDivisaButtonOpacity;
        private double _tabPatrimonioButtonOpacity;
        private double _tabDayStockButtonOpacity;
        private bool _tabPerDivisaVisible;
        private bool _tabPerTitoloVisible;
        private bool _tabPatrimonioVisible;
        private bool _tabDayStockVisible;

        /// <summary>
        /// Each AbilitaTab method shows one panel, hides the other three, and gives the active
        /// tab's button full opacity while the others get the lower value.
        /// </summary>
        public void AbilitaTabPerTitolo()
        {
            TabPerTitoloVisible = true;
            TabPerDivisaVisible = false;
            TabPatrimonioVisible = false;
            TabDayStockVisible = false;

            TabPerTitoloButtonOpacity = normalVisibilityValue;
            TabPerDivisaButtonOpacity = opacityVisibilityValue;
            TabPatrimonioButtonOpacity = opacityVisibilityValue;
            TabDayStockButtonOpacity = opacityVisibilityValue;

        }

        public void AbilitaTabPerDivisa()
        {
            TabPerTitoloVisible = false;
            TabPerDivisaVisible = true;
            TabPatrimonioVisible = false;
            TabDayStockVisible = false;

            TabPerTitoloButtonOpacity = opacityVisibilityValue;
            TabPerDivisaButtonOpacity = normalVisibilityValue;
            TabPatrimonioButtonOpacity = opacityVisibilityValue;
            TabDayStockButtonOpacity = opacityVisibilityValue;
        }

        /// <summary>
        /// When AccediAbilitato is true, the user is asked to log in. Ok opens the settings and
        /// runs the user-settings command; either answer leaves the tab unchanged. Otherwise the
        /// net-worth panel is shown and loaded without forcing a new comparison history.
        /// </summary>
        public async void AbilitaTabPatrimonio()
        {
            if (this.AccediAbilitato)
            {
                if (await View.DisplayAlert(Global.AppName, AppResources.effettuarelogin, "Ok", AppResources.annulla))
                {
                    await App.MainModel.VisualizzaImpostazioni();
                    App.ImpostazioniViewModel.ImpostazioniUtenteCommand.TryExecute();
                }
                return;
            }

            TabPerTitoloVisible = false;
            TabPerDivisaVisible = false;
            TabPatrimonioVisible = true;
            TabDayStockVisible = false;

            TabPerTitoloButtonOpacity = opacityVisibilityValue;
            TabPerDivisaButtonOpacity = opacityVisibilityValue;
            TabPatrimonioButtonOpacity = normalVisibilityValue;
            TabDayStockButtonOpacity = opacityVisibilityValue;

            await VisualizzaPatrimonio(false);
        }

        public void AbilitaTabDayStock()
        {
            TabPerTitoloVisible = false;
            TabPerDivisaVisible = false;
            TabPatrimonioVisible = false;
            TabDayStockVisible = true;

            TabPerTitoloButtonOpacity = opacityVisibilityValue;
            TabPerDivisaButtonOpacity = opacityVisibilityValue;
            TabPatrimonioButtonOpacity = opacityVisibilityValue;
            TabDayStockButtonOpacity = normalVisibilityValue;
        }

        public double TabPerTitoloButtonOpacity
        {
            get => _tabPerTitoloButtonOpacity;
            set
            {
                _tabPerTitoloButtonOpacity = value;
                NotifyPropertyChanged("TabPerTitoloButtonOpacity");
            }
        }
        public double TabPerDivisaButtonOpacity
        {
            get => _tabPerDivisaButtonOpacity;
            set
            {
                _tabPerDivisaButtonOpacity = value;
                NotifyPropertyChanged("TabPerDivisaButtonOpacity");
            }
        }
        public double TabPatrimonioButtonOpacity
        {
            get => _tabPatrimonioButtonOpacity;
            set
            {
                _tabPatrimonioButtonOpacity = value;
                NotifyPropertyChanged("TabPatrimonioButtonOpacity");
            }
        }

        public double TabDayStockButtonOpacity
        {
            get => _tabDayStockButtonOpacity;
            set
            {
                _tabDayStockButtonOpacity = value;
                NotifyPropertyChanged("TabDayStockButtonOpacity");
            }
        }


        public bool TabPerDivisaVisible
        {
            get => _tabPerDivisaVisible;
            set
            {
                _tabPerDivisaVisible = value;
                NotifyPropertyChanged("TabPerDivisaVisible");
            }
        }

        public bool TabPerTitoloVisible
        {
            get => _tabPerTitoloVisible;
            set
            {
                _tabPerTitoloVisible = value;
                NotifyPropertyChanged("TabPerTitoloVisible");
            }
        }

        public bool TabPatrimonioVisible
        {
            get => _tabPatrimonioVisible;
            set
            {
                _tabPatrimonioVisible = value;
                NotifyPropertyChanged("TabPatrimonioVisible");
            }
        }

        public bool TabDayStockVisible
        {
            get => _tabDayStockVisible;
            set
            {
                _tabDayStockVisible = value;
                NotifyPropertyChanged("TabDayStockVisible");
            }
        }

        /// <summary>
        /// Notifies only on a real change; hiding the progress bar also clears and hides the status
        /// bar.
        /// </summary>
        private bool _progressBarVisible;
        public bool ProgressBarVisible
        {
            get => _progressBarVisible;
            set
            {
                if (_progressBarVisible != value)
                {
                    _progressBarVisible = value;
                    NotifyPropertyChanged("ProgressBarVisible");
                    if (!value)
                    {
                        HideStatusBar();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the text before making the bar visible.
        /// </summary>
        private void ShowStatusBar(String arg)
        {
            StatusBarText = arg;
            StatusBarVisible = true;
        }
        private void HideStatusBar()
        {
            StatusBarText = "";
            StatusBarVisible = false;
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        private bool _statusBarVisible;
        public bool StatusBarVisible
        {
            get => _statusBarVisible;
            set
            {
                if (_statusBarVisible != value)
                {
                    _statusBarVisible = value;
                    NotifyPropertyChanged("StatusBarVisible");
                }
            }
        }

        /// <summary>
        /// Starts empty; as with visibility, an unchanged value raises nothing.
        /// </summary>
        private string _statusBarText = "";
        public string StatusBarText
        {
            get => _statusBarText;
            set
            {
                if (_statusBarText != value)
                {
                    _statusBarText = value;
                    NotifyPropertyChanged("StatusBarText");
                }
            }
        }

    }
}

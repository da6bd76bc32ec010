/*
 * Shows one stock's detail one tab at a time. Inizializza clears every cached tab, restores the
 * alert fields from MainModel.TitoliPush and opens the day's values tab. Each AbilitaTab call sets
 * RichiestaAttuale, raises the five visibility flags and rebuilds the page's toolbar; when that
 * tab's list is still null, it also runs AggiornaDatiCommand. There, a switch on RichiestaAttuale
 * picks the service call and the list it fills. The day tab and the summary tab share one
 * full-quote call, so reading either fills both, and the chart on the day tab draws the history
 * list. SalvaAlert writes the alert back to the shared list and to Storage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Resx;
using vStock.Views;

namespace vStock.ViewModels
{
    /// <summary>
    /// The detail of a stock or index, one tab at a time: the day's values and the summary from
    /// the full quote, the history of a period, the news of two sources, the price alert.
    /// </summary>
    public class DettaglioTitoloViewModel : BaseViewModel
    {
        public DettaglioTitoloViewModel()
        {
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati);
            CambioFonteNotizieCommand = new AsyncCommand(CambioFonteNotizie);
            SalvaAlertCommand = new AsyncCommand(SalvaAlert);
            VisualizzaGraficoCambiCommand = new AsyncCommand(VisualizzaGrafico);
            // Going back to the list only flips the flag, and nothing is read again.
            VisualizzaListaCambiCommand = new RelayCommand(() => GraficoVisible = false);
        }

        private StockEnt titolo;
        public StockEnt Titolo
        {
            get { return titolo; }
            set { titolo = value; NotifyPropertyChanged("Titolo"); }
        }

        /// <summary>Shows the stock from the first tab, with its alert as kept in MainModel.TitoliPush.</summary>
        public void Inizializza(StockEnt titolo)
        {
            Titolo = titolo;
            // Null is what makes AbilitaTab read a tab, so every cached list is cleared here;
            // without it a new stock would show the previous stock's values. Both of these come
            // from one quote call, so they are cleared together.
            ValoriGiornalieri = Riepilogo = null;
            StoricoList = null;
            NotizieList = null;
            // The refresh's switch reads these two values, so they are reset before
            // AbilitaTabGiornaliero. With GraficoVisible still true, the day tab would read the
            // history instead of the quote.
            FonteNotizie = "1";
            GraficoVisible = false;
            // A stock with no saved alert gets the alert off, operator index 0 and an empty value.
            var push = App.MainModel.TitoliPush.FirstOrDefault(p => p.Codice == titolo.Codice);
            AlertAbilitato = push?.AlertAbilitato ?? false;
            AlertOperatoreIndex = push?.AlertOperatoreIndex ?? 0;
            // The value is written with the same culture SalvaAlert parses with, so the decimal
            // separator survives the round trip.
            AlertValore = push?.AlertValore?.ToString(Global.CurrentCulture) ?? "";
            AbilitaTabGiornaliero();
        }

        #region Tab
        /// <summary>
        /// RichiestaAttuale picks the visible tab and, through its ToString, the name given to
        /// StockServices in the refresh.
        /// </summary>
        public tipoRichiesta RichiestaAttuale { get; private set; }
        public bool TabGiornalieroVisible { get { return RichiestaAttuale == tipoRichiesta.dettTitoli_ValGiornalieri; } }
        public bool TabStoricoVisible { get { return RichiestaAttuale == tipoRichiesta.dettTitoli_Storico; } }
        public bool TabNotizieVisible { get { return RichiestaAttuale == tipoRichiesta.dettTitoli_Notizie; } }
        public bool TabAlertVisible { get { return RichiestaAttuale == tipoRichiesta.dettTitoli_Alert; } }
        public bool TabRiepilogoVisible { get { return RichiestaAttuale == tipoRichiesta.dettTitoli_Riepilogo; } }

        public void AbilitaTabGiornaliero() { AbilitaTab(tipoRichiesta.dettTitoli_ValGiornalieri, ValoriGiornalieri == null); }
        public void AbilitaTabStorico() { AbilitaTab(tipoRichiesta.dettTitoli_Storico, StoricoList == null); }
        public void AbilitaTabNotizie() { AbilitaTab(tipoRichiesta.dettTitoli_Notizie, NotizieList == null); }
        /// <summary>
        /// The alert tab has nothing to read: its fields are set by Inizializza and kept by
        /// SalvaAlert.
        /// </summary>
        public void AbilitaTabAlert() { AbilitaTab(tipoRichiesta.dettTitoli_Alert, false); }
        public void AbilitaTabRiepilogo() { AbilitaTab(tipoRichiesta.dettTitoli_Riepilogo, Riepilogo == null); }

        /// <summary>Shows the tab with its toolbar; a tab not read yet is read.</summary>
        void AbilitaTab(tipoRichiesta richiesta, bool carica)
        {
            RichiestaAttuale = richiesta;
            // The five flags are computed from RichiestaAttuale and have no setters, so each
            // change must be raised by hand, or the old tab stays on screen.
            foreach (var tab in new[] { "TabGiornalieroVisible", "TabStoricoVisible", "TabNotizieVisible", "TabAlertVisible", "TabRiepilogoVisible" })
                NotifyPropertyChanged(tab);
            (View as DettaglioTitoloPage)?.CreaOpzioniMenu();
            // A tab already read keeps its data on return; only a refresh, a new period or a
            // source change reads it again.
            if (carica)
                AggiornaDatiCommand.TryExecute();
        }
        #endregion

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        /// <summary>Reads the data of the tab shown.</summary>
        public override async Task AggiornaDati_run()
        {
            var stockService = new StockServices(RichiestaAttuale.ToString());
            try
            {
                switch (RichiestaAttuale)
                {
                    // This guarded label sits before the plain day-tab label so it wins while the
                    // chart is shown. In that case the day tab reads the history, because the
                    // chart draws StoricoList, not the quote.
                    case tipoRichiesta.dettTitoli_ValGiornalieri when GraficoVisible:
                    case tipoRichiesta.dettTitoli_Storico:
                        // The period index picks the days back from today, e.g. index 1 reads 91
                        // days. Only price rows are kept, newest first, and each Data is Unix
                        // seconds turned into a local short date.
                        StoricoList = (await stockService.GetStorico(Titolo.Codice, DateTime.Today, giorniPeriodo[PeriodoStoricoIndex]))
                            .Where(s => s.Type == StockHistoricalEnum.Prezzo).OrderByDescending(s => s.Data).Select(s => new StoricoItem
                            {
                                Data = DateTimeOffset.FromUnixTimeSeconds(s.Data).LocalDateTime.ToString("d", Global.CurrentCulture),
                                Apertura = s.Open, Massimo = s.High, Minimo = s.Low, Chiusura = s.Close
                            }).ToList();
                        break;
                    case tipoRichiesta.dettTitoli_ValGiornalieri:
                    case tipoRichiesta.dettTitoli_Riepilogo:
                        // When the call gives no quote, a default StockValues is used instead.
                        // That still sets both lists, so neither tab counts as unread on return.
                        CaricaQuotazione((await stockService.GetStockQuoteComplete(Titolo.Codice, Titolo.Tipo == "I")).FirstOrDefault() ?? new StockValues());
                        break;
                    case tipoRichiesta.dettTitoli_Notizie:
                        NotizieList = await stockService.GetNotizieTitolo(Titolo, FonteNotizie);
                        break;
                }
            }
            catch (Exception)
            {
                // Without the service the tab stays as it was.
            }
        }

        #region Giornaliero e Riepilogo
        private IList<DettaglioStockEnt> valoriGiornalieri;
        public IList<DettaglioStockEnt> ValoriGiornalieri
        {
            get { return valoriGiornalieri; }
            set { valoriGiornalieri = value; NotifyPropertyChanged("ValoriGiornalieri"); }
        }

        public AsyncCommand VisualizzaGraficoCambiCommand { get; private set; }
        public RelayCommand VisualizzaListaCambiCommand { get; private set; }

        /// <summary>The chart of the history's closes in place of the day's values; the history is read when not read yet.</summary>
        private async Task VisualizzaGrafico()
        {
            // The flag is set before the read so the refresh's switch takes the history branch
            // even on the day tab.
            GraficoVisible = true;
            if (StoricoList == null)
                await AggiornaDati();
        }

        private bool graficoVisible;
        public bool GraficoVisible
        {
            get { return graficoVisible; }
            // ListaVisible is computed from this flag, so its change is raised here as well.
            set { graficoVisible = value; NotifyPropertyChanged("GraficoVisible"); NotifyPropertyChanged("ListaVisible"); }
        }

        public bool ListaVisible
        {
            get { return !GraficoVisible; }
        }

        private IList<DettaglioStockEnt> riepilogo;
        /// <summary>The other values of the full quote, in sections under a header row (IsHeader).</summary>
        public IList<DettaglioStockEnt> Riepilogo
        {
            get { return riepilogo; }
            set { riepilogo = value; NotifyPropertyChanged("Riepilogo"); }
        }

        void CaricaQuotazione(StockValues q)
        {
            // Valori drops every null value, so a quote lacking a field shows no empty row for it.
            ValoriGiornalieri = Valori(null, (AppResources.dett_ultimo, q.LastPrice), (AppResources.dett_variazione, q.GainLoss),
                (AppResources.dett_variazioneperc, q.GainLossPerc), (AppResources.dett_apertura, q.Apertura), (AppResources.dett_chiusura, q.Chiusura),
                (AppResources.dett_minimo, q.MinGiorno), (AppResources.dett_massimo, q.MaxGiorno), (AppResources.dett_volume, q.Volume),
                (AppResources.dett_denaro, q.Denaro), (AppResources.dett_lettera, q.Lettera));
            // Four sections, each under its own header, are joined into one list for the summary
            // tab. A section with no values adds nothing, not even its header.
            Riepilogo = Valori(AppResources.dett_scambi, (AppResources.dett_min52, q.Min52Week), (AppResources.dett_max52, q.Max52Week),
                    (AppResources.dett_var52, q.Week52ChangePerc), (AppResources.dett_volumemedio, q.VolumeMedio3Mesi), (AppResources.dett_capitalizzazione, q.Capitalizzazione))
                .Concat(Valori(AppResources.dett_valutazione, (AppResources.dett_pe, q.RapportoPE), (AppResources.dett_peforward, q.PEForward),
                    (AppResources.dett_eps, q.EPS), (AppResources.dett_dividendo, q.DividendoAnnuo), (AppResources.dett_rendimento5, q.RendMedio5Anni),
                    (AppResources.dett_azioni, q.AzioniInCircolazione), (AppResources.dett_flottante, q.Flottante)))
                .Concat(Valori(AppResources.dett_bilancio, (AppResources.dett_ebitda, q.EBITDA), (AppResources.dett_liquidita, q.LiquiditaTotale),
                    (AppResources.dett_debiti, q.DebitiTotali), (AppResources.dett_ricavi, q.Ricavi), (AppResources.dett_utilelordo, q.UtileLordo)))
                .Concat(Valori(AppResources.dett_date, (AppResources.dett_annofiscale, q.DataChiusuraAnnoFiscale), (AppResources.dett_trimestre, q.DataFineUltimoTrim),
                    (AppResources.dett_utili, q.DataUtili), (AppResources.dett_datadividendo, q.DataDividendi), (AppResources.dett_exdividendo, q.DataExDividendo)))
                .ToList();
        }

        /// <summary>The rows of the values there are, under the header when one is given and a value is there.</summary>
        static IList<DettaglioStockEnt> Valori(string header, params (string descrizione, object valore)[] valori)
        {
            // Dates use the culture's short date. Every other value uses at most four decimals
            // with group separators: in an English culture 1234.5 gives "1,234.5" and 0.123456
            // gives "0.1235".
            var righe = valori.Where(v => v.valore != null).Select(v => new DettaglioStockEnt
            {
                Descrizione = v.descrizione,
                Valore = string.Format(Global.CurrentCulture, v.valore is DateTime ? "{0:d}" : "{0:#,0.####}", v.valore)
            }).ToList();
            // The header is added only over rows that exist, so an empty section leaves no lone
            // header.
            if (header != null && righe.Count > 0)
                righe.Insert(0, new DettaglioStockEnt { IsHeader = true, Descrizione = header });
            return righe;
        }
        #endregion

        #region Storico
        public class StoricoItem
        {
            public string Data { get; set; }
            public decimal Apertura { get; set; }
            public decimal Massimo { get; set; }
            public decimal Minimo { get; set; }
            public decimal Chiusura { get; set; }
        }

        private IList<StoricoItem> storicoList;
        public IList<StoricoItem> StoricoList
        {
            get { return storicoList; }
            // GraficoStorico is computed from this list, so its change is raised too, and the
            // chart redraws.
            set { storicoList = value; NotifyPropertyChanged("StoricoList"); NotifyPropertyChanged("GraficoStorico"); }
        }

        /// <summary>The history oldest first, as the chart draws it.</summary>
        public IList<StoricoItem> GraficoStorico
        {
            // Because the static type is IList, this is the LINQ Reverse, which makes a reversed
            // copy. StoricoList itself stays newest first.
            get { return StoricoList?.Reverse().ToList(); }
        }

        /// <summary>
        /// Matches PeriodiStorico by index: both arrays must keep the same length and order.
        /// </summary>
        readonly int[] giorniPeriodo = { 30, 91, 182, 365 };
        public IList<string> PeriodiStorico { get; } = new[] { AppResources.periodo_1m, AppResources.periodo_3m, AppResources.periodo_6m, AppResources.periodo_1y };

        private int periodoStoricoIndex;
        /// <summary>The period of the history; a new one is read at once.</summary>
        public int PeriodoStoricoIndex
        {
            get { return periodoStoricoIndex; }
            set
            {
                // A negative index, as a picker with no selection gives, is ignored. So is the
                // same index, which avoids a second read of the same period.
                if (value < 0 || value == periodoStoricoIndex)
                    return;
                periodoStoricoIndex = value;
                NotifyPropertyChanged("PeriodoStoricoIndex");
                AggiornaDatiCommand.TryExecute();
            }
        }
        #endregion

        #region Notizie
        private IList<RssItem> notizieList;
        public IList<RssItem> NotizieList
        {
            get { return notizieList; }
            set { notizieList = value; NotifyPropertyChanged("NotizieList"); }
        }

        /// <summary>"1": the feed of the user's country; "2": the global one.</summary>
        public string FonteNotizie { get; private set; }

        public AsyncCommand CambioFonteNotizieCommand { get; private set; }
        private async Task CambioFonteNotizie()
        {
            // The source toggles between the two values and is read at once, without going through
            // AbilitaTab.
            FonteNotizie = FonteNotizie == "1" ? "2" : "1";
            await AggiornaDati();
        }

        /// <summary>A news item chosen in the list opens its article.</summary>
        public RssItem NotiziaSelezionata
        {
            // The getter always returns null, so the list never holds a selection and the same
            // item can be tapped again; raising the change clears the highlight.
            get { return null; }
            set
            {
                if (value?.Url != null)
                {
                    DettaglioNotiziaLink = value.Url.ToString();
                    View.Navigation.PushAsync(new DettaglioNotiziaPage());
                }
                NotifyPropertyChanged("NotiziaSelezionata");
            }
        }

        private string dettaglioNotiziaLink;
        public string DettaglioNotiziaLink
        {
            get { return dettaglioNotiziaLink; }
            set { dettaglioNotiziaLink = value; NotifyPropertyChanged("DettaglioNotiziaLink"); }
        }
        #endregion

        #region Alert
        private bool alertAbilitato;
        public bool AlertAbilitato
        {
            get { return alertAbilitato; }
            set { alertAbilitato = value; NotifyPropertyChanged("AlertAbilitato"); }
        }

        public IList<string> OperatoriAlert { get; } = new[] { AppResources.alert_maggiore, AppResources.alert_minore };

        private int alertOperatoreIndex;
        /// <summary>0: the price at or above the value; 1: at or below.</summary>
        public int AlertOperatoreIndex
        {
            get { return alertOperatoreIndex; }
            set { alertOperatoreIndex = value; NotifyPropertyChanged("AlertOperatoreIndex"); }
        }

        private string alertValore;
        public string AlertValore
        {
            get { return alertValore; }
            set { alertValore = value; NotifyPropertyChanged("AlertValore"); }
        }

        public AsyncCommand SalvaAlertCommand { get; private set; }
        /// <summary>Keeps the stock's alert in MainModel.TitoliPush and in Storage "TitoliPush".</summary>
        private async Task SalvaAlert()
        {
            // The stock's entry is found, or created and added to the shared list, so a later
            // Inizializza finds it.
            var push = App.MainModel.TitoliPush.FirstOrDefault(p => p.Codice == Titolo.Codice);
            if (push == null)
            {
                push = new PushItem { Codice = Titolo.Codice, Descrizione = Titolo.Descrizione };
                App.MainModel.TitoliPush.Add(push);
            }
            push.AlertAbilitato = AlertAbilitato;
            push.AlertOperatoreIndex = AlertOperatoreIndex;
            // Empty or unparsable text stores null rather than zero; in an Italian culture "12,5"
            // stores 12.5.
            push.AlertValore = decimal.TryParse(AlertValore, NumberStyles.Number, Global.CurrentCulture, out decimal valore) ? valore : (decimal?)null;
            // The whole shared list is written, not just this entry.
            await App.Storage.PersistTitoliPush(App.MainModel.TitoliPush);
            Global.CreateService.AndroidServices().ShowToast(AppResources.alert_salvato, false);
        }
        #endregion
    }
}

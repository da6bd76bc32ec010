/*
 * Keeps the portfolio in App.MainModel.TitoliPortafoglioList and drives the page that shows it. A
 * refresh fetches quotes for every stock code, writes the prices in, and sets each stock's alert
 * flag from App.MainModel.TitoliPush. It then recomputes each enabled stock's value in the
 * reference currency, its gain or loss and the portfolio totals, persists the list, and re-sorts
 * it by code for display. The delete commands persist the changed list and set the
 * "forzarefreshportafoglio" setting. The two popup commands share one popup and switch between a
 * stock menu and a settings menu through two visibility flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Resx;
using vStock.Views;

namespace vStock.ViewModels
{
    public class PortafoglioViewModel : BaseViewModel
    {
        /// <summary>
        /// Toggled by SortDati; ShowDati only checks whether it equals Ascending, so any other
        /// value sorts descending.
        /// </summary>
        private SortModalitaEnum sortModalita;
        private SortTipoEnum sortTipo;

        public PortafoglioViewModel()
        {
            // Each command pairs a handler with the can-execute check that decides whether its
            // control is enabled.
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati, CanAggiornaDatiCommand);
            AggiungiTitoloCommand = new AsyncCommand(AggiungiTitolo, CanAggiungiTitoloCommand);
            EliminaOperazioneCommand = new AsyncCommand<OperazioneEnt>(EliminaOperazione, CanEliminaOperazioneCommand);
            EliminaTuttiITitoliCommand = new AsyncCommand(EliminaTuttiITitoli, CanEliminaTuttiITitoliCommand);
            SortDatiCommand = new AsyncCommand(SortDati, CanSortDatiCommand);
            StockContextMenuCommand = new AsyncCommand<StockEnt>(StockContextMenu, CanStockContextMenu);
            ChartCommand = new AsyncCommand(Chart, CanChartCommand);
            MoreCommandsCommand = new AsyncCommand(MoreCommands, CanMoreCommandsCommand);
            EliminaSingoloTitoloCommand = new AsyncCommand(EliminaSingoloTitolo, CanEliminaSingoloTitoloCommand);
            InfoAggiuntiveCommand = new AsyncCommand(InfoAggiuntive, CanInfoAggiuntiveCommand);
        }

        /// <summary>
        /// Besides resetting the sort to ascending by code, this makes sure the shared list is
        /// never null, because later members such as AggiornaStatoAlertTitolo call Count() on it
        /// without checking.
        /// </summary>
        public override async Task Inizializza()
        {   
            await AttendiInfoIniziali(View);
            sortModalita = SortModalitaEnum.Ascending;
            sortTipo = SortTipoEnum.Codice;
            if (App.MainModel.TitoliPortafoglioList == null) 
            { 
                App.MainModel.TitoliPortafoglioList = new List<StockEnt>(); 
            }
        }
        
        public override ContentPage View { get; set; }

        /// <summary>
        /// Returns a new list on each read, so every property notification hands the binding a
        /// fresh instance; the StockEnt objects inside are the same ones held by the model.
        /// </summary>
        public IList<StockEnt> TitoliPortafoglioList
        {
            get { 
                if (App.MainModel.TitoliPortafoglioList == null) { return new List<StockEnt>(); }
                return App.MainModel.TitoliPortafoglioList.ToList(); }   
        }

        /// <summary>
        /// Replaces the model list with a sorted copy, recomputes the total into valoreTotalePF,
        /// publishes it to Global.InfoDevice.TotalePtf, and only then notifies the bindings, so the
        /// page reads values that are already up to date.
        /// </summary>
        public override void ShowDati()
        {
            // Ascending sorts by code ascending; any other mode sorts by code descending.
            if (sortModalita== SortModalitaEnum.Ascending){
                App.MainModel.TitoliPortafoglioList = App.MainModel.TitoliPortafoglioList.OrderBy(k=>k.Codice).ToList();
            }
            else {
                App.MainModel.TitoliPortafoglioList = App.MainModel.TitoliPortafoglioList.OrderByDescending(k=>k.Codice).ToList();
            }
            CalcolaTotalePF();
            Global.InfoDevice.TotalePtf = valoreTotalePF;
            NotifyPropertyChanged("TitoliPortafoglioList");
            NotifyPropertyChanged("ValoreTotalePF");
            NotifyPropertyChanged("ValoreTotalePFVisible");
            AggiornaCampiPagina();
        }

        private void AggiornaStatoAlertTitolo()
        {
            // With no stocks there is nothing to flag; with no push entries every flag is cleared.
            if (App.MainModel.TitoliPortafoglioList.Count() == 0) { return; }
            foreach (StockEnt t in App.MainModel.TitoliPortafoglioList)
            {
                // A stock's flag is true when at least one push entry has the same code and
                // AlertAbilitato true; for example, two entries for the code with only one enabled
                // still gives true.
                t.AlertAbilitato = App.MainModel.TitoliPush.Where(tp => tp.Codice == t.Codice && tp.AlertAbilitato==true).Count() > 0;
            }
        }

        /// <summary>
        /// Sort and delete-all are only possible with a non-empty list, so their can-execute state
        /// is re-evaluated whenever the list may have changed.
        /// </summary>
        private void AggiornaCampiPagina()
        {
            NotifyPropertyChanged("TitoliPortafoglioList");
            NotifyPropertyChanged("ValoreTotalePFVisible");
            NotifyPropertyChanged("NessunTitoloIsVisible");
            SortDatiCommand.RaiseCanExecuteChanged();
            EliminaTuttiITitoliCommand.RaiseCanExecuteChanged();
        }

        public AsyncCommand<StockEnt> StockContextMenuCommand { get; private set; }
        private bool CanStockContextMenu(StockEnt stockEnt) { return true; }
        /// <summary>
        /// Stores the tapped stock in TitoloSelezionato, which InfoAggiuntive and
        /// EliminaSingoloTitolo later act on, and shows only the stock section of the popup.
        /// </summary>
        private async Task StockContextMenu(StockEnt stockEnt) 
        { 
            StockMenuIsVisible = true;
            SettingsMenuIsVisible = false;
            this.TitoloSelezionato = stockEnt;
            ((PortafoglioPage)View).ShowPopUpMenu();
        }

        public AsyncCommand MoreCommandsCommand { get; private set; }
        private bool CanMoreCommandsCommand() { return true; }
        private async Task MoreCommands()
        {
            StockMenuIsVisible = false;
            SettingsMenuIsVisible = true;
            ((PortafoglioPage)View).ShowPopUpMenu();
        }

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        private bool CanAggiornaDatiCommand()
        {
            return TitoliPortafoglioList.Count() > 0;
        }

        /// <summary>
        /// An empty or null list returns at once, so nothing is fetched, recomputed or persisted.
        /// </summary>
        public override async Task AggiornaDati_run()
        {
            if (App.MainModel.TitoliPortafoglioList == null || App.MainModel.TitoliPortafoglioList.Count == 0)
            {
                return;
            }
            // A new service is made for each refresh; the progress handler stays attached only
            // while the quotes are being fetched.
            IStockService _stockService = new StockServices("portfolio stock");	
            _stockService.StockProgressEvent += StockService_StockProgressEvent;		
            // Cleared before the progress events start reporting.
            PercentualeCaricamento = "";
            //fase 1: aggiorna tutti gli stock

            IList<string> codici = App.MainModel.TitoliPortafoglioList.Select(m => m.Codice).ToList();
            // Quotes are requested for the codes in the list's current order.
            IList<StockValues> _stockVs = await _stockService.GetStockQuote(codici);
            _stockService.StockProgressEvent -= StockService_StockProgressEvent;
            //agiorna dati
            try
            {
                // A failure while updating prices is logged, and alert state, recomputation and
                // saving still run.
                await AggiornaPrezzi(_stockVs.ToList(), App.MainModel.TitoliPortafoglioList);
            }
            catch (Exception ex) { Console.WriteLine("Personalstock - portfolio prices: " + ex.ToString()); }		
            //recupera lo stato di alert del titolo
            AggiornaStatoAlertTitolo();

            // CalcolaDatiTitoliPF ends by calling ShowDati, so a refresh also re-sorts the list
            // and notifies the page.
            if (App.MainModel.TitoliPortafoglioList.Count > 0)
            { CalcolaDatiTitoliPF(); }
            // Persisted after the recomputation, so the stored stocks carry the new values and
            // results.
            App.Storage.PersistTitoliPF<IList<StockEnt>>(App.MainModel.TitoliPortafoglioList);
            RemovePriceChanged();
        }
        
        public AsyncCommand AggiornaAlertCommand { get; private set; }
        private bool CanAggiornaAlert()
        {
            return true;
        }

        public AsyncCommand AggiungiTitoloCommand { get; private set; } 
        private bool CanAggiungiTitoloCommand() { return true; }
        private async Task AggiungiTitolo() 
        {
            // The add page's view model is set up for a portfolio purchase before the page is
            // pushed, so the page opens on fresh state.
            App.AggiungiAlPortafoglioViewModel.Inizializza(tipoRichiesta.titoloPortafoglio, TipoOperazioneEnum.Acquisto, true, 0, 0);
            await View.Navigation.PushAsync(App.AggiungiPortafoglioPage);
        }

        public AsyncCommand SortDatiCommand { get; private set; }
        private bool CanSortDatiCommand() { return TitoliPortafoglioList.Count() > 0; }
        private async Task SortDati() 
        {
            // Flips the order on each tap: Ascending becomes Descending and Descending becomes
            // Ascending, and ShowDati applies it.
            sortModalita = sortModalita == SortModalitaEnum.Ascending ? SortModalitaEnum.Descending : SortModalitaEnum.Ascending;
            ShowDati();
        }
        
        public AsyncCommand<OperazioneEnt> EliminaOperazioneCommand { get; private set; }
        private bool CanEliminaOperazioneCommand(OperazioneEnt operazioneEnt) { return true; }
        private async Task EliminaOperazione(OperazioneEnt operazioneEnt) 
        {
            bool answer = await View.DisplayAlert(AppResources.appname, AppResources.confermaeliminaoper, AppResources.conferma, AppResources.annulla);
            if (answer == false) { return; }

            //aggioran il totale
            foreach (StockEnt titolo in App.MainModel.TitoliPortafoglioList)
            {
                if (titolo.Codice == operazioneEnt.Codice)
                {
                    // The operation is taken off the stock's totals before it is removed; for
                    // example, QuantitaTot 100 and an operation of 30 leaves 70, and the
                    // historical value drops by that operation's Controvalore.
                    titolo.QuantitaTot = titolo.QuantitaTot.Value - operazioneEnt.Quantita;
                    titolo.ControvaloreStorico = titolo.ControvaloreStorico - operazioneEnt.Controvalore;
                    //elimina l'operazione
                    for (int j = 0; j < titolo.Operazioni.Count; j++)
                    {
                        // Operations are matched by Guid, not by reference, so an equal copy of
                        // the operation also matches.
                        if (titolo.Operazioni.ElementAt(j).Guid == operazioneEnt.Guid)
                        {
                            // The operations are copied, the match is removed, and a new
                            // collection is assigned to the stock instead of changing the existing
                            // one.
                            List<OperazioneEnt> operazioni = titolo.Operazioni.ToList();
                            operazioni.RemoveAt(j);
                            titolo.Operazioni = operazioni.ToList();
                            CrossSettings.Current.AddOrUpdateValue("forzarefreshportafoglio", true);
                            //se non ci sono più operazioni nel titolo, elimina anche il titolo dall'elenco
                            if (titolo.Operazioni.Count == 0) 
                            {
                                // EliminaSingoloTitolo_Run removes TitoloSelezionato, so the
                                // emptied stock must be selected before it is called.
                                TitoloSelezionato = titolo;
                                await EliminaSingoloTitolo_Run();
                            }
                            App.Storage.PersistTitoliPF<IList<StockEnt>>(App.MainModel.TitoliPortafoglioList);
                            await AggiornaDati();
                            // Returning here ends both loops after the first match; the operations
                            // and possibly the stock list have just changed, so the enumeration
                            // cannot go on.
                            return;
                        }
                    }
                }
            }
        }
        
        public AsyncCommand EliminaTuttiITitoliCommand { get; private set; } 
        private bool CanEliminaTuttiITitoliCommand() 
        { 
            if (App.MainModel.TitoliPortafoglioList == null || App.MainModel.TitoliPortafoglioList.Count == 0)
            { return false;}
            return true;
        }
        /// <summary>
        /// The popup is closed before asking. Declining leaves everything unchanged; confirming
        /// empties the list, persists it, sets the refresh flag, calls RimuoviTitoliPushNonInEssere
        /// and updates the page.
        /// </summary>
        private async Task EliminaTuttiITitoli() 
        {
            ((PortafoglioPage)View).RimuoviPopUpMenu();
            bool answer = await View.DisplayAlert(AppResources.appname, AppResources.confermarimuovitutti, AppResources.conferma, AppResources.annulla);
            if (answer) {
                App.MainModel.TitoliPortafoglioList = new List<StockEnt>();
                App.Storage.PersistTitoliPF<IList<StockEnt>>(App.MainModel.TitoliPortafoglioList);
                CrossSettings.Current.AddOrUpdateValue("forzarefreshportafoglio", true);
				App.MainModel.RimuoviTitoliPushNonInEssere();
		        AggiornaCampiPagina();
			}
        }
        
        public AsyncCommand ChartCommand { get; private set; }
        private bool CanChartCommand() { return true; }
        private async Task  Chart() 
        {
            // The chart view model is initialised before navigation, and Show runs only after the
            // page has been pushed.
            await App.GraficiPortafoglioViewModel.Inizializza();
            await View.Navigation.PushAsync(App.GraficoPortafoglioPage);
            await App.GraficiPortafoglioViewModel.Show(true);
        }

        public AsyncCommand InfoAggiuntiveCommand { get; set; }
        public bool CanInfoAggiuntiveCommand()
        {
            return true;
        }
        public async Task InfoAggiuntive()
        {
            // Runs DettaglioTitoloCommand on the stock chosen through the context menu, then
            // closes the popup.
            DettaglioTitoloCommand.TryExecute(TitoloSelezionato);
            ((PortafoglioPage)View).RimuoviPopUpMenu();
        }


        public AsyncCommand EliminaSingoloTitoloCommand { get; private set; }
        private bool CanEliminaSingoloTitoloCommand() 
        { return true; }
        /// <summary>
        /// Asks for confirmation, removes TitoloSelezionato, and then refreshes the remaining
        /// stocks.
        /// </summary>
        private async Task  EliminaSingoloTitolo() 
        {
            ((PortafoglioPage)View).RimuoviPopUpMenu();
            bool answer = await View.DisplayAlert(AppResources.appname, AppResources.confermaeliminatitolo, AppResources.conferma, AppResources.annulla);
            if (answer == false) { return; }
            await EliminaSingoloTitolo_Run();
            await AggiornaDati();
        }
        
        private async Task  EliminaSingoloTitolo_Run() 
        {
            ((PortafoglioPage)View).RimuoviPopUpMenu();
            // Removal is by reference; if the selected stock is not in the list, nothing is
            // removed, but the list is still persisted and the page updated.
            App.MainModel.TitoliPortafoglioList.Remove(TitoloSelezionato);
            // The model is given a fresh copy of the list after the removal.
            App.MainModel.TitoliPortafoglioList = App.MainModel.TitoliPortafoglioList.ToList();
            App.Storage.PersistTitoliPF<IList<StockEnt>>(App.MainModel.TitoliPortafoglioList);
            CrossSettings.Current.AddOrUpdateValue("forzarefreshportafoglio", true);
			App.MainModel.RimuoviTitoliPushNonInEssere();
		    AggiornaCampiPagina();
        }
        
        /// <summary>
        /// Always the opposite of ValoreTotalePFVisible: true only when the list is empty.
        /// </summary>
        public bool NessunTitoloIsVisible
        {
            get { 
                if (TitoliPortafoglioList == null || TitoliPortafoglioList.Count == 0)
                { return true; }
                return false;
            }
        }

        /// <summary>
        /// Worked out on every read from the copied list, and stocks without a current value are
        /// skipped; for example, 100.50, null and 20 give 120.50.
        /// </summary>
        public decimal ValoreTotalePF
        {
            get {
                decimal tot = default(decimal);
                foreach (StockEnt titolo in TitoliPortafoglioList)
                {
                    if (!titolo.ControvaloreAttuale.HasValue) { continue; }
                    tot = tot + titolo.ControvaloreAttuale.Value;
                }
                return tot;
            }
        }

        private decimal valoreTotalePF;
        /// <summary>
        /// Uses the same sum as ValoreTotalePF but stores it in the field, which ShowDati publishes
        /// to Global.InfoDevice.TotalePtf.
        /// </summary>
        private void CalcolaTotalePF()
         {
            valoreTotalePF = default(decimal);
            foreach (StockEnt titolo in TitoliPortafoglioList)
            {
                if (!titolo.ControvaloreAttuale.HasValue) { continue; }
                valoreTotalePF = valoreTotalePF + titolo.ControvaloreAttuale.Value;
            }
           
        }

        private decimal _performancePF;
        public decimal PerformancePF
        {
            get {
                // When Global.XamarinFormTest is set, each read returns a random whole number from
                // -20 to 19, because the upper bound of Next is exclusive; the stored value is
                // ignored.
                if (Global.XamarinFormTest)
                {
                    Random r = new Random();
                    return r.Next(-20, 20);
                }
                else
                {
                    return _performancePF;
                }
            }
            set {
                // Only a real change raises PropertyChanged, so setting the same value again does
                // not refresh the binding.
                if (_performancePF != value) {
                    _performancePF = value;
                    NotifyPropertyChanged("PerformancePF");
                }            
               
            }
        }

        private decimal _plusMinusPF;
        public decimal PlusMinusPF
        {
            get {
                return _plusMinusPF;
            }
            set {
                // Same rule as PerformancePF: only a changed value is notified.
                if (_plusMinusPF != value) {
                    _plusMinusPF = value;
                    NotifyPropertyChanged("PlusMinusPF");
                }                                
            }
            
        }
        
        public bool ValoreTotalePFVisible
        {
            get {
                if (TitoliPortafoglioList == null || TitoliPortafoglioList.Count == 0)
                { return false; }
                return true;
            }
        }

        /// <summary>
        /// The value in the reference currency of a quantity of the stock at a price, by the rate
        /// (units of the stock's currency for one of the reference currency).
        /// </summary>
        public static decimal? Controvalore(StockEnt titolo, decimal quantita, decimal prezzo, decimal cambio)
        {
            // For market code ".L" the price is divided by 100 before conversion; for example,
            // quantity 10 at 250 with rate 1.2 gives 10 × 2.50 / 1.2 = 20.8333, rounded to 20.83.
            if (titolo.CodiceMkt.ToUpper() == ".L") //un po' particolare, denominazione somma e non differisce il codice
            {
                prezzo = prezzo / 100;
            }
            // A zero rate gives null instead of a division by zero. Math.Round rounds midpoints to
            // even, so 2.345 becomes 2.34.
            if (cambio == 0) { return null; }
            return Math.Round(quantita * prezzo / cambio, 2);
        }

        /// <summary>
        /// Values cannot be converted without the exchange rates, so a null CambiWatchList skips
        /// everything here, including the totals and ShowDati.
        /// </summary>
        private void CalcolaDatiTitoliPF()
        {
            //aggiorna prima i cambi siano aggiornati, a sufficienza se non si chiama l'aggiorna dati
            if (App.MainModel.CambiWatchList == null) { return; }
            decimal plusminus;
            decimal plusminusperc;
            // Only enabled stocks get new values; disabled ones keep what they had, but they are
            // still passed to the portfolio totals below.
            foreach (StockEnt titolo in TitoliPortafoglioList.Where(t => t.IsEnabled == true))
            {
                decimal valCam = 1;
                // A stock without a price is skipped; the others and the totals are still computed.
                if (titolo.Valore == null) { continue; }
                decimal valTitolo = (decimal)titolo.Valore;
                // A missing previous value counts as 0 in the change check below.
                decimal valTotVecchio = titolo.ControvaloreAttuale is null ? 0 : (decimal)titolo.ControvaloreAttuale;
                // Currencies are compared without regard to case; a stock already in the reference
                // currency is valued at rate 1.
                if (titolo.Divisa.ToLower() == CambioRiferimento.ToLower())
                {
                    titolo.ControvaloreAttuale = Controvalore(titolo, (decimal)titolo.QuantitaTot, valTitolo, 1);
                    titolo.ValoreCambio = 1;
                }
                else
                {
                    // The first rate whose DivisaA matches the stock's currency is used. With no
                    // match, valCam stays 1 and the price is taken unconverted.
                    CambioEnt valoreCambio = App.MainModel.CambiWatchList.Where(c=>c.DivisaA.ToLower()==titolo.Divisa.ToLower()).FirstOrDefault();
                    if (valoreCambio != null) { valCam = valoreCambio.Valore; } 
                    titolo.ValoreCambio = valCam;
                    titolo.ControvaloreAttuale = Controvalore(titolo, (decimal)titolo.QuantitaTot, valTitolo, valCam);

                    // Only the converted branch marks a change. For example, a previous value of
                    // null (0) and a new value of 120 sets "S"; nothing here clears the mark.
                    if (titolo.ControvaloreAttuale != valTotVecchio) { titolo.ValoreCambiato = "S"; }
                }
                
                // Both totals are zeroed before each stock, so every CalcolPlusMinus call starts
                // from zero rather than from the previous stock's figures.
                plusminus = 0;
                plusminusperc = 0;


                Global.CalcolPlusMinus(titolo, ref plusminus, ref plusminusperc);
                titolo.Risultato = plusminus;
                titolo.RisultatoPerc = plusminusperc;
            }
            //calcolo il pl della porfolio come somma di tutti i titoli del portafolgio            
            plusminus = 0;
            plusminusperc = 0;
            decimal controvaloreTotaleAttuale = 0;
            decimal controvaloreTotaleStorico = 0;
            decimal valoreTotale = 0;
            // The portfolio result is computed by Global over the whole model list, disabled
            // stocks included.
            Global.CalcolPlusMinusPF(App.MainModel.TitoliPortafoglioList, ref plusminus, ref plusminusperc, ref controvaloreTotaleStorico, ref controvaloreTotaleAttuale, ref valoreTotale);
            
            PerformancePF= plusminusperc;
            PlusMinusPF = plusminus;
            // The current total is saved in the "totalepf" setting.
            CrossSettings.Current.AddOrUpdateValue("totalepf", controvaloreTotaleAttuale);
            // Re-sorts, recomputes the displayed total and notifies the page with the new values.
            ShowDati();
        }
        
    }
}

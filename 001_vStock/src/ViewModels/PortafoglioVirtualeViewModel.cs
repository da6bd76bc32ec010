/*
 * Runs the page that shows the virtual portfolios and the stocks held in the selected one. The
 * stock list for the page is taken from the shared App.MainModel.TitoliPVList, filtered to the
 * current portfolio's Id and sorted by code, and the last result is cached in a field that several
 * commands read. An Id of 0 marks a placeholder portfolio, shown when none exist, and blocks edit,
 * delete and adding stocks. A refresh fetches quotes for the listed codes, updates prices,
 * recomputes each stock's value and the portfolio totals, sets alert flags, saves the stocks and
 * notifies the bindings. Deleting an operation, one stock or every stock saves the change and then
 * runs that same refresh.
 */
namespace vStock.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Plugin.Settings;
    using vStock.Common;
    using vStock.Common.Entities;
    using vStock.Common.Services;
    using vStock.Resx;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class PortafoglioVirtualeViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so every instance of this view model shares the selected position; -1 means
        /// nothing has been chosen yet.
        /// </summary>
        static int _portafogliVirtualiListIndex = -1;

        /// <summary>
        /// Read by the TitoliPVList getter to choose ascending or descending order by code;
        /// SortDati flips it and Inizializza resets it.
        /// </summary>
        SortModalitaEnum sortModalita = SortModalitaEnum.Ascending;
        SortTipoEnum sortTipo = SortTipoEnum.Codice;

        ContentPage _view;
        PortafoglioVirtuale _currentPortafoglioVirtuale;
        /// <summary>
        /// Cache of the last filtered and sorted list built by the TitoliPVList getter;
        /// CanSortDatiCommand, CanEliminaTuttiITitoliCommand, AggiornaDati_run and
        /// EliminaOperazione read it directly, so they see the list as of the last time the getter
        /// ran.
        /// </summary>
        IList<StockEnt> titoliPVList = new List<StockEnt>();
        
        /// <summary>
        /// Each command pairs an async handler with its CanExecute check; the three portfolio
        /// commands wrap their Can properties in lambdas, so the check is evaluated again on each
        /// query.
        /// </summary>
        public PortafoglioVirtualeViewModel()
        {
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati, CanAggiornaDatiCommand);
            AggiungiTitoloCommand = new AsyncCommand(AggiungiTitolo, CanAggiungiTitoloCommand);
            EliminaOperazioneCommand = new AsyncCommand<OperazioneEnt>(EliminaOperazione, CanEliminaOperazioneCommand);
            EliminaTuttiITitoliCommand = new AsyncCommand(EliminaTuttiITitoli, CanEliminaTuttiITitoliCommand);
            SortDatiCommand = new AsyncCommand(SortDati, CanSortDatiCommand);
            MoreCommandsCommand = new AsyncCommand(MoreCommands, CanMoreCommandsCommand);
            StockContextMenuCommand = new AsyncCommand<StockEnt>(StockContextMenu, CanStockContextMenu);
            EliminaSingoloTitoloCommand = new AsyncCommand(EliminaSingoloTitolo, CanEliminaSingoloTitoloCommand);
            InfoAggiuntiveCommand = new AsyncCommand(InfoAggiuntive, CanInfoAggiuntiveCommand);

            NuovoPortafoglioVirtualeCommand = new AsyncCommand(NuovoPortafoglioVirtuale, () => CanNuovoPortafoglioVirtuale);
            ModificaPortafoglioVirtualeCommand = new AsyncCommand(ModificaPortafoglioVirtuale, () => CanModificaPortafoglioVirtuale);
            EliminaPortafoglioVirtualeCommand = new AsyncCommand(EliminaPortafoglioVirtuale, () => CanEliminaPortafoglioVirtuale);

        }

        /// <summary>
        /// Waits for the start-up data, then either sets up the placeholder portfolio when there
        /// are none or selects the first one, and resets the sort order.
        /// </summary>
        public override async Task Inizializza()
        {
            await AttendiInfoIniziali(View);
            if (PortafogliVirtualiList == null || PortafogliVirtualiList.Count == 0)
            {
                ControllaPortafoglioTemporaneo();
            }
            else
            {
                _currentPortafoglioVirtuale = PortafogliVirtualiList[0];
            }
            sortModalita = SortModalitaEnum.Ascending;
            sortTipo = SortTipoEnum.Codice;
        }

        public override ContentPage View
        {
            get { return _view; }
            set { _view = value; }
        }

        /// <summary>
        /// Rebuilt on every read: keeps the model's stocks whose PortafoglioVirtuale equals the
        /// current portfolio's Id, then orders them by Codice following sortModalita. The result
        /// also replaces the titoliPVList cache.
        /// </summary>
        public IList<StockEnt> TitoliPVList
        {
            get
            {
                // With no model list yet, the cache is reset to an empty list so the readers of
                // the field see no stocks.
                if (App.MainModel.TitoliPVList == null)
                {
                    titoliPVList = new List<StockEnt>();
                    return titoliPVList;
                }

                titoliPVList = App.MainModel.TitoliPVList.Where(s => s.PortafoglioVirtuale == _currentPortafoglioVirtuale.Id).ToList();
                if (sortModalita == SortModalitaEnum.Ascending)
                {
                    titoliPVList = titoliPVList.OrderBy(k => k.Codice).ToList();
                }
                else
                {
                    titoliPVList = titoliPVList.OrderByDescending(k => k.Codice).ToList();
                }


                return titoliPVList;
            }
        }

        /// <summary>
        /// Sets AlertAbilitato on each stock when at least one push entry with the same code has
        /// its alert enabled.
        /// </summary>
        void AggiornaStatoAlertTitolo()
        {

            // Skips when there are no titles; with no push titles every flag is cleared.
            if (App.MainModel.TitoliPVList.Count() == 0)
            {
                return;
            }

            foreach (StockEnt stockEnt in App.MainModel.TitoliPVList)
            {
                stockEnt.AlertAbilitato =
                    App.MainModel.TitoliPush.Count(t => t.Codice == stockEnt.Codice && t.AlertAbilitato) > 0;
            }
        }

        /// <summary>
        /// Makes the bindings re-read the stock list and the empty-list flag, and re-checks whether
        /// sort and delete-all can run, since both depend on the cached list.
        /// </summary>
        void AggiornaCampiPagina()
        {
            NotifyPropertyChanged(nameof(TitoliPVList));
            NotifyPropertyChanged(nameof(NessunTitoloIsVisible));
            SortDatiCommand.RaiseCanExecuteChanged();
            EliminaTuttiITitoliCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns a new List each call, so adding to or removing from the result leaves the
        /// model's collection as it was; changes go through App.MainModel.PortafogliVirtualiList.
        /// </summary>
        public List<PortafoglioVirtuale> PortafogliVirtualiList
        {
            get { return App.MainModel.PortafogliVirtualiList.ToList(); }
        }

        public PortafoglioVirtuale CurrentPortafoglioVirtuale
        {
            get { return _currentPortafoglioVirtuale; }
            set
            {
                _currentPortafoglioVirtuale = value;
                NotifyPropertyChanged(nameof(CurrentPortafoglioVirtuale));
            }
        }

        /// <summary>
        /// With the static index still at -1 the getter moves it to 0, so a reader always gets at
        /// least the first position.
        /// </summary>
        public int PortafogliVirtualiListIndex
        {
            get
            {
                if (_portafogliVirtualiListIndex == -1)
                    _portafogliVirtualiListIndex++;
                return _portafogliVirtualiListIndex;

            }
            set
            {
                // Negative values only raise the change notice; the stored index and the current
                // portfolio keep their values.
                if (value > -1)
                {
                    _portafogliVirtualiListIndex = value;
                    if (value != -1)
                    {
                        // Picks the portfolio at the new position and starts a data refresh for
                        // its stocks.
                        _currentPortafoglioVirtuale = PortafogliVirtualiList[_portafogliVirtualiListIndex];
                        AggiornaDatiCommand.TryExecute();
                    }
                    AggiornaCampiPagina();
                    NotifyPropertyChanged(nameof(CurrentPortafoglioVirtuale));
                    NotifyPropertyChanged(nameof(CanModificaPortafoglioVirtuale));
                    NotifyPropertyChanged(nameof(CanEliminaPortafoglioVirtuale));
                    SettaApplicationBar();
                }
                NotifyPropertyChanged(nameof(PortafogliVirtualiListIndex));
            }
        }

        //New Port
        public AsyncCommand NuovoPortafoglioVirtualeCommand { get; private set; }

        /// <summary>
        /// True while the number of portfolios is below Global.NumeroMaxPortVirtuali.
        /// </summary>
        public bool CanNuovoPortafoglioVirtuale
        {
            get { return PortafogliVirtualiList.Count < Global.NumeroMaxPortVirtuali; }
        }

        public async Task NuovoPortafoglioVirtuale()
        {

            // Creation is allowed when the first entry is the placeholder, when the count is below
            // the trial limit, or when the count has reached that limit and App.CheckFullVersion()
            // succeeds. For example, with a trial limit of 3 and three real portfolios, only the
            // full version can add a fourth.
            if (PortafogliVirtualiList[0].Id == 0 || PortafogliVirtualiList.Count < Global.NumeroMaxPortVirtualiTrial
                || (PortafogliVirtualiList.Count > Global.NumeroMaxPortVirtualiTrial - 1 && App.CheckFullVersion()))
            {
                // The management page is shown first and its view model is then set up in Nuovo
                // mode with no portfolio.
                await View.Navigation.PushAsync(App.GestionePortafoglioVirtualePage);
                App.GestionePortafoglioVirtualeViewModel.Inizializza(null, TipoAzioneEnum.Nuovo);
            }
        }

        //Mod Port
        public AsyncCommand ModificaPortafoglioVirtualeCommand { get; private set; }

        public bool CanModificaPortafoglioVirtuale
        {
            // The placeholder (Id 0) cannot be edited.
            get { return _currentPortafoglioVirtuale != null && _currentPortafoglioVirtuale.Id != 0; }
        }

        public async Task ModificaPortafoglioVirtuale()
        {
            if (_currentPortafoglioVirtuale != null && _currentPortafoglioVirtuale.Id != 0)
            {
                await View.Navigation.PushAsync(App.GestionePortafoglioVirtualePage);
                App.GestionePortafoglioVirtualeViewModel.Inizializza(_currentPortafoglioVirtuale,
                    TipoAzioneEnum.Modifica);
            }
        }

        //Del Port
        public AsyncCommand EliminaPortafoglioVirtualeCommand { get; private set; }

        public bool CanEliminaPortafoglioVirtuale
        {
            get { return _currentPortafoglioVirtuale != null && _currentPortafoglioVirtuale.Id != 0; }
        }

        /// <summary>
        /// After confirming there is a real portfolio, opens the management page, sets it up in
        /// Elimina mode with the current portfolio and then calls its delete step directly.
        /// </summary>
        public async Task EliminaPortafoglioVirtuale()
        {
            if (_currentPortafoglioVirtuale != null && _currentPortafoglioVirtuale.Id != 0)
            {
                await View.Navigation.PushAsync(App.GestionePortafoglioVirtualePage);

                App.GestionePortafoglioVirtualeViewModel.Inizializza(_currentPortafoglioVirtuale,
                    TipoAzioneEnum.Elimina);
                App.GestionePortafoglioVirtualeViewModel.EliminaPortVirtuale();
            }
        }

        /// <summary>
        /// Builds a placeholder portfolio with Id 0 and makes it the current one.
        /// </summary>
        public void ControllaPortafoglioTemporaneo(Boolean EliminaPortVirtuale)
        {
            PortafoglioVirtuale pvTemp = new PortafoglioVirtuale
            {
                Codice = "(Empty)",
                Controvalore = null,
                Descrizione = AppResources.nessunportvirtuale,
                Id = 0,
                Liquidita = null,
                NumTitoli = 0
            };
            PortafogliVirtualiList.Add(pvTemp);
            CurrentPortafoglioVirtuale = pvTemp;
        }

        /// <summary>
        /// Keeps the placeholder rule: with no portfolios, a placeholder with Id 0 is added to the
        /// model list and made current; with more than one entry where the first is the
        /// placeholder, the placeholder is removed.
        /// </summary>
        public void ControllaPortafoglioTemporaneo()
        {

            if (PortafogliVirtualiList == null || PortafogliVirtualiList.Count == 0)
            {
                // The model stock list is replaced with an empty collection, as no real portfolio
                // exists to hold stocks.
                App.MainModel.TitoliPVList = new ObservableCollection<StockEnt>();
                // The setter ignores -1 apart from its change notice, so the getter then reports
                // 0, the position of the placeholder about to be added.
                PortafogliVirtualiListIndex = -1;
                App.MainModel.TitoliPVList = new ObservableCollection<StockEnt>();
                CurrentPortafoglioVirtuale = new PortafoglioVirtuale
                {
                    Codice = "Empty",
                    Controvalore = null,
                    Descrizione = AppResources.nessunportvirtuale,
                    Id = 0,
                    Liquidita = null,
                    NumTitoli = 0
                };
                App.MainModel.PortafogliVirtualiList.Add(CurrentPortafoglioVirtuale);
            }
            else if (PortafogliVirtualiList != null && PortafogliVirtualiList.Count > 1 &&
                     App.MainModel.PortafogliVirtualiList[0].Id == 0)
            {
                App.MainModel.PortafogliVirtualiList.RemoveAt(0);
                // The current portfolio moves to the new first entry only if it was unset or still
                // the placeholder; a real selection is kept.
                if (_currentPortafoglioVirtuale == null || _currentPortafoglioVirtuale.Id == 0)
                    CurrentPortafoglioVirtuale = App.MainModel.PortafogliVirtualiList[0];

            }

            // The Can properties and the list are announced by name so the bindings pick up the
            // changed portfolio set.
            NotifyPropertyChanged("CanModificaPortafoglioVirtuale");
            NotifyPropertyChanged("CanEliminaPortafoglioVirtuale");
            NotifyPropertyChanged("CanNuovoPortafoglioVirtuale");
            NotifyPropertyChanged("PortafogliVirtualiList");

        }

        /// <summary>
        /// Entry point for other code to refresh this page: re-announces the list, the current
        /// portfolio and the index, re-checks the new-portfolio command, and starts a refresh only
        /// if one is not already running.
        /// </summary>
        public void AggiornaDatiPV()
        {
            NotifyPropertyChanged(nameof(TitoliPVList));
            NotifyPropertyChanged(nameof(CurrentPortafoglioVirtuale));
            NotifyPropertyChanged(nameof(PortafogliVirtualiList));
            NotifyPropertyChanged(nameof(PortafogliVirtualiListIndex));
            NuovoPortafoglioVirtualeCommand.RaiseCanExecuteChanged();
            if (!AggiornaDatiCommand.IsRunning)
                AggiornaDatiCommand.TryExecute();
        }

        public AsyncCommand<StockEnt> StockContextMenuCommand { get; private set; }

        bool CanStockContextMenu(StockEnt stockEnt)
        {

            return true;
        }

        /// <summary>
        /// Shows the popup with the stock actions instead of the settings ones and keeps the chosen
        /// stock in TitoloSelezionato, which the delete and details commands use later.
        /// </summary>
        async Task StockContextMenu(StockEnt stockEnt)
        {
            StockMenuIsVisible = true;
            SettingsMenuIsVisible = false;
            TitoloSelezionato = stockEnt;
            ((Views.PortafoglioVirtualePage)View).ShowPopUpMenu();
        }


        public AsyncCommand MoreCommandsCommand { get; private set; }

        bool CanMoreCommandsCommand()
        {

            return true;
        }

        /// <summary>
        /// Opens the same popup with the settings actions instead of the stock ones.
        /// </summary>
        async Task MoreCommands()
        {
            StockMenuIsVisible = false;
            SettingsMenuIsVisible = true;

            ((Views.PortafoglioVirtualePage)View).ShowPopUpMenu();
        }


        public AsyncCommand AggiornaDatiCommand { get; private set; }

        bool CanAggiornaDatiCommand()
        {
            // Reading TitoliPVList here also rebuilds the cached list for the current portfolio.
            return TitoliPVList.Count() > 0;
        }

        public AsyncCommand AggiornaAlertCommand { get; private set; }

        bool CanAggiornaAlert()
        {
            return true;
        }


        /// <summary>
        /// Refresh path: quotes are requested for the codes in the cached list, then written into
        /// the model's stocks, then values, totals and alert flags are recomputed before the stocks
        /// are saved and the page is updated.
        /// </summary>
        public override async Task AggiornaDati_run()
        {
            if (App.MainModel.TitoliPVList == null || App.MainModel.TitoliPVList.Count == 0)
            {
                // With no stock left there is nothing to quote, but the totals are recomputed (to
                // none), so the old ones are not kept.
                CalcolaDatiTitoliPV();
                return;
            }
            IStockService stockService = new StockServices("virtual portfolio stock");
            // The progress handler is attached only while quotes are being fetched and detached
            // right after.
            stockService.StockProgressEvent += StockService_StockProgressEvent;
            PercentualeCaricamento = "";
            var codici = titoliPVList.Select(m => m.Codice).ToList();
            var stockQuotes = await stockService.GetStockQuote(codici);
            stockService.StockProgressEvent -= StockService_StockProgressEvent;
            try
            {
                // An error while applying the quotes is shown in an alert and the refresh goes on
                // with the prices it has.
                await AggiornaPrezzi(stockQuotes.ToList(), App.MainModel.TitoliPVList);
            }
            catch (Exception ex)
            {
                await App.MainModel.MasterView.DisplayAlert("vStock error", ex.ToString(), "ok");
            }


            if (App.MainModel.TitoliPVList.Count > 0)
            {
                CalcolaDatiTitoliPV();
            }
            AggiornaStatoAlertTitolo();
            await App.Storage.PersistTitoliPV(App.MainModel.TitoliPVList);
            AggiornaCampiPagina();
            // Runs last, after the recomputed values have been saved and shown.
            RemovePriceChanged();
        }


        public AsyncCommand AggiungiTitoloCommand { get; private set; }

        bool CanAggiungiTitoloCommand()
        {
            return true;
        }

        /// <summary>
        /// The placeholder cannot hold stocks, so the user gets a message instead; otherwise the
        /// add page is set up for a virtual buy tied to the current portfolio's Id and list
        /// position before it is shown.
        /// </summary>
        async Task AggiungiTitolo()
        {
            if (_currentPortafoglioVirtuale.Id == 0)
            {
                await View.DisplayAlert(AppResources.appname, AppResources.nessunportvirtuale, "Ok");
            }
            else
            {
                App.AggiungiAlPortafoglioViewModel.Inizializza(tipoRichiesta.titoloVirtuale, TipoOperazioneEnum.Acquisto, true,
                    _currentPortafoglioVirtuale.Id, _portafogliVirtualiListIndex);
                await View.Navigation.PushAsync(App.AggiungiPortafoglioPage);
            }

        }

        public AsyncCommand SortDatiCommand { get; private set; }

        bool CanSortDatiCommand()
        {
            return titoliPVList.Count() > 0;
        }

        /// <summary>
        /// Flips the sort order; AggiornaCampiPagina makes the bindings read TitoliPVList again,
        /// which applies the new order.
        /// </summary>
        async Task SortDati()
        {
            if (sortModalita == SortModalitaEnum.Ascending)
            {
                sortModalita = SortModalitaEnum.Descending;
            }
            else
            {
                sortModalita = SortModalitaEnum.Ascending;
            }
            AggiornaCampiPagina();
        }

        //Op
        public AsyncCommand<OperazioneEnt> EliminaOperazioneCommand { get; private set; }

        bool CanEliminaOperazioneCommand(OperazioneEnt operazioneEnt)
        {
            return true;
        }

        /// <summary>
        /// After the user confirms, undoes an operation on a stock with the same code: quantity and
        /// historic value go down by the operation's amounts and its value goes back to the
        /// portfolio's cash. For example, 30 shares with a 10-share operation worth 500 leave 20
        /// shares, 500 less historic value and 500 more Liquidita.
        /// </summary>
        async Task EliminaOperazione(OperazioneEnt operazioneEnt)
        {
            if (!await View.DisplayAlert(AppResources.appname, AppResources.confermaeliminaoper,
                    AppResources.conferma, AppResources.annulla))
            {
                return;
            }
            foreach (var title in this.titoliPVList)
            {
                if (title.Codice == operazioneEnt.Codice)
                {
                    title.QuantitaTot -= operazioneEnt.Quantita;
                    title.ControvaloreStorico -= operazioneEnt.Controvalore;
                    _currentPortafoglioVirtuale.Liquidita += operazioneEnt.Controvalore;

                    int op = 0;
                    // Operazioni is copied into a List so it can be counted and searched by
                    // position.
                    title.Operazioni = title.Operazioni.ToList();
                    foreach (var operazione in title.Operazioni)
                    {
                        for (int i = 0; i < title.Operazioni.Count; i++)
                        {
                            // Operations are matched by Guid; the first match is removed and
                            // handled, and the method then returns.
                            if (title.Operazioni.ElementAt(i).Guid == operazioneEnt.Guid)
                            {
                                List<OperazioneEnt> ops = title.Operazioni.ToList();
                                ops.RemoveAt(i);
                                title.Operazioni = ops.ToList();
                                // Stores a settings flag telling the real portfolio to refresh.
                                CrossSettings.Current.AddOrUpdateValue("forzarefreshportafoglio", true);

                                // A stock with no operations left is removed from the list through
                                // the single-stock delete step.
                                if (title.Operazioni.Count == 0)
                                {
                                    TitoloSelezionato = title;
                                    await EliminaSingoloTitolo_run();
                                }

                                App.Storage.PersistTitoliPV(App.MainModel.TitoliPVList);
                                // Portfolios are saved too, because Liquidita of the current one
                                // changed.
                                await App.Storage.PersistPortafogliVirtuali(App.MainModel.PortafogliVirtualiList);
                                await AggiornaDati();
                                ShowDati();
                                return;

                            }
                        }

                        op++;

                    }
                }
            }

        }

        //Del All
        public AsyncCommand EliminaTuttiITitoliCommand { get; private set; }

        bool CanEliminaTuttiITitoliCommand()
        {
            if (titoliPVList == null || titoliPVList.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Closes the popup, asks for confirmation, then removes every stock of the current
        /// portfolio from the shared model list.
        /// </summary>
        async Task EliminaTuttiITitoli()
        {
            ((Views.PortafoglioVirtualePage)View).RimuoviPopUpMenu();
            if (!await View.DisplayAlert(AppResources.appname, AppResources.confermarimuovitutti,
                    AppResources.conferma, AppResources.annulla))
            {
                return;
            }

            // Walks the list from the end so RemoveAt never shifts an item that has yet to be
            // checked.
            for (int i = App.MainModel.TitoliPVList.Count - 1; i >= 0; i--)
            {
                if (App.MainModel.TitoliPVList[i].PortafoglioVirtuale == _currentPortafoglioVirtuale.Id)
                    App.MainModel.TitoliPVList.RemoveAt(i);
            }
            await App.Storage.PersistTitoliPV(App.MainModel.TitoliPVList);
            // Push entries for codes no longer held are pruned after the save.
            App.MainModel.RimuoviTitoliPushNonInEssere();
            AggiornaCampiPagina();
            await AggiornaDati();
            ShowDati();

        }

        //Del
        public AsyncCommand EliminaSingoloTitoloCommand { get; private set; }

        bool CanEliminaSingoloTitoloCommand()
        {

            return true;
        }

        /// <summary>
        /// Closes the popup and, after confirmation, removes the stock picked from the context menu
        /// and refreshes the data.
        /// </summary>
        async Task EliminaSingoloTitolo()
        {
            ((Views.PortafoglioVirtualePage)View).RimuoviPopUpMenu();
            if (!await View.DisplayAlert(AppResources.appname, AppResources.confermaeliminatitolo,
                    AppResources.conferma, AppResources.annulla))
            {
                return;
            }

            await EliminaSingoloTitolo_run();
            await AggiornaDati();
            ShowDati();

        }

        /// <summary>
        /// Removes TitoloSelezionato from the model list and reassigns the list as a new copy
        /// before saving it, pruning push entries and updating the page.
        /// </summary>
        async Task EliminaSingoloTitolo_run()
        {

            App.MainModel.TitoliPVList.Remove(TitoloSelezionato);
            App.MainModel.TitoliPVList = App.MainModel.TitoliPVList.ToList();
            await App.Storage.PersistTitoliPV(App.MainModel.TitoliPVList);
            App.MainModel.RimuoviTitoliPushNonInEssere();
            AggiornaCampiPagina();

        }

        //infoaggiuntive
        public AsyncCommand InfoAggiuntiveCommand { get; private set; }

        bool CanInfoAggiuntiveCommand()
        {
            return true;
        }

        /// <summary>
        /// Opens the detail view for the stock picked from the context menu, then closes the popup.
        /// </summary>
        async Task InfoAggiuntive()
        {
            DettaglioTitoloCommand.TryExecute(TitoloSelezionato);

            ((Views.PortafoglioVirtualePage)View).RimuoviPopUpMenu();
        }

        
        public void SettaApplicationBar()
        {
        }

        /// <summary>
        /// True when the current portfolio has no stocks, so the page can show its empty message.
        /// </summary>
        public bool NessunTitoloIsVisible
        {
            get
            {
                if (TitoliPVList == null || TitoliPVList.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool PortafoglioVirtualeIsVisible
        {
            get
            {
                // In Xamarin Forms test mode the portfolio area is always visible, whatever the
                // list holds.
                if (Global.XamarinFormTest)
                {
                    return true;
                }
                if (TitoliPVList == null || TitoliPVList.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Recomputes the value and result of each enabled stock of the current portfolio, then the
        /// portfolio totals.
        /// </summary>
        private void CalcolaDatiTitoliPV()
        {
            int percentualeTot = 100;
            foreach (var componenteTitoloPVList in TitoliPVList.Where(t => t.IsEnabled))
            {
                decimal cambioTitolo = decimal.One;
                decimal valoreAttualeOrigin = 0;
                decimal? controvaloreVecchio;
                // The value before the update is kept to detect a change; a missing one counts as
                // 0.
                if (componenteTitoloPVList.ControvaloreAttuale == null)
                {
                    controvaloreVecchio = 0;
                }
                else
                {
                    controvaloreVecchio = componenteTitoloPVList.ControvaloreAttuale;
                }

                if (componenteTitoloPVList.Valore != null)
                {
                    valoreAttualeOrigin = (decimal)componenteTitoloPVList.Valore;
                }
                // Prices on the .L market are divided by 100 before use, so 250 becomes 2.5 and 10
                // shares are worth 25.
                if (componenteTitoloPVList.CodiceMkt.ToUpper() == ".L")
                {
                    valoreAttualeOrigin = valoreAttualeOrigin / 100;
                }

                // Same currency as the reference: value is quantity times price rounded to 2
                // places, e.g. 10 × 250 = 2500, with an exchange rate of 1.
                if (componenteTitoloPVList.Divisa.ToLower() == CambioRiferimento.ToLower())
                {
                    componenteTitoloPVList.ControvaloreAttuale = Math.Round(
                        (decimal)(componenteTitoloPVList.QuantitaTot * valoreAttualeOrigin), 2);
                    componenteTitoloPVList.ValoreCambio = cambioTitolo;
                }
                else
                {
                    // Other currencies use the first watch-list rate whose target currency
                    // matches, compared ignoring case; with no match the rate stays 1.
                    CambioEnt tempcambioTitolo = App.MainModel.CambiWatchList
                        .Where(c => c.DivisaA.ToLower() == componenteTitoloPVList.Divisa.ToLower()).FirstOrDefault();
                    if (tempcambioTitolo != null)
                    {
                        cambioTitolo = tempcambioTitolo.Valore;
                    }
                    componenteTitoloPVList.ValoreCambio = cambioTitolo;
                    // The value is divided by the rate, e.g. 2500 / 1.2 = 2083.33 after rounding;
                    // a rate of 0 leaves the value null instead of dividing.
                    if (cambioTitolo != 0)
                    {
                        componenteTitoloPVList.ControvaloreAttuale = Math.Round(
                            (decimal)((componenteTitoloPVList.QuantitaTot * valoreAttualeOrigin) / cambioTitolo),
                            2);
                    }
                    else
                    {
                        componenteTitoloPVList.ControvaloreAttuale = null;
                    }
                }


                decimal performance = 0;
                decimal performancePerc = 0;
                // Global.CalcolPlusMinus fills the absolute and percent result for the stock.
                Global.CalcolPlusMinus(componenteTitoloPVList, ref performance, ref performancePerc);
                componenteTitoloPVList.Risultato = performance;
                componenteTitoloPVList.RisultatoPerc = performancePerc;
                // ValoreCambiato is set to "S" whenever the value differs from the one before the
                // update.
                if (controvaloreVecchio != componenteTitoloPVList.ControvaloreAttuale)
                {
                    componenteTitoloPVList.ValoreCambiato = "S";
                }
            }

            decimal performatotpf = 0;
            decimal performatotpfPerc = 0;
            decimal controvaloreOrigintotptf = 0;
            decimal controvaloreTotPF = 0;
            decimal valoreTotale = 0;
            // Portfolio totals are computed over the whole filtered list, stocks that are not
            // enabled included.
            Global.CalcolPlusMinusPF(TitoliPVList, ref performatotpf, ref performatotpfPerc, ref controvaloreOrigintotptf,
                ref controvaloreTotPF, ref valoreTotale);
            _currentPortafoglioVirtuale.Controvalore = controvaloreTotPF;
            _currentPortafoglioVirtuale.Performance = performatotpf;
            _currentPortafoglioVirtuale.PerformancePerc = performatotpfPerc;
            // Percent result including cash: total result divided by the original cost plus
            // Liquidita, times 100, e.g. 50 / (900 + 100) × 100 = 5. With Liquidita null, the
            // lifted nullable arithmetic makes the result null.
            _currentPortafoglioVirtuale.PerformanceConLiquiditaPerc =
                (performatotpf / (controvaloreOrigintotptf + _currentPortafoglioVirtuale.Liquidita)) *
                percentualeTot;
            StatusBarVisible = false;
            ShowDati();
        }

        /// <summary>
        /// Tells the bindings to re-read the stock list, the current portfolio and the visibility
        /// of the portfolio area.
        /// </summary>
        public override void ShowDati()
        {
            NotifyPropertyChanged(nameof(TitoliPVList));
            NotifyPropertyChanged(nameof(CurrentPortafoglioVirtuale));
            NotifyPropertyChanged(nameof(PortafoglioVirtualeIsVisible));
        }



    }
}

/*
 * Records one operation of the type given to Inizializza on a stock, in the real portfolio or in a
 * virtual one, depending on the request type. Inizializza resets the card and must run first,
 * since it sets the request, the operation type and the portfolio id that Conferma reads. The
 * search text drives AggiornaRicerca, which asks RicercaTitoloViewModel.Cerca for matches, and
 * TitoloScelto picks one. Conferma checks the inputs and converts the amount with Cambio. It
 * appends the operation to the held stock, or adds the chosen stock to the list. It then saves the
 * list in App.MainModel and Storage, refreshes the matching portfolio view model and closes the
 * page.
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
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// A buy operation of a stock (found by the search) for the portfolio or a virtual one:
    /// quantity and price in the stock's currency, commissions in the reference currency. The
    /// operation's amount is kept in the reference currency, as the current value it is compared with.
    /// </summary>
    public class AggiungiAlPortafoglioViewModel : BaseModel
    {
        /// <summary>
        /// Chooses both the list Conferma changes (real portfolio or virtual) and how it is saved
        /// and refreshed.
        /// </summary>
        private tipoRichiesta richiesta;
        private TipoOperazioneEnum tipoOperazione;
        /// <summary>
        /// Matched against each stock's PortafoglioVirtuale, and for a virtual portfolio also used
        /// to find the portfolio whose cash pays.
        /// </summary>
        private int idPortafoglioVirtuale;
        private int indicePortafoglio;

        public AggiungiAlPortafoglioViewModel()
        {
            CercaTitoloCommand = new AsyncCommand(CercaTitolo);
            ConfermaCommand = new AsyncCommand(Conferma);
        }

        public override ContentPage View { get; set; }

        /// <summary>
        /// Resets every input, so a reused instance never shows the previous operation's stock,
        /// numbers or results.
        /// </summary>
        public void Inizializza(tipoRichiesta richiesta, TipoOperazioneEnum tipoOperazione, bool ricerca, int idPortafoglioVirtuale, int indicePortafoglio)
        {
            this.richiesta = richiesta;
            this.tipoOperazione = tipoOperazione;
            this.idPortafoglioVirtuale = idPortafoglioVirtuale;
            this.indicePortafoglio = indicePortafoglio;
            TitoloSelezionato = null;
            Quantita = Prezzo = Commissioni = "";
            // The flag is raised only around this reset, so the text-change handling can tell the
            // view model's own clearing from the user's typing.
            CambioRicercaDisattivato = true;
            DescrizioneParziale = "";
            CambioRicercaDisattivato = false;
            TitoliList = new List<StockEnt>();
            // The caller decides whether the search panel opens at once; CercaTitoloCommand opens
            // it later otherwise.
            RicercaTitoliIsVisible = ricerca;
            ElencoTitoliIsVisible = false;
            AbilitaTabTitolo();
        }

        /// <summary>True while the view model itself changes the search text: no search is made.</summary>
        public bool CambioRicercaDisattivato { get; private set; }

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

        private bool ricercaTitoliIsVisible;
        public bool RicercaTitoliIsVisible
        {
            get { return ricercaTitoliIsVisible; }
            set { ricercaTitoliIsVisible = value; NotifyPropertyChanged("RicercaTitoliIsVisible"); }
        }

        private bool elencoTitoliIsVisible;
        public bool ElencoTitoliIsVisible
        {
            get { return elencoTitoliIsVisible; }
            set { elencoTitoliIsVisible = value; NotifyPropertyChanged("ElencoTitoliIsVisible"); }
        }

        private bool tabTitoloVisible;
        public bool TabTitoloVisible
        {
            get { return tabTitoloVisible; }
            set { tabTitoloVisible = value; NotifyPropertyChanged("TabTitoloVisible"); }
        }

        private bool tabCommissioniVisible;
        public bool TabCommissioniVisible
        {
            get { return tabCommissioniVisible; }
            set { tabCommissioniVisible = value; NotifyPropertyChanged("TabCommissioniVisible"); }
        }

        public void AbilitaTabTitolo()
        {
            TabTitoloVisible = true;
            TabCommissioniVisible = false;
        }

        public void AbilitaTabCommissioni()
        {
            TabTitoloVisible = false;
            TabCommissioniVisible = true;
        }

        public string Quantita { get; set; }
        public string Prezzo { get; set; }
        public string Commissioni { get; set; }

        /// <summary>The stock chosen, with its currency, or the invitation to search one.</summary>
        public string DescrizioneTitolo
        {
            get
            {
                var t = TitoloSelezionato;
                // For example, code "ABC", description "Abc Corp" and currency "USD" give "ABC Abc
                // Corp (USD)".
                return t == null ? AppResources.cercatitolo : t.Codice + " " + t.Descrizione + " (" + t.Divisa + ")";
            }
        }

        /// <summary>The stocks whose name holds the text typed; no text, no search.</summary>
        public async Task AggiornaRicerca()
        {
            // The text changes before the binding brings it here.
            await Task.Yield();
            // The text searched is kept so the result can be checked against the text shown when
            // the search ends.
            string testo = DescrizioneParziale?.Trim();
            var trovati = await RicercaTitoloViewModel.Cerca(this, testo);
            // A slower, older search must not overwrite a newer one: if "en" is still pending when
            // the user has typed "eni", the "en" results are dropped and the later call fills the
            // list.
            if (testo != DescrizioneParziale?.Trim())
                return;
            TitoliList = trovati;
            ElencoTitoliIsVisible = TitoliList.Count > 0;
        }

        public void TitoloScelto(StockEnt titolo)
        {
            TitoloSelezionato = titolo;
            // DescrizioneTitolo is computed from the selection, so its change is raised by hand.
            NotifyPropertyChanged("DescrizioneTitolo");
        }

        public AsyncCommand CercaTitoloCommand { get; private set; }
        /// <summary>
        /// Reopens the search with an empty text and hides the old results until new ones arrive.
        /// </summary>
        private Task CercaTitolo()
        {
            RicercaTitoliIsVisible = true;
            ElencoTitoliIsVisible = false;
            DescrizioneParziale = "";
            return Task.CompletedTask;
        }

        public AsyncCommand ConfermaCommand { get; private set; }
        /// <summary>
        /// Adds the operation to the stock held, or to the stock chosen, which joins the list.
        /// </summary>
        private async Task Conferma()
        {
            // Numero gives null for unparsable or negative text. Blank commissions count as 0, but
            // non-blank unparsable ones stay null and stop the operation.
            decimal? quantita = Numero(Quantita), prezzo = Numero(Prezzo);
            decimal? commissioni = string.IsNullOrWhiteSpace(Commissioni) ? 0 : Numero(Commissioni);
            StockEnt titolo = TitoloSelezionato;
            // A lifted comparison with null is false, so a null quantity or price fails here too.
            // Examples: Quantita "0" fails; Commissioni "abc" fails; Commissioni "" passes as 0.
            if (titolo == null || !(quantita > 0) || !(prezzo > 0) || commissioni == null)
            {
                await View.DisplayAlert(AppResources.appname, AppResources.datioperazione, "Ok");
                return;
            }
            // The amount is the current-value formula applied at the operation's price and rate,
            // plus the commissions, which are already in the reference currency, rounded to 2
            // decimals.
            var operazione = new OperazioneEnt
            {
                Codice = titolo.Codice,
                Data = DateTime.Now,
                TipoOperazione = tipoOperazione,
                Quantita = quantita.Value,
                Prezzo = prezzo.Value,
                Commissioni = commissioni.Value,
                // As the current value, plus the commissions.
                Controvalore = Math.Round(PortafoglioViewModel.Controvalore(titolo, quantita.Value, prezzo.Value, await Cambio(titolo.Divisa)).Value + commissioni.Value, 2),
            };

            // The list is read from App.MainModel and written back only after the change, in the
            // branch below.
            IList<StockEnt> titoli = richiesta == tipoRichiesta.titoloPortafoglio ? App.MainModel.TitoliPortafoglioList : App.MainModel.TitoliPVList;
            // A stock is held per portfolio: the same code in another virtual portfolio is a
            // separate entry.
            StockEnt posseduto = titoli.FirstOrDefault(t => t.Codice == titolo.Codice && t.PortafoglioVirtuale == idPortafoglioVirtuale);
            // When the stock is not held, the chosen StockEnt itself becomes the entry, tagged
            // with the portfolio id. The list is rebuilt as a new list rather than changed in
            // place.
            if (posseduto == null)
            {
                posseduto = titolo;
                posseduto.PortafoglioVirtuale = idPortafoglioVirtuale;
                titoli = titoli.Concat(new[] { posseduto }).ToList();
            }
            // The operations are replaced by a new list with this one appended.
            posseduto.Operazioni = posseduto.Operazioni.Concat(new[] { operazione }).ToList();
            // A missing total counts as 0: for example, 10 held plus 5 bought gives 15.
            posseduto.QuantitaTot = (posseduto.QuantitaTot ?? 0) + operazione.Quantita;
            posseduto.ControvaloreStorico += operazione.Controvalore;

            // For the real portfolio, the list is stored, persisted and the portfolio view model
            // refreshed through its command.
            if (richiesta == tipoRichiesta.titoloPortafoglio)
            {
                App.MainModel.TitoliPortafoglioList = titoli;
                App.Storage.PersistTitoliPF(titoli);
                App.PortafoglioViewModel.AggiornaDatiCommand.TryExecute();
            }
            else
            {
                // A virtual portfolio pays the operation from its cash.
                App.MainModel.TitoliPVList = titoli;
                // The id must belong to a portfolio in PortafogliVirtualiList, or First throws;
                // the cash drops by the operation's amount in the reference currency.
                App.MainModel.PortafogliVirtualiList.First(p => p.Id == idPortafoglioVirtuale).Liquidita -= operazione.Controvalore;
                // Both the stocks and the portfolios (for the new cash) are saved before the view
                // model is refreshed.
                await App.Storage.PersistTitoliPV(titoli);
                await App.Storage.PersistPortafogliVirtuali(App.MainModel.PortafogliVirtualiList);
                App.PortafoglioVirtualeViewModel.AggiornaDatiPV();
            }
            // The page closes only after saving; invalid input returned earlier, leaving the page
            // open.
            await View.Navigation.PopAsync();
        }

        /// <summary>
        /// Units of the currency for one of the reference currency: from the rates list, else from
        /// the service; 1 for the reference currency, or when there is no rate (as the current value takes it).
        /// </summary>
        private async Task<decimal> Cambio(string divisa)
        {
            // Currency codes are compared ignoring case, so "usd" and "USD" match and give a rate
            // of 1.
            string riferimento = Global.ImpostazioniApp.DivisaDiRiferimento;
            if (divisa.ToLower() == riferimento.ToLower())
                return 1;
            // The rates list is searched by target currency first; the service is asked only when
            // the list has no entry, with the code in upper case.
            CambioEnt cambio = App.MainModel.CambiWatchList.FirstOrDefault(c => c.DivisaA.ToLower() == divisa.ToLower());
            decimal? valore = cambio != null ? cambio.Valore : await new StockServices("cambi").GetSingoloCambio(riferimento, divisa.ToUpper());
            // A null or non-positive rate gives 1, because a lifted comparison with null is false.
            return valore > 0 ? valore.Value : 1;
        }

        private static decimal? Numero(string testo)
        {
            // The text is parsed in the current culture and may hold group separators: in an
            // Italian culture "1.234,5" gives 1234.5, while "-3" or "x" gives null.
            return decimal.TryParse(testo, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal valore) && valore >= 0 ? valore : (decimal?)null;
        }
    }
}

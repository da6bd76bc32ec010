/*
 * Edits a virtual portfolio's card, creates a new portfolio, or deletes one. Inizializza copies
 * the portfolio into the text fields, with blanks for null, and fixes the action. Conferma checks
 * the code and the cash, creates a portfolio when the action is Nuovo and writes the fields.
 * EliminaPortVirtuale removes the portfolio and its stocks. Both end in Salva, which persists the
 * portfolios, selects one in App.PortafoglioVirtualeViewModel, refreshes it and closes the page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Resx;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// A virtual portfolio's card: a new one, its name, description and cash changed, or its
    /// deletion with its stocks. Kept in Storage "PortafogliVirtuali" and "TitoliPV".
    /// </summary>
    public class GestionePortafoglioVirtualeViewModel : BaseModel
    {
        private PortafoglioVirtuale portafoglio;
        /// <summary>
        /// Decides both whether ConfermaCommand can run (not on delete) and whether Conferma
        /// creates a new portfolio.
        /// </summary>
        private TipoAzioneEnum tipoAzione;

        public GestionePortafoglioVirtualeViewModel()
        {
            ConfermaCommand = new AsyncCommand(Conferma, () => tipoAzione != TipoAzioneEnum.Elimina);
        }

        public override ContentPage View { get; set; }

        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public string Liquidita { get; set; }

        /// <summary>The card of the portfolio, or an empty one for a new portfolio (null).</summary>
        public void Inizializza(PortafoglioVirtuale portafoglio, TipoAzioneEnum tipoAzione)
        {
            this.portafoglio = portafoglio;
            this.tipoAzione = tipoAzione;
            Codice = portafoglio?.Codice ?? "";
            Descrizione = portafoglio?.Descrizione ?? "";
            // Cash is shown in the current culture with at most two decimals; null cash gives "".
            Liquidita = portafoglio?.Liquidita?.ToString("0.##", CultureInfo.CurrentCulture) ?? "";
            foreach (var nome in new[] { "Codice", "Descrizione", "Liquidita" })
                NotifyPropertyChanged(nome);
            // The action may have changed, so the command's CanExecute is asked again.
            ConfermaCommand.RaiseCanExecuteChanged();
        }

        public AsyncCommand ConfermaCommand { get; private set; }
        private async Task Conferma()
        {
            // Cash must parse and be above zero: "0" or "-5" gives null and shows the alert.
            decimal? liquidita = decimal.TryParse(Liquidita, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal valore) && valore > 0 ? valore : (decimal?)null;
            if (string.IsNullOrWhiteSpace(Codice) || liquidita == null)
            {
                await View.DisplayAlert(AppResources.appname, AppResources.datiportvirtuale, "Ok");
                return;
            }
            if (tipoAzione == TipoAzioneEnum.Nuovo)
            {
                // The new id is the highest one plus 1; DefaultIfEmpty makes it 1 for an empty
                // list, and ids 0, 1 and 3 give 4.
                portafoglio = new PortafoglioVirtuale { Id = App.MainModel.PortafogliVirtualiList.Select(p => p.Id).DefaultIfEmpty().Max() + 1 };
                App.MainModel.PortafogliVirtualiList.Add(portafoglio);
            }
            // When editing, the portfolio passed in is changed in place, inside the list it
            // already belongs to.
            portafoglio.Codice = Codice.Trim();
            portafoglio.Descrizione = Descrizione?.Trim() ?? "";
            portafoglio.Liquidita = liquidita;
            await Salva(portafoglio);
        }

        /// <summary>After asking, deletes the portfolio and its stocks, then goes back.</summary>
        public async Task EliminaPortVirtuale()
        {
            // Cancelling also closes the page, without deleting anything.
            if (!await View.DisplayAlert(AppResources.appname, AppResources.confermaeliminaportvirtuale,
                    AppResources.conferma, AppResources.annulla))
            {
                await View.Navigation.PopAsync();
                return;
            }
            App.MainModel.PortafogliVirtualiList.Remove(portafoglio);
            // The portfolio's stocks are removed by its id and the reduced list is saved.
            App.MainModel.TitoliPVList = App.MainModel.TitoliPVList.Where(t => t.PortafoglioVirtuale != portafoglio.Id).ToList();
            await App.Storage.PersistTitoliPV(App.MainModel.TitoliPVList);
            App.MainModel.RimuoviTitoliPushNonInEssere();
            // Passing null makes IndexOf give -1, which Salva turns into index 0, the first
            // portfolio.
            await Salva(null);
        }

        /// <summary>
        /// Saves the portfolios (the "no portfolio" placeholder is not one), shows the one chosen,
        /// else the first, and goes back.
        /// </summary>
        private async Task Salva(PortafoglioVirtuale scelto)
        {
            var portafogli = App.PortafoglioVirtualeViewModel;
            portafogli.ControllaPortafoglioTemporaneo();
            // Id 0 stays in the list in memory but is never written to storage.
            await App.Storage.PersistPortafogliVirtuali(App.MainModel.PortafogliVirtualiList.Where(p => p.Id != 0).ToList());
            // The saved or new portfolio's position is selected; for example, a new one added as
            // the fourth entry gives index 3.
            portafogli.PortafogliVirtualiListIndex = Math.Max(0, App.MainModel.PortafogliVirtualiList.IndexOf(scelto));
            portafogli.AggiornaDatiPV();
            await View.Navigation.PopAsync();
        }
    }
}

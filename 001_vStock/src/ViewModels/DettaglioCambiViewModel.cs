/*
 * Shows one currency pair, with a converter and a month of daily rates. Inizializza clears what
 * the previous pair left, and InizializzaDivise sets the pair and starts the refresh. The refresh
 * runs through the base class's busy wrapper and loads the current rate, then the history. The
 * rate and the amount setters re-raise the three derived texts, so the converter follows both. Two
 * boolean pairs, tab and chart/list, each expose a flag and its negation, and the tab change also
 * rebuilds the page's toolbar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using vStock.Common.Entities;
using vStock.Common.Services;
using vStock.Views;

namespace vStock.ViewModels
{
    /// <summary>
    /// The detail of a pair: the converter at the current rate and the daily rates of the last
    /// month, as a chart or a list.
    /// </summary>
    public class DettaglioCambiViewModel : BaseViewModel
    {
        public DettaglioCambiViewModel()
        {
            // The base AggiornaDati sets BusyRunning around AggiornaDati_run and clears it even
            // when the run throws.
            AggiornaDatiCommand = new AsyncCommand(AggiornaDati);
            // The two commands only flip GraficoVisible, whose setter also raises ListaVisible.
            VisualizzaGraficoCambiCommand = new RelayCommand(() => GraficoVisible = true);
            VisualizzaListaCambiCommand = new RelayCommand(() => GraficoVisible = false);
        }

        public string DivisaDa { get; private set; }
        public string DivisaA { get; private set; }

        public string Titolo
        {
            get { return DivisaDa + "/" + DivisaA; }
        }

        /// <summary>Clears the pair shown before and opens the converter.</summary>
        public override Task Inizializza()
        {
            // With no rate, Converti and DescrizioneCambio give "", so the converter stays empty
            // until the new pair's rate arrives.
            ValoreCambio = null;
            Importo = "";
            StoricoCambi = new List<CambioEnt>();
            GraficoVisible = true;
            AbilitaTabConvertitore();
            return Task.CompletedTask;
        }

        /// <summary>The pair to show: reads its current rate and its history.</summary>
        public void InizializzaDivise(string divisaDa, string divisaA)
        {
            // The pair is set before the command runs, because AggiornaDati_run reads DivisaDa and
            // DivisaA.
            DivisaDa = divisaDa;
            DivisaA = divisaA;
            NotifyPropertyChanged("Titolo");
            AggiornaDatiCommand.TryExecute();
        }

        public AsyncCommand AggiornaDatiCommand { get; private set; }
        public override async Task AggiornaDati_run()
        {
            var service = new StockServices("cambi");
            // The current rate is read first, then the history from one month ago to today, one
            // call after the other.
            ValoreCambio = await service.GetSingoloCambio(DivisaDa, DivisaA);
            StoricoCambi = await service.GetStoricoCambio(DateTime.Today.AddMonths(-1), DateTime.Today, DivisaDa, DivisaA);
        }

        private decimal? valoreCambio;
        /// <summary>Units of DivisaA for one of DivisaDa.</summary>
        public decimal? ValoreCambio
        {
            get { return valoreCambio; }
            // The converter texts depend on the rate, so they are re-raised with it.
            set { valoreCambio = value; NotifyPropertyChanged("ValoreCambio"); NotificaConversioni(); }
        }

        private string importo = "";
        public string Importo
        {
            get { return importo; }
            set { importo = value; NotifyPropertyChanged("Importo"); NotificaConversioni(); }
        }

        public string DescrizioneCambio
        {
            // A rate of 1.0834 shows as "1 EUR = 1.0834 USD"; "0.####" keeps up to four decimals
            // and drops trailing zeros, so 1.5 shows as "1.5".
            get { return ValoreCambio == null ? "" : "1 " + DivisaDa + " = " + ValoreCambio.Value.ToString("0.####") + " " + DivisaA; }
        }

        /// <summary>The amount in DivisaDa, in DivisaA: amount × rate.</summary>
        public string ConversioneDaA
        {
            // With Importo "100" and rate 1.1, this gives "100 EUR = 110 USD".
            get { return Converti(DivisaDa, DivisaA, (i, c) => i * c); }
        }

        /// <summary>The amount in DivisaA, in DivisaDa: amount ÷ rate.</summary>
        public string ConversioneADa
        {
            // With Importo "100" and rate 1.1, this gives "100 USD = 90.9091 EUR", with 90.90909…
            // rounded to four decimals.
            get { return Converti(DivisaA, DivisaDa, (i, c) => i / c); }
        }

        string Converti(string da, string a, Func<decimal, decimal, decimal> calcolo)
        {
            // Empty or unparsable amounts (current culture) give an empty text instead of an
            // error.
            if (ValoreCambio == null || !decimal.TryParse(Importo, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal valore))
                return "";
            // The amount is echoed as typed, while the result is formatted with up to four
            // decimals.
            return Importo + " " + da + " = " + calcolo(valore, ValoreCambio.Value).ToString("0.####") + " " + a;
        }

        void NotificaConversioni()
        {
            // Both setters call this, so each derived text is raised whenever either of its inputs
            // changes.
            NotifyPropertyChanged("DescrizioneCambio");
            NotifyPropertyChanged("ConversioneDaA");
            NotifyPropertyChanged("ConversioneADa");
        }

        private IList<CambioEnt> storicoCambi = new List<CambioEnt>();
        /// <summary>The daily rates of the last month, oldest first.</summary>
        public IList<CambioEnt> StoricoCambi
        {
            get { return storicoCambi; }
            set { storicoCambi = value; NotifyPropertyChanged("StoricoCambi"); }
        }

        public RelayCommand VisualizzaGraficoCambiCommand { get; private set; }
        public RelayCommand VisualizzaListaCambiCommand { get; private set; }

        private bool graficoVisible = true;
        public bool GraficoVisible
        {
            get { return graficoVisible; }
            set { graficoVisible = value; NotifyPropertyChanged("GraficoVisible"); NotifyPropertyChanged("ListaVisible"); }
        }

        public bool ListaVisible
        {
            get { return !GraficoVisible; }
        }

        private bool tabStoricoVisible;
        /// <summary>The history tab is shown, else the converter.</summary>
        public bool TabStoricoVisible
        {
            get { return tabStoricoVisible; }
            // TabConvertitoreVisible is derived, so it is raised with the flag it negates.
            set { tabStoricoVisible = value; NotifyPropertyChanged("TabStoricoVisible"); NotifyPropertyChanged("TabConvertitoreVisible"); }
        }

        public bool TabConvertitoreVisible
        {
            get { return !TabStoricoVisible; }
        }

        public void AbilitaTabConvertitore()
        {
            AbilitaTab(false);
        }

        public void AbilitaTabStorico()
        {
            AbilitaTab(true);
        }

        /// <summary>Shows one tab, and the chart/list choice in the toolbar only on the history.</summary>
        void AbilitaTab(bool storico)
        {
            // The toolbar is rebuilt only when the view is a DettaglioCambiPage; any other view is
            // skipped.
            TabStoricoVisible = storico;
            (View as DettaglioCambiPage)?.CreaOpzioniMenu();
        }
    }
}

/*
 * Per-currency chart view sharing App.GraficiPortafoglioViewModel with the other chart views. It
 * registers itself as GraficoPerDivisaPage and sends its search and remove-comparison taps to the
 * model's commands.
 */
using System;
using System.Linq;
using Syncfusion.SfChart.XForms;
using vStockCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vStock.ViewModels;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class GraficoPerDivisaPage : ContentView
    {
        GraficiPortafoglioViewModel model;

        public GraficoPerDivisaPage()
        {
            InitializeComponent();
            model = App.GraficiPortafoglioViewModel;
            this.BindingContext = model;
            model.GraficoPerDivisaPage = this;
        }

        /// <summary>
        /// Delegates to the same CercaTitoloCommand the other chart views use, through TryExecute.
        /// </summary>
        private void CercaTitolo_Click(object sender, EventArgs e)
        {
            model.CercaTitoloCommand.TryExecute();
        }

        private void EliminaTitolo_Click(object sender, EventArgs e)
        {
            model.RimuoviTitoloConfrontoCommand.TryExecute();
        }
    }
}

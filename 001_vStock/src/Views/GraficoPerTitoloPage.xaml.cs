/*
 * Per-security chart view bound to the shared App.GraficiPortafoglioViewModel. It registers itself
 * as GraficoPerTitoloPage and hands its two button taps to the model's commands.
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
    public partial class GraficoPerTitoloPage : ContentView
    {
        GraficiPortafoglioViewModel model;

        public GraficoPerTitoloPage()
        {
            InitializeComponent();
            model = App.GraficiPortafoglioViewModel;
            this.BindingContext = model;
            model.GraficoPerTitoloPage = this;
        }

        private void CercaTitolo_Click(object sender, EventArgs e)
        {
            model.CercaTitoloCommand.TryExecute();
        }

        /// <summary>
        /// Removes the comparison through the model's RimuoviTitoloConfrontoCommand, the same
        /// command the other chart views use.
        /// </summary>
        private void EliminaTitolo_Click(object sender, EventArgs e)
        {
            model.RimuoviTitoloConfrontoCommand.TryExecute();
        }
    }
}

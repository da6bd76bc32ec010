/*
 * Chart view bound to the shared App.GraficiPortafoglioViewModel. It registers itself as the
 * model's GraficoPatrimonioPage and forwards its two buttons to the model's search and
 * remove-comparison commands.
 */
using System;
using System.Linq;
using vStockCommon;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vStock.ViewModels;


namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class GraficoPatrimonioPage : ContentView
    {
        GraficiPortafoglioViewModel model;

        public GraficoPatrimonioPage()
        {
            InitializeComponent();
            model = App.GraficiPortafoglioViewModel;
            this.BindingContext = model;
            model.GraficoPatrimonioPage = this;
        }


        /// <summary>
        /// Taps go through TryExecute on the model's command rather than calling model methods
        /// directly.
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

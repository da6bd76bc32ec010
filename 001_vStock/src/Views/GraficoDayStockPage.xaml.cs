/*
 * Chart view that uses the single App.GraficiPortafoglioViewModel as binding context and registers
 * itself in the model's GraficoDayStockPage property, so the model can reach it.
 */
using System.Linq;
using vStockCommon;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vStock.ViewModels;


namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class GraficoDayStockPage : ContentView
    {
        GraficiPortafoglioViewModel model;

        public GraficoDayStockPage()
        {
            InitializeComponent();
            model = App.GraficiPortafoglioViewModel;
            this.BindingContext = model;
            model.GraficoDayStockPage = this;
        }
    
    }
}

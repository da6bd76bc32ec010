/*
 * Code-behind for the exchange-rate detail page, bound to the shared detail view model on App. The
 * constructor allows back navigation, shows the back button and records the current function as
 * exchange detail. The converter and history buttons ask the model to switch tabs. CreaOpzioniMenu
 * rebuilds the toolbar from the model's history-tab flag and is called from outside this page.
 */
using System;
using System.Drawing;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using vStock.ViewModels;
using vStock.Common;
using vStock.Common.Entities;

namespace vStock.Views
{
    public partial class DettaglioCambiPage : ContentPage
    {
        DettaglioCambiViewModel _model;
        public DettaglioCambiPage()
        {
            InitializeComponent();
            _model = App.DettaglioCambiViewModel;
            _model.View = this;
            BindingContext = _model;
            // These flags are set once, at construction; they are not set again when the page
            // reappears.
            Global.ConsentiNavigationBack = true;
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);
            Global.FunzioneAttuale = FunzioneAttualeEnum.DettaglioCambi;
            Appearing += DettaglioCambiPage_Appearing;
        }

        void DettaglioCambiPage_Appearing(object sender, EventArgs e)
        {
        }

        void btnConvertitore_Clicked(object sender, EventArgs e)
        {
            _model.AbilitaTabConvertitore();
        }

        void btnStorico_Clicked(object sender, EventArgs e)
        {
            _model.AbilitaTabStorico();
        }

        public void CreaOpzioniMenu()
        {
            // The toolbar is cleared first so repeated calls do not pile up duplicate items.
            ToolbarItems.Clear();
            // Chart and list buttons appear only on the history tab; their commands bind by name
            // to the page's BindingContext.
            if (_model.TabStoricoVisible)
            {
                var item = new ToolbarItem();
                item.Icon = "ic_insert_chart_white_48dp.png";
                item.SetBinding(ToolbarItem.CommandProperty, new Binding("VisualizzaGraficoCambiCommand"));
                ToolbarItems.Add(item);
                item = new ToolbarItem();
                item.Icon = "ic_view_list_white_48dp.png";
                item.SetBinding(ToolbarItem.CommandProperty, new Binding("VisualizzaListaCambiCommand"));
                ToolbarItems.Add(item);
            }
        }
    }
}

/*
 * Code-behind for the indices page. It publishes its App-held view model as a resource and binds
 * to it. It refreshes data through a command on the first appearance only, and turns row taps into
 * a detail command.
 */
using System;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Common.Entities.ThemeColors;
using vStock.ViewModels;
using vStock.ViewsPopUp;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vStock.Views;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndiciPage : ContentPage
    {
        IndiciViewModel _model;
        /// <summary>
        /// Starts true and is cleared on the first Appearing, so later returns to the page skip the
        /// refresh.
        /// </summary>
        bool firstAppearing = true;

        public IndiciPage()
        {
            if (!Application.Current.Resources.ContainsKey("IndiciViewModel"))
            {
                Application.Current.Resources.Add("IndiciViewModel", App.IndiciModel);
            }

            InitializeComponent();

            _model = App.IndiciModel;
            _model.View = this;
            
            BindingContext = _model;

            Appearing += IndiciPage_Appearing;
        }

        private void IndiciPage_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);
            if (firstAppearing)
            {
                firstAppearing = false;
                _model.AggiornaDatiCommand.TryExecute();
            }
        }
        private void upDown_Click(object sender, EventArgs e)
        {
          
        }
        public void grdTitolo_Click(object sender, EventArgs e)
        {
            // The row's Tag must hold a StockEnt; any other non-null Tag makes the cast throw
            // InvalidCastException.
            var senderRiga = (ICustomContentView)sender;
            _model.DettaglioTitoloCommand.TryExecute((StockEnt)senderRiga.Tag);
        }
    }
}

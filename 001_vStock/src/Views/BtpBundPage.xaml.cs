/*
 * Shows BTP/Bund spread data bound to the view model held by App. The constructor also exposes
 * that model as an application resource before loading the XAML. Each period button carries its
 * spread in its Tag, and tapping it sends that spread's code to the model's period-change command.
 */
using System;
using Xamarin.Forms;
using vStock.Common;
using vStock.Common.Entities;
using vStock.UserControls;
using vStock.ViewModels;

namespace vStock.Views
{
	public partial class BtpBundPage : ContentPage
	{
        #region "Variabili private" 
        BtpBundViewModel model;
        #endregion
        #region "Costruttore"
        public BtpBundPage()
		{
            // Checking the key first stops Add throwing on a duplicate key when the page is built
            // again. It runs before InitializeComponent so the XAML can find the resource.
            if (!Application.Current.Resources.ContainsKey("BtpBundfViewModel"))
            {
                Application.Current.Resources.Add("BtpBundfViewModel", App.BtpBundViewModel);
            }
            InitializeComponent();
            model = App.BtpBundViewModel;

            this.BindingContext = model;

            Appearing += View_Appearing;
        }

        void View_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);
        }
        void btnPeriodo_Clicked(object sender, EventArgs e)
        {
            // The sender must implement ICustomContentView and its Tag must hold a SpreadEnt, or
            // the cast throws.
            var spread = (SpreadEnt)((ICustomContentView)sender).Tag;
            model.CambiaPeriodoSpreadCommand.TryExecute(spread.Codice);
        }
        #endregion
    }
}

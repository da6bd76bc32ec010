/*
 * Code-behind for the main menu. Each button handler forwards to one command on the main view
 * model held on App, so navigation logic stays in the view model rather than in the page. The page
 * sets no BindingContext and gives the view model no reference to itself, unlike the other pages
 * here.
 */
using System;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using vStock.ViewsPopUp;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SlideOverKit;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage 
    {
        /// <summary>
        /// Assigned after InitializeComponent; the click handlers can only run once construction
        /// has finished, so it is set by then.
        /// </summary>
        MainViewModel model;

        public MainMenuPage()
        {
            InitializeComponent();
            model = App.MainModel;
        }
        /// <summary>
        /// Sender and event data are ignored in every handler; each one only picks which command to
        /// execute.
        /// </summary>
        private void btnIndici_Click(object sender, EventArgs e)
        {
            model.VisualizzaIndiciCommand.TryExecute();
        }

        private void btnWatchList_Click(object sender, EventArgs e)
        {
            model.VisualizzaTitoliWatchCommand.TryExecute();
        }

        private void btnPortafoglio_Click(object sender, EventArgs e)
        {
            model.VisualizzaPortafoglioCommand.TryExecute();
        }
        private void btnPortafoglioVirtuale_Click(object sender, EventArgs e)
        {
            model.VisualizzaPortafoglioVirtualeCommand.TryExecute();
        }
        private void btnPerformance_Click(object sender, EventArgs e)
        {
            model.VisualizzaPerformanceCommand.TryExecute();
        }

        private void btnMiglioriPeggiori_Click(object sender, EventArgs e)
        {
            model.VisualizzaMiglioriPeggioriCommand.TryExecute();
        }

        private void btnCambi_Click(object sender, EventArgs e)
        {
            model.VisualizzaCambiCommand.TryExecute();
        }

        private void btnSpread_Click(object sender, EventArgs e)
        {
            model.VisualizzaSpreadCommand.TryExecute();
        }

        private void btnImpostazioni_Click(object sender, EventArgs e)
        {
            model.VisualizzaImpostazioniCommand.TryExecute();
        }

        private void btnBackupRestore_Click(object sender, EventArgs e)
        {
            model.VisualizzaBackupCommand.TryExecute();
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            model.VisualizzaAboutCommand.TryExecute();
        }
        private void btnNews_Click(object sender, EventArgs e)
        {
            // Only this command receives an argument, an empty string; the others are executed
            // without one.
            model.VisualizzaNotizieCommand.TryExecute("");
        }
        private void btnUserSettings_Click(object sender, EventArgs e)
        {
            model.UserSettingsCommand.TryExecute();
        }
    }
}

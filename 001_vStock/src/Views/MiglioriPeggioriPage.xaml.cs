/*
 * Code-behind for the best and worst performers page, built on SlideOverKit's MenuContainerPage so
 * a MiglioriPeggioriView slides in as a menu sharing the page's view model. Each appearance resets
 * the current function, rechecks navigation and hides the menu. The list is loaded only the first
 * time.
 */
using System;
using SlideOverKit;
using vStock.Common;
using vStock.Common.Entities;
using vStock.ViewModels;
using vStock.ViewsPopUp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiglioriPeggioriPage : MenuContainerPage
    {
        MiglioriPeggioriViewModel model;

        MiglioriPeggioriView menuPopUpMiglioriPeggiori;
        bool firstAppearing = true;

        public MiglioriPeggioriPage()
        {
            InitializeComponent();

            model = App.MiglioriPeggioriViewModel;
            // Clears any selection the view model already holds before the page binds to it.
            model.MiglioriPeggioriCurrentItem = null;
            model.View = this;
            BindingContext = model;
            Appearing += MiglioriPeggioriPage_Appearing;

            //creazione popup menu
            menuPopUpMiglioriPeggiori = new MiglioriPeggioriView();
            SlideMenu = menuPopUpMiglioriPeggiori;
            SlideMenu.BindingContext = model;
            menuPopUpMiglioriPeggiori.BindingContext = model;
        }

        private async void MiglioriPeggioriPage_Appearing(object sender, EventArgs e)
        {
            Global.FunzioneAttuale = FunzioneAttualeEnum.MiglioriPeggiori;
            Global.ControllaNavigationBack(this);
            // Hiding on each appearance means the menu is closed whenever the user returns to this
            // page.
            RimuoviPopUpMenu();
            if (firstAppearing == true)
            {
                firstAppearing = false;
                await model.VisualizzaMiglioriPeggiori();
            }
        }

        /// <summary>
        /// Public wrappers over the base class's ShowMenu and HideMenu for callers outside the
        /// page.
        /// </summary>
        public void ShowPopUpMenu()
        {
            ShowMenu();
        }

        public void RimuoviPopUpMenu()
        {
            HideMenu();
        }

        private void grdMiglioriPeggiori_Clicked(object sender, EventArgs e)
        {
        }
    }
}

/*
 * Code-behind for the performance page. On each appearance it rechecks back navigation. A tapped
 * portfolio button scrolls that portfolio to the top of the list and makes it the view model's
 * current one.
 */
using System;
using vStock.Common;
using vStock.ViewModels;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using vStock.Common.Entities;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformancePage : ContentPage
    {
        PerformanceViewModel _model;
        bool firstAppearing = true;

        public PerformancePage()
        {
            InitializeComponent();

            _model = App.PerformanceViewModel;
            _model.View = this;
            BindingContext = _model;

            Appearing += PerformancePage_Appearing;
        }

        private void PerformancePage_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);
        }

        private void btnPortafoglio_Clicked(object sender, EventArgs e)
        {
            // The button's Tag carries its PortafoglioItem, and the same object is used as the
            // list item to scroll to.
            PortafoglioItem portafoglioItem = (PortafoglioItem)((ICustomContentView)sender).Tag;
            lsvPortafogliList.ScrollTo(portafoglioItem, ScrollToPosition.Start, true);
            _model.CambiaPortafoglio(portafoglioItem);
        }
    }
}

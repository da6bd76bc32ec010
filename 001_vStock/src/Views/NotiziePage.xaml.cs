/*
 * Code-behind for the news page. Its view model reloads news on every appearance, and a tapped
 * item passes its URL text to a detail command. ScrollToItem lets callers scroll the list to a
 * given item.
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
    public partial class NotiziePage : ContentPage
    {
        NotizieViewModel model;

        public NotiziePage()
        {
            InitializeComponent();

            model = App.NotizieViewModel;
            BindingContext = model;
            model.View = this;
            Appearing += NotiziePage_Appearing;
        }

        private async void NotiziePage_Appearing(object sender, EventArgs e)
        {
            // There is no first-appearance guard here, so news is fetched each time the page
            // shows.
            await model.VisualizzaNotizie();
        }

        private void notizia_Click(object sender, EventArgs e)
        {
            var senderRiga = (ICustomContentView)sender;
            var news = (RssItem)senderRiga.Tag;
            // Tag must be an RssItem with a non-null Url, or the cast or the ToString call throws.
            model.ApriDettaglioNotiziaCommand.TryExecute(news.Url.ToString());
        }

        public void ScrollToItem(object item)
        {
            lsvNotizie.ScrollTo(item, ScrollToPosition.Start, true);
        }
    }
}

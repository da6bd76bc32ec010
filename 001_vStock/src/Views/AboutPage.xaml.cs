/*
 * About page code-behind. It binds to the shared App.AboutViewModel, gives the model a
 * back-reference to the page, and opens an email composer for feedback.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Auth;
using Xamarin.Forms.Xaml;
using vStock.ViewModels;
using Xamarin.Essentials;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AboutPage : ContentPage
    {
        AboutViewModel model;

        public AboutPage()
        {
            InitializeComponent();
            model = App.AboutViewModel;
            this.BindingContext = model;
            model.View = this;

            Common.Global.ControllaNavigationBack(this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page is not popped by it.
            return true;
        }

        /// <summary>
        /// Errors are caught so that none escapes this async void handler.
        /// FeatureNotSupportedException comes from devices with no email support.
        /// </summary>
        async void feedback_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> recipients = new List<string>{ "feedback@mail.example" };
                var message = new EmailMessage
                {
                    Subject = "PersonalStock FeedBack",
                    Body = "",
                    To = recipients
                };
                await Email.ComposeAsync(message);

            }
            catch (FeatureNotSupportedException)
            {
                
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }
    }
}

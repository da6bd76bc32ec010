/*
 * Master-detail root page that binds to App.MainModel and registers the settings view model as an
 * application resource before its XAML loads. When it appears, it uses launch parameters stored in
 * settings to pick the first detail view. Opening the menu refreshes the current theme. While back
 * navigation is disallowed, leaving the app takes two back presses within five seconds, followed
 * by a shrink-and-fade animation and a platform close.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Resx;
using vStock.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        MainViewModel model;
        private DateTime lastTimeBackButton = DateTime.MinValue;

        public MainPage()
        {
            // Registered before InitializeComponent so the XAML can resolve it. The key check
            // stops the resource being added twice if another MainPage is built.
            if (!Application.Current.Resources.ContainsKey("ImpostazioniViewModel"))
            {
                Application.Current.Resources.Add("ImpostazioniViewModel", App.ImpostazioniViewModel);
            }

            InitializeComponent();

            this.MasterBehavior = MasterBehavior.SplitOnLandscape;
            model = App.MainModel;
            model.MasterView = this;
            BindingContext = model;

            Appearing += MainPage_Appearing;
            IsPresentedChanged += MainPage_IsPresentedChanged;
        }

        private void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // Refreshes only when the menu opens, not when it closes.
            if (IsPresented)
                model.AggiornaTemaAttuale();
        }

        private async void MainPage_Appearing(object sender, EventArgs e)
        {
            // Missing settings come back as empty strings, which fall through to the default
            // branches below.
            string firstParameter = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("StartFirstParameter", "");
            string secondParameter = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("StartSecondParameter", "");
            string thirdParameter;
            string widgetTypeParameter = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("WidgetTypeParameter", "");

            Console.WriteLine("Personalstock - parameter 1: " + firstParameter);
            Console.WriteLine("Personalstock - parameter 2: " + secondParameter);

            // Awaited first, so no detail view is chosen until this completes.
            await Global.AttendiInfoInizialiTitoli();

            switch (firstParameter)
            {
                case "news":
                    // For news, the third parameter goes to the command as its argument and
                    // defaults to an empty string.
                    thirdParameter = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("StartThirdParameter", "");
                    App.MainModel.VisualizzaNotizieCommand.TryExecute(thirdParameter);
                    break;

                case "alert":
                    // The third parameter is an integer code for FunzioneAttualeEnum. Its default
                    // "0" keeps int.Parse working when the setting is absent.
                    thirdParameter = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("StartThirdParameter", "0");
                    FunzioneAttualeEnum itemType = (FunzioneAttualeEnum)int.Parse(thirdParameter);
                    secondParameter = secondParameter.ToLower();

                    Console.WriteLine("Personalstock - parameter 3: " + (itemType).ToString());

                    switch (itemType)
                    {
                        case FunzioneAttualeEnum.TitoliWatch:
                            App.MainModel.VisualizzaTitoliWatchCommand.TryExecute();
                            break;
                        case FunzioneAttualeEnum.Portafoglio:
                            App.MainModel.VisualizzaPortafoglioCommand.TryExecute();
                            break;
                        case FunzioneAttualeEnum.DettaglioTitolo:
                            App.MainModel.VisualizzaPortafoglioCommand.TryExecute();
                            break;
                        // Any code not matched above opens the indices view.
                        default:
                            App.MainModel.VisualizzaIndiciCommand.TryExecute();
                            break;
                    }

                    break;
                default:
                    // With no news or alert start, the widget type decides the view.
                    switch (widgetTypeParameter)
                    {
                        case "watchlist":
                            App.MainModel.VisualizzaTitoliWatchCommand.TryExecute();
                            break;
                        case "pf":
                            App.MainModel.VisualizzaPortafoglioCommand.TryExecute();
                            break;
                        default:

                                // Only on first launch is the welcome page shown. Storing the flag
                                // sends every later launch straight to the indices view.
                                if (!Plugin.Settings.CrossSettings.Current.GetValueOrDefault("introeffettuato", false))
                                {
                                    App.MainModel.VisualizzaWelcomePageCommand.TryExecute();
                                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("introeffettuato", true);
                                }
                                else
                                {
                                    App.MainModel.VisualizzaIndiciCommand.TryExecute();
                                }
                          
                            break;
                    }
                    break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The double-press exit applies only while back navigation is disallowed. Otherwise
            // the base handling runs.
            if (!Global.ConsentiNavigationBack)
            {
                // A first press, or one more than 5 seconds after the last, only records the time
                // and shows a toast. For example, presses at 0s and 3s close the app, while
                // presses at 0s and 6s show the toast again.
                if (lastTimeBackButton == DateTime.MinValue || lastTimeBackButton.AddSeconds(5).CompareTo(DateTime.Now) < 0)
                {
                    lastTimeBackButton = DateTime.Now;
                    Global.CreateService.AndroidServices().ShowToast(AppResources.confermauscita, true);
                }
                else
                {
                    // Runs on the main thread because closeApp animates the page.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await closeApp();
                    });
                }

                // Returning true keeps the platform from acting on the back press itself.
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private async Task closeApp()
        {
            try
            {
                // Both animations start together over 350 ms. Neither is awaited, so CloseApp is
                // called immediately after they begin.
                this.ScaleTo(0.25, 350);
                this.FadeTo(0.0, 350);
            }catch
            {
            }

            // Any exception from the animations is swallowed above, so this call is still reached.
            Global.CreateService.AndroidServices().CloseApp();
        }
    }
}

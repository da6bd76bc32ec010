using System.Threading.Tasks;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Resx;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>The user's settings: kept in the app's settings store.</summary>
    public class ImpostazioniViewModel : BaseModel
    {
        public ImpostazioniViewModel()
        {
            ImpostazioniUtenteCommand = new AsyncCommand(ImpostazioniUtente, () => AccediAbilitato);
            foreach (var tema in Global.TemiList)
                tema.IsChecked = tema.Key == Global.ImpostazioniApp.TemaAttuale.Key;
        }

        public override ContentPage View { get; set; }

        /// <summary>The name being typed; until it is saved, or when refused, the saved one.</summary>
        private string userName;
        public string UserName
        {
            get { return userName ?? Global.ImpostazioniApp.UserName; }
            set { userName = value; NotifyPropertyChanged("UserName"); }
        }

        /// <summary>
        /// Saves the typed name when the cloud finds it free, with the device record that makes it
        /// taken for the others; a taken or empty name gives way to the saved one.
        /// </summary>
        public async Task SalvaUserName()
        {
            string nome = UserName?.Trim();
            if (nome == Global.ImpostazioniApp.UserName)
                return;
            if (string.IsNullOrEmpty(nome))
                UserName = null;
            else if (await Global.CloudService.ControlloUserNameAsync(nome))
            {
                Global.ImpostazioniApp.UserName = nome;
                UserName = null;
                SalvaImpostazioni();
                App.MainModel.AggiornaTemaAttuale();
                await Global.CloudService.SalvaInfoDevice(Global.InfoDevice, "online");
            }
            else
            {
                UserName = null;
                await App.MainModel.MasterView.DisplayAlert(Global.AppName, AppResources.usernameoccupato, "Ok");
            }
        }

        /// <summary>A change is kept at once (and starts or stops the background alarm).</summary>
        public bool NotificaNuoveNotizie
        {
            get { return Global.ImpostazioniApp.NotificaNuoveNotizie; }
            set
            {
                if (Global.ImpostazioniApp.NotificaNuoveNotizie == value)
                    return;
                Global.ImpostazioniApp.NotificaNuoveNotizie = value;
                SalvaImpostazioni();
            }
        }

        public bool CalcoloPtfBackground
        {
            get { return Global.ImpostazioniApp.CalcoloPtfBackground; }
            set
            {
                if (Global.ImpostazioniApp.CalcoloPtfBackground == value)
                    return;
                Global.ImpostazioniApp.CalcoloPtfBackground = value;
                SalvaImpostazioni();
            }
        }

        #region Temi
        public TemaEnt TemaChiaro => Global.TemiList.GetElementFromKey("temachiaro");
        public TemaEnt TemaGrigio => Global.TemiList.GetElementFromKey("temagrigio");
        public TemaEnt TemaScuro => Global.TemiList.GetElementFromKey("temascuro");
        public TemaEnt TemaAttuale => Global.ImpostazioniApp.TemaAttuale;

        /// <summary>Applies the theme at once; SalvaImpostazioni keeps it.</summary>
        public void SettaTema(TemaEnt tema)
        {
            Global.ImpostazioniApp.TemaAttuale = tema;
            App.ApplicaTema(tema);
            NotifyPropertyChanged("TemaAttuale");
            App.MainModel.AggiornaTemaAttuale();
        }
        #endregion

        /// <summary>Signs the user in, as the welcome tour does; the name shown follows the account's.</summary>
        public AsyncCommand ImpostazioniUtenteCommand { get; private set; }
        private Task ImpostazioniUtente()
        {
            var accesso = new WelcomePageViewModel();
            accesso.AuthenticateCommand.CanExecuteChanged += (s, e) =>
            {
                UserName = null;
                ImpostazioniUtenteCommand.RaiseCanExecuteChanged();
            };
            accesso.Authenticate();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the user, the theme and the choices of notifications and background calculation,
        /// and starts or stops the background alarm to match.
        /// </summary>
        public void SalvaImpostazioni(bool forzaSalvataggio = false)
        {
            CrossSettings.Current.AddOrUpdateValue("username", Global.ImpostazioniApp.UserName);
            CrossSettings.Current.AddOrUpdateValue("userid", Global.ImpostazioniApp.UserId);
            CrossSettings.Current.AddOrUpdateValue("tema", Global.ImpostazioniApp.TemaAttuale.Key);
            CrossSettings.Current.AddOrUpdateValue("NotificaNuoveNotizie", Global.ImpostazioniApp.NotificaNuoveNotizie);
            CrossSettings.Current.AddOrUpdateValue("CalcoloPtfBackground", Global.ImpostazioniApp.CalcoloPtfBackground);
            var alarm = Global.CreateService.AlarmServices();
            if (Global.ImpostazioniApp.CalcoloPtfBackground)
                alarm.Start();
            else
                alarm.Stop();
        }
    }
}

/*
 * Runs a four-page intro through an interval counter. The skip and next commands move that
 * counter, and CambiaPagina turns it into visibility flags for the page panels and navigation
 * buttons. On reaching the last page it saves settings and shows the indices. The class also
 * starts an OAuth2 sign-in whose completion fetches the user profile, stores the account, and
 * writes the user id and name into Global.ImpostazioniApp and CrossSettings. Theme members look up
 * TemiList entries by key and swap a merged resource dictionary on the application.
 */
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Auth;

using vStock.Common;
using vStock.Common.GestioneTitoli.Yahoo;
using vStock.Common.Entities;
using vStock.Common.GestioneTitoli;
using vStock.Pages;
using Xamarin.Forms;
using vStock.Common.GestioneTitoli.Ticker;
using Plugin.Settings;
using System.Net.Http;
using Plugin.Settings.Abstractions;
using vStock.Common.GestioneTitoli.Xtb;
using SlideOverKit;
using Xamarin.Auth.Presenters;
using Newtonsoft.Json;
using vStockCommon;

namespace vStock.ViewModels
{
    public class WelcomePageViewModel : BaseModel
    {

        private bool _indietroIsVisible=false;
        public bool IndietroIsVisible
        {
            get
            {
                return _indietroIsVisible;
            }
            set
            {
                _indietroIsVisible = value;
                NotifyPropertyChanged("IndietroIsVisible");
            }
        }

        private bool _avantiIsVisible=false;
        public bool AvantiIsVisible
        {
            get
            {
                return _avantiIsVisible;
            }
            set
            {
                _avantiIsVisible = value;
                NotifyPropertyChanged("AvantiIsVisible");
            }
        }

        private bool _saltaIsVisible=false;
        public bool SaltaIsVisible
        {
            get
            {
                return _saltaIsVisible;
            }
            set
            {
                _saltaIsVisible = value;
                NotifyPropertyChanged("SaltaIsVisible");
            }
        }

        private bool _chiudiIsVisible=false;
        public bool ChiudiIsVisible
        {
            get
            {
                return _chiudiIsVisible;
            }
            set
            {
                _chiudiIsVisible = value;
                NotifyPropertyChanged("ChiudiIsVisible");
            }
        }

        private bool _fineIntroIsVisible =false;
        public bool FineIntroIsVisible
        {
            get
            {
                return _fineIntroIsVisible;
            }
            set
            {
                _fineIntroIsVisible = value;
                NotifyPropertyChanged("FineIntroIsVisible");
            }
        }

        /// <summary>
        /// Upper bound for PaginaCorrente and the page SaltaIntro jumps to. CambiaPagina only has
        /// cases for 1 to 4, so other values leave the flags unchanged.
        /// </summary>
        public int numeroPagine = 4;

        /// <summary>
        /// One-based. ProssimaPagina reads this field directly and writes through the range-checked
        /// PaginaCorrente setter.
        /// </summary>
        int paginaCorrente = 1;

        public WelcomePageViewModel()
        {
            SaltaIntroCommand = new RelayCommand(SaltaIntro, CanSaltaIntro);
            ProssimaPaginaCommand = new RelayCommand(ProssimaPagina, CanProssimaPagina);
            AuthenticateCommand = new RelayCommand(Authenticate, CanAuthenticate);
            this.paginaCorrente = 1;
            // Applying page 1 here puts every visibility flag in its starting state before the
            // view binds.
            this.CambiaPagina();
        }

        public override ContentPage View { get; set; }

        public int PaginaCorrente
        {
            get
            {
                return this.paginaCorrente;
            }
            set
            {
                // Only 1 to numeroPagine is accepted, and anything else is silently ignored. With
                // 4 pages, a request for 5 while on page 4 leaves the counter at 4.
                if (value > 0 && value < this.numeroPagine+1)
                    this.paginaCorrente = value;
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously. Every case sets all nine flags, so the
        /// previous page's state never leaks into the next one.
        /// </summary>
        public async void CambiaPagina()
        {
            switch (paginaCorrente )
            {
                case 1:
                    this.Pagina1IsVisible = true;
                    this.Pagina2IsVisible = false;
                    this.Pagina3IsVisible = false;
                    this.Pagina4IsVisible = false;
                    this.AvantiIsVisible = true;
                    this.SaltaIsVisible = true;
                    this.IndietroIsVisible = false;
                    this.ChiudiIsVisible = false;
                    this.FineIntroIsVisible = false;
                    break;
                case 2:
                    this.Pagina1IsVisible = false;
                    this.Pagina2IsVisible = true;
                    this.Pagina3IsVisible = false;
                    this.Pagina4IsVisible = false;
                    this.AvantiIsVisible = true;
                    this.SaltaIsVisible = false;
                    this.IndietroIsVisible = true;
                    this.ChiudiIsVisible = false;
                    this.FineIntroIsVisible = false;
                    break;
                case 3:
                    this.Pagina1IsVisible = false;
                    this.Pagina2IsVisible = false;
                    this.Pagina3IsVisible = true;
                    this.Pagina4IsVisible = false;
                    this.AvantiIsVisible = true;
                    this.SaltaIsVisible = false;
                    this.IndietroIsVisible = true;
                    this.ChiudiIsVisible = false;
                    this.FineIntroIsVisible = false;
                    break;
                // The last page hides all four page panels and every navigation button, leaving
                // only the end-of-intro element visible.
                case 4:
                    this.Pagina1IsVisible = false;
                    this.Pagina2IsVisible = false;
                    this.Pagina3IsVisible = false;
                    this.Pagina4IsVisible = false;
                    this.AvantiIsVisible = false;
                    this.SaltaIsVisible = false;
                    this.IndietroIsVisible = false;
                    this.ChiudiIsVisible = false;
                    this.FineIntroIsVisible = true;
                    // These two calls repeat every time case 4 runs, including when the next
                    // command is pressed again while already on page 4.
                    App.ImpostazioniViewModel.SalvaImpostazioni(true);
                    App.MainModel.VisualizzaIndiciCommand.TryExecute();
                    break;
            }
        }

        /// <summary>
        /// Page 1 starts visible, matching the state the constructor applies.
        /// </summary>
        private bool _pagina1IsVisible = true;
        private bool _pagina2IsVisible = false;
        private bool _pagina3IsVisible = false;
        private bool _pagina4IsVisible = false;
        /// <summary>
        /// Both fields are filled by Authenticate, and OnAuthCompleted depends on them being set to
        /// replace the stored account.
        /// </summary>
        private Account account;
        private AccountStore store;
        /// <summary>
        /// Created lazily by TemiList and the theme getters, so each of them can create it first.
        /// </summary>
        private TemiList temiList;
        private TemaEnt _temaChiaro;
        private TemaEnt _temaScuro;
        private TemaEnt _temaGrigio;

        public bool Pagina1IsVisible
        {
            get
            {
                return _pagina1IsVisible;
            }
            set
            {
                _pagina1IsVisible = value;
                NotifyPropertyChanged("Pagina1IsVisible");
            }
        }
        public bool Pagina2IsVisible
        {
            get
            {
                return _pagina2IsVisible;
            }
            set
            {
                _pagina2IsVisible = value;
                NotifyPropertyChanged("Pagina2IsVisible");
            }
        }
        public bool Pagina3IsVisible
        {
            get
            {
                return _pagina3IsVisible;
            }
            set
            {
                _pagina3IsVisible = value;
                NotifyPropertyChanged("Pagina3IsVisible");
            }
        }
        public bool Pagina4IsVisible
        {
            get
            {
                return _pagina4IsVisible;
            }
            set
            {
                _pagina4IsVisible = value;
                NotifyPropertyChanged("Pagina4IsVisible");
            }
        }


        /// <summary>
        /// Has no setter or backing field, so OnAuthCompleted raises the change notification itself
        /// after writing Global.ImpostazioniApp.UserName.
        /// </summary>
        public string UserName
        {
            get
            {
                return Global.ImpostazioniApp.UserName;
            }
        }

        /// <summary>
        /// Starts as true regardless of the stored setting, unlike notificaNuoveNotizie, which
        /// copies it.
        /// </summary>
        private bool calcoloPtfBackground = true;
        public bool CalcoloPtfBackground
        {
            get
            {
                return calcoloPtfBackground;
            }
            // Writes through to the global settings and saves on every set, even when the value is
            // unchanged.
            set
            {
                calcoloPtfBackground = value;
                Global.ImpostazioniApp.CalcoloPtfBackground = calcoloPtfBackground;
                NotifyPropertyChanged("CalcoloPtfBackground");
                App.ImpostazioniViewModel.SalvaImpostazioni(true);
            }
        }
        
        /// <summary>
        /// Read once, when the view model is constructed. Later changes made directly to the global
        /// settings are not seen here.
        /// </summary>
        private bool notificaNuoveNotizie = Global.ImpostazioniApp.NotificaNuoveNotizie;
        public bool NotificaNuoveNotizie
        {
            get
            {
                return notificaNuoveNotizie;
            }
            set
            {
                // An unchanged value skips both the notification and the save.
                if (notificaNuoveNotizie != value)
                {
                    notificaNuoveNotizie = value;
                    Global.ImpostazioniApp.NotificaNuoveNotizie = notificaNuoveNotizie;
                    NotifyPropertyChanged("NotificaNuoveNotizie");
                    App.ImpostazioniViewModel.SalvaImpostazioni(true);
                }
            }
        }

        public RelayCommand AuthenticateCommand { get; private set; }
        /// <summary>
        /// Enabled only while the user id equals the empty string. A null id also disables the
        /// command.
        /// </summary>
        private bool CanAuthenticate()
        {
            if (Global.ImpostazioniApp.UserId != "")
                return false;
            return true;
        }
        /// <summary>
        /// Builds an OAuth2 authenticator with no client secret and no username callback, and
        /// passes true as the last argument to use the native login UI. Any account already saved
        /// for the service is looked up first, so completion can delete it before saving the new
        /// one.
        /// </summary>
        public void Authenticate()
        {
            string clientId = Global.AndroidClientId;
            string redirectUri = Global.AndroidRedirectUrl;
            store = AccountStore.Create();
            account = store.FindAccountsForService(Global.AuthAppName).FirstOrDefault();
            var auth2 = new OAuth2Authenticator(
                            clientId,
                            null ,
                            Global.Scope,
                            new Uri(Global.AuthorizeUrl),
                            new Uri(redirectUri),
                            new Uri(Global.AccessTokenUrl),
                            null,
                            true);

            auth2.Completed += OnAuthCompleted;
            auth2.Error += OnAuthError;           
            auth2.BrowsingCompleted += Authenticator_BrowsingCompleted;
            AuthenticationState.Authenticator = auth2;
            OAuthLoginPresenter presenter = new OAuthLoginPresenter();
            presenter.Login(auth2);
        }

        private void Authenticator_BrowsingCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unhooks Completed and Error first, so a single sign-in delivers one result to this view
        /// model.
        /// </summary>
        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
            User user = null;
            // A cancelled or failed sign-in falls through without changing any state.
            if (e.IsAuthenticated == true)
            { 
                var request = new OAuth2Request("GET", new Uri(Global.UserInfoUrl), null, e.Account);
                var response = await request.GetResponseAsync();
                if (response != null)
                {
                    // The body from the user-info endpoint is deserialized straight into User. Its
                    // Id and Email become the stored user id and name.
                    user = JsonConvert.DeserializeObject<User>(await response.GetResponseTextAsync());
                }
                // Without the profile there is no user id to keep, so the sign-in is left undone.
                if (user == null)
                {
                    return;
                }
                // The old account is deleted before the new one is saved under the same service
                // name. The assignment also updates the field, so the next completion deletes this
                // account.
                if (account != null)
                {
                    store.Delete(account, Global.AuthAppName);
                }
                await store.SaveAsync(account = e.Account, Global.AuthAppName);
                Global.ImpostazioniApp.UserId = user.Id;
                Global.ImpostazioniApp.UserName = user.Email;
                // These keys are the same ones SalvaImpostazioni writes, so both paths store the
                // user under one name.
                CrossSettings.Current.AddOrUpdateValue("userid", Global.ImpostazioniApp.UserId);
                CrossSettings.Current.AddOrUpdateValue("username", Global.ImpostazioniApp.UserName);
                this.NotifyPropertyChanged("UserName");
                App.MainModel.NotifyPropertyChanged("UserName");
                // Now that a user id is stored, CanAuthenticate is evaluated again so the sign-in
                // command can turn off.
                this.AuthenticateCommand.RaiseCanExecuteChanged();
                // Aggiorna info device per notifiche 
                Global.CloudService.SalvaInfoDevice(Global.InfoDevice, "online");
            }
        }

        /// <summary>
        /// Only detaches the handlers and changes no state, so the sign-in command stays available
        /// for another attempt.
        /// </summary>
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
        }

        public RelayCommand SaltaIntroCommand { get; private set; }
        private bool CanSaltaIntro() { return true; }
        /// <summary>
        /// Jumping to the last page runs case 4, so skipping still saves the settings and opens the
        /// indices.
        /// </summary>
        private void SaltaIntro()
        {
            PaginaCorrente = numeroPagine;
            CambiaPagina();
        }


        public RelayCommand ProssimaPaginaCommand { get; private set; }
        private bool CanProssimaPagina() { return true; }
        /// <summary>
        /// On the last page the setter rejects the higher number, and CambiaPagina reruns case 4
        /// with the same counter.
        /// </summary>
        private void ProssimaPagina()
        {
            PaginaCorrente = paginaCorrente + 1;
            CambiaPagina();
        }

        #region Temi

        public TemiList TemiList
        {
            get
            {              
                if (temiList == null)
                    temiList = new TemiList();
                return temiList;
            }
        }

        /// <summary>
        /// Unlike the other two theme getters, this one searches the list on every get. An empty
        /// list keeps the cached blank TemaEnt, and a missing key yields a new blank TemaEnt.
        /// </summary>
        public TemaEnt TemaChiaro
        {
            get
            {
                if (_temaChiaro == null)
                    _temaChiaro = new TemaEnt();
                if (temiList == null)
                    temiList = new TemiList();
                if (temiList != null && temiList.Count() > 0)
                {
                    _temaChiaro = temiList.Where(t => t.Key == "temachiaro").FirstOrDefault();
                    if (_temaChiaro == null)
                        _temaChiaro = new TemaEnt();
                }
                return _temaChiaro;
            }
        }

        /// <summary>
        /// Searched once and then cached, so later changes to the list are not reflected.
        /// </summary>
        public TemaEnt TemaScuro
        {
            get
            {
                if (_temaScuro == null)
                {
                    _temaScuro = new TemaEnt();
                    if (temiList == null)
                        temiList = new TemiList();
                    if (temiList != null && temiList.Count() > 0)
                    {
                        _temaScuro = temiList.Where(t => t.Key == "temascuro").FirstOrDefault();
                        if (_temaScuro == null)
                            _temaScuro = new TemaEnt();
                    }
                }
                return _temaScuro;
            }
        }

        public TemaEnt TemaGrigio
        {
            get
            {
                if (_temaGrigio == null)
                {
                    _temaGrigio = new TemaEnt();
                    if (temiList == null)
                        temiList = new TemiList();
                    if (temiList != null && temiList.Count() > 0)
                    {
                        _temaGrigio = temiList.Where(t => t.Key == "temagrigio").FirstOrDefault();
                        if (_temaGrigio == null)
                            _temaGrigio = new TemaEnt();
                    }
                }
                return _temaGrigio;
            }
        }

        /// <summary>
        /// Read straight from the global settings. SettaTema raises its change notification after
        /// replacing it.
        /// </summary>
        public TemaEnt TemaAttuale 
        {
            get
            {
                return Global.ImpostazioniApp.TemaAttuale;
            }
        }

        public void SettaTema(int temaProgr)
        {
            SettaTema(temaProgr, false);
        }

        /// <summary>
        /// When no theme has the given Progr, the third element in list order is used instead.
        /// ElementAt throws if the list has fewer than three entries.
        /// </summary>
        public void SettaTema(int temaProgr, bool forzaReset)
        {
            TemaEnt tema = TemiList.Where(t => t.Progr == temaProgr).FirstOrDefault();
            if (tema == null)
                tema = TemiList.ElementAt(2);
            SettaTema(tema, forzaReset);
        }

        public void SettaTema(TemaEnt tema)
        {
            SettaTema(tema, false);
        }

        /// <summary>
        /// The setting is stored and announced before the resource dictionary is swapped.
        /// </summary>
        public void SettaTema(TemaEnt tema, bool forzaReset)
        {
            Global.ImpostazioniApp.TemaAttuale = tema;
            this.NotifyPropertyChanged("TemaAttuale");
            ApplicaTema(tema);
        }

        /// <summary>
        /// Removes the first merged dictionary before adding the new one, so it expects the current
        /// theme dictionary to occupy that slot. For example, switching from dark to light removes
        /// DarkTheme at index 0 and adds LightTheme.
        /// </summary>
        private void ApplicaTema(TemaEnt tema)
        {
            if (App.Instance.Resources.MergedDictionaries.Count > 0)
            {
                App.Instance.Resources.MergedDictionaries.Remove(App.Instance.Resources.MergedDictionaries.First());
            }

            switch (tema.Key)
            {
                case "temachiaro":
                    App.Instance.Resources.MergedDictionaries.Add(new Themes.LightTheme());
                    break;
                case "temagrigio":
                    App.Instance.Resources.MergedDictionaries.Add(new Themes.GrayTheme());
                    break;
                case "temascuro":
                    App.Instance.Resources.MergedDictionaries.Add(new Themes.DarkTheme());
                    break;
                // An unrecognised key still removes the existing first dictionary, leaving no
                // theme dictionary merged.
                default:
                    // do nothing
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Contains no await, so it runs synchronously. Calling it with a null TemaAttuale throws
        /// when the Key is read.
        /// </summary>
        public async void SalvaImpostazioni()
        {
            CrossSettings.Current.AddOrUpdateValue("username", this.UserName);
            CrossSettings.Current.AddOrUpdateValue("userid", Global.ImpostazioniApp.UserId);
            
            CrossSettings.Current.AddOrUpdateValue("tema", Global.ImpostazioniApp.TemaAttuale.Key);
            CrossSettings.Current.AddOrUpdateValue("NotificaNuoveNotizie", Global.ImpostazioniApp.NotificaNuoveNotizie);
        }

    }

}

/*
 * Base of all view models: property change notification, the page the model drives, and shared UI
 * state such as busy, status bar, slide menus and the selected stock. Inizializza is an
 * overridable hook that does nothing by default. AttendiInfoIniziali lets an override wait for the
 * start-up load before reading the shared lists.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the page shown, the busy and status bar
    /// state, the slide menus and the stock they act on.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // Property names are passed as strings, so renaming a property means changing its
            // string too, or bound views stop updating.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual ContentPage View { get; set; }

        public virtual Task Inizializza()
        {
            return Task.CompletedTask;
        }

        /// <summary>Waits, busy, until the settings and lists loaded at start are there.</summary>
        public async Task AttendiInfoIniziali(ContentPage page)
        {
            // Once the start-up load is done this returns at once and leaves BusyRunning as it is.
            if (Global.InfoInizialiCaricate)
                return;
            BusyRunning = true;
            await Global.AttendiInfoInizialiTitoli();
            BusyRunning = false;
        }

        private bool busyRunning;
        public bool BusyRunning
        {
            get { return busyRunning; }
            // Each setter here notifies even when the new value equals the old one.
            set { busyRunning = value; NotifyPropertyChanged("BusyRunning"); }
        }

        private string statusBarText = "";
        public string StatusBarText
        {
            get { return statusBarText; }
            set { statusBarText = value; NotifyPropertyChanged("StatusBarText"); }
        }

        private bool statusBarVisible;
        public bool StatusBarVisible
        {
            get { return statusBarVisible; }
            set { statusBarVisible = value; NotifyPropertyChanged("StatusBarVisible"); }
        }

        private bool stockMenuIsVisible;
        public bool StockMenuIsVisible
        {
            get { return stockMenuIsVisible; }
            set { stockMenuIsVisible = value; NotifyPropertyChanged("StockMenuIsVisible"); }
        }

        private bool settingsMenuIsVisible;
        public bool SettingsMenuIsVisible
        {
            get { return settingsMenuIsVisible; }
            set { settingsMenuIsVisible = value; NotifyPropertyChanged("SettingsMenuIsVisible"); }
        }

        private StockEnt titoloSelezionato;
        public StockEnt TitoloSelezionato
        {
            get { return titoloSelezionato; }
            set { titoloSelezionato = value; NotifyPropertyChanged("TitoloSelezionato"); }
        }

        /// <summary>True while no user has signed in.</summary>
        public bool AccediAbilitato
        {
            get { return Global.ImpostazioniApp.UserId == ""; }
        }
    }
}

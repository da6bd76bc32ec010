/*
 * Manages the signed-in user's cloud backups. Inizializza refreshes the signed-in flags, waits for
 * the start-up load and lists the backups. Each command calls Global.CloudService with the user id
 * from the settings and reloads the list when done. Saving takes the lists held by App.MainModel,
 * plus the day-stock history read from storage. Restoring writes those lists back into MainModel
 * and local storage, and replaces the settings while keeping the current user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Resx;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>
    /// The signed-in user's cloud backups: saving all the lists and the settings, restoring one
    /// in place of the current ones, deleting one.
    /// </summary>
    public class BackupRestoreViewModel : BaseModel
    {
        public BackupRestoreViewModel()
        {
            // Only saving is gated on a signed-in user. Restore and delete act on items of the
            // list, and that list is empty when nobody is signed in.
            SalvaBackupCommand = new AsyncCommand(SalvaBackup, () => UtenteCollegato);
            RipristinaBackupCommand = new AsyncCommand<BackupListEnt>(RipristinaBackup);
            EliminaBackupCommand = new AsyncCommand<BackupListEnt>(EliminaBackup);
        }

        public override ContentPage View { get; set; }

        /// <summary>
        /// An empty UserId means nobody is signed in.
        /// </summary>
        public bool UtenteCollegato => Global.ImpostazioniApp.UserId != "";
        public bool UtenteNonCollegato => !UtenteCollegato;

        private IList<BackupListEnt> backupList = new List<BackupListEnt>();
        public IList<BackupListEnt> BackupList
        {
            get { return backupList; }
            set { backupList = value; NotifyPropertyChanged("BackupList"); }
        }

        /// <summary>Reads the user's backups, newest first; without a user the page asks to sign in.</summary>
        public override async Task Inizializza()
        {
            StatusBarText = "";
            // Both flags are computed, so they are notified by hand each time the page opens, and
            // the save command is told to recheck its gate.
            NotifyPropertyChanged("UtenteCollegato");
            NotifyPropertyChanged("UtenteNonCollegato");
            SalvaBackupCommand.RaiseCanExecuteChanged();
            await AttendiInfoIniziali(View);
            await CaricaElenco();
        }

        private async Task CaricaElenco()
        {
            BusyRunning = true;
            // With no user the cloud is not called and the list is emptied.
            BackupList = UtenteCollegato ? await Global.CloudService.ElencoBackup(Global.ImpostazioniApp.UserId) : new List<BackupListEnt>();
            BusyRunning = false;
        }

        public AsyncCommand SalvaBackupCommand { get; private set; }
        private async Task SalvaBackup()
        {
            BusyRunning = true;
            var main = App.MainModel;
            // The day-stock history is not held in MainModel, so it is read from storage, with an
            // empty list when none is saved.
            var backup = new BackupEnt
            {
                UserId = Global.ImpostazioniApp.UserId,
                Data = System.DateTime.Now,
                MercatiAllList = main.MercatiAllList,
                TitoliWatchList = main.TitoliWatchList,
                TitoliPortafoglioList = main.TitoliPortafoglioList,
                TitoliPVList = main.TitoliPVList,
                PortafogliVirtualiList = main.PortafogliVirtualiList,
                TitoliPushList = main.TitoliPush,
                TitoliDayStockList = await App.Storage.LoadTitoliDayStockPF<IList<IList<DayStockEnt>>>(new List<IList<DayStockEnt>>()),
                ImpostazioniApp = Global.ImpostazioniApp
            };
            bool salvato = await Global.CloudService.SalvaBackup(backup);
            // BusyRunning stays on here; CaricaElenco turns it off after reloading.
            StatusBarText = salvato ? AppResources.backup_salvato : AppResources.backup_errore;
            await CaricaElenco();
        }

        /// <summary>
        /// Puts the backup's lists in place of the current ones and keeps them; the settings come
        /// back too, for the signed-in user.
        /// </summary>
        public AsyncCommand<BackupListEnt> RipristinaBackupCommand { get; private set; }
        private async Task RipristinaBackup(BackupListEnt item)
        {
            // Nothing changes unless the user confirms.
            if (!await View.DisplayAlert(AppResources.appname, AppResources.backup_confermaripristino, AppResources.conferma, AppResources.annulla))
                return;
            BusyRunning = true;
            var backup = await Global.CloudService.LeggiBackup(Global.ImpostazioniApp.UserId, item.Guid, false);
            BusyRunning = false;
            // A backup that cannot be read leaves every current list and setting untouched.
            if (backup == null)
            {
                StatusBarText = AppResources.backup_errore;
                return;
            }
            var main = App.MainModel;
            // A list that is null in the backup keeps the current one. The others go through
            // ToList, so MainModel gets a new List of its own.
            main.MercatiAllList = backup.MercatiAllList?.ToList() ?? main.MercatiAllList;
            main.TitoliWatchList = backup.TitoliWatchList?.ToList() ?? main.TitoliWatchList;
            main.TitoliPortafoglioList = backup.TitoliPortafoglioList?.ToList() ?? main.TitoliPortafoglioList;
            main.TitoliPVList = backup.TitoliPVList?.ToList() ?? main.TitoliPVList;
            main.PortafogliVirtualiList = backup.PortafogliVirtualiList?.ToList() ?? main.PortafogliVirtualiList;
            main.TitoliPush = backup.TitoliPushList?.ToList() ?? main.TitoliPush;
            // Each list is also written to storage, so the restored data persists beyond the
            // running session.
            await App.Storage.PersistIndexesWatch(main.MercatiAllList);
            await App.Storage.PersistTitoliWatch(main.TitoliWatchList);
            await App.Storage.PersistTitoliPF(main.TitoliPortafoglioList);
            await App.Storage.PersistTitoliPV(main.TitoliPVList);
            await App.Storage.PersistPortafogliVirtuali(main.PortafogliVirtualiList);
            await App.Storage.PersistTitoliPush(main.TitoliPush);
            if (backup.TitoliDayStockList != null)
                await App.Storage.PersistTitoliDayStockPF(backup.TitoliDayStockList.Select(d => (IList<DayStockEnt>)d.ToList()).ToList());
            var impostazioni = backup.ImpostazioniApp;
            if (impostazioni != null)
            {
                // The current user id and name overwrite those stored in the backup, so a restore
                // never changes who is signed in.
                impostazioni.UserId = Global.ImpostazioniApp.UserId;
                impostazioni.UserName = Global.ImpostazioniApp.UserName;
                // The theme is looked up again by key in TemiList, and the current theme is used
                // when the saved one is missing or unknown.
                var tema = Global.TemiList.GetElementFromKey(impostazioni.TemaAttuale?.Key) ?? Global.ImpostazioniApp.TemaAttuale;
                Global.ImpostazioniApp = impostazioni;
                App.ImpostazioniViewModel.SettaTema(tema);
                App.ImpostazioniViewModel.SalvaImpostazioni();
            }
            StatusBarText = AppResources.backup_ripristinato;
        }

        /// <summary>Deletes the backup from the cloud and shows the list left.</summary>
        public AsyncCommand<BackupListEnt> EliminaBackupCommand { get; private set; }
        private async Task EliminaBackup(BackupListEnt item)
        {
            if (!await View.DisplayAlert(AppResources.appname, AppResources.backup_confermaelimina, AppResources.conferma, AppResources.annulla))
                return;
            // The list is reloaded whether or not the delete succeeded.
            if (!await Global.CloudService.EliminaBackup(Global.ImpostazioniApp.UserId, item.Guid))
                StatusBarText = AppResources.backup_errore;
            await CaricaElenco();
        }
    }
}

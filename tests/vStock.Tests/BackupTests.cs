/*
 * Drives the backup page through the phone and checks each result in three places: the screen's
 * rows, the view model's BackupList, and the Parse classes PS_BackupList and PS_Backup, also read
 * through Global.CloudService. Collegato builds a fresh portfolio user, signs in from the User
 * menu entry and returns to the portfolio. A backup also carries the day-stock cache kept through
 * App.Storage, which the restore test checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using vStock.Common;
using vStock.Common.Entities;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The cloud backups through the phone: saving, the list, restoring, deleting, and no user.</summary>
    public class BackupTests
    {
        static string ApriBackup(PhoneDevice.Handset phone)
        {
            phone.Run("menu");
            return phone.Run("tap Backup and restore");
        }

        /// <summary>A signed-in new user on the portfolio page.</summary>
        static PhoneDevice.Handset Collegato()
        {
            var phone = PortafoglioTests.ApriPortafoglio();
            phone.Run("menu");
            phone.Run("tap User");
            return ApriPortafoglio(phone);
        }

        static PhoneDevice.Handset ApriPortafoglio(PhoneDevice.Handset phone)
        {
            phone.Run("menu");
            phone.Run("tap Portfolio");
            return phone;
        }

        /// <summary>
        /// Loads the saved day-stock lists, with an empty list as the default.
        /// </summary>
        static async Task<IList<IList<DayStockEnt>>> DayStock() =>
            await App.Storage.LoadTitoliDayStockPF<IList<IList<DayStockEnt>>>(new List<IList<DayStockEnt>>());

        [Fact]
        public async Task ARestoreBringsBackThePortfolioAsSavedAlsoAfterARestart()
        {
            var phone = Collegato();
            PortafoglioTests.Compra(phone, "eni", 100, 10);
            PortafoglioTests.Compra(phone, "enel", 10, 8);
            // ENI is cached at 15.4 before the backup, so the restore can be checked against that
            // price.
            await App.Storage.PersistTitoliDayStockPF(new List<IList<DayStockEnt>> { new List<DayStockEnt> { new DayStockEnt { Codice = "ENI.MI", Prezzo = 15.4 } } });
            ApriBackup(phone);
            // The summary counts every index, the two stocks bought and nothing else.
            Assert.Contains("Indices: " + App.MainModel.MercatiAllList.Count + " | Watch list: 0 | Portfolio: 2 | Virtual portfolio stocks: 0 | Price alerts: 0 | [Restore]",
                phone.Run("tap Save a backup"));

            ApriPortafoglio(phone).Run("tap ENEL.MI");
            phone.Run("tap Delete stock");
            phone.Run("answer yes");
            // ENEL is deleted and the cache emptied after the backup, so the restore must bring
            // both back.
            await App.Storage.PersistTitoliDayStockPF(new List<IList<DayStockEnt>>());
            ApriBackup(phone);
            phone.Run("tap row 1 Restore");
            Assert.Contains("Backup restored.", phone.Run("answer yes"));
            Assert.Equal(10, App.MainModel.TitoliPortafoglioList.Single(t => t.Codice == "ENEL.MI").QuantitaTot);
            Assert.Equal(15.4, (await DayStock())[0][0].Prezzo);

            // A restart as the same user reloads from storage, which shows the restore was
            // persisted: both stocks, and ENEL with its single operation.
            PortafoglioTests.ApriPortafoglio(newUser: false);
            Assert.Equal(new[] { "ENEL.MI", "ENI.MI" }, App.MainModel.TitoliPortafoglioList.Select(t => t.Codice).OrderBy(c => c));
            Assert.Equal("ENEL.MI", Assert.Single(App.MainModel.TitoliPortafoglioList.Single(t => t.Codice == "ENEL.MI").Operazioni).Codice);
        }

        [Fact]
        public async Task DeletingABackupRemovesItFromTheListAndTheStoreAndKeepsTheOthers()
        {
            var phone = Collegato();
            ApriBackup(phone);
            phone.Run("tap Save a backup");
            PortafoglioTests.Compra(ApriPortafoglio(phone), "eni", 100, 10);
            ApriBackup(phone);
            phone.Run("tap Save a backup");
            var elenco = App.BackupRestoreViewModel.BackupList;
            // The newest backup comes first: the one with one stock, then the earlier empty one,
            // which is row 2.
            Assert.Equal(new[] { 1, 0 }, elenco.Select(b => b.NumTitoliPortafoglio));

            phone.Run("tap row 2 Delete");
            var screen = phone.Run("answer yes");
            Assert.Contains("row 1: ", screen);
            Assert.DoesNotContain("row 2: ", screen);
            // The cloud keeps only the newer backup.
            Assert.Equal(elenco[0].Guid, Assert.Single(await Global.CloudService.ElencoBackup(Global.ImpostazioniApp.UserId)).Guid);
            // The deleted backup's PS_Backup record is removed by guid, and the other one stays.
            Assert.Empty(await ParseObject.GetQuery("PS_Backup").WhereEqualTo("guid", elenco[1].Guid).FindAsync());
            Assert.Single(await ParseObject.GetQuery("PS_Backup").WhereEqualTo("guid", elenco[0].Guid).FindAsync());
        }

        [Fact]
        public async Task WithoutAUserThePageAsksToSignInAndNothingIsSaved()
        {
            var phone = PortafoglioTests.ApriPortafoglio();
            Assert.Contains("Sign in to save and restore your backups.", ApriBackup(phone));
            // Without a user, the save button cannot be tapped.
            Assert.StartsWith("nothing to tap", phone.Run("tap Save a backup"));
            // Even running the command directly on the main thread, past the screen, saves nothing
            // to either class.
            Android.MainThread.Invoke(() => App.BackupRestoreViewModel.SalvaBackupCommand.TryExecute());
            Assert.Empty(await ParseObject.GetQuery("PS_BackupList").FindAsync());
            Assert.Empty(await ParseObject.GetQuery("PS_Backup").FindAsync());
        }
    }
}

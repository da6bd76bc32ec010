using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Parse;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Droid.Services;
using Xunit;

namespace vStock.Tests
{
    /// <summary>
    /// The cloud store through ParseService: each job writes with one instance and reads back with
    /// a new one, as a restart does, from the class files under VSTOCK_DATA/parse.
    /// </summary>
    public class CloudTests
    {
        public CloudTests() => TestData.Init();

        static void Utente(string name, string id) => Global.ImpostazioniApp = new ImpostazioniApp { UserName = name, UserId = id };

        // The news sources are read for the app's language, which must be in the settings.
        static async Task<Settings> LetturaSettingsInItaliano()
        {
            var saved = Global.CurrentCulture;
            Global.CurrentCulture = new CultureInfo("it-IT");
            try { return await new ParseService().LetturaSettings(); }
            finally { Global.CurrentCulture = saved; }
        }

        [Fact]
        public async Task LetturaSettingsFillsTheSeededSections()
        {
            var s = await LetturaSettingsInItaliano();
            Assert.Equal(new[] { "teleborsa1", "teleborsa2" }, s.FontiNewsList.Select(f => f.Key));   // the disabled one is left out
            Assert.Contains("teleborsa2", CrossSettings.Current.GetValueOrDefault("fontinewslist", ""));
            var migliori = s.MiglioriPeggioriList.Single(m => m.Type == "migliori" && m.Culture == "it");
            Assert.Equal("https://finance.yahoo.com/gainers", migliori.Link);
            Assert.Equal("\"rows\":", migliori.StartQuote_Tag);
            Assert.Equal(4, s.MiglioriPeggioriList.Count);
            Assert.Equal("101-004-0000000-001", s.OtherOptions.Oanda_UserId);
            Assert.Equal(2, s.AdvertisingList.Count);
            Assert.Equal("onesignal", s.PushNotificationSettingsList.Service);
            Assert.True(s.PortfolioList.Single().IsEnabled);
        }

        [Fact]
        public async Task SettingsSectionErrors()
        {
            var empty = new ParseObject("PS_Settings");
            empty["key"] = "portfolio";                     // no data: the section's default
            await empty.SaveAsync();
            var bad = new ParseObject("PS_Settings");
            bad["key"] = "otheroptions";
            bad["data"] = "{oanda";
            await bad.SaveAsync();
            try
            {
                await Assert.ThrowsAnyAsync<JsonReaderException>(LetturaSettingsInItaliano);
                await bad.DeleteAsync();
                Assert.False((await LetturaSettingsInItaliano()).PortfolioList.Single().IsEnabled);
            }
            finally
            {
                await empty.DeleteAsync();
                await bad.DeleteAsync();
            }
        }

        [Fact]
        public async Task SalvaInfoDeviceThenLetturaInfoDeviceAndUserName()
        {
            Utente("Mario", "u-mario");
            Global.AppVersion = 7;
            var info = new InfoDevice { DeviceId = "dev-mario", InstallationId = "inst-1", IsEnabled = true, NumEsecuzioni = 3, TotalePtf = 1250.5m };
            await new ParseService().SalvaInfoDevice(info, "online");
            info.NumEsecuzioni = 4;
            await new ParseService().SalvaInfoDevice(info, "offline");   // after a restart: the same row

            Assert.Single(await ParseObject.GetQuery("PS_Users").WhereEqualTo("deviceid", "dev-mario").FindAsync());
            Assert.True(File.Exists(Path.Combine(TestData.Folder, "parse", "PS_Users.json")));
            var read = await new ParseService().LetturaInfoDevice("dev-mario");
            Assert.Equal(("Mario", "7", 4, 1250.5m, "offline", true), (read.UserName, read.AppVersion, read.NumEsecuzioni, read.TotalePtf, read.StatusPlaying, read.IsValid));
            var byName = await new ParseService().LetturaUserName("MARIO");
            Assert.Equal(("dev-mario", "inst-1", "droid", (byte)1), (byName.DeviceId, byName.InstallationId, byName.OSDevice, byName.Status));
            Assert.Null(await new ParseService().LetturaInfoDevice("dev-none"));
        }

        [Fact]
        public async Task ControlloUserNameRefusesATakenName()
        {
            Utente("Luigi", "u-luigi");
            await new ParseService().SalvaInfoDevice(new InfoDevice { DeviceId = "dev-luigi", InstallationId = "inst-2" }, "online");
            Assert.False(await new ParseService().ControlloUserNameAsync("LUIGI"));
            Assert.True(await new ParseService().ControlloUserNameAsync("luigina"));
        }

        [Fact]
        public async Task ElencoPrezziGivesTheWindowNewestFirstWithDeltas()
        {
            var l = await new ParseService().ElencoPrezzi("ENI.MI", new DateTime(2026, 12, 11), 7);
            Assert.Equal(6, l.Count);                        // Fri 4 Dec to Fri 11 Dec
            Assert.Equal(new DateTime(2026, 12, 11), l[0].Data);
            Assert.True(l.Zip(l.Skip(1)).All(p => p.First.Data > p.Second.Data && p.First.Delta2 == p.Second.Delta1));
            Assert.Equal((double)(l[0].Prezzo / l[1].Prezzo - 1) * 100, (double)l[0].Delta2, 6);
            Assert.Equal((0m, 0m), (l[0].Delta1, l[5].Delta2));
            Assert.Empty(await new ParseService().ElencoPrezzi("XXX.MI", new DateTime(2026, 12, 11), 7));
        }

        [Fact]
        public async Task LetturaSpreadBtpBundReadsTheNewestRow()
        {
            var d = await new ParseService().LetturaSpreadBtpBund();
            Assert.Equal((new DateTime(2026, 12, 11), 2.38m, 3.49m, 80m), (d["it"].Data, d["it"].Titolo3Anni, d["it"].Titolo10Anni, d["it"].Spread));
            Assert.Equal((2.04m, 2.69m), (d["de"].Valore3Anni, d["de"].Valore10Anni));
        }

        [Fact]
        public async Task PatrimonioInsertUpdateAndList()
        {
            var ieri = DateTime.Today.AddDays(-1);
            var p = new PatrimonioEnt { UserId = "u-patr", Data = ieri.AddDays(-1), CtvTitoli = 9800, PlusMinus = 300, PercPlusMinus = 3, NumeroTitoli = 3 };
            Assert.True(await new ParseService().InserisciPatrimonio(p));
            p.Data = ieri;
            Assert.True(await new ParseService().InserisciPatrimonio(p));

            Assert.False(await new ParseService().AggiornaPatrimonio(p));   // no row read first
            var service = new ParseService();
            Assert.Equal(9800, (await service.LeggiPatrimonio("u-patr", ieri)).CtvTitoli);
            p.CtvTitoli = 10400;
            p.PercPlusMinus = 9;
            Assert.True(await service.AggiornaPatrimonio(p));

            var list = await new ParseService().ElencoPatrimoni("u-patr");
            Assert.Equal(new[] { ieri, ieri.AddDays(-1) }, list.Select(e => e.Data));
            Assert.Equal((10400m, 9m, 3m), (list[0].CtvTitoli, list[0].PercPlusMinus, list[0].NumeroTitoli));
            Assert.Equal(9800, list[1].CtvTitoli);
        }

        [Fact]
        public async Task BackupSaveListRestoreAndDelete()
        {
            Utente("Anna", "u-backup");
            Global.InfoDevice = new InfoDevice { DeviceId = "dev-anna", InstallationId = "inst-3" };
            var eni = new StockEnt { Codice = "ENI.MI", Descrizione = "Eni", QuantitaTot = 100 };
            eni.Operazioni.Add(new OperazioneEnt { Codice = "ENI.MI", Quantita = 100, Controvalore = 1500 });
            var b = new BackupEnt
            {
                Data = DateTime.Now,
                MercatiAllList = new List<StockEnt> { new StockEnt { Codice = "ftsemib.mi" } },
                TitoliWatchList = new List<StockEnt> { new StockEnt { Codice = "ENEL.MI" } },
                TitoliPortafoglioList = new List<StockEnt> { eni },
                TitoliPVList = new List<StockEnt>(),
                PortafogliVirtualiList = new List<PortafoglioVirtuale> { new PortafoglioVirtuale { Id = 1, Codice = "pv1", Liquidita = 5000 } },
                TitoliPushList = new List<PushItem> { new PushItem { Codice = "ENI.MI", AlertValore = 16 } },
                TitoliDayStockList = new List<IList<DayStockEnt>> { new List<DayStockEnt> { new DayStockEnt { Codice = "ENI.MI", Prezzo = 15.4 } } },
                ImpostazioniApp = Global.ImpostazioniApp
            };
            Assert.True(await new ParseService().SalvaBackup(b));

            var e = Assert.Single(await new ParseService().ElencoBackup("u-backup"));
            Assert.Equal((b.Guid, 1, 1, 0, 1), (e.Guid, e.NumTitoliPortafoglio, e.NumMercatiAll, e.NumTitoliPV, e.NumTitoliPush));
            foreach (var back in new[] { await new ParseService().LeggiBackup("u-backup", e.Guid, false), await new ParseService().LeggiBackup("u-backup", null, true) })
            {
                Assert.Equal(Global.Serialize(b.TitoliPortafoglioList.ToArray()), Global.Serialize(back.TitoliPortafoglioList.ToArray()));
                Assert.Equal(Global.Serialize(b.PortafogliVirtualiList.ToArray()), Global.Serialize(back.PortafogliVirtualiList.ToArray()));
                Assert.Equal(Global.Serialize(b.TitoliPushList.ToArray()), Global.Serialize(back.TitoliPushList.ToArray()));
                Assert.Equal(15.4, back.TitoliDayStockList[0][0].Prezzo);
                Assert.Equal(("ENEL.MI", "Anna"), (back.TitoliWatchList[0].Codice, back.ImpostazioniApp.UserName));
            }

            Assert.True(await new ParseService().EliminaBackup("u-backup", e.Guid));
            Assert.Empty(await new ParseService().ElencoBackup("u-backup"));
            Assert.Null(await new ParseService().LeggiBackup("u-backup", e.Guid, false));
        }

        [Fact]
        public async Task LogsAreInserted()
        {
            var log = new Log { TipoClick = "menu", Culture = "it", NoteLog = "apertura", AppVersion = "7" };
            await new ParseService().InserisciLog(log);
            await new ParseService().InserisciStoreLog(log);
            foreach (var classe in new[] { "PS_Logs", "PS_StoreLog" })
                Assert.Equal("apertura", Assert.Single(await ParseObject.GetQuery(classe).WhereEqualTo("tipoclick", "menu").FindAsync()).Get<string>("note"));
        }
    }
}

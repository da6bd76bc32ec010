using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using vStock.Common.Entities;

namespace vStock.Common.Services
{
    /// <summary>
    /// Remote storage of device info, settings, logs, prices, net worth and backups, keyed by
    /// userId or deviceId.
    /// </summary>
    public interface ICloudService
    {


        /// <summary>
        /// Returns true or false for the given user name; check before saving a device under that
        /// name.
        /// </summary>
        Task<bool> ControlloUserNameAsync(String userName);

        /// <summary>
        /// Lettura info relative alla prima riga sul database
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <returns></returns>
        Task<InfoDevice> LetturaInfoDevice(String deviceId);

        /// <summary>
        /// Saves device info together with a status string; SalvaInfoStatus updates only the
        /// status.
        /// </summary>
        Task SalvaInfoDevice(InfoDevice infoDevice, String status);

        Task SalvaInfoStatus(InfoDevice infoDevice, String status);

        /// <summary>
        /// Lettura info relative alla prima riga by Username
        /// </summary>
        /// <param name="userName">UserName</param>
        /// <returns></returns>
        Task<InfoDevice> LetturaUserName(String userName);

        /// <summary>
        /// Sets up push notifications for this device.
        /// </summary>
        void InizializzaPush();

        /// <summary>
        /// Applica i settings standard all'applicazione
        /// </summary>
        /// <returns></returns>
        Settings SettaDefaultSettings();

        /// <summary>
        /// Restituisce l'oggetto Settings per l'app
        /// </summary>
        /// <returns></returns>
        Task<Entities.Settings> LetturaSettings();

        /// <summary>
        /// Inserimento riga di log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        Task InserisciLog(Log log);

        /// <summary>
        /// Insert di log per store
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        Task InserisciStoreLog(Log log);

        /// <summary>
        /// Update di log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        Task InserisciUpdateLog(Log log);

        /// <summary>
        /// Legge i dati per la pubblcazione dell'advertising
        /// </summary>
        /// <param name="key">Settings del gruppo advertising -intertitial o banner</param>
        /// <returns></returns>
        Task<AdHomeAdvertisingEnt> LetturaHomeAdvertising(String key);

        /// <summary>
        /// Restituisce l'elenco dei prezzi di un dato titolo e/o periodo
        /// </summary>
        /// <param name="codice"></param>
        /// <param name="dtStorico"></param>
        /// <param name="periodoStorico"></param>
        /// <returns></returns>
        Task<List<PrezzoTitolo>> ElencoPrezzi(String codice, DateTime dtStorico, Int32 periodoStorico);

        /// <summary>
        /// Spread values returned in a dictionary keyed by name.
        /// </summary>
        Task<Dictionary<String, SpreadEnt>> LetturaSpreadBtpBund();

        /// <summary>
        /// Net-worth entries of one user; LeggiPatrimonio returns the one for a given date.
        /// </summary>
        Task<IList<PatrimonioEnt>> ElencoPatrimoni(String userId);
        Task<PatrimonioEnt> LeggiPatrimonio(String userId, DateTime data);
        /// <summary>
        /// Insert and update return true on success, so callers pick insert or update by checking
        /// whether the date already exists.
        /// </summary>
        Task<bool> InserisciPatrimonio(PatrimonioEnt patrimonioEnt);
        Task<bool> AggiornaPatrimonio(PatrimonioEnt patrimonioEnt);
        /// <summary>
        /// Backups are identified by userId plus guid.
        /// </summary>
        Task<IList<BackupListEnt>> ElencoBackup(String userId);
        /// <summary>
        /// When ultimoBackup is true the latest backup is read.
        /// </summary>
        Task<BackupEnt> LeggiBackup(String userId, String guid, bool ultimoBackup);
        Task<bool> EliminaBackup(String userId, String guid);
        /// <summary>
        /// Returns true once the backup is stored.
        /// </summary>
        Task<bool> SalvaBackup(BackupEnt backupEnt);
    }
}

using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Oggetto che crea le istanze di singletons
    /// </summary>
    public interface ICreateService
    {
        /// <summary>
        /// Istanza del servizio cloud
        /// </summary>
        /// <returns></returns>
        ICloudService CloudService();

        /// <summary>
        /// Each call names its timer, so one service can tell apart several timers running at once.
        /// </summary>
        ITimerService TimerService(String nomeTimer);
        /// <summary>
        /// When oneShootTime is true the timer is meant to fire once instead of repeating.
        /// </summary>
        ITimerService TimerService(String nomeTimer, bool oneShootTime);
        INativeDateTime NativeDateTime();
        ILocalStorageService LocalStorageService();

        IAndroidServices AndroidServices();

        IAlarmServices AlarmServices();

        IMonetizeService AdMobIntService();
    }
}

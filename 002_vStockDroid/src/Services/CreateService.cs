/*
 * Factory that the shared code calls to get the Android implementations of its service interfaces.
 * Every call returns a new instance, so two results never share state; for example, two alarm
 * services each cache their own AlarmManager and PendingIntent.
 */
using vStock.Common;
using vStock.Common.Services;
using vStock.Common.Views;
using vStock.Droid.Services.Monetize;

namespace vStock.Droid.Services
{
    public class CreateService : ICreateService
    {
        public ICloudService CloudService()
        {
            return new ParseService();
        }

        public ITimerService TimerService(string nomeTimer)
        {
            return new TimerService(nomeTimer);
        }

        public ITimerService TimerService(string nomeTimer, bool oneShootTimer)
        {
            return new TimerService(nomeTimer, oneShootTimer);
        }

        public INativeDateTime NativeDateTime()
        {
            return new vStock.Droid.Services.NativeDateTime();
        }

        public ILocalStorageService LocalStorageService()
        {
            return new vStock.Droid.Services.LocalStorageService();
        }

        public IAndroidServices AndroidServices()
        {
            return new vStock.Droid.Services.AndroidServices();
        }

        public IAlarmServices AlarmServices()
        {
            return new vStock.Droid.Services.AlarmServices();
        }

        public IMonetizeService AdMobIntService()
        {
            // The ad service is chosen by the global banner type: GMS gives AdMobIntService, and
            // any other value gives AdHMSIntService.
            if (Global.TipoBanner == Global.TipoBannerEnum.GMS)
            {
                return new AdMobIntService();
            }
            else
            {
                return new AdHMSIntService();
            }
            
        }
    }
}

using Plugin.Settings;
using vStock.Common;
using Xamarin.Forms;

namespace vStock.ViewModels
{
    /// <summary>The user's settings: kept in the app's settings store.</summary>
    public class ImpostazioniViewModel : BaseModel
    {
        public override ContentPage View { get; set; }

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

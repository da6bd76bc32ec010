using vStock.Common;

namespace vStock.ViewModels
{
    /// <summary>View model of the about page: the app's name and the version the phone reports.</summary>
    public class AboutViewModel : BaseModel
    {
        public string NomeApp
        {
            get { return Resx.AppResources.appname; }
        }

        public int Versione
        {
            get { return Global.AppVersion; }
        }
    }
}

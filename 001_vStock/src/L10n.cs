/*
 * Localizes strings. The current culture name comes from the platform's ILocale service, and keys
 * are looked up in the embedded AppResources resources for that culture.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using Xamarin.Forms;

namespace vStock
{
    public class L10n
    {
        public static void SetLocale()
        {
            DependencyService.Get<ILocale>().SetLocale();

        }

        public static string Locale()
        {
            return DependencyService.Get<ILocale>().GetCurrent();
        }


        public static string Localize(string key, string comment)
        {
            string culture = Locale();
            var ResMgr = new ResourceManager("vStock.Resx.AppResources", typeof(L10n).GetTypeInfo().Assembly);
            // GetString falls back to the neutral resources when the culture has no entry for the
            // key.
            return ResMgr.GetString(key, new CultureInfo(culture));
        }
    }
}

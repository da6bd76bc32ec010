/*
 * Supplies the ILocale dependency for Xamarin.Forms. It maps the Android default locale to a .NET
 * culture and applies it to the current thread. Only Italian as used in Italy is kept; every other
 * locale becomes en-US.
 */
using System;
using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(vStock.Droid.Locale_Android))]

namespace vStock.Droid
{
    public class Locale_Android : ILocale
    {
        public void SetLocale()
        {
            var androidLocale = Java.Util.Locale.Default;
            // Java's form uses an underscore, so it_IT becomes it-IT and is kept. it_CH becomes
            // it-CH and, like fr_FR, is replaced by en-US.
            string netLocale = androidLocale.ToString().Replace("_", "-");
            if (netLocale != "it-IT")
            {
                netLocale = "en-US";
            }

            var cultureInfo = new CultureInfo(netLocale);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Does the same as SetLocale, logs each step, and returns the name applied, which is
        /// always it-IT or en-US.
        /// </summary>
        public string GetCurrent()
        {
            var androidLocale = Java.Util.Locale.Default;
            string netLanguage = androidLocale.Language.Replace("_", "-");
            string netLocale = androidLocale.ToString().Replace("_", "-");
            if (netLocale != "it-IT")
            {
                netLocale = "en-US";
            }

            Console.WriteLine("android:  " + androidLocale.ToString());
            Console.WriteLine("netlang:  " + netLanguage);
            Console.WriteLine("netlocale:" + netLocale);

            var cultureInfo = new CultureInfo(netLocale);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            Console.WriteLine("thread:  " + Thread.CurrentThread.CurrentCulture?.ToString());
            Console.WriteLine("threadui:" + Thread.CurrentThread.CurrentUICulture?.ToString());
            return netLocale;
        }
    }
}

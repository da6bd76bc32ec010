// Stand-in for the Android system itself: the process the app runs in, the activities, services
// and receivers it starts, and what the phone shows (toasts, notifications, widgets). Everything
// the app hands to the system lands here, and stubs/Device prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Phone
    {
        /// <summary>Where the phone prints what a user would see; stubs/Device sets it.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        public static void Print(string text) => Output?.Invoke(text);

        /// <summary>The assemblies whose activities, services and receivers the manifest declares.</summary>
        public static List<Assembly> AppAssemblies { get; } = new List<Assembly>();

        public static Activity CurrentActivity { get; internal set; }
        public static bool AppClosed { get; internal set; }
        public static List<string> Toasts { get; } = new List<string>();

        static IEnumerable<Type> AppTypes => AppAssemblies.SelectMany(a => a.GetTypes());

        /// <summary>Brings the app's process up again, as after it was killed.</summary>
        public static void Reset()
        {
            CurrentActivity = null;
            AppClosed = false;
            Toasts.Clear();
        }

        /// <summary>The launcher icon: starts the activity the manifest marks MainLauncher.</summary>
        public static void Launch()
        {
            var launcher = AppTypes.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Application.Context, launcher));
        }

        internal static void StartActivity(Intent intent)
        {
            var previous = CurrentActivity;
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType ?? Resolve(intent));
            activity.Intent = intent;
            CurrentActivity = activity;
            activity.CallCreate();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true && CurrentActivity != previous)
                previous.Finish();
            if (CurrentActivity == null)
                CurrentActivity = previous;     // it finished at once: the one under it shows again
        }

        /// <summary>The activity whose filter takes an implicit intent: its action and its data's scheme and path.</summary>
        static Type Resolve(Intent intent)
        {
            var data = new System.Uri(intent.Data.ToString());
            return AppTypes.First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) && (f.DataSchemes ?? new[] { f.DataScheme }).Contains(data.Scheme) && (f.DataPath == null || f.DataPath == data.AbsolutePath)));
        }

        static readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>The browser opens the page; a redirect to an app's scheme opens that app's activity with the URI.</summary>
        public static async void OpenUrl(System.Uri url)
        {
            Print("(browser: " + url.GetLeftPart(UriPartial.Path) + ")");
            var location = (await browser.GetAsync(url)).Headers.Location;
            if (location != null && location.IsAbsoluteUri && location.Scheme != "http" && location.Scheme != "https")
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(location.OriginalString)));
        }

        internal static void StartService(Intent intent)
        {
            var service = (Service)Activator.CreateInstance(intent.ComponentType);
            service.OnCreate();
            service.OnStartCommand(intent, StartCommandFlags.None, ++serviceStarts);
        }
        static int serviceStarts;

        /// <summary>The app's service whose filter names the action, created as the system does; null when there is none.</summary>
        public static Service ServiceFor(string action)
        {
            var type = AppTypes.FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            var service = type == null ? null : (Service)Activator.CreateInstance(type);
            service?.OnCreate();
            return service;
        }

        /// <summary>Delivers a broadcast to its explicit receiver, or to every receiver whose filter names its action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            var receivers = intent.ComponentType != null
                ? new[] { intent.ComponentType }
                : AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray();
            foreach (var type in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        }
    }
}

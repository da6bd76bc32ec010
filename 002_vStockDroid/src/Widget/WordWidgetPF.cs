/*
 * Declares the widget providers for the portfolio ("pf") and indexes widgets, each registered by
 * attributes with its own provider XML. On an update, each one starts its update service in the
 * foreground with the widget type and instance ids. The update service then wires the widget
 * buttons to broadcasts back to these providers. OnReceive opens MainActivity for the
 * "settingstocks" broadcast. Every other broadcast goes to the base class, which calls OnUpdate
 * for update broadcasts.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;

using Java.Lang;
using Android.OS;
using Android.Support.V4.Content;

namespace vStock.Droid.Widget
{
    /// <summary>
    /// Reacts to APPWIDGET_UPDATE, both the system's own and the one sent by the img_aggiorna
    /// button.
    /// </summary>
    [BroadcastReceiver(Label = "@string/widget_name_pf", Icon = "@drawable/icon")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider_pf")]
    public class WordWidgetPF : AppWidgetProvider
    {
        // Starts WidgetPFUpdateService in the foreground; the service must call StartForeground
        // promptly, and it does so first in its OnStart.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            System.Console.WriteLine("PersonalStock - widget: OnUpdate");
            
            // start the service to update the widget
            Intent intentPF = new Intent(context, typeof(WidgetPFUpdateService));
            intentPF.PutExtra("appname", "PersonalStock");
            intentPF.PutExtra("widgetType", "pf");
            // The service gives each of these ids its own list adapter.
            intentPF.PutExtra("appWidgetIds", appWidgetIds);
            ContextCompat.StartForegroundService(context, intentPF);
        }


        // The "widgetType" extra defaults to an empty string and is only present on the
        // "settingstocks" broadcast. intentOpen is built on every call, but it is used only for
        // that action.
        public override void OnReceive(Context context, Intent intent)
        {
            Android.Content.PM.PackageManager pm = context.PackageManager;

            string pakkage = "com.dradaria.personalstock";
            Intent intentOpen = new Intent(context, typeof(MainActivity));
            string widgetType = intent.Extras?.GetString("widgetType", "");


            // A broadcast receiver has no activity task, so NewTask is needed to start an activity
            // from here.
            intentOpen.AddFlags(ActivityFlags.NewTask);
            intentOpen.PutExtra("widgetType", widgetType);

            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    {
                        // The base class dispatches this action, with its "appWidgetIds" extra, to
                        // OnUpdate.
                        base.OnReceive(context, intent);
                        break;
                    }

                case "settingstocks":
                    {
                        context.StartActivity(intentOpen);
                        break;
                    }

                default:
                    {
                        base.OnReceive(context, intent);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Same flow as WordWidgetPF, but it starts WidgetIndexesUpdateService and sets no icon.
    /// </summary>
    [BroadcastReceiver(Label = "@string/widget_name_indexes")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider_indexes")]
    public class WordWidgetIndexes : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            System.Console.WriteLine("PersonalStock - widget: OnUpdate1");
            Intent intentIndexes = new Intent(context, typeof(WidgetIndexesUpdateService));

            System.Console.WriteLine("PersonalStock - widget: OnUpdate2");
            // start the service to update the widget
            
            intentIndexes.PutExtra("appname", "PersonalStock");
            intentIndexes.PutExtra("widgetType", "indexes");
            intentIndexes.PutExtra("appWidgetIds", appWidgetIds);

            System.Console.WriteLine("PersonalStock - widget: OnUpdate3");
            // The ids come from the system, or from the img_aggiorna broadcast that the update
            // service set up.
            ContextCompat.StartForegroundService(context, intentIndexes);
            System.Console.WriteLine("PersonalStock - widget: OnUpdate4");
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Android.Content.PM.PackageManager pm = context.PackageManager;

            string pakkage = "com.dradaria.personalstock";
            Intent intentOpen = new Intent(context, typeof(MainActivity));
            string widgetType = intent.Extras?.GetString("widgetType", "");


            intentOpen.AddFlags(ActivityFlags.NewTask);
            intentOpen.PutExtra("widgetType", widgetType);

            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    {
                        base.OnReceive(context, intent);
                        break;
                    }

                case "settingstocks":
                    {
                        // Opens MainActivity with the widget type taken from the btn_refresh
                        // broadcast.
                        context.StartActivity(intentOpen);
                        break;
                    }

                default:
                    {
                        base.OnReceive(context, intent);
                        break;
                    }
            }
        }
    }
}

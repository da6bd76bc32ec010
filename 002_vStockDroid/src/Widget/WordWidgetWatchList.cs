/*
 * Declares the watchlist widget provider. Each update starts WidgetWatchListUpdateService in the
 * foreground, passing the "watchlist" type and the instance ids. The "settingstocks" broadcast,
 * sent by the widget's btn_refresh button, opens MainActivity with the widget type. Update and all
 * other broadcasts go to the base class, which dispatches them to the lifecycle methods. Those
 * overrides add nothing beyond the base behavior.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;

using Java.Lang;
using Android.OS;
using Android.Support.V4.Content;

namespace vStock.Droid.Widget
{
    [BroadcastReceiver(Label = "@string/widget_name_watchlist")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider_watchlist")]
    public class WordWidgetWatchList : AppWidgetProvider
    {
        // These lifecycle overrides only forward to the base class.
        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);
        }

        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
        }

        public override void OnAppWidgetOptionsChanged(Context context,
              AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
        }

        public override void OnRestored(Context context, int[] oldWidgetIds, int[] newWidgetIds)
        {
            base.OnRestored(context, oldWidgetIds, newWidgetIds);
        }

        // The extras match what the base update service reads: "widgetType" picks the watchlist
        // branch and "appWidgetIds" sets which instances get adapters.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            System.Console.WriteLine("PersonalStock - widget: OnUpdate");

            // start the service to update the widget
            Intent intentWatchList = new Intent(context, typeof(WidgetWatchListUpdateService));
            intentWatchList.PutExtra("appname", "PersonalStock");
            intentWatchList.PutExtra("widgetType", "watchlist");

            intentWatchList.PutExtra("appWidgetIds", appWidgetIds);
            ContextCompat.StartForegroundService(context, intentWatchList);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Android.Content.PM.PackageManager pm = context.PackageManager;

            string pakkage = "com.dradaria.personalstock";
            Intent intentOpen = new Intent(context, typeof(MainActivity));
            string widgetType = intent.Extras?.GetString("widgetType", "");


            intentOpen.AddFlags(ActivityFlags.NewTask);
            intentOpen.PutExtra("widgetType", widgetType);

            // An update broadcast reaches OnUpdate through the base class, while "settingstocks"
            // opens the app instead.
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    {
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
}

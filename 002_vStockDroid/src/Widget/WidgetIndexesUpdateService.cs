/*
 * Service started by the indexes provider. It copies the widget type and ids from the extras, then
 * runs the shared refresh in the base class.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace vStock.Droid.Widget
{
    [Service]
    public class WidgetIndexesUpdateService : WidgetBaseUpdateService
    {
        public override async void OnStart(Intent intent, int startId)
        {
            tipoWidget = intent.Extras?.GetString("widgetType");

            try
            {
                tipoWidget = intent.Extras?.GetString("widgetType");
                appWidgetIds = intent.Extras?.GetIntArray("appWidgetIds");

                // Base OnStart is async void, so this catch only sees exceptions thrown before its
                // first await.
                base.OnStart(intent, startId);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Inizializza Error: " + ex.ToString());
            }
        }
    }
}

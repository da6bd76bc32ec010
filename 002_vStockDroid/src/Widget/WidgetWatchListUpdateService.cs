/*
 * Service started by the watchlist provider. It takes the widget type and instance ids from the
 * start intent, then hands off to the base class, which runs the whole refresh.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Android.Appwidget;
using Android.Net;
using static Android.App.Notification;
using vStock.Common;
using vStock.Droid.Services;
using vStock.Common.Services;
using vStock.Common.Entities;
using Java.Lang;
using Application = Android.App.Application;

namespace vStock.Droid.Widget
{
    [Service]
    public class WidgetWatchListUpdateService : WidgetBaseUpdateService
    {
        public override async void OnStart(Intent intent, int startId)
        {
            tipoWidget = intent.Extras?.GetString("widgetType");

            try
            {
                tipoWidget = intent.Extras?.GetString("widgetType");
                appWidgetIds = intent.Extras?.GetIntArray("appWidgetIds");

                // Base OnStart is async void: an exception thrown after its first await doesn't
                // reach this catch, so the base logs its own errors.
                base.OnStart(intent, startId);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("PersonalStock - widget " + tipoWidget + " : Inizializza Error: " + ex.ToString());
            }
        }
    }
}

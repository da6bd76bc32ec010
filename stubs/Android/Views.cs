// Stand-in for Android.Graphics, Android.Views, Android.Widget, Android.Webkit and
// Android.Appwidget: views hold the state the app sets, so the device can print it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
        public static implicit operator int(Color c) => c.Argb;
        public override string ToString() => "#" + ((uint)Argb).ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class GradientDrawable : Drawable
    {
        public enum Orientation { TopBottom, TrBl, RightLeft, BrTl, BottomTop, BlTr, LeftRight, TlBr }
        public GradientDrawable(Orientation orientation, int[] colors) { GradientOrientation = orientation; Colors = colors; }
        public Orientation GradientOrientation { get; }
        public int[] Colors { get; }
        public float CornerRadius { get; private set; }
        public void SetCornerRadius(float radius) { CornerRadius = radius; }
        public override string ToString() => "gradient " + string.Join(" to ", Colors.Select(c => new Color(c).ToString())) + ", radius " + CornerRadius;
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, Start = 8388611, End = 8388613 }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Context context) { Context = context; }
        public Context Context { get; protected set; }
        public float Elevation { get; set; }
        public float TranslationZ { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public Drawable Background { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public void SetBackground(Drawable background) { Background = background; }
        public virtual View FindViewById(int id) => null;
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public float TextSize { get; private set; }
        public GravityFlags Gravity { get; set; }
        /// <summary>
        /// The unit is ignored and TextSize keeps the number given, unlike Android, which converts
        /// the size by the unit so that TextSize reads back in pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { TextSize = size; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Bitmap Bitmap { get; private set; }
        public ScaleType Scale { get; private set; }
        public void SetScaleType(ScaleType scaleType) { Scale = scaleType; }
        public void SetImageBitmap(Bitmap bitmap) { Bitmap = bitmap; }

        public sealed class ScaleType
        {
            ScaleType(string name) { this.name = name; }
            readonly string name;
            public static ScaleType CenterCrop { get; } = new ScaleType("CenterCrop");
            public static ScaleType FitCenter { get; } = new ScaleType("FitCenter");
            public override string ToString() => name;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class AdapterView : ViewGroup { }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast: shown by printing it.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public View View { get; } = new ToastView();
        /// <summary>
        /// Context and duration are ignored in this stub: Show records and prints the text at once,
        /// and there is no timed display as on Android.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show()
        {
            Phone.Toasts.Add(text);
            Phone.Print("toast: " + text);
        }

        class ToastView : View
        {
            readonly TextView message = new TextView(null);
            public override View FindViewById(int id) => id == Android.Resource.Id.Message ? message : null;
        }
    }

    /// <summary>The views of a widget or widget row: the texts, images, adapters and taps the app sets.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }
        public int LayoutId { get; }
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();
        public Dictionary<int, int> Images { get; } = new Dictionary<int, int>();
        public Dictionary<int, Intent> Adapters { get; } = new Dictionary<int, Intent>();
        public Dictionary<int, PendingIntent> Clicks { get; } = new Dictionary<int, PendingIntent>();

        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
        public void SetImageViewResource(int viewId, int srcId) => Images[viewId] = srcId;
        public void SetRemoteAdapter(int viewId, Intent intent) => Adapters[viewId] = intent;
        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => Clicks[viewId] = pendingIntent;
    }

    public abstract class RemoteViewsService : Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);
        /// <summary>
        /// Returns null here, where Android's RemoteViewsService returns a binder for its factory;
        /// in this stub, PlacedWidget.Apply creates the service and calls OnGetViewFactory itself.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent) => null;

        public interface IRemoteViewsFactory
        {
            int Count { get; }
            bool HasStableIds { get; }
            RemoteViews LoadingView { get; }
            int ViewTypeCount { get; }
            long GetItemId(int position);
            RemoteViews GetViewAt(int position);
            void OnCreate();
            void OnDataSetChanged();
            void OnDestroy();
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool SupportZoom { get; private set; }
        public void SetSupportZoom(bool support) { SupportZoom = support; }
    }

    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object { }
    }
}

namespace Android.Appwidget
{
    using Android.OS;
    using Android.Widget;

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only the update action is handled in this stub; Android's AppWidgetProvider also
            // routes the enabled, disabled, deleted, options-changed and restored broadcasts to
            // their methods, which nothing here calls.
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate)
            {
                var manager = AppWidgetManager.GetInstance(context);
                var ids = intent.Extras?.GetIntArray(AppWidgetManager.ExtraAppwidgetIds)
                    ?? manager.GetAppWidgetIds(new ComponentName(context, GetType().FullName));
                if (ids.Length > 0)     // as Android's: no widget placed, nothing to update
                    OnUpdate(context, manager, ids);
            }
        }
        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
        public virtual void OnRestored(Context context, int[] oldWidgetIds, int[] newWidgetIds) { }
    }

    /// <summary>The widgets placed on the home screen, one per provider, and the views the app gives them.</summary>
    public class AppWidgetManager
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        static readonly AppWidgetManager instance = new AppWidgetManager();
        public static AppWidgetManager GetInstance(Context context) => instance;

        public static List<PlacedWidget> Placed { get; } = new List<PlacedWidget>();

        /// <summary>
        /// A provider gets at most one widget here, with ids 1, 2, 3 in placing order; Android lets
        /// a user place several widgets of one provider, each with an id the host allocates.
        /// </summary>
        public static void Place(string providerClassName)
        {
            if (!Placed.Any(p => p.Provider == providerClassName))
                Placed.Add(new PlacedWidget(Placed.Count + 1, providerClassName));
        }

        public int[] GetAppWidgetIds(ComponentName provider) => Placed.Where(p => p.Provider == provider.ClassName).Select(p => p.Id).ToArray();

        public void NotifyAppWidgetViewDataChanged(int[] appWidgetIds, int viewId)
        {
            foreach (var widget in Placed.Where(p => appWidgetIds.Contains(p.Id)))
                widget.DataChanged(viewId);
        }

        public void UpdateAppWidget(ComponentName provider, RemoteViews views)
        {
            foreach (var id in GetAppWidgetIds(provider))
                UpdateAppWidget(id, views);
        }

        public void UpdateAppWidget(int appWidgetId, RemoteViews views) => Placed.Find(p => p.Id == appWidgetId)?.Apply(views);

        public void PartiallyUpdateAppWidget(int appWidgetId, RemoteViews views) => UpdateAppWidget(appWidgetId, views);
    }

    /// <summary>
    /// A widget as the launcher shows it. Views with the layout shown are applied over it, as
    /// AppWidgetHostView reapplies them to its view; another layout replaces it. A list's adapter
    /// intent binds its RemoteViewsService (again when the intent differs by action, data or
    /// class), and the rows are read from the factory at each update, data change and print.
    /// </summary>
    public class PlacedWidget
    {
        readonly Dictionary<int, (Intent Intent, RemoteViewsService.IRemoteViewsFactory Factory)> lists = new Dictionary<int, (Intent, RemoteViewsService.IRemoteViewsFactory)>();

        internal PlacedWidget(int id, string provider) { Id = id; Provider = provider; }
        public int Id { get; }
        public string Provider { get; }
        public RemoteViews Views { get; private set; }
        public DateTime? Updated { get; private set; }
        /// <summary>The rows of each list, by the list's view id, as last read.</summary>
        public Dictionary<int, List<RemoteViews>> Rows { get; } = new Dictionary<int, List<RemoteViews>>();

        internal void Apply(RemoteViews views)
        {
            if (Views?.LayoutId != views.LayoutId)
            {
                Views = new RemoteViews(null, views.LayoutId);
                lists.Clear();
            }
            foreach (var t in views.Texts) Views.Texts[t.Key] = t.Value;
            foreach (var i in views.Images) Views.Images[i.Key] = i.Value;
            foreach (var c in views.Clicks) Views.Clicks[c.Key] = c.Value;
            foreach (var a in views.Adapters)
            {
                Views.Adapters[a.Key] = a.Value;
                if (lists.TryGetValue(a.Key, out var bound) && bound.Intent.ComponentType == a.Value.ComponentType
                    && bound.Intent.Action == a.Value.Action && bound.Intent.Data?.ToString() == a.Value.Data?.ToString())
                    continue;
                bound.Factory?.OnDestroy();
                var service = (RemoteViewsService)Activator.CreateInstance(a.Value.ComponentType);
                service.OnCreate();
                var factory = service.OnGetViewFactory(a.Value);
                factory.OnCreate();
                lists[a.Key] = (a.Value, factory);
            }
            Updated = DateTime.Now;
            ReadRows();
        }

        internal void DataChanged(int viewId)
        {
            if (lists.TryGetValue(viewId, out var bound))
            {
                bound.Factory.OnDataSetChanged();
                ReadRows();
            }
        }

        public void ReadRows()
        {
            Rows.Clear();
            foreach (var list in lists)
                Rows[list.Key] = Enumerable.Range(0, list.Value.Factory.Count).Select(list.Value.Factory.GetViewAt).ToList();
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public class NotificationCompat
    {
        public const int PriorityMin = -2;
        public const int PriorityDefault = 0;

        public class Builder
        {
            readonly Notification.Builder inner;
            public Builder(Context context) { inner = new Notification.Builder(context); }
            public Builder SetSmallIcon(int icon) { inner.SetSmallIcon(icon); return this; }
            public Builder SetContentTitle(string title) { inner.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { inner.SetContentText(text); return this; }
            public Builder SetOngoing(bool ongoing) { inner.SetOngoing(ongoing); return this; }
            /// <summary>
            /// The priority is dropped and never reaches the notification, unlike the support
            /// library's builder, which stores it.
            /// </summary>
            public Builder SetPriority(int priority) => this;
            public Builder SetChannelId(string channelId) { inner.SetChannelId(channelId); return this; }
            public Builder SetAutoCancel(bool autoCancel) { inner.SetAutoCancel(autoCancel); return this; }
            /// <summary>
            /// No timeout is set in this stub; the support library's builder has the notification
            /// cancelled after durationMs on Android O and later.
            /// </summary>
            public Builder SetTimeoutAfter(long durationMs) => this;
            public Builder SetContentIntent(PendingIntent intent) { inner.SetContentIntent(intent); return this; }
            public Notification Build() => inner.Build();
            [Obsolete]
            public Notification Notification => inner.Build();
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }
}

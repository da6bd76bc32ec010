// The phone, as the user and the system act on it: it starts the stand-in server, launches the
// app through its launcher activity, and turns each command into the act Android would deliver
// through the app's own entry points (a tap, typed text, the back key, an alarm, a push...). Each
// command waits until the app is idle and returns what the phone shows. Tests drive it too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android;
using Android.App;
using Android.Content;
using Android.Appwidget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using NameScope = Xamarin.Forms.Internals.NameScope;

namespace PhoneDevice
{
    public class Handset
    {
        readonly StringBuilder output = new StringBuilder();
        string lastScreen = "";

        public bool Quit { get; private set; }

        public static string Help =>
            "commands: screen | tap X (name, text, 'row N' or 'row N X') | type X TEXT | pick X N | menu | back | answer TEXT\n" +
            "          notifications | open-notification N | widgets | tap-widget NAME PART | alarm | boot | push JSON | quit";

        /// <summary>Starts the stand-in server, points the app at it, and launches the app, unless the phone is only switched on.</summary>
        public void Start(bool launch = true)
        {
            Environment.SetEnvironmentVariable("VSTOCK_SERVER", FinanceServer.Server.Start());
            if (!Phone.AppAssemblies.Contains(typeof(vStock.Droid.MainActivity).Assembly))
                Phone.AppAssemblies.Add(typeof(vStock.Droid.MainActivity).Assembly);
            Phone.Output = text => { lock (output) output.AppendLine(text); };
            Xamarin.Essentials.Email.Composer = m => Phone.Print("e-mail to " + string.Join(", ", m.To) + " - subject: " + m.Subject + " - body: " + m.Body);
            Xamarin.Auth.Presenters.OAuthLoginPresenter.Browser = Phone.OpenUrl;
            PlaceWidgets();
            if (launch)
                Launch();
        }

        /// <summary>The launcher icon: a new start of the app's process.</summary>
        public void Launch()
        {
            Phone.Reset();
            MainThread.Invoke(Phone.Launch);
            // The app loads its settings and lists in background at start.
            while (!Phone.AppClosed && !vStock.Common.Global.InfoInizialiCaricate)
                MainThread.WaitIdle();
            MainThread.WaitIdle();
            lastScreen = MainThread.Invoke(Screen);
        }

        /// <summary>Runs one command and returns what the phone printed, then the screen if it changed.</summary>
        public string Run(string command)
        {
            string verb = command.Trim().Split(' ')[0];
            string rest = command.Trim().Substring(verb.Length).Trim();
            string result;
            try
            {
                result = MainThread.Invoke(() => Execute(verb, rest));
            }
            catch (Exception e)
            {
                result = "error: " + (e.InnerException ?? e).Message;
            }
            MainThread.WaitIdle();
            string printed;
            lock (output)
            {
                printed = output.ToString();
                output.Clear();
            }
            var sb = new StringBuilder(printed);
            if (result != null)
                sb.AppendLine(result);
            if (verb != "screen" && !Quit && !Phone.AppClosed)
            {
                var now = MainThread.Invoke(Screen);
                if (now != lastScreen)
                    sb.Append(now);
                lastScreen = now;
            }
            return sb.ToString().TrimEnd();
        }

        string Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "help": return Help;
                case "quit": Quit = true; return "bye";
                case "screen": return lastScreen = Screen();
                case "tap": return Tap(rest);
                case "type": return Type(rest);
                case "pick": return Pick(rest);
                case "answer": return Answer(rest);
                case "menu":
                    var md = Application.Current.MainPage as MasterDetailPage;
                    if (md == null) return "no menu";
                    md.IsPresented = !md.IsPresented;
                    return null;
                case "back": return Back();
                case "notifications": return Notifications();
                case "open-notification": return OpenNotification(int.Parse(rest));
                case "widgets": return Widgets();
                case "tap-widget": return TapWidget(rest);
                case "alarm":
                    AlarmManager.FireAll();
                    return "(alarms fired: " + ((AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService)).Pending.Count + ")";
                case "boot":
                    AlarmManager.Reboot();
                    Phone.SendBroadcast(new Intent(Intent.ActionBootCompleted));
                    return "(boot completed)";
                case "push": return Push(rest);
                default: return "unknown command\n" + Help;
            }
        }

        // ---- what is on screen ----

        static Page Current => HeadlessPlatform.CurrentPage;

        /// <summary>The visible elements a user can see or act on, in reading order.</summary>
        static IEnumerable<Element> Visible(Element root)
        {
            if (root is VisualElement ve && !ve.IsVisible)
                yield break;
            yield return root;
            if (root is ListView list)
            {
                foreach (var cell in Rows(list))
                    foreach (var e in Visible(cell is ViewCell vc ? vc.View : (Element)cell))
                        yield return e;
                yield break;
            }
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Visible(child))
                    yield return e;
        }

        static List<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }

        /// <summary>Everything shown: the page, the open menu, slide menu and dialog.</summary>
        static IEnumerable<Element> Shown()
        {
            var page = Current;
            if (page == null)
                return Enumerable.Empty<Element>();
            var roots = new List<Element> { page };
            if (Application.Current.MainPage is MasterDetailPage md && md.IsPresented)
                roots.Insert(0, md.Master);
            if (page is SlideOverKit.MenuContainerPage mc && mc.SlideMenu != null && mc.SlideMenu.IsShown)
                roots.Insert(0, mc.SlideMenu);
            return roots.SelectMany(Visible);
        }

        public string Screen()
        {
            if (Phone.AppClosed)
                return "(the app is closed)";
            var page = Current;
            if (page == null)
                return "(no page)";
            HeadlessPlatform.CreateRenderers(page);
            var sb = new StringBuilder();
            var toolbar = page.ToolbarItems.Where(t => t.IsEnabled).Select(t => "[" + ToolText(t) + "]");
            sb.AppendLine("== " + page.Title + " " + string.Join(" ", toolbar));
            if (Application.Current.MainPage is MasterDetailPage md && md.IsPresented)
                Describe(md.Master, sb, "menu: ");
            if (page is SlideOverKit.MenuContainerPage mc && mc.SlideMenu != null && mc.SlideMenu.IsShown)
                Describe(mc.SlideMenu, sb, "slide menu: ");
            Describe(page, sb, "");
            var dialog = HeadlessPlatform.Dialog;
            if (dialog != null)
                sb.AppendLine("dialog: " + dialog.Title + (dialog.Message != null ? " - " + dialog.Message : "") + " " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            return sb.ToString();
        }

        static void Describe(Element root, StringBuilder sb, string prefix)
        {
            if (root is VisualElement ve && !ve.IsVisible)
                return;
            if (root is ListView list)
            {
                var rows = Rows(list);
                for (int i = 0; i < rows.Count; i++)
                {
                    var row = rows[i] is ViewCell vc ? vc.View : (Element)rows[i];
                    HeadlessPlatform.CreateRenderers(row);
                    var texts = Visible(row).Select(Text).Where(t => !string.IsNullOrEmpty(t));
                    sb.AppendLine(prefix + "row " + (i + 1) + ": " + string.Join(" | ", texts));
                }
                return;
            }
            var text = Text(root);
            if (!string.IsNullOrEmpty(text))
                sb.AppendLine(prefix + text);
            if (root is Page && root != Current && root is not MasterDetailPage)
                prefix = prefix == "" ? "" : prefix;
            foreach (var child in ((IElementController)root).LogicalChildren)
                Describe(child, sb, prefix);
        }

        /// <summary>How one element shows: its text, with the state a user sees.</summary>
        static string Text(Element e)
        {
            var renderer = e is VisualElement v ? HeadlessPlatform.GetRenderer(v) : null;
            string native = Native(renderer);
            switch (e)
            {
                case Button b: return "[" + b.Text + "]" + native;
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Entry en: return "<" + (en.Text ?? "") + (string.IsNullOrEmpty(en.Text) ? en.Placeholder : "") + ">";
                case Editor ed: return "<" + ed.Text + ">";
                case SearchBar s: return "<" + (s.Text ?? "") + (string.IsNullOrEmpty(s.Text) ? s.Placeholder : "") + ">";
                case Switch sw: return sw.IsToggled ? "[on]" : "[off]";
                case CheckBox cb: return cb.IsChecked ? "[x]" : "[ ]";
                case Picker p: return (p.Title != null ? p.Title + ": " : "") + (p.SelectedItem != null ? p.ItemDisplayBinding == null ? p.SelectedItem.ToString() : p.Items.ElementAtOrDefault(p.SelectedIndex) : "-") + " v";
                case ActivityIndicator ai: return ai.IsRunning ? "(busy)" : null;
                case WebView w: return "(web page " + (w.Source as UrlWebViewSource)?.Url + ")" + native;
                case Syncfusion.SfChart.XForms.SfChart c:
                    return string.Join("\n", c.Series.Select(s => "chart: " + s.Label + ": " + string.Join(", ", s.Points.Select(p => (p.Key is DateTime d ? d.ToShortDateString() : p.Key) + "=" + p.Value))));
                default: return string.IsNullOrEmpty(native) ? null : native.Trim();
            }
        }

        /// <summary>What a renderer's native view adds: an ad placeholder, a gravity, a background.</summary>
        static string Native(IVisualElementRenderer renderer)
        {
            if (renderer == null)
                return "";
            var parts = new List<string>();
            var control = renderer.GetType().GetProperty("Control")?.GetValue(renderer);
            if (control is Android.Gms.Ads.AdView || control is Com.Huawei.Hms.Ads.Banner.BannerView)
                parts.Add("(ad banner placeholder, " + control.GetType().Name + ")");
            // A button's start alignment (left) is its usual look: only another one shows.
            if (control is Android.Widget.TextView tv && tv.Gravity != Android.Views.GravityFlags.NoGravity && tv.Gravity != Android.Views.GravityFlags.Left)
                parts.Add("(gravity " + tv.Gravity + ")");
            if (control is Android.Webkit.WebView web && web.Settings.SupportZoom)
                parts.Add("(zoomable)");
            if (renderer is Android.Views.View view && view.Background != null)
                parts.Add("(" + view.Background + ")");
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }

        /// <summary>A toolbar item's text, or the file of its icon when it has none.</summary>
        static string ToolText(ToolbarItem t) => string.IsNullOrEmpty(t.Text) ? (t.IconImageSource as FileImageSource)?.File : t.Text;

        // ---- acts ----

        /// <summary>The element a command names: by x:Name, then by the text it shows.</summary>
        static Element Find(string what)
        {
            var shown = Shown().ToList();
            // "row N X": X within row N of the first list shown.
            var inRow = System.Text.RegularExpressions.Regex.Match(what, @"^row (\d+) (.+)$");
            if (inRow.Success)
            {
                var rows = Rows(shown.OfType<ListView>().First());
                int n = int.Parse(inRow.Groups[1].Value);
                shown = n <= rows.Count ? Visible(rows[n - 1]).ToList() : new List<Element>();
                what = inRow.Groups[2].Value;
            }
            foreach (var e in shown)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope?.FindByName(what) is Element named && shown.Contains(named))
                    return named;
            }
            return shown.FirstOrDefault(e => string.Equals(Text(e)?.Trim('[', ']', '<', '>'), what, StringComparison.OrdinalIgnoreCase))
                ?? shown.FirstOrDefault(e => Text(e)?.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        string Tap(string what)
        {
            if (what.StartsWith("row ") && int.TryParse(what.Substring(4), out int row))
                return TapRow(row);
            var tool = Current?.ToolbarItems.FirstOrDefault(t => string.Equals(ToolText(t), what, StringComparison.OrdinalIgnoreCase));
            if (tool != null)
            {
                ((IMenuItemController)tool).Activate();
                return null;
            }
            var element = Find(what);
            if (element == null)
                return "nothing to tap: " + what;
            return TapElement(element, what);
        }

        string TapElement(Element element, string what)
        {
            var renderer = element is VisualElement ve ? HeadlessPlatform.GetRenderer(ve) : null;
            switch (renderer?.GetType().GetProperty("Control")?.GetValue(renderer))
            {
                case Android.Gms.Ads.AdView ad: ad.PerformClick(); return null;
                case Com.Huawei.Hms.Ads.Banner.BannerView banner: banner.PerformClick(); return null;
            }
            switch (element)
            {
                case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return null;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    // Every tap recognizer on the first view that has one fires on a single tap,
                    // whatever its NumberOfTapsRequired, whereas on a device a recognizer that
                    // needs two taps waits for a double tap.
                    foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        g.SendTapped(view);
                    return null;
                }
                if (e is Button button)
                {
                    button.SendClicked();
                    return null;
                }
                if (e is ViewCell cell && cell.Parent is ListView list)
                    return TapRow(Rows(list).IndexOf(cell) + 1, list);
            }
            return "nothing happens on " + what;
        }

        string TapRow(int n, ListView list = null)
        {
            list = list ?? Shown().OfType<ListView>().FirstOrDefault();
            if (list == null)
                return "no list";
            var rows = Rows(list);
            if (n < 1 || n > rows.Count)
                return "no row " + n;
            var cell = rows[n - 1];
            // A tappable view laid over a whole grid of the row (at its first row and column,
            // spanning all of them) is what a finger on the row touches.
            var over = Visible(cell).OfType<Grid>().SelectMany(g => g.Children.Where(c => c.IsVisible && Grid.GetRow(c) == 0 && Grid.GetColumn(c) == 0
                && Grid.GetRowSpan(c) >= g.RowDefinitions.Count && Grid.GetColumnSpan(c) >= g.ColumnDefinitions.Count
                && (c is Button || c.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))).LastOrDefault();
            if (over != null)
                return TapElement(over, "row " + n);
            list.NotifyRowTapped(n - 1, cell);
            return null;
        }

        string Type(string rest)
        {
            var shown = Shown().Where(e => e is InputView || e is SearchBar).ToList();
            var target = shown.FirstOrDefault(e => rest.StartsWith(NameOf(e) + " ", StringComparison.OrdinalIgnoreCase))
                ?? shown.FirstOrDefault(e => rest.StartsWith(Placeholder(e) + " ", StringComparison.OrdinalIgnoreCase));
            string text;
            if (target != null)
                text = rest.Substring((rest.StartsWith(NameOf(target) + " ", StringComparison.OrdinalIgnoreCase) ? NameOf(target) : Placeholder(target)).Length + 1);
            else if (shown.Count == 1)
            {
                target = shown[0];
                text = rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : rest;
            }
            else
                return "nothing to type in: " + rest;
            var field = (VisualElement)target;
            SetFocus(field, true);
            // The text arrives in one assignment, so TextChanged fires once with the whole text,
            // whereas a device keyboard updates the field and raises TextChanged for each
            // keystroke.
            if (field is SearchBar sb) sb.Text = text; else ((InputView)field).Text = text;
            SetFocus(field, false);
            return null;
        }

        static string NameOf(Element e)
        {
            for (var p = e; p != null; p = p.Parent)
            {
                var scope = NameScope.GetNameScope(p);
                if (scope is NameScope ns)
                {
                    var field = typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field?.GetValue(ns) is Dictionary<string, object> names)
                        foreach (var kv in names)
                            if (kv.Value == e)
                                return kv.Key;
                }
            }
            return "\u0000";
        }

        static string Placeholder(Element e) => (e as Entry)?.Placeholder ?? (e as SearchBar)?.Placeholder ?? (e as Editor)?.Placeholder ?? "\u0000";

        static void SetFocus(VisualElement element, bool focused)
        {
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);
            ((IVisualElementController)element).SetValueFromRenderer(key, focused);
        }

        string Pick(string rest)
        {
            int space = rest.LastIndexOf(' ');
            var picker = Find(rest.Substring(0, space)) as Picker;
            if (picker == null)
                return "no picker " + rest.Substring(0, space);
            // The index is set directly and no picker dialog is shown, whereas on a device the
            // choice is made in the dialog the picker opens when it is tapped.
            picker.SelectedIndex = int.Parse(rest.Substring(space + 1));
            return null;
        }

        string Answer(string text)
        {
            var dialog = HeadlessPlatform.Dialog;
            if (dialog == null)
                return "no dialog";
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (button == null && dialog.Buttons.Length > 0 && (text == "yes" || text == "ok"))
                button = dialog.Buttons[0];
            if (button == null && dialog.Buttons.Length > 1 && text == "no")
                button = dialog.Buttons[dialog.Buttons.Length - 1];
            dialog.Answer(button ?? text);
            return null;
        }

        /// <summary>The back key, as Android delivers it: to a dialog, a slide menu, the modal page, then the app.</summary>
        string Back()
        {
            if (HeadlessPlatform.Dialog is OpenDialog dialog)
            {
                dialog.Answer(dialog.Buttons.LastOrDefault());
                return null;
            }
            if (Current is SlideOverKit.MenuContainerPage mc && mc.SlideMenu != null && mc.SlideMenu.IsShown)
            {
                mc.HideMenu();
                return null;
            }
            var modal = HeadlessPlatform.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    Application.Current.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (!Application.Current.MainPage.SendBackButtonPressed())
            {
                Phone.CurrentActivity?.Finish();
                Android.OS.Process.KillProcess(0);
            }
            return null;
        }

        static string Notifications()
        {
            var posted = NotificationManager.Posted;
            if (posted.Count == 0)
                return "(no notifications)";
            return string.Join("\n", posted.Select((p, i) => (i + 1) + ". " + p.Notification.ContentTitle + " - " + p.Notification.ContentText));
        }

        /// <summary>A Firebase message: the JSON's top-level keys are its data, each value a string as Firebase sends it.</summary>
        static string Push(string json)
        {
            var data = System.Text.Json.JsonDocument.Parse(json).RootElement.EnumerateObject().ToDictionary(p => p.Name,
                p => p.Value.ValueKind == System.Text.Json.JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            Firebase.Messaging.FirebaseMessagingService.Deliver(data);
            return "(push delivered)";
        }

        string OpenNotification(int n)
        {
            var posted = NotificationManager.Posted;
            if (n < 1 || n > posted.Count)
                return "no notification " + n;
            var (id, notification) = posted[n - 1];
            if (notification.AutoCancel)
                posted.RemoveAt(n - 1);
            if (notification.ContentIntent == null)
                return "(nothing opens)";
            Phone.Reset();
            notification.ContentIntent.Send();
            return null;
        }

        // ---- the home screen's widgets ----

        static readonly (string Name, Type Provider)[] WidgetProviders =
        {
            ("watchlist", typeof(vStock.Droid.Widget.WordWidgetWatchList)),
            ("pf", typeof(vStock.Droid.Widget.WordWidgetPF)),
            ("indexes", typeof(vStock.Droid.Widget.WordWidgetIndexes)),
        };

        /// <summary>The phone has the app's three widgets on its home screen: placed, each provider gets APPWIDGET_UPDATE with its id, as from the launcher when a widget is added.</summary>
        static void PlaceWidgets()
        {
            foreach (var (_, provider) in WidgetProviders)
            {
                AppWidgetManager.Place(provider.FullName);
                var ids = AppWidgetManager.GetInstance(null).GetAppWidgetIds(new ComponentName(null, provider.FullName));
                MainThread.Invoke(() => Phone.SendBroadcast(new Intent(Android.App.Application.Context, provider)
                    .SetAction(AppWidgetManager.ActionAppwidgetUpdate).PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids)));
            }
            MainThread.WaitIdle();
        }

        /// <summary>The name of a Resource.Id or Resource.Drawable value.</summary>
        static string ResourceName(Type kind, int value) =>
            kind.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == value)?.Name ?? value.ToString();

        static string WidgetName(PlacedWidget w) => WidgetProviders.FirstOrDefault(p => p.Provider.FullName == w.Provider).Name ?? w.Provider;

        /// <summary>Each placed widget: its images and texts, the time of its last update and its list rows.</summary>
        static string Widgets()
        {
            var sb = new StringBuilder();
            foreach (var w in AppWidgetManager.Placed)
            {
                sb.AppendLine("widget " + WidgetName(w) + " (" + w.Provider.Substring(w.Provider.LastIndexOf('.') + 1) + ")"
                    + (w.Updated == null ? " never updated" : " updated " + w.Updated.Value.ToString("HH:mm:ss")));
                if (w.Views == null)
                    continue;
                foreach (var image in w.Views.Images)
                    sb.AppendLine("  " + ResourceName(typeof(vStock.Droid.Resource.Id), image.Key) + ": " + ResourceName(typeof(vStock.Droid.Resource.Drawable), image.Value));
                foreach (var text in w.Views.Texts)
                    sb.AppendLine("  " + ResourceName(typeof(vStock.Droid.Resource.Id), text.Key) + ": " + text.Value);
                w.ReadRows();
                foreach (var list in w.Rows)
                    for (int i = 0; i < list.Value.Count; i++)
                        sb.AppendLine("  row " + (i + 1) + ": " + string.Join(" | ", list.Value[i].Texts.Values));
            }
            return sb.Length == 0 ? "(no widgets)" : sb.ToString().TrimEnd();
        }

        /// <summary>A tap on a widget's view (refresh: img_aggiorna, open: btn_refresh, or an id's name) sends its pending intent.</summary>
        string TapWidget(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2)
                return "tap-widget NAME refresh|open";
            var widget = AppWidgetManager.Placed.FirstOrDefault(w => WidgetName(w) == words[0] || w.Provider == words[0] || w.Provider.EndsWith("." + words[0]));
            if (widget == null)
                return "no widget " + words[0];
            string part = words[1] == "refresh" ? "img_aggiorna" : words[1] == "open" ? "btn_refresh" : words[1];
            var id = typeof(vStock.Droid.Resource.Id).GetField(part);
            if (id == null || widget.Views == null || !widget.Views.Clicks.TryGetValue((int)id.GetRawConstantValue(), out var pending))
                return "nothing happens on " + words[1];
            if (Phone.AppClosed && part == "btn_refresh")
                Phone.Reset();      // the open tap brings the app's process up again
            pending.Send();
            return null;
        }
    }
}

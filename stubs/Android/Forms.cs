// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init,
// FormsAppCompatActivity.LoadApplication, the renderer base classes, and a headless platform that
// runs the real Xamarin.Forms core on the phone's main thread. It sends pages Appearing and
// Disappearing as Android's renderers do, keeps the modal stack, receives alerts and action
// sheets, and creates the renderers registered with [ExportRenderer] for the elements on screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms
{
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5.")]
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            HeadlessPlatform.Init();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }

        protected void LoadApplication(Application application) => HeadlessPlatform.Load(application);
    }

    /// <summary>What a dialog the app opened asks, and how to answer it.</summary>
    public class OpenDialog
    {
        internal OpenDialog(string title, string message, string[] buttons, Action<string> answer)
        {
            Title = title; Message = message; Buttons = buttons; this.answer = answer;
        }
        readonly Action<string> answer;
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }
        public void Answer(string button) => answer(button);
    }

    public static class HeadlessPlatform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Page, object> hooked = new ConditionalWeakTable<Page, object>();
        static readonly ModalNavigation modal = new ModalNavigation();
        static readonly object subscriber = new object();

        public static Application Application { get; private set; }
        public static OpenDialog Dialog { get; private set; }
        /// <summary>Pages shown modally, topmost last.</summary>
        public static IReadOnlyList<Page> ModalStack => modal.ModalStack;

        internal static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // Registers only the [ExportRenderer] handlers, whereas Android's Forms.Init also
            // registers the cell, image source handler and font attributes.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // Instead of showing an AlertDialog as Android does, the alert waits in Dialog until
            // OpenDialog.Answer is called; the answer clears Dialog and gives true for the Accept
            // button, or for any button when the alert has no Cancel button.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
                Dialog = new OpenDialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), b =>
                {
                    Dialog = null;
                    a.SetResult(a.Cancel == null || b == a.Accept);
                }));
            // Buttons are offered as the listed ones, then Destruction, then Cancel, leaving out
            // nulls; the chosen button's text becomes the result.
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
                Dialog = new OpenDialog(a.Title, null, (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(), b =>
                {
                    Dialog = null;
                    a.SetResult(b);
                }));
        }

        internal static void Load(Application application)
        {
            Application = application;
            modal.Clear();
            Dialog = null;
            application.PropertyChanging += (s, e) => { if (e.PropertyName == "MainPage") Disappear(application.MainPage); };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") ShowMainPage(application.MainPage); };
            application.SendStart();
            ShowMainPage(application.MainPage);
        }

        static void ShowMainPage(Page page)
        {
            if (page == null)
                return;
            page.NavigationProxy.Inner = modal;
            Appear(page);
        }

        /// <summary>The page the user sees: the top modal page, else the main page's innermost current page.</summary>
        public static Page CurrentPage
        {
            get
            {
                Page page = modal.ModalStack.LastOrDefault() ?? Application?.MainPage;
                while (true)
                {
                    switch (page)
                    {
                        case MasterDetailPage md: page = md.Detail; break;
                        case IPageContainer<Page> container when container.CurrentPage != null: page = container.CurrentPage; break;
                        default: return page;
                    }
                }
            }
        }

        static void Appear(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            Hook(page);
            page.SendAppearing();
            switch (page)
            {
                case MasterDetailPage md:
                    Appear(md.Master);
                    Appear(md.Detail);
                    break;
                case IPageContainer<Page> container:
                    Appear(container.CurrentPage);
                    break;
            }
            CreateRenderers(page);
        }

        static void Disappear(Page page)
        {
            if (page == null)
                return;
            switch (page)
            {
                case MasterDetailPage md:
                    Disappear(md.Detail);
                    Disappear(md.Master);
                    break;
                case IPageContainer<Page> container:
                    Disappear(container.CurrentPage);
                    break;
            }
            page.SendDisappearing();
        }

        static void Hook(Page page)
        {
            if (hooked.TryGetValue(page, out _))
                return;
            hooked.Add(page, null);
            string watched = page is MasterDetailPage ? "Detail" : page is IPageContainer<Page> ? "CurrentPage" : null;
            if (watched == null)
                return;
            page.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == watched)
                    Disappear(page is MasterDetailPage md ? md.Detail : ((IPageContainer<Page>)page).CurrentPage);
            };
            page.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == watched)
                    Appear(page is MasterDetailPage md ? md.Detail : ((IPageContainer<Page>)page).CurrentPage);
            };
        }

        /// <summary>Creates the registered renderer of each element under root that has none yet.</summary>
        public static void CreateRenderers(Element root)
        {
            foreach (var element in Descendants(root).OfType<VisualElement>())
            {
                if (renderers.TryGetValue(element, out _))
                    continue;
                var type = Registrar.Registered.GetHandlerType(element.GetType());
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    continue;
                var ctor = type.GetConstructor(new[] { typeof(Context) });
                var renderer = (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { Forms.Context }) : Activator.CreateInstance(type));
                renderers.Add(element, renderer);
                renderer.SetElement(element);
            }
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var d in Descendants(child))
                    yield return d;
        }

        class ModalNavigation : INavigation
        {
            readonly List<Page> stack = new List<Page>();
            public IReadOnlyList<Page> ModalStack => stack;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public void Clear() => stack.Clear();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated)
            {
                Disappear(CurrentPage);
                stack.Add(page);
                page.Parent = Application;
                page.NavigationProxy.Inner = this;
                Appear(page);
                return Task.CompletedTask;
            }
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = stack.LastOrDefault();
                if (page == null)
                    return Task.FromResult<Page>(null);
                Disappear(page);
                stack.Remove(page);
                Appear(CurrentPage);
                return Task.FromResult(page);
            }
            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
            public Task<Page> PopAsync() => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
            public Task<Page> PopAsync(bool animated) => PopAsync();
            public Task PopToRootAsync() => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PopToRootAsync(bool animated) => PopToRootAsync();
            public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PushAsync(Page page, bool animated) => PushAsync(page);
            public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Gives an empty dictionary, unlike Android's provider, which supplies the built-in
            /// Device.Styles entries.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Reports one fixed 1080 by 1920 screen at scale 3, that is 360 by 640 units, where
        /// Android reads the device's display.
        /// </summary>
        class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class FolderStore : IIsolatedStorageFile
        {
            readonly string root;
            public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }
            string Full(string path) => Path.Combine(root, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !MainThread.IsMainThread;
            /// <summary>
            /// Always light, whereas Android reads the night bits of the device's UI mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies()
            {
                var loaded = AppDomain.CurrentDomain.GetAssemblies().ToList();
                foreach (var name in loaded.ToList().SelectMany(a => a.GetReferencedAssemblies()).Where(n => n.Name.StartsWith("vStock")))
                    if (!loaded.Any(a => a.GetName().Name == name.Name))
                        loaded.Add(Assembly.Load(name));
                return loaded.ToArray();
            }

            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24,
                NamedSize.Header => 28, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
            };
            public Color GetNamedColor(string name) => Color.Default;
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
            /// <summary>The app's own store (UriImageSource keeps its image cache there): VSTOCK_DATA/store.</summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Environment.GetEnvironmentVariable("VSTOCK_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vstock"), "store"));
            /// <summary>
            /// Only prints the address, unlike Android, which starts an activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Phone.Print("(opens " + uri + ")");
            public void QuitApplication() => global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
            /// <summary>
            /// Every view measures 100 by 40 whatever the constraints, where Android measures the
            /// native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainThread.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        [Obsolete]
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        [Obsolete]
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }
        [Obsolete]
        public ButtonRenderer() { }

        /// <summary>
        /// Copies only the button's Text, and only when the native control is first made; Android's
        /// ButtonRenderer also applies colors, font and image and follows later property changes.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context) { Text = e.NewElement.Text });
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }
        [Obsolete]
        public ImageRenderer() { }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context) { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }
        [Obsolete]
        public WebViewRenderer() { }

        /// <summary>
        /// The web view is made but nothing is loaded into it, unlike Android's WebViewRenderer,
        /// which loads the element's Source and follows its changes.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((int)((uint)(self.A * 255) << 24 | (uint)(self.R * 255) << 16 | (uint)(self.G * 255) << 8 | (uint)(self.B * 255)));
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    /// <summary>Image loading is not rebuilt: every source gives a blank bitmap.</summary>
    public class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default) => Task.FromResult(new Bitmap());
    }

    public class FileImageSourceHandler : ImageLoaderSourceHandler { }

    public class StreamImagesourceHandler : ImageLoaderSourceHandler { }
}

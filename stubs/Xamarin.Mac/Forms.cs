// Stand-in for Xamarin.Forms.Platform.MacOS, the Mac platform of Xamarin.Forms (it needs
// Xamarin.Mac, not to be had here). Forms.Init gives Xamarin.Forms its platform services; pages,
// bindings and handlers then run for real, and nothing is drawn.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
            Device.PlatformServices = new MacPlatformServices();
            Device.SetIdiom(TargetIdiom.Desktop);
            DependencyService.Register<ISystemResourcesProvider, MacSystemResourcesProvider>();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    internal class MacSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// There is no UI thread to switch to: work meant for it runs on the calling thread.
    /// </summary>
    internal class MacPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Always false here, whereas the Mac platform reports true off the main thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        /// <summary>
        /// Fixed at Light, whereas the Mac platform follows the system appearance.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.macOS;

        /// <summary>
        /// The action runs before this returns, whereas the Mac platform queues it on the main
        /// thread and returns at once.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 9;
                case NamedSize.Small:
                case NamedSize.Caption: return 11;
                case NamedSize.Large: return 18;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header:
                case NamedSize.Title: return 24;
                default: return 13;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>Hands the address to macOS's `open`, as the Mac platform does.</summary>
        public void OpenUriAction(Uri uri)
        {
            var start = new ProcessStartInfo("open") { UseShellExecute = false };
            start.ArgumentList.Add(uri.AbsoluteUri);
            Process.Start(start)?.Dispose();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                // The callback runs on a thread-pool thread, not on the main thread as with the
                // Mac platform's timer.
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }

        public void QuitApplication() => NSApplication.SharedApplication.Terminate(null);

        /// <summary>Nothing is drawn, so a view measures as what it requests.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
    }

    internal class TimerTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(-1), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>The application's store: a folder under the user's local application data.</summary>
    internal class FolderStorage : IIsolatedStorageFile
    {
        private static readonly string Root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoftwareUpdater.UI");

        private static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Root);
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.MacOS
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// Hosts a Forms application in the (undrawn) main window. LoadApplication makes it the
    /// current application; DidFinishLaunching starts it.
    /// </summary>
    public abstract class FormsApplicationDelegate : NSApplicationDelegate
    {
        private Application _application;

        public abstract NSWindow MainWindow { get; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            if (_application == null)
            {
                throw new InvalidOperationException("LoadApplication must be called before base.DidFinishLaunching");
            }
            // This only starts the application, whereas the Mac platform also puts MainPage into
            // MainWindow and shows it.
            _application.SendStart();
        }
    }

    /// <summary>
    /// The Button renderer's overridable part. Nothing is drawn, so no renderer is created and
    /// Control stays null.
    /// </summary>
    public class ButtonRenderer
    {
        public NSButton Control { get; protected set; }

        /// <summary>
        /// This does nothing here, whereas the Mac renderer's base creates the NSButton and applies
        /// the Button's properties.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}

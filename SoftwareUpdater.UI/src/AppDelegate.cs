using SoftwareUpdater.UI.Services;
using AppKit;
using Foundation;

namespace SoftwareUpdater.UI

{
    [Register("AppDelegate")]
    public class AppDelegate : Xamarin.Forms.Platform.MacOS.FormsApplicationDelegate
	{
        /// <summary>
        /// Created here rather than in DidFinishLaunching so that MainWindow already has a window
        /// when the Forms base class asks for it.
        /// </summary>
        private NSWindow _window;

        public AppDelegate()
        {
            var style = NSWindowStyle.Closable | NSWindowStyle.Resizable | NSWindowStyle.Titled | NSWindowStyle.Miniaturizable;

            // Initial frame at x 200, y 200 (bottom-left origin), 900 by 575 points.
            var rect = new CoreGraphics.CGRect(200, 200, 900, 575);
            _window = new NSWindow(rect, style, NSBackingStore.Buffered, false);
            _window.Title = "Xamarin.Forms on Mac!";
            _window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            _window.AccessibilityMinimized = true;
            // Closing the only window ends the process instead of leaving the app running
            // windowless.
            _window.WillClose += OnWindowsClosed;
        }

        private void OnWindowsClosed(object sender, System.EventArgs e)
        {
            NSApplication.SharedApplication.Terminate(this);
        }

        // This property must be overriden to return a valid NSWindow
        public override NSWindow MainWindow
        {
            get { return _window; }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            // Put a blank menu in place for User Interface management
            NSApplication.SharedApplication.MainMenu = new NSMenu();

            // Required for Xamarin.Forms on Mac
            Xamarin.Forms.Forms.Init();

            // Create the UI and do the bind in runtime. 
            LoadApplication(new App());

            // Required for Xamarin.Forms on Mac, also
            base.DidFinishLaunching(notification);
        }
	}
}

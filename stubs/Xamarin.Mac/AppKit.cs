// Stand-in for Xamarin.Mac's AppKit namespace (the Mac host, not to be had here): the
// application, its delegate and a window that is never drawn. NSApplication.Main tells the
// delegate that launching finished, then waits until Terminate.
using System;
using System.Threading;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        private readonly ManualResetEventSlim _terminated = new ManualResetEventSlim(false);

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        public NSMenu MainMenu { get; set; }

        public static void Init()
        {
        }

        public static void Main(string[] args)
        {
            SharedApplication.Delegate?.DidFinishLaunching(new NSNotification());
            SharedApplication._terminated.Wait();
        }

        public void Terminate(NSObject sender)
        {
            _terminated.Set();
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }
    }

    public class NSMenu : NSObject
    {
    }

    [Flags]
    public enum NSWindowStyle
    {
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8
    }

    public enum NSBackingStore
    {
        Buffered = 2
    }

    public enum NSWindowTitleVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    public class NSWindow : NSObject
    {
        public NSWindow(CGRect contentRect, NSWindowStyle style, NSBackingStore backing, bool defer)
        {
        }

        public string Title { get; set; }
        public NSWindowTitleVisibility TitleVisibility { get; set; }
        public bool AccessibilityMinimized { get; set; }

        /// <summary>Raised when the window closes; nothing closes it here.</summary>
#pragma warning disable CS0067
        public event EventHandler WillClose;
#pragma warning restore CS0067
    }

    /// <summary>The native button behind a Forms Button.</summary>
    public class NSButton : NSObject
    {
        public bool Bordered { get; set; }
        public bool ImageHugsTitle { get; set; }
    }
}

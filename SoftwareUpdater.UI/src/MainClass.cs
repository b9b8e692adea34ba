/*
 * Process entry point: initializes AppKit, installs AppDelegate as the application delegate, then
 * runs the Cocoa event loop.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.UI.Services;

namespace SoftwareUpdater.UI
{
    using AppKit;

    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate =new AppDelegate();
            NSApplication.Main(args);
        }
    }
}

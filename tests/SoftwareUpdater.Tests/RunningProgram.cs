using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using SoftwareUpdater.UI;
using SoftwareUpdater.UI.ViewModels;
using Xamarin.Forms;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// The program started as NSApplication.Main starts it (AppDelegate.DidFinishLaunching), in a
    /// working directory of its own, and driven through its Xamarin.Forms elements.
    /// </summary>
    public sealed class RunningProgram
    {
        public MainPage Page { get; }

        public MainViewModel Menu => (MainViewModel)Page.BindingContext;

        /// <summary>
        /// Starts the program in the current working directory; once in a load context (Fresh).
        /// </summary>
        public RunningProgram()
        {

            NSApplication.Init();
            var appDelegate = new AppDelegate();
            NSApplication.SharedApplication.Delegate = appDelegate;
            appDelegate.DidFinishLaunching(new NSNotification());
            Page = (MainPage)Application.Current.MainPage;
        }

        /// <summary>
        /// Starts the program on fresh sample apps and waits until the first scan is shown.
        /// </summary>
        public static RunningProgram StartFresh()
        {
            TestEnvironment.NewWorkingDirectory();
            TestEnvironment.InstallSamples();
            File.WriteAllText(Environment.GetEnvironmentVariable("OPEN_LOG"), string.Empty);
            var program = new RunningProgram();
            program.WaitUntilReady();
            return program;
        }

        public void WaitUntilReady()
        {
            TestEnvironment.WaitFor(() => Menu.LeftMenuSize == 140 && Menu.ShowScanResultCount);
            TestEnvironment.WaitFor(() => UpdatesRows().Count > 0 && !View<UI.Views.MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>().IsScanInProgress);
        }

        public T View<T>(string name) where T : Element => Page.FindByName<T>(name);

        public List<View> UpdatesRows() => Rows(View<UI.Views.UpdatesView>("viewUpdates").FindByName<ListView>("softwareList"));

        /// <summary>
        /// The rows of a list, as the list makes them from its template.
        /// </summary>
        public static List<View> Rows(ListView list)
        {
            var rows = new List<View>();
            for (int i = 0; i < list.TemplatedItems.Count; i++)
                rows.Add(((ViewCell)list.TemplatedItems[i]).View);
            return rows;
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Descendants(root).OfType<T>().First(e => match == null || match(e));

        public static List<string> Texts(Element root) =>
            Descendants(root).OfType<Label>().Select(l => l.Text).Where(t => t != null).ToList();

        /// <summary>
        /// A person's tap on the element that holds a tap gesture and shows the given text.
        /// </summary>
        public static void Tap(Element root, string text)
        {
            var view = Descendants(root).OfType<View>()
                .First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && (v is Label l ? l.Text == text : Texts(v).Contains(text)));
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        }

        public static void Click(Element root, string text) => Find<Button>(root, b => b.Text?.Trim() == text).SendClicked();

        public static string[] Opened() => File.ReadAllLines(Environment.GetEnvironmentVariable("OPEN_LOG"));
    }

    public static class ElementExtensions
    {
        public static T Model<T>(this BindableObject element) => (T)element.BindingContext;
    }
}

/*
 * Each [Fact] in ProgramTests only passes a job method's name to Fresh.Run, and the job classes do
 * the work. ProgramJobs starts the program with RunningProgram.StartFresh and drives it as a user
 * would: it finds controls, sends clicks, taps and text, and polls view models and files with
 * TestEnvironment.WaitFor. UnreadyStartJobs first breaks the machine, by deleting mas or by
 * putting a failing system_profiler first on PATH, and then constructs RunningProgram. Restarted
 * constructs RunningProgram again in the same working directory, so it sees whatever an earlier
 * job saved under Repository. Jobs that check persistence call Fresh.Run<Restarted> as their last
 * step.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using SoftwareUpdater.UI.Views;
using SoftwareUpdater.UI.Views.Common;
using Xamarin.Forms;
using Xunit;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Each screen's job, from the program's own start, driven as a person's clicks and typing.
    /// Each test starts the program fresh (ProgramJobs) against the backend stand-in.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Disposed only when the test instance is disposed, so the backend stays up for the whole
        /// job run by Fresh.Run.
        /// </summary>
        private readonly Backend _backend = new Backend();

        public void Dispose() => _backend.Dispose();

        /// <summary>
        /// nameof passes the test's own name, which works only because the ProgramJobs method has
        /// the same name, and renaming the test method changes the string as well.
        /// </summary>
        [Fact] public void StartChecksTheToolsAndOpensMySoftwareWithTheCounts() => Fresh.Run<ProgramJobs>(nameof(StartChecksTheToolsAndOpensMySoftwareWithTheCounts));
        [Fact] public void MySoftwareListsByTypeSearchesScansAndUpdates() => Fresh.Run<ProgramJobs>(nameof(MySoftwareListsByTypeSearchesScansAndUpdates));
        [Fact] public void UpdatesInstallsEachRowAndCountsDown() => Fresh.Run<ProgramJobs>(nameof(UpdatesInstallsEachRowAndCountsDown));
        [Fact] public void StatusTextCountsTheRowsStillOutdated() => Fresh.Run<ProgramJobs>(nameof(StatusTextCountsTheRowsStillOutdated));
        [Fact] public void LastScanTextCountsWholeMinutes() => Fresh.Run<ProgramJobs>(nameof(LastScanTextCountsWholeMinutes));
        [Fact] public void HistoryShowsEachInstalledUpdateFirst() => Fresh.Run<ProgramJobs>(nameof(HistoryShowsEachInstalledUpdateFirst));
        [Fact] public void LanguageChangesEveryViewAndIsKeptAfterARestart() => Fresh.Run<ProgramJobs>(nameof(LanguageChangesEveryViewAndIsKeptAfterARestart));
        [Fact] public void ColorSchemeRecoloursEveryViewAndIsKeptAfterARestart() => Fresh.Run<ProgramJobs>(nameof(ColorSchemeRecoloursEveryViewAndIsKeptAfterARestart));
        [Fact] public void FeedbackOpensTheSurvey() => Fresh.Run<ProgramJobs>(nameof(FeedbackOpensTheSurvey));
        [Fact] public void RestartBringsBackTheSavedScanAndHistory() => Fresh.Run<ProgramJobs>(nameof(RestartBringsBackTheSavedScanAndHistory));
        /// <summary>
        /// Here nameof is qualified with the job class, so the string comes from the
        /// UnreadyStartJobs method itself.
        /// </summary>
        [Fact] public void MissingMasIsInstalledOnceThePasswordIsGiven() => Fresh.Run<UnreadyStartJobs>(nameof(UnreadyStartJobs.MissingMasIsInstalledOnceThePasswordIsGiven));
        [Fact] public void ScanWorksAgainAfterAFailedFirstScan() => Fresh.Run<UnreadyStartJobs>(nameof(UnreadyStartJobs.ScanWorksAgainAfterAFailedFirstScan));
    }

    public class ProgramJobs
    {
        /// <summary>
        /// Background colours of the dark and light schemes in every view; Restarted compares
        /// against FreeBackground too.
        /// </summary>
        internal static readonly Color ProBackground = Color.FromHex("#263238");
        internal static readonly Color FreeBackground = Color.FromHex("#eceff1");
        /// <summary>
        /// The four views that every scheme check walks; Restarted reuses this array.
        /// </summary>
        internal static readonly string[] Views = { "viewSoftware", "viewUpdates", "viewHistory", "viewSettings" };

        /// <summary>
        /// Each job instance starts its own program. The assertions below expect ten installed
        /// apps, six of them outdated.
        /// </summary>
        private readonly RunningProgram _program = RunningProgram.StartFresh();

        /// <summary>
        /// Looks the row up by name in the Updates view model's list; when no row has that name the
        /// result is null, and callers reading its properties will throw.
        /// </summary>
        private OutdatedSoftwareViewModel UpdatesRow(string name) =>
            _program.View<UpdatesView>("viewUpdates").Model<UpdatesViewModel>().OutdatedSoftwareList.Find(r => r.Name == name);

        /// <summary>
        /// Clicks the button whose ClassId is the app name; First throws if no Updates row has such
        /// a button.
        /// </summary>
        private void ClickUpdate(string name) =>
            _program.UpdatesRows().Select(r => RunningProgram.Find<Button>(r)).First(b => b.ClassId == name).SendClicked();

        /// <summary>
        /// Reads Info.plist as raw text, so callers only check that the expected version string
        /// appears somewhere in it.
        /// </summary>
        private static string Version(string app) =>
            File.ReadAllText($"/Applications/{app}.app/Contents/Info.plist");

        public void StartChecksTheToolsAndOpensMySoftwareWithTheCounts()
        {
            // The installations screen is already hidden and My Software is shown when the program
            // starts.
            Assert.False(_program.View<InstallationsView>("viewInstallations").IsVisible);
            Assert.True(_program.View<MySoftwareView>("viewSoftware").IsVisible);
            Assert.Equal(140, _program.Menu.LeftMenuSize);
            // The menu counts fill in once the first scan has finished, hence the wait: 10
            // installed, 6 outdated.
            TestEnvironment.WaitFor(() => _program.Menu.SoftwareCount == 10 && _program.Menu.UpdatesCount == 6);
            Assert.Equal("My Software", _program.Menu.MySoftwareText);
            // A first start (no AppData.json yet) shows the default dark scheme in every view.
            Assert.All(Views, v => Assert.Equal(ProBackground, _program.View<View>(v).BackgroundColor));
            Assert.Equal("software_icon_pro_selected.png", _program.Menu.MySoftwareIcon);
        }

        public void MySoftwareListsByTypeSearchesScansAndUpdates()
        {
            var view = _program.View<MySoftwareView>("viewSoftware");
            // lists[0] to lists[3] are the SoftwareList controls in view order; Choose(n) waits
            // for lists[n] to become visible, and the indices below rely on that pairing.
            var lists = RunningProgram.Descendants(view).OfType<SoftwareList>().ToList();
            // A row's name is its first text.
            string[] Names(ListView list) => RunningProgram.Rows(list).Select(r => RunningProgram.Texts(r)[0]).ToArray();

            var all = Names(lists[0]);
            Assert.Equal(10, all.Length);
            // Only the first six names are checked, sorted ordinally so the check does not depend
            // on display order; ordinal order puts uppercase letters before lowercase, which is
            // why "macOS" sorts last.
            Assert.Equal(new[] { "Eclipse IDE", "Firefox", "Magnet", "Safari", "Visual Studio Code", "macOS 10.14.6 Update" }, all.Take(6).OrderBy(n => n, StringComparer.Ordinal));

            var radio = view.FindByName<MyRadioButtonsContainer>("_radioButtons");
            void Choose(int option)
            {
                // Each radio option is an Image whose ClassId is the option number, and the tap
                // goes to its first TapGestureRecognizer.
                var image = RunningProgram.Find<Image>(radio, i => i.ClassId == option.ToString());
                image.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(image);
                TestEnvironment.WaitFor(() => lists[option].IsVisible);
            }
            Choose(1);
            // Ordinal order again: "iTunes" and "macOS…" come after "Safari" because lowercase
            // letters sort after uppercase.
            Assert.Equal(new[] { "Safari", "iTunes", "macOS 10.14.6 Update" }, Names(lists[1]).OrderBy(n => n, StringComparer.Ordinal));
            Assert.False(lists[0].IsVisible);
            Choose(2);
            Assert.Equal(new[] { "Amphetamine", "Magnet" }, Names(lists[2]).OrderBy(n => n, StringComparer.Ordinal));
            Choose(3);
            Assert.Equal(5, Names(lists[3]).Length);
            Choose(0);

            var search = RunningProgram.Find<SearchBar>(view);
            // "fire" matches "Firefox", so the filter on lists[0] ignores case; setting an empty
            // Text brings back all ten rows.
            search.Text = "fire";
            Assert.Equal(new[] { "Firefox" }, Names(lists[0]));
            search.Text = "no such app";
            Assert.Empty(Names(lists[0]));
            search.Text = string.Empty;
            Assert.Equal(10, Names(lists[0]).Length);

            // The time taken before the click lets the wait tell the new scan from the one already
            // saved.
            var lastScan = ServiceLocator.SoftwareManager.GetLastScanResult().LastScanPerformed;
            RunningProgram.Click(view, "Scan");
            // The wait also requires ten rows again, so a rescan must not leave the list partly
            // filled.
            TestEnvironment.WaitFor(() => ServiceLocator.SoftwareManager.GetLastScanResult().LastScanPerformed != lastScan
                && !view.Model<MySoftwareViewModel>().IsScanInProgress && Names(lists[0]).Length == 10);

            var magnet = RunningProgram.Rows(lists[0]).First(r => RunningProgram.Texts(r)[0] == "Magnet");
            // An update started from My Software shows in the Updates view model's row, and the
            // installed Info.plist then contains 2.4.5.
            RunningProgram.Find<Button>(magnet).SendClicked();
            TestEnvironment.WaitFor(() => UpdatesRow("Magnet").IsUpdateInstalled);
            Assert.Contains("2.4.5", Version("Magnet"));
        }

        public void UpdatesInstallsEachRowAndCountsDown()
        {
            RunningProgram.Tap(_program.Page, "Updates");
            var view = _program.View<UpdatesView>("viewUpdates");
            Assert.True(view.IsVisible);
            var model = view.Model<UpdatesViewModel>();
            // The status counts the outdated rows; each installed update lowers it by one, for
            // example from 6 to 5 after Firefox.
            TestEnvironment.WaitFor(() => model.StatusAllText == "Updates available: 6");
            Assert.Equal("Alert.PNG", model.StatusAllImage);
            Assert.Equal(6, _program.UpdatesRows().Count);

            ClickUpdate("Firefox");
            TestEnvironment.WaitFor(() => UpdatesRow("Firefox").ShowUpdatedTick);
            Assert.Equal("Updates available: 5", model.StatusAllText);
            TestEnvironment.WaitFor(() => _program.Menu.UpdatesCount == 5);
            var mySoftware = _program.View<MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>();
            // One install updates the Updates row, the menu count and the My Software row.
            Assert.True(mySoftware.AllSoftwareList.Find(s => s.Name == "Firefox").IsUpToDate);
            Assert.Contains("67.0.4", Version("Firefox"));

            ClickUpdate("macOS 10.14.6 Update");
            TestEnvironment.WaitFor(() => UpdatesRow("macOS 10.14.6 Update").IsUpdateInstalled);
            // Installed, with a restart still to come: an orange label instead of the tick.
            var system = UpdatesRow("macOS 10.14.6 Update");
            // A system update that still needs a restart shows an orange label instead of the
            // tick.
            Assert.True(system.ShowLabel);
            Assert.False(system.ShowUpdatedTick);
            Assert.Equal(Color.Orange, system.LabelColor);

            // Eclipse needs two clicks: the first leaves its row showing "Run installer", and the
            // second marks the row installed and opens the installer app.
            ClickUpdate("Eclipse IDE");
            TestEnvironment.WaitFor(() => UpdatesRow("Eclipse IDE").ButtonText == "Run installer");
            ClickUpdate("Eclipse IDE");
            TestEnvironment.WaitFor(() => UpdatesRow("Eclipse IDE").IsUpdateInstalled);
            TestEnvironment.WaitFor(() => RunningProgram.Opened().Any(o => o.EndsWith("Eclipse IDE Installer.app")));

            var lastScan = model.LastScanPerformed;
            RunningProgram.Click(view, "Scan");
            TestEnvironment.WaitFor(() => model.LastScanPerformed != lastScan && !model.IsScanInProgress);
            // After a rescan, Firefox is current and no longer has a row.
            Assert.DoesNotContain(model.OutdatedSoftwareList, r => r.Name == "Firefox");
        }

        public void StatusTextCountsTheRowsStillOutdated()
        {
            var model = _program.View<UpdatesView>("viewUpdates").Model<UpdatesViewModel>();

            // Four plain updates take the count from 6 to 2; the system update and Eclipse's two
            // clicks clear the rest.
            foreach (var name in new[] { "Safari", "Magnet", "Firefox", "Visual Studio Code" })
                ClickUpdate(name);
            TestEnvironment.WaitFor(() => model.StatusAllText == "Updates available: 2");
            ClickUpdate("macOS 10.14.6 Update");
            ClickUpdate("Eclipse IDE");
            TestEnvironment.WaitFor(() => UpdatesRow("Eclipse IDE").ButtonText == "Run installer");
            ClickUpdate("Eclipse IDE");

            TestEnvironment.WaitFor(() => model.StatusAllText == "All your software is up to date");
            Assert.Equal("AllSoftwareUpToDate.PNG", model.StatusAllImage);
            // The Updates view uses ".PNG" and My Software uses ".png" for the same state, and
            // each is compared exactly.
            TestEnvironment.WaitFor(() => _program.View<MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>().StatusAllImage == "AllSoftwareUpToDate.png");
        }

        public void LastScanTextCountsWholeMinutes()
        {
            var view = _program.View<UpdatesView>("viewUpdates");
            var model = view.Model<UpdatesViewModel>();
            // The text starts empty.
            Assert.Equal(string.Empty, model.LastScanPerformedText);

            // Each Scan replaces the refresh timer: one refresh each 5 seconds, not one a scan.
            var lastScan = model.LastScanPerformed;
            for (int i = 0; i < 3; i++)
                RunningProgram.Click(view, "Scan");
            TestEnvironment.WaitFor(() => model.LastScanPerformed != lastScan && !model.IsScanInProgress);
            // The two-second pause lets the scans' own updates settle before counting starts. A
            // single 5-second timer can fire at most twice in 5.5 s, while three timers running
            // together could fire up to six times.
            Thread.Sleep(2000);
            int refreshes = 0;
            ServiceLocator.EventDispatcher.OnStatusUpdated += (text, lastScanText, isUpToDate) => Interlocked.Increment(ref refreshes);
            Thread.Sleep(5500);
            Assert.True(refreshes <= 2, refreshes + " refreshes in 5.5 s");
            // The scans asked for together fill My Software's list one at a time, not mixed.
            Assert.Equal(10, _program.View<MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>().AllSoftwareList.Count);

            // A scan time of 3 min 10 s ago is shown as "3 min". The extra 10 s keeps the value
            // away from a minute boundary while the wait runs.
            model.LastScanPerformed = DateTime.Now.AddMinutes(-3).AddSeconds(-10);

            TestEnvironment.WaitFor(() => model.LastScanPerformedText == "Last scan: 3 min ago");
            // Both views read the same scan time, so My Software shows the same text.
            TestEnvironment.WaitFor(() => _program.View<MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>().LastScanPerformedText == "Last scan: 3 min ago");
        }

        public void HistoryShowsEachInstalledUpdateFirst()
        {
            // History stays disabled until the first update is installed.
            Assert.False(_program.Menu.IsHistoryEnabled);
            ClickUpdate("Firefox");
            TestEnvironment.WaitFor(() => _program.Menu.IsHistoryEnabled);
            ClickUpdate("Magnet");
            TestEnvironment.WaitFor(() => UpdatesRow("Magnet").IsUpdateInstalled);

            RunningProgram.Tap(_program.Page, "History");
            var view = _program.View<HistoryView>("viewHistory");
            Assert.True(view.IsVisible);
            // The newest entry comes first: Magnet, installed second, heads the list.
            var rows = RunningProgram.Rows(view.FindByName<ListView>("updatedSoftwareList"));
            var top = RunningProgram.Texts(rows[0]);
            Assert.Equal("Magnet", top[0]);
            Assert.Contains("Version updated: 2.4.4 -> 2.4.5", top);
            // The install date appears as dd/MM/yyyy somewhere in the row's joined texts.
            Assert.Contains(DateTime.Now.ToString("dd/MM/yyyy"), string.Join(" ", top));
            Assert.Equal("Firefox", RunningProgram.Texts(rows[1])[0]);
            // History is also written to Repository/History.json, relative to the working
            // directory.
            TestEnvironment.WaitFor(() => File.Exists("Repository/History.json") && File.ReadAllText("Repository/History.json").Contains("Magnet"));
        }

        public void LanguageChangesEveryViewAndIsKeptAfterARestart()
        {
            RunningProgram.Tap(_program.Page, "History");
            // The settings icon is found by its image file among images that have a gesture
            // recognizer.
            var settingsIcon = RunningProgram.Find<Image>(_program.Page, i => i.GestureRecognizers.Count > 0 && i.Source is FileImageSource f && f.File == "settings_icon.png");
            settingsIcon.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(settingsIcon);
            var settings = _program.View<SettingsView>("viewSettings");
            Assert.True(settings.IsVisible);

            var languages = RunningProgram.Find<Picker>(settings);
            // Selecting by description keeps the test independent of the order of ItemsSource;
            // FindIndex gives -1 if the language is missing.
            languages.SelectedIndex = languages.ItemsSource.Cast<SupportedLanguage>().ToList().FindIndex(l => l.LanguageDescription == "Deutsch (Deutschland)");

            // The Updates status text is rebuilt in German with the same count, 6.
            TestEnvironment.WaitFor(() => _program.View<UpdatesView>("viewUpdates").Model<UpdatesViewModel>().StatusAllText == "Verfügbare Updates: 6");
            Assert.Equal("Meine Software", _program.Menu.MySoftwareText);
            Assert.Equal("Einstellungen", settings.Model<SettingsViewModel>().SettingsText);
            Assert.Equal("Suchen...", _program.View<MySoftwareView>("viewSoftware").Model<MySoftwareViewModel>().SearchText);

            // The URL that the settings link opens then appears in RunningProgram.Opened.
            RunningProgram.Tap(settings, "www.dalrotia.com");
            TestEnvironment.WaitFor(() => RunningProgram.Opened().Contains("http://www.dalrotia.com/"));

            // Restarted opens in the same working directory, so it has to read back the language
            // saved here.
            Fresh.Run<Restarted>(nameof(Restarted.KeepsTheLanguage));
        }

        public void ColorSchemeRecoloursEveryViewAndIsKeptAfterARestart()
        {
            // The scheme picker is the last Picker in the settings view.
            var schemes = RunningProgram.Descendants(_program.View<SettingsView>("viewSettings")).OfType<Picker>().Last();
            void Choose(string scheme) =>
                schemes.SelectedIndex = schemes.ItemsSource.Cast<ColorScheme>().ToList().FindIndex(s => s.SchemeDescription == scheme);

            Choose("Light");
            TestEnvironment.WaitFor(() => Views.All(v => _program.View<View>(v).BackgroundColor == FreeBackground));
            TestEnvironment.WaitFor(() => _program.Menu.MySoftwareIcon == "software_icon_free_selected.png");
            RunningProgram.Tap(_program.Page, "Updates");
            // Each scheme also has its own background for the selected menu entry and its own icon
            // set.
            Assert.Equal(Color.FromHex("#e0e0e0"), _program.Menu.UpdatesMenuBackColor);
            Assert.Equal("updates_icon_free_selected.png", _program.Menu.UpdatesIcon);

            Choose("Dark");
            TestEnvironment.WaitFor(() => Views.All(v => _program.View<View>(v).BackgroundColor == ProBackground));
            TestEnvironment.WaitFor(() => _program.Menu.MySoftwareIcon == "software_icon_pro_selected.png");
            RunningProgram.Tap(_program.Page, "Updates");
            Assert.Equal(Color.FromHex("#3b4c54"), _program.Menu.UpdatesMenuBackColor);
            Assert.Equal("updates_icon_pro_selected.png", _program.Menu.UpdatesIcon);

            // Light, not the default dark, must come back after a restart.
            Choose("Light");
            // Light has to be on screen before the restart, because Restarted checks that the
            // saved scheme is not the default.
            TestEnvironment.WaitFor(() => Views.All(v => _program.View<View>(v).BackgroundColor == FreeBackground));
            Fresh.Run<Restarted>(nameof(Restarted.KeepsTheScheme));
        }

        public void FeedbackOpensTheSurvey()
        {
            RunningProgram.Tap(_program.Page, "Feedback");

            TestEnvironment.WaitFor(() => RunningProgram.Opened().Any(o => o.StartsWith("https://www.research.net/r/")));
        }

        public void RestartBringsBackTheSavedScanAndHistory()
        {
            ClickUpdate("Firefox");
            TestEnvironment.WaitFor(() => _program.Menu.UpdatesCount == 5 && File.Exists("Repository/History.json"));
            // The restart has to load the installed state from ScanResult.json, so the job waits
            // until that file records it.
            TestEnvironment.WaitFor(() => File.ReadAllText("Repository/ScanResult.json").Contains("\"IsUpdateInstalled\":true"));
            // Firefox goes back to its old version, so a new scan would count six updates again.
            TestEnvironment.InstallSamples();

            // The saved scan still says 5, while a new scan will find Firefox outdated again and
            // say 6.
            Fresh.Run<Restarted>(nameof(Restarted.ShowsTheSavedScanThenScansAgain));
        }
    }

    /// <summary>
    /// A first start on a machine that isn't ready: mas is missing, or system_profiler fails.
    /// </summary>
    public class UnreadyStartJobs
    {
        public void MissingMasIsInstalledOnceThePasswordIsGiven()
        {
            // Starts from a new working directory with the samples installed, then deletes mas so
            // the start-up check finds it missing.
            TestEnvironment.NewWorkingDirectory();
            TestEnvironment.InstallSamples();
            File.Delete("/usr/local/bin/mas");
            var program = new RunningProgram();
            var installations = program.View<InstallationsView>("viewInstallations");
            var model = installations.Model<InstallationsViewModel>();

            // sudo wants a password: it is asked for, and nothing is installed until it is given.
            TestEnvironment.WaitFor(() => model.IsUserPasswordVisible && model.IsConfirmButtonVisible);
            // After an extra second the prompt is still shown and mas is still absent, because no
            // password has been entered yet.
            Thread.Sleep(1000);
            Assert.True(model.IsUserPasswordVisible);
            Assert.False(File.Exists("/usr/local/bin/mas"));

            RunningProgram.Find<Entry>(installations).Text = "password";
            RunningProgram.Click(installations, "Continue");
            // Entering a password and clicking Continue lets the install run; WaitUntilReady
            // returns once start-up has finished.
            program.WaitUntilReady();
            Assert.False(model.IsUserPasswordVisible);
            Assert.True(File.Exists("/usr/local/bin/mas"));
        }

        public void ScanWorksAgainAfterAFailedFirstScan()
        {
            var failing = Path.Combine(TestEnvironment.NewWorkingDirectory(), "failing");
            TestEnvironment.InstallSamples();
            Directory.CreateDirectory(failing);
            // A script that writes to stderr and exits with 1, placed first on PATH so it shadows
            // the real system_profiler.
            File.WriteAllText(Path.Combine(failing, "system_profiler"), "#!/bin/bash\necho 'system_profiler: timed out' >&2\nexit 1\n");
            TestEnvironment.Run("chmod", "+x " + Path.Combine(failing, "system_profiler"));
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", failing + ":" + path);
            var program = new RunningProgram();
            var view = program.View<MySoftwareView>("viewSoftware");
            var model = view.Model<MySoftwareViewModel>();
            try
            {
                // The first scan must fail visibly and leave Update All enabled; the finally block
                // restores PATH even if this wait fails, so the rescan uses the real tool.
                TestEnvironment.WaitFor(() => model.ShowErrorOccurred && model.IsUpdateAllEnabled);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // With PATH restored, a second scan must list all ten apps.
            RunningProgram.Click(view, "Scan");
            program.WaitUntilReady();
            Assert.Equal(10, model.AllSoftwareList.Count);
        }
    }

    /// <summary>
    /// The program started again in the same working directory.
    /// </summary>
    public class Restarted
    {
        /// <summary>
        /// Not StartFresh: the program opens on the files that the calling job saved.
        /// </summary>
        private readonly RunningProgram _program = new RunningProgram();

        public void KeepsTheLanguage()
        {
            Assert.Equal("Meine Software", _program.Menu.MySoftwareText);
        }

        public void KeepsTheScheme()
        {
            Assert.All(ProgramJobs.Views, v => Assert.Equal(ProgramJobs.FreeBackground, _program.View<View>(v).BackgroundColor));
            Assert.Equal("software_icon_free_selected.png", _program.Menu.MySoftwareIcon);
        }

        public void ShowsTheSavedScanThenScansAgain()
        {
            // The first non-zero count comes from the saved scan, 5.
            TestEnvironment.WaitFor(() => _program.Menu.UpdatesCount != 0, 5000, 1);
            Assert.Equal(5, _program.Menu.UpdatesCount);

            _program.WaitUntilReady();
            Assert.True(_program.Menu.IsHistoryEnabled);
            var history = RunningProgram.Rows(_program.View<HistoryView>("viewHistory").FindByName<ListView>("updatedSoftwareList"));
            Assert.Equal("Firefox", RunningProgram.Texts(history[0])[0]);
            // After the new scan Firefox is outdated again, because the samples were reinstalled,
            // so the count returns to 6.
            TestEnvironment.WaitFor(() => _program.Menu.UpdatesCount == 6);
        }
    }
}

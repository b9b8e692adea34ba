/*
 * Runs scans and updates end to end through SoftwareManager, built the way the application joins
 * its services. Each test first gets a fresh working directory and the sample installs from
 * TestEnvironment. One Terminal and one logger are then shared by the scanner, the three updaters
 * and the manager. Most tests call ScanAsync first and pass the Software entries it returns to
 * UpdateSoftwareAsync, so each update acts on what the scan reported. The last two tests check
 * Terminal and ToolsInstaller directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SoftwareUpdater.BLL.Services;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using Xunit;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Scanning, finding and installing updates through the services as ServiceLocator joins
    /// them, with the real Terminal and the macOS command stand-ins.
    /// </summary>
    public class SoftwareJobsTests
    {
        /// <summary>
        /// Kept so the repository's ScanResult.json can be looked for under this directory after a
        /// scan.
        /// </summary>
        private readonly string _workingDirectory;
        private readonly Terminal _terminal;
        private readonly SoftwareManager _softwareManager;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from its own directory
        /// and sample installs.
        /// </summary>
        public SoftwareJobsTests()
        {
            _workingDirectory = TestEnvironment.NewWorkingDirectory();
            TestEnvironment.InstallSamples();

            var logger = TestEnvironment.Logger;
            _terminal = new Terminal(logger);
            var appStore = new AppStoreSoftwareUpdater(_terminal, logger);
            var builtIn = new AppleBuiltInSoftwareUpdater(_terminal, logger);
            // Only the third-party updater takes the version comparer, so its outdated check
            // follows the rules shown in VersionComparerTests.
            var thirdParty = new ThirdPartySoftwareUpdater(_terminal, new SoftwareVersionComparer(), logger);
            var repository = new JSonRepository(logger);
            // The dispatcher is given the same repository the manager writes scan results to.
            var eventDispatcher = new EventDispatcher(repository);
            _softwareManager = new SoftwareManager(new SoftwareScanner(_terminal, logger),
                new SoftwareUpdatesFinder(appStore, builtIn, thirdParty),
                new SoftwareUpdatesInstaller(logger, appStore, builtIn, thirdParty),
                repository, logger, _terminal, eventDispatcher);
            // Raised once, after the manager exists and before any test body calls it.
            eventDispatcher.NotifyCommandLineToolsInstallationCompleted();
        }

        [Fact]
        public async Task ScanListsTheInstalledAppsOutdatedFirst()
        {
            var scan = await _softwareManager.ScanAsync();

            var names = scan.SoftwareInstalled.Select(s => s.Name).ToList();
            Assert.Contains("Safari", names);
            Assert.Contains("Magnet", names);
            Assert.Contains("Firefox", names);
            // Checks that the scan left out every app whose name contains "Dalrotia".
            Assert.DoesNotContain(names, n => n.Contains("Dalrotia"));
            var firefox = scan.SoftwareInstalled.Find(s => s.Name == "Firefox");
            Assert.Equal("66.0.5", firefox.Version);
            Assert.Equal(SoftwareType.ThirdParty, firefox.SoftwareType);
            // Firefox is the third-party entry checked in full: version, kind and an .icns logo
            // path.
            Assert.EndsWith(".icns", firefox.LogoUrl);
            Assert.Equal(SoftwareType.AppStore, scan.SoftwareInstalled.Find(s => s.Name == "Amphetamine").SoftwareType);
            Assert.Equal(SoftwareType.AppleBuiltIn, scan.SoftwareInstalled.Find(s => s.Name == "iTunes").SoftwareType);
            // Nine apps and the system update that joins the list.
            Assert.Equal(10, scan.ApplicationsCount);

            // The list must have at least one up-to-date entry. FindIndex would give -1, Skip(-1)
            // would skip nothing, and All would then fail on the outdated entries at the front.
            var firstUpToDate = scan.SoftwareInstalled.FindIndex(s => s.IsUpToDate);
            Assert.True(scan.SoftwareInstalled.Skip(firstUpToDate).All(s => s.IsUpToDate));
            // Checked through WaitFor, so the repository write need not have finished when
            // ScanAsync returns.
            TestEnvironment.WaitFor(() => File.Exists(Path.Combine(_workingDirectory, "Repository", "ScanResult.json")));
        }

        [Fact]
        public async Task FindsTheOutdatedAppOfEachKind()
        {
            var outdated = (await _softwareManager.ScanAsync()).OutdatedSoftware;

            // Array equality checks the order as well as the names: the two Apple entries, then
            // Magnet from the App Store, then the three third-party entries.
            Assert.Equal(new[] { "Safari", "macOS 10.14.6 Update", "Magnet", "Eclipse IDE", "Firefox", "Visual Studio Code" },
                outdated.Select(s => s.Name).ToArray());
            var magnet = outdated.Find(s => s.Name == "Magnet");
            Assert.Equal("2.4.5", magnet.NewVersion);
            Assert.Equal("441258766", magnet.MasId);
            var safari = outdated.Find(s => s.Name == "Safari");
            Assert.Equal("12.1.1", safari.NewVersion);
            Assert.True(safari.IsUpdateRecommended);
            Assert.False(safari.IsRestartRequired);
            // A system update names no app: it joins the list as an Apple entry.
            var system = outdated.Find(s => s.Name == "macOS 10.14.6 Update");
            Assert.Equal(SoftwareType.AppleBuiltIn, system.SoftwareType);
            Assert.True(system.IsRestartRequired);
            Assert.True(string.IsNullOrEmpty(system.NewVersion));
            Assert.Equal("67.0.4", outdated.Find(s => s.Name == "Firefox").NewVersion);
        }

        [Fact]
        public async Task InstallsOneUpdateOfEachKind()
        {
            var scan = await _softwareManager.ScanAsync();

            foreach (var name in new[] { "Magnet", "Safari", "macOS 10.14.6 Update", "Firefox" })
            {
                // Each entry is taken from the scan's outdated list, so it carries the MasId,
                // package name or version that the scan found.
                var result = await _softwareManager.UpdateSoftwareAsync(scan.OutdatedSoftware.Find(s => s.Name == name));
                Assert.True(result.IsUpdated, name + ": " + result.Error);
            }

            // The second scan shows that the installs changed what is on disk, not just the
            // returned results.
            var rescan = await _softwareManager.ScanAsync();
            Assert.Equal("2.4.5", rescan.SoftwareInstalled.Find(s => s.Name == "Magnet").Version);
            Assert.Equal("12.1.1", rescan.SoftwareInstalled.Find(s => s.Name == "Safari").Version);
            Assert.Equal("67.0.4", rescan.SoftwareInstalled.Find(s => s.Name == "Firefox").Version);
            // Only the two updates not installed above are still outdated.
            Assert.Equal(new[] { "Eclipse IDE", "Visual Studio Code" }, rescan.OutdatedSoftware.Select(s => s.Name).ToArray());
        }

        [Fact]
        public async Task CaskThatNeedsItsInstallerGivesThePathToOpen()
        {
            var eclipse = (await _softwareManager.ScanAsync()).OutdatedSoftware.Find(s => s.Name == "Eclipse IDE");

            var result = await _softwareManager.UpdateSoftwareAsync(eclipse);

            // Eclipse counts as updated even though its installer still has to be opened by hand.
            Assert.True(result.IsUpdated);
            Assert.True(result.RunInstallerRequired);
            Assert.EndsWith(".app", result.InstallerPath);
            // RunSoftwareInstaller opens the path it is given. Every path opened is recorded in
            // the file named by OPEN_LOG, which the next line reads.
            Assert.True(_softwareManager.RunSoftwareInstaller(result.InstallerPath));
            Assert.Contains(result.InstallerPath, File.ReadAllLines(System.Environment.GetEnvironmentVariable("OPEN_LOG")));
            // A path that does not exist gives false rather than an exception.
            Assert.False(_softwareManager.RunSoftwareInstaller(result.InstallerPath + ".missing"));
        }

        [Fact]
        public async Task ChecksumMismatchIsRetriedOnceAfterDeletingTheDownload()
        {
            var code = (await _softwareManager.ScanAsync()).OutdatedSoftware.Find(s => s.Name == "Visual Studio Code");

            var result = await _softwareManager.UpdateSoftwareAsync(code);

            Assert.True(result.IsUpdated, result.Error);
            // The count is kept on the Software instance that was passed in. A value of 1 means
            // the first download failed its checksum and the single retry succeeded.
            Assert.Equal(1, code.UpdatesRetryCount);
        }

        [Fact]
        public async Task UpdateThatBrewRefusesGivesItsError()
        {
            // Built by hand rather than taken from a scan, so brew does not know the name. Its own
            // error text must come back in result.Error.
            var result = await _softwareManager.UpdateSoftwareAsync(new Software { Name = "Acme Notes", SoftwareType = SoftwareType.ThirdParty });

            Assert.False(result.IsUpdated);
            Assert.Contains("No Cask with this name exists", result.Error);
        }

        [Fact]
        public async Task UpdatesThatNoToolKnowsAreRefused()
        {
            // Amphetamine is installed from the App Store but has no pending update, so mas has
            // nothing to install for it.
            var appStore = await _softwareManager.UpdateSoftwareAsync(new Software { Name = "Amphetamine", MasId = "937984704", SoftwareType = SoftwareType.AppStore });
            // The package name matches no pending update, so softwareupdate's own message is
            // expected in the error.
            var apple = await _softwareManager.UpdateSoftwareAsync(new Software { Name = "Nothing", BuiltInPackageName = "No-Such-Update", SoftwareType = SoftwareType.AppleBuiltIn });

            Assert.False(appStore.IsUpdated);
            Assert.False(string.IsNullOrEmpty(appStore.Error));
            Assert.False(apple.IsUpdated);
            Assert.Contains("No such update", apple.Error);
        }

        [Fact]
        public async Task TerminalScriptsAreTheOwnersAlonePipesAreDrainedAndAMissingCommandFails()
        {
            // In a bash script "$0" is the script's own path, so 700 means the generated script is
            // readable, writable and runnable by its owner alone.
            Assert.Equal("700", _terminal.CreateAndExecuteBashScript("stat -c %a \"$0\"").StandardOutput.Trim());

            // Much more on standard error than a pipe holds, as brew's progress and warnings.
            var noisy = Task.Run(() => _terminal.CreateAndExecuteBashScript("seq 20000 | sed 's/^/Warning: progress /' >&2; echo done"));
            var result = await noisy.WaitAsync(System.TimeSpan.FromSeconds(20));
            Assert.Equal("done", result.StandardOutput.Trim());
            // All 20000 lines must arrive, so nothing written to standard error may be dropped.
            Assert.Equal(20000, result.StandardError.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);

            // Starting a program that does not exist throws Win32Exception from Process.Start.
            // Task.Run with WaitAsync keeps a hang from stalling the test.
            var missing = Task.Run(() => _terminal.ExecuteCommand("no-such-command", null));
            await Assert.ThrowsAsync<System.ComponentModel.Win32Exception>(() => missing.WaitAsync(System.TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void RequiredToolsAreFoundAndMasIsInstalledThroughBrew()
        {
            var toolsInstaller = new ToolsInstaller(TestEnvironment.Logger, _terminal);
            Assert.True(toolsInstaller.IsBrewInstalled());
            Assert.True(toolsInstaller.IsMasInstalled());
            // In this environment all three checks must be true before mas is removed.
            Assert.True(toolsInstaller.IsUserPasswordRequired());

            // IsMasInstalled depends on the file at this path, so it turns false once the file is
            // gone. InstallMas must put it back.
            File.Delete("/usr/local/bin/mas");
            Assert.False(toolsInstaller.IsMasInstalled());

            toolsInstaller.InstallMas(TestEnvironment.Logger.GetNextSessionId());
            Assert.True(toolsInstaller.IsMasInstalled());
        }
    }
}

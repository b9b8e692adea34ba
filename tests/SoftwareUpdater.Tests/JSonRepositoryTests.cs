/*
 * Checks JSonRepository, starting each test in a fresh working directory from TestEnvironment.
 * Scan results and update history must survive a write and a read by a second repository, and
 * nothing stored must read back as null. Setting AppData properties must get them written without
 * any store call. Reading through a new instance each time shows the data came back from disk
 * rather than from the writer's memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SoftwareUpdater.BLL.Services;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using Xunit;

namespace SoftwareUpdater.Tests
{
    public class JSonRepositoryTests
    {
        [Fact]
        public async Task ScanResultIsWrittenAndReadBackWithOutdatedFirst()
        {
            var dir = TestEnvironment.NewWorkingDirectory();
            var repository = new JSonRepository(TestEnvironment.Logger);
            // Beta and Gamma are outdated and listed after Alpha, whose IsUpToDate is left unset.
            // The assertions expect Alpha to come back last and up to date, so storing must put
            // outdated entries first.
            var scan = new ScanResult
            {
                LastScanPerformed = new DateTime(2026, 12, 1, 10, 0, 0),
                ApplicationsCount = 3,
                SoftwareInstalled = new List<Software>
                {
                    new Software { Name = "Alpha", Version = "1.0" },
                    new Software { Name = "Beta", Version = "2.0", IsUpToDate = false, NewVersion = "2.1" },
                    new Software { Name = "Gamma", Version = "3.0", IsUpToDate = false, NewVersion = "3.1" },
                },
                OutdatedSoftware = new List<Software>()
            };

            await repository.StoreScanResultAsync(scan);

            // The file must land in a Repository folder under the test's working directory.
            Assert.True(File.Exists(Path.Combine(dir, "Repository", "ScanResult.json")));
            var read = new JSonRepository(TestEnvironment.Logger).GetLastScanResult();
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), read.LastScanPerformed);
            Assert.Equal(3, read.ApplicationsCount);
            Assert.False(read.SoftwareInstalled[0].IsUpToDate);
            Assert.False(read.SoftwareInstalled[1].IsUpToDate);
            Assert.True(read.SoftwareInstalled[2].IsUpToDate);
            // Beta is found by name, since storing changed the order.
            Assert.Equal("2.1", read.SoftwareInstalled.Find(s => s.Name == "Beta").NewVersion);
        }

        [Fact]
        public void NothingStoredGivesNoScanResultAndNoHistory()
        {
            TestEnvironment.NewWorkingDirectory();
            var repository = new JSonRepository(TestEnvironment.Logger);

            Assert.Null(repository.GetLastScanResult());
            // Missing files give null rather than an empty list or an empty ScanResult, so callers
            // must check for null.
            Assert.Null(repository.GetSoftwareUpdatedHistory());
        }

        [Fact]
        public async Task HistoryIsKept()
        {
            TestEnvironment.NewWorkingDirectory();
            var history = new List<SoftwareUpdated>
            {
                new SoftwareUpdated { Name = "Firefox", Version = "67.0", NewVersion = "68.0.1", SoftwareType = SoftwareType.ThirdParty, UpdateDate = new DateTime(2026, 12, 2) }
            };

            await new JSonRepository(TestEnvironment.Logger).StoreSoftwareUpdatedHistoryAsync(history);

            var read = new JSonRepository(TestEnvironment.Logger).GetSoftwareUpdatedHistory();
            Assert.Single(read);
            Assert.Equal("68.0.1", read[0].NewVersion);
            // The enum value must survive the round trip.
            Assert.Equal(SoftwareType.ThirdParty, read[0].SoftwareType);
        }

        [Fact]
        public void SettingAppDataWritesItForTheNextStart()
        {
            var dir = TestEnvironment.NewWorkingDirectory();
            var repository = new JSonRepository(TestEnvironment.Logger);

            // Only the setters are called, so any write comes through AppDataModified;
            // ProColorScheme is stored as its int value 1.
            repository.AppData.ColorSchemeSelected = (int)ColorSchemeSelected.ProColorScheme;
            repository.AppData.LanguageSelected = LanguageCode.Japanese;

            // The file is polled rather than read once, since the write the setters trigger may
            // finish after they return.
            TestEnvironment.WaitFor(() =>
            {
                var appData = new JSonRepository(TestEnvironment.Logger).AppData;
                return appData.LanguageSelected == LanguageCode.Japanese && appData.ColorSchemeSelected == 1;
            });
        }
    }
}

/*
 * Runs the whole scan on a background task. It waits for command-line tool installation, lists
 * installed apps, marks outdated ones, counts applications and puts outdated entries first. It
 * then caches the result, raises OnScanCompleted and saves the result through the repository
 * without waiting. Concurrent ScanAsync calls share one pending task, guarded by a static lock.
 * Updates and installer launches are delegated to the installer service and the terminal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareManager : ISoftwareManager
    {
        /// <summary>
        /// Raised on the scan's worker thread, after _lastScan is set and before the result is
        /// saved.
        /// </summary>
        public event Action OnScanCompleted;

        /// <summary>
        /// Set by the dispatcher's completion event and never reset, so after the first signal
        /// every scan passes the wait at once.
        /// </summary>
        ManualResetEvent _waitToolsInstalled = new ManualResetEvent(false);
        private static object _scanLock = new object();

        private ScanResult _lastScan;

        private ISoftwareScanner _softwareScanner;
        private ISoftwareUpdatesFinder _softwareUpdatesFinder;
        private ISoftwareUpdatesInstaller _softwareUpdatesInstaller;
        private IRepository _repository;
        private ISoftwareUpdaterLogger _logger;
        private IEventDispatcher _eventsDispatcher;
        private ITerminal _terminal;

        /// <summary>
        /// The latest scan task is kept so that a caller arriving while it is still pending gets
        /// the same task instead of starting a second scan.
        /// </summary>
        private Task<ScanResult> _scanTask;

        public SoftwareManager(ISoftwareScanner softwareScanner,
                                ISoftwareUpdatesFinder softwareUpdatesFinder,
                                ISoftwareUpdatesInstaller softwareUpdaterInstaller,
                                IRepository repository,
                                ISoftwareUpdaterLogger logger, 
                                ITerminal terminal, 
                                IEventDispatcher eventsDispatcher)
        {
            _softwareScanner = softwareScanner;
            _softwareUpdatesFinder = softwareUpdatesFinder;
            _softwareUpdatesInstaller = softwareUpdaterInstaller;
            _repository = repository;
            _logger = logger;
            _eventsDispatcher = eventsDispatcher;
            _terminal = terminal;

            eventsDispatcher.OnCommandLineToolsInstallationsCompleted += () => {
                _waitToolsInstalled.Set();
            };
        }

        /// <summary>
        /// The repository is only read while nothing is cached; since it returns null for a missing
        /// or bad file, a null result is tried again on the next call.
        /// </summary>
        public ScanResult GetLastScanResult()
        {
            if (_lastScan == null)
            {
                _lastScan = _repository.GetLastScanResult();
            }
            return _lastScan;
        }

        public Task<ScanResult> ScanAsync()
        {
            lock (_scanLock)
            {
                if (_scanTask != null)
                {
                    // Any state short of completed, faulted or canceled reuses the task; a
                    // finished or failed scan lets a new one start.
                    if (_scanTask.Status == TaskStatus.Created ||
                        _scanTask.Status == TaskStatus.Running ||
                        _scanTask.Status == TaskStatus.WaitingForActivation ||
                        _scanTask.Status == TaskStatus.WaitingToRun)
                    {
                        return _scanTask;
                    }
                }

                _scanTask = Task.Run(() =>
                {
                    // If the flag is already true, the wait is skipped. If completion happens
                    // between the check and WaitOne, the event is already set and the wait returns
                    // at once.
                    if (!_eventsDispatcher.IsToolsInstallationCompleted)
                    {
                        _waitToolsInstalled.WaitOne();
                    }

                    List<Software> installedSoftware = _softwareScanner.Scan();

                    _softwareUpdatesFinder.CategorizeSoftware(installedSoftware);

                    List<Software> outdatedSoftware = _softwareUpdatesFinder.FindOutdatedSoftware(installedSoftware);

                    var scanResult = new ScanResult
                    {
                        LastScanPerformed = DateTime.Now,
                        SoftwareInstalled = installedSoftware,
                        OutdatedSoftware = outdatedSoftware,
                        ApplicationsCount = 0
                    };

                    // App Store and built-in entries always count as applications. Third-party
                    // ones count only when their path starts with /Applications, ignoring case, so
                    // /Applications/Foo.app counts but /Users/me/Applications/Foo.app does not.
                    foreach (var soft in installedSoftware)
                    {
                        if (soft.SoftwareType == SoftwareType.AppStoreSoftware)
                        {
                            scanResult.ApplicationsCount++;
                        }
                        else if (soft.SoftwareType == SoftwareType.BuiltInSoftware)
                        {
                            scanResult.ApplicationsCount++;
                        }
                        else if (soft.SoftwareType == SoftwareType.ThirdPartySoftware)
                        {
                            if (soft.Path.StartsWith("/Applications", StringComparison.InvariantCultureIgnoreCase))
                            {
                                scanResult.ApplicationsCount++;
                            }
                        }
                    }

                    // re-ordering
                    for (int i = 0; i < scanResult.SoftwareInstalled.Count; i++)
                    {
                        // This is the same outdated-first reordering that the repository applies
                        // on load. It reorders SoftwareInstalled, which is the scanner's list
                        // itself, while OutdatedSoftware is a separate list that keeps the
                        // finder's order.
                        int minIndex = i;
                        for (int j = i; j < scanResult.SoftwareInstalled.Count; j++)
                        {
                            if (!scanResult.SoftwareInstalled[j].IsUpToDate)
                            {
                                minIndex = j;
                                break;
                            }
                        }
                        if (minIndex != i)
                        {
                            // swap
                            var sw = scanResult.SoftwareInstalled[i];
                            scanResult.SoftwareInstalled[i] = scanResult.SoftwareInstalled[minIndex];
                            scanResult.SoftwareInstalled[minIndex] = sw;
                        }

                    }

                    // _lastScan is set before the event so that handlers calling GetLastScanResult
                    // already see this result.
                    _lastScan = scanResult;

                    OnScanCompleted?.Invoke();

                    // Not awaited, so the scan returns before the file is written.
                    StoreScanResultAsync(scanResult);
                    
                    return scanResult;
                });

                return _scanTask;
            }
        }

        /// <summary>
        /// Only exceptions thrown while starting the write are caught; a failure inside the
        /// returned task is not seen here.
        /// </summary>
        public void StoreScanResultAsync(ScanResult scanResult)
        {
            try
            {
                _repository.StoreScanResultAsync(scanResult);
            }
            catch(Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        public Task<SoftwareUpdatesResult> UpdateSoftwareAsync(Software software)
        {
            return Task.Run(() =>
            {
                return _softwareUpdatesInstaller.UpdateSoftware(software);
            });
        }

        /// <summary>
        /// Opens the installer with the open command; success means only that nothing was written
        /// to standard error.
        /// </summary>
        public bool RunSoftwareInstaller(string installerPath)
        {
            string sessionIdString = _logger.GetNextSessionId();
            _logger.Info(sessionIdString, $"Running {installerPath}");

            // Quoted, so an installer path with spaces stays one argument.
            var result = _terminal.ExecuteCommand("open", "\"" + installerPath + "\"", false, null, false, false);

            if (!string.IsNullOrEmpty(result.StandardError))
            {
                _logger.Error(sessionIdString, result.StandardError);

                return false;
            }
            return true;
        }
    }
}

/*
 * Persists three things as JSON files in a Repository folder under the working directory: the app
 * settings object, the last scan result and the update history. AppData is loaded once, on first
 * use, and is then rewritten in the background whenever its AppDataModified event fires. Each file
 * has its own static lock, so access to one file is serialized across all instances, while
 * different files do not block each other. Every write replaces the whole file, and reading a
 * missing or unreadable file gives a fresh AppData or null.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SoftwareUpdater.BLL.Services
{
    public class JSonRepository : IRepository
    {
        /// <summary>
        /// These locks are static, so every JSonRepository in the process shares them;
        /// appDataLocker guards both the lazy load of _appData and each write of AppData.json.
        /// </summary>
        private static object appDataLocker = new object();
        private static object scanResultLocker = new object();
        private static object softwareUpdatesHistoryLocker = new object();

        /// <summary>
        /// This path is resolved from the current directory when the instance is constructed, so
        /// changing the working directory later does not move the files.
        /// </summary>
        private readonly string RepositoryFolder = Path.Combine(Directory.GetCurrentDirectory(), "Repository");

        private string _scanResultFile;
        private string _historyFile;
        private string _appDataFile;

        private readonly ISoftwareUpdaterLogger _logger;

        private AppData _appData;

        public AppData AppData
        {
            get
            {
                // The lock makes the first load and the event subscription happen once, even when
                // several threads read AppData at the same time.
                lock (appDataLocker)
                {
                    if (_appData == null)
                    {
                        _appData = GetAppData();
                        _appData.AppDataModified += StoreAppDataAsync;
                    }
                    return _appData;
                }
            }
        }

        public JSonRepository(ISoftwareUpdaterLogger logger)
        {
            _logger = logger;

            _scanResultFile = Path.Combine(RepositoryFolder, "ScanResult.json");
            _historyFile = Path.Combine(RepositoryFolder, "History.json");
            _appDataFile = Path.Combine(RepositoryFolder, "AppData.json");

            if (!Directory.Exists(RepositoryFolder))
            {
                Directory.CreateDirectory(RepositoryFolder);
            }
        }

        /// <summary>
        /// A missing file, unreadable JSON or JSON that deserializes to null all end in a new
        /// default AppData, so the AppData property never returns null.
        /// </summary>
        private AppData GetAppData()
        {
            AppData appData = null;
            try
            {
                if (File.Exists(_appDataFile))
                {
                    using (StreamReader sr = new StreamReader(_appDataFile))
                    {
                        appData = JsonConvert.DeserializeObject<AppData>(sr.ReadToEnd());
                    }
                }
            }
            catch (Exception ex) { _logger.Exception(ex); }

            if (appData == null)
            {
                appData = new AppData();
            }

            return appData;
        }

        /// <summary>
        /// The outer lock is released as soon as the write is queued; the lock inside the task
        /// keeps two background writes of AppData.json from overlapping. _appData is serialized
        /// when the task runs, so it saves the latest state, and failures are only logged.
        /// </summary>
        private void StoreAppDataAsync()
        {
            lock (appDataLocker)
            {
                try
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            lock (appDataLocker)
                            using (StreamWriter sw = new StreamWriter(_appDataFile, false))
                            {
                                sw.Write(JsonConvert.SerializeObject(_appData));
                            }
                        }
                        catch (Exception ex) { _logger.Exception(ex); }
                    });
                }
                catch (Exception ex) { _logger.Exception(ex); }
            }
        }

        public ScanResult GetLastScanResult()
        {
            lock (scanResultLocker)
            {
                try
                {
                    // Any read or parse error is logged below and gives null, just as a missing
                    // file does. This includes a file whose JSON is null, because reading
                    // SoftwareInstalled then throws.
                    if (File.Exists(_scanResultFile))
                    {
                        using (StreamReader sr = new StreamReader(_scanResultFile))
                        {
                            var scanResult = JsonConvert.DeserializeObject<ScanResult>(sr.ReadToEnd());

                            // re-ordering
                            for (int i = 0; i < scanResult.SoftwareInstalled.Count; i++)
                            {
                                // This moves every entry with IsUpToDate false to the front: for
                                // each position i, the first outdated entry at or after i is
                                // swapped into i. Outdated entries keep their order, but
                                // up-to-date ones can shuffle; for example, [U1, U2, O1] becomes
                                // [O1, U2, U1].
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
                            return scanResult;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// The write task is returned so the caller can await it; an exception inside the task is
        /// not logged here and only surfaces through that task.
        /// </summary>
        public Task StoreScanResultAsync(ScanResult data)
        {
            lock (scanResultLocker)
            {
                try
                {
                    return Task.Run(() =>
                    {
                        lock (scanResultLocker)
                        using (StreamWriter sw = new StreamWriter(_scanResultFile, false))
                        {
                            sw.Write(JsonConvert.SerializeObject(data));
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex);
                }
                return null;
            }
        }

        public List<SoftwareUpdated> GetSoftwareUpdatedHistory()
        {
            lock (softwareUpdatesHistoryLocker)
            {
                try
                {
                    if (File.Exists(_historyFile))
                    {
                        using (StreamReader sr = new StreamReader(_historyFile))
                        {
                            return JsonConvert.DeserializeObject<List<SoftwareUpdated>>(sr.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// The list is serialized when the task runs, so changes made to it after this call but
        /// before the write can end up in History.json.
        /// </summary>
        public Task StoreSoftwareUpdatedHistoryAsync(List<SoftwareUpdated> softwareUpdated)
        {
            lock (softwareUpdatesHistoryLocker)
            {
                try
                {
                    return Task.Run(() =>
                    {
                        lock (softwareUpdatesHistoryLocker)
                        using (StreamWriter sw = new StreamWriter(_historyFile, false))
                        {
                            sw.Write(JsonConvert.SerializeObject(softwareUpdated));
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex);
                }
                return null;
            }
        }
    }
}

/*
 * Shows the outdated-software list produced by a scan and drives updating each entry from its row
 * button. The constructor registers the instance in a static field, wires its dependencies and
 * hands the view to the view initializer. After that, the view model must exist (CreateViewModel
 * builds it) before UpdateViewModelAsync, the translation methods or any update path runs, because
 * they all dereference _viewModel. UpdateViewModelAsync either scans anew or reloads the stored
 * result, turns Software entities into OutdatedSoftwareViewModel rows and restarts a timer that
 * keeps the last-scan text current. An update moves a row through SoftwareUpdateStatus values,
 * copies its new state into the shared _scanResult and stores that result, so a later reload shows
 * the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SoftwareUpdater.BLL.Telemetry;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using Xamarin.Forms;

namespace SoftwareUpdater.UI.Views
{
    public partial class UpdatesView : StackLayout, IView, IDisposable
    {
        private readonly IViewInitializer _viewInitializer;
        private readonly ISoftwareManager _softwareManager;
        private readonly ITranslations _translations;
        private readonly ISoftwareUpdaterLogger _logger;
        private readonly IEventDispatcher _eventsDispatcher;
        private readonly IRepository _repository;
        /// <summary>
        /// Created by UpdateViewModelAsync, not the constructor, so it is null until that runs.
        /// GetLastScanPerformedText widens its interval to one minute once the scan is at least a
        /// minute old.
        /// </summary>
        private System.Timers.Timer _timerLastScanUpdate;
        /// <summary>
        /// Set by ForceScan or from GetLastScanResult. The update paths look entries up by Name in
        /// its OutdatedSoftware and SoftwareInstalled lists and change them in place before storing
        /// it.
        /// </summary>
        private ScanResult _scanResult;
        private UpdatesViewModel _viewModel;
        /// <summary>
        /// Set true by CreateViewModel and RunScan. While true, UpdateViewModelAsync runs a fresh
        /// scan instead of reading the stored result.
        /// </summary>
        private bool _forceScan;
        /// <summary>
        /// Holds the most recently constructed instance so other views can reach it through
        /// GetUpdatesView. Dispose clears it.
        /// </summary>
        static UpdatesView _g_updatesView;

        /// <summary>
        /// Returns null before any instance has been constructed and after Dispose.
        /// </summary>
        public static UpdatesView GetUpdatesView()
        {
            return _g_updatesView;
        }

        /// <summary>
        /// The timer field is null if UpdateViewModelAsync never ran, hence the null-conditional
        /// call.
        /// </summary>
        public void Dispose()
        {
            _g_updatesView = null;
            _timerLastScanUpdate?.Dispose();
        }
        /// <summary>
        /// Resolves each dependency from ServiceLocator and forwards it to the main constructor.
        /// </summary>
        public UpdatesView() : this(
            ServiceLocator.ViewInitializer,
            ServiceLocator.SoftwareManager,
            ServiceLocator.Translations,
            ServiceLocator.SoftwareUpdaterLogger,
            ServiceLocator.EventDispatcher,
            ServiceLocator.Repository)
        {}

        public UpdatesView(IViewInitializer viewInitializer, ISoftwareManager softwareManager, ITranslations translations, ISoftwareUpdaterLogger logger, IEventDispatcher eventsDispatcher, IRepository repository)
        {
            // The static reference is set before InitializeComponent, so GetUpdatesView already
            // returns this instance while the view is still being initialized.
            _g_updatesView = this;
            InitializeComponent();
            _viewInitializer = viewInitializer;
            _softwareManager = softwareManager;
            _translations = translations;
            _logger = logger;
            _eventsDispatcher = eventsDispatcher;
            _repository = repository;
            softwareList.SelectedItem = -1; //- Has to be -1 to not select anything.
            // Taps with no item are ignored. Otherwise the selection is cleared again, so a tapped
            // row does not stay selected.
            softwareList.ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                {
                    return;
                }
                if (sender is ListView listView)
                {
                    listView.SelectedItem = -1;
                }
            };
            _viewInitializer.InitView(this, _eventsDispatcher);
            // BindingContext is read from _viewModel only after InitView returns. If no view model
            // exists by then, the binding context is null.
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Starts with the list hidden and the all-up-to-date image and green colour. It arms
        /// _forceScan so the next UpdateViewModelAsync scans. When the repository or AppData is
        /// null, both null-conditional tests are false: the pro step is skipped and free colours
        /// are used.
        /// </summary>
        public void CreateViewModel()
        {
            _viewModel = new UpdatesViewModel
            {
                IsScanInProgress = false,
                ShowErrorOccurred = false,
                ShowUpdatesList = false,
                StatusAllImage = "AllSoftwareUpToDate.PNG",
                StatusAllColor = "#23BE04",
                IsUpdateAllEnabled = false
            };
            _forceScan = true;
            if (_repository?.AppData?.IsProVersion == true)
            {
                // The returned task is not awaited; UpdateToPro enables Update All on the thread
                // pool.
                UpdateToPro();
            }
            if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                _viewModel.SetProColors();
            }
            else
            {
                _viewModel.SetFreeColors();
            }
        }

        /// <summary>
        /// The status counts as up to date when no row has IsUpToDate false, so an empty list also
        /// reports up to date. It runs on every timer tick and after each global status change.
        /// </summary>
        private void InvokeStatusChangedEvent()
        {
            var isUpToDate = _viewModel.OutdatedSoftwareList.Where(sw => !sw.IsUpToDate).Count() == 0;
            _eventsDispatcher.NotifyStatusUpdated(_viewModel.StatusAllText, GetLastScanPerformedText(), isUpToDate);
        }

        /// <summary>
        /// Refreshes only the fixed texts. Row texts and the status sentence are handled by
        /// UpdateTranslationAsync.
        /// </summary>
        public void TranslateViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.ScanningSoftwareText = _translations.ScanningSoftware;
                _viewModel.LastScanPerformedText = GetLastScanPerformedText();
                _viewModel.ScanText = _translations.Scan;                
                _viewModel.ErrorOccurredText = _translations.ErrorOccurred;
                _viewModel.UpdateAllText = _translations.Scan;
            }
        }

        public Task UpdateViewModelAsync()
        {
            // The whole refresh runs on the thread pool, which lets ForceScan block while waiting
            // for the scan without holding the caller's thread.
            return Task.Run(() =>
            {
                if (_forceScan)
                {
                    ForceScan();
                    // Each call replaces the 5-second timer, stopping the one before it.
                    _timerLastScanUpdate?.Dispose();
                    _timerLastScanUpdate = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
                    _timerLastScanUpdate.Elapsed += (object a, System.Timers.ElapsedEventArgs b) =>
                    {
                        _viewModel.LastScanPerformedText = GetLastScanPerformedText();
                        InvokeStatusChangedEvent();
                    };
                    _timerLastScanUpdate.Start();
                }
                else
                {
                        //Read last scan results if available
                        _scanResult = _softwareManager.GetLastScanResult();
                    if (_scanResult != null)
                    {
                        _viewModel.OutdatedSoftwareList = ConvertSoftwareToModels(_scanResult.OutdatedSoftware);
                        _viewModel.LastScanPerformed = _scanResult.LastScanPerformed;
                        _viewModel.ShowUpdatesList = true;
                    }
                    else
                    {
                        //Force scan
                        ForceScan();
                    }
                    // Recomputes the status image, colour and text from the rows and raises the
                    // status event.
                    UpdateGlobalUpdateStatus();

                    // Same timer setup as the forced branch, so both paths leave exactly one
                    // running refresh timer.
                    _timerLastScanUpdate?.Dispose();
                    _timerLastScanUpdate = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
                    _timerLastScanUpdate.Elapsed += (object a, System.Timers.ElapsedEventArgs b) =>
                    {
                        _viewModel.LastScanPerformedText = GetLastScanPerformedText();
                        InvokeStatusChangedEvent();
                    };
                    _timerLastScanUpdate.Start();
                }                
            });
        }

        public Task UpdateTranslationAsync()
        {
            // Re-translates every row and the status sentence on the thread pool. It needs a view
            // model with a non-null OutdatedSoftwareList.
            return Task.Run(() =>
            {
                _viewModel.OutdatedSoftwareList.ForEach(swm =>
                {
                    TranslateOutdatedSoftwareViewModel(swm);
                });
                UpdateGlobalUpdateStatusTranslation();
            });
        }

        /// <summary>
        /// Types other than the three listed leave AppTypeText unchanged. The App Store text is
        /// padded with trailing spaces, and third-party rows get a fixed English text, not a
        /// translation.
        /// </summary>
        private void TranslateOutdatedSoftwareViewModel(OutdatedSoftwareViewModel swm)
        {
            switch (swm.SoftwareType)
            {
                case SoftwareType.AppStore: swm.AppTypeText = _translations.ApplicationTypeAppStore + "      "; break;
                case SoftwareType.AppleBuiltIn: swm.AppTypeText = _translations.ApplicationTypeAppleBuiltIn; break;
                case SoftwareType.ThirdParty: swm.AppTypeText = "Third-party"; break;
            }
            swm.LocalizedAction = swm.IsUpToDate ? _translations.UpToDate : _translations.Update;
            swm.VersionText = BuildSoftwareDescription(swm.Version, swm.NewVersion, swm.IsUpdateRecommended, swm.IsRestartRequired);
            // The label or button text for the row's current status is set last, so the status
            // wording is not lost when the row is re-translated.
            swm.ButtonText = $"{_translations.Update} ";
            TranslateOutdatedSoftwareViewModel_UpdateStatus(swm);
        }

        /// <summary>
        /// The checks run in order and the first match wins. For example, a row with
        /// IsUpdateInstalled true and UpdateStatus Updating shows the Updated text, because the
        /// installed checks come first. Statuses not listed leave LabelText as it was.
        /// </summary>
        private void TranslateOutdatedSoftwareViewModel_UpdateStatus(OutdatedSoftwareViewModel swm)
        {
            // Installed but not yet up to date shows "installed" plus "restart required" on two
            // lines.
            if (!swm.IsUpToDate && swm.IsUpdateInstalled)
            {
                swm.LabelText = _translations.Installed + "\n" + _translations.RestartRequired;
                return;
            }

            if (swm.IsUpdateInstalled)
            {
                swm.LabelText = _translations.Updated;
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.Updating)
            {
                swm.LabelText = _translations.Updating;
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.Updated)
            {
                swm.LabelText = _translations.Updated;
                // Updated with a restart pending replaces the plain Updated text with the
                // installed-plus-restart text.
                if (swm.IsRestartRequired)
                {
                    swm.LabelText = _translations.Installed + "\n" + _translations.RestartRequired;
                }
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.UpdatedRunninInstallerRequired)
            {
                // Changes only the button caption; the label is hidden for this status by
                // UpdateOutdatedSoftwareViewModel.
                swm.ButtonText = _translations.RunInstallerRequired;
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.InstallerRunning)
            {
                swm.LabelText = _translations.RunningInstaller;
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.UpdatedCanceled)
            {
                swm.LabelText = string.Empty;
                return;
            }

            if (swm.UpdateStatus == SoftwareUpdateStatus.UpdatedError)
            {
                swm.LabelText = _translations.UpdateFailed +"!";
                return;
            }
        }

        private void OnScan(object sender, EventArgs e)
        {
            // Passes true so MySoftwareView is asked to rescan as well.
            RunScan(true);
        }

        /// <summary>
        /// Called with false, it rescans only this view. Called with true, it also calls
        /// MySoftwareView.RunScan with false, so that call does not pass the trigger on again. It
        /// then asks the view initializer to refresh, with _forceScan already set.
        /// </summary>
        public void RunScan(bool trigger)
        {
            _forceScan = true;
            if (trigger)
            {
                MySoftwareView mySoftwareView = MySoftwareView.GetMySoftwareView();
                mySoftwareView?.RunScan(!trigger);
            }
            _viewInitializer.UpdateViewModel();
        }

        /// <summary>
        /// Being async void, nothing outside sees its failures, so every exception ends in the
        /// catch below. If no row matches softwareName, Find returns null and reading
        /// IsRunInstallerRequired throws. That exception is logged and sent as the error event, and
        /// the null check in the catch leaves the rows untouched.
        /// </summary>
        public async void UpdateSoftware(string softwareName)
        {
            OutdatedSoftwareViewModel outdatedSoftwareViewModel = null;
            try
            {
                // Find returns the first row whose Name matches, so duplicate names always resolve
                // to the first row.
                outdatedSoftwareViewModel = _viewModel.OutdatedSoftwareList.Find(sw => sw.Name == softwareName);
                MixPanelEventTracker.Instance
                     .TrackEvent("Swu App Deploy Start", new Dictionary<string, string> { { "App", softwareName }, { "State", "Active" }, { "Command", "Swu App Click" }, { "Type" , "BETA" }});
                if (!outdatedSoftwareViewModel.IsRunInstallerRequired)
                {
                    // Both calls are awaited, so their failures reach this catch and the "Deploy
                    // End" event is sent once the update has finished.
                    await UpdateSoftwareAsync(outdatedSoftwareViewModel);
                }
                else
                {
                    await RunSoftwareInstallerAsync(outdatedSoftwareViewModel);
                }
                MixPanelEventTracker.Instance
                     .TrackEvent("Swu App Deploy End", new Dictionary<string, string> { { "App", softwareName }, { "State", "Active" }, { "Command", "Swu App Click" }, { "Type", "BETA" } });

            }
            catch (Exception ex)
            {
                // A row that is already up to date keeps its state, and only an outdated row is
                // marked as failed and no longer in progress.
                if (outdatedSoftwareViewModel != null && !outdatedSoftwareViewModel.IsUpToDate)
                {
                    outdatedSoftwareViewModel.IsUpdateInProgress = false;
                    outdatedSoftwareViewModel.LabelColor = Xamarin.Forms.Color.Red;
                    outdatedSoftwareViewModel.LabelText = _translations.UpdateFailed;
                }
                _logger.Exception(ex);
                //- 
                //- Track telemetry
                //-
                MixPanelEventTracker.Instance
                     .TrackEvent("Swu App Deploy Error", new Dictionary<string, string> { { "App", softwareName }, { "State", "Active" }, { "Command", "Swu App Deploy Error" }, { "Type", "BETA" } });
            }
        }

        private void OnSoftwareButtonClicked(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a Button. The software name travels in the
            // button's ClassId.
            Xamarin.Forms.Button button = (Xamarin.Forms.Button)sender;
            string softwareName = button.ClassId;
            UpdateSoftware(softwareName);
        }

        /// <summary>
        /// Runs a scan with the given trigger and logs any exception that RunScan throws
        /// synchronously.
        /// </summary>
        public void RunUpdateAll(bool trigger)
        {            
            try
            {
                RunScan(trigger);
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        private void OnUpdateAll(object sender, EventArgs e)
        {
                // Passes true so MySoftwareView also rescans.
                RunUpdateAll(true);
        }

        private Task RunSoftwareInstallerAsync(OutdatedSoftwareViewModel outdatedSoftwareViewModel)
        {            
            // Runs on the thread pool and shows the row as InstallerRunning before the installer
            // starts.
            return Task.Run(() =>
            {
                UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.InstallerRunning);
                // The row is shown as updated only when the installer reports success. On failure
                // it goes back to its run-installer button, to try again.
                if (_softwareManager.RunSoftwareInstaller(outdatedSoftwareViewModel.InstallerPath))
                {
                    // When the scan result no longer lists this entry, a minimal Software with
                    // only Name and SoftwareType is dispatched instead.
                    var software = _scanResult.OutdatedSoftware.Find(sw => sw.Name == outdatedSoftwareViewModel.Name);
                    if (software != null)
                    {
                        _eventsDispatcher.NotifySoftwareUpdated(software);
                    }
                    else
                    {
                        software = new Software();
                        software.Name = outdatedSoftwareViewModel.Name;
                        software.SoftwareType = outdatedSoftwareViewModel.SoftwareType;
                        _eventsDispatcher.NotifySoftwareUpdated(software);
                    }
                    UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.Updated);
                    UpdateGlobalUpdateStatus();
                    // UpdateAndStoreScanResult throws if SoftwareInstalled has no entry of this
                    // name. Inside this task, that exception reaches the awaiting UpdateSoftware
                    // and its catch.
                    UpdateAndStoreScanResult(outdatedSoftwareViewModel);
                }
                else
                {
                    UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.UpdatedRunninInstallerRequired);
                }
            });
        }

        /// <summary>
        /// Until the awaited call below, this runs on the caller's context; UpdateSoftware calls it
        /// from the button's click handler.
        /// </summary>
        private async Task UpdateSoftwareAsync(OutdatedSoftwareViewModel outdatedSoftwareViewModel)
        {
            //-
            //- UI Update
            UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.Updating);
            var outdatedSoftware = _scanResult.OutdatedSoftware.Find(sw => sw.Name == outdatedSoftwareViewModel.Name);
            // A row missing from the scan result's outdated list is treated as already updated. It
            // is dispatched, marked Updated and stored, and the software manager is never called.
            if (outdatedSoftware == null)
            {
                outdatedSoftware = new Software();
                outdatedSoftware.Name = outdatedSoftwareViewModel.Name;
                outdatedSoftware.SoftwareType = outdatedSoftwareViewModel.SoftwareType;
                _eventsDispatcher.NotifySoftwareUpdated(outdatedSoftware);
                UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.Updated);
                UpdateGlobalUpdateStatus();
                UpdateAndStoreScanResult(outdatedSoftwareViewModel);
                return;
            }
            //-
            //- Update check
            MySoftwareView mySoftwareView = MySoftwareView.GetMySoftwareView();
            // Tells MySoftwareView, when one exists, that this update has started.
            mySoftwareView?.UpdateStarted_Event(outdatedSoftware);
            SoftwareUpdatesResult result = await _softwareManager.UpdateSoftwareAsync(outdatedSoftware);

            if (result.IsUpdated)
            {
                if (!result.RunInstallerRequired)
                {
                    //-
                    //- Raise event so the UI Layer can handle it 
                    _eventsDispatcher.NotifySoftwareUpdated(outdatedSoftware);
                    //-
                    //- UI Update
                    UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.Updated, outdatedSoftware.IsRestartRequired);
                    UpdateGlobalUpdateStatus();
                    UpdateAndStoreScanResult(outdatedSoftwareViewModel);
                }
                else
                {
                    // Set before the status change and store, so UpdateAndStoreScanResult keeps
                    // the entry in OutdatedSoftware along with its InstallerPath. A reload from
                    // the stored result then shows the run-installer button again.
                    outdatedSoftwareViewModel.IsRunInstallerRequired = true;
                    outdatedSoftwareViewModel.InstallerPath = result.InstallerPath;
                    UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.UpdatedRunninInstallerRequired);                    
                    UpdateAndStoreScanResult(outdatedSoftwareViewModel);
                }
            }
            else if (result.IsUpdateCancelled)
            {
                // A cancel or error changes only the row; unlike the other outcomes, nothing is
                // stored.
                UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.UpdatedCanceled);                
            }
            else
            {
                UpdateOutdatedSoftwareViewModel(outdatedSoftwareViewModel, SoftwareUpdateStatus.UpdatedError);
            }
        }

        private void SetSoftwareAsUpdated(Software outdatedSoftware)
        {
            outdatedSoftware.IsUpToDate = true;
            outdatedSoftware.IsUpdateInstalled = true;
            outdatedSoftware.IsRunInstallerRequired = false;
            outdatedSoftware.Version = outdatedSoftware.NewVersion;
            outdatedSoftware.NewVersion = null;
        }

        /// <summary>
        /// Sets UpdateStatus and the row's visual flags for the given status, then relabels it, so
        /// the text always matches the new status. isRestartRequired matters only for Updated.
        /// Statuses not listed change only UpdateStatus and the label.
        /// </summary>
        private void UpdateOutdatedSoftwareViewModel(OutdatedSoftwareViewModel outdateSoftwareViewModel, SoftwareUpdateStatus updateStatus, bool isRestartRequired = false)
        {
            outdateSoftwareViewModel.UpdateStatus = updateStatus;
            if (updateStatus == SoftwareUpdateStatus.Updating)
            {
                outdateSoftwareViewModel.IsUpdateInProgress = true;
                outdateSoftwareViewModel.ShowLabel = true;
                outdateSoftwareViewModel.ShowUpdateButton = false;
                outdateSoftwareViewModel.LabelColor = Xamarin.Forms.Color.LightGray;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
            }
            else if (updateStatus == SoftwareUpdateStatus.Updated)
            {
                outdateSoftwareViewModel.IsRunInstallerRequired = false;
                outdateSoftwareViewModel.IsUpdateInProgress = false;
                outdateSoftwareViewModel.IsUpToDate = true;
                outdateSoftwareViewModel.IsUpdateInstalled = true;
                outdateSoftwareViewModel.LabelColor = Xamarin.Forms.Color.Lime;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
                // With a restart pending, the label stays visible in orange. Otherwise the label
                // is hidden and the tick is shown.
                if (isRestartRequired)
                {
                    outdateSoftwareViewModel.LabelColor = Xamarin.Forms.Color.Orange;
                }
                else
                {
                    outdateSoftwareViewModel.ShowUpdatedTick = true;
                    outdateSoftwareViewModel.ShowLabel = false; 
                }
            }
            else if (updateStatus == SoftwareUpdateStatus.UpdatedRunninInstallerRequired)
            {
                // The button comes back at 12 pt in orange, with the run-installer caption set by
                // the relabel step.
                outdateSoftwareViewModel.IsUpdateInProgress = false;
                outdateSoftwareViewModel.ShowLabel = false;
                outdateSoftwareViewModel.ShowUpdateButton = true;
                outdateSoftwareViewModel.ButtonFontSize = 12;
                outdateSoftwareViewModel.ButtonTextColor = Xamarin.Forms.Color.Orange;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
            }
            else if (updateStatus == SoftwareUpdateStatus.InstallerRunning)
            {
                outdateSoftwareViewModel.IsUpdateInProgress = true;
                outdateSoftwareViewModel.ShowLabel = true;
                outdateSoftwareViewModel.ShowUpdateButton = false;
                outdateSoftwareViewModel.LabelColor = Xamarin.Forms.Color.LightGray;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
            }
            else if (updateStatus == SoftwareUpdateStatus.UpdatedCanceled)
            {
                outdateSoftwareViewModel.IsUpdateInProgress = false;
                outdateSoftwareViewModel.ShowLabel = false;
                outdateSoftwareViewModel.ShowUpdateButton = true;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
            }
            else if (updateStatus == SoftwareUpdateStatus.UpdatedError)
            {
                // ShowLabel is not changed here. Coming from Updating, it is still true, so the
                // orange failure text shows with no button.
                outdateSoftwareViewModel.IsUpdateInProgress = false;
                outdateSoftwareViewModel.LabelColor = Xamarin.Forms.Color.Orange;
                outdateSoftwareViewModel.ShowUpdateButton = false;
                outdateSoftwareViewModel.ShowUpdatedTick = false;
            }
            TranslateOutdatedSoftwareViewModel_UpdateStatus(outdateSoftwareViewModel);
        }

        /// <summary>
        /// Copies the row's state into the matching SoftwareInstalled entry, then stores the whole
        /// scan result. SoftwareInstalled must hold an entry with the row's Name, or the first
        /// assignment throws NullReferenceException.
        /// </summary>
        private void UpdateAndStoreScanResult(OutdatedSoftwareViewModel outdatedSoftwareViewModel)
        {
            var installedSoftware = _scanResult.SoftwareInstalled.Find(sw => sw.Name == outdatedSoftwareViewModel.Name);
            installedSoftware.IsUpToDate = outdatedSoftwareViewModel.IsUpToDate;
            installedSoftware.Version = installedSoftware.NewVersion; //- SCWIN-7292
            installedSoftware.IsUpdateRecommended = outdatedSoftwareViewModel.IsUpdateRecommended;
            installedSoftware.IsUpdateInstalled = outdatedSoftwareViewModel.IsUpdateInstalled;
            installedSoftware.IsRunInstallerRequired = outdatedSoftwareViewModel.IsRunInstallerRequired;
            installedSoftware.InstallerPath = outdatedSoftwareViewModel.InstallerPath;
            installedSoftware.UpdateStatus = outdatedSoftwareViewModel.UpdateStatus;
            
            var outdatedSoftware = _scanResult.OutdatedSoftware.Find(sw => sw.Name == outdatedSoftwareViewModel.Name);
            // The entry leaves OutdatedSoftware only when no restart or installer run is pending.
            // If Find returned null, List.Remove just returns false.
            if (!outdatedSoftwareViewModel.IsRestartRequired && !outdatedSoftwareViewModel.IsRunInstallerRequired)
            {
                _scanResult.OutdatedSoftware.Remove(outdatedSoftware);
            }
            // The store call is not awaited; this method returns without waiting for it to finish.
            _softwareManager.StoreScanResultAsync(_scanResult);
        }

        /// <summary>
        /// Blocks the calling thread until ScanAsync completes; every caller in this class reaches
        /// it from inside Task.Run. If the scan fails, the exception is logged and the error panel
        /// shown, while the list stays hidden because ShowUpdatesList was cleared first. The
        /// finally block always clears the in-progress flag.
        /// </summary>
        private void ForceScan()
        {
            try
            {
                _viewModel.IsScanInProgress = true;
                _viewModel.ShowUpdatesList = false;
                _viewModel.ShowErrorOccurred = false;
                var scanTask = _softwareManager.ScanAsync();
                scanTask.Wait();
                _scanResult = scanTask.Result;
                _viewModel.OutdatedSoftwareList = ConvertSoftwareToModels(_scanResult.OutdatedSoftware);
                // The scan time is taken as local now, once the scan has finished.
                _viewModel.LastScanPerformed = DateTime.Now;
                _viewModel.LastScanPerformedText = GetLastScanPerformedText();
                _viewModel.ShowUpdatesList = true;
                // Picks the image and colour from the count of rows not up to date. Both branches
                // enable Update All with the Scan text.
                if (_viewModel.OutdatedSoftwareList.Where(sw => !sw.IsUpToDate).Count() == 0)
                {
                    _viewModel.StatusAllImage = "AllSoftwareUpToDate.PNG";
                    _viewModel.StatusAllColor = _viewModel._presetBkOkColor;
                    _viewModel.UpdateAllText = _translations.Scan;
                    _viewModel.IsUpdateAllEnabled = true;
                }
                else
                {
                    _viewModel.StatusAllImage = "Alert.PNG";
                    _viewModel.StatusAllColor = _viewModel._presetBkErrorColor;
                    _viewModel.UpdateAllText = _translations.Scan;
                    _viewModel.IsUpdateAllEnabled = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
                _viewModel.ShowErrorOccurred = true;
            }
            finally
            {
                _viewModel.IsScanInProgress = false;
            }
        }

        private void UpdateGlobalUpdateStatus()
        {
            // Same count as in ForceScan, but the status text is also set. For example, three
            // outdated rows put 3 into the SoftwareStatusOutdated format string.
            int outdatedSw = _viewModel.OutdatedSoftwareList.Where(sw => !sw.IsUpToDate).Count();
            if (outdatedSw == 0)
            {
                _viewModel.StatusAllImage = "AllSoftwareUpToDate.PNG";
                _viewModel.StatusAllColor = _viewModel._presetBkOkColor;
                _viewModel.StatusAllText = _translations.SoftwareStatusUpToDate;
                _viewModel.UpdateAllText = _translations.Scan;
                _viewModel.IsUpdateAllEnabled = true;
            }
            else
            {
                _viewModel.StatusAllImage = "Alert.PNG";
                _viewModel.StatusAllColor = _viewModel._presetBkErrorColor;
                _viewModel.StatusAllText = string.Format(_translations.SoftwareStatusOutdated, outdatedSw);
                _viewModel.UpdateAllText = _translations.Scan;
                _viewModel.IsUpdateAllEnabled = true;
            }
            InvokeStatusChangedEvent();
        }

        /// <summary>
        /// Updates only the status text and raises the event; image and colour are left as they
        /// are. Used after a language change.
        /// </summary>
        private void UpdateGlobalUpdateStatusTranslation()
        {
            int outdatedSw = _viewModel.OutdatedSoftwareList.Where(sw => !sw.IsUpToDate).Count();
            if (outdatedSw == 0)
            {
                _viewModel.StatusAllText = _translations.SoftwareStatusUpToDate;
            }
            else
            {
                _viewModel.StatusAllText = string.Format(_translations.SoftwareStatusOutdated, outdatedSw);
            }
            InvokeStatusChangedEvent();
        }

        /// <summary>
        /// Returns text only when the scan is at least one minute old. For example, a scan 90
        /// seconds ago gives TotalMinutes 1.5, formatted as 1, while a scan 30 seconds ago or a
        /// future timestamp gives an empty string. Any exception, including one from the interval
        /// change, also yields empty text.
        /// </summary>
        private string GetLastScanPerformedText()
        {
            try
            {
                if (_viewModel.LastScanPerformed.HasValue)
                {
                    var diff = DateTime.Now - _viewModel.LastScanPerformed.Value;
                    if ((int)diff.TotalSeconds > 0 && diff.TotalMinutes >= 1)
                    {
                        _timerLastScanUpdate.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
                        return string.Format(_translations.LastScanPerformedMinutes, (int)diff.TotalMinutes);
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps each Software entity to a row with the default button look: visible, blue, 14 pt,
        /// with the label hidden. The list must not be null. Types not listed get an empty icon.
        /// Texts such as AppTypeText and LabelText are left unset here;
        /// TranslateOutdatedSoftwareViewModel fills them.
        /// </summary>
        private List<OutdatedSoftwareViewModel> ConvertSoftwareToModels(List<Software> software)
        {
            var softwareModels = new List<OutdatedSoftwareViewModel>();
            software.ForEach(sw =>
            {
                string appTypeIcon = string.Empty;
                switch (sw.SoftwareType)
                {
                    case SoftwareType.AppStore: appTypeIcon = "AppStoreIcon.png"; break;
                    case SoftwareType.AppleBuiltIn: appTypeIcon = "AppleInc.png"; break;
                    case SoftwareType.ThirdParty: appTypeIcon = "ThirdPartyApp.png"; break;
                }

                var softwareModel = new OutdatedSoftwareViewModel
                {
                    Id = sw.Id,
                    Name = sw.Name,
                    SoftwareType = sw.SoftwareType,
                    Vendor = sw.Vendor,
                    Info = sw.Info,
                    Version = sw.Version,
                    NewVersion = sw.NewVersion,
                    IsRunInstallerRequired = sw.IsRunInstallerRequired,
                    InstallerPath = sw.InstallerPath,
                    UpdateStatus = sw.UpdateStatus,
                    IsUpdateRecommended = sw.IsUpdateRecommended,
                    IsRestartRequired = sw.IsRestartRequired,
                    IsUpdateInstalled = sw.IsUpdateInstalled,
                    IsUpToDate = sw.IsUpToDate,
                    LogoUrl = sw.LogoUrl,
                    AppTypeIcon = appTypeIcon,
                    ShowUpdateButton = true,
                    ShowLabel = false,
                    ButtonTextColor = Xamarin.Forms.Color.FromHex("#02a2f2"),
                    ButtonFontSize = 14
                    
                };
                //- 
                //- Color scheme
                if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
                {
                    softwareModel.SetProColors();
                } 
                else
                {
                    softwareModel.SetFreeColors();
                }
                
                // An entry that is up to date and installed shows an orange label instead of the
                // button. For a stored entry, that means a restart is still pending.
                if (sw.IsUpToDate && sw.IsUpdateInstalled)
                {
                    softwareModel.ShowLabel = true;
                    softwareModel.ShowUpdateButton = false;
                    softwareModel.LabelColor = Xamarin.Forms.Color.Orange;
                }
                // An entry waiting for its installer gets the smaller orange button, matching
                // UpdateOutdatedSoftwareViewModel.
                if (sw.UpdateStatus == SoftwareUpdateStatus.UpdatedRunninInstallerRequired)
                {
                    softwareModel.ButtonTextColor = Xamarin.Forms.Color.Orange;
                    softwareModel.ButtonFontSize = 12;
                }
                softwareModels.Add(softwareModel);
            });
            return softwareModels;
        }

        /// <summary>
        /// A new version takes precedence: the recommended and restart tags are used only when
        /// newVersion is null or empty. With both flags false and no new version, the result is
        /// empty.
        /// </summary>
        private string BuildSoftwareDescription(string version, string newVersion, bool isUpdateRecommended, bool isRestartRequired)
        {
            var description = string.Empty;

            if (!string.IsNullOrEmpty(newVersion))
            {
                // Cuts the marker and everything after it, so "5.2 (auto_updates)" becomes "5.2".
                // Contains is case-sensitive, so the marker is only cut when it appears in exactly
                // this casing.
                if (newVersion.Contains("(auto_updates)"))
                {
                    var markerPos = newVersion.IndexOf("(auto_updates)",StringComparison.InvariantCultureIgnoreCase);
                    newVersion = newVersion.Substring(0, markerPos).Trim();
                }
                description = $"{_translations.NewVersion}: {newVersion}";
            }
            else
            {
                if (isUpdateRecommended)
                {
                    // With both flags set, this gives the recommended tag, two spaces, then the
                    // restart tag.
                    description = $"[{_translations.Recommended}]  ";
                }
                if (isRestartRequired)
                {
                    description += $"[{_translations.RestartRequired}]";
                }
            }
            return description;
        }

        public Task UpdateToPro()
        {
            // Enables Update All on the thread pool. The returned task's result is the assigned
            // value, true.
            return Task.Run<bool>(() => _viewModel.IsUpdateAllEnabled = true);
        }

        public Task ChangeColorScheme(int colorScheme)
        {
            // Applies the scheme to the view model and to every row on the thread pool.
            return Task.Run(() =>
            {
                if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                {
                    _viewModel.SetProColors();
                }
                else
                {
                    _viewModel.SetFreeColors();
                }
                var recoloredList = new List<OutdatedSoftwareViewModel>();
                foreach (OutdatedSoftwareViewModel softwareViewModel in _viewModel.OutdatedSoftwareList)
                {
                //- 
                //- Color scheme
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        softwareViewModel.SetProColors();
                    }
                    else
                    {
                        softwareViewModel.SetFreeColors();
                    }
                    recoloredList.Add(softwareViewModel);
                }
                // Assigns a new list instance holding the same row objects, so the property
                // receives a different reference than before.
                _viewModel.OutdatedSoftwareList = recoloredList;
            });
        }
    }
}

/*
 * Shows the software found by a scan as four lists (all, App Store, built-in and third-party) and
 * keeps their rows in step with status, update and license events. The IView members build the
 * view model, set its fixed texts, fill the lists from a stored or fresh scan result, and
 * translate each row. UpdateAllSoftwareAsync replaces the four list fields as whole new lists
 * under _listsLocker and then hands them to the view model. Search and the option selector only
 * switch which list is shown or filtered. Per-row changes find rows by name in the view model's
 * All list. Every handler reads _viewModel, so CreateViewModel has to have run before any of them.
 */
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SoftwareUpdater.UI.Views
{
    public partial class MySoftwareView : StackLayout, IView
    {
        private readonly IViewInitializer _viewInitializer;
        private ISoftwareUpdaterLogger _logger;
        private ISoftwareManager _softwareManager;
        private ITranslations _translations;
        private IEventDispatcher _eventsDispatcher;
        private MySoftwareViewModel _viewModel;
        private IRepository _repository;
        /// <summary>
        /// Decides whether UpdateAllSoftwareAsync may reuse the manager's last scan result (false)
        /// or must run a new scan (true); every assignment in this class sets it to true.
        /// </summary>
        private bool _forceScan;
        /// <summary>
        /// Latest constructed instance, returned by GetMySoftwareView; each new instance overwrites
        /// it.
        /// </summary>
        private static MySoftwareView _g_mySoftwareView;

        /// <summary>
        /// Order matters because OnSearchOptionChanged casts the selector index straight to this
        /// enum: 0 All, 1 BuiltIn, 2 AppStore, 3 ThirdParty, the same order as the labels in
        /// SearchOptionsText.
        /// </summary>
        private enum SearchOptions { All, BuiltIn, AppStore, ThirdParty };

        /// <summary>
        /// Lets the view be created without arguments by taking every service from ServiceLocator.
        /// </summary>
        public MySoftwareView() :
            this(ServiceLocator.ViewInitializer, ServiceLocator.SoftwareUpdaterLogger, ServiceLocator.SoftwareManager,
                ServiceLocator.Translations, ServiceLocator.EventDispatcher, ServiceLocator.Repository)
        {

        }
        
        /// <summary>
        /// Filled by UpdateAllSoftwareAsync with every row of the three typed lists, outdated rows
        /// first; search filters against this list and never changes it.
        /// </summary>
        private List<SoftwareViewModel> _allApps = new List<SoftwareViewModel>();
        private List<SoftwareViewModel> _appStoreApps = new List<SoftwareViewModel>();
        private List<SoftwareViewModel> _builtInApps = new List<SoftwareViewModel>();
        private List<SoftwareViewModel> _thirdPartyApps = new List<SoftwareViewModel>();
        /// <summary>
        /// Held while the lists above are filled or translated, so scans asked for together fill
        /// them one at a time.
        /// </summary>
        private readonly object _listsLocker = new object();
        /// <summary>
        /// Builds the XAML, records this as the latest instance, wires the dispatcher events and
        /// then lets the initializer set up the view.
        /// </summary>
        public MySoftwareView(IViewInitializer viewInitializer, ISoftwareUpdaterLogger logger,
            ISoftwareManager softwareManager, ITranslations translations, IEventDispatcher eventDispatcher, IRepository repository)
        {
            InitializeComponent();
            _g_mySoftwareView = this;
            _viewInitializer = viewInitializer;
            _logger = logger;
            _softwareManager = softwareManager;
            _translations = translations;
            _eventsDispatcher = eventDispatcher;
            _eventsDispatcher.OnSoftwareUpdated += EventsDispatcher_OnSoftwareUpdated;
            _repository = repository;
            _eventsDispatcher.OnStatusUpdated += OnStatusUpdated;
            _eventsDispatcher.OnUserLicense += _eventsDispatcher_OnUserLicense;
            _viewInitializer.InitView(this, _eventsDispatcher);
            // Takes whatever _viewModel holds once InitView returns; it is still null unless a
            // view model was created by then.
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Returns null until an instance has been constructed.
        /// </summary>
        public static MySoftwareView GetMySoftwareView()
        {
            return _g_mySoftwareView;
        }

        /// <summary>
        /// Ignores the license contents; any license event just enables Update All.
        /// </summary>
        private void _eventsDispatcher_OnUserLicense(UserLicense license)
        {
            UpdateToPro();
        }

        /// <summary>
        /// Both a null and an empty scan time become an empty label. Colour and image follow
        /// isUpToDate. Update All ends up enabled in both branches, but the Pro branch does it on a
        /// pool thread through UpdateToPro.
        /// </summary>
        private void OnStatusUpdated(string statusText, string LastScanPerformed, bool isUpToDate)
        {
            switch (LastScanPerformed)
            {
                case null:
                case "":
                    _viewModel.LastScanPerformedText = "";
                    break;
                default:
                    _viewModel.LastScanPerformedText = LastScanPerformed;
                    break;
            }
            
            _viewModel.StatusAllText = statusText;
            _viewModel.StatusAllColor = (isUpToDate ? _viewModel._presetBkOkColor : _viewModel._presetBkErrorColor);
            _viewModel.StatusAllImage = isUpToDate ? "AllSoftwareUpToDate.png" : "Alert.png";
            _viewModel.ScanText = _translations.Scan;
            if (!_repository.AppData.IsProVersion)
                _viewModel.IsUpdateAllEnabled = true;
            else
                UpdateToPro();
        }

        #region IView
        /// <summary>
        /// Starts the page in the scanning state and sets _forceScan so the first fill runs a new
        /// scan instead of reading a stored result.
        /// </summary>
        public void CreateViewModel()
        {
            _viewModel = new MySoftwareViewModel
            {
                IsScanInProgress = true,
                StatusAllImage = "AllSoftwareUpToDate.PNG"
            };
            _forceScan = true;
            // A missing repository or AppData makes the comparison false, so the free colours are
            // used.
            if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                _viewModel.SetProColors();
            }
            else
            {
                _viewModel.SetFreeColors();
            }
            // The OK colour is read after the scheme is applied, so it matches the chosen scheme.
            _viewModel.StatusAllColor = _viewModel._presetBkOkColor;
            // Missing AppData counts as not Pro.
            if (_repository.AppData?.IsProVersion ?? false)
            {
                UpdateToPro();
            }
        }

        public void TranslateViewModel()
        {
            _viewModel.ScanningSoftwareText = _translations.ScanningSoftware;
            _viewModel.SearchText = _translations.Search + "...";
            _viewModel.ErrorOccurredText = _translations.ErrorOccurred;
            _viewModel.ScanText = _translations.Scan;
            // The labels are joined by commas in SearchOptions order; the last one is a fixed
            // English string, not a translation.
            _viewModel.SearchOptionsText = $"{_translations.All},{_translations.ApplicationTypeAppleBuiltIn},{_translations.ApplicationTypeAppStore},Third-party";
        }
        
        /// <summary>
        /// Clears any earlier error, shows the scanning state and forces a new scan before the
        /// lists are rebuilt.
        /// </summary>
        public Task UpdateViewModelAsync()
        {
            _viewModel.IsScanInProgress = true;
            _viewModel.ShowErrorOccurred = false;
            _forceScan = true;
            return UpdateAllSoftwareAsync();
        }

        /// <summary>
        /// Hands the current list fields back to the view model, which drops any search filter, and
        /// then translates each row. The lock covers only the loop. Since the All list holds every
        /// row of the typed lists as the same objects, translating it covers all four lists.
        /// </summary>
        public Task UpdateTranslationAsync()
        {
            return Task.Run(() =>
            {
                _viewModel.AppStoreList = _appStoreApps;
                _viewModel.BuiltInList = _builtInApps;
                _viewModel.ThirdPartyList = _thirdPartyApps;
                _viewModel.AllSoftwareList = _allApps;
                lock (_listsLocker)
                foreach (var swm in _viewModel.AllSoftwareList)
                {
                    TranslateSoftwareViewModel(swm);
                }
            });
        }
        /// <summary>
        /// Matches rows by name in the view model's All list, which may be narrowed by a search.
        /// Every row with that name is marked up to date. Its version text becomes the new version
        /// as it is, with no "Version:" prefix.
        /// </summary>
        private void EventsDispatcher_OnSoftwareUpdated(Software software)
        {
            if (software == null)
            {
                return;
            }

            foreach (var swVm in _viewModel.AllSoftwareList)
            {
                if (swVm != null && swVm.Name == software.Name)
                {
                    swVm.VersionText = software.NewVersion;
                    swVm.IsUpToDate = true;
                    swVm.IsUpdateInProgress = false;
                    swVm.IsUpdateButtonEnabled = true;
                    swVm.ButtonText = _translations.Update ;
                }
            }
        }

        /// <summary>
        /// Marks every row with a matching name as updating and disables its button; a null
        /// software is ignored.
        /// </summary>
        public void UpdateStarted_Event(Software software)
        {
            if (software == null)
            {
                return;
            }

            foreach (var swVm in _viewModel.AllSoftwareList)
            {
                if (swVm != null && swVm.Name == software.Name)
                {
                    swVm.IsUpdateInProgress = true;
                    swVm.IsUpdateButtonEnabled = false;
                    swVm.UpdateText = _translations.Updating;
                }
            }
        }
        #endregion 

        /// <summary>
        /// Runs on a pool thread. Exactly one list flag is set, and the search bar is shown only
        /// for All. An index outside 0 to 3 matches no branch and leaves the flags as they were.
        /// </summary>
        private void OnSearchOptionChanged(int optionIndex)
        {
            Task.Run(() =>
            {
                SearchOptions option = (SearchOptions)optionIndex;
                if (option == SearchOptions.All)
                {
                    _viewModel.ShowSearchBar = true;
                    _viewModel.ShowAllSoftwareList = true;
                    _viewModel.ShowAppStoreList = false;
                    _viewModel.ShowBuiltInList = false;
                    _viewModel.ShowThirdPartyList = false;
                }
                else if (option == SearchOptions.AppStore)
                {
                    _viewModel.ShowSearchBar = false;
                    _viewModel.ShowAllSoftwareList = false;
                    _viewModel.ShowAppStoreList = true;
                    _viewModel.ShowBuiltInList = false;
                    _viewModel.ShowThirdPartyList = false;
                }

                if (option == SearchOptions.BuiltIn)
                {
                    _viewModel.ShowSearchBar = false;
                    _viewModel.ShowAllSoftwareList = false;
                    _viewModel.ShowAppStoreList = false;
                    _viewModel.ShowBuiltInList = true;
                    _viewModel.ShowThirdPartyList = false;
                }

                if (option == SearchOptions.ThirdParty)
                {
                    _viewModel.ShowSearchBar = false;
                    _viewModel.ShowAllSoftwareList = false;
                    _viewModel.ShowAppStoreList = false;
                    _viewModel.ShowBuiltInList = false;
                    _viewModel.ShowThirdPartyList = true;
                }
            });
        }

        /// <summary>
        /// Filters the All list by name; clearing the search brings the whole list back.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches case-insensitively anywhere in the name, so "photo" keeps both "Photos" and
            // "Photo Editor". FindAll returns a new list, so _allApps itself stays whole.
            var text = e.NewTextValue;
            _viewModel.AllSoftwareList = string.IsNullOrEmpty(text) ? _allApps
                : _allApps.FindAll(sw => sw.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0);
        }

        /// <summary>
        /// Forces a new scan and resets the selector to index 0 (All). When trigger is true it also
        /// asks the updates view to run Update All with the argument false. It then hands over to
        /// the initializer.
        /// </summary>
        public void RunScan(bool trigger)
        {
            // The count is not used, and is null while no scan result exists yet.
            var updates = _softwareManager.GetLastScanResult()?.OutdatedSoftware.Count;
            _forceScan = true;
            _radioButtons.SelectOption(0);
            if (trigger)
                UpdatesView.GetUpdatesView()?.RunUpdateAll(!trigger);
            _viewInitializer.UpdateViewModel();
        }

        private void OnScan(object sender, EventArgs e)
        {
            RunScan(true);
        }

        /// <summary>
        /// The sender is the row's own view model, raised through the OnUpdateClicked subscription
        /// made in CreateSoftwareViewModel.
        /// </summary>
        private void OnUpdateClicked(object sender, EventArgs e)
        {
            SoftwareViewModel vm = (SoftwareViewModel)sender;
            UpdatesView uv = UpdatesView.GetUpdatesView();
            // The row is disabled and marked as updating before the null check, so without an
            // updates view it stays in that state.
            vm.IsUpdateButtonEnabled = false;
            vm.IsUpdateInProgress = true;
            if (uv == null)
            {
                return;
            }
            uv.UpdateSoftware(vm.Name);
        }

        /// <summary>
        /// Runs on a pool thread and holds _listsLocker for the whole fill, so scans requested
        /// together rebuild the lists one after another.
        /// </summary>
        private Task UpdateAllSoftwareAsync()
        {
            return Task.Run(() =>
            {
                lock (_listsLocker)
                try
                {
                    ScanResult scanResult = null;
                    // Fresh lists are built here, so lists already handed to the view model stay
                    // unchanged until they are replaced below.
                    _allApps = new List<SoftwareViewModel>();
                    _thirdPartyApps = new List<SoftwareViewModel>();
                    _builtInApps = new List<SoftwareViewModel>();
                    _appStoreApps = new List<SoftwareViewModel>();
                    if (!_forceScan)
                    {
                        scanResult = _softwareManager.GetLastScanResult();
                    }
                    // A forced scan, or no stored result, falls through to a new scan.
                    if (scanResult == null)
                    {
                        var t = _softwareManager.ScanAsync();
                        // Blocks this pool thread until the scan ends. A failed scan surfaces from
                        // Wait as an AggregateException and is caught below.
                        t.Wait();
                        scanResult = t.Result;
                    }
                    foreach (var sw in scanResult.SoftwareInstalled)
                    {
                        SoftwareViewModel swm = CreateSoftwareViewModel(sw);
                        if (SoftwareType.AppStore == sw.SoftwareType)
                        {
                            _appStoreApps.Add(swm);
                        }
                        else if (SoftwareType.BuiltIn == sw.SoftwareType)
                        {
                            _builtInApps.Add(swm);
                        }
                        else if (SoftwareType.ThirdParty == sw.SoftwareType && sw.Path.StartsWith("/Applications",StringComparison.OrdinalIgnoreCase))
                        {
                            _thirdPartyApps.Add(swm);
                        }
                    }
                    // Builds the All list in two passes, outdated rows first and then up-to-date
                    // rows, each in built-in, App Store, third-party order. For example, an
                    // up-to-date built-in A, an outdated App Store B and an outdated third-party C
                    // give B, C, A.
                    foreach(var sw in _builtInApps)
                    {
                        if(!sw.IsUpToDate)
                            _allApps.Add(sw);
                    }
                    foreach (var sw in _appStoreApps)
                    {
                        if (!sw.IsUpToDate)
                            _allApps.Add(sw);
                    }
                    foreach (var sw in _thirdPartyApps)
                    {
                        if (!sw.IsUpToDate)
                            _allApps.Add(sw);
                    }
                    foreach (var sw in _builtInApps)
                    {
                        if (sw.IsUpToDate)
                            _allApps.Add(sw);
                    }
                    foreach (var sw in _appStoreApps)
                    {
                        if (sw.IsUpToDate)
                            _allApps.Add(sw);
                    }
                    foreach (var sw in _thirdPartyApps)
                    {
                        if (sw.IsUpToDate)
                            _allApps.Add(sw);
                    }

                    // The new lists are published and the page returns to the All view with the
                    // search bar shown.
                    _viewModel.AllSoftwareList = _allApps;
                    _viewModel.AppStoreList = _appStoreApps;
                    _viewModel.BuiltInList = _builtInApps;
                    _viewModel.ThirdPartyList = _thirdPartyApps;
                    _viewModel.ShowSearchOptions = true;
                    _viewModel.ShowSearchBar = true;
                    _viewModel.ShowAllSoftwareList = true;
                    _viewModel.ShowBuiltInList = false;
                    _viewModel.ShowAppStoreList = false;
                    _viewModel.ShowThirdPartyList = false;
                }
                catch (Exception e)
                {
                    // On failure the view model's lists are not reassigned. The fields keep the
                    // new, empty or partly filled lists, and the error panel is shown.
                    _logger.Error($"Error during Software Scan: {e}");
                    _viewModel.IsPageReady = false;
                    _viewModel.ShowErrorOccurred = true;
                }
                finally
                {
                    // Runs after success or failure, so the scanning state always ends.
                    _viewModel.IsScanInProgress = false;
                }
            });
        }

        /// <summary>
        /// Builds one row from a scanned item. Types other than the three named ones get an empty
        /// icon.
        /// </summary>
        private SoftwareViewModel CreateSoftwareViewModel(Software sw)
        {
            string appTypeIcon = string.Empty;
            switch (sw.SoftwareType)
            {
                case SoftwareType.AppStore:
                    appTypeIcon = "AppStoreIcon.png";
                    break;
                case SoftwareType.BuiltIn:
                    appTypeIcon = "AppleInc.png";
                    break;
                case SoftwareType.ThirdParty:
                    appTypeIcon = "ThirdPartyApp.png";
                    break;
            }
            SoftwareViewModel vm = new SoftwareViewModel
            {
                Id = sw.Id,
                Name = sw.Name,
                Version = sw.Version,
                Vendor = sw.Vendor,
                Info = sw.Info,
                IsUpToDate = sw.IsUpToDate,
                LogoUrl = sw.LogoUrl,
                Path = sw.Path,
                AppTypeIcon = appTypeIcon,
                SoftwareType = sw.SoftwareType
            };
            // Update clicks on the row are routed to OnUpdateClicked with the row as sender.
            vm.OnUpdateClicked += OnUpdateClicked;
            if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                vm.SetProColors();
            }
            else
            {
                vm.SetFreeColors();
            }
            // For Pro users this enables the page-level Update All flag once per row; it does not
            // change the row itself.
            if (_repository.AppData?.IsProVersion ?? false)
            {
                UpdateToPro();
            }
            return vm;
        }

        /// <summary>
        /// Sets the row's display texts from the current translations. The App Store label carries
        /// six trailing spaces, and the third-party label is fixed English.
        /// </summary>
        private void TranslateSoftwareViewModel(SoftwareViewModel swm)
        {
            switch (swm.SoftwareType)
            {
                case SoftwareType.AppStore:
                    swm.AppTypeText = _translations.ApplicationTypeAppStore + "      ";
                    break;
                case SoftwareType.BuiltIn:
                    swm.AppTypeText = _translations.ApplicationTypeAppleBuiltIn;
                    break;
                case SoftwareType.ThirdParty:
                    swm.AppTypeText = "Third-party";
                    break;
            }
            // For example, a Version of "2.1" with the translation "Version" gives "Version: 2.1".
            swm.VersionText = _translations.Version + ": " + swm.Version;
            swm.LocalizedAction = swm.IsUpToDate ? _translations.UpToDate : _translations.Update;
            swm.UpdateText = _translations.Update;
        }

        /// <summary>
        /// Only enables Update All, on a pool thread; the callers in this class do not await the
        /// returned task.
        /// </summary>
        public Task UpdateToPro()
        {
            return Task.Run(() =>
            {
                _viewModel.IsUpdateAllEnabled = true;
            });
        }

        /// <summary>
        /// Recolours each row in the view model's four lists, copies each into a new list, and
        /// assigns that list to both the field and the view model. Rows in the All list are the
        /// same objects as the typed lists, so they are recoloured again there.
        /// </summary>
        public Task ChangeColorScheme(int colorScheme)
        {
            return Task.Run(() =>
            {
                List<SoftwareViewModel> appStoreList = new List<SoftwareViewModel>();
                foreach (var sw in _viewModel.AppStoreList)
                {
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        sw.SetProColors();
                    }
                    else
                    {
                        sw.SetFreeColors();
                    }
                    appStoreList.Add(sw);
                }

                _appStoreApps = appStoreList;
                _viewModel.AppStoreList = _appStoreApps;
                List<SoftwareViewModel> builtInList = new List<SoftwareViewModel>();
                foreach (var sw in _viewModel.BuiltInList)
                {
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        sw.SetProColors();
                    }
                    else
                    {
                        sw.SetFreeColors();
                    }
                    builtInList.Add(sw);
                }
                _builtInApps = builtInList;
                _viewModel.BuiltInList = _builtInApps;

                List<SoftwareViewModel> allList = new List<SoftwareViewModel>();
                foreach (var sw in _viewModel.AllSoftwareList)
                {
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        sw.SetProColors();
                    }
                    else
                    {
                        sw.SetFreeColors();
                    }
                    allList.Add(sw);
                }

                _allApps = allList;
                _viewModel.AllSoftwareList = _allApps;

                List<SoftwareViewModel> thirdPartyApps = new List<SoftwareViewModel>();
                foreach (var sw in _viewModel.ThirdPartyList)
                {
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        sw.SetProColors();
                    }
                    else
                    {
                        sw.SetFreeColors();
                    }
                    thirdPartyApps.Add(sw);
                }

                _thirdPartyApps = thirdPartyApps;
                _viewModel.ThirdPartyList = _thirdPartyApps;

                // The page colours are switched after all rows are done.
                if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                {
                    _viewModel.SetProColors();
                }
                else
                {
                    _viewModel.SetFreeColors();
                }
            });
        }
    }

}

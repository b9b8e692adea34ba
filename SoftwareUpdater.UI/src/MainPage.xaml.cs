/*
 * Main window page that switches between the software, updates, history and settings panels. It
 * keeps a MainViewModel in step with scan results, user registration and paid-license events. The
 * constructor subscribes to dispatcher and software-manager events, hands the page to the view
 * initializer, binds the view model and starts a background wait for command-line tools
 * installation. Event handlers set reset events, and async void waiters block on those events
 * inside Task.Run before updating the view model and the visible panel. Every handler uses the one
 * shared view model, so it must exist before events arrive.
 */
using SoftwareUpdater.BLL.Telemetry;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.UI.ViewModels;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.Views;
using Xamarin.Forms;
using Command = System.Windows.Input.ICommand;

namespace SoftwareUpdater.UI
{
    public partial class MainPage : ContentPage, IView

    {
        private readonly IViewInitializer _viewInitializer;
        private ITranslations _translations;
        private IEventDispatcher _eventsDispatcher;
        private MainViewModel _viewModel;
        private ISoftwareManager _softwareManager;
        private IRepository _repository;
        /// <summary>
        /// Opened in the default browser by OnFeedback.
        /// </summary>
        private const string FEEDBACK_URL = "https://www.research.net/r/SHRZC9Q?FreePaid=%5bFreePaid_value?Custom=Free";

        /// <summary>
        /// Manual reset: once the tools installation signals, the event stays set, so any later
        /// wait returns at once.
        /// </summary>
        private ManualResetEvent _toolsInstallationCompleted = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: each Set releases one WaitOne and then clears itself. A Set with no waiter
        /// stays pending until the next wait, so each purchase, and through _waitRegister each
        /// registration, is handled once.
        /// </summary>
        private AutoResetEvent _waitPaid = new AutoResetEvent(false);
        private AutoResetEvent _waitRegister = new AutoResetEvent(false);

        public MainPage(IViewInitializer viewInitializer, ITranslations translations,
            IEventDispatcher eventDispatcher, ISoftwareManager softwareManager, IRepository repository)
        {
            InitializeComponent();

            _viewInitializer = viewInitializer;
            _translations = translations;
            _eventsDispatcher = eventDispatcher;
            _softwareManager = softwareManager;
            _repository = repository;

            // Subscribing here, before InitView, means events raised during initialization already
            // reach these handlers. The lambdas dereference _viewModel, which only CreateViewModel
            // assigns.
            _eventsDispatcher.OnHistoryEnabled += () => { _viewModel.IsHistoryEnabled = true; };
            _eventsDispatcher.OnSoftwareUpdated += OnSoftwareUpdated;
            _eventsDispatcher.OnCommandLineToolsInstallationsCompleted +=
                () => { _toolsInstallationCompleted.Set(); };
            _softwareManager.OnScanCompleted += OnSoftwareScanCompleted;
            _eventsDispatcher.OnUserLicense += OnUserGotPaidLicence;
            _eventsDispatcher.OnUserInfo += OnUserRetrievedInfo;

            _viewInitializer.InitView(this, _eventsDispatcher);

            // _viewModel is assigned only by CreateViewModel, so the binding uses whatever
            // instance exists once InitView returns.
            this.BindingContext = _viewModel;

            // Not awaited: the constructor returns at once and the wait carries on in the
            // background.
            WaitToolsInstallationCompleted();

            // Records a UI-opened telemetry event with fixed app, state, command and type
            // properties.
            MixPanelEventTracker.Instance.TrackEvent(Event.Names.UiOpen, new Dictionary<string, string> { { "App", "Swu Mac" }, { "State", "Active" }, { "Command", "UI Opened" }, { "Type", "BETA" } });
        }

        public void CreateViewModel()
        {
            // These defaults give the free-version look; the Pro title and the stored color scheme
            // are applied afterwards and override them.
            _viewModel = new MainViewModel()
            {
                IsHistoryEnabled = false,
                HeaderBackgroundColor = Color.FromHex("#263238"),
                MySoftwareIcon = "software_icon_white.png",
                UpdatesIcon = "updates_icon.png",
                HistoryIcon = "history_icon.png",

                BodyColor = Color.Black,
                MySoftwareColor = Color.White,
                UpdatesColor = Color.FromHex("#B3BDC1"),
                HistoryColor = Color.FromHex("#B3BDC1"),

                SoftwareMenuBackColor = Color.FromHex("#263238"),
                UpdatesMenuBackColor = Color.FromHex("#485356"),
                HistoryMenuBackColor = Color.FromHex("#485356"),

                MySoftwareBarColor = Color.FromHex("#485356"),
                UpdatesBarColor = Color.FromHex("#485356"),
                HistoryBarColor = Color.FromHex("#485356"),

                DalrotiaTextColor = Color.Gray,
                SWUTextColor = Color.FromHex("#B3BDC1"),
                UserImage = "User.png",

                LeftMenuSize = 0,
                IsButtonUserVisible = true,
                SoftwareUpdaterTitle = "Software Updater Beta",
            };

            // Pro status changes only the title, user button and name. Colors follow the
            // separately stored scheme, so a Pro user can still get free colors.
            if (_repository?.AppData?.IsProVersion == true)
            {
                UpdateToPro();
            }

            // Any stored scheme value other than Pro falls back to the free colors.
            if (_repository.AppData.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                _viewModel.SetProColors();
            }
            else
            {
                _viewModel.SetFreeColors();
            }
        }

        public void TranslateViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdatesText = _translations.Updates;
                _viewModel.MySoftwareText = _translations.MySoftware;
                _viewModel.HistoryText = _translations.History;
                _viewModel.FeedbackText = _translations.Feedback;
                _viewModel.ButtonRegisterText = _translations.Register;
                _viewModel.ButtonUserText = _translations.GetPro;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Without a last scan result the counts stay 0 and the count
        /// display is hidden. For example, a scan of 40 apps with 3 outdated gives SoftwareCount 40
        /// and UpdatesCount 3.
        /// </summary>
        public Task UpdateViewModelAsync()
        {
            return Task.Run(() =>
            {
                int appCount = 0;
                int updatesCount = 0;
                bool showscanresults = false;
                ScanResult scanResult = _softwareManager.GetLastScanResult();
                if (scanResult != null)
                {
                    appCount = scanResult.ApplicationsCount;
                    updatesCount = scanResult.OutdatedSoftware.Count;
                    showscanresults = true;
                }

                _viewModel.ShowScanResultCount = showscanresults;
                _viewModel.SoftwareCount = appCount;
                _viewModel.UpdatesCount = updatesCount;
                _viewModel.IsHistoryEnabled = _eventsDispatcher.IsHistoryEnabled;

                // A registered user's first name replaces the Register label and switches the
                // avatar image.
                string firstName = _repository?.AppData?.UserInfo?.payload?.data?.Attributes?.first_name;
                if (firstName != null)
                {
                    _viewModel.ButtonRegisterText = firstName;
                    _viewModel.UserImage = "username_registered.png";
                }

                // Compares to false, so missing AppData (null) hides the Get Pro button just as a
                // Pro license does.
                _viewModel.IsButtonUserVisible = _repository?.AppData?.IsProVersion == false;
            });
        }

        public Task UpdateTranslationAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fire-and-forget: blocks a pool thread until the tools event is set, then the code after
        /// await reveals the left menu and the My Software panel.
        /// </summary>
        private async void WaitToolsInstallationCompleted()
        {
            await Task.Run(() => { return _toolsInstallationCompleted.WaitOne(); });
            viewInstallations.IsVisible = false;
            // The left menu starts at width 0 in CreateViewModel, so it stays hidden until tools
            // installation completes; 140 opens it.
            _viewModel.LeftMenuSize = 140;
            OnSoftwareTapped(null, null);
        }

        /// <summary>
        /// Only free users start a purchase; for Pro users the click does nothing.
        /// </summary>
        private void OnButtonUserClicked(object sender, EventArgs e)
        {
            if (_repository.AppData.IsProVersion == false)
            {
                WaitPaymentDone();
                _eventsDispatcher.NotifyGetProVersion();
            }
        }

        private void OnButtonRegisterClicked(object sender, EventArgs e)
        {
            _eventsDispatcher.NotifyRegisterUser();
            // Started after the request. An OnUserInfo that arrives first leaves _waitRegister
            // set, so this wait still returns.
            WaitRegistered();
        }

        /// <summary>
        /// Resumes after OnUserRetrievedInfo has stored the user info. It hides Get Pro if the
        /// license is already paid and shows the first name when one is present.
        /// </summary>
        private async void WaitRegistered()
        {
           await Task.Run(() => { return _waitRegister.WaitOne(); });
           var firstName = _repository.AppData?.UserInfo?.payload?.data?.Attributes?.first_name;

           if (_repository?.AppData?.IsProVersion == true) _viewModel.IsButtonUserVisible = false;
            if (firstName != null)
            {
                _viewModel.UserImage = "username_registered.png";
                _viewModel.ButtonRegisterText = firstName;
            }
        }

        /// <summary>
        /// Resumes after OnUserGotPaidLicence. It always hides the Get Pro button and shows the
        /// name if it is known. It then reopens the left menu and leaves only the My Software panel
        /// visible.
        /// </summary>
        private async void WaitPaymentDone()
        {
            await Task.Run(() => { return _waitPaid.WaitOne(); });

            _viewModel.IsButtonUserVisible = false;
            var firstName = _repository.AppData?.UserInfo?.payload?.data?.Attributes?.first_name;
            if (firstName != null)
            {
                _viewModel.UserImage = "username_registered.png";
                _viewModel.ButtonRegisterText = firstName;
            }
            
            _viewModel.LeftMenuSize = 140;
            HideAllViews();
            OnSoftwareTapped(this, null);
        }

        /// <summary>
        /// Stores the info before signalling, so WaitRegistered reads the new name once it wakes.
        /// </summary>
        private void OnUserRetrievedInfo(DradeZo.UserInfo info)
        {
            _repository.AppData.UserInfo = info;
            _waitRegister.Set();
        }

        /// <summary>
        /// Marks the app as Pro before signalling, so waiters see the new state.
        /// </summary>
        private void OnUserGotPaidLicence(UserLicense userLicense)
        {
            _repository.AppData.IsProVersion = true;
            _waitPaid.Set();
        }

        public void OnSettings(object sender, EventArgs e)
        {
            viewUpdates.IsVisible = false;
            viewSoftware.IsVisible = false;
            viewHistory.IsVisible = false;
            viewSettings.IsVisible = true;
        }

        public void OnFeedback(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(FEEDBACK_URL));
        }

        /// <summary>
        /// Passes whether the Pro scheme is active so the view model can style the tab. With no
        /// AppData the comparison is false and free styling is used.
        /// </summary>
        public void OnSoftwareTapped(object sender, EventArgs e)
        {
            _viewModel.SelectMySoftware(_repository.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme);
            
            viewUpdates.IsVisible = false;
            viewSoftware.IsVisible = true;
            viewHistory.IsVisible = false;
            viewSettings.IsVisible = false;
        }

        public void OnUpdatesTapped(object sender, EventArgs e)
        {
            // Same scheme test as OnSoftwareTapped, selecting the Updates tab.
            _viewModel.SelectUpdates(_repository.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme);

            viewUpdates.IsVisible = true;
            viewSoftware.IsVisible = false;
            viewHistory.IsVisible = false;
            viewSettings.IsVisible = false;
        }

        public void OnHistoryTapped(object sender, EventArgs e)
        {
            // Same scheme test as OnSoftwareTapped, selecting the History tab.
            _viewModel.SelectHistory(_repository.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme);

            viewUpdates.IsVisible = false;
            viewSoftware.IsVisible = false;
            viewHistory.IsVisible = true;
            viewSettings.IsVisible = false;
        }

        /// <summary>
        /// Unlike the tab handlers, this also hides the installation and Get Pro panels; callers
        /// then show a single panel.
        /// </summary>
        private void HideAllViews()
        {
            viewInstallations.IsVisible = false;
            viewUpdates.IsVisible = false;
            viewSoftware.IsVisible = false;
            viewHistory.IsVisible = false;
            viewSettings.IsVisible = false;
            viewGetProVersion.IsVisible = false;
        }

        /// <summary>
        /// Each finished update lowers the badge by one; for example, 3 outdated becomes 1 after
        /// two updates. The next scan resets the count through OnSoftwareScanCompleted.
        /// </summary>
        private void OnSoftwareUpdated(Software obj)
        {
            _viewModel.UpdatesCount -= 1;
        }

        /// <summary>
        /// Replaces the counts with the finished scan's totals rather than adjusting them.
        /// </summary>
        private void OnSoftwareScanCompleted()
        {
            ScanResult scanResult = _softwareManager.GetLastScanResult();
            _viewModel.SoftwareCount = scanResult.ApplicationsCount;
            _viewModel.UpdatesCount = scanResult.OutdatedSoftware.Count;
            _viewModel.ShowScanResultCount = true;
        }

        /// <summary>
        /// Called from CreateViewModel without being awaited. Sets the Pro title and hides the Get
        /// Pro button.
        /// </summary>
        public Task UpdateToPro()
        {
           return Task.Run(() =>
           {
               _viewModel.SoftwareUpdaterTitle = "Software Updater Pro Beta";
               _viewModel.IsButtonUserVisible = false;

               string firstName = _repository.AppData?.UserInfo?.payload?.data?.Attributes?.first_name;
               // Here an empty first name is treated like a missing one, and the default label
               // stays.
               if (firstName != null && firstName.Length > 0)
               {
                   _viewModel.UserImage = "username_registered.png";
                   _viewModel.ButtonRegisterText = firstName;
               }
           });
        }

        /// <summary>
        /// Any value other than Pro, unknown ones included, selects the free colors.
        /// </summary>
        public Task ChangeColorScheme(int colorScheme)
        {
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
            });
        }
    }
}

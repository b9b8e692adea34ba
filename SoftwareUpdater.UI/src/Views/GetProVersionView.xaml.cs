/*
 * Runs the pro-upgrade flow from a stack layout. The dispatcher's get-pro and register events
 * start background tasks that get a payment, registration or dashboard URL from the licensing
 * service and open it in the default browser. OnUserTokenReceived and
 * OnUserTokenReceivedAfterRegistration are passed to the licensing service as callbacks for
 * tokens. They fetch the user license and user info, store them in the repository's AppData and
 * raise dispatcher notifications. A timer swaps the stored refresh token for new tokens on a
 * schedule and feeds them through the same handler.
 */
namespace SoftwareUpdater.UI.Views
{
    using System;
    using System.Threading.Tasks;

    using DradeZo;
    using DradeZo.Internal;

    using SoftwareUpdater.Models;
    using SoftwareUpdater.Models.Entities;
    using SoftwareUpdater.Models.Enums;
    using SoftwareUpdater.Models.Interfaces;
    using SoftwareUpdater.UI.Services;
    using SoftwareUpdater.UI.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Code behind class for the get pro version view.
    /// This is a separate instance of a view that will not participate
    /// in the regular refresh cycle of other controls
    /// </summary>
    public partial class GetProVersionView : StackLayout, IView
    {
        /// <summary>
        /// Assigned by CreateViewModel, which runs inside InitView during construction, and null
        /// until then.
        /// </summary>
        private GetProVersionViewModel _viewModel;
        private readonly ISoftwareUpdaterLogger _logger;
        private readonly IViewInitializer _viewInitializer;
        private readonly ITranslations _translations;
        private readonly IEventDispatcher _eventsDispatcher;
        private readonly ILicensing _licensing;
        private readonly IRepository _repository;

        /// <summary>
        /// The timer used to periodically refresh the user license
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Timer period in milliseconds: 2,400,000 ms is 40 minutes between license refreshes.
        /// </summary>
        private const uint TIMER_INTERVAL_PERIODIC = 2400000;
        /// <summary>
        /// Delay in milliseconds before the first refresh, so the first one runs about a second
        /// after construction.
        /// </summary>
        private const uint TIMER_START_DELAY = 1000;

        private const string AUTHORIZED_URL = "https://accounts.example/en/dashboard/home";

        /// <summary>
        /// Empty default constructor for design purpose
        /// </summary>
        public GetProVersionView() : this(
            ServiceLocator.GetInstance<ISoftwareUpdaterLogger>(), ServiceLocator.ViewInitializer, ServiceLocator.Translations, ServiceLocator.EventDispatcher, ServiceLocator.GetInstance<ILicensing>(), ServiceLocator.GetInstance<IRepository>()) {

        }

        /// <summary>
        /// The primary constructor used in all other cases
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="viewInitializer">The ViewInitializer</param>
        /// <param name="translations">The translations</param>
        /// <param name="eventDispatcher">The event dispatcher</param>
        public GetProVersionView(ISoftwareUpdaterLogger logger, IViewInitializer viewInitializer, ITranslations translations, IEventDispatcher eventDispatcher, ILicensing licensing, IRepository repository)
        {
            this.InitializeComponent();
            this._logger = logger;
            this._viewInitializer = viewInitializer;
            this._translations = translations;
            this._eventsDispatcher = eventDispatcher;
            this._licensing = licensing;
            this._repository = repository;
            eventDispatcher.OnGetProVersion += this.GetProVersion;
            eventDispatcher.OnRegisterUser += this.RegisterUser;
            // InitView calls CreateViewModel and TranslateViewModel, then UpdateViewModel, which
            // awaits UpdateViewModelAsync and UpdateTranslationAsync. It also registers for
            // language, license and color-scheme events.
            this._viewInitializer.InitView(this, this._eventsDispatcher);

            // Must come after InitView, because before it _viewModel is still null.
            this.BindingContext = this._viewModel;

            // Callbacks run on a thread-pool thread, first after TIMER_START_DELAY and then every
            // TIMER_INTERVAL_PERIODIC. The timer is held in a field so it is not collected while
            // the view lives.
            this._timer = new System.Threading.Timer(this.HandleTimerCallback, null, TIMER_START_DELAY, TIMER_INTERVAL_PERIODIC);
        }

        public void CreateViewModel()
        {
            this._viewModel = new GetProVersionViewModel();
        }

        /// <summary>
        /// No-op IView members, though ViewInitializer still awaits the two async ones during
        /// InitView and after language changes.
        /// </summary>
        public void TranslateViewModel()
        {
        }

        public Task UpdateViewModelAsync()
        {
            return Task.CompletedTask;
        }

        public Task UpdateTranslationAsync()
        {
            return Task.CompletedTask;
        }

        private void RegisterUser()
        {
            // Runs on a pool thread and returns at once, and any exception inside is logged rather
            // than passed to the event raiser.
            Task.Run(
                async () =>
                {
                    try
                    {
                        // A stored first name marks a known user. Their refresh token is exchanged
                        // for a new access token, which opens a dashboard login URL instead of
                        // registering again.
                        if (this._repository?.AppData?.UserInfo?.payload?.data?.Attributes.first_name != null)
                        {
                            var refreshToken = await _licensing.UpdateToken(_repository.AppData.UserInfo.refresh_token);
                            Device.OpenUri(new Uri(await _licensing.GetDashboardLoginUrlAsync(refreshToken.access_token)));
                        }
                        else
                        {
                            // The callback gets the tokens after registration, and the returned
                            // URL is opened in the browser only when it is not null.
                            var url = await this._licensing.RegisterUser(OnUserTokenReceivedAfterRegistration);

                            if (url != null)
                            {
                                this._logger.Debug("URL received = {0}", url);
                                Device.OpenUri(new Uri(url));
                            }

                            if (_repository.AppData.IsProVersion)
                            {
                                this._viewInitializer.UpdateViewModel();
                            }
                        }

                     
                    }
                    catch (Exception e)
                    {
                        _logger.Exception(e);
                    }
                    
                });
        }

        private void GetProVersion()
        {

            Task.Run(
                 async () =>
                 {
                     try
                     {
                         // MessageText is set from a pool thread, so any binding update happens off the
                         // UI thread.
                         this._viewModel.MessageText ="Please wait, we are contacting our servers to get the payment url!";
                         // OnUserTokenReceived is the callback for the tokens after payment, and
                         // the refresh token passed is null when no user info is stored yet.
                         var authUrl = await this._licensing.GetPaymentUrlAndRegisterForUserTokenReceived(OnUserTokenReceived, _repository.AppData.UserInfo?.refresh_token);
                         this._logger.Info("Opening payment Url in default browser: " + authUrl);
                         Device.OpenUri(new Uri(authUrl));
                         this._viewModel.MessageText = "We have opened a page in your default browser. Please register and make the payment.";
                     }
                     catch (Exception e)
                     {
                         this._logger.Exception(e);
                     }

                 }
                );
        }


        private void HandleTimerCallback(object state)
        {
            this.RefreshLicense();
        }

        private async void UpdateRefreshToken(RefreshToken token)
        {
                // The caller does not wait for this. The new access and refresh tokens go through
                // the same handler used after payment.
                await Task.Run(
                    () =>
                    {
                        this.OnUserTokenReceived(token.access_token, token.refresh_token);
                    });
        }

        private void RefreshLicense()
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        // Both guards return quietly, so the timer does nothing until one of the
                        // token handlers has stored a license with a refresh token.
                        if (this._repository.AppData.UserLicense == null)
                        {
                            this._logger.Debug("License is NULL");
                            return;
                        }

                        if (this._repository.AppData.UserLicense.RefreshToken == null)
                        {
                            this._logger.Debug("License token is null");
                            return;
                        }

                        // A null result from UpdateToken leaves the stored license untouched.
                        var refreshToken = await _licensing.UpdateToken(this._repository.AppData.UserLicense.RefreshToken);
                        if (refreshToken != null)
                        {
                            this.UpdateRefreshToken(refreshToken);
                        }
                    }
                    catch (Exception e)
                    {
                        this._logger.Exception(e);
                    }
                });
        }


        /// <summary>
        /// Fetches user info first, and if it is null nothing is stored or raised. The license is
        /// then fetched with the same token. NotifyUserGotPaidLicense fires only when that license
        /// is not null, while NotifyRetrievedUser fires whenever user info was found.
        /// </summary>
        private async void OnUserTokenReceivedAfterRegistration(string userToken, string refreshToken)
        {
            this._logger.Info("User token received");
            var userInfo = await this._licensing.GetUserInfoAsync(userToken);

            if (userInfo != null)
            {
                // The refresh token is copied onto both the user info and the license so
                // RegisterUser and RefreshLicense can each find it later.
                userInfo.refresh_token = refreshToken;   
                this._logger.Info("User info = " + userInfo);
                this._repository.AppData.UserInfo = userInfo;

                var userLicense = await this._licensing.GetUserLicenseAsync(userToken);

                if (userLicense != null)
                {
                    _logger.Info("User license = " + userLicense);
                    userLicense.RefreshToken = refreshToken;
                    this._repository.AppData.UserLicense = userLicense;
                    this._repository.AppData.UserLicense.RefreshToken = userInfo.refresh_token;
                    this._eventsDispatcher.NotifyUserGotPaidLicense(userLicense);
                }

                _eventsDispatcher.NotifyRetrievedUser(userInfo);
            }
        }

        /// <summary>
        /// Works in the reverse order from the registration handler: the license comes first, and
        /// user info is fetched only when a license was found. The paid-license notification fires
        /// even if user info is null, and a null license only sets a message.
        /// </summary>
        private async void OnUserTokenReceived(string userToken, string refreshToken)
        {
            this._logger.Info("User token received");

            var userLicense = await this._licensing.GetUserLicenseAsync(userToken);

            if (userLicense != null)
            {
                this._logger.Info("User license = " + userLicense);
                userLicense.RefreshToken = refreshToken;
                this._repository.AppData.UserLicense = userLicense;

               var userInfo = await this._licensing.GetUserInfoAsync(userToken);

                if (userInfo != null)
                {
                    userInfo.refresh_token = refreshToken;
                    this._logger.Info("User info = " + userInfo);
                    this._repository.AppData.UserInfo = userInfo;
                    this._repository.AppData.UserLicense.RefreshToken = userInfo.refresh_token;

                }

                this._eventsDispatcher.NotifyUserGotPaidLicense(userLicense);
            }
            else
            {
                this._viewModel.MessageText = "User license is null";
            }
        }

        private void OnBackendNotification(BackendNotification notification)
        {
            this._logger.Debug("Backend notification received: " + notification.Content);
        }

        /// <summary>
        /// Called when a pro version license is received
        /// </summary>
        public Task UpdateToPro()
        {
            return Task.CompletedTask;
        }

        public Task ChangeColorScheme(int colorScheme)
        {
            // Runs on a pool thread, and any value other than ProColorScheme selects the free
            // colors.
            return Task.Run(() => 
            {
                if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                {
                    this._viewModel.SetProColors();
                }
                else
                {
                    this._viewModel.SetFreeColors();
                }
            });
        }
    }
}

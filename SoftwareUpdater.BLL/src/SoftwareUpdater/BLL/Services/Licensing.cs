/*
 * Wraps a licensing client library behind ILicensing. It builds one LicensingManager per instance,
 * pointed at the endpoints given by two environment variables or else at the acceptance URLs.
 * Every call is forwarded with the fixed app credentials and service name. The login and payment
 * methods return a URL and hand over a callback for user tokens; the other methods read user,
 * license and token data for a given user token.
 */
using System;
using System.Threading.Tasks;
using DradeZo;
using DradeZo.Internal;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class Licensing : ILicensing
    {
        /// <summary>
        /// These values are passed with every registration and token refresh; AppService also
        /// selects which license GetUserLicenseAsync reads.
        /// </summary>
        private const string ClientId = "<client-id>";
        private const string Secret = "<client-secret>";
        private const string AppId = "<app-id>";
        private const string AppService = "updater";

        private const string AccConnectApiUrl = "https://api.acc.licensing.example";
        private const string AccConnectApiWebSocketUrl = "wss://api.acc.licensing.example";
        private const string ProductionConnectApiUrl = "https://api.licensing.example";
        private const string ProductionConnectApiWebSocketUrl = "wss://api.licensing.example";

        private ISoftwareUpdaterLogger _logger;
        private LicensingManager _licensingManager;

        public Licensing(ISoftwareUpdaterLogger logger)
        {
            _logger = logger;
            // The settings DALROTIA_API_URL and DALROTIA_WEBSOCKET_URL point at another backend.
            _licensingManager = new LicensingManager(Environment.GetEnvironmentVariable("DALROTIA_API_URL") ?? AccConnectApiUrl,
                                                     Environment.GetEnvironmentVariable("DALROTIA_WEBSOCKET_URL") ?? AccConnectApiWebSocketUrl);
            // Library log lines go to the app logger at Info level.
            _licensingManager.OnLog += (log) => _logger.Info(log);
            _logger.Info($"Licensig manager created. ApiUrl = {_licensingManager.ApiUrl}, WebSocket Url = {_licensingManager.WebSocketUrl}");
        }

        /// <summary>
        /// Works like RegisterUser, but also passes refresh_token and returns the payment URL
        /// instead of a login URL.
        /// </summary>
        public async Task<string> GetPaymentUrlAndRegisterForUserTokenReceived(Action<string, string> onUserTokenReceived, string refresh_token)
        {
            return await _licensingManager.GetPaymentUrlAndRegisterForBackendNotifications(ClientId, Secret, AppId, AppService, OnBackendNotification, onUserTokenReceived, refresh_token);
        }

        public async Task<string> RegisterUser(Action<string,string> onUserTokenReceived)
        {
            return await _licensingManager.GetLoginUrlAndRegisterUser(ClientId, Secret, AppId, AppService, OnBackendNotification, onUserTokenReceived);
        }

        public async Task<UserInfo> GetUserInfoAsync(string userToken)
        {
            return await _licensingManager.LicensingProxy.GetUserInfo(userToken);
        }

        public async Task<string> GetDashboardLoginUrlAsync(string userToken)
        {
            return await _licensingManager.LicensingProxy.GetDashboardUrls(userToken);
        }

        /// <summary>
        /// The license is built only from the first item of the returned payload's data, and a null
        /// response gives null.
        /// </summary>
        public async Task<UserLicense> GetUserLicenseAsync(string userToken)
        {
            var panel = await _licensingManager.LicensingProxy.GetLicenseInfo(userToken, AppService);

            if (panel != null)
            {
                return new UserLicense
                {
                    ExpirationDate = panel.Payload.Data[0].Attributes.ExpirationDate,
                    SubscriptionType = panel.Payload.Data[0].Attributes.SubscriptionType,
                    IsExpired = panel.Payload.Data[0].Attributes.Expired,
                    RenewalLink = panel.Payload.Data[0].Attributes.RenewalLink
                };
            }
            return null;
        }
        /// <summary>
        /// Exchanges a refresh token for a new one, using the client id and secret.
        /// </summary>
        public async Task<RefreshToken> UpdateToken(string refreshToken)
        {
            return await _licensingManager.LicensingProxy.RefreshPermanentToken(ClientId, Secret, refreshToken);
        }

        /// <summary>
        /// This is passed as the backend-notification handler by both URL methods, and its body
        /// ignores the notification.
        /// </summary>
        private void OnBackendNotification(string notification)
        {
        }
    }
}

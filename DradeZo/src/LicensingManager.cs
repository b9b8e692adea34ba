using DradeZo.Internal;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ninja.WebSockets;
using System.Net.WebSockets;

namespace DradeZo
{
    /// <summary>
    /// Runs the anonymous registration sequence against the backend and forwards websocket
    /// notifications to caller callbacks.
    /// </summary>
    public class LicensingManager
    {
        public event Action<string> OnLog;
        public DalrotiaConnectApiProxy LicensingProxy { get; }
        public RefreshToken AnonymousToken { get; private set; }
        public string ApiUrl { get; }
        public string WebSocketUrl { get; }
        /// <summary>
        /// Both callbacks are overwritten on every Get call, so only the most recent caller's
        /// handlers receive notifications.
        /// </summary>
        Action<string> _onBackendNotification;
        Action<string,string> _onUserTokenReceived;
        public LicensingManager(string apiUrl, string webSocketUrl)
        {
            ApiUrl = apiUrl;
            WebSocketUrl = webSocketUrl;
            LicensingProxy = new DalrotiaConnectApiProxy(apiUrl, webSocketUrl);
        }

        /// <summary>
        /// (1) Creates a temporary and an anonymous token
        /// (2) Creates an anonymous user
        /// (3) Creates an anonymous device
        /// (4) Creates an App instance for that anonymous device
        /// (5) Creates a payment url
        /// (6) Opens a backend websocket
        /// (7) Sends a ping request through that websocket
        /// (8) Registers backend notifications
        /// (9) When a user token notification is received and it contains a refresh token inside (user was logged in with sso or refreshed a permanent token),
        ///     The above action is being invoked with parameters (userToken, refreshToken)
        /// </summary>
        public Task<string> GetPaymentUrlAndRegisterForBackendNotifications(string clientId,
                                                                             string secret,
                                                                             string appId,
                                                                             string appService,
                                                                             Action<string> onBackendNotification,
                                                                             Action<string, string> onUserTokenReceived,
                                                                             string refresh_token)
        {
            // Runs on the thread pool. Any exception faults the returned task, because this method
            // has no catch.
            return Task.Run(async () => {

                _onBackendNotification = onBackendNotification;
                _onUserTokenReceived = onUserTokenReceived;

                OAuthToken tempToken;
                // With no refresh token, a fresh temporary token is fetched. Otherwise the
                // refreshed permanent token is used for every later step.
                if (refresh_token == null)
                {
                    Log("Getting temporary token...");
                    tempToken = await LicensingProxy.GetTemporaryTokenAsync(clientId, secret);
                }
                else
                {
                    Log("Getting temporary token out of given refresh token");
                    var temporary_token = await LicensingProxy.RefreshPermanentToken(clientId, secret, refresh_token);
                    tempToken = temporary_token;
                }

                Log("Creating anonymous User...");
                // User and device are created with the temporary token, before the anonymous token
                // exists.
                await LicensingProxy.CreateAnoymousUserAsync(tempToken.access_token);

                Log("Creating Anonymous Device...");
                DeviceRegistrationResponse device = await LicensingProxy.CreateAnonymousDeviceAsync(tempToken.access_token);
                Log("Device created. Id = " + device.data.id);

                Log("Getting anonymous token...");
                // On the refresh path the refreshed token is cast to RefreshToken. That cast
                // throws InvalidCastException unless RefreshPermanentToken returned a RefreshToken
                // instance.
                if (refresh_token == null)
                    this.AnonymousToken = await LicensingProxy.GetAnonymousTokenAsync(tempToken.access_token, clientId);
                else
                    this.AnonymousToken = (DradeZo.Internal.RefreshToken)tempToken;

                Log($"Creating App instance... DeviceId = {device.data.id}, AppId = {appId}");
                // From here on, every call uses AnonymousToken, so it must be assigned above
                // first.
                await LicensingProxy.CreateAppInstanceAsync(AnonymousToken.access_token, device.data.id, appId);

                Log("Getting payment urls...");
                PaymentUrlResponse paymentUrlsResp = await LicensingProxy.GetPaymentUrlsAsync(AnonymousToken.access_token, device.data.id, appService);

                Log("Opening backend websocket and sending ping request...");
                await LicensingProxy.OpenBackendWebSocketAndSendPing(AnonymousToken.access_token);

                Log("Registering to Backend Notifications through backend websocket...");
                // Registration happens after the socket is opened and pinged.
                LicensingProxy.RegisterToBackendNotifications(OnBackendNotification);

                // Only the first payment URL is returned. An empty list gives string.Empty, and a
                // null data list throws.
                if (paymentUrlsResp.data.Count > 0)
                {
                    return paymentUrlsResp.data[0].attributes.url;
                }
                return string.Empty;
            });
        }

        /// <summary>
        /// (1) Creates a temporary and an anonymous token
        /// (2) Creates an anonymous user
        /// (3) Creates an anonymous device
        /// (4) Creates an App instance for that anonymous device
        /// (5) Opens a backend websocket
        /// (6) Sends a ping request through that websocket
        /// (7) Registers backend notifications
        /// (8) Returns the login url of the anonymous token
        /// (9) When a user token notification is received and it contains a refresh token inside (user was logged in with sso or refreshed a permanent token),
        ///     The above action is being invoked with parameters (userToken, refreshToken)
        /// </summary>
        public Task<string> GetLoginUrlAndRegisterUser(string clientId,
                                                       string secret,
                                                       string appId,
                                                       string appService,
                                                       Action<string> onBackendNotification,
                                                       Action<string, string> onUserTokenReceived)
        {
            return Task.Run(async () => {

                // Every failure is logged and turned into a null result instead of a faulted task.
                try
                {
                    _onBackendNotification = onBackendNotification;
                    _onUserTokenReceived = onUserTokenReceived;

                    Log("Getting temporary token...");
                    OAuthToken tempToken = await LicensingProxy.GetTemporaryTokenAsync(clientId, secret);

                    Log("Creating anonymous User...");
                    await LicensingProxy.CreateAnoymousUserAsync(tempToken.access_token);

                    Log("Creating Anonymous Device...");
                    DeviceRegistrationResponse device = await LicensingProxy.CreateAnonymousDeviceAsync(tempToken.access_token);
                    Log("Device created. Id = " + device.data.id);

                    Log("Getting anonymous token...");
                    AnonymousToken = await LicensingProxy.GetAnonymousTokenAsync(tempToken.access_token, clientId);

                    Log($"Creating App instance... DeviceId = {device.data.id}, AppId = {appId}");
                    await LicensingProxy.CreateAppInstanceAsync(AnonymousToken.access_token, device.data.id, appId);

                    Log("Opening backend websocket and sending ping request...");
                    await LicensingProxy.OpenBackendWebSocketAndSendPing(AnonymousToken.access_token);

                    Log("Registering to Backend Notifications through backend websocket...");
                    LicensingProxy.RegisterToBackendNotifications(OnBackendNotification);

                    // Null when the anonymous token response carries no login_url.
                    return AnonymousToken.login_url;
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }
                return null;
            });
        }

        /// <summary>
        /// Every notification goes to the raw callback first. The user token callback fires only
        /// when the payload holds a refresh token.
        /// </summary>
        void OnBackendNotification(string backEndNotification)
        {
            // Throws NullReferenceException if the caller passed a null onBackendNotification.
            _onBackendNotification.Invoke(backEndNotification);
            var userToken = TryToDeserializeAsUserTokenResp(backEndNotification);
            if (userToken != null && userToken.payload?.refresh_token != null)
            {
                _onUserTokenReceived(userToken.payload.access_token, userToken.payload.refresh_token);
                // Not awaited, so the socket close runs on after this method returns.
                LicensingProxy.CloseConnectionWithBackendSocketAsync();
            }
        }

        /// <summary>
        /// Returns null for text that is not valid JSON for UserTokenResp, so other notification
        /// kinds are ignored here.
        /// </summary>
        UserTokenResp TryToDeserializeAsUserTokenResp(string backEndNotification)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<UserTokenResp>(backEndNotification);
            }
            catch
            { }
            return null;
        }

        void Log(string message)
        {
            OnLog?.Invoke($"{GetType().Name}: {message}");
        }
    }
}

/*
 * Drives Licensing, LicensingManager and the telemetry tracker against a Backend that each test
 * creates and that Dispose shuts down. A sign-in flow returns a URL. The test visits that URL
 * through Backend.Visit with a first_name query added, and the resulting tokens arrive through
 * OnUserToken, which completes a shared TaskCompletionSource that the test awaits with a timeout.
 * Those tokens then feed the user-info, refresh, dashboard and licence calls, so each of those
 * calls depends on the callback having fired first.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DradeZo;
using SoftwareUpdater.BLL.Services;
using SoftwareUpdater.BLL.Telemetry;
using Xunit;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Sign-in, payment and telemetry against the backend stand-in, through Licensing and
    /// LicensingManager.
    /// </summary>
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test has its own Backend, and
        /// its Url is the base that returned URLs are compared against.
        /// </summary>
        private readonly Backend _backend = new Backend();
        private readonly Licensing _licensing;
        /// <summary>
        /// Completes at most once, because TrySetResult ignores later calls: only the first (user
        /// token, refresh token) pair is kept, and repeated notifications do not throw.
        /// </summary>
        private readonly TaskCompletionSource<(string, string)> _userToken = new TaskCompletionSource<(string, string)>();

        public LicensingTests()
        {
            _licensing = new Licensing(TestEnvironment.Logger);
        }

        public void Dispose() => _backend.Dispose();

        private void OnUserToken(string userToken, string refreshToken) => _userToken.TrySetResult((userToken, refreshToken));

        [Fact]
        public async Task RegisterSignsInWithTheFirstNameAndOpensTheDashboard()
        {
            var loginUrl = await _licensing.RegisterUser(OnUserToken);
            Assert.StartsWith(_backend.Url + "/login", loginUrl);

            // Visiting the login URL without a first name only returns the form.
            Assert.Contains("First name", Backend.Visit(loginUrl));
            // A full second with no token shows that sign-in does not complete until a name is
            // submitted.
            Assert.False(_userToken.Task.Wait(1000));

            Backend.Visit(loginUrl + "&first_name=Ann");
            // WaitAsync caps the wait at 20 seconds, so a callback that never fires fails the test
            // instead of hanging it.
            var (userToken, refreshToken) = await _userToken.Task.WaitAsync(TimeSpan.FromSeconds(20));
            var userInfo = await _licensing.GetUserInfoAsync(userToken);
            Assert.Equal("Ann", userInfo.payload.data.Attributes.first_name);

            // The dashboard URL is built from the refreshed access token, not the first one, so
            // this checks that UpdateToken returns a token the backend accepts.
            var refreshed = await _licensing.UpdateToken(refreshToken);
            var dashboardUrl = await _licensing.GetDashboardLoginUrlAsync(refreshed.access_token);
            Assert.Contains("Ann", Backend.Visit(dashboardUrl));
        }

        [Fact]
        public async Task PaymentPageSignsInButTheLicenceIsRefused()
        {
            // A null refresh token starts the payment flow for a user who is not yet signed in.
            var paymentUrl = await _licensing.GetPaymentUrlAndRegisterForUserTokenReceived(OnUserToken, null);

            Assert.Contains("unpaid", Backend.Visit(paymentUrl + "&first_name=Bob"));
            var (userToken, refreshToken) = await _userToken.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // The payment page reports the user as unpaid, and GetUserLicenseAsync then returns
            // null instead of throwing.
            Assert.Null(await _licensing.GetUserLicenseAsync(userToken));

            // A signed-in user asks again with the refresh token: the refreshed token is used.
            var again = new TaskCompletionSource<string>();
            // A separate TaskCompletionSource is needed because _userToken already holds the first
            // sign-in and would ignore a second result.
            var secondUrl = await _licensing.GetPaymentUrlAndRegisterForUserTokenReceived((token, refresh) => again.TrySetResult(token), refreshToken);
            Backend.Visit(secondUrl + "&first_name=Bob");
            var secondToken = await again.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal("Bob", (await _licensing.GetUserInfoAsync(secondToken)).payload.data.Attributes.first_name);
            Assert.Null(await _licensing.GetUserLicenseAsync(secondToken));
        }

        [Fact]
        public async Task RefusedRequestsFailWithTheirStatusCodeAndNoCredentials()
        {
            var proxy = new DalrotiaConnectApiProxy(_backend.Url, _backend.Url);

            // Rejected credentials must surface as an Exception whose message names the status but
            // does not contain the Basic authorization header.
            var error = await Assert.ThrowsAsync<Exception>(() => proxy.GetTemporaryTokenAsync("<client-id>", "wrong"));
            Assert.Contains("Unauthorized", error.Message);
            Assert.DoesNotContain("Basic", error.Message);
            // A rejected refresh follows the same rule: the status is named, but neither the
            // refresh token nor a Basic header appears in the message.
            var refresh = await Assert.ThrowsAsync<Exception>(() => _licensing.UpdateToken("stale-refresh-token"));
            Assert.Contains("Unauthorized", refresh.Message);
            Assert.DoesNotContain("stale-refresh-token", refresh.Message);
            Assert.DoesNotContain("Basic", refresh.Message);
            // While a Backend created with a different secret is alive, RegisterUser returns null
            // instead of throwing.
            using (var wrongBackend = new Backend("another-secret"))
                Assert.Null(await new Licensing(TestEnvironment.Logger).RegisterUser(OnUserToken));
        }

        [Fact]
        public async Task NotificationsOutliveAnIdleSocketAndAnUnreachableBackend()
        {
            // Connections, Cut and Start on the relay let the test count the notification
            // connections and break them.
            using (var relay = new Relay(_backend.Url))
            {
                // Only the second URL goes through the relay, so cutting the relay affects
                // notifications while direct calls to the backend keep working.
                var manager = new LicensingManager(_backend.Url, relay.Url);
                var loginUrl = await manager.GetLoginUrlAndRegisterUser("<client-id>", "<client-secret>", "<app-id>", "updater", n => { }, OnUserToken);

                // Longer than a read waits: the idle socket stays the one connection.
                await Task.Delay(6000);
                Assert.Equal(1, relay.Connections);

                // After a cut and a restart the manager must reconnect by itself: the token from a
                // sign-in completed afterwards still has to arrive within 20 seconds.
                relay.Cut();
                await Task.Delay(1000);
                relay.Start();
                Backend.Visit(loginUrl + "&first_name=Ann");
                await _userToken.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
        }

        [Fact]
        public async Task NotificationWithoutRefreshTokenIsIgnored()
        {
            var manager = new LicensingManager(_backend.Url, _backend.Url);
            string notified = null;
            await manager.GetLoginUrlAndRegisterUser("<client-id>", "<client-secret>", "<app-id>", "updater", n => notified = n, OnUserToken);

            // OnBackendNotification is private, so reflection calls it directly with a payload
            // that has an access token but no refresh token.
            var onNotification = typeof(LicensingManager).GetMethod("OnBackendNotification", BindingFlags.NonPublic | BindingFlags.Instance);
            onNotification.Invoke(manager, new object[] { "{\"payload\":{\"access_token\":\"a\"}}" });

            // The raw notification callback still fires, but the user-token callback must not,
            // because the payload has no refresh token.
            Assert.NotNull(notified);
            Assert.False(_userToken.Task.IsCompleted);
        }

        [Fact]
        public void TelemetryEventsReachTrack()
        {
            MixPanelEventTracker.Instance.TrackEvent(Event.Names.UiOpen, new System.Collections.Generic.Dictionary<string, string> { { "App", "Swu Mac" } });

            // The event can reach the backend after TrackEvent returns, so WaitFor retries until
            // the /track page lists the event name.
            TestEnvironment.WaitFor(() => Backend.Visit(_backend.Url + "/track").Contains(Event.Names.UiOpen));
        }
    }
}

/*
 * Asynchronous licensing calls. Payment and registration take a callback that later receives two
 * token strings. The other calls take a user token and fetch the user info, a dashboard login
 * address, the license, or a refreshed token.
 */
using System;
using System.Threading.Tasks;
using DradeZo;
using DradeZo.Internal;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ILicensing
    {
        Task<string> GetPaymentUrlAndRegisterForUserTokenReceived(Action<string, string> onUserTokenReceived, string refresh_token);

        Task<string> RegisterUser(Action<string, string> onUserTokenReceived);

        Task<UserInfo> GetUserInfoAsync(string userToken);

        Task<string> GetDashboardLoginUrlAsync(string userToken);

        Task<UserLicense> GetUserLicenseAsync(string userToken);

        Task<RefreshToken> UpdateToken(string refreshToken);
    }
}

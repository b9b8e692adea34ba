/*
 * License data from ILicensing.GetUserLicenseAsync, kept in AppData; IsExpired is stored, not
 * computed from ExpirationDate.
 */
using System;

namespace SoftwareUpdater.Models.Entities
{
    public class UserLicense
    {
        public DateTime ExpirationDate { get; set; }

        public string SubscriptionType { get; set; }

        public bool IsExpired { get; set; }

        public string RenewalLink { get; set; }

        public string RefreshToken { get; set; }
    }
}

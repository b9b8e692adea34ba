/*
 * The contract EventDispatcher implements: each Notify method raises its matching event and passes
 * its argument on. The two read-only flags let a late subscriber learn that tools installation
 * finished or history was enabled without having seen the event. OnStatusUpdated carries the
 * status text, the last scan time already as a string, and whether everything is up to date.
 */
using System;
using DradeZo;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface IEventDispatcher
    {
        event Action OnCommandLineToolsInstallationsCompleted;
        event Action<Software> OnSoftwareUpdated;
        event Action<string, string, bool> OnStatusUpdated;
        event Action OnLanguageChanged;
        event Action<int> OnColorSchemeChanged;
        event Action OnHistoryEnabled;
        event Action OnGetProVersion;
        event Action OnRegisterUser;
        event Action<UserInfo> OnUserInfo;
        event Action<UserLicense> OnUserLicense;

        bool IsToolsInstallationCompleted { get; }

        bool IsHistoryEnabled { get; }

        void NotifyCommandLineToolsInstallationCompleted();

        void NotifySoftwareUpdated(Software software);

        void NotifyStatusUpdated(string statusText, string lastScanPerformed, bool isUpToDate);

        void NotifyLanguageChanged(LanguageCode languageCode);

        void NotifyColorSchemeChanged(int schemeId);

        void NotifyHistoryEnabled();

        void NotifyGetProVersion();

        void NotifyRegisterUser();

        void NotifyRetrievedUser(UserInfo userInfo);

        void NotifyUserGotPaidLicense(UserLicense userLicense);
    }
}

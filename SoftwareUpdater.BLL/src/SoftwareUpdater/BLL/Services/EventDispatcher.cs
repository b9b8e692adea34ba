/*
 * Relays notifications between parts of the program as plain C# events: each Notify method raises
 * its matching event, and nothing happens when no handler is subscribed. Two notifications also
 * set a flag that stays true for the object's lifetime, so a part created after the event can read
 * the flag instead of waiting. Language and colour changes first write the choice to the
 * repository's AppData, whose setters raise AppDataModified, and only then raise their event, so
 * handlers see the stored value.
 */
using System;
using DradeZo;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    /// <summary>
    /// Passes the program's events between the views and the services. The language and colour
    /// scheme choices are also saved in AppData.
    /// </summary>
    public class EventDispatcher : IEventDispatcher
    {
        #region Fields

        private readonly IRepository _repository;
        #endregion

        #region Events

        public event Action OnCommandLineToolsInstallationsCompleted;
        public event Action<Software> OnSoftwareUpdated;
        public event Action<string, string, bool> OnStatusUpdated;
        public event Action OnLanguageChanged;
        public event Action<int> OnColorSchemeChanged;
        public event Action OnHistoryEnabled;
        public event Action OnGetProVersion;
        public event Action OnRegisterUser;
        public event Action<UserInfo> OnUserInfo;
        public event Action<UserLicense> OnUserLicense;
        #endregion

        #region Constructors

        public EventDispatcher(IRepository repository)
        {
            _repository = repository;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Only NotifyCommandLineToolsInstallationCompleted sets this, and nothing resets it; the
        /// event itself fires on every call.
        /// </summary>
        public bool IsToolsInstallationCompleted { get; private set; }

        public bool IsHistoryEnabled { get; private set; }

        public void NotifyCommandLineToolsInstallationCompleted()
        {
            IsToolsInstallationCompleted = true;
            // The flag is set before the event, so a handler reading IsToolsInstallationCompleted
            // sees true.
            OnCommandLineToolsInstallationsCompleted?.Invoke();
        }

        public void NotifySoftwareUpdated(Software software)
        {
            OnSoftwareUpdated?.Invoke(software);
        }

        public void NotifyStatusUpdated(string statusText, string lastScanPerformed, bool isUpToDate)
        {
            OnStatusUpdated?.Invoke(statusText, lastScanPerformed, isUpToDate);
        }

        public void NotifyLanguageChanged(LanguageCode languageCode)
        {
            _repository.AppData.LanguageSelected = languageCode;
            OnLanguageChanged?.Invoke();
        }

        public void NotifyColorSchemeChanged(int schemeId)
        {
            _repository.AppData.ColorSchemeSelected = schemeId;
            // The id is passed on as given; nothing checks it against the ColorSchemeSelected
            // values.
            OnColorSchemeChanged?.Invoke(schemeId);
        }

        public void NotifyHistoryEnabled()
        {
            IsHistoryEnabled = true;
            OnHistoryEnabled?.Invoke();
        }

        public void NotifyGetProVersion()
        {
            OnGetProVersion?.Invoke();
        }

        public void NotifyRegisterUser()
        {
            OnRegisterUser?.Invoke();
        }

        public void NotifyRetrievedUser(UserInfo userInfo)
        {
            OnUserInfo?.Invoke(userInfo);
        }

        public void NotifyUserGotPaidLicense(UserLicense userLicense)
        {
            OnUserLicense?.Invoke(userLicense);
        }
        #endregion
    }
}

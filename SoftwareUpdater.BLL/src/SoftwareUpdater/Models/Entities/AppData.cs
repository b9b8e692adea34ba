/*
 * Each setter stores the field and then raises AppDataModified, even when the value is unchanged.
 * The event has no argument, so a listener learns that something changed but not what. The
 * nullable language, colour scheme and tools check time stay null until first set, which separates
 * "never chosen" from a default value.
 */
using System;
using DradeZo;
using SoftwareUpdater.Models.Enums;

namespace SoftwareUpdater.Models.Entities
{
    /// <summary>
    /// The program's saved choices and sign-in state. Setting any property raises
    /// AppDataModified, so the repository can write it out.
    /// </summary>
    public class AppData
    {
        /// <summary>
        /// It is raised after the field is stored, so a handler that reads the property sees the
        /// new value.
        /// </summary>
        public event Action AppDataModified;

        private LanguageCode? _languageSelected;
        private int? _colorSchemeSelected;
        private bool _isProVersion;
        private UserInfo _userInfo;
        private UserLicense _userLicense;
        private DateTime? _commandLineToolsCheck;

        public LanguageCode? LanguageSelected
        {
            get { return _languageSelected; }
            set { _languageSelected = value; AppDataModified?.Invoke(); }
        }

        public int? ColorSchemeSelected
        {
            get { return _colorSchemeSelected; }
            set { _colorSchemeSelected = value; AppDataModified?.Invoke(); }
        }

        public bool IsProVersion
        {
            get { return _isProVersion; }
            set { _isProVersion = value; AppDataModified?.Invoke(); }
        }

        public UserInfo UserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; AppDataModified?.Invoke(); }
        }

        public UserLicense UserLicense
        {
            get { return _userLicense; }
            set { _userLicense = value; AppDataModified?.Invoke(); }
        }

        public DateTime? CommandLineToolsCheck
        {
            get { return _commandLineToolsCheck; }
            set { _commandLineToolsCheck = value; AppDataModified?.Invoke(); }
        }
    }
}

/*
 * A translation provider gives one read-only string for each interface text, all in the language
 * held by LanguageCode. Because this is an interface, adding a text means adding a member here and
 * a value in every implementation, and a missing one stops the build. The texts cannot be assigned
 * through this interface, so changing what they say is the implementation's job.
 */
using SoftwareUpdater.Models.Enums;

namespace SoftwareUpdater.Models.Interfaces
{
    /// <summary>
    /// The interface texts in the selected language; each property name is its translation key.
    /// </summary>
    public interface ITranslations
    {
        /// <summary>
        /// This is the only settable member, so a caller can switch language on the same object.
        /// Whether the texts then follow is up to the implementation.
        /// </summary>
        LanguageCode LanguageCode { get; set; }

        string About { get; }
        string All { get; }
        string ApplicationTypeAppStore { get; }
        string ApplicationTypeAppleBuiltIn { get; }
        string ApplicationTypeThirdParty { get; }
        string Continue { get; }
        string CurrentVersion { get; }
        string Days { get; }
        string Downloading { get; }
        string Drivers { get; }
        string ErrorOccurred { get; }
        string Feedback { get; }
        string History { get; }
        string InstalledVersion { get; }
        string InstallionError { get; }
        string InstallionPhraseCheckingConfiguration { get; }
        string InstallionPhraseRequestPassword { get; }
        string InstallionPhraseCommandLineTools { get; }
        string InstallionPhraseComponents { get; }
        string InstallionPhraseConfigurationInProgress { get; }
        string InstallionPhraseCompleting { get; }
        string Installed { get; }
        string Installing { get; }
        /// <summary>
        /// There are three separate texts for how long ago the last scan ran, one for each unit;
        /// the caller picks the unit.
        /// </summary>
        string LastScanPerformedHours { get; }
        string LastScanPerformedMinutes { get; }
        string LastScanPerformedSeconds { get; }
        string Loading { get; }
        string MySoftware { get; }
        string MonitoredSoftware { get; }
        string NewVersion { get; }
        string LastVersion { get; }
        string Product { get; }
        string Publisher { get; }
        string Recommended { get; }
        string Register { get; }
        string RestartRequired { get; }
        string RunningInstaller { get; }
        string RunInstallerRequired { get; }
        string Scan { get; }
        string ScanningSoftware { get; }
        string Search { get; }
        string SelectLanguage { get; }
        string Settings { get; }
        string Software { get; }
        string SoftwareStatusOutdated { get; }
        string SoftwareStatusUpToDate { get; }
        string Today { get; }
        string Update { get; }
        string UpdateFailed { get; }
        string Updates { get; }
        string Updated { get; }
        string Updating { get; }
        string UpdateAll { get; }
        string UpdateAvailable { get; }
        string UpToDate { get; }
        string Version { get; }
        string Yesterday { get; }
        string UserPassword { get; }
        string UserPasswordError { get; }
        string VersionUpdated { get; }
        string Website { get; }
        string GetPro { get; }
        /// <summary>
        /// These are the labels for the colour scheme choice, whose stored value is AppData's int
        /// ColorSchemeSelected.
        /// </summary>
        string LightScheme { get; }
        string DarkScheme { get; }
        string ColorScheme { get; }
    }
}

using SoftwareUpdater.Models.Enums;

namespace SoftwareUpdater.Models.Entities
{
    public class Software
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string NewVersion { get; set; }

        public string Path { get; set; }

        public string LogoUrl { get; set; }

        public string Info { get; set; }

        public string SignatureInfo { get; set; }

        public string Vendor { get; set; }

        public SoftwareType SoftwareType { get; set; }

        /// <summary>
        /// Starts true; the updaters set it false for what they find outdated.
        /// </summary>
        public bool IsUpToDate { get; set; } = true;

        public string MasId { get; set; }

        public string BuiltInPackageName { get; set; }

        public bool IsUpdateRecommended { get; set; }

        public bool IsRestartRequired { get; set; }

        public int UpdatesRetryCount { get; set; }

        public SoftwareUpdateStatus UpdateStatus { get; set; }

        public bool IsUpdateInstalled { get; set; }

        public bool IsRunInstallerRequired { get; set; }

        public string InstallerPath { get; set; }

        /// <summary>
        /// The cask token of the app's name: lower case, spaces turned into "-".
        /// </summary>
        public string GetBrewCaskName()
        {
            return (Name ?? string.Empty).ToLowerInvariant().Replace(' ', '-');
        }
    }
}

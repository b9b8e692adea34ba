/*
 * The outcome of one update attempt; the App Store and Apple updaters set only IsUpdated or Error.
 */
namespace SoftwareUpdater.Models.Entities
{
    public class SoftwareUpdatesResult
    {
        public bool IsUpdated { get; set; }

        public bool IsUpdateCancelled { get; set; }

        public string Error { get; set; }

        public bool RunInstallerRequired { get; set; }

        public string InstallerPath { get; set; }
    }
}

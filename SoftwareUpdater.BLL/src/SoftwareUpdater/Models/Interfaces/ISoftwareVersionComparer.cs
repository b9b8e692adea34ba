/*
 * Compares two version strings; the out parameter also returns lastVersion normalized.
 */
namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareVersionComparer
    {
        bool IsCurrentVersionOutdated(string currentVersion, string lastVersion, out string lastVersionNormalized);
    }
}

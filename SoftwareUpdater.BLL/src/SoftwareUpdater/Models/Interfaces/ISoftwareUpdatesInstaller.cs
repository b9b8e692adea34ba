/*
 * Updates one Software with a result, or all of them with none reported.
 */
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareUpdatesInstaller
    {
        SoftwareUpdatesResult UpdateSoftware(Software software);

        void UpdateAllSoftware();
    }
}

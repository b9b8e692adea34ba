/*
 * Implements ISoftwareUpdatesInstaller without touching any software: each update blocks the
 * calling thread for five seconds and then reports success, and bulk update throws
 * NotSupportedException.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareUpdatesInstallerMocked : ISoftwareUpdatesInstaller
    {
        public void UpdateAllSoftware()
        {
            throw new System.NotSupportedException();
        }

        public SoftwareUpdatesResult UpdateSoftware(Software software)
        {
            System.Threading.Thread.Sleep(5000);

            return new SoftwareUpdatesResult { IsUpdated = true };
        }
    }
}

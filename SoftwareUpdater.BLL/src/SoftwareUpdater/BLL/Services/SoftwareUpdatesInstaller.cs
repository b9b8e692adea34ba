/*
 * Routes an update request to the updater that matches the program's SoftwareType and returns that
 * updater's result.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareUpdatesInstaller : ISoftwareUpdatesInstaller
    {
        private readonly ISoftwareUpdaterLogger _logger;
        private readonly IAppStoreSoftwareUpdater _appStoreUpdater;
        private readonly IBuiltInSoftwareUpdater _builtInUpdater;
        private readonly IThirdPartySoftwareUpdater _thirdPartyUpdater;

        public SoftwareUpdatesInstaller(ISoftwareUpdaterLogger logger, IAppStoreSoftwareUpdater appStoreUpdater, IBuiltInSoftwareUpdater builtInUpdater, IThirdPartySoftwareUpdater thirdPartyUpdater)
        {
            _logger = logger;
            _appStoreUpdater = appStoreUpdater;
            _builtInUpdater = builtInUpdater;
            _thirdPartyUpdater = thirdPartyUpdater;
        }

        /// <summary>
        /// Types outside the three handled ones, such as None, get null rather than a result, so
        /// callers must check for it.
        /// </summary>
        public SoftwareUpdatesResult UpdateSoftware(Software software)
        {
            switch (software.SoftwareType)
            {
                case SoftwareType.AppStoreSoftware:
                    return _appStoreUpdater.UpdateSoftware(software);
                case SoftwareType.BuiltInSoftware:
                    return _builtInUpdater.UpdateSoftware(software);
                case SoftwareType.ThirdPartySoftware:
                    return _thirdPartyUpdater.UpdateSoftware(software);
            }
            return null;
        }

        /// <summary>
        /// Bulk update is not offered, so callers update one Software at a time through
        /// UpdateSoftware.
        /// </summary>
        public void UpdateAllSoftware()
        {
            throw new System.NotSupportedException();
        }

    } 
}

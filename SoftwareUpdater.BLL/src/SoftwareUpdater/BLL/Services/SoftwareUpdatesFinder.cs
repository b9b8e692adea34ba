/*
 * Decides which installed programs are outdated. It lets the App Store, built-in and third-party
 * updaters each check the list, then collects the entries whose IsUpToDate is false.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareUpdatesFinder : ISoftwareUpdatesFinder
    {
        private IAppStoreSoftwareUpdater _appStoreUpdater;
        private IBuiltInSoftwareUpdater _builtInUpdater;
        private IThirdPartySoftwareUpdater _thirdPartyUpdater;

        public SoftwareUpdatesFinder(IAppStoreSoftwareUpdater appStoreUpdater, IBuiltInSoftwareUpdater builtInUpdater, IThirdPartySoftwareUpdater thirdPartyUpdater)
        {
            _appStoreUpdater = appStoreUpdater;
            _builtInUpdater = builtInUpdater;
            _thirdPartyUpdater = thirdPartyUpdater;
        }

        public void CategorizeSoftware(List<Software> installedSoftware)
        {


        }

        /// <summary>
        /// The three updater calls matter for their effect on the entries, since nothing they
        /// return is used. The result lists built-in entries first, then App Store, then
        /// third-party, each in input order; entries of type None never appear.
        /// </summary>
        public List<Software> FindOutdatedSoftware(List<Software> installedSoftware)
        {
            _appStoreUpdater.FindOutdateAppStoreSoftware(installedSoftware);

            _builtInUpdater.FindOutdateBuiltInSoftware(installedSoftware);

            _thirdPartyUpdater.FindOutdatedSoftware(installedSoftware);

            var thirdPartyOutdated = installedSoftware.FindAll(sw => !sw.IsUpToDate && sw.SoftwareType == SoftwareType.ThirdPartySoftware);
            var builtinOutdated = installedSoftware.FindAll(sw => !sw.IsUpToDate && sw.SoftwareType == SoftwareType.BuiltInSoftware);
            var appOutdated = installedSoftware.FindAll(sw => !sw.IsUpToDate && sw.SoftwareType == SoftwareType.AppStoreSoftware);

            List<Software> result = new List<Software>();
            result.AddRange(builtinOutdated);
            result.AddRange(appOutdated);
            result.AddRange(thirdPartyOutdated);

            return result;
        }
    }
}

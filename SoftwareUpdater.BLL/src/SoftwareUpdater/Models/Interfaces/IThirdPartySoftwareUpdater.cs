/*
 * The same find-then-update contract as the App Store and built-in updaters, for third-party
 * software.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface IThirdPartySoftwareUpdater
    {
        void FindOutdatedSoftware(List<Software> installedSoftware);

        SoftwareUpdatesResult UpdateSoftware(Software software);
    }
}

/*
 * Marks outdated App Store entries of a given list in place, then updates them one at a time.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface IAppStoreSoftwareUpdater
    {
        void FindOutdateAppStoreSoftware(List<Software> installedSoftware);

        SoftwareUpdatesResult UpdateSoftware(Software software);
    }
}

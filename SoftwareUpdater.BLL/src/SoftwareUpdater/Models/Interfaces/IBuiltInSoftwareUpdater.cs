/*
 * The same two-step contract for Apple's built-in updates, whose find step may append entries.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface IBuiltInSoftwareUpdater
    {
        void FindOutdateBuiltInSoftware(List<Software> installedSoftware);

        SoftwareUpdatesResult UpdateSoftware(Software software);
    }
}

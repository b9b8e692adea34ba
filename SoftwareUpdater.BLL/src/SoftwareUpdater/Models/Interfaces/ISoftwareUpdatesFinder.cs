/*
 * CategorizeSoftware works on the given list in place, while FindOutdatedSoftware returns its
 * outdated entries as a list.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareUpdatesFinder
    {
        void CategorizeSoftware(List<Software> installedSoftware);

        List<Software> FindOutdatedSoftware(List<Software> installedSoftware);
    }
}

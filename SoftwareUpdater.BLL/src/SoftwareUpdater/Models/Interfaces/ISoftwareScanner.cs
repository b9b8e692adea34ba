/*
 * Produces the list of installed Software that the update finders then mark.
 */
using System.Collections.Generic;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareScanner
    {
        List<Software> Scan();
    }
}

/*
 * Lists of these are stored and read back whole through IRepository's history methods, keeping
 * both versions, the type and the update time.
 */
using System;
using SoftwareUpdater.Models.Enums;

namespace SoftwareUpdater.Models.Entities
{
    /// <summary>
    /// One entry of the update history.
    /// </summary>
    public class SoftwareUpdated
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string NewVersion { get; set; }

        public string LogoUrl { get; set; }

        public SoftwareType SoftwareType { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

/*
 * One scan's outcome; its lists, count and time are set separately, and nothing keeps them
 * consistent.
 */
using System;
using System.Collections.Generic;

namespace SoftwareUpdater.Models.Entities
{
    public class ScanResult
    {
        public DateTime? LastScanPerformed { get; set; }

        public List<Software> SoftwareInstalled { get; set; }

        public List<Software> OutdatedSoftware { get; set; }

        public int ApplicationsCount { get; set; }
    }
}

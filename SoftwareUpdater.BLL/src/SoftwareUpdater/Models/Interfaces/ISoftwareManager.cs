/*
 * The scanning and updating front end: ScanAsync returns a ScanResult, updates run one Software at
 * a time, and RunSoftwareInstaller takes an update result's InstallerPath.
 */
using System;
using System.Threading.Tasks;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareManager
    {
        event Action OnScanCompleted;

        ScanResult GetLastScanResult();

        Task<ScanResult> ScanAsync();

        void StoreScanResultAsync(ScanResult scanResult);

        Task<SoftwareUpdatesResult> UpdateSoftwareAsync(Software software);

        bool RunSoftwareInstaller(string installerPath);
    }
}

/*
 * The program's stored state: AppData is one live object, while scan results and update history
 * are read synchronously and written asynchronously as whole values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface IRepository
    {
        AppData AppData { get; }

        ScanResult GetLastScanResult();

        Task StoreScanResultAsync(ScanResult data);

        List<SoftwareUpdated> GetSoftwareUpdatedHistory();

        Task StoreSoftwareUpdatedHistoryAsync(List<SoftwareUpdated> softwareUpdated);
    }
}

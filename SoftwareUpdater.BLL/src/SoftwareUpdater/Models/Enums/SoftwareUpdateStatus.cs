/*
 * The stages of one update, from None through the installer step to the outcome, paired with
 * RunInstallerRequired in results.
 */
namespace SoftwareUpdater.Models.Enums
{
    public enum SoftwareUpdateStatus
    {
        None = 0,
        Updating,
        Updated,
        UpdatedRunninInstallerRequired,
        InstallerRunning,
        UpdatedCanceled,
        UpdatedError
    }
}

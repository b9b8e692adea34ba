namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareVersionComparer
    {
        bool isCurrentVersionOudated(string currentVersion, string lastVersion, out string lastVersionNormalized);
    }
}

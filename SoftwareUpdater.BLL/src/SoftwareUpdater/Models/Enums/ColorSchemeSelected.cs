/*
 * The named colour schemes; AppData stores the choice as a plain int.
 */
namespace SoftwareUpdater.Models.Enums
{
    public enum ColorSchemeSelected
    {
        FreeColorScheme = 0,
        ProColorScheme = 1
    }
}

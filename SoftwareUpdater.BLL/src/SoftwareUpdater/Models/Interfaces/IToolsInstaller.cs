/*
 * Checks for and installs the command line tools that the updaters run, such as mas; the brew and
 * mas installs log under the session passed in.
 */
namespace SoftwareUpdater.Models.Interfaces
{
    public interface IToolsInstaller
    {
        bool IsBrewInstalled();

        bool IsMasInstalled();

        bool IsCommandLineToolsInstalled();

        bool IsUserPasswordRequired();

        void InstallBrew(string logSession, bool isBrewInstalled);

        void InstallMas(string logSession);

        void InstallCommandLineTools();

        void ForceBrewCask(string logSession);

        void DisableElevation();
    }
}

/*
 * Xamarin.Forms application root. It registers a process-wide logger for unhandled exceptions and
 * logs startup. It then builds the main page from services taken from the service locator.
 */
using System;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.Models.Interfaces;
using Xamarin.Forms;

namespace SoftwareUpdater.UI
{
    public class App : Application
    {

        public App()
        {
            // Subscribed first, so that any later exception nobody catches is logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ISoftwareUpdaterLogger logger = ServiceLocator.SoftwareUpdaterLogger;
            logger.Info("*************************     Software Updater starting...     *************************");
            try
            {
                MainPage = new MainPage(ServiceLocator.ViewInitializer, ServiceLocator.Translations,
                    ServiceLocator.EventDispatcher, ServiceLocator.SoftwareManager, ServiceLocator.Repository);
            }
            catch (Exception e)
            {
                logger.Exception(e);
                // After logging, the exception goes on to the caller, so a failed page build is
                // not swallowed.
                throw;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ServiceLocator.SoftwareUpdaterLogger.Error("Unhandled Exception causes the applicaton to fail: " + e.ExceptionObject);
        }
    }
}

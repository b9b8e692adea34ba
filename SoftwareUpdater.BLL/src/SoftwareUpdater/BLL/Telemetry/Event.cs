/*
 * Telemetry event names, kept as compile-time string constants.
 */
namespace SoftwareUpdater.BLL.Telemetry
{
    public static class Event
    {
        public static class Names
        {
            public const string UiOpen = "Swu UI Open";
        }
    }
}

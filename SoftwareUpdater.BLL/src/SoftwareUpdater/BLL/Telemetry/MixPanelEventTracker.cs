using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SoftwareUpdater.BLL.Telemetry
{
    /// <summary>
    /// Sends the program's usage events to the analytics service's /track, whose address is the
    /// setting SOFTWAREUPDATER_TELEMETRY_URL. Events are sent without waiting, and a failure never
    /// reaches the caller.
    /// </summary>
    public class MixPanelEventTracker
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public static MixPanelEventTracker Instance { get; } = new MixPanelEventTracker();

        public void TrackEvent(string name, Dictionary<string, string> properties)
        {
            var serviceUrl = Environment.GetEnvironmentVariable("SOFTWAREUPDATER_TELEMETRY_URL");
            if (string.IsNullOrEmpty(serviceUrl))
                return;

            var body = JsonConvert.SerializeObject(new[] { new { @event = name, properties } });

            Task.Run(async () =>
            {
                try
                {
                    var content = new StringContent(body, Encoding.UTF8, "application/json");
                    await _httpClient.PostAsync(serviceUrl.TrimEnd('/') + "/track", content);
                }
                catch (Exception)
                {
                    // Telemetry is best effort.
                }
            });
        }
    }
}

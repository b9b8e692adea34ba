using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Starts the backend stand-in (stubs/DalrotiaConnect) on a free port of 127.0.0.1 with the
    /// client id and secret that Licensing holds, and points the program's settings at it.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        private readonly Process _process;

        public string Url { get; }

        public Backend(string clientSecret = "<client-secret>")
        {
            Url = "http://127.0.0.1:" + TestEnvironment.FreePort();

            // The stand-in is built beside the tests, under the same configuration.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "DalrotiaConnect", "bin", configuration, "net10.0", "DalrotiaConnect.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var argument in new[] { dll, "--urls", Url, "--ClientId", "<client-id>", "--ClientSecret", clientSecret })
                start.ArgumentList.Add(argument);
            _process = Process.Start(start);
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on"))
            {
            }
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

            Environment.SetEnvironmentVariable("DALROTIA_API_URL", Url);
            Environment.SetEnvironmentVariable("DALROTIA_WEBSOCKET_URL", Url.Replace("http:", "ws:"));
            Environment.SetEnvironmentVariable("SOFTWAREUPDATER_TELEMETRY_URL", Url);
        }

        /// <summary>
        /// What a person's browser does: visits a page the program opened.
        /// </summary>
        public static string Visit(string url)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync(url).Result;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}

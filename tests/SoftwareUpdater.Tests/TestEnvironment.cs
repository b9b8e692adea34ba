using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SoftwareUpdater.BLL.Services;
using SoftwareUpdater.Models.Interfaces;
using Xunit;

// The tests share the working directory, /Applications and the stand-ins' state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// What the tests set up themselves: a fresh working directory (the program keeps its
    /// Repository and Scripts folders there), stubs/bin first on PATH, and the sample apps.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly ISoftwareUpdaterLogger Logger = new SoftwareUpdaterLogger();

        public static string RepositoryRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "SoftwareUpdater.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// A new empty working directory holding a Scripts folder.
        /// </summary>
        public static string NewWorkingDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "SoftwareUpdaterTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Scripts"));
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Puts stubs/bin first on PATH and lays the sample apps into /Applications again.
        /// </summary>
        public static void InstallSamples()
        {
            var bin = Path.Combine(RepositoryRoot, "stubs", "bin");
            var path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(bin + ":"))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);

            Environment.SetEnvironmentVariable("OPEN_LOG", Path.Combine(Path.GetTempPath(), "SoftwareUpdaterTests", "open.log"));
            Run(Path.Combine(RepositoryRoot, "stubs", "install-samples"));
        }

        public static string Run(string command, string arguments = "")
        {
            var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 20000, int pollMs = 50)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("Condition not met in time");
                Thread.Sleep(pollMs);
            }
        }
    }
}

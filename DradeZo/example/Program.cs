using System;
using System.Threading.Tasks;
using DradeZo;

namespace DradeZo.Example
{
    /// <summary>
    /// Registers an anonymous user against a backend, prints the login URL, then asks for the
    /// licence. Usage: DradeZoExample &lt;backend url&gt; &lt;client id&gt; &lt;client secret&gt;
    /// </summary>
    static class Program
    {
        static async Task Main(string[] args)
        {
            string apiUrl = args[0];
            var manager = new LicensingManager(apiUrl, apiUrl);
            manager.OnLog += Console.WriteLine;

            var loginUrl = await manager.GetLoginUrlAndRegisterUser(args[1], args[2], "<app-id>", "updater",
                notification => Console.WriteLine("Backend notification: " + notification),
                (userToken, refreshToken) => Console.WriteLine("User token received"));
            Console.WriteLine("Login URL: " + loginUrl);
            if (loginUrl == null)
                return;

            var licenseInfo = await new AcpLicensingProxy(new Uri(apiUrl), manager.AnonymousToken.access_token).GetLicenseInfo();
            Console.WriteLine(licenseInfo == null ? "The licence was refused." : "Licence status: " + licenseInfo.StatusCode);
        }
    }
}

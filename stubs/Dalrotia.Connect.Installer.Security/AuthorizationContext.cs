// Stand-in for Dalrotia.Connect.Installer.Security, the maker's wrapper around macOS's
// administrator prompt (not to be had here). It refuses, as when the person cancels the prompt:
// nothing runs elevated, and each request is only logged.
using System;

namespace Dalrotia.Connect.Installer.Security
{
    public interface IAuthorizationContext
    {
        bool IsElevated { get; }

        void StartElevatedProcess(string path, string[] arguments);

        void Cancel();
    }

    public class AuthorizationContext : IAuthorizationContext
    {
        public static IAuthorizationContext Instance { get; } = new AuthorizationContext();

        public bool IsElevated => false;

        public void StartElevatedProcess(string path, string[] arguments)
        {
            Console.Error.WriteLine($"Administrator prompt refused: {path} {string.Join(" ", arguments ?? new string[0])}");
        }

        public void Cancel()
        {
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Runs a method of this assembly in a load context of its own, where the program's static
    /// state (ServiceLocator, Xamarin.Forms) starts anew, as in a new process.
    /// </summary>
    public static class Fresh
    {
        public static void Run<T>(string method)
        {
            var context = new FreshContext();
            var type = context.LoadFromAssemblyPath(typeof(T).Assembly.Location).GetType(typeof(T).FullName);
            try
            {
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}

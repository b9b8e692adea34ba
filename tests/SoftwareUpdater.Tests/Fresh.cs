using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;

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
            // Off the test's synchronization context, as the program runs: the runner would
            // otherwise wait for the program's async void methods, some of which wait for good.
            var testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(testContext);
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

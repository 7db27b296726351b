/*
 * Returns a real service controller on Windows and, on other platforms, a stub that reports no
 * support and does not use the name.
 */
using System.Runtime.InteropServices;

namespace TextSearch.Console
{
    class ServiceControllerFactory : IServiceControllerFactory
    {
        public IServiceController GetServiceController(string serviceName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new WindowsServiceController(serviceName);

            return new LinuxServiceController();
        }
    }
}

/*
 * Placeholder controller for non-Windows platforms: the actions do nothing and text queries return
 * empty strings. IsSupported reports false and GetServiceControllerStatus throws
 * PlatformNotSupportedException, so callers check IsSupported before reading the status.
 */
using System;
using System.ServiceProcess;

namespace TextSearch.Console
{
    class LinuxServiceController : IServiceController
    {
        public void Dispose()
        {
        }

        public void Start()
        {
        }

        public void Start(string[] args)
        {
            
        }

        public void Stop()
        {
        }

        public void WaitForStatus(ServiceControllerStatus status)
        {
            
        }

        public string GetStatus()
        {
            return string.Empty;
        }

        public string GetServiceVersion()
        {
            return string.Empty;
        }

        public ServiceControllerStatus GetServiceControllerStatus()
        {
            throw new PlatformNotSupportedException();
        }

        public bool IsSupported()
        {
            return false;
        }
    }
}

/*
 * Controls a named Windows service through ServiceController. The service is looked up once,
 * case-insensitively, at construction. When it is not installed, Start and WaitForStatus do
 * nothing, GetStatus reports "not installed" and the raw status reads as Stopped.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace TextSearch.Console
{
    class WindowsServiceController : IServiceController
    {
        private readonly ServiceController _service;

        public WindowsServiceController(string serviceName)
        {
            // null when the service is not installed
            _service = ServiceController.GetServices().FirstOrDefault(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        public string GetStatus()
        {
            if (_service == null) return "not installed";

            switch (_service.Status)
            {
                case ServiceControllerStatus.Running:
                    return "running";
                case ServiceControllerStatus.Stopped:
                    return "stopped";
                case ServiceControllerStatus.Paused:
                    return "paused";
                case ServiceControllerStatus.StopPending:
                    return "stopping";
                case ServiceControllerStatus.StartPending:
                    return "starting";
                default:
                    // Covers the remaining transitional states, such as pause pending or continue
                    // pending.
                    return "status changing";
            }
        }

        public string GetServiceVersion()
        {
            return string.Empty;
        }

        public ServiceControllerStatus GetServiceControllerStatus()
        {
            // A missing service reads as Stopped, so the stop command reports it as already
            // stopped.
            return _service?.Status ?? ServiceControllerStatus.Stopped;
        }

        public bool IsSupported()
        {
            // Rechecks the platform, though the factory creates this class only on Windows.
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public void Dispose()
        {
            _service?.Dispose();
        }

        public void Start()
        {
            _service?.Start();
        }

        public void Start(string[] args)
        {
            _service?.Start(args);
        }

        public void Stop()
        {
            // Requires an installed service; the stop command calls it only after a status other
            // than Stopped, which a missing service never reports.
            _service.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus status)
        {
            _service?.WaitForStatus(status);
        }
    }
}

/*
 * Abstracts control of an operating-system service so command handlers can start, stop, query and
 * wait on it on any platform.
 */
using System;
using System.ServiceProcess;

namespace TextSearch.Console
{
    interface IServiceController : IDisposable
    {
        void Start();
        void Start(string[] args);
        void Stop();
        void WaitForStatus(ServiceControllerStatus status);
        string GetStatus();
        string GetServiceVersion();
        ServiceControllerStatus GetServiceControllerStatus();
        bool IsSupported();
    }
}

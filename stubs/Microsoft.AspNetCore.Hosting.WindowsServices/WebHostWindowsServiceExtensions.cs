// Plain stand-in for Microsoft.AspNetCore.Hosting.WindowsServices (not served here): instead of the
// Windows service host it runs the web host until it is stopped.
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}

/*
 * Supplies an IServiceController for a service looked up by name.
 */
namespace TextSearch.Console
{
    interface IServiceControllerFactory
    {
        IServiceController GetServiceController(string serviceName);
    }
}

/*
 * Registers Hangfire with SQLite job storage in the server data folder, plus a background job
 * server whose jobs are created from the application's service container.
 */
using System.IO;
using Hangfire;
using Hangfire.SQLite;
using Microsoft.Extensions.DependencyInjection;
using Pilot.Connection.Settings;
using TextSearch.Server;

namespace TextSearch.Console
{
    internal static class HangfireSeverExtensions
    {
        public static IServiceCollection AddHangfireWithConfiguration(this IServiceCollection services)
        {
            // Builds an interim provider only to read the data folder, so
            // ITextSearchDirectoryProvider must already be registered before this extension runs.
            var provider = services.BuildServiceProvider();
            var directoryProvider = provider.GetService<ITextSearchDirectoryProvider>();
            var sqlitePath = Path.Combine(directoryProvider.GetServerDirectory(), "hangfire.tsdb");
            // Schema preparation is enabled only when hangfire.tsdb does not exist yet, and that
            // check is made once, at registration.
            services.AddHangfire(configuration => configuration
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_170)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseSQLiteStorage("Data Source=" + sqlitePath + ";", new SQLiteStorageOptions
                {
                    PrepareSchemaIfNecessary = !File.Exists(sqlitePath)
                })
            );
            services.AddHangfireServer((serviceProvider, options) =>
            {
                options.Activator = new ContainerJobActivator(serviceProvider);
            });

            return services;
        }
    }
}

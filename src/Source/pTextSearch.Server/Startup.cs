/*
 * Configures the web host. Services register settings, the per-OS directory provider, the text
 * search service, Hangfire and MVC controllers. The pipeline starts the text search service and
 * exposes the Hangfire dashboard.
 */
using System;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Pilot.Connection.Settings;
using TextSearch.Console.DirectoryProvider;

namespace TextSearch.Console
{
    public class Startup : StartupBase
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public override void ConfigureServices(IServiceCollection services)
        {
            services.Configure<TextSearch.Server.AppSettings>(Configuration.GetSection(nameof(TextSearch.Server.AppSettings)));
            
            var factory = new DirectoryProviderFactory();
            var httpPort = Configuration.GetValue<int>("Dashboard:HttpPort");
            
            // The dashboard port doubles as the provider's base number, and being transient, each
            // resolution creates a new provider. This must come before
            // AddHangfireWithConfiguration, which resolves it.
            services.AddTransient<TextSearch.Server.ITextSearchDirectoryProvider>(s => factory.CreateDirectoryProvider(httpPort));
            services.AddTextSearchService();
            services.AddHangfireWithConfiguration();
            services.AddRouting();
            services.AddControllers();
        }

        public override void Configure(IApplicationBuilder app)
        {
            // The dashboard is served under /status; MapHangfireDashboard also maps it at
            // Hangfire's default path.
            app.UseHangfireDashboard("/status");
            app.UseTextSearchService();
            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHangfireDashboard();
            });
        }
    }
}

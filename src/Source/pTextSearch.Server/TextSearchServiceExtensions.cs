/*
 * Registers the search index, job queue tracker, job runner and TextSearchService as singletons,
 * and starts that service while the request pipeline is built.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TextSearch.Process.Index;
using TextSearch.Server.Abstractions;
using TextSearch.Server.HangfireCustomization;

namespace TextSearch.Console
{
    static class TextSearchServiceExtensions
    {
        public static IServiceCollection AddTextSearchService(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            
            services.AddSingleton<ISearchIndex, SearchIndex>();
            
            // The tracker is created once, here at registration, rather than by the container.
            var jobsQueueTracker = JobQueueTrackerFactory.GetInstance("SearchIndex jobs");
            services.AddSingleton<IJobsQueueTracker>(jobsQueueTracker);
            
            services.AddSingleton<TextSearchService>();
            services.AddSingleton<ISearchIndexJobRunner, SearchIndexJobRunner>();
            return services;
        }

        public static IApplicationBuilder UseTextSearchService(this IApplicationBuilder app)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            
            // Resolving from the root provider constructs the singleton and its dependencies on
            // first use; Start runs once for each call of this extension.
            var textSearch = app.ApplicationServices.GetService<TextSearchService>();
            textSearch.Start();

            return app;
        }
    }
}

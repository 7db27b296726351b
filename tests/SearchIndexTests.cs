/*
 * Tests the search index and its Hangfire job wiring. The first test builds the services from
 * AddTextSearchService. It checks that a job replaces a document by id, that the queue tracker
 * counts a job as done whether it succeeds or throws, and that a ContainerJobActivator scope
 * disposes what it resolved. The second test reopens an index in a loop while adds and searches
 * run on another thread, and checks that no document is lost.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Hangfire;
using Lucene.Net.QueryParsers.Classic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using TextSearch.Console;
using TextSearch.Process.Index;
using TextSearch.Server;
using TextSearch.Server.Abstractions;
using Xunit;

namespace pTextSearch.Tests
{
    public class SearchIndexTests
    {
        [Fact]
        public void JobReplacesDocumentByIdAndIsDoneEvenWhenItFails()
        {
            var services = new ServiceCollection().AddOptions().Configure<AppSettings>(s => { }).AddTextSearchService().BuildServiceProvider();
            var index = services.GetService<ISearchIndex>();
            var job = services.GetService<ISearchIndexJobRunner>();
            var tracker = services.GetService<IJobsQueueTracker>();
            index.Open(Path.Combine(Directory.CreateTempSubdirectory().FullName, "demo"));
            // Counts are compared to this starting value rather than to zero.
            var queued = tracker.Count;

            tracker.JobEnqueued();
            job.Run("a.txt", "red fox");
            tracker.JobEnqueued();
            job.Run("a.txt", "blue whale");
            // Two jobs enqueued and two run bring the tracker back to its start, so Run itself
            // marks each job done.
            Assert.Equal(queued, tracker.Count);
            Assert.Equal(1, index.Count());
            // The second text replaced the first, so "fox" no longer matches.
            Assert.Empty(index.Search("fox"));
            Assert.Equal(new[] { "a.txt" }, index.Search("whale OR fox"));
            Assert.Throws<ParseException>(() => index.Search("whale AND ("));

            index.Dispose();
            tracker.JobEnqueued();
            // With the index closed, the job throws InvalidOperationException, yet it is still
            // counted as done.
            Assert.Throws<InvalidOperationException>(() => job.Run("b.txt", "green"));
            Assert.Equal(queued, tracker.Count);

            var disposable = new MemoryStream();
            // The MemoryStream is an instance registered ready-made, which the container itself
            // does not dispose; the test expects the scope to dispose it.
            var activator = new ContainerJobActivator(new ServiceCollection().AddSingleton(disposable).BuildServiceProvider());
            using (var scope = activator.BeginScope((JobActivatorContext)null))
                scope.Resolve(typeof(MemoryStream));
            Assert.False(disposable.CanRead);
        }

        [Fact]
        public void ReconnectLosesNoDocumentOfTheJobsAndSearchesRunningMeanwhile()
        {
            var index = new SearchIndex(Options.Create(new AppSettings()));
            var directory = Directory.CreateTempSubdirectory().FullName;
            index.Open(directory);
            var jobs = Task.Run(() =>
            {
                for (var i = 0; i < 200; i++)
                {
                    index.AddOrReplace(i + ".txt", "fox");
                    index.Search("fox");
                }
            });
            // Each add commits under the lock, so reopening the same directory keeps every
            // document already added.
            while (!jobs.IsCompleted)
                index.Open(directory);

            jobs.Wait();
            Assert.Equal(200, index.Count());
        }
    }
}

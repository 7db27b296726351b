using System;
using System.IO;
using Lucene.Net.QueryParsers.Classic;
using Microsoft.Extensions.DependencyInjection;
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
            var queued = tracker.Count;

            tracker.JobEnqueued();
            job.Run("a.txt", "red fox");
            tracker.JobEnqueued();
            job.Run("a.txt", "blue whale");
            Assert.Equal(queued, tracker.Count);
            Assert.Equal(1, index.Count());
            Assert.Empty(index.Search("fox"));
            Assert.Equal(new[] { "a.txt" }, index.Search("whale OR fox"));
            Assert.Throws<ParseException>(() => index.Search("whale AND ("));

            index.Dispose();
            tracker.JobEnqueued();
            Assert.Throws<InvalidOperationException>(() => job.Run("b.txt", "green"));
            Assert.Equal(queued, tracker.Count);
        }
    }
}

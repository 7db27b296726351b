/*
 * Wraps the search index for the connected database: Client calls OpenDatabase after login and
 * Search for each relayed query, Index turns a document set into background Hangfire jobs, and
 * GetStatus reports the index size with the pending job count. The shared queue tracker is raised
 * here for each enqueued job and lowered by the job runner when that job ends.
 */
using System;
using System.Collections.Generic;
using Hangfire;
using Pilot.Connection;
using TextSearch.Process.Index;
using TextSearch.Server.Abstractions;

namespace TextSearch.Server
{
    public class TextSearchServer : IDisposable
    {
        private readonly IConnectionLogger _logger;
        private readonly ITextSearchDirectoryProvider _directoryProvider;
        private readonly ISearchIndex _searchIndex;
        private readonly IJobsQueueTracker _jobsQueueTracker;

        public TextSearchServer(IConnectionLogger logger, ITextSearchDirectoryProvider directoryProvider, ISearchIndex searchIndex, IJobsQueueTracker jobsQueueTracker)
        {
            _logger = logger;
            _directoryProvider = directoryProvider;
            _searchIndex = searchIndex;
            _jobsQueueTracker = jobsQueueTracker;
        }

        /// <summary>Opens the index of the database that the client has connected to</summary>
        public void OpenDatabase()
        {
            var directory = _directoryProvider.GetDatabaseDirectory();
            _searchIndex.Open(directory);
            _logger.Info("Search index opened: " + directory);
        }

        /// <summary>Enqueues one SearchIndex job per document</summary>
        /// <param name="documents">id, text</param>
        public string Index(IDictionary<string, string> documents)
        {
            foreach (var document in documents)
            {
                // Raised before enqueueing so a job that finishes at once cannot push the count
                // below its true value.
                _jobsQueueTracker.JobEnqueued();
                // Hangfire stores the key and text as job arguments at enqueue time; the
                // ISearchIndexJobRunner is obtained when the job runs.
                BackgroundJob.Enqueue<ISearchIndexJobRunner>(r => r.Run(document.Key, document.Value));
            }

            // Returns before any job has run; for three documents it reads "3 documents of the
            // database ... queued for indexing".
            var message = documents.Count + " documents of the database " + _directoryProvider.DatabaseName + " queued for indexing";
            _logger.Info(message);
            return message;
        }

        public string[] Search(string query)
        {
            return _searchIndex.Search(query);
        }

        public string GetStatus()
        {
            return "Documents in the index: " + _searchIndex.Count() + Environment.NewLine +
                   _jobsQueueTracker.Name + " in queue: " + _jobsQueueTracker.Count;
        }

        public string GetVersion()
        {
            return "Pilot-TextSearch-Server " + typeof(TextSearchServer).Assembly.GetName().Version;
        }

        public void Dispose()
        {
            // The server owns the index and disposes it.
            _searchIndex.Dispose();
        }
    }
}

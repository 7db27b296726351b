/*
 * Runs one indexing job: adds or replaces the document in the index, then marks the job done in
 * the queue tracker.
 */
using TextSearch.Process.Index;
using TextSearch.Server.Abstractions;

namespace TextSearch.Server.HangfireCustomization
{
    public class SearchIndexJobRunner : ISearchIndexJobRunner
    {
        private readonly ISearchIndex _searchIndex;
        private readonly IJobsQueueTracker _jobsQueueTracker;

        public SearchIndexJobRunner(ISearchIndex searchIndex, IJobsQueueTracker jobsQueueTracker)
        {
            _searchIndex = searchIndex;
            _jobsQueueTracker = jobsQueueTracker;
        }

        public void Run(string id, string text)
        {
            try
            {
                _searchIndex.AddOrReplace(id, text);
            }
            finally
            {
                // In finally so a failing job still lowers the queue count, since such a job is
                // not retried.
                _jobsQueueTracker.JobDone();
            }
        }
    }
}

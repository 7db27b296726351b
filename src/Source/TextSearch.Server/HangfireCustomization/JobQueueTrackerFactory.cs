/*
 * Keeps one shared job counter per queue name for the whole process. GetInstance returns the same
 * tracker for a repeated name, and its Count is jobs enqueued minus jobs done, changed atomically
 * so concurrent jobs keep it exact.
 */
using System.Collections.Concurrent;
using System.Threading;
using TextSearch.Server.Abstractions;

namespace TextSearch.Server.HangfireCustomization
{
    public static class JobQueueTrackerFactory
    {
        private static readonly ConcurrentDictionary<string, IJobsQueueTracker> Trackers = new ConcurrentDictionary<string, IJobsQueueTracker>();

        public static IJobsQueueTracker GetInstance(string name)
        {
            return Trackers.GetOrAdd(name, n => new JobsQueueTracker(n));
        }

        private class JobsQueueTracker : IJobsQueueTracker
        {
            private int _count;

            public JobsQueueTracker(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public int Count => _count;

            public void JobEnqueued()
            {
                Interlocked.Increment(ref _count);
            }

            public void JobDone()
            {
                Interlocked.Decrement(ref _count);
            }
        }
    }
}

namespace TextSearch.Server.Abstractions
{
    public interface IJobsQueueTracker
    {
        string Name { get; }

        /// <summary>Jobs of the queue not yet done</summary>
        int Count { get; }

        void JobEnqueued();
        void JobDone();
    }
}

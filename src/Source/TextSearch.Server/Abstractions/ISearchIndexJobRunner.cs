using Hangfire;

namespace TextSearch.Server.Abstractions
{
    public interface ISearchIndexJobRunner
    {
        /// <summary>Puts one document into the search index; a failed job is done too, not retried</summary>
        [AutomaticRetry(Attempts = 0)]
        void Run(string id, string text);
    }
}

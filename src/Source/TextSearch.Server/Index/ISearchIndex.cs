using System;

namespace TextSearch.Process.Index
{
    public interface ISearchIndex : IDisposable
    {
        void Open(string directory);
        void AddOrReplace(string id, string text);

        /// <param name="query">Lucene query syntax</param>
        /// <returns>ids of the matching documents</returns>
        string[] Search(string query);

        int Count();
    }
}

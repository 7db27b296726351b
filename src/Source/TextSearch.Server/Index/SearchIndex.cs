/*
 * Keeps a Lucene 4.8 full-text index on disk that maps a document id to its analyzed text. Open
 * closes any earlier writer and opens a new one on the given directory. AddOrReplace and Search
 * then work through that writer, and Search reads near-real-time from it. One lock guards the
 * writer, so a reopen on another thread cannot close it under a running add or search. Until Open
 * is called, or after Dispose, adds and searches throw, while Count gives 0.
 */
using System;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Microsoft.Extensions.Options;
using TextSearch.Server;

namespace TextSearch.Process.Index
{
    public class SearchIndex : ISearchIndex
    {
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        private readonly Analyzer _analyzer = new StandardAnalyzer(Version);
        private readonly int _maxSearchResults;
        private readonly object _sync = new object();
        private IndexWriter _writer;

        public SearchIndex(IOptions<AppSettings> settings)
        {
            _maxSearchResults = settings.Value.MaxSearchResults;
        }

        public void Open(string directory)
        {
            lock (_sync)
            {
                Dispose();
                _writer = new IndexWriter(FSDirectory.Open(directory), new IndexWriterConfig(Version, _analyzer));
                // Committing at once makes even an empty directory a valid index before any
                // document is added.
                _writer.Commit();
            }
        }

        public void AddOrReplace(string id, string text)
        {
            // The id is a StringField, not tokenized, so the exact Term below matches it. The text
            // is analyzed but not stored, so hits can only give back ids.
            var document = new Document
            {
                new StringField("id", id, Field.Store.YES),
                new TextField("text", text, Field.Store.NO)
            };
            lock (_sync)
            {
                var writer = GetWriter();
                // UpdateDocument deletes every document whose id equals id and adds the new one,
                // so adding "a.txt" twice leaves one document.
                writer.UpdateDocument(new Term("id", id), document);
                writer.Commit();
            }
        }

        public string[] Search(string query)
        {
            // Parsing happens outside the lock, so a malformed query throws ParseException without
            // touching the writer. Bare words search the "text" field.
            var parsed = new QueryParser(Version, "text", _analyzer).Parse(query);
            // The reader comes from the writer with deletes applied, so a replaced version of a
            // document never matches.
            lock (_sync)
            using (var reader = DirectoryReader.Open(GetWriter(), true))
            {
                var searcher = new IndexSearcher(reader);
                // At most _maxSearchResults hits are returned, best score first.
                return searcher.Search(parsed, _maxSearchResults).ScoreDocs
                    .Select(d => searcher.Doc(d.Doc).Get("id"))
                    .ToArray();
            }
        }

        public int Count()
        {
            lock (_sync)
                return _writer?.NumDocs ?? 0;
        }

        private IndexWriter GetWriter()
        {
            lock (_sync)
                return _writer ?? throw new InvalidOperationException("The search index is not open: no database is connected");
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Dispose and Open may each be called any number of times; disposing a closed
                // index does nothing.
                if (_writer == null)
                    return;

                // The directory is taken before the writer goes, because disposing the writer does
                // not dispose the directory it was given.
                var directory = _writer.Directory;
                _writer.Dispose();
                directory.Dispose();
                _writer = null;
            }
        }
    }
}

/*
 * Hosts the text search server. The constructor wires the server, a connection client and a pipe
 * service over the same directory provider. Start launches the pipe service and connects the
 * client on a background task, and Dispose tears all three down.
 */
using System;
using System.Threading.Tasks;
using log4net;
using Pilot.Connection;
using TextSearch.Process.Index;
using TextSearch.Server;
using TextSearch.Server.Abstractions;
using TextSearch.Server.Pipe;

namespace TextSearch.Console
{
    class TextSearchService : IDisposable
    {
        private readonly TextSearchServer _textSearchServer;
        private readonly Client _client;
        private readonly PipeService _pipeService;
        /// <summary>
        /// The log category is TextSearchServer, not this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TextSearchServer));

        public TextSearchService(ISearchIndex searchIndex, ITextSearchDirectoryProvider directoryProvider, IJobsQueueTracker jobsQueueTracker)
        {
            var logger = new ConnectionLogger(Logger);
            _textSearchServer = new TextSearchServer(logger, directoryProvider, searchIndex, jobsQueueTracker);
            _client = new Client(_textSearchServer, "Pilot-TextSearch-Server", directoryProvider);
            // Connection state messages go to both the log and the console.
            _client.ConnectionStateMessage += ClientOnConnectionStateMessage;
            _pipeService = new PipeService(_client, 111, _textSearchServer);
        }

        public void Start()
        {
            _pipeService.StartAsync();
            // Connect runs on the thread pool so Start returns without waiting for the connection.
            Task.Run(() => _client.Connect(111)).ConfigureAwait(false);
        }

        private static void ClientOnConnectionStateMessage(object sender, string e)
        {
            Logger.Info(e);
            System.Console.WriteLine(e);
        }

        public void Dispose()
        {
            _pipeService?.Dispose();
            _client?.Dispose();
            _textSearchServer?.Dispose();
        }
    }
}

/*
 * Serves the command line over the named pipe "pilot_text_search_server". StartAsync accepts one
 * client per pipe instance, reads one JSON PipeCommand and writes back one text answer. Answer
 * maps short and long option names to the Client and the TextSearchServer, and any exception there
 * becomes an "Error: " text. I/O or JSON failures of a connection are dropped, so one bad client
 * ends only its own connection. Dispose cancels the token, which ends the wait for a connection
 * and with it the loop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pilot.Connection.Settings;

namespace TextSearch.Server.Pipe
{
    /// <summary>Answers the commands of the command line on the named pipe, one command per connection</summary>
    public class PipeService : IDisposable
    {
        private readonly Client _client;
        private readonly int _version;
        private readonly TextSearchServer _textSearchServer;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public PipeService(Client client, int version, TextSearchServer textSearchServer)
        {
            _client = client;
            _version = version;
            _textSearchServer = textSearchServer;
        }

        public async Task StartAsync()
        {
            var pipe = CreatePipe();
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(_cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // On cancel the loop ends, and the instance still listening is disposed after
                    // it.
                    break;
                }

                // the next instance listens before this one closes, so that no command finds the pipe gone
                using (var connected = pipe)
                {
                    pipe = CreatePipe();
                    try
                    {
                        var stream = new StreamString(connected);
                        // A text that is not JSON throws JsonException while being read as a
                        // PipeCommand; the catch below ignores it and the loop keeps serving.
                        stream.SendCommand(Answer(JsonConvert.DeserializeObject<PipeCommand>(stream.ReadAnswer())));
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                    }
                }
            }
            pipe.Dispose();
        }

        private static NamedPipeServerStream CreatePipe()
        {
            // MaxAllowedServerInstances lets the next instance be created while the previous one
            // is still answering.
            return new NamedPipeServerStream("pilot_text_search_server", PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private string Answer(PipeCommand command)
        {
            try
            {
                switch (command.CommandName)
                {
                    case "-s":
                    case "--status":
                        return _client.State + Environment.NewLine + _textSearchServer.GetStatus();
                    case "-v":
                    case "--version":
                        return _textSearchServer.GetVersion();
                    case "-c":
                    case "--connect":
                        // An empty argument map passes null settings. Otherwise the keys url,
                        // login and password must all be present; a missing one throws
                        // KeyNotFoundException, which the outer catch turns into an "Error: "
                        // answer.
                        _client.Connect(_version, command.Args.Count == 0 ? null : new ConnectionSettings
                        {
                            Url = command.Args["url"],
                            Login = command.Args["login"],
                            Password = command.Args["password"]
                        });
                        return _client.State;
                    case "-i":
                    case "--index":
                        // The client's documents are fetched and handed to TextSearchServer.Index,
                        // whose text is the answer.
                        return _textSearchServer.Index(_client.GetDocuments());
                    default:
                        return "Unknown command: " + command.CommandName;
                }
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
        }
    }
}

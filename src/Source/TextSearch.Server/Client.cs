/*
 * Connects to Pilot-Server and answers the searches it relays. Connect, serialized by a lock,
 * drops any previous connection, saves or loads the settings, logs in, records the returned
 * database name, opens that database's index and starts a background loop that runs each search
 * through TextSearchServer and posts back the ids or the error text. State and the
 * ConnectionStateMessage event report each outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pilot.Connection;
using Pilot.Connection.Settings;

namespace TextSearch.Server
{
    /// <summary>The connection to Pilot-Server: logs in, then serves the searches that Pilot-Server relays</summary>
    public class Client : IDisposable
    {
        private readonly TextSearchServer _textSearchServer;
        private readonly string _appName;
        private readonly ITextSearchDirectoryProvider _directoryProvider;
        private readonly object _sync = new object();
        private ServerConnection _connection;
        private CancellationTokenSource _cancellation;

        public Client(TextSearchServer textSearchServer, string appName, ITextSearchDirectoryProvider directoryProvider)
        {
            _textSearchServer = textSearchServer;
            _appName = appName;
            _directoryProvider = directoryProvider;
        }

        public event EventHandler<string> ConnectionStateMessage;

        public string State { get; private set; } = "Not connected";

        /// <param name="version">goes with the login request</param>
        /// <param name="settings">new settings to save; null: the saved ones</param>
        public void Connect(int version, ConnectionSettings settings = null)
        {
            lock (_sync)
            {
                // Cancels the old search loop and disposes the old connection before a new one is
                // made, so after a failed connect the client stays disconnected.
                Disconnect();
                var settingsPath = _directoryProvider.GetSettingsPath();
                if (settings != null)
                    settings.Save(settingsPath);
                else
                    settings = ConnectionSettings.Load(settingsPath);

                if (settings == null)
                {
                    SetState("Not connected: no connection settings. Use --connect {url} login password");
                    return;
                }

                ServerConnection connection = null;
                try
                {
                    connection = new ServerConnection(settings);
                    // Login returns the database name, which is stored before OpenDatabase because
                    // that method asks the provider for the database directory.
                    _directoryProvider.DatabaseName = connection.Login(version, _appName);
                    _textSearchServer.OpenDatabase();
                }
                catch (Exception e)
                {
                    // A connection that was created but failed at login or index opening is
                    // disposed here, since _connection never takes it.
                    connection?.Dispose();
                    SetState("Not connected to " + settings.Url + ": " + e.Message);
                    return;
                }

                _connection = connection;
                _cancellation = new CancellationTokenSource();
                var token = _cancellation.Token;
                // The loop gets the local connection and token, not the fields, so a later Connect
                // or Dispose can replace the fields without the loop picking up the new
                // connection.
                Task.Run(() => ServeSearches(connection, token));
                SetState("Connected to " + settings.Url + ", database " + _directoryProvider.DatabaseName);
            }
        }

        /// <returns>the documents of the connected database: id, text</returns>
        public IDictionary<string, string> GetDocuments()
        {
            // Copied to a local so the null check and the call use the same connection even if the
            // field is cleared meanwhile.
            var connection = _connection;
            if (connection == null)
                throw new InvalidOperationException(State);

            return connection.GetDocuments();
        }

        private void ServeSearches(ServerConnection connection, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var search = connection.GetSearch(token);
                    if (search == null)
                        continue;

                    string[] ids = null;
                    string error = null;
                    try
                    {
                        // A failing query is caught here and posted as the error text, so the
                        // requester still gets an answer, with null ids.
                        ids = _textSearchServer.Search((string)search["query"]);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                    connection.PostResult((string)search["id"], ids, error);
                }
                catch (Exception)
                {
                    // Any other failure, such as a broken connection, pauses one second before
                    // retrying; the wait ends at once when the token is cancelled.
                    token.WaitHandle.WaitOne(1000);
                }
            }
        }

        private void SetState(string state)
        {
            State = state;
            ConnectionStateMessage?.Invoke(this, state);
        }

        private void Disconnect()
        {
            _cancellation?.Cancel();
            _connection?.Dispose();
            _connection = null;
        }

        public void Dispose()
        {
            lock (_sync)
                Disconnect();
        }
    }
}

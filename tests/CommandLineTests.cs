using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TextSearch.Console;
using TextSearch.Console.Pipe;
using TextSearch.Server.Pipe;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pTextSearch.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void HelpListsEveryCommandAndServiceCommandsAreNotSupportedHere()
        {
            // InvokeCommand gives false for no arguments and for an unknown option, whereas Run
            // asserts true.
            Assert.False(new ConsoleInput().Controller.InvokeCommand(new string[0]));
            Assert.False(new ConsoleInput().Controller.InvokeCommand(new[] { "--unknown" }));

            var help = new ConsoleInput().Run("-?");
            foreach (var name in new[] { "--help", "--console", "--service", "--version", "--status", "--start", "--stop", "--connect", "--index" })
                Assert.Contains(name, help);

            Assert.Contains("The \"stop\" command is not supported on this platform.", new ConsoleInput().Run("--stop"));
            // No host is running here, so asking for the status over the pipe gives an error text.
            Assert.StartsWith("Error: ", new ConsoleInput().Run("--status"));
        }

        [Fact]
        public void ConnectIndexAndSearchRelayedByPilotServer()
        {
            // Removing the Data folder next to the test binaries starts the host without data from
            // an earlier run.
            var data = Path.Combine(AppContext.BaseDirectory, "Data");
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            var documents = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(documents, "fox.txt"), "The quick brown fox");
            File.WriteAllText(Path.Combine(documents, "dog.txt"), "The lazy dog");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            // A background thread keeps the endless Main loop from holding the test process open.
            new Thread(() => Pilot.Server.Program.Main(new[] { url, "demo", "admin", "secret", documents })) { IsBackground = true }.Start();

            using (var host = HostBuilderBase.CreateHost<Startup>(new[] { "--console" }))
            using (var http = new HttpClient())
            {
                host.Start();
                Assert.Equal(HttpStatusCode.OK, http.GetAsync("http://localhost:5080/status").Result.StatusCode);

                Assert.Contains("Not connected: no connection settings", new ConsoleInput().Run("--index"));
                Assert.Contains("Wrong login or password", new ConsoleInput().Run("-c", url, "admin", "wrong"));
                // The long form gives only the url. The login comes from ReadLine ("admin"), and
                // the password from ReadKey, one character at a time from "secret" plus Enter.
                Assert.Contains("database demo", new ConsoleInput("admin", "secret").Run("--connect", "{" + url + "}"));
                Assert.Contains("2 documents", new ConsoleInput().Run("-i"));
                // Indexing goes through background jobs, so the status is polled up to 60 times, a
                // second apart, until both documents are in.
                for (var i = 0; i < 60 && !new ConsoleInput().Run("-s").Contains("Documents in the index: 2"); i++)
                    Thread.Sleep(1000);

                Assert.Equal("{\"ids\":[\"fox.txt\"]}", http.GetStringAsync(url + "search?q=fox").Result);
                var badQuery = http.GetAsync(url + "search?q=" + Uri.EscapeDataString("fox AND (")).Result;
                Assert.Equal(HttpStatusCode.BadRequest, badQuery.StatusCode);

                using (var pipe = new NamedPipeClientStream("pilot_text_search_server"))
                {
                    pipe.Connect(1000);
                    // Raw text that is no JSON command must not stop the pipe service; the
                    // --version call below must still be answered within 10 seconds.
                    new StreamString(pipe).SendCommand("not a command");
                }
                var version = Task.Run(() => new ConsoleInput().Run("--version"));
                Assert.True(version.Wait(10000), "the pipe service stopped after a text that is no command");
                Assert.Contains("Pilot-TextSearch-Server", version.Result);
            }
        }
    }

    /// <summary>
    /// A fake console: writes go to one buffer, ReadLine gives the login, and ReadKey plays back
    /// the password.
    /// </summary>
    class ConsoleInput : IOutput
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly string _login;
        private readonly Queue<char> _keys;

        public ConsoleInput(string login = null, string password = "")
        {
            _login = login;
            // The password is followed by a carriage return. Each ReadKey takes one character, so
            // reading past it throws from Queue.Dequeue.
            _keys = new Queue<char>(password + "\r");
            Controller = new CommandsController("pTextSearch", new CommandSender(this), this, new ServiceControllerFactory().GetServiceController("PilotTextSearchServer"));
            Controller.RegisterCommands();
        }

        public CommandsController Controller { get; }

        public string Run(params string[] args)
        {
            Assert.True(Controller.InvokeCommand(args));
            // Output builds up over every run of the same instance, so the tests use a new
            // instance per command.
            return _text.ToString();
        }

        public void WriteLine(string message = null) => _text.AppendLine(message);
        public void Write(string message = null) => _text.Append(message);
        public string ReadLine() => _login;

        public ConsoleKeyInfo ReadKey(bool intercept)
        {
            var key = _keys.Dequeue();
            // Only the carriage return is reported as Enter; every other character comes with
            // ConsoleKey.A and its own KeyChar.
            return new ConsoleKeyInfo(key, key == '\r' ? ConsoleKey.Enter : ConsoleKey.A, false, false, false);
        }
    }
}

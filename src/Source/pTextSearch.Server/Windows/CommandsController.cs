/*
 * Implements the command-line client: RegisterCommands fills a table of commands with aliases,
 * help text and handlers, and InvokeCommand looks up the first argument and calls its handler with
 * the full argument array. Handlers either query the running server, sending a PipeCommand named
 * after the typed alias through CommandSender, or start and stop the Windows service through
 * IServiceController. All text goes through IOutput. RegisterCommands must run before
 * InvokeCommand, or every lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using TextSearch.Server.Pipe;

namespace TextSearch.Console.Pipe
{
    class CommandsController : IDisposable
    {
        private readonly string _appName;
        private readonly CommandSender _commandSender;
        private readonly IOutput _output;
        private readonly IServiceController _serviceController;
        /// <summary>
        /// Registration order is the order of the help listing and, for GetCommand, the order of
        /// the search.
        /// </summary>
        private readonly List<CommandParams> _commands = new List<CommandParams>();

        public CommandsController(string appName, CommandSender commandSender, IOutput output, IServiceController serviceController)
        {
            _appName = appName;
            _commandSender = commandSender;
            _output = output;
            _serviceController = serviceController;
         
        }

        internal void RegisterCommands()
        {
            _commands.Add(new CommandParams
            {
                Names = { "-h", "-?", "--help" },
                Description = "Show help.",
                Function = PrintHelpCommand
            });

            // No handler: Main handles --console and --service itself before the command client is
            // reached, so these entries only appear in help.
            _commands.Add(new CommandParams
            {
                Names = { "--console" },
                Description = "Run Pilot-TextSearch-Server as console application.",
            });

            _commands.Add(new CommandParams
            {
                Names = { "--service" },
                Description = "Run Pilot-TextSearch-Server as Windows service.",
            }); 

            _commands.Add(new CommandParams
            {
                Names = { "-v", "--version" },
                Description = "Show Pilot-TextSearch-Server version.",
                Function = PrintVersionCommand
            });

            _commands.Add(new CommandParams
            {
                Names = { "-s", "--status" },
                Description = "Show Pilot-TextSearch-Server status.",
                Function = PrintStatusCommand
            });

            _commands.Add(new CommandParams
            {
                Names = { "-1", "--start" },
                Description = "Start Pilot-TextSearch-Server service.",
                Function = StartServiceCommand
            });

            _commands.Add(new CommandParams
            {
                Names = { "-0", "--stop" },
                Description = "Stop Pilot-TextSearch-Server service.",
                Function = StopServiceCommand
            });

            // Params is help text only; Connect reads the actual arguments by position.
            _commands.Add(new CommandParams
            {
                Names = { "-c", "--connect" },
                Description = "Connect to the Pilot-Server with new parameters.",
                Function = Connect,
                Params = { "{database url}"}
            });

            _commands.Add(new CommandParams
            {
                Names = { "-i", "--index" },
                Description = "Index database",
                Function = Index,
            });
        }

        /// <summary>
        /// Invoke command
        /// </summary>
        /// <param name="args">array, starting with command</param>
        /// <returns>true, when command was invoked</returns>
        internal bool InvokeCommand(string[] args)
        {
            // args.GetLength(0) is the array length; an empty array or an unknown name returns
            // false so the caller can print the usage hint.
            if (args.GetLength(0) <= 0 || GetCommand(args[0]) == null)
                return false;

            var command = GetCommand(args[0]);
            if (command == null)
                return false;

            // Arguments after the command are unwrapped in place, so the caller's array changes;
            // args[0] keeps the alias as typed and is sent to the server as the command name.
            if (args.Length > 1)
            {
                for (var i = 1; i < args.Length; ++i)
                {
                    args[i] = RemoveExtraCharacter(args[i]);
                }
            }
            command.Function(args);
            return true;
        }

        /// <summary>
        /// Drops the first and last characters when the argument starts with '[' or '{', so "[abc]"
        /// becomes "abc"; the last character is removed whatever it is.
        /// </summary>
        private static string RemoveExtraCharacter(string arg)
        {
            if (String.IsNullOrEmpty(arg))
                return arg;

            if (arg[0] == '[' || arg[0] == '{')
                return arg.Substring(1, arg.Length - 2);

            return arg;
        }

        /// <summary>
        /// Find command
        /// </summary>
        private CommandParams GetCommand(string commandName)
        {
            // Exact, case-sensitive match against each alias; returns null when nothing matches.
            return _commands.FirstOrDefault(c => c.Names.Contains(commandName));
        }

        /// <summary>
        /// Prints one line per command: aliases joined by commas, then any params after a space,
        /// then a dash and the description. For example, "-h,-?,--help - Show help." or
        /// "-c,--connect {database url} - ...".
        /// </summary>
        private void PrintHelpCommand(string[] args)
        {
            _output.WriteLine(_appName + " command-line client.");
            _output.WriteLine();
            _output.WriteLine("Usage: " + _appName + " <command> [args]");
            _output.WriteLine("Available commands:");
            foreach (var command in _commands)
            {
                var builder = new StringBuilder();
                var names = String.Join(",", command.Names);
                builder.Append(names);
                var parameters = String.Join(" ", command.Params);
                if (!String.IsNullOrEmpty(parameters))
                {
                    builder.Append(" ");
                }

                builder.Append(parameters);
                builder.Append(" - ");
                builder.Append(command.Description);
                _output.WriteLine(builder.ToString());
            }

            _output.WriteLine();
        }

        /// <summary>
        /// Sends the connect command, adding url, login and password when a url is given. Login and
        /// password come from the command line only when both follow the url (four or more
        /// arguments); otherwise both are prompted for, the password without echo. With no url, the
        /// command is sent with no Args.
        /// </summary>
        private void Connect(string[] args)
        {
            var pipeCommand = new PipeCommand
            {
                CommandName = args[0]
            };
            if (args.Length > 1)
            {
                string url = args[1];
                string login;
                string password;
                if (args.Length > 3)
                {
                    login = args[2];
                    password = args[3];
                }
                else
                {
                    _output.Write("login: ");
                    login = _output.ReadLine();
                    _output.Write("password: ");
                    password = GetPassword();
                }

                pipeCommand.Args["url"] = url;
                pipeCommand.Args["login"] = login;
                pipeCommand.Args["password"] = password;
            }

            _commandSender.SendToServer(pipeCommand);
            _output.WriteLine();
        }

        /// <summary>
        /// Stop is skipped when the service is already stopped or stopping; a service that is not
        /// installed reports Stopped, so it ends here too. Otherwise it blocks until Stopped, with
        /// no timeout, and then prints the new status.
        /// </summary>
        private void StopServiceCommand(string[] args)
        {
            if (_serviceController.IsSupported())
            {
                if (_serviceController.GetServiceControllerStatus() == ServiceControllerStatus.Stopped || 
                    _serviceController.GetServiceControllerStatus() == ServiceControllerStatus.StopPending)
                {
                    _output.WriteLine("PilotTextSearchServer is already stopped");
                    return;
                }

                _serviceController.Stop();
                _serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                _output.WriteLine("PilotTextSearchServer service is " + _serviceController.GetStatus());
            }
            else
            {
                _output.WriteLine("The \"stop\" command is not supported on this platform.");
            }
        }

        /// <summary>
        /// Mirrors stop: it returns early if the service is running or starting, passes any
        /// arguments after the command to the service, and waits with no timeout for Running. It
        /// ends with PrintStatusCommand(null), which shows only the local service status and skips
        /// the server query.
        /// </summary>
        private void StartServiceCommand(string[] args)
        {
            if (_serviceController.IsSupported())
            {
                if (_serviceController.GetServiceControllerStatus() == ServiceControllerStatus.Running ||
                    _serviceController.GetServiceControllerStatus() == ServiceControllerStatus.StartPending)
                {
                    _output.WriteLine("PilotTextSearchServer is already running");
                    return;
                }

                if (args.Length == 1)
                {
                    _serviceController.Start();
                }
                else
                {
                    _serviceController.Start(args.Skip(1).ToArray());
                }

                _serviceController.WaitForStatus(ServiceControllerStatus.Running);
            }
            else
            {
                _output.WriteLine("The \"start\" command is not supported on this platform.");
            }

            PrintStatusCommand(null);
        }

        /// <summary>
        /// Prints the service status when the platform supports it. When args is not null it also
        /// asks the running server for its status; null args means local status only.
        /// </summary>
        private void PrintStatusCommand(string[] args)
        {
            if (_serviceController.IsSupported())
                _output.WriteLine("PilotTextSearchServer service is " + _serviceController.GetStatus());

            if (args != null)
            {
                var pipeCommand = new PipeCommand
                {
                    CommandName = args[0]
                };
                _commandSender.SendToServer(pipeCommand);
            }
            _output.WriteLine();
        }

        /// <summary>
        /// Forwards the version request to the running server and prints the server's reply; the
        /// local service controller is not consulted.
        /// </summary>
        private void PrintVersionCommand(string[] args)
        {
            var pipeCommand = new PipeCommand
            {
                CommandName = args[0]
            };
            _commandSender.SendToServer(pipeCommand);
            _output.WriteLine();
        }

        /// <summary>
        /// Sends only the alias; any further arguments are not forwarded.
        /// </summary>
        private void Index(string[] args)
        {
            var pipeCommand = new PipeCommand
            {
                CommandName = args[0]
            };
            _commandSender.SendToServer(pipeCommand);
            _output.WriteLine();
        }

        /// <summary>
        /// Reads keys without echo until Enter. Printable keys are appended and shown as '*',
        /// Backspace removes the last character and erases one '*' with "\b \b", and other control
        /// keys, Enter included, are not stored. Typing a, b, Backspace, c, Enter returns "ac".
        /// </summary>
        private string GetPassword()
        {
            var pwd = "";
            while (true)
            {
                var key = _output.ReadKey(true);
                if (!char.IsControl(key.KeyChar))
                {
                    pwd += key.KeyChar;
                    _output.Write("*");
                }
                else
                {
                    if (key.Key == ConsoleKey.Backspace)
                        if (pwd.Length > 0)
                        {
                            pwd = pwd.Remove(pwd.Length - 1, 1);
                            _output.Write("\b \b");
                        }
                }

                if (key.Key == ConsoleKey.Enter) break;
            }
            _output.WriteLine();
            return pwd;

        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One entry of the command table: Names holds its aliases, Params only help text, and Function
    /// the handler, which is null for the entries Main handles itself.
    /// </summary>
    class CommandParams
    {
        public delegate void FunctionDelegate(string[] args);

        public List<string> Names = new List<string>();
        public List<string> Params = new List<string>();
        public string Description;
        public FunctionDelegate Function;
    }
}

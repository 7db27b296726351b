/*
 * Entry point that picks a run mode from the arguments. --service anywhere runs the web host as a
 * Windows service, and --console or an attached debugger runs it in the foreground. Anything else
 * makes the executable a command-line client that sends commands to a running server or controls
 * its service.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Pilot.Connection.Settings;
using TextSearch.Console.DirectoryProvider;
using TextSearch.Console.Pipe;

namespace TextSearch.Console
{
    internal class Program
    {
        [SecurityCritical]
        static void Main(string[] args)
        {
            // Checked before --console, so with both flags the service mode wins.
            if (args.Contains("--service"))
            {
                var host = HostBuilderBase.CreateHost<Startup>(args);
                host.RunAsService();
            }
            else if (args.Contains("--console") || System.Diagnostics.Debugger.IsAttached)
            {
                HostBuilderBase.CreateHost<Startup>(args).Run();
            }
            else
            {
                RunAsConsole(args);
            }
        }

        private static void RunAsConsole(string[] args)
        {
            // The executable's own name, shown in help and usage hints.
            var appName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

            var consoleOutput = new ConsoleOutput();
            var factory = new ServiceControllerFactory();
            var serviceController = factory.GetServiceController("PilotTextSearchServer");

            using (var commandsController = new CommandsController(appName, new CommandSender(consoleOutput), consoleOutput, serviceController))
            {
                commandsController.RegisterCommands();
                // False means there were no arguments or the first argument is unknown; only then
                // is the usage hint printed.
                if (!commandsController.InvokeCommand(args))
                {
                    System.Console.WriteLine($@"Type '{appName} --help, -h, -?' for help.");
                    System.Console.WriteLine();
                }
            }
        }
        
    }

    /// <summary>
    /// Routes IOutput to System.Console so the command controller's prompts and replies use the
    /// terminal.
    /// </summary>
    class ConsoleOutput : IOutput
    {
        public void WriteLine(string message = null)
        {
            System.Console.WriteLine(message);
        }

        public void Write(string message = null)
        {
            System.Console.Write(message);
        }

        public string ReadLine()
        {
            return System.Console.ReadLine();
        }

        public ConsoleKeyInfo ReadKey(bool intercept)
        {
            return System.Console.ReadKey(intercept);
        }
    }
}

/*
 * Builds the Kestrel web host shared by service and console modes. It first registers extra text
 * encodings, loads log4net settings and hooks process-wide exception logging. It then reads
 * appsettings.json from the executable folder for the dashboard port and passes that
 * configuration, plus the command-line arguments, to the startup class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace TextSearch.Console
{
    internal class HostBuilderBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HostBuilderBase));

        public static IWebHost CreateHost<TStartup>(string[] args) where TStartup : class
        {
            // Makes legacy code-page encodings available, which .NET Core omits by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XmlConfigurator.Configure();
            SubscribeOnUnhandledExceptions();

            var config = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            // Listens on every interface at Dashboard:HttpPort, and a missing key reads as 0.
            // Configuration added after the command line wins on equal keys, so appsettings.json
            // values override command-line ones.
            return new WebHostBuilder()
                .UseKestrel()
                .UseUrls($"http://*:{config.GetValue<int>("Dashboard:HttpPort")}")
                .ConfigureAppConfiguration(c => c
                    .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                    .AddCommandLine(args)
                    .AddConfiguration(config))
                .UseStartup<TStartup>()
                .Build();
        }

        private static void SubscribeOnUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // An IOException from logging is swallowed so a failing log target cannot throw
                // from inside the handler.
                try
                {
                    Logger.Error(e.ExceptionObject);
                }
                catch (IOException) { }
            };

            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                try
                {
                    Logger.Error("UnobservedTaskException", e.Exception);
                }
                catch (IOException) { }
                // Marks the exception observed so the runtime treats it as handled.
                e.SetObserved();
            };
        }

        [Conditional("DEBUG")]
        private static void SubscribeOnFirstChanceException()
        {
            AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
        }

        private static void HandleFirstChanceException(Object sender, FirstChanceExceptionEventArgs e)
        {
            // Unsubscribed while logging so an exception raised by the logger itself does not
            // re-enter this handler; the finally block always restores the subscription.
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;

            try
            {
                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (IOException) { }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }
        }
    }
}

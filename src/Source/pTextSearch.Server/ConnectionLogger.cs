/*
 * Adapts a log4net logger to the connection library's IConnectionLogger. Each info message and
 * each exception goes both to the log and to the console.
 */
using System;
using Pilot.Connection;

namespace TextSearch.Console
{
    internal class ConnectionLogger : IConnectionLogger
    {
        private readonly log4net.ILog _log;

        public ConnectionLogger(log4net.ILog log)
        {
            _log = log;
        }

        public void Info(string message)
        {
            _log.Info(message);
            System.Console.WriteLine(message);
        }

        public void Error(Exception exception)
        {
            _log.Error(exception);
            System.Console.WriteLine(exception);
        }
    }
}

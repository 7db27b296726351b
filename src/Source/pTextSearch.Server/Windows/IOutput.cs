/*
 * Console abstraction for writing text and reading lines or single keys.
 */
using System;

namespace TextSearch.Console.Pipe
{
    interface IOutput
    {
        void WriteLine(string message = null);
        void Write(string message = null);
        string ReadLine();
        ConsoleKeyInfo ReadKey(bool intercept);
    }
}

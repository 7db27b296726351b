/*
 * Sends one command to a running server over the local named pipe and prints its reply.
 */
using System;
using System.IO.Pipes;
using Newtonsoft.Json;
using TextSearch.Server.Pipe;

namespace TextSearch.Console.Pipe
{
    class CommandSender
    {
        private readonly IOutput _output;

        public CommandSender(IOutput output)
        {
            _output = output;
        }

        /// <summary>
        /// The command travels as JSON, and timeOut is in milliseconds for the connect. Any
        /// failure, such as no server listening, is printed as an error line rather than thrown.
        /// </summary>
        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
            try
            {
                var content  = JsonConvert.SerializeObject(command);
                var pipeClient = new NamedPipeClientStream(".", "pilot_text_search_server", PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(timeOut);
                var streamString = new StreamString(pipeClient);
                streamString.SendCommand(content);
                _output.WriteLine(streamString.ReadAnswer());
            }
            catch (Exception ex)
            {
                _output.WriteLine("Error: [" + ex.Source + "] " + ex.Message);
            }
           
        }
    }
}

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

        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
            try
            {
                var content  = JsonConvert.SerializeObject(command);
                var pipeClient = new NamedPipeClientStream(".", "pilot_text_search_server", PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(timeOut);
                var ss = new StreamString(pipeClient);
                ss.SendCommand(content);
                var line2 = ss.ReadAnswer();
                _output.WriteLine(line2);
            }
            catch (Exception ex)
            {
                _output.WriteLine("Error: [" + ex.Source + "] " + ex.Message);
            }
           
        }
    }
}

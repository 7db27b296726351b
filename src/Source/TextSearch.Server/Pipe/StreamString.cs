/*
 * Writes and reads single strings on a shared stream.
 */
using System.IO;
using System.Text;

namespace TextSearch.Server.Pipe
{
    /// <summary>Length-prefixed UTF-8 strings over a pipe, the same framing for both ends</summary>
    public class StreamString
    {
        private readonly Stream _stream;

        public StreamString(Stream stream)
        {
            _stream = stream;
        }

        public void SendCommand(string text)
        {
            // BinaryWriter writes a 7-bit encoded byte length, then the UTF-8 bytes; leaveOpen
            // keeps the stream open past the writer.
            var writer = new BinaryWriter(_stream, Encoding.UTF8, true);
            writer.Write(text);
            writer.Flush();
        }

        public string ReadAnswer()
        {
            // ReadString reads that length prefix, then exactly that many bytes.
            return new BinaryReader(_stream, Encoding.UTF8, true).ReadString();
        }
    }
}

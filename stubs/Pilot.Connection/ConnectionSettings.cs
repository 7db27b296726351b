// Stand-in for the connection settings of the maker's Pilot.Connection library, kept in an XML file.
using System.IO;
using System.Xml.Serialization;

namespace Pilot.Connection.Settings
{
    public class ConnectionSettings
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ConnectionSettings));

        public string Url { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public static ConnectionSettings Load(string path)
        {
            if (!File.Exists(path))
                return null;

            using (var stream = File.OpenRead(path))
                return (ConnectionSettings)Serializer.Deserialize(stream);
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, this);
        }
    }
}

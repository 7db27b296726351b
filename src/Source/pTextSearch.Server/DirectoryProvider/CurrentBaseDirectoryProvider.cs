/*
 * Keeps all server data under a Data folder beside the executable and creates it on first request.
 * The database, temporary-file and connection-settings paths are derived from it. The factory uses
 * this layout on non-Windows platforms.
 */
using System;
using System.IO;
using Ascon.Pilot.Common;
using Pilot.Connection.Settings;
using TextSearch.Server;

namespace TextSearch.Console.DirectoryProvider
{
    public class CurrentBaseDirectoryProvider : ITextSearchDirectoryProvider
    {
        public string GetTempDirectory()
        {
            // Unlike the other paths, the system temp folder comes from the connection library
            // rather than the Data folder.
            return SpecialDirectoryProvider.GetTempPath();
        }

        public string GetServerDirectory()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public string DatabaseName { get; set; }

        public string GetDatabaseDirectory()
        {
            // DatabaseName must be set first; with DatabaseName "main" this gives
            // <base>/Data/Database/main.
            return Path.Combine(GetServerDirectory(), "Database", DatabaseName);
        }

        public string GetTempFilesDirectory()
        {
            return Path.Combine(GetServerDirectory(), "TMP");
        }

        public string GetConnectionSettingsName()
        {
            return "ConnectionSettings.xml";
        }

        public string GetSettingsPath()
        {
            return Path.Combine(GetServerDirectory(), GetConnectionSettingsName());
        }
    }
}

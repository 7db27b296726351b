/*
 * Windows directory layout: server data lives in a vendor and product folder under the
 * machine-wide common application data folder, created on first request. The database,
 * temporary-file and connection-settings paths are built beneath it.
 */
using System;
using System.IO;
using TextSearch.Server;

namespace TextSearch.Console.DirectoryProvider
{
    class WinDirectoryProvider : ITextSearchDirectoryProvider
    {
        private readonly int _baseNumber;

        public WinDirectoryProvider(int baseNumber)
        {
            _baseNumber = baseNumber;
        }

        public string GetServerDirectory()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "Pilot-TextSearch-Server");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public string DatabaseName { get; set; }

        public string GetDatabaseDirectory()
        {
            // Path.Combine rejects a null DatabaseName, so it must be assigned before this is
            // called.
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
            // Yields the same path as combining the server directory with
            // GetConnectionSettingsName().
            return Path.Combine(GetServerDirectory(), "ConnectionSettings.xml");
        }
    }
}

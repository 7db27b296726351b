namespace TextSearch.Server
{
    public interface ITextSearchDirectoryProvider
    {
        /// <summary>The database of the connected Pilot-Server, set after login</summary>
        string DatabaseName { get; set; }
        string GetServerDirectory();
        string GetDatabaseDirectory();
        string GetTempFilesDirectory();
        string GetConnectionSettingsName();
        string GetSettingsPath();
    }
}

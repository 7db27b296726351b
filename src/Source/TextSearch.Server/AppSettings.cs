/*
 * Holds server settings, with a default cap of 1000 search results.
 */
namespace TextSearch.Server
{
    public class AppSettings
    {
        public int MaxSearchResults { get; set; } = 1000;
    }
}

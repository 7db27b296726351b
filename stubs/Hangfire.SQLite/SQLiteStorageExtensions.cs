// Stand-in for the package Hangfire.SQLite, which is not served here: it hands on to the served
// Hangfire.Storage.SQLite, which takes the file path instead of "Data Source=...;" and always
// prepares its schema where tables are missing.
using System;
using System.Linq;
using Hangfire.Storage.SQLite;

namespace Hangfire.SQLite
{
    public class SQLiteStorageOptions
    {
        public bool PrepareSchemaIfNecessary { get; set; } = true;
    }

    public static class SQLiteStorageExtensions
    {
        public static IGlobalConfiguration<SQLiteStorage> UseSQLiteStorage(this IGlobalConfiguration configuration, string connectionString, SQLiteStorageOptions options)
        {
            var path = connectionString.Split(';')
                .Select(p => p.Split('=', 2))
                .First(p => p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1].Trim();
            // options is ignored here, unlike Hangfire.SQLite, which honours
            // PrepareSchemaIfNecessary.
            return Storage.SQLite.SQLiteStorageExtensions.UseSQLiteStorage(configuration, path, new Storage.SQLite.SQLiteStorageOptions());
        }
    }
}

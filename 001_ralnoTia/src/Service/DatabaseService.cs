using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using ralnoTia.Common;

namespace ralnoTia.Service
{
    /// <summary>
    /// Creates and seeds the schema on first start, then always hands over to the dated-script
    /// updater.
    /// </summary>
    public class DatabaseService
    {
        private readonly string connStr;
        private readonly string databaseName;

        public DatabaseService()
        {
            // The database name is split off so the connection can open before the database
            // exists.
            var (connectionString, dbName) = GetConnectionStringAndDatabaseName();
            connStr = connectionString;
            databaseName = dbName;
        }

        private (string, string) GetConnectionStringAndDatabaseName()
        {
            // Get encrypted connection string
            string encryptedConnStr = ConfigurationManager.ConnectionStrings["mysql"].ToString();

            // Decrypt the connection string
            string decryptedConnStr = ralnoTia.Common.Encrypt.StringDecrypt(encryptedConnStr);

            // Extract the database name from the connection string
            string dbName = ExtractDatabaseName(decryptedConnStr);

            // Remove the database name from the connection string
            string connStrWithoutDb = RemoveDatabaseFromConnectionString(decryptedConnStr);

            return (connStrWithoutDb, dbName);
        }

        private string ExtractDatabaseName(string connectionString)
        {
            // Use regex to extract the database name
            string pattern = @"Database=[']?(?<dbname>[^;']+)[']?";
            // Takes the first "Database=" value, with or without single quotes and in any case; a
            // value holding ';' or a quote is cut short.
            var match = Regex.Match(connectionString, pattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                return match.Groups["dbname"].Value;
            }
            else
            {
                throw new InvalidOperationException("Database name not found in connection string");
            }
        }

        private string RemoveDatabaseFromConnectionString(string connectionString)
        {
            // Remove the Database part from the connection string
            string pattern = @"Database=[']?[^;']+[']?;?";
            // The trailing ';' is consumed with the key, so "Server=h;Database=pos;Uid=u" becomes
            // "Server=h;Uid=u".
            string connStrWithoutDb = Regex.Replace(connectionString, pattern, "", RegexOptions.IgnoreCase);

            // Clean up the connection string to avoid double semicolons and trim
            connStrWithoutDb = connStrWithoutDb.Replace(";;", ";").Trim(';');

            return connStrWithoutDb;
        }

        public void InitializeDatabaseIfNeeded()
        {
            // Opened without a default database, so every statement here must name the schema or
            // follow the USE below.
            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();

                // Check if the database exists and has tables
                bool hasData = DatabaseExistsAndHasTables(conn);

                // An existing schema with zero tables also counts as empty and gets the init
                // script.
                if (!hasData)
                {
                    // The result is not read, so the setup continues even after Cancel.
                    var result = MessageBox.Show(
        "The database is currently empty. The system will initialize the database now.\n\n" +
        "Please click 'OK' to proceed with the database setup.",
        "Database Initialization Required",
        MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk);
                    // Create database if not exists
                    CreateDatabaseIfNotExists(conn);

                    // Switch to the database
                    using (var useDbCmd = new MySqlCommand("USE `" + databaseName.Replace("`", "``") + "`", conn))
                    {
                        // Backticks are doubled so the name stays a single quoted identifier.
                        useDbCmd.ExecuteNonQuery();
                    }

                    // Execute the init script in the embedded folder
                    ExecuteInitializationScript(conn);
                }

                // Always run DataUpdate on start
                RunDataUpdate();
            }
        }

        public bool DatabaseExistsAndHasTables(MySqlConnection conn)
        {
            // Check if the database exists
            using (var checkCmd = new MySqlCommand(
                "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @dbName",
                conn))
            {
                checkCmd.Parameters.AddWithValue("@dbName", databaseName);
                var result = checkCmd.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, meaning the schema is absent.
                if (result == null) // Database doesn't exist
                {
                    return false;
                }
            }

            // Check if there are tables in the database
            using (var tableCheckCmd = new MySqlCommand(
                "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @dbName",
                conn))
            {
                tableCheckCmd.Parameters.AddWithValue("@dbName", databaseName);
                int tableCount = Convert.ToInt32(tableCheckCmd.ExecuteScalar());
                // The count arrives as a 64-bit integer, so it is converted before the comparison.
                return tableCount > 0;
            }
        }

        /// <summary>
        /// Create the database if it does not exist.
        /// </summary>
        private void CreateDatabaseIfNotExists(MySqlConnection conn)
        {
            using (var createDbCmd = new MySqlCommand(
                "CREATE DATABASE IF NOT EXISTS `" + databaseName.Replace("`", "``") + "`",
                conn))
            {
                // Harmless when the schema already exists without tables.
                createDbCmd.ExecuteNonQuery();
            }
        }

        private void ExecuteInitializationScript(MySqlConnection conn)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string[] resources = assembly.GetManifestResourceNames();

            // Find the SQL file in the 'init' folder within embedded resources
            var scriptResource = resources
                .Where(resource => resource.StartsWith("ralnoTia.Migrations.init") && resource.EndsWith(".sql"))
                .SingleOrDefault();

            if (scriptResource == null)
            {
                throw new FileNotFoundException("No SQL script found in the embedded 'init' folder.");
            }

            // Retrieve the script content
            string scriptContent = GetScriptContent(scriptResource);

            // Execute the script
            using (var scriptCmd = new MySqlCommand(scriptContent, conn))
            {
                // The whole script goes through in one command, unlike the update scripts, which
                // are split on ';'.
                scriptCmd.ExecuteNonQuery();
            }
        }

        private string GetScriptContent(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Resource {resourceName} not found.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Always run DataUpdateService, passing the Migrations folder path.
        /// </summary>
        private void RunDataUpdate()
        {
            string migrationsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrations");
            var dataUpdateService = new DataUpdateService(migrationsPath);
            // Uses its own connection from the full configured string, which includes the
            // database, not the connection opened above.
            dataUpdateService.Start();
        }

        public void UpdateDatabase()
        {
            // This method can be used if manual update is needed.
            // It simply calls RunDataUpdate for consistency.
            RunDataUpdate();
        }

        // Ensures that the migration_updates table exists
        private void EnsureMigrationUpdatesTableExists(MySqlConnection connection)
        {
            string createTableQuery = @"
                CREATE TABLE IF NOT EXISTS migration_updates (
                    Id INT AUTO_INCREMENT PRIMARY KEY,
                    ScriptName VARCHAR(255) NOT NULL,
                    AppliedOn DATETIME NOT NULL,
                    Status VARCHAR(20) NOT NULL,
                    Logs TEXT
                );";
            using (var command = new MySqlCommand(createTableQuery, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}

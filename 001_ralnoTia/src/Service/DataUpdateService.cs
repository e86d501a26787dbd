using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Configuration;
using ralnoTia.Common;

namespace ralnoTia.Service
{
    /// <summary>
    /// Applies dated .sql scripts from embedded resources and from the Migrations folder, once
    /// each, and records every outcome in migration_updates.
    /// </summary>
    public class DataUpdateService
    {
        private readonly string _migrationsPath;
        private List<string> _skippedScripts;

        // Constructor to accept the migrations path
        public DataUpdateService(string migrationsPath)
        {
            _migrationsPath = migrationsPath;
            _skippedScripts = new List<string>();
        }

        /// <summary>
        /// Gets a list of SQL scripts that need to be executed.
        /// </summary>
        /// <returns>List of script file names.</returns>
        public List<string> GetScriptsToExecute()
        {
            string connString = GetConnectionString();

            using (var connection = new MySqlConnection(connString))
            {
                connection.Open();

                // Ensure migration_updates table exists
                Ensuremigration_updatesTableExists(connection);

                // Get applied scripts from the database
                List<string> executedScripts = GetExecutedScripts(connection);

                var assembly = Assembly.GetExecutingAssembly();

                // Filter and sort embedded resources by date in the filename
                var resourceNames = assembly.GetManifestResourceNames()
                    .Where(resource => resource.StartsWith("ralnoTia.Migrations.")
                                       && !resource.Contains(".init.")
                                       && resource.EndsWith(".sql"))
                    .OrderBy(resource => GetDateFromFileName(resource));

                // Logging script names being fetched
                Console.WriteLine("Embedded SQL Resources Found:");
                // The query is lazy, so this loop and the filter below each enumerate the
                // resources again.
                foreach (var resource in resourceNames)
                {
                    Console.WriteLine(resource);
                }

                // Return the scripts not yet executed
                var scriptsToExecute = resourceNames
                    .Where(resource => !executedScripts.Contains(GetFileNameFromResource(resource)))
                    .Select(resource => GetFileNameFromResource(resource))
                    .ToList();

                return scriptsToExecute;
            }
        }

        /// <summary>
        /// Runs all scripts not yet executed and reports the skipped ones.
        /// </summary>
        public (bool, List<string>) Start()
        {
            _skippedScripts.Clear();
            string connString = GetConnectionString();

            using (var connection = new MySqlConnection(connString))
            {
                connection.Open();

                // Ensure migration_updates table exists
                Ensuremigration_updatesTableExists(connection);

                // Get applied scripts from the database
                List<string> executedScripts = GetExecutedScripts(connection);

                var assembly = Assembly.GetExecutingAssembly();

                // 1) Get embedded .sql files (excluding /init.)
                var embeddedScripts = assembly.GetManifestResourceNames()
                    .Where(resource => resource.StartsWith("ralnoTia.Migrations.")
                                      && !resource.Contains(".init.")
                                      && resource.EndsWith(".sql"))
                    .OrderBy(resource => GetDateFromFileName(resource));

                // 2) Get local .sql files from the _migrationsPath folder
                var localScripts = Directory.GetFiles(_migrationsPath, "*.sql");

                // 3) Merge them into a single list
                var mergedScripts = embeddedScripts.Select(r => GetFileNameFromResource(r))
                                  .Concat(localScripts.Select(Path.GetFileName))
                                  .Distinct(StringComparer.OrdinalIgnoreCase)
                                  .ToList();

                // 4) Explicitly sort the merged list by date (ascending)
                var sortedMerged = mergedScripts.OrderBy(scriptName => GetDateFromFileName(scriptName)).ToList();

                // 5) Now find scripts not yet executed
                var scriptsToExecute = sortedMerged
                    .Where(scriptName => !executedScripts.Contains(scriptName))
                    .ToList();

                // 6) Execute in chronological order
                foreach (var scriptName in scriptsToExecute)
                {
                    var fileName = GetFileNameFromResource(scriptName);

                    // Skip if already executed
                    if (executedScripts.Contains(fileName))
                    {
                        Console.WriteLine("Skipping already executed script: " + fileName);
                        continue;
                    }

                    try
                    {
                        // Get the content of the script
                        string scriptContent = GetScriptContent(scriptName);
                        // Statements failing with a non-critical error code are only logged as
                        // warnings; any other failing statement aborts the script.
                        ExecuteScriptContent(connection, scriptContent, fileName);

                        // Record successful execution
                        RecordScriptExecution(connection, fileName);
                        Console.WriteLine("Successfully executed script: " + fileName);
                    }
                    catch (MySqlException ex)
                    {
                        // Reached for statements failing with other error codes, and for failures
                        // such as the record insert itself.
                        HandleScriptExecutionError(ex, connection, fileName);
                    }
                    catch (Exception ex)
                    {
                        _skippedScripts.Add(fileName);
                        var msg = "Error executing script " + fileName + ": " + ex.Message;
                        LogError(msg);
                        RecordSkippedScript(connection, fileName, msg);
                    }
                }
            }

            // Return the tuple: (IsSuccess, List<SkippedScripts>)
            return (_skippedScripts.Count == 0, _skippedScripts);
        }

        private void ExecuteScriptContent(MySqlConnection connection, string scriptContent, string scriptName)
        {
            // Splitting on every ';' also splits semicolons inside string literals and procedure
            // bodies, so scripts must avoid them.
            string[] commands = scriptContent.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string command in commands)
            {
                string trimmed = command.Trim();
                if (!string.IsNullOrEmpty(trimmed))
                {
                    try
                    {
                        using (var cmd = new MySqlCommand(trimmed, connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (MySqlException mEx)
                    {
                        LogWarning("Error executing command in script " + scriptName + ": " + mEx.Message);
                        LogWarning("Problematic command: " + trimmed);
                        if (!new[] { 1050, 1054, 1060, 1061, 1062 }.Contains(mEx.Number))
                        {
                            throw;
                        }
                    }
                }
            }
        }

        private void HandleScriptExecutionError(MySqlException ex, MySqlConnection connection, string scriptName)
        {
            // MySQL codes for table exists, unknown column, duplicate column, duplicate key name
            // and duplicate entry. These mostly mean the change is already present, so the script
            // is recorded as executed.
            int[] nonCriticalErrorCodes = { 1050, 1054, 1060, 1061, 1062 };
            if (nonCriticalErrorCodes.Contains(ex.Number))
            {
                LogWarning("Non-critical error in script " + scriptName + ": " + ex.Message);
                RecordScriptExecution(connection, scriptName);
            }
            else
            {
                _skippedScripts.Add(scriptName);
                var msg = "Error executing script " + scriptName + ": " + ex.Message;
                LogError(msg);
                RecordSkippedScript(connection, scriptName, msg);
            }
        }

        /// <summary>
        /// Utility to strip namespace prefixes from an embedded resource name
        /// for a cleaner script name.
        /// </summary>
        private string GetFileNameFromResource(string resourceName)
        {
            // Keeps the last two dot-separated parts: "ralnoTia.Migrations.20240101_add.sql"
            // becomes "20240101_add.sql". A name with more dots keeps only its final segment
            // before the extension.
            var parts = resourceName.Split('.');
            return parts.Length > 1
                ? string.Join(".", parts.Skip(parts.Length - 2))
                : resourceName;
        }

        /// <summary>
        /// Retrieves script content either from embedded resources (if found)
        /// or from the local file system.
        /// </summary>
        private string GetScriptContent(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // 1) Try to find the embedded resource ending with resourceName
            var embeddedMatch = assembly
                .GetManifestResourceNames()
                .FirstOrDefault(r => r.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            if (embeddedMatch != null)
            {
                using (Stream stream = assembly.GetManifestResourceStream(embeddedMatch))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }

            // 2) If not found embedded, look in _migrationsPath folder
            string localPath = Path.Combine(_migrationsPath, resourceName);
            if (File.Exists(localPath))
            {
                return File.ReadAllText(localPath);
            }

            throw new FileNotFoundException($"Could not find script {resourceName} in embedded resources or local folder.");
        }

        private void ExecuteScript(MySqlConnection connection, string scriptPath)
        {
            string scriptContent = File.ReadAllText(scriptPath);
            string[] commands = scriptContent.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string command in commands)
            {
                string trimmedCommand = command.Trim();
                if (!string.IsNullOrEmpty(trimmedCommand))
                {
                    try
                    {
                        using (var cmd = new MySqlCommand(trimmedCommand, connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (MySqlException mEx)
                    {
                        LogWarning("Error executing command in script " + GetFileNameFromResource(scriptPath) + ": " + mEx.Message);
                        LogWarning("Problematic command: " + trimmedCommand);
                    }
                }
            }
        }

        private void RecordScriptExecution(MySqlConnection connection, string scriptName)
        {
            string insertQuery = "INSERT INTO migration_updates (ScriptName, AppliedOn, Status) VALUES (@ScriptName, @AppliedOn, 'Executed')";

            using (var command = new MySqlCommand(insertQuery, connection))
            {
                command.Parameters.AddWithValue("@ScriptName", scriptName);
                // Stores local time, not UTC.
                command.Parameters.AddWithValue("@AppliedOn", DateTime.Now);
                command.ExecuteNonQuery();
            }
        }

        // Record skipped script execution with logs
        private void RecordSkippedScript(MySqlConnection connection, string scriptName, string errorMessage)
        {
            string insertQuery = "INSERT INTO migration_updates (ScriptName, AppliedOn, Status, Logs) VALUES (@ScriptName, @AppliedOn, 'Skipped', @Logs)";

            using (var command = new MySqlCommand(insertQuery, connection))
            {
                command.Parameters.AddWithValue("@ScriptName", scriptName);
                command.Parameters.AddWithValue("@AppliedOn", DateTime.Now);
                command.Parameters.AddWithValue("@Logs", errorMessage);
                command.ExecuteNonQuery();
            }
        }

        // Ensures that the migration_updates table exists
        private void Ensuremigration_updatesTableExists(MySqlConnection connection)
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

        // Gets the list of already applied scripts
        private List<string> GetExecutedScripts(MySqlConnection connection)
        {
            var appliedScripts = new List<string>();
            string getAppliedScriptsQuery = "SELECT ScriptName FROM migration_updates WHERE Status = 'Executed'";

            using (var command = new MySqlCommand(getAppliedScriptsQuery, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    appliedScripts.Add(reader.GetString(0));
                }
            }

            return appliedScripts;
        }

        // Get the connection string and decrypt it
        private string GetConnectionString()
        {
            string encryptedConnString = ConfigurationManager.ConnectionStrings["mysql"].ToString();
            var connString = Encrypt.StringDecrypt(encryptedConnString);
            return connString;
        }

        // Log an error to file
        private void LogError(string message)
        {
            string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataUpdateErrors.log");
            using (StreamWriter writer = File.AppendText(logFilePath))
            {
                writer.WriteLine($"{DateTime.Now}: {message}");
            }
            Console.WriteLine("Error: " + message);
        }

        // Log a warning
        private void LogWarning(string message)
        {
            string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataUpdateWarnings.log");
            using (StreamWriter writer = File.AppendText(logFilePath))
            {
                writer.WriteLine($"{DateTime.Now}: {message}");
            }
            Console.WriteLine("Warning: " + message);
        }

        // Extracts and parses the date from file names in the format YYYYMMDD_...
        private DateTime GetDateFromFileName(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // Only the text before the first '_' is read, so "20240131_x.sql" gives 31 Jan 2024.
            string datePart = fileName.Split('_')[0];
            if (DateTime.TryParseExact(datePart, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            // Undated names sort before every dated script.
            return DateTime.MinValue;
        }
    }
}

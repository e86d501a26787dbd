// Stand-in for MySqlBackup.NET (its MySql.Data build is not served). ExportToFile writes a plain SQL dump
// of the connection's current database through the caller's MySqlCommand and its open connection: for
// each table DROP + SHOW CREATE TABLE + its rows as INSERTs, then the views. `mysql db < file` restores it.
// (MySql.Data drops the password from an opened connection's string, so no second connection is made.)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MySql.Data.Types;

namespace MySql.Data.MySqlClient
{
    public class MySqlBackup : IDisposable
    {
        private const int MaxInsertLength = 1 << 20;
        private readonly MySqlCommand command;

        public MySqlBackup(MySqlCommand cmd)
        {
            command = cmd;
        }

        /// <summary>
        /// Writes only tables, their rows and views, unlike MySqlBackup.NET, which by default also
        /// exports stored procedures, functions, triggers and events.
        /// </summary>
        public void ExportToFile(string filePath)
        {
            var tables = new List<(string Name, bool IsView)>();
            foreach (object[] row in Query("SHOW FULL TABLES"))
                tables.Add((Text(row[0]), string.Equals(Text(row[1]), "VIEW", StringComparison.OrdinalIgnoreCase)));

            using var writer = new StreamWriter(filePath, false, new UTF8Encoding(false));
            writer.WriteLine("SET NAMES utf8mb4;");
            writer.WriteLine("SET FOREIGN_KEY_CHECKS=0;");
            writer.WriteLine("SET SQL_MODE='NO_AUTO_VALUE_ON_ZERO';");
            foreach (var (name, _) in tables.FindAll(t => !t.IsView))
            {
                string table = Name(name);
                writer.WriteLine();
                writer.WriteLine($"DROP TABLE IF EXISTS {table};");
                writer.WriteLine(Text(Query($"SHOW CREATE TABLE {table}")[0][1]) + ";");
                WriteRows(writer, table);
            }
            foreach (var (name, _) in tables.FindAll(t => t.IsView))
            {
                writer.WriteLine();
                writer.WriteLine($"DROP VIEW IF EXISTS {Name(name)};");
                writer.WriteLine(Text(Query($"SHOW CREATE VIEW {Name(name)}")[0][1]) + ";");
            }
            writer.WriteLine();
            writer.WriteLine("SET FOREIGN_KEY_CHECKS=1;");
        }

        public void Dispose() { }

        private List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            command.CommandText = sql;
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        private void WriteRows(StreamWriter writer, string table)
        {
            command.CommandText = $"SELECT * FROM {table}";
            using MySqlDataReader reader = command.ExecuteReader();
            var insert = new StringBuilder();
            while (reader.Read())
            {
                insert.Append(insert.Length == 0 ? $"INSERT INTO {table} VALUES\n(" : ",\n(");
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (i > 0) insert.Append(',');
                    object value;
                    try { value = reader.GetValue(i); }
                    catch (MySqlConversionException) { value = "0000-00-00 00:00:00"; } // a zero date
                    insert.Append(Literal(value));
                }
                insert.Append(')');
                if (insert.Length > MaxInsertLength) Flush(writer, insert);
            }
            Flush(writer, insert);
        }

        private static void Flush(StreamWriter writer, StringBuilder insert)
        {
            if (insert.Length == 0) return;
            writer.Write(insert);
            writer.WriteLine(";");
            insert.Clear();
        }

        private static string Text(object value) => value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value);

        private static string Name(string name) => "`" + name.Replace("`", "``") + "`";

        private static string Literal(object value) => value switch
        {
            null or DBNull => "NULL",
            bool b => b ? "1" : "0",
            byte[] bytes => bytes.Length == 0 ? "''" : "0x" + Convert.ToHexString(bytes),
            DateTime d => "'" + d.ToString(d.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'",
            MySqlDateTime m => m.IsValidDateTime ? Literal(m.GetDateTime()) : "'0000-00-00 00:00:00'",
            TimeSpan t => "'" + (t < TimeSpan.Zero ? "-" : "") + ((long)t.Duration().TotalHours).ToString(CultureInfo.InvariantCulture) + t.Duration().ToString(@"\:mm\:ss\.ffffff", CultureInfo.InvariantCulture) + "'",
            string s => Quote(s),
            IFormattable f and not Guid => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Quote(Convert.ToString(value, CultureInfo.InvariantCulture)),
        };

        private static string Quote(string s)
        {
            var quoted = new StringBuilder(s.Length + 2).Append('\'');
            foreach (char c in s)
                quoted.Append(c switch
                {
                    '\\' => "\\\\", '\'' => "\\'", '\0' => "\\0", '\n' => "\\n", '\r' => "\\r", '\x1a' => "\\Z",
                    _ => c.ToString(),
                });
            return quoted.Append('\'').ToString();
        }
    }
}

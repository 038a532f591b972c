/*
 * Maps object types onto a SQL Server Compact database file at DOHelper.DatabasePath, opening a
 * new connection for every call. Fetch, Save and Delete use the type's name as the table name and
 * match columns to public read-write properties of simple types by name, ignoring case. Save uses
 * the object's Id to choose between inserting and updating. InitialiseDatabase runs the embedded
 * Schema.sql statements and skips CREATE TABLE for tables that already exist, while ClearDatabase
 * drops all tables so that the next initialise rebuilds them. GetSqlCommands and
 * ExecuteSqlCommands let callers run other embedded scripts, and BackupDatabase copies the file
 * beside itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The local database store. Each kept type has a table of its own name whose columns are
    /// named after the type's properties.
    /// </summary>
    public class SqlCeDataProvider : DataProvider
    {
        /// <summary>
        /// GetSqlCommands matches this against the manifest resource names as a name ending in
        /// ".Schema.sql".
        /// </summary>
        private const string SchemaResourceName = "Schema";

        public SqlCeDataProvider()
        {
        }

        public override string DatabasePath
        {
            get { return DOHelper.DatabasePath; }
        }

        /// <summary>
        /// The string is built on every use, so each new connection follows whatever path
        /// DatabasePath returns at that moment.
        /// </summary>
        private string ConnectionString
        {
            get { return "Data Source=" + DatabasePath + ";"; }
        }

        /// <summary>
        /// Creates the tables of the schema that are missing; tables already there keep their rows.
        /// </summary>
        public override void InitialiseDatabase()
        {
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                foreach (string command in GetSqlCommands(SchemaResourceName))
                {
                    // The table name is the first word after CREATE TABLE, with an optional
                    // opening bracket, so "CREATE TABLE [TimeEntry] (" yields TimeEntry.
                    // Statements that are not CREATE TABLE do not match, so they run again on
                    // every call.
                    Match match = Regex.Match(command, @"CREATE\s+TABLE\s+\[?(\w+)", RegexOptions.IgnoreCase);
                    if (match.Success && TableExists(connection, match.Groups[1].Value))
                    {
                        continue;
                    }
                    // Only the text before the first parenthesis is logged, for example "CREATE
                    // TABLE [TimeEntry]".
                    LogHelper.LogInfo("SqlCeDataProvider.InitialiseDatabase() - " + command.Split('(')[0].Trim());
                    using (var sqlCommand = new SqlCeCommand(command, connection))
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Drops every table, so the next InitialiseDatabase creates them afresh.
        /// </summary>
        public override void ClearDatabase()
        {
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                // All the names are read first, so no table is dropped while the reader that lists
                // them is still open.
                var tables = new List<string>();
                using (var command = new SqlCeCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES", connection))
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(Convert.ToString(reader.GetValue(0)));
                    }
                }
                foreach (string table in tables)
                {
                    using (var command = new SqlCeCommand("DROP TABLE [" + table + "]", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public override List<T> Fetch<T>()
        {
            var result = new List<T>();
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT * FROM [" + typeof(T).Name + "]", connection))
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The true argument also allows types whose parameterless constructor is
                        // not public.
                        var item = (T)Activator.CreateInstance(typeof(T), true);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Columns with no matching simple property are skipped, and so are
                            // NULL values, so those properties keep the value the constructor gave
                            // them.
                            PropertyInfo property = FindProperty(typeof(T), reader.GetName(i));
                            if (property != null && !reader.IsDBNull(i))
                            {
                                property.SetValue(item, ToPropertyValue(reader.GetValue(i), property.PropertyType), null);
                            }
                        }
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts an object whose Id is 0 and gives it the new row's id; updates any other.
        /// </summary>
        public override void Save<T>(T obj)
        {
            string table = typeof(T).Name;
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                // The column list comes from the table, not from the type. A property with no
                // column is never written, and a column with no suitable property is left out of
                // the statement. Id is left out because it only appears in the WHERE clause or is
                // assigned by the database.
                List<PropertyInfo> properties = GetColumns(connection, table)
                    .Where(c => !string.Equals(c, "Id", StringComparison.OrdinalIgnoreCase))
                    .Select(c => FindProperty(typeof(T), c))
                    .Where(p => p != null)
                    .ToList();

                string sql;
                // An Id of 0 marks an object that has never been saved.
                if (obj.Id == 0)
                {
                    // Parameters are numbered by their position in properties. Columns Date and
                    // Hours give "INSERT INTO [T] ([Date], [Hours]) VALUES (@p0, @p1)". The UPDATE
                    // uses the same numbering, so one loop adds the values for both.
                    sql = "INSERT INTO [" + table + "] (" + string.Join(", ", properties.Select(p => "[" + p.Name + "]")) +
                          ") VALUES (" + string.Join(", ", properties.Select((p, i) => "@p" + i)) + ")";
                }
                else
                {
                    sql = "UPDATE [" + table + "] SET " + string.Join(", ", properties.Select((p, i) => "[" + p.Name + "] = @p" + i)) +
                          " WHERE Id = @id";
                }

                using (var command = new SqlCeCommand(sql, connection))
                {
                    for (int i = 0; i < properties.Count; i++)
                    {
                        // Enum values are stored as Int32, and every other value is passed through
                        // unchanged.
                        command.Parameters.AddWithValue("@p" + i, ToColumnValue(properties[i].GetValue(obj, null)));
                    }
                    if (obj.Id != 0)
                    {
                        command.Parameters.AddWithValue("@id", obj.Id);
                    }
                    command.ExecuteNonQuery();
                }

                // The new id is read on the same connection straight after the insert. From then
                // on obj.Id is nonzero, so a later Save updates this row.
                if (obj.Id == 0)
                {
                    using (var command = new SqlCeCommand("SELECT @@IDENTITY", connection))
                    {
                        obj.Id = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
        }

        public override void Delete<T>(T obj)
        {
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                // An Id that matches no row deletes nothing and raises no error.
                using (var command = new SqlCeCommand("DELETE FROM [" + typeof(T).Name + "] WHERE Id = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", obj.Id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies the file beside itself, the copy named with the date and time to the millisecond, so that
        /// the copies taken before patches run in the same second are all kept.
        /// </summary>
        public override void BackupDatabase()
        {
            string path = DatabasePath;
            // When the database file does not exist there is nothing to copy, and no error is
            // raised.
            if (!File.Exists(path))
            {
                return;
            }
            // An underscore and a 17-digit stamp (year, month, day, hour, minute, second,
            // millisecond) go before the extension. File.Copy does not overwrite, so an existing
            // copy with the same name makes it throw.
            string backup = Path.Combine(Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(path));
            File.Copy(path, backup);
            LogHelper.LogInfo("SqlCeDataProvider.BackupDatabase() - Database copied to " + backup);
        }

        /// <summary>
        /// The statements of the embedded SQL resource of that name, split at ';', without comment lines.
        /// </summary>
        public override string[] GetSqlCommands(string resourceName)
        {
            Assembly assembly = typeof(SqlCeDataProvider).Assembly;
            // The leading dot in the pattern stops "Schema" from matching a resource whose name
            // ends in "OldSchema.sql". The first match wins, ignoring case.
            string name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("." + resourceName + ".sql", StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new ArgumentException("No SQL resource named " + resourceName, "resourceName");
            }

            string text;
            using (Stream stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            // Only whole lines whose first non-blank characters are "--" are removed; a "--" after
            // code on the same line stays in the text.
            string withoutComments = string.Join("\n", text.Split('\n').Where(line => !line.TrimStart().StartsWith("--")));
            // Empty pieces, such as the one after the final ';', are dropped.
            return withoutComments.Split(';')
                .Select(command => command.Trim())
                .Where(command => command.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// The statements run in order on one connection with no transaction. If one fails, those
        /// before it stay applied and the rest do not run.
        /// </summary>
        public override void ExecuteSqlCommands(string[] commands)
        {
            using (var connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                foreach (string sql in commands)
                {
                    using (var command = new SqlCeCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static bool TableExists(SqlCeConnection connection, string table)
        {
            // Looks up the exact table name in INFORMATION_SCHEMA; any count above zero means the
            // table exists.
            using (var command = new SqlCeCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @table", connection))
            {
                command.Parameters.AddWithValue("@table", table);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        private static List<string> GetColumns(SqlCeConnection connection, string table)
        {
            var columns = new List<string>();
            // Ordering by ORDINAL_POSITION makes Save's property list, and so its @p numbering,
            // follow the table's column order.
            using (var command = new SqlCeCommand(
                "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION", connection))
            {
                command.Parameters.AddWithValue("@table", table);
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(Convert.ToString(reader.GetValue(0)));
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// The public read-write property of a plain value type (or string) named as the column.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string column)
        {
            // IgnoreCase lets a column named "hours" match a property named Hours.
            PropertyInfo property = type.GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Properties without a getter, properties without a public setter, and indexers are
            // all rejected.
            if (property == null || !property.CanRead || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
            {
                return null;
            }
            Type propertyType = property.PropertyType;
            // Only primitives, enums, string, decimal, DateTime and Guid qualify. Nullable types
            // such as int? are not primitive, so such properties are never read or written.
            return propertyType.IsPrimitive || propertyType.IsEnum || propertyType == typeof(string) || propertyType == typeof(decimal)
                || propertyType == typeof(DateTime) || propertyType == typeof(Guid)
                ? property
                : null;
        }

        /// <summary>
        /// Enums go through Int32, so a stored 2 becomes the enum member whose value is 2. Guids
        /// are kept as they are or parsed from text. Everything else uses Convert.ChangeType, so a
        /// stored int can fill a long property.
        /// </summary>
        private static object ToPropertyValue(object value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt32(value));
            }
            if (type == typeof(Guid))
            {
                return value is Guid ? value : new Guid(Convert.ToString(value));
            }
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// Enums are written as Int32, matching how ToPropertyValue reads them back.
        /// </summary>
        private static object ToColumnValue(object value)
        {
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            return value;
        }
    }
}

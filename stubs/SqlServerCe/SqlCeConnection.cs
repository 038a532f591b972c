// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the connection hands on to SQLite through Mono.Data.Sqlite.
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection _connection;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
            _connection = new SqliteConnection(ToSqliteConnectionString(connectionString));
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State
        {
            get { return _connection.State; }
        }

        internal SqliteConnection Inner
        {
            get { return _connection; }
        }

        /// <summary>
        /// Opens the file and reads its header, so that a file that is no database fails here as
        /// it does with the real engine.
        /// </summary>
        public void Open()
        {
            try
            {
                _connection.Open();
                using (var command = new SqliteCommand("PRAGMA schema_version", _connection))
                {
                    command.ExecuteScalar();
                }
            }
            catch (SqliteException ex)
            {
                _connection.Close();
                if (ex.ErrorCode == SQLiteErrorCode.NotADatabase || ex.ErrorCode == SQLiteErrorCode.Corrupt)
                {
                    throw new SqlCeInvalidDatabaseFormatException(ex.Message, ex);
                }
                throw;
            }
        }

        public void Close()
        {
            _connection.Close();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>
        /// Keeps the data source and turns its path into one native SQLite can open ('/' separators).
        /// </summary>
        internal static string ToSqliteConnectionString(string connectionString)
        {
            Match match = Regex.Match(connectionString ?? string.Empty, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            string path = match.Success ? match.Groups[1].Value.Trim() : string.Empty;
            return "Data Source=" + path.Replace('\\', '/') + ";Version=3;BinaryGUID=False;Enlist=N";
        }
    }
}

// Stand-in for SQL Server Compact (System.Data.SqlServerCe): commands run on SQLite through Mono.Data.Sqlite,
// after the few SQL Server Compact forms SQLite lacks are rewritten.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private const string ColumnsView =
            "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.type AS DATA_TYPE " +
            "FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table')";
        private const string TablesView =
            "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";

        private readonly SqliteCommand _command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _command = new SqliteCommand(Translate(commandText), connection.Inner);
            Parameters = new SqlCeParameterCollection(_command.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        internal SqliteCommand Inner
        {
            get { return _command; }
        }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(_command.ExecuteReader());
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The catalogue views, the identity column and @@IDENTITY of SQL Server Compact in SQLite's terms.
        /// </summary>
        internal static string Translate(string sql)
        {
            // The views give only the columns named above, unlike SQL Server Compact's fuller
            // catalogue views.
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", ColumnsView, RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", TablesView, RegexOptions.IgnoreCase);
            // The IDENTITY seed and increment are dropped, unlike SQL Server Compact, which uses
            // them for new keys.
            sql = Regex.Replace(sql, @"\bINT(EGER)?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY\b",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            return sql;
        }
    }
}

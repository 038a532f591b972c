// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the engine's file upgrade, done on SQLite.

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Rewrites the file in the current format of the engine (SQLite's VACUUM); a file that is no
        /// database fails with SqlCeInvalidDatabaseFormatException.
        /// </summary>
        public void Upgrade()
        {
            using (var connection = new SqlCeConnection(_connectionString))
            {
                connection.Open();
                using (var command = new SqlCeCommand("VACUUM", connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

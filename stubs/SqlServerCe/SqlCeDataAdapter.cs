// Stand-in for SQL Server Compact (System.Data.SqlServerCe): fills data sets through Mono.Data.Sqlite.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter : IDisposable
    {
        private readonly SqliteDataAdapter _adapter;

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            _adapter = new SqliteDataAdapter(selectCommand.Inner);
        }

        public int Fill(DataSet dataSet)
        {
            return _adapter.Fill(dataSet);
        }

        public void Dispose()
        {
            _adapter.Dispose();
        }
    }
}

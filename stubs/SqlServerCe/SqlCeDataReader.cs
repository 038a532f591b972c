// Stand-in for SQL Server Compact (System.Data.SqlServerCe): reads rows from a Mono.Data.Sqlite reader.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Lacks the real class's DbDataReader base; only these members.
    /// </summary>
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader _reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public int FieldCount
        {
            get { return _reader.FieldCount; }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public object GetValue(int ordinal)
        {
            return _reader.GetValue(ordinal);
        }

        public string GetName(int ordinal)
        {
            return _reader.GetName(ordinal);
        }

        public bool IsDBNull(int ordinal)
        {
            return _reader.IsDBNull(ordinal);
        }

        public void Close()
        {
            _reader.Close();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

// Stand-in for SQL Server Compact (System.Data.SqlServerCe): thrown when a file is not a database the engine can read.
namespace System.Data.SqlServerCe
{
    public class SqlCeInvalidDatabaseFormatException : Exception
    {
        public SqlCeInvalidDatabaseFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

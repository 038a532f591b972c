/*
 * Lets NHibernate reach SQLite through Mono.Data.Sqlite. It loads the connection and command types
 * by name from that assembly at run time.
 */
using NHibernate.Driver;

namespace Leap.Timesheet.Client.Data
{
    /// <summary>
    /// NHibernate driver for the SQLite provider that ships with Mono (Mono.Data.Sqlite).
    /// </summary>
    public class MonoSqliteDriver : ReflectionBasedDriver
    {
        public MonoSqliteDriver()
            : base("Mono.Data.Sqlite", "Mono.Data.Sqlite", "Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql { get { return true; } }
        public override bool UseNamedPrefixInParameter { get { return true; } }
        public override string NamedPrefix { get { return "@"; } }
        public override bool SupportsMultipleOpenReaders { get { return false; } }
    }
}

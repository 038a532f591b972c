/*
 * Builds one NHibernate session factory on first use and hands out short sessions on the SQLite
 * file in the application data folder; the factory maps the four entity types to tables. Each
 * save, update or delete opens its own session and transaction and commits. Each query lists its
 * rows before the session closes. BusinessLogic shares the same factory through OpenSession.
 * Exceptions from these methods reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Mapping.ByCode;

namespace Leap.Timesheet.Client.Data
{
    /// <summary>
    /// Reads and writes the entities of the local database through NHibernate. Each call runs in
    /// its own session, so the entities handed out are detached.
    /// </summary>
    public static class DOHelper
    {
        /// <summary>
        /// Guards the lazy build so two threads starting at once cannot each build a factory.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Stays null until the first session is asked for; if the build throws, it stays null and
        /// the next call tries again.
        /// </summary>
        private static ISessionFactory _sessionFactory;

        /// <summary>
        /// The local database file, as the upgrade and log-on code name it.
        /// </summary>
        public static string DatabasePath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "LEAP_Timesheet.sdf"); }
        }

        /// <summary>
        /// The connection string for the database file; native SQLite takes '/' separators only.
        /// </summary>
        private static string ConnectionString
        {
            // A path with backslashes such as A\B\LEAP_Timesheet.sdf becomes
            // A/B/LEAP_Timesheet.sdf. BinaryGUID=False stores Guid values as text, and Enlist=N
            // keeps connections out of ambient System.Transactions transactions.
            get { return "Data Source=" + DatabasePath.Replace('\\', '/') + ";Version=3;BinaryGUID=False;Enlist=N"; }
        }

        private static ISessionFactory SessionFactory
        {
            get
            {
                // The lock is taken on every access, not only the first, so each OpenSession
                // briefly waits on it.
                lock (_lock)
                {
                    if (_sessionFactory == null)
                    {
                        _sessionFactory = BuildSessionFactory();
                    }
                    return _sessionFactory;
                }
            }
        }

        private static ISessionFactory BuildSessionFactory()
        {
            var mapper = new ModelMapper();
            mapper.Class<TimeEntryEntity>(c =>
            {
                c.Table("TimeEntry");
                // No lazy proxies: entities come back as plain instances, which stay usable after
                // their session closes at the end of each query.
                c.Lazy(false);
                // The database generates the id on insert, so BusinessLogic sets Id to 0 before
                // Save and reads the new value back afterwards.
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                // Each mapped property becomes a column of the same name. A property left out here
                // is neither saved nor loaded, so each new entity property must be added to the
                // matching block.
                c.Property(x => x.ExternalId);
                c.Property(x => x.StaffId);
                c.Property(x => x.StaffEnteredById);
                c.Property(x => x.MatterId);
                c.Property(x => x.TaskId);
                c.Property(x => x.InvoiceId);
                c.Property(x => x.Description);
                c.Property(x => x.Comments);
                c.Property(x => x.DateStart);
                c.Property(x => x.TimeStart);
                c.Property(x => x.Elapsed);
                c.Property(x => x.UnitLength);
                c.Property(x => x.Rate);
                c.Property(x => x.Total);
                c.Property(x => x.IncludesTax);
                c.Property(x => x.IsBillable);
                c.Property(x => x.IsFirmTime);
                c.Property(x => x.IsDeleted);
                c.Property(x => x.IsHeld);
                c.Property(x => x.Version);
                c.Property(x => x.VersionOnServer);
                c.Property(x => x.Uuid);
                c.Property(x => x.TsSeqNumber);
                c.Property(x => x.LacSeqNumber);
                c.Property(x => x.InvoiceStatusSeqNumber);
                c.Property(x => x.IsFixedFee);
                c.Property(x => x.HoursQuantity);
            });
            mapper.Class<CostRecoveryEntity>(c =>
            {
                c.Table("CostRecovery");
                c.Lazy(false);
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                c.Property(x => x.ExternalId);
                c.Property(x => x.StaffId);
                c.Property(x => x.StaffEnteredById);
                c.Property(x => x.MatterId);
                c.Property(x => x.TaskId);
                c.Property(x => x.InvoiceId);
                c.Property(x => x.PaymentMethodId);
                c.Property(x => x.Description);
                c.Property(x => x.Comments);
                c.Property(x => x.DateStart);
                c.Property(x => x.TimeStart);
                c.Property(x => x.Quantity);
                c.Property(x => x.Each);
                c.Property(x => x.Total);
                c.Property(x => x.IncludesTax);
                c.Property(x => x.IsBillable);
                c.Property(x => x.IsFirmCost);
                c.Property(x => x.IsDeleted);
                c.Property(x => x.IsHeld);
                c.Property(x => x.PersonalExpense);
                c.Property(x => x.Version);
                c.Property(x => x.VersionOnServer);
                c.Property(x => x.Uuid);
                c.Property(x => x.TsSeqNumber);
                c.Property(x => x.LacSeqNumber);
                c.Property(x => x.InvoiceStatusSeqNumber);
            });
            // TsSeqNumber is an int here, while the entry tables hold it as a long.
            mapper.Class<TimeEntryPendingSynchroniseEntity>(c =>
            {
                c.Table("TimeEntryPendingSynchronise");
                c.Lazy(false);
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                c.Property(x => x.Uuid);
                c.Property(x => x.ExternalId);
                c.Property(x => x.LacSeqNumber);
                c.Property(x => x.TsSeqNumber);
                c.Property(x => x.LastSynchronisedDateTime);
            });
            mapper.Class<FirmDetailEntity>(c =>
            {
                c.Table("FirmDetail");
                c.Lazy(false);
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                c.Property(x => x.FirmCode);
                c.Property(x => x.UserName);
                c.Property(x => x.Password);
                c.Property(x => x.LacDatabaseGuid);
                c.Property(x => x.LacMacAddress);
                c.Property(x => x.Portability);
                c.Property(x => x.IsLockedOut);
                c.Property(x => x.IsResynch);
                c.Property(x => x.ResynchDate);
            });

            var configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
            {
                // The Mono SQLite driver with SQLite's SQL dialect, matching the connection string
                // above.
                db.Driver<MonoSqliteDriver>();
                db.Dialect<SQLiteDialect>();
                db.ConnectionString = ConnectionString;
            });
            // Plain ADO.NET transactions: the driver cannot take part in System.Transactions.
            configuration.SetProperty(NHibernate.Cfg.Environment.TransactionStrategy,
                typeof(NHibernate.Transaction.AdoNetTransactionFactory).AssemblyQualifiedName);
            // Only the classes registered above are compiled; any other entity type is unknown to
            // the sessions.
            configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
            return configuration.BuildSessionFactory();
        }

        internal static ISession OpenSession()
        {
            // The caller owns the session and must dispose it; every shown caller does so with
            // using.
            return SessionFactory.OpenSession();
        }

        public static void Save(object entity)
        {
            // Save inserts the row and fills Id with the generated value; if Commit is not
            // reached, disposing the transaction rolls it back.
            using (ISession session = OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.Save(entity);
                transaction.Commit();
            }
        }

        public static void Update(object entity)
        {
            // Update writes every mapped column of the row with this Id, so a property left null
            // clears its column.
            using (ISession session = OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.Update(entity);
                transaction.Commit();
            }
        }

        public static void Delete(object entity)
        {
            // The row is removed by Id; the other properties are not compared.
            using (ISession session = OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.Delete(entity);
                transaction.Commit();
            }
        }

        public static List<FirmDetailEntity> GetAllFirmDetail()
        {
            using (ISession session = OpenSession())
            {
                // Returns the whole table in no set order; the returned entities are detached.
                return session.CreateCriteria<FirmDetailEntity>().List<FirmDetailEntity>().ToList();
            }
        }

        public static List<TimeEntryPendingSynchroniseEntity> GetAllTimeEntryPendingSynchronise()
        {
            using (ISession session = OpenSession())
            {
                return session.CreateCriteria<TimeEntryPendingSynchroniseEntity>().List<TimeEntryPendingSynchroniseEntity>().ToList();
            }
        }

        public static List<TimeEntryPendingSynchroniseEntity> GetTimeEntryPendingSynchronise(ICriterion criterion)
        {
            using (ISession session = OpenSession())
            {
                // The criterion names properties of the pending entity, such as Uuid or
                // ExternalId.
                return session.CreateCriteria<TimeEntryPendingSynchroniseEntity>().Add(criterion).List<TimeEntryPendingSynchroniseEntity>().ToList();
            }
        }
    }
}

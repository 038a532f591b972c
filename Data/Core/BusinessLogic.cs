using System;
using System.Collections.Generic;
using System.Linq;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;
using NHibernate;
using NHibernate.Criterion;

namespace Leap.Timesheet.Client.Core
{
    /// <summary>
    /// The time entry and cost recovery queries and saves of the local database. Reads return
    /// null when the database cannot be read; saves return 0 when the row could not be written.
    /// </summary>
    public static class BusinessLogic
    {
        /// <summary>
        /// Entries of one staff member dated from the day of start up to the end of the day of end.
        /// </summary>
        public static List<TimeEntryEntity> GetTimeEntriesByDateRange(DateTime start, DateTime end, int staffId)
        {
            try
            {
                using (ISession session = DOHelper.OpenSession())
                {
                    return session.CreateCriteria<TimeEntryEntity>()
                        .Add(DateRange(start, end))
                        .Add(Restrictions.Eq("StaffId", staffId))
                        .List<TimeEntryEntity>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.GetTimeEntriesByDateRange() - Unable to read time entries.", ex);
                return null;
            }
        }

        /// <summary>
        /// Undeleted, uninvoiced entries in the date range that lack a matter (and are not firm
        /// time), or lack a task when the server requires one.
        /// </summary>
        public static List<TimeEntryEntity> GetIncompleteTimeEntriesByDateRange(DateTime start, DateTime end, bool taskRequired)
        {
            try
            {
                ICriterion missing = Restrictions.And(NotPositive("MatterId"), NotTrue("IsFirmTime"));
                if (taskRequired)
                {
                    missing = Restrictions.Or(missing, NotPositive("TaskId"));
                }

                using (ISession session = DOHelper.OpenSession())
                {
                    return session.CreateCriteria<TimeEntryEntity>()
                        .Add(DateRange(start, end))
                        .Add(NotTrue("IsDeleted"))
                        .Add(NotPositive("InvoiceId"))
                        .Add(missing)
                        .List<TimeEntryEntity>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.GetIncompleteTimeEntriesByDateRange() - Unable to read time entries.", ex);
                return null;
            }
        }

        public static TimeEntryEntity GetTimeEntry(Guid uuid)
        {
            try
            {
                using (ISession session = DOHelper.OpenSession())
                {
                    return FindByUuid<TimeEntryEntity>(session, uuid);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.GetTimeEntry() - Unable to read time entry " + uuid, ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts the entry, or updates the row with the same UUID, and returns the row's id.
        /// </summary>
        public static int SaveTimeEntry(TimeEntryEntity entity)
        {
            try
            {
                return SaveByUuid(entity, entity.Uuid);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.SaveTimeEntry() - Unable to save time entry " + entity.Uuid, ex);
                return 0;
            }
        }

        public static List<CostRecoveryEntity> GetCostRecoveriesByDateRange(DateTime start, DateTime end, int staffId)
        {
            try
            {
                using (ISession session = DOHelper.OpenSession())
                {
                    return session.CreateCriteria<CostRecoveryEntity>()
                        .Add(DateRange(start, end))
                        .Add(Restrictions.Eq("StaffId", staffId))
                        .List<CostRecoveryEntity>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.GetCostRecoveriesByDateRange() - Unable to read cost recoveries.", ex);
                return null;
            }
        }

        /// <summary>
        /// Undeleted, uninvoiced cost recoveries in the date range that lack a matter (and are not
        /// a firm cost) or have no positive total.
        /// </summary>
        public static List<CostRecoveryEntity> GetIncompleteCostRecoveriesByDateRange(DateTime start, DateTime end)
        {
            try
            {
                ICriterion missing = Restrictions.Or(
                    Restrictions.And(NotPositive("MatterId"), NotTrue("IsFirmCost")),
                    NotPositive("Total", 0m));

                using (ISession session = DOHelper.OpenSession())
                {
                    return session.CreateCriteria<CostRecoveryEntity>()
                        .Add(DateRange(start, end))
                        .Add(NotTrue("IsDeleted"))
                        .Add(NotPositive("InvoiceId"))
                        .Add(missing)
                        .List<CostRecoveryEntity>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.GetIncompleteCostRecoveriesByDateRange() - Unable to read cost recoveries.", ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts the cost recovery, or updates the row with the same UUID, and returns the row's id.
        /// </summary>
        public static int SaveCostRecovery(CostRecoveryEntity entity)
        {
            try
            {
                return SaveByUuid(entity, entity.Uuid);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("BusinessLogic.SaveCostRecovery() - Unable to save cost recovery " + entity.Uuid, ex);
                return 0;
            }
        }

        private static int SaveByUuid<T>(T entity, Guid? uuid) where T : Data.Base.BusinessBase<int>
        {
            using (ISession session = DOHelper.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                T existing = uuid.HasValue ? FindByUuid<T>(session, uuid.Value) : null;
                if (existing != null)
                {
                    entity.Id = existing.Id;
                    session.Evict(existing);
                    session.Update(entity);
                }
                else
                {
                    entity.Id = 0;
                    session.Save(entity);
                }
                transaction.Commit();
                return entity.Id;
            }
        }

        private static T FindByUuid<T>(ISession session, Guid uuid) where T : class
        {
            return session.CreateCriteria<T>()
                .Add(Restrictions.Eq("Uuid", uuid))
                .SetMaxResults(1)
                .UniqueResult<T>();
        }

        /// <summary>
        /// Whole days: from the start of the first day to the end of the last.
        /// </summary>
        private static ICriterion DateRange(DateTime start, DateTime end)
        {
            return Restrictions.And(
                Restrictions.Ge("DateStart", start.Date),
                Restrictions.Lt("DateStart", end.Date.AddDays(1)));
        }

        private static ICriterion NotPositive(string property, object zero = null)
        {
            return Restrictions.Or(Restrictions.IsNull(property), Restrictions.Le(property, zero ?? 0));
        }

        private static ICriterion NotTrue(string property)
        {
            return Restrictions.Or(Restrictions.IsNull(property), Restrictions.Eq(property, false));
        }
    }
}

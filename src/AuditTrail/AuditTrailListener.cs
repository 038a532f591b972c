/*
 * Writes an audit trail of user activity and saves through an AuditTrailLogger. The constructor
 * subscribes to the application's row, column, cell, status, worksheet, closing and start events,
 * and to two static audit sources; Started then subscribes to the data provider's save results.
 * When the active row changes, CurrentRow moves the property-change and save subscriptions from
 * the old row to the new one, so only the selected row's edits and saves are logged. The logger is
 * created on first use, and only once the application has an active user.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Data;

namespace Leap.Timesheet.ObjectModel.AuditTrail
{
    internal class AuditTrailListener : IDisposable
    {
        private readonly Application _application;
        /// <summary>
        /// Created lazily by Logger from the active user's initials and released by Dispose.
        /// </summary>
        private AuditTrailLogger _logger;
        /// <summary>
        /// Row whose events are currently subscribed. _currentTimeEntry and _currentCostRecovery
        /// hold the same object cast to each type, or null when it is not that type.
        /// </summary>
        private IRow _currentRow;
        private TimeEntry _currentTimeEntry;
        private CostRecovery _currentCostRecovery;

        public AuditTrailListener(Application application)
        {
            _application = application;

            _application.Worksheets.ActiveRowChanged += ActiveRowChanged;
            _application.Worksheets.ActiveColumnChanged += ActiveColumnChanged;

            _application.Worksheets.CostRecoveryActiveRowChanged += ActiveRowChanged;
            _application.Worksheets.CostRecoveryActiveColumnChanged += ActiveColumnChanged;

            _application.LeavingCostRecoveryCell += NewCostRecoveryCreated;
            _application.LeavingTimeEntryCell += NewTimeEntryCreated;

            _application.StatusChanged += StatusChanged;

            _application.Worksheets.WorksheetActivated += WorksheetActivated;
            _application.Closing += Closing;

            _application.Started += Started;

            // Messages from these two static sources are written straight to the log.
            EntityTranslatorService.AuditEvent += LogMessage;
            LacSynchroniser.AuditEvent += LogMessage;
        }

        void LogMessage(string auditMessage)
        {
            Logger.WriteLine(auditMessage);
        }

        /// <summary>
        /// The data provider's save events are subscribed here, when Started fires, rather than in
        /// the constructor.
        /// </summary>
        private void Started(object sender, EventArgs e)
        {
            _application.LaDataProvider.TimeEntrySaved += TimeEntrySaved;
            _application.LaDataProvider.TimeEntrySaveFailed += TimeEntrySaveFailed;
            _application.LaDataProvider.CostRecoverySaved += CostRecoverySaved;
            _application.LaDataProvider.CostRecoverySaveFailed += CostRecoverySaveFailed;
        }

        /// <summary>
        /// Writes the failure details from the save call alongside the entry's Id.
        /// </summary>
        void CostRecoverySaveFailed(LaCostRecovery entry, string errorDescription, int statusNumber, string statusDescription)
        {
            Logger.WriteLine("Cost Recovery save to LAC FAILED. Id={0} Error='{1}' Status={2} Status Description='{3}'",
                             entry.Id, errorDescription, statusNumber, statusDescription);
        }

        void TimeEntrySaveFailed(LaTimeEntry entry, string errorDescription, int statusNumber, string statusDescription)
        {
            Logger.WriteLine("Time Entry save to LAC FAILED. Id={0} Error='{1}' Status={2} Status Description='{3}'",
                             entry.Id, errorDescription, statusNumber, statusDescription);
        }

        void CostRecoverySaved(object sender, DataEventArgs<LaCostRecovery> e)
        {
            Logger.WriteLine("Cost Recovery saved to LAC. Id = " + e.Data.Id);
        }

        void TimeEntrySaved(object sender, DataEventArgs<LaTimeEntry> e)
        {
            Logger.WriteLine("Time Entry saved to LAC. Id = " + e.Data.Id);
        }

        private void Closing(object sender, EventArgs e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("Closing");
        }

        private void WorksheetActivated(object sender, DataEventArgs<Worksheet> e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("Switched to {0} worksheet", e.Data.Name);
        }

        private void StatusChanged(object sender, DataEventArgs<string> e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("Status: " + e.Data);
        }

        private void NewCostRecoveryCreated(object sender, EventArgs e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("New Cost Recovery created");
        }

        private void NewTimeEntryCreated(object sender, EventArgs e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("New Time Entry created");
        }

        private IRow CurrentRow
        {
            get { return _currentRow; }
            // Detaches every handler from the outgoing row before attaching to the incoming one,
            // so a row reassigned to itself is not subscribed twice. A null value only detaches.
            set
            {
                if (_currentRow != null)
                {
                    _currentRow.PropertyChanged -= PropertyChanged;
                    if (_currentTimeEntry != null)
                    {
                        _currentTimeEntry.SaveCompleted -= SaveCompleted;
                        _currentTimeEntry.Saved -= Saved;
                    }
                    if (_currentCostRecovery != null)
                    {
                        _currentCostRecovery.SaveCompleted -= SaveCompleted;
                        _currentCostRecovery.Saved -= Saved;
                    }
                }

                _currentRow = value;

                if (_currentRow != null)
                {
                    _currentRow.PropertyChanged += PropertyChanged;
                    // The 'as' casts also reset the typed reference that does not match the new
                    // row, so a stale entry of the other type is not detached on the next change.
                    _currentTimeEntry = _currentRow as TimeEntry;
                    if (_currentTimeEntry != null)
                    {
                        _currentTimeEntry.Saved += Saved;
                        _currentTimeEntry.SaveCompleted += SaveCompleted;
                    }
                    _currentCostRecovery = _currentRow as CostRecovery;
                    if (_currentCostRecovery != null)
                    {
                        _currentCostRecovery.Saved += Saved;
                        _currentCostRecovery.SaveCompleted += SaveCompleted;
                    }
                }

            }
        }

        private void Saved(object sender, EventArgs e)
        {
            Logger.WriteLine("Saved");
        }

        private void SaveCompleted(object sender, EventArgs e)
        {
            Logger.WriteLine("Save completed");
        }

        /// <summary>
        /// Reads the new value by reflection using the event's property name. Empty or unknown
        /// names are skipped.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (string.IsNullOrEmpty(propertyName))
                return;
            var property = sender.GetType().GetProperty(propertyName);
            if (property == null)
                return;
            var value = property.GetValue(sender, null);

            // The value is formatted with its ToString; a null value prints as empty quotes.
            Logger.WriteLine("{0} changed to '{1}'", propertyName, value);
        }

        private void ActiveColumnChanged(object sender, DataEventArgs<Column> e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("{0} column selected", e.Data.HeaderText);
        }

        /// <summary>
        /// Returns before CurrentRow is updated when there is no logger yet, so row tracking starts
        /// only after an active user exists.
        /// </summary>
        private void ActiveRowChanged(object sender, DataEventArgs<IRow> e)
        {
            if (Logger == null)
                return;

            Logger.WriteLine("{0} selected", GetRowDescription(e.Data));
            CurrentRow = e.Data;
        }

        /// <summary>
        /// For example, a TimeEntry row implementing IPrimaryKey with Id 17 gives "TimeEntry ID
        /// 17". A row without IPrimaryKey gives only its class name after a fixed prefix.
        /// </summary>
        private string GetRowDescription(IRow row)
        {
            var className = row.GetType().Name;
            var primaryKey = row as IPrimaryKey;
            if (primaryKey == null)
                return "Unrecognised IRow class: " + className;

            return string.Format("{0} ID {1}", className, primaryKey.Id);
        }

        #region Logging Methods
        /// <summary>
        /// Returns null until the application has an active user. After that, one logger is kept,
        /// named from the user's initials at that moment.
        /// </summary>
        private AuditTrailLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    if (_application.ActiveUser == null)
                        return null;

                    _logger = new AuditTrailLogger(_application.ActiveUser.Initials);
                }

                return _logger;
            }
        }


        /// <summary>
        /// Formats a data-provider time entry on one line, reporting the billed-by staff and
        /// TotalIncludingTax.
        /// </summary>
        public static string LaTimeEntryToString(LaTimeEntry entry)
        {
            return string.Format("Time entry: Id:{0} Bill Staff:{1} Entered by:{2} Matter:{3} TaskId:{4} Description:'{5}' Units:{6} TotalIncTax:{7} Deleted:{8}", entry.Id, entry.StaffBilledById, entry.StaffEnteredById, entry.MatterId, entry.TaskId, entry.Description, entry.Units, entry.TotalIncludingTax, entry.Deleted);
        }

        /// <summary>
        /// Counterpart for the grid's TimeEntry: it reports StaffId as the billing staff, Total
        /// instead of the tax-inclusive total, and IsDeleted.
        /// </summary>
        public static string TimeEntryToString(TimeEntry entry)
        {
            return string.Format("Time entry: Id:{0} Bill Staff:{1} Entered by:{2} Matter:{3} TaskId:{4} Description:'{5}' Units:{6} Total:{7} Deleted:{8}", entry.Id, entry.StaffId, entry.StaffEnteredById, entry.MatterId, entry.TaskId, entry.Description, entry.Units, entry.Total, entry.IsDeleted);
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Closes the log file and clears the reference. The event subscriptions stay, so a handler
        /// that runs afterwards makes Logger create a new logger.
        /// </summary>
        public void Dispose()
        {
            if (_logger == null)
                return;

            _logger.Dispose();
            _logger = null;
        }

        #endregion
    }
}

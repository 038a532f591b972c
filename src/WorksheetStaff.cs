using System;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Worksheet for one staff member. It shows that member's rows inside the application date
    /// filter and creates new time entries and cost recoveries for them.
    /// </summary>
    public class WorksheetStaff : Worksheet
    {
        #region Fields

        private readonly Application _application;
        private readonly Staff _staff;
        private readonly string _workSheetName;

        #endregion

        /// <summary>
        /// Initiates a new instance of the WorksheetStaff with an associated Staff.
        /// </summary>
        public WorksheetStaff(Application application, Worksheets parent, Staff staff)
            : base(parent)
        {
            // Staff is required because the name, RowBelongs and every new row use it. The
            // application argument is not checked here.
            if (staff == null)
                throw new ArgumentNullException("staff");

            _application = application;
            _staff = staff;

            if (!String.IsNullOrEmpty(_staff.Username))
            {
                _workSheetName = _staff.Username;
            }
            else
            {
                LogHelper.LogInfo("The staff name is empty");
                // Fallback tab name when the staff member has no username.
                _workSheetName = "Staff Unknown";
            }

            _application.NotifyStaffWorkSheetOpened(staff.Id);
            // Must be created before the handlers below are attached through WorkSheetData.
            _workSheetData = new DataRepository(application, this);

            // Attaching the Event handlers for the WorkSheetData.
            WorkSheetData.TimeEntries.TimeEntryChanged += new EventHandler<DataEventArgs<TimeEntry>>(TimeEntries_TimeEntryChanged);
            WorkSheetData.CostRecoveries.CostRecoveryChanged += new EventHandler<DataEventArgs<CostRecovery>>(CostRecoveries_CostRecoveryChanged);

            // Adds the Collection of Views
            _views = new Views(application, this);
            // View events are forwarded to the worksheet's own On... methods.
            _views.ViewAdded += delegate(object sender, DataEventArgs<View> e) { OnViewAdded(e.Data); };
            _views.ViewActivated += delegate(object sender, DataEventArgs<View> e) { OnViewActivated(e.Data); };
            _views.ViewDeleted += delegate(object sender, DataEventArgs<View> e) { OnViewDeleted(e.Data); };
            _views.ViewLeave += delegate(object sender, DataEventArgs<View> e) { OnViewLeave(e.Data); };

            // Initialize the Synchroniser Manager
            _currentSynchroniser = new SynchroniserManager(_application, this);
        }

        #region Aspect Properties

        public override Staff Staff
        {
            get { return _staff; }
        }
        public override string Name
        {
            get { return _workSheetName; }
        }
        public override bool AllowClose
        {
            // The active user's own worksheet can never be closed; any other staff worksheet can.
            get { return _staff != _application.ActiveUser; }
        }

        #endregion

        /// <summary>
        /// Determines whether the row is acceptable for this worksheet.  
        /// </summary>
        /// <param name="row">The row to process</param>
        /// <returns>
        /// True, if it can be shown as part of this worksheet (based on Staff + Date Range).  
        /// False, otherwise.
        /// </returns>
        public override bool RowBelongs(IRow row)
        {
            // Rows that carry no staff member never belong.
            IStaff staffRow = row as IStaff;
            if (staffRow == null)
                return false;

            // Both must hold: same staff as this worksheet, and a start date inside the current
            // date filter.
            return (staffRow.Staff == Staff) &&
                _application.DateFilter.PassesFilter(row.Start);
        }

        /// <summary>
        /// Happens when a time entry has changed from the database; updates the incomplete, locally saved Time Entry and its timer state.
        /// </summary>
        void TimeEntries_TimeEntryChanged(object sender, DataEventArgs<TimeEntry> e)
        {
            // Changes are ignored unless the Time Entries view bar is selected. The match is an
            // exact, case-sensitive string comparison.
            if (!_application.SelectedViewBar.Equals("Time Entries"))
                return;

            // Only entries that are both incomplete and saved locally are pushed. The timer state
            // is synchronised after the entry itself is updated.
            if (e.Data.IsIncompleted && e.Data.IsSavedLocally)
            {
                TimeEntrySynchroniser.Instance.Update(e.Data);
                TimeEntrySynchroniser.Instance.SynchroniseTimerState(e.Data);
            }
        }

        /// <summary>
        /// Happens when a cost recovery has changed from the database; updates the locally saved Cost Recovery.
        /// </summary>
        void CostRecoveries_CostRecoveryChanged(object sender, DataEventArgs<CostRecovery> e)
        {
            // Same rule as for time entries, keyed on the Cost Recoveries view bar, but with no
            // incomplete check.
            if (!_application.SelectedViewBar.Equals("Cost Recoveries"))
                return; 

            if (e.Data.IsSavedLocally)
            {
                TimeEntrySynchroniser.Instance.UpdateCostRecovery(e.Data);
            }
        }

        /// <summary>
        /// Adds a new Time Entry as a row to the worksheet.
        /// </summary>
        public IRow AddTimeEntry(AddRowMethod method)
        {
            // Initiating our new time entry
            TimeEntry newTimeEntry = new TimeEntry(this as Worksheet, true);

            // A fresh GUID per entry, recorded on the application as the entry currently being
            // added.
            newTimeEntry.UUIDString = Guid.NewGuid().ToString();
            _application.UserAddingTimeEntry = newTimeEntry.UUIDString;

            // Marks the entry as not yet completely added
            newTimeEntry.IsAddingCompleted = false;

            // Defaults are set before any copy, so the copy branch can override IsBillable. Staff,
            // entered-by and start date are never copied.
            newTimeEntry.Staff = this.Staff;
            newTimeEntry.StaffEnteredBy = _application.LogOnManager.ActiveUser;
            newTimeEntry.DateStartDateTime = _application.DateFilter.DefaultDateTimeStart;
            newTimeEntry.IsBillable = true;

            if (method == AddRowMethod.CopyCurrentEntry)
            {
                // If the active row is not a time entry, the defaults above stay. In that case
                // Rate is left as the constructor set it.
                TimeEntry teLastUsed = WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
                if (teLastUsed != null)
                {
                    newTimeEntry.Rate = teLastUsed.Rate;
                    newTimeEntry.IsBillable = teLastUsed.IsBillable;
                    newTimeEntry.IsHeld = teLastUsed.IsHeld;
                    newTimeEntry.Task = teLastUsed.Task;
                    newTimeEntry.Description = teLastUsed.Description;
                    newTimeEntry.Matter = teLastUsed.Matter;
                    newTimeEntry.Comments = teLastUsed.Comments;
                }
            }

            else
            {
                newTimeEntry.Rate = this.Staff.DefaultRate;
                newTimeEntry.IsBillable = true;

                // The last matter applies when asked for explicitly or when the user setting is
                // on. CopyCurrentEntry never reaches this branch.
                if (method == AddRowMethod.UseLastMatter
                    || _application.UserSettings.UseLastMatter)
                {
                    newTimeEntry.Matter = _application.Matters.LastUsed;
                }
            }


            // Added before the timer starts, so the timer always runs on an entry already in the
            // worksheet.
            WorkSheetData.TimeEntries.Add(newTimeEntry);

            // Automatically start the one added, if selected
            if (_application.UserSettings.StartOnNew)
            {
                // StartOnNew defaults to true, so by default every new entry starts timing at
                // once.
                newTimeEntry.StartTimer();
            }


            return newTimeEntry;
        }
        /// <summary>
        /// Adds a new Cost Recovery Row to the Worksheet.
        /// </summary>
        public IRow AddCostRecoveryRow(AddRowMethod method)
        {
            // Initiating our new cost recovery
            CostRecovery newCost = new CostRecovery(this as Worksheet, true);

            newCost.UUIDString = Guid.NewGuid().ToString();
            // Recorded the same way as for time entries, on a separate application property.
            _application.UserAddingCostRecovery = newCost.UUIDString;

            newCost.Staff = this.Staff;
            newCost.StaffEnteredBy = _application.ActiveUser;
            newCost.DateStartDateTime = _application.DateFilter.DefaultDateTimeStart;
            newCost.IsBillable = true;

            if (method == AddRowMethod.CopyCurrentEntry)
            {
                // Copies Each and PaymentMethod rather than a rate. If the active row is not a
                // cost recovery, the defaults above stay.
                CostRecovery costLastUsed = WorksheetGridViews.CostRecoveryGrid.ActiveRow as CostRecovery;
                if (costLastUsed != null)
                {
                    newCost.Each = costLastUsed.Each;
                    newCost.IsBillable = costLastUsed.IsBillable;
                    newCost.IsHeld = costLastUsed.IsHeld;
                    newCost.Task = costLastUsed.Task;
                    newCost.Description = costLastUsed.Description;
                    newCost.Matter = costLastUsed.Matter;
                    newCost.Comments = costLastUsed.Comments;
                    newCost.PaymentMethod = costLastUsed.PaymentMethod;
                }
            }

            else
            {
                // Cost recoveries get no default rate here, only IsBillable and, optionally, the
                // last matter.
                newCost.IsBillable = true;

                if (method == AddRowMethod.UseLastMatter
                    || _application.UserSettings.UseLastMatter)
                {
                    newCost.Matter = _application.Matters.LastUsed;
                }
            }

            // Unlike time entries, no timer is started for a new cost recovery.
            WorkSheetData.CostRecoveries.Add(newCost);

            return newCost;
        }
    }
}

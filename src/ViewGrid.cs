/*
 * Keeps the list of time-entry rows that one worksheet shows and re-raises row, column and focus
 * events to whatever grid listens to this view. The constructor subscribes to the worksheet's data
 * events, the application's column and date-filter events and the worksheet's activation, then
 * loads rows. Loading fetches entities from BusinessLogic only when the date filter falls outside
 * the worksheet's cached window. It then appends them to that cache and rebuilds Rows from the
 * cached time entries that pass RowBelongs. Setting ActiveRow runs the leave and save handling for
 * the old row before switching, then raises ActiveRowChanged and, on a staff worksheet, passes the
 * previous row to TimeEntrySynchroniser. Find on a matter or task column moves focus off that
 * column, replaces the active row's matter or task, then restores focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.Events;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class ViewGrid : View
    {
        /// <summary>
        /// Signature of the callback that UserSelectedRows calls each time it is read to ask the
        /// host which rows the user has selected.
        /// </summary>
        public delegate List<IRow> DelGetSelectedTimeEntries();
        /// <summary>
        /// When no callback is assigned, UserSelectedRows returns a new empty list.
        /// </summary>
        public DelGetSelectedTimeEntries NotifyGetSelectedTimeEntries;

        private readonly Application _application;
        /// <summary>
        /// Rebuilt by LoadRows and changed one row at a time by the worksheet data handlers; Rows
        /// hands out this same list.
        /// </summary>
        private readonly List<IRow> _rows = new List<IRow>();
        private readonly Worksheet _owner;
        /// <summary>
        /// Never reassigned here; SelectedRows returns this list as it stands.
        /// </summary>
        private List<IRow> _selectedRows = new List<IRow>();
        /// <summary>
        /// Written only by the ActiveRow setter, except that LoadRows clears it to null without
        /// raising any event.
        /// </summary>
        private IRow _activeRow;
        private Column _activeColumn;
        /// <summary>
        /// The row that was active before the last ActiveRow change; CreateIncompleteTimeEntry acts
        /// on it, and LoadRows clears it.
        /// </summary>
        private IRow _lastActiveRow;

        #region EventHandlers

        public event EventHandler RowsLoaded;

        public event EventHandler<DataEventArgs<IRow>> RowRefreshed;

        public event EventHandler<DataEventArgs<IRow>> RowAdded;

        public event EventHandler<DataEventArgs<IRow>> RowRemoved;

        public event EventHandler<DataEventArgs<Column>> ColumnAdded;

        public event EventHandler ColumnsCleared;

        public event EventHandler<DataEventArgs<Column>> ActiveColumnChanged;

        public event EventHandler<DataEventArgs<IRow>> ActiveRowChanged;

        public event EventHandler<DataEventArgs<IRow>> RowFocused;

        public event EventHandler<DataEventArgs<int>> ColumnFocused;

        public event EventHandler EditSelectedCellText;

        #endregion EventHandlers

        #region ViewGrid

        /// <summary>
        /// Throws, after logging, when owner is null. Initialise runs last because loading reads
        /// both _owner and _application.
        /// </summary>
        public ViewGrid(Application application, string name, Worksheet owner)
            : base(name)
        {
            if (owner == null)
            {
                var exception = new ApplicationException("Worksheet owner is null when creating the time entries view");
                LogHelper.LogError(exception);
                throw exception;
            }
            _owner = owner;
            _owner.WorkSheetData.RowAdded += Instance_RowAdded;
            _owner.WorkSheetData.RowChanged += Instance_RowChanged;
            _owner.WorkSheetData.RowFocused += Instance_RowFocused;
            _owner.WorkSheetData.RowRefreshed += Instance_RowRefreshed;
            _application = application;
            _application.Columns.ColumnAdded += (sender, e) => OnColumnAdded(e.Data);
            _application.Columns.ColumnsCleared += (sender, e) => OnColumnsCleared();

            _owner.WorkSheetData.ColumnFocused += OnSetActiveColumn;
            _application.DateFilter.DateRangeChanged += SelectedDate_Changed;

            _owner.Activated += Worksheet_Activated;

            Initialise();
        }

        /// <summary>
        /// Only raises RowRemoved; the row stays in Rows.
        /// </summary>
        public void RemoveRow(IRow row)
        {
            OnRowRemoved(row);
        }

        #endregion ViewGrid

        /// <summary>
        /// Each activation of the owning worksheet reloads rows, and so may fetch again if the
        /// cache no longer covers the filter.
        /// </summary>
        private void Worksheet_Activated(object sender, EventArgs e)
        {
            PerformLoadRows();
        }

        /// <summary>
        /// A change of the date range reloads rows; IsInsidePeriod decides whether the server is
        /// queried again.
        /// </summary>
        private void SelectedDate_Changed(object sender, EventArgs e)
        {
            PerformLoadRows();
        }

        /// <summary>
        /// Saves the entry being left. An entry with a pending buffer is saved only when
        /// UpdateEntryFromBuffer returns false. Otherwise the application's active worksheet
        /// decides: on a staff worksheet, only entries whose staff id matches that worksheet's
        /// staff are saved; on the incomplete worksheet, every entry is saved.
        /// </summary>
        private void ViewGrid_RowLeave(TimeEntry entry)
        {
            if (entry == null)
                return;

            if (entry.HasPendingEntry)
            {
                if (entry.UpdateEntryFromBuffer() == false)
                {
                    entry.Save();
                }
            }
            else
            {
                if (_application.Worksheets.ActiveWorksheet is WorksheetStaff)
                {
                    if (entry.Staff != null)
                    {
                        if (entry.Staff.Id == _application.Worksheets.ActiveWorksheet.Staff.Id)
                        {
                            entry.Save();
                        }
                    }
                }
                else if (_application.Worksheets.ActiveWorksheet is WorksheetIncomplete)
                {
                    entry.Save();
                }
            }
        }

        /// <summary>
        /// Forwards the data-level refresh only for rows this view holds, so listeners never hear
        /// of rows from other worksheets.
        /// </summary>
        private void Instance_RowRefreshed(object sender, DataEventArgs<IRow> e)
        {
            if (Rows.Contains(e.Data))
            {
                OnRowRefreshed(e.Data);
            }
        }

        /// <summary>
        /// LoadRows leaves _activeRow null, so setting the first row raises ActiveRowChanged with
        /// no leave handling; the setter still ignores it if it isn't a TimeEntry owned by this
        /// worksheet.
        /// </summary>
        private void Initialise()
        {
            PerformLoadRows();
            if (Rows.Count > 0)
            {
                ActiveRow = Rows[0];
            }
        }

        /// <summary>
        /// Dispatches on the application's active column type; columns other than matter and task
        /// do nothing.
        /// </summary>
        public void ProcessFind(string text)
        {
            if (_application.ActiveColumn.ColumnType == ColumnType.MatterColumn)
            {
                ProcessMatterFind(text);
            }
            else if (_application.ActiveColumn.ColumnType == ColumnType.TaskColumn)
            {
                ProcessTaskFind(text);
            }
        }

        /// <summary>
        /// The active column's index is remembered so focus can return to it. With five columns and
        /// the active one at index 2, 2 &lt; 4, so focus goes to the first non-task column and
        /// later back to 2. When the active column is the last one, focus is not moved.
        /// </summary>
        private void ProcessTaskFind(string text)
        {
            int activeColumn = _application.Columns.IndexOf(_application.ActiveColumn);
            if (activeColumn < _application.Columns.Count - 1)
            {
                int columnIndex = _application.Columns.FirstNonTaskColumnIndex;
                OnColumnFocused(columnIndex);
            }

            var timeEntry = _application.ActiveRow as TimeEntry;
            var timeEntryTask = timeEntry != null ? timeEntry.Task : null;

            // The active row must implement IMatter and ITask because these are direct casts. The
            // row's current task is passed along with the search text.
            Task taskFound = _application.ActiveRow != null ? _application.FindProvider.FindTask(((IMatter)_application.ActiveRow).Matter, timeEntryTask, text) : null;

            if (taskFound != null)
            {
                if (_application.ActiveRow != null)
                {
                    var tRow = (ITask)_application.ActiveRow;

                    // The task is assigned only when the found task has a different id, so finding
                    // the same task leaves the row untouched.
                    if (tRow.Task.Id != taskFound.Id)
                    {
                        tRow.Task = taskFound;
                    }
                }
            }
            if (_application.ActiveRow != null) _application.ActiveRow.Focus();

            if (activeColumn < _application.Columns.Count - 1)
            {
                OnColumnFocused(activeColumn);
            }
        }

        /// <summary>
        /// Same flow as ProcessTaskFind, but the index is read from the application's
        /// ViewGrid.ActiveColumn and the interim focus move is skipped when there is no non-matter
        /// column (index below 0).
        /// </summary>
        private void ProcessMatterFind(string text)
        {
            int activeColumn = _application.Columns.IndexOf(_application.ViewGrid.ActiveColumn);
            if (activeColumn < _application.Columns.Count - 1)
            {
                int columnIndex = _application.Columns.FirstNonMatterColumnIndex;
                if (columnIndex >= 0)
                {
                    OnColumnFocused(columnIndex);
                }
            }
            // The matter search uses only the text, unlike the task search, which is scoped by the
            // row's matter.
            Matter matterFound = _application.FindProvider.FindMatter(text);
            if (matterFound != null)
            {
                if (_application.ActiveRow != null)
                {
                    var mRow = (IMatter)_application.ActiveRow;

                    if (mRow.Matter.Id != matterFound.Id)
                    {
                        mRow.Matter = matterFound;
                    }
                }
            }
            if (_application.ActiveRow != null) _application.ActiveRow.Focus();

            if (activeColumn < _application.Columns.Count - 1)
            {
                OnColumnFocused(activeColumn);
            }
        }

        /// <summary>
        /// Setting ActiveRow may run leave handling for the previous row. If the setter rejects
        /// e.Data, RowFocused still fires, but with the unchanged active row.
        /// </summary>
        private void Instance_RowFocused(object sender, DataEventArgs<IRow> e)
        {
            if (Rows.Contains(e.Data))
            {
                ActiveRow = e.Data;
                OnRowFocused(ActiveRow);
            }
        }

        /// <summary>
        /// Reconciles membership after an edit: a held row that no longer passes RowBelongs is
        /// dropped and announced, and an unheld row that now passes is added. For example, changing
        /// an entry's staff away from this worksheet's staff removes it here.
        /// </summary>
        private void Instance_RowChanged(object sender, DataEventArgs<IRow> e)
        {
            if (Rows.Contains(e.Data))
            {
                if (!RowBelongs(e.Data))
                {
                    Rows.Remove(e.Data);
                    OnRowRemoved(e.Data);
                }
            }
            else
            {
                if (RowBelongs(e.Data))
                {
                    Rows.Add(e.Data);
                    OnRowAdded(e.Data);
                }
            }
        }

        /// <summary>
        /// New data rows join the view only when they pass the same filter used by LoadRows.
        /// </summary>
        private void Instance_RowAdded(object sender, DataEventArgs<IRow> e)
        {
            if (RowBelongs(e.Data))
            {
                Rows.Add(e.Data);
                OnRowAdded(e.Data);
            }
        }

        /// <summary>
        /// Same forwarding rule as Instance_RowRefreshed.
        /// </summary>
        private void app_RowRefreshed(object sender, DataEventArgs<IRow> e)
        {
            if (Rows.Contains(e.Data))
            {
                OnRowRefreshed(e.Data);
            }
        }

        /// <summary>
        /// LoadRows returns false only when it caught an exception, so this retries up to three
        /// times and then just logs. No exception reaches the caller, and Rows holds whatever the
        /// last attempt left in it.
        /// </summary>
        private void PerformLoadRows()
        {
            int attempt = 0;
            const int MAX_ATTEMPT = 3;
            while (attempt < MAX_ATTEMPT)
            {
                if (LoadRows())
                {
                    return; // success
                }
                ++attempt;
            }
            LogHelper.LogError("Attempts to load time entries for 3 times and failed.");
        }

        /// <summary>
        /// Clearing both row fields without events means the next ActiveRow assignment is treated
        /// as a fresh selection with no row to leave. The server is queried only when the cache
        /// does not cover the filter; Rows is rebuilt in every case.
        /// </summary>
        private bool LoadRows()
        {
            try
            {
                _activeRow = null;
                _lastActiveRow = null;
                if (!IsInsidePeriod())
                {
                    List<TimeEntryEntity> timeEntries;
                    List<CostRecoveryEntity> costRecoveries;

                    if (_owner is WorksheetStaff)
                    {
                        // Without a Staff, id 0 is sent to the queries.
                        int staffid = _owner.Staff != null ? _owner.Staff.Id : 0;

                        timeEntries = GetStaffTimeEntries(staffid);
                        costRecoveries = GetStaffCostRecoveries(staffid);
                    }
                    else if (_owner is WorksheetIncomplete)
                    {
                        timeEntries = GetIncompleteTimeEntries();
                        costRecoveries = GetIncompleteCostRecoveries();
                    }
                    else
                    {
                        // Other worksheet kinds fetch nothing, but the caching start dates below
                        // are still moved to the filter's lower date.
                        timeEntries = null;
                        costRecoveries = null;
                    }

                    if (timeEntries != null)
                    {
                        foreach (var item in timeEntries)
                        {
                            TimeEntry timeEntry = EntityTranslatorService.Translate(_owner, item, false);
                            _owner.WorkSheetData.TimeEntries.Add(timeEntry);
                        }
                    }

                    if (costRecoveries != null)
                    {
                        foreach (var item in costRecoveries)
                        {
                            CostRecovery costRecovery = EntityTranslatorService.Translate(_owner, item, false);
                            _owner.WorkSheetData.CostRecoveries.Add(costRecovery);
                        }
                    }

                    // The cache start and StartOfPeriod move to the filter's lower date after the
                    // fetch, so a later IsInsidePeriod with the same filter returns true.
                    _owner.WorkSheetData.TimeEntries.StartCachingDate = _application.DateFilter.Lower.Date;
                    _owner.WorkSheetData.CostRecoveries.StartCachingDate = _application.DateFilter.Lower.Date;
                    _application.DateFilter.StartOfPeriod = _application.DateFilter.Lower.Date;
                }

                _rows.Clear();
                // Only cached time entries become rows; cost recoveries are cached but never added
                // to Rows. RowBelongs serves as the FindAll predicate.
                List<TimeEntry> filteredData = _owner.WorkSheetData.TimeEntries.GetList().FindAll(RowBelongs);
                foreach (TimeEntry data in filteredData)
                {
                    _rows.Add(data);
                }

                OnRowsLoaded();

                return true;
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Failed to load rows for time entries grid", exception);
                return false;
            }
        }

        /// <summary>
        /// Fetches two ranges. The first runs from the filter's lower bound to the cache's
        /// OldStartCachingDateMinusOneDay. The second runs from EndCachingDate to now, but only
        /// when the cache end is before today, and it then moves EndCachingDate to now. A null
        /// result is replaced by an empty list so AddRange works.
        /// </summary>
        private List<TimeEntryEntity> GetStaffTimeEntries(int staffid)
        {
            List<TimeEntryEntity> timeEntries = BusinessLogic.GetTimeEntriesByDateRange(_application.DateFilter.Lower, _owner.WorkSheetData.TimeEntries.OldStartCachingDateMinusOneDay, staffid);
            if (timeEntries == null)
                timeEntries = new List<TimeEntryEntity>();

            DateTime localEndCacheDate = _owner.WorkSheetData.TimeEntries.EndCachingDate;

            //get all time entries from EndCachingDate to the Current Date
            if (localEndCacheDate.Date < DateTime.Now.Date)
            {
                List<TimeEntryEntity> endDateTimeEntries = BusinessLogic.GetTimeEntriesByDateRange(localEndCacheDate, DateTime.Now, staffid);
                if (endDateTimeEntries != null)
                    timeEntries.AddRange(endDateTimeEntries);
                _owner.WorkSheetData.TimeEntries.EndCachingDate = DateTime.Now;
            }

            return timeEntries;
        }

        private List<CostRecoveryEntity> GetStaffCostRecoveries(int staffid)
        {
            // The first range's upper bound here comes from DateFilter.OldStartOfPeriod, not from
            // the cost-recovery cache.
            List<CostRecoveryEntity> costRecoveries = BusinessLogic.GetCostRecoveriesByDateRange(_application.DateFilter.Lower, _application.DateFilter.OldStartOfPeriod, staffid);
            if (costRecoveries == null)
                costRecoveries = new List<CostRecoveryEntity>();

            DateTime localEndCacheDate = _owner.WorkSheetData.CostRecoveries.EndCachingDate;

            if (localEndCacheDate.Date < DateTime.Now.Date)
            {
                List<CostRecoveryEntity> endDateRecoveries = BusinessLogic.GetCostRecoveriesByDateRange(_owner.WorkSheetData.CostRecoveries.EndCachingDate, DateTime.Now, staffid);
                if (endDateRecoveries != null)
                    costRecoveries.AddRange(endDateRecoveries);
                _owner.WorkSheetData.CostRecoveries.EndCachingDate = DateTime.Now;
            }

            return costRecoveries;
        }

        /// <summary>
        /// Not scoped by staff; the server's TaskRequired setting is passed to both range queries.
        /// </summary>
        private List<TimeEntryEntity> GetIncompleteTimeEntries()
        {
            List<TimeEntryEntity> timeEntries = BusinessLogic.GetIncompleteTimeEntriesByDateRange(_application.DateFilter.Lower, _owner.WorkSheetData.TimeEntries.OldStartCachingDateMinusOneDay, _application.ServerSettings.TaskRequired);
            if (timeEntries == null)
                timeEntries = new List<TimeEntryEntity>();

            DateTime localEndCacheDate = _owner.WorkSheetData.TimeEntries.EndCachingDate;

            if (localEndCacheDate.Date < DateTime.Now.Date)
            {
                List<TimeEntryEntity> endDateTimeEntries = BusinessLogic.GetIncompleteTimeEntriesByDateRange(_owner.WorkSheetData.TimeEntries.EndCachingDate, DateTime.Now, _application.ServerSettings.TaskRequired);
                if (endDateTimeEntries != null)
                    timeEntries.AddRange(endDateTimeEntries);

                _owner.WorkSheetData.TimeEntries.EndCachingDate = DateTime.Now;
            }

            return timeEntries;
        }

        /// <summary>
        /// Same two-range pattern for incomplete cost recoveries, using OldStartOfPeriod as the
        /// first range's upper bound and no TaskRequired flag.
        /// </summary>
        private List<CostRecoveryEntity> GetIncompleteCostRecoveries()
        {
            List<CostRecoveryEntity> costRecoveries = BusinessLogic.GetIncompleteCostRecoveriesByDateRange(_application.DateFilter.Lower, _application.DateFilter.OldStartOfPeriod);
            if (costRecoveries == null)
                costRecoveries = new List<CostRecoveryEntity>();

            DateTime localEndCacheDate = _owner.WorkSheetData.CostRecoveries.EndCachingDate;

            if (localEndCacheDate.Date < DateTime.Now.Date)
            {
                List<CostRecoveryEntity> endDateCostRecoveries = BusinessLogic.GetIncompleteCostRecoveriesByDateRange(_owner.WorkSheetData.CostRecoveries.EndCachingDate, DateTime.Now);
                if (endDateCostRecoveries != null)
                    costRecoveries.AddRange(endDateCostRecoveries);
                _owner.WorkSheetData.CostRecoveries.EndCachingDate = DateTime.Now;
            }

            return costRecoveries;
        }

        /// <summary>
        /// True means the time-entry cache already covers the filter: the lower date is not before
        /// the cache start and the cache end is today or later. For example, with cache start day
        /// 10 and the end today, a lower date of day 12 gives true and a lower date of day 8 gives
        /// false. Only the time-entry cache dates are checked. On an exception it returns true, so
        /// LoadRows skips fetching and rebuilds from the existing cache.
        /// </summary>
        private bool IsInsidePeriod()
        {
            try
            {
                DateTime fromDate = _application.DateFilter.Lower;
                DateTime startCacheDate = _owner.WorkSheetData.TimeEntries.StartCachingDate;
                DateTime endCacheDate = _owner.WorkSheetData.TimeEntries.EndCachingDate;
                if (fromDate.Date < startCacheDate.Date)
                    return false;
                return endCacheDate.Date >= DateTime.Today;
            }
            catch (Exception exception)
            {
                LogHelper.LogError("ViewGrid:IsInsidePeriod() - Unable to determine whether the buffer contains the data of the selected date range.", exception);
                return true;
            }
        }

        #region RowBelongs

        /// <summary>
        /// A row is shown when it is not deleted, the owning worksheet accepts it and, if the
        /// active user can't view others, the user either entered it or is its staff. A row that
        /// isn't a TimeEntry reaches the catch and is excluded, and so does one whose Staff is null
        /// when the entered-by id differs.
        /// </summary>
        private bool RowBelongs(IRow row)
        {
            try
            {
                if (row.IsDeleted || !_owner.RowBelongs(row))
                    return false;

                if (_application.ActiveUser != null)
                {
                    if (!_application.ActiveUser.CanViewOthers)
                    {
                        var entry = row as TimeEntry;
                        if (entry.StaffEnteredById != _application.ActiveUser.Id)
                        {
                            if (entry.Staff.Id != _application.ActiveUser.Id)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LogHelper.LogError("ViewGrid: Unable to determine that the row is eligible for display.", exception);
                return false;
            }
        }

        #endregion RowBelongs

        #region OnColumnAdded

        /// <summary>
        /// Re-raises the application's column event with this view as the sender.
        /// </summary>
        private void OnColumnAdded(Column column)
        {
            if (ColumnAdded != null)
            {
                ColumnAdded(this, new DataEventArgs<Column>(column));
            }
        }

        #endregion OnColumnAdded

        #region OnColumnsCleared

        /// <summary>
        /// Re-raises the application's column clear with this view as the sender.
        /// </summary>
        private void OnColumnsCleared()
        {
            if (ColumnsCleared != null)
            {
                ColumnsCleared(this, new EventArgs());
            }
        }

        #endregion OnColumnsCleared

        #region OnRowsLoaded

        /// <summary>
        /// Raised at the end of each successful LoadRows, after Rows is rebuilt.
        /// </summary>
        private void OnRowsLoaded()
        {
            if (RowsLoaded != null)
            {
                RowsLoaded(this, new EventArgs());
            }
        }

        #endregion OnRowsLoaded

        #region OnRowAdded

        /// <summary>
        /// After notifying listeners, clears the application's UserAddingTimeEntry when it holds
        /// this entry's UUID string. The inner try keeps a failure there, such as a row that isn't
        /// a TimeEntry, separate from listener failures, and both are logged rather than thrown.
        /// </summary>
        private void OnRowAdded(IRow row)
        {
            try
            {
                if (RowAdded != null)
                {
                    RowAdded(this, new DataEventArgs<IRow>(row));
                }
                try
                {
                    var entry = row as TimeEntry;
                    if (_application.UserAddingTimeEntry == entry.UUIDString)
                    {
                        _application.UserAddingTimeEntry = String.Empty;
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.LogError("Error occurs when resetting the currently added row.", exception);
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("ViewGrid: Unable to handle add row event.", exception);
            }
        }

        #endregion OnRowAdded

        #region CreateTimeEntry

        /// <summary>
        /// Works on the previously active row, only on a staff worksheet and only for entries saved
        /// locally. An invalid, undeleted entry is passed to the synchroniser's Update; any other
        /// entry goes to Remove. After a reload _lastActiveRow is null, so the first selection does
        /// nothing here.
        /// </summary>
        private void CreateIncompleteTimeEntry()
        {
            try
            {
                if (_lastActiveRow == null)
                    return;
                if (!(_owner is WorksheetStaff))
                    return;
                var entry = (TimeEntry)_lastActiveRow;

                if (entry.IsSavedLocally == false)
                    return;

                //Verify if the entry is valid and complete
                if (entry.IsValid == false && !entry.IsDeleted)
                    TimeEntrySynchroniser.Instance.Update(entry);
                else 
                    TimeEntrySynchroniser.Instance.Remove(entry);
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to create a valid time entry in Incomplete list.", exception);
            }
        }

        #endregion CreateTimeEntry

        #region OnRowLeave

        /// <summary>
        /// On the incomplete worksheet, leaving an entry that is no longer incomplete raises
        /// RowRemoved. The entry is then saved in either case. The setter stores only TimeEntry
        /// values, so the active row is not null here.
        /// </summary>
        private void OnRowLeave(IRow row)
        {
            var entry = row as TimeEntry;
            if (_owner is WorksheetIncomplete)
            {
                if (entry.IsIncompleted == false)
                {
                    RemoveRow(row);
                }
            }
            ViewGrid_RowLeave(entry);
        }

        #endregion OnRowLeave

        #region OnRowRemoved

        /// <summary>
        /// Called when a row stops belonging and from RemoveRow.
        /// </summary>
        private void OnRowRemoved(IRow row)
        {
            if (RowRemoved != null)
            {
                RowRemoved(this, new DataEventArgs<IRow>(row));
            }
        }

        #endregion OnRowRemoved

        #region OnRowRefreshed

        private void OnRowRefreshed(IRow row)
        {
            if (RowRefreshed != null)
            {
                RowRefreshed(this, new DataEventArgs<IRow>(row));
            }
        }

        #endregion OnRowRefreshed

        #region OnRowFocused

        private void OnRowFocused(IRow row)
        {
            if (RowFocused != null)
            {
                RowFocused(this, new DataEventArgs<IRow>(row));
            }
        }

        #endregion OnRowFocused

        #region OnSetActiveColumn

        /// <summary>
        /// The view's ActiveColumn follows the worksheet's column focus only while this view is the
        /// selected one, but ColumnFocused is raised in every case. A null column ends in the
        /// catch.
        /// </summary>
        private void OnSetActiveColumn(object sender, DataEventArgs<Column> e)
        {
            try
            {
                if (IsSelected)
                {
                    ActiveColumn = e.Data;
                }
                OnColumnFocused(e.Data.Index);
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to switch active column.", exception);
            }
        }

        #endregion OnSetActiveColumn

        #region OnColumnFocused

        /// <summary>
        /// Raised with a column index; the find methods use it to move focus away and back.
        /// </summary>
        private void OnColumnFocused(int columnIndex)
        {
            if (ColumnFocused != null)
            {
                ColumnFocused(this, new DataEventArgs<int>(columnIndex));
            }
        }

        #endregion OnColumnFocused

        #region OnActiveColumnChanged

        /// <summary>
        /// A null column is not announced, and listener exceptions are logged.
        /// </summary>
        private void OnActiveColumnChanged(Column column)
        {
            try
            {
                if (ActiveColumnChanged != null)
                {
                    if (column != null)
                    {
                        ActiveColumnChanged(this, new DataEventArgs<Column>(column));
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("ViewGrid: Unable to handle active column change.", exception);
            }
        }

        #endregion OnActiveColumnChanged

        #region OnActiveRowChanged

        /// <summary>
        /// Listeners hear only non-null rows. On a staff worksheet the synchroniser step for the
        /// previous row runs afterwards, even when no listener is attached.
        /// </summary>
        private void OnActiveRowChanged(IRow row)
        {
            try
            {
                if (ActiveRowChanged != null)
                {
                    if (row != null)
                    {
                        ActiveRowChanged(this, new DataEventArgs<IRow>(row));
                    }
                }

                if (_owner is WorksheetStaff)
                {
                    CreateIncompleteTimeEntry();
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("ViewGrid: Unable to handle active row change.", exception);
            }
        }

        #endregion OnActiveRowChanged

        /// <summary>
        /// Public so a caller can ask listening grids to edit the selected cell's text.
        /// </summary>
        public void OnEditSelectedCellText(EditTextArgs e)
        {
            if (EditSelectedCellText != null)
            {
                EditSelectedCellText(this, e);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so callers that change it change this view's rows.
        /// </summary>
        public List<IRow> Rows
        {
            get { return _rows; }
        }

        public List<IRow> SelectedRows
        {
            get { return _selectedRows; }
        }

        /// <summary>
        /// Each read asks the host again, so the result reflects the current grid selection.
        /// </summary>
        public List<IRow> UserSelectedRows
        {
            get
            {
                return NotifyGetSelectedTimeEntries == null ? new List<IRow>() : NotifyGetSelectedTimeEntries();
            }
        }

        public IRow ActiveRow
        {
            get { return _activeRow; }
            // The steps run in a fixed order. Identical values are ignored. Values that aren't
            // TimeEntry or belong to another worksheet are ignored, so null can never be set here.
            // The old row is recorded and left (removed or saved) before the switch, because leave
            // handling reads that row. Then the change is logged and announced.
            set
            {
                if (_activeRow == value)
                    return;
                TimeEntry entry = value as TimeEntry;
                if (entry==null || entry.Owner != _owner)
                    return;

                if(_activeRow!=null)
                {
                    _lastActiveRow = _activeRow;
                    OnRowLeave(_activeRow);
                }

                var previousEntry = _activeRow as TimeEntry;
                _activeRow = value;

                LogActiveRowChange(previousEntry, entry);

                OnActiveRowChanged(_activeRow);
            }
        }

        /// <summary>
        /// Logs at info level each row's UUID and comments, using "Nothing" for a null side,
        /// together with the current stack trace.
        /// </summary>
        private static void LogActiveRowChange(TimeEntry previous, TimeEntry newvalue)
        {
            string prevuuid;
            if (previous != null)
            {
                prevuuid = previous.UUIDString + " - " + previous.Comments;
            }
            else
            {
                prevuuid = "Nothing";
            }

            string curuuid;
            if (newvalue != null)
            {
                curuuid = newvalue.UUIDString + " - " + newvalue.Comments;
            }
            else
            {
                curuuid = "Nothing";
            }

            string message = "Row Changed from " + prevuuid + " to " + curuuid + " Stack: " + StackTracer.StackTrace;
            LogHelper.LogInfo(message);
        }

        /// <summary>
        /// Read-only; updated only through the ActiveRow setter.
        /// </summary>
        public IRow LastActiveRow
        {
            get { return _lastActiveRow; }
        }

        /// <summary>
        /// Compared by reference, so assigning the same column object raises nothing.
        /// </summary>
        public Column ActiveColumn
        {
            get { return _activeColumn; }
            set
            {
                if (ReferenceEquals(_activeColumn, value))
                    return;
                _activeColumn = value;
                OnActiveColumnChanged(_activeColumn);
            }
        }

        /// <summary>
        /// True when the owning worksheet's selected grid view is this instance; any exception
        /// while checking is logged and counts as not selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                try
                {
                    return _owner.WorksheetGridViews.ViewSelected == this;
                }
                catch (Exception exception)
                {
                    LogHelper.LogError("Unable to determine the selected view", exception);
                    return false;
                }
            }
        }
    }
}

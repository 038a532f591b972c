/*
 * Keeps a filtered list of cost recovery rows for one worksheet in step with the worksheet data
 * and the application, and re-raises each change as its own event for the grid UI. The constructor
 * subscribes to the worksheet data, the worksheet's active-row change, the column list, the date
 * filter and worksheet activation, then loads rows. Every add, change and reload passes rows
 * through RowBelongs. Find requests dispatch on the active column type to set the matter, task or
 * payment method on the active cost recovery row and move column focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.Events;

namespace Leap.Timesheet.ObjectModel
{
    public class CostRecoveryGridView : GridView
    {
        #region Attributes

        readonly Application _application;
        readonly Worksheet _owner;

        /// <summary>
        /// Callback that the view uses to ask its UI for the rows the user has selected; it may be
        /// left unset.
        /// </summary>
        public Func<List<IRow>> NotifyGetSelectedCostRecoveries;

        /// <summary>
        /// Raised after each full reload of Rows, including the reload on construction. Handlers
        /// attached after the constructor returns do not see that first one.
        /// </summary>
        public event EventHandler RowsLoaded;

        public event EventHandler EditSelectedCellText;

        /// <summary>
        /// Carries a column index rather than a Column, so listeners move focus by position.
        /// </summary>
        public event EventHandler<DataEventArgs<int>> ColumnFocused;

        public event EventHandler<DataEventArgs<IRow>> RowRefreshed;

        public event EventHandler<DataEventArgs<IRow>> RowAdded;

        public event EventHandler<DataEventArgs<IRow>> RowRemoved;

        public event EventHandler<DataEventArgs<Column>> ColumnAdded;

        public event EventHandler ColumnsCleared;

        public event EventHandler<DataEventArgs<IRow>> RowFocused; 
        #endregion 


        public List<IRow> UserSelectedRows
        {
            get
            {
                // Returns an empty list when no callback is attached, so callers never receive
                // null.
                return NotifyGetSelectedCostRecoveries != null ? NotifyGetSelectedCostRecoveries() : new List<IRow>();
            }
        }

        public bool IsSelected
        {
            get
            {
                try
                {
                    // Any failure reaching the owner's view list is logged and reported as not
                    // selected.
                    return this == _owner.WorksheetGridViews.ViewSelected;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to determine the selected view", ex);
                    return false;
                }
            }
        }

        public CostRecoveryGridView(Application application, string gridName, Worksheet owner)
            : base(gridName)
        {
            _application = application;
            _owner = owner;

            // Checked before any subscription, so a null owner throws without leaving handlers
            // attached.
            if (_owner == null)
            {
                var ex = new ApplicationException("Worksheet owner is not null when creating the cost recovery view");
                LogHelper.LogError(ex);
                throw ex;
            }

            _owner.WorkSheetData.CostRecoveryRowAdded += Instance_CostRecoveryRowAdded;
            _owner.WorkSheetData.CostRecoveryRowChanged += Instance_CostRecoveryRowChanged;
            _owner.WorkSheetData.CostRecoveryRowFocused += Instance_CostRecoveryRowFocused;
            _owner.WorkSheetData.CostRecoveryRowRefreshed += Instance_CostRecoveryRowRefreshed;
            _owner.CostRecoveryActiveRowChanged += Instance_CostRecoveryActiveRowChanged;
            // Two handlers run in subscription order: the column is made active first, then
            // listeners are told its index.
            _owner.WorkSheetData.CostRecoveryColumnFocused += (sender, e) => ActiveColumn = e.Data;
            _owner.WorkSheetData.CostRecoveryColumnFocused += (sender, e) => OnColumnFocused(e.Data.Index);
            _application.CostRecoveryColumns.ColumnAdded += (sender, e) => OnColumnAdded(e.Data);
            _application.CostRecoveryColumns.ColumnsCleared += (sender, e) => OnColumnsCleared();
            // A date range change or reactivation of the owner rebuilds Rows from scratch, because
            // RowBelongs may now give different answers.
            _application.DateFilter.DateRangeChanged += (sender, e) => LoadRows();
            _owner.Activated += (sender, e) => LoadRows();

            // Runs after every subscription above, so events raised while loading are already
            // handled.
            Initialise();
        }

        /// <summary>
        /// Raises RowAdded first, then clears the application's record of the cost recovery the
        /// user is adding if it matches this row's UUID string. Failures in that match, such as a
        /// row that is not a CostRecovery, are logged and not rethrown.
        /// </summary>
        protected virtual void OnRowAdded(IRow row)
        {
            if (RowAdded != null)
            {
                RowAdded(this, new DataEventArgs<IRow>(row));
            }

            try
            {
                var costRec = row as CostRecovery;
                if (_application.UserAddingCostRecovery == costRec.UUIDString)
                {
                    _application.UserAddingCostRecovery = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occurs when resetting the currently added cost recovery row.", ex);
            }
        }

        /// <summary>
        /// Replaces the base behaviour of always saving the row being left. Rows that are not
        /// CostRecovery are not saved. A pending entry is first applied from its buffer and saved
        /// only if that fails. Otherwise the row is saved on a staff worksheet only when its staff
        /// matches that worksheet's staff, always on an incomplete worksheet, and not at all on
        /// other worksheet types.
        /// </summary>
        protected override void OnActiveRowChanging(IRow row)
        {
            CostRecovery costRec = row as CostRecovery;
            if (costRec == null) return;
            if (costRec.HasPendingEntry)
            {
                bool success = costRec.UpdateEntryFromBuffer();
                if (!success)
                {
                    row.Save();
                }
            }
            else
            {
                // update cost recovery
                if (_application.Worksheets.ActiveWorksheet is WorksheetStaff)
                {
                    // Either staff being null skips the save rather than throwing.
                    if (costRec.Staff != null && _application.Worksheets.ActiveWorksheet.Staff != null)
                    {
                        if (costRec.Staff.Id == _application.Worksheets.ActiveWorksheet.Staff.Id)
                        {
                            row.Save();
                        }
                    }
                }
                else if (_application.Worksheets.ActiveWorksheet is WorksheetIncomplete)
                {
                    row.Save();
                }
            }
        }

        /// <summary>
        /// LoadRows leaves ActiveRow null, so the first row, if there is any, is made active here
        /// and raises ActiveRowChanged.
        /// </summary>
        void Initialise()
        {
            LoadRows();

            if (Rows.Count > 0)
            {
                ActiveRow = Rows[0];
            }
        }

        /// <summary>
        /// Stops at the first successful load. Three failures in a row are logged once and the view
        /// keeps whatever state the last attempt left.
        /// </summary>
        void PerformLoadRows()
        {
            for (var i = 0; i < 3; i++)
            {
                if (LoadRows())
                {
                    return;
                }
            }

            LogHelper.LogError("Attempts to load cost recoveries for 3 times and failed.");
        }

        /// <summary>
        /// Rebuilds Rows from the worksheet's full cost recovery list, filtered by RowBelongs. It
        /// returns false after logging if any step throws, and then the rows may be partly loaded.
        /// </summary>
        bool LoadRows()
        {
            try
            {
                // Clearing ActiveRow runs OnActiveRowChanging on the old row, which may save it
                // and record it as LastActiveRow. Resetting LastActiveRow afterwards discards that
                // record, so a reload does not look like the user leaving a row.
                ActiveRow = null;
                LastActiveRow = null;
                Rows.Clear();

                // ToList works on a snapshot, so the filter runs on a separate list.
                var costRows = _owner.WorkSheetData.CostRecoveries.ToList().FindAll(RowBelongs);
                foreach (var r in costRows)
                {
                    Rows.Add(r);
                }

                OnRowsLoaded();

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("CostRecovery:LoadRow - Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Acts on the row the user just left on a staff worksheet, once it has been saved locally.
        /// An invalid, undeleted row is sent to the synchroniser for update, and a valid or deleted
        /// row is removed from it.
        /// </summary>
        void CreateIncompleteCostRecovery()
        {
            try
            {
                if (LastActiveRow == null) return;
                if (!(_owner is WorksheetStaff)) return;
                var lastActiveCostRec = (CostRecovery)LastActiveRow;
                if (!lastActiveCostRec.IsSavedLocally) return;

                if (!lastActiveCostRec.IsValid && !lastActiveCostRec.IsDeleted)
                {
                    TimeEntrySynchroniser.Instance.UpdateCostRecovery(lastActiveCostRec);
                }
                else
                {
                    TimeEntrySynchroniser.Instance.RemoveCostRecovery(lastActiveCostRec);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to create a valid time entry in Incomplete list.", ex);
            }
        }

        /// <summary>
        /// Only matter, task and payment columns take part in find; text typed in any other column
        /// is ignored.
        /// </summary>
        public void ProcessFind(string text)
        {
            if (_application.CostRecoveryActiveColumn.ColumnType == ColumnType.MatterColumn)
            {
                ProcessFindMatter(text);
                return;
            }

            if (_application.CostRecoveryActiveColumn.ColumnType == ColumnType.TaskColumn)
            {
                ProcessFindTask(text);
                return;
            }

            if (_application.CostRecoveryActiveColumn.ColumnType == ColumnType.PaymentColumn)
            {
                ProcessFindPaymentMethod(text);
            }
        }

        void ProcessFindPaymentMethod(string text)
        {
            var paymentMethod = _application.FindProvider.FindPaymentMethod(text);
            // Nothing changes when no payment method matches the text.
            if (paymentMethod == null) return;

            ((IPaymentMethod)_application.CostRecoveryActiveRow).PaymentMethod = paymentMethod;

            var index = _application.CostRecoveryColumns.IndexOf(_application.CostRecoveryActiveColumn);
            // Moves focus one column to the right unless the active column is the last. For
            // example, with five columns, a find at index 2 focuses index 3 and a find at index 4
            // leaves focus alone.
            if (index < _application.CostRecoveryColumns.Count - 1)
            {
                OnColumnFocused(index + 1);
            }
        }
        
        /// <summary>
        /// Listeners first get the index of the first non-task column, and after the task is set
        /// they get the original index again. Both events are skipped when the active column is the
        /// last.
        /// </summary>
        void ProcessFindTask(string text)
        {
            var index = _application.CostRecoveryColumns.IndexOf(_application.CostRecoveryActiveColumn);
            if (index < _application.CostRecoveryColumns.Count - 1)
            {
                OnColumnFocused(_application.CostRecoveryColumns.FirstNonTaskColumnIndex);
            }
            Task task = null;
            var costRec = _application.CostRecoveryActiveRow as CostRecovery;
            if (costRec != null) task = costRec.Task;
            // The search is scoped to the active row's matter and its current task. When there is
            // no active row, no search is made.
            var matchedTask = _application.CostRecoveryActiveRow != null ? _application.FindProvider.FindTask(((IMatter)_application.CostRecoveryActiveRow).Matter, task, text) : null;

            if (matchedTask != null && _application.ActiveRow != null)
            {
                var t = (ITask)_application.CostRecoveryActiveRow;
                // Assigns only when the matched task differs by Id, which avoids a change for a
                // task that is already set.
                if (t.Task.Id != matchedTask.Id)
                {
                    t.Task = matchedTask;
                }
            }

            if (_application.CostRecoveryActiveRow != null)
            {
                // Refocuses the active row so its change reaches the worksheet's row-focus
                // handling.
                _application.CostRecoveryActiveRow.Focus();
            }

            if (index < _application.CostRecoveryColumns.Count - 1)
            {
                OnColumnFocused(index);
            }
        }

        /// <summary>
        /// Follows the same sequence as the task find: jump focus ahead, apply the found matter,
        /// refocus the row, then report the original column index.
        /// </summary>
        void ProcessFindMatter(string text)
        {
            var index = _application.CostRecoveryColumns.IndexOf(_application.CostRecoveryActiveColumn);

            if (index < _application.CostRecoveryColumns.Count - 1)
            {
                // Find Matter should move the worksheet focus to the task
                var indexOfFirstTaskColumn = _application.CostRecoveryColumns.FirstNonMatterColumnIndex;
                // A negative index means there is no column after the matter columns, so that jump
                // is skipped.
                if (indexOfFirstTaskColumn >= 0) OnColumnFocused(indexOfFirstTaskColumn);
            }

            var foundMatter = _application.FindProvider.FindMatter(text);

            if (foundMatter != null && _application.CostRecoveryActiveRow != null)
            {
                var im = (IMatter)_application.CostRecoveryActiveRow;
                // Compares by Id, so an equal matter from a different lookup is not reassigned.
                if (im.Matter.Id != foundMatter.Id)
                {
                    im.Matter = foundMatter;
                }
            }

            if (_application.CostRecoveryActiveRow != null)
            {
                _application.CostRecoveryActiveRow.Focus();
            }

            if (index < _application.CostRecoveryColumns.Count - 1)
            {
                OnColumnFocused(index);
            }
        }

        /// <summary>
        /// Only tells listeners; the row stays in Rows.
        /// </summary>
        public void RemoveRow(IRow row)
        {
            OnRowRemoved(row);
        }

        void Instance_CostRecoveryActiveRowChanged(object sender, DataEventArgs<IRow> e)
        {
            // Runs only for staff worksheets; CreateIncompleteCostRecovery checks the owner type
            // as well.
            if (_owner is WorksheetStaff)
            {
                CreateIncompleteCostRecovery();
            }
        }

        /// <summary>
        /// Refresh and focus notifications from the worksheet data cover every cost recovery, so
        /// each handler ignores rows this view does not hold.
        /// </summary>
        void Instance_CostRecoveryRowRefreshed(object sender, DataEventArgs<IRow> e)
        {
            try
            {
                if (Rows.Contains(e.Data))
                {
                    OnRowRefreshed(e.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Failed to handle row refresh to cost recovery list.", ex);
            }
        }

        void Instance_CostRecoveryRowFocused(object sender, DataEventArgs<IRow> e)
        {
            try
            {
                if (Rows.Contains(e.Data))
                {
                    // Setting ActiveRow runs the save logic for the previous row before listeners
                    // get RowFocused.
                    ActiveRow = e.Data;
                    OnRowFocused(ActiveRow);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Failed to handle row focus to cost recovery list.", ex);
            }
        }

        /// <summary>
        /// Reconciles membership after an edit: a held row that no longer belongs is removed, and a
        /// row not held that now belongs is added. Rows whose membership is unchanged produce no
        /// event.
        /// </summary>
        void Instance_CostRecoveryRowChanged(object sender, DataEventArgs<IRow> e)
        {
            try
            {
                if (Rows.Contains(e.Data))
                {
                    if (!this.RowBelongs(e.Data))
                    {
                        Rows.Remove(e.Data);
                        OnRowRemoved(e.Data);
                    }
                }
                else
                {
                    if (this.RowBelongs(e.Data))
                    {
                        Rows.Add(e.Data);
                        OnRowAdded(e.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Failed to handle row change to cost recovery list.", ex);
            }
        }

        void Instance_CostRecoveryRowAdded(object sender, DataEventArgs<IRow> e)
        {
            try
            {
                if (this.RowBelongs(e.Data))
                {
                    // Appends without checking for a row already held.
                    Rows.Add(e.Data);
                    OnRowAdded(e.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Failed to add row to cost recovery list.", ex);
            }
        }

        /// <summary>
        /// A row is shown only if it is not deleted, the owner worksheet accepts it and, when the
        /// active user cannot view others, that user entered it or is its staff. Any exception
        /// counts as not belonging, so a faulty row is hidden rather than breaking a load.
        /// </summary>
        bool RowBelongs(IRow row)
        {
            try
            {
                if (row.IsDeleted)
                {
                    return false;
                }

                if (!_owner.RowBelongs(row))
                {
                    return false;
                }

                if (_application.ActiveUser != null && !_application.ActiveUser.CanViewOthers)
                {
                    CostRecovery r = row as CostRecovery;
                    return r.StaffEnteredById == _application.ActiveUser.Id || r.Staff.Id == _application.ActiveUser.Id;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("ViewGrid: Unable to determine that the row is eligible for display.", ex);
                return false;
            }
        }

        public void OnEditSelectedCellText(EditTextArgs e)
        {
            // Public so the owner can route edit requests for the selected cell through this view
            // to the grid UI.
            if (EditSelectedCellText != null) EditSelectedCellText(this, e);
        }

        protected void OnRowsLoaded()
        {
            if (RowsLoaded != null)
            {
                RowsLoaded(this, new EventArgs());
            }
        }

        protected void OnColumnFocused(int columnIndex)
        {
            if (ColumnFocused != null)
            {
                ColumnFocused(this, new DataEventArgs<int>(columnIndex));
            }
        }

        protected void OnRowRefreshed(IRow row)
        {
            if (RowRefreshed != null)
            {
                RowRefreshed(this, new DataEventArgs<IRow>(row));
            }
        }

        protected void OnRowRemoved(IRow row)
        {
            if (RowRemoved != null)
            {
                RowRemoved(this, new DataEventArgs<IRow>(row));
            }
        }

        protected void OnColumnAdded(Column column)
        {
            if(ColumnAdded != null)
            {
                ColumnAdded(this, new DataEventArgs<Column>(column));
            }
        }

        protected void OnColumnsCleared()
        {
            if(ColumnsCleared != null)
            {
                ColumnsCleared(this, new EventArgs());
            }
        }

        protected void OnRowFocused(IRow row)
        {
            if (RowFocused != null)
            {
                RowFocused(this, new DataEventArgs<IRow>(row));
            }
        }
    }
}

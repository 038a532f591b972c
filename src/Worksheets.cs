/*
 * Manages the open worksheets for the logged-in user. After authentication it rebuilds the list
 * with the user's own sheet first, then previously saved staff sheets, then a WorksheetIncomplete
 * sheet. On application close it stops each sheet's synchroniser and stores which staff sheets
 * were open. Insert wires each new sheet so that its row, column, view and leave events are raised
 * again from this collection, and a sheet's Deleted event removes it. ActiveWorksheet tracks the
 * current sheet and raises WorksheetActivated on every assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
	public class Worksheets : ApplicationObjectCollection<Worksheet>
	{
		private readonly Application _application;
        /// <summary>
        /// Within this class it is assigned only through the ActiveWorksheet setter, which tells
        /// the outgoing sheet to leave first.
        /// </summary>
        private Worksheet _activeSheet;

        public event EventHandler<DataEventArgs<Worksheet>> WorksheetAdded;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetRemoved;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetActivated;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetLeave;

        public event EventHandler<DataEventArgs<View>> ViewActivated;
        public event EventHandler<DataEventArgs<IRow>> ActiveRowChanged;
        public event EventHandler<DataEventArgs<Column>> ActiveColumnChanged;

        public event EventHandler<DataEventArgs<Column>> CostRecoveryActiveColumnChanged;
        public event EventHandler<DataEventArgs<IRow>> CostRecoveryActiveRowChanged;

        /// <summary>
        /// OnAuthenticated sets this once the saved sheet ids have been read, and OnClosing saves
        /// the open-sheet list only when it is true.
        /// </summary>
        public bool IsWorksheetSettingsLoaded{get;set;}

		public Worksheet ActiveWorksheet
		{
			get { return _activeSheet; }
			set
			{
			    // The previous sheet gets OnLeave before the field changes. WorksheetActivated is
			    // raised even when the new value is null or is the same sheet.
			    if(_activeSheet != null)
			        _activeSheet.OnLeave();

			    _activeSheet = value;

                OnWorksheetActivated(_activeSheet);
			}
		}

        /// <summary>
        /// True when the last item is a WorksheetIncomplete, and Insert uses it to keep that sheet
        /// at the end.
        /// </summary>
        private bool HasIncompleteWorksheet { get { return LastWorksheet != null && LastWorksheet is WorksheetIncomplete; } }

        private Worksheet LastWorksheet
        {
            get
            {
                if(Count == 0)
                    return null;
                return this[Count - 1];
            }
        }

	    /// <summary>
	    /// Returns the first WorksheetIncomplete in the list. Any exception while enumerating is
	    /// logged as a warning and gives null.
	    /// </summary>
	    public WorksheetIncomplete FindIncompleteWorksheet()
	    {
	        try
	        {
                foreach (var sheet in this)
                {
                    var incompleteSheet = sheet as WorksheetIncomplete;
                    if (incompleteSheet != null)
                        return incompleteSheet;
                }   
            }
            catch (Exception e)
            {
	            LogHelper.LogWarning("Unable to find incomplete work sheet: ", e);
	        }
	        return null;
	    }
		public bool IsWorkSheetOpened(Staff staff)
		{
		    return FindWorksheetByStaff(staff) != null;
		}

	    public Worksheets(Application application)
	    {
	        _application = application;
            _application.LogOnManager.Authenticated += OnAuthenticated;
            _application.Closing += OnClosing;
        }

        protected override void Insert(int index, object value)
		{
		    try
		    {
                var worksheet = value as Worksheet;
                if (worksheet == null)
                    return;

                // Shifting the index back by one keeps the incomplete sheet last. With four sheets
                // whose last is incomplete, Insert(4, s) puts s at index 3 and moves the
                // incomplete sheet to index 4.
                if (HasIncompleteWorksheet)
                    base.Insert(index - 1, value);
                else
                    base.Insert(index, value);

                // Each handler passes a sheet event on to the matching event of this collection,
                // and Deleted removes the sheet from the list.
                worksheet.Leave += (sender, e) => OnWorksheetLeave(sender as Worksheet);
                worksheet.Deleted += (sender, e) => Remove(sender);
                worksheet.ActiveRowChanged += (sender, e) => OnActiveRowChanged(e.Data);
                worksheet.ActiveColumnChanged += (sender, e) => OnActiveColumnChanged(e.Data);
                worksheet.CostRecoveryActiveRowChanged += (sender, e) => OnCostRecoveryActiveRowChanged(e.Data);
                worksheet.CostRecoveryActiveColumnChanged += (sender, e) => OnCostRecoveryActiveColumnChanged(e.Data);
                worksheet.ViewActivated += (sender,e)=>OnViewActivated(e.Data);
                OnWorksheetAdded(worksheet);

                // The incomplete sheet's label is refreshed after each insert, and then the new
                // sheet is activated.
                var tempSheet = FindIncompleteWorksheet();
                if (tempSheet != null)
                    tempSheet.UpdateLabel();

                worksheet.Activate();
		    }
		    catch (Exception e)
		    {
		        LogHelper.LogError("Unable to insert worksheet into the worksheets repository.", e);
		    }
		}

        public override void Remove(object value)
        {
            try
            {
                var worksheet = value as Worksheet;
                if (worksheet == null)
                    return;

                // This is checked before removal. If the removed sheet was active and others
                // remain, the first sheet becomes active before WorksheetRemoved is raised.
                var wasActive = worksheet == ActiveWorksheet;
                base.Remove(worksheet);

                if (wasActive && Count > 0)
                    this[0].Activate();

                OnWorksheetRemoved(worksheet);
            }
            catch (Exception e)
            {
                LogHelper.LogError("Unable to remove worksheet into the worksheets repository.", e);
            }
        }

        /// <summary>
        /// The order is needed: the list is cleared, then the active user's own sheet is added so
        /// it sits at index 0. Saved sheets for other staff follow, then the incomplete sheet is
        /// added last. Finally index 0 is activated.
        /// </summary>
        private void OnAuthenticated(object sender, EventArgs e)
        {
            _application.StartupUI.UpdateProgressBar(67, "Loading Staff Worksheets...");
            Clear();
            OpenStaffWorksheet(_application.ActiveUser);

            var worksheets = _application.ConfigurationProvider.LoadWorksheets(_application.ActiveUser.Id);

            IsWorksheetSettingsLoaded = true;
            if (worksheets != null)
            {
                foreach (var id in worksheets)
                {
                    // The active user's sheet is already open, so its id is skipped to avoid a
                    // second copy. Ids with no matching staff member are ignored.
                    if (id == _application.ActiveUser.Id)
                        continue;

                    var staff = _application.StaffMembers.GetById(id);
                    if (staff != null)
                        OpenStaffWorksheet(staff);
                }   
            }
            // At this point the list holds only staff sheets, so HasIncompleteWorksheet is false
            // and Insert does not shift the index.
            Add(new WorksheetIncomplete(_application, this, _application.ActiveUser));
            this[0].Activate();
        }

        public Worksheet OpenStaffWorksheet(Staff staff)
        {
            var sheet = new WorksheetStaff(_application, this, staff);
            Add(sheet);
            return sheet;
        }
        private void OnClosing(object sender, EventArgs e)
        {
            try
            {
                // The inner try lets the worksheet list still be saved if stopping a synchroniser
                // throws.
                _application.UpdateClosingScreenProgressBar(35, "Closing. Saving Staff Worksheets.....");
                try
                {
                    var worksheets = ToList();
                    foreach (Worksheet sheet in worksheets)
                    {
                        if(sheet != null && sheet.Synchroniser != null)
                            sheet.Synchroniser.Stop();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Failed to deactivate the synchronisation managers on closing", ex);
                }
                if (IsWorksheetSettingsLoaded)
                {
                    // Only staff sheets other than the active user's are stored, by staff id,
                    // because OnAuthenticated always reopens the user's own sheet. Each sheet's
                    // Staff is compared to ActiveUser by reference.
                    List<int> worksheetStaffIds = ToList().OfType<WorksheetStaff>().Where(sheet => sheet.Staff != _application.ActiveUser).Select(sheet => sheet.Staff.Id).ToList();
                    _application.ConfigurationProvider.SaveWorksheets(_application.ActiveUser.Id, worksheetStaffIds);
                }
            }
            catch(Exception ex)
            {
                LogHelper.LogError("Failed to save worksheet on closing", ex);
            }
        }

        public WorksheetStaff FindWorksheetByStaff(Staff staff)
        {
            if (staff == null)
                return null;

            // Matches on staff Id rather than on object identity, so a different Staff instance
            // with the same Id still finds the sheet.
            foreach (var sheet in ToList().OfType<WorksheetStaff>())
            {
                if (sheet.Staff != null && sheet.Staff.Id == staff.Id)
                    return sheet;
            }
            return null;
        }

        public List<Staff> WorksheetStaffMembers
        {
            get
            {
                // A new list is built on each read, in sheet order, skipping sheets that are not
                // staff sheets and staff sheets without a Staff.
                var staff = new List<Staff>();
                foreach (Worksheet worksheet in this)
                {
                    var staffWorksheet = worksheet as WorksheetStaff;
                    if (staffWorksheet != null && staffWorksheet.Staff != null)
                        staff.Add(staffWorksheet.Staff);
                }
                return staff;
            }
        }

		private void OnWorksheetAdded(Worksheet worksheet)
        {
            if(WorksheetAdded != null) WorksheetAdded(this, new DataEventArgs<Worksheet>(worksheet));
        }

        private void OnWorksheetRemoved(Worksheet worksheet)
        {
            if(WorksheetRemoved != null) WorksheetRemoved(this, new DataEventArgs<Worksheet>(worksheet));
        }

	    private void OnWorksheetActivated(Worksheet worksheet)
	    {
            if(WorksheetActivated != null) WorksheetActivated(this, new DataEventArgs<Worksheet>(worksheet));
	    }

        private void OnWorksheetLeave(Worksheet worksheet)
        {
            // Pending temporary time entries and cost-recovery entries are saved before
            // subscribers are told that the sheet was left.
            _application.SaveTempLaTimeEntry();
            _application.SaveTempLaCostRecovery();
            if(WorksheetLeave != null) WorksheetLeave(this, new DataEventArgs<Worksheet>(worksheet));
        }

        private void OnViewActivated(View view)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave it null.
            var viewActivated = ViewActivated;
            if (viewActivated != null) viewActivated(this, new DataEventArgs<View>(view));   
        }

        private void OnActiveRowChanged(IRow row)
        {
            var rowChanged = ActiveRowChanged;
            if (rowChanged != null) rowChanged(this, new DataEventArgs<IRow>(row));
        }

        private void OnCostRecoveryActiveRowChanged(IRow row)
        {
            var rowChanged = CostRecoveryActiveRowChanged;
            if (rowChanged != null) rowChanged(this, new DataEventArgs<IRow>(row));
        }

        private void OnCostRecoveryActiveColumnChanged(Column column)
        {
            var columnChanged = CostRecoveryActiveColumnChanged;
            if (columnChanged != null) columnChanged(this, new DataEventArgs<Column>(column));
        }

        private void OnActiveColumnChanged(Column column)
        {
            var columnChanged = ActiveColumnChanged;
            if (columnChanged != null) columnChanged(this, new DataEventArgs<Column>(column));
        }
    }
}

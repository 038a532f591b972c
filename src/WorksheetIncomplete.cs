/*
 * Sheet that gathers invalid, undeleted time entries and cost recoveries for staff whose sheets
 * are open, and shows how many there are in its name. The constructor wires repository item events
 * to UpdateLabel. UpdateLabel recounts whichever list the view bar currently shows and raises
 * NameChanged. View events are passed on through the base class. When a save completes, a valid
 * item leaves this sheet; if its staff has an open worksheet, the item is also passed to the
 * shared TimeEntrySynchroniser. Leaving the sheet saves a dirty active row first.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.Common;
using System.Linq;
using Leap.Timesheet.Client.Data;

namespace Leap.Timesheet.ObjectModel {
	public class WorksheetIncomplete : Worksheet {
		private readonly Application _application;

		#region Properties
		public override Staff Staff { get { return null; } }
		/// <summary>
		/// Count is refreshed only through UpdateLabel; for example, three matching rows in the
		/// list shown give "Incomplete (3)".
		/// </summary>
		public override string Name { get { return String.Format("Incomplete ({0})", Count); } }
		public int Count { get; set; }
		/// <summary>
		/// This sheet cannot be closed, so the base Delete returns without stopping the
		/// synchroniser.
		/// </summary>
		public override bool AllowClose { get { return false; } }
		#endregion

		#region Constructor
		public WorksheetIncomplete(Application application ,Worksheets parent, Staff staff)
			: base(parent) {
			_application	= application;
			_workSheetData	= new DataRepository(application, this);
			// Computes the first count before any handlers are attached; UpdateLabel needs
			// _workSheetData, assigned just above, but not _views.
			Populate();
			WorkSheetData.TimeEntries.ItemAdded += new EventHandler<DataEventArgs<TimeEntry>>(TimeEntries_ItemAdded);
			WorkSheetData.TimeEntries.TimeEntryAdded += new EventHandler<DataEventArgs<TimeEntry>>(TimeEntries_TimeEntryAdded);
			WorkSheetData.TimeEntries.TimeEntryChanged += new EventHandler<DataEventArgs<TimeEntry>>(TimeEntries_TimeEntryChanged);
			WorkSheetData.TimeEntries.ItemDeleted += new EventHandler<DataEventArgs<TimeEntry>>(TimeEntries_ItemDeleted);
			WorkSheetData.CostRecoveries.ItemAdded += new EventHandler<DataEventArgs<CostRecovery>>(CostRecoveries_ItemAdded);
			WorkSheetData.CostRecoveries.CostRecoveryAdded += new EventHandler<DataEventArgs<CostRecovery>>(CostRecoveries_CostRecoveryAdded);
			WorkSheetData.CostRecoveries.CostRecoveryChanged += new EventHandler<DataEventArgs<CostRecovery>>(CostRecoveries_CostRecoveryChanged);
			WorkSheetData.CostRecoveries.ItemDeleted += new EventHandler<DataEventArgs<CostRecovery>>(CostRecoveries_ItemDeleted);
			ViewBar v = _application.WorksheetViewBar;
			// Switching the view bar between time entries and cost recoveries recounts the list
			// being shown.
			v.ViewChanged += (object s, DataEventArgs<Types> e) => UpdateLabel();
			_views = new Views(_application, this);
			_views.ViewAdded += (sender, e) => OnViewAdded(e.Data);
			_views.ViewActivated += (sender, e) => OnViewActivated(e.Data);
			_views.ViewDeleted += (sender, e) => OnViewDeleted(e.Data);
			_views.ViewLeave += (sender, e) => OnViewLeave(e.Data);
			// Started by the base Activate and stopped by Delete.
			_currentSynchroniser = new SynchroniserManager(application, this);
		}
		#endregion

		#region Synchroniser
		public override void NotifySaveCompleted(object sender, EventArgs e) {
			try {
				// Senders of any other type are ignored, and errors in handling are logged instead
				// of reaching the caller.
				if (sender is TimeEntry) NotifySaveCompleted(sender as TimeEntry);
				else if (sender is CostRecovery)  NotifySaveCompleted(sender as CostRecovery);
			} catch (Exception ex) {
				LogHelper.LogError("WOrksheetIncomplete:NotifySaveCompleted() - Error to handle item save notification.", ex);
			}
		}

		private void NotifySaveCompleted(CostRecovery Item) {
			// Only valid, undeleted cost recoveries leave this sheet; unlike time entries, invalid
			// ones get no synchroniser update.
			if (Item.IsValid == false || Item.IsDeleted) return;

			LogHelper.LogInfo("Synchroniser: CR Remove Start: " + Item.ExternalId + " Total: " + WorkSheetData.CostRecoveries.Count +
				 " IsValid: " + Item.IsValid + " IsDeleted " + Item.IsDeleted);

			
			WorkSheetData.CostRecoveries.Remove(Item);
			LogHelper.LogInfo("Synchroniser: CR Remove End: " + Item.ExternalId + " Total: " + WorkSheetData.CostRecoveries.Count +
				 " IsValid: " + Item.IsValid + " IsDeleted " + Item.IsDeleted);

			// The synchroniser is involved only when the item's staff has an open worksheet; the
			// item is updated there and then removed.
			WorksheetStaff ws = _application.Worksheets.FindWorksheetByStaff(Item.Staff);
			if (ws != null) {
				TimeEntrySynchroniser.Instance.UpdateCostRecovery(Item);
				TimeEntrySynchroniser.Instance.RemoveCostRecovery(Item);
			}
		}

		private void NotifySaveCompleted(TimeEntry Item) {
			// A valid, undeleted entry is removed here and, if its staff has an open worksheet,
			// updated and then removed in the synchroniser.
			if (Item.IsValid && !Item.IsDeleted) {
				WorkSheetData.TimeEntries.Remove(Item);
				WorksheetStaff ws = _application.Worksheets.FindWorksheetByStaff(Item.Staff);
				if (ws != null) {
					TimeEntrySynchroniser.Instance.Update(Item);
					TimeEntrySynchroniser.Instance.Remove(Item);
				}
			}
			else if (Item.IsDeleted == false) {
				// An entry that is still invalid but not deleted stays here, and only a
				// synchroniser update is made. Deleted entries get no handling at all.
				WorksheetStaff ws = _application.Worksheets.FindWorksheetByStaff(Item.Staff);
				if (ws != null) {
					TimeEntrySynchroniser.Instance.Update(Item);
				}
			}
		}
		#endregion

		#region Helper
		public void UpdateLabel() {
			// Only the list type the view bar is on gets counted, so the name can change when the
			// view switches even though no data changed.
			if (_application.WorksheetViewBar.CurrentView == Types.CostRecovery) {
				GetCostRecoveryCount();
				OnNameChanged();
			}
			else {
				GetCount();
				OnNameChanged();
			}
		}
		#endregion

		#region Events
		void CostRecoveries_ItemDeleted(object sender, DataEventArgs<CostRecovery> e) {
			try {
				UpdateLabel();
				// The label is refreshed before the grid row is removed; if either step throws,
				// the error is only logged.
				_views.CostRecoveryGrid.RemoveRow(e.Data);
			}
			catch (Exception ex) {
				LogHelper.LogError("CostRecoveryView: Unable to update display due to Item deleted.", ex);
			}
		}

		void CostRecoveries_CostRecoveryChanged(object sender, DataEventArgs<CostRecovery> e) {
			// Acts only when the selected view bar text is exactly "Cost Recoveries"; otherwise
			// the change is not passed to the synchroniser here.
			if (_application.SelectedViewBar.Equals("Cost Recoveries")) {
				TimeEntrySynchroniser.Instance.UpdateCostRecovery(e.Data);
				UpdateLabel();
				OnNameChanged();
			}
		}


		void CostRecoveries_CostRecoveryAdded(object sender, DataEventArgs<CostRecovery> e) {
			UpdateLabel();
		}

		void CostRecoveries_ItemAdded(object sender, DataEventArgs<CostRecovery> e) {
			UpdateLabel();
		}

		void TimeEntries_ItemDeleted(object sender, DataEventArgs<TimeEntry> e) {
			try {
				UpdateLabel();
				OnNameChanged();
				_views.TimeEntryGrid.RemoveRow(e.Data);
			}
			catch (Exception ex) {
				LogHelper.LogError("TimeEntries view: Unable to update display due to Item deleted.", ex);
			}
		}

		void TimeEntries_TimeEntryAdded(object sender, DataEventArgs<TimeEntry> e) {
			UpdateLabel();
			OnNameChanged();
		}
		void TimeEntries_TimeEntryChanged(object sender, DataEventArgs<TimeEntry> e) {
			// A change is pushed to the synchroniser, along with its timer state, only when the
			// selected view bar is "Time Entries".
			if (_application.SelectedViewBar.Equals("Time Entries")) {
				TimeEntrySynchroniser.Instance.Update(e.Data);
				TimeEntrySynchroniser.Instance.SynchroniseTimerState(e.Data);
				UpdateLabel();
				OnNameChanged();
			}
		}
		#endregion

		#region Populate
		private void Populate() {
			UpdateLabel();
			OnNameChanged();
		}
		#endregion

		#region Test
		void TimeEntries_ItemAdded(object sender, DataEventArgs<TimeEntry> e) {
			UpdateLabel();
			OnNameChanged();
		}
		#endregion

		internal override void OnLeave() {
			// A dirty active row in the selected grid is saved before listeners hear that the
			// sheet was left; view names are compared as exact strings.
			if (_views.ViewSelected.Name.Equals("Time Entries")) {
				TimeEntry activeTimeEntry = _views.TimeEntryGrid.ActiveRow as TimeEntry;
				if (activeTimeEntry != null && activeTimeEntry.IsDirty) {
					activeTimeEntry.Save( false );
				}
			}
			else if (_views.ViewSelected.Name.Equals("Cost Recoveries")) {
				CostRecovery activeCostRecovery = _views.CostRecoveryGrid.ActiveRow as CostRecovery;
				if (activeCostRecovery != null && activeCostRecovery.IsDirty) {
					activeCostRecovery.Save( false );
				}
			}
			base.OnLeave();
		}

		private void GetCostRecoveryCount() {
			try {
				// If counting fails, Count keeps its previous value, so the name can show an
				// out-of-date number.
				Count = _workSheetData.CostRecoveries.ToList().Where(RowMatch).Count();
			}
			catch (Exception ex) {
				LogHelper.LogError("Unable to get the count for incomplete worksheet",ex);
			}
		}

		private void GetCount() {
			try {
				this.Count = _workSheetData.TimeEntries.GetList().Where(RowMatch).Count();
			}
			catch (Exception ex) {
				LogHelper.LogError("WorksheetIncomplete:GetCount() - Unable to determine the row count",ex);
			}
		}

		/// <summary>
		/// Used for counting. A row matches only if it is invalid, not deleted, exposes non-null
		/// staff through IStaff, and that staff's sheet is open. Any exception gives false.
		/// </summary>
		public bool RowMatch(IRow row) {
			try {
				if (row.IsValid || row.IsDeleted) return false;
				IStaff rowStaff = row as IStaff;
				if (rowStaff == null) return false;
				if (rowStaff.Staff == null) return false;
				return _application.HasStaffSheetOpened(rowStaff.Staff.Id);
			}
			catch(Exception ex) {
				LogHelper.LogError("WorksheetIncomplete:RowMatch() - Unable to determine the row matched",ex);
				return false;
			}
		}

		public override bool RowBelongs(IRow row) {
			try {
				// Besides invalid, undeleted rows, this also accepts the active row of either grid
				// while this sheet is active, even if that row is valid or deleted. The same
				// open-staff check still applies, so this can accept rows that RowMatch would not
				// count.
				if((!row.IsValid && !row.IsDeleted) ||
					(IsActive && (_views.TimeEntryGrid.ActiveRow == row || _views.CostRecoveryGrid.ActiveRow == row))) {
					IStaff rowStaff = row as IStaff;
					if (rowStaff == null) return false;
					if (rowStaff.Staff == null) return false;
					return _application.HasStaffSheetOpened(rowStaff.Staff.Id);
				}
				return false;
			}
			catch (Exception ex) {
				LogHelper.LogError("WorksheetIncomplete:RowBelongs() - Unable to determine the row matched",ex);
				return false;
			}
		}
	}
}

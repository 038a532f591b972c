/*
 * Abstract base for a sheet held in a Worksheets collection, and that parent decides which sheet
 * is active. Subclasses supply the data repository, the views and the synchroniser through the
 * protected fields. Activate marks the sheet active, populates its data and starts
 * synchronisation; Delete stops synchronisation before the base removal. Active row and column
 * notifications reach listeners only while the sheet is active, but cost recovery row and column
 * notifications are raised regardless.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Data;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel {
	public abstract class Worksheet : ItemBase {
		private readonly Worksheets _parent;

		protected DataRepository _workSheetData;
		protected Views _views;
		protected SynchroniserManager _currentSynchroniser;

		protected Worksheets Parent { get { return _parent; } }
		public abstract string Name { get; }
		public abstract Staff Staff { get; }

		/// <summary>
		/// Pending items are kept in sorted order by string key; the same instances are handed out
		/// by the properties below, so callers change them in place.
		/// </summary>
		private readonly SortedDictionary<string, TimeEntry> _pendingTimeEntries = new SortedDictionary<string, TimeEntry>();
		private readonly SortedDictionary<string,CostRecovery> _pendingCostRecoveries = new SortedDictionary<string,CostRecovery>();
		
		public Worksheet(Worksheets parent) {
			_parent = parent;
		}

		public bool ByPassCellEnter { get; set; }

		public SortedDictionary<string, TimeEntry> PendingTimeEntries { get { return _pendingTimeEntries; } }
		public SortedDictionary<string, CostRecovery> PendingCostRecoveries { get { return _pendingCostRecoveries; } }

		public virtual bool AllowClose { get { return true; } }
		public virtual bool AllowAdd { get { return true; } }
		public virtual bool AllowPrint { get { return true; } }
		/// <summary>
		/// A sheet is active when it is the parent's ActiveWorksheet, which Activate sets before
		/// anything else.
		/// </summary>
		public bool IsActive { get { return this == _parent.ActiveWorksheet; } }

		/// <summary>
		/// Looked up in the parent on every access, so the value follows any reordering of the
		/// collection.
		/// </summary>
		public int Index { get { return _parent.IndexOf(this); } }
		public DataRepository WorkSheetData { get { return _workSheetData; } }
		public Views WorksheetGridViews { get { return _views; } }
		public abstract bool RowBelongs(IRow row);
		public SynchroniserManager Synchroniser { get { return _currentSynchroniser; } }

		#region Helpers
		/// <summary>
		/// Does nothing by default; overrides inspect the sender to find which item was saved.
		/// </summary>
		public virtual void NotifySaveCompleted(object sender, EventArgs e) {
		}
		#endregion

		#region Dataset
		#region Event
		#region PropertyChanged
		public event EventHandler Activated;
		public event EventHandler Leave;
		public event EventHandler NameChanged;

		public event EventHandler<DataEventArgs<View>> ViewAdded;
		public event EventHandler<DataEventArgs<View>> ViewActivated;
		public event EventHandler<DataEventArgs<View>> ViewDeleted;
		public event EventHandler<DataEventArgs<View>> ViewLeave;

		public event EventHandler<DataEventArgs<IRow>> ActiveRowChanged;
		public event EventHandler<DataEventArgs<Column>> ActiveColumnChanged;
		public event EventHandler<DataEventArgs<Column>> CostRecoveryActiveColumnChanged;
		public event EventHandler<DataEventArgs<IRow>> CostRecoveryActiveRowChanged;
		#endregion
		#endregion

		public virtual void Activate() {
			try {
				// Setting the active sheet first makes IsActive true during Populate, so row and
				// column notifications raised then reach listeners.
				_parent.ActiveWorksheet = this;
				ByPassCellEnter = true;

				if (_workSheetData != null) {
					_workSheetData.Populate();
				}

				if (Synchroniser != null) {
					Synchroniser.Start();
				}
			} catch(Exception ex) {
				// If Populate throws, Synchroniser.Start is skipped; the error is only logged, and
				// Activated below is still raised.
				LogHelper.LogError("Faulure occurs during the activation of Synchronisation Manager.",ex);
			}

			OnActivated();
		}
		public override void Delete() {
			// A sheet that refuses to close is left as it is, and its synchroniser keeps running.
			if (!AllowClose) return;

			if(Synchroniser != null) {
				Synchroniser.Stop();
			}

			base.Delete();
		}

		internal virtual void OnLeave() {
			if (this.Leave != null) {
				Leave(this, new EventArgs());
			}
		}

		protected void OnNameChanged() {
			if (this.NameChanged != null) {
				NameChanged(this, new EventArgs());
			}
		}
		private void OnActivated() {
			if (this.Activated != null) {
				Activated(this, new EventArgs());
			}
		}

		protected void OnViewAdded(View view) {
			if (this.ViewAdded != null) {
				ViewAdded(this, new DataEventArgs<View>(view));
			}
		}

		protected void OnViewActivated(View view) {
			if (this.ViewActivated != null) {
				ViewActivated(this, new DataEventArgs<View>(view));
			}
		}

		protected void OnViewDeleted(View view) {
			if (this.ViewDeleted != null) {
				ViewDeleted(this, new DataEventArgs<View>(view));
			}
		}

		protected void OnViewLeave(View view) {
			if (ViewLeave != null) {
				ViewLeave(this, new DataEventArgs<View>(view));
			}
		}

		internal void OnActiveRowChanged(IRow row) {
			// Suppressed on inactive sheets even when handlers are attached.
			if (ActiveRowChanged != null && IsActive) {
				ActiveRowChanged(this, new DataEventArgs<IRow>(row));
			}
		}
		internal void OnActiveColumnChanged(Column column) {
			if (ActiveColumnChanged != null && IsActive) {
				ActiveColumnChanged(this, new DataEventArgs<Column>(column));
			}
		}
		internal void OnCostRecoveryActiveRowChanged(IRow row) {
			// Unlike the active row and column notifications above, no IsActive check applies
			// here.
			if (CostRecoveryActiveRowChanged != null) {
				CostRecoveryActiveRowChanged(this, new DataEventArgs<IRow>(row));
			}
		}
		internal void OnCostRecoveryActiveColumnChanged(Column column) {
			if (CostRecoveryActiveColumnChanged != null) {
				CostRecoveryActiveColumnChanged(this, new DataEventArgs<Column>(column));
			}
		}
		#endregion
	}
}

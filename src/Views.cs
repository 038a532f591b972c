/*
 * Holds the views of one worksheet and tracks which one is active. The constructor builds six
 * views in order: a time-entry grid, a cost-recovery grid, a matter-info view for each grid, a
 * performance chart and a performance detail view. Insert subscribes to each view's events, so a
 * view raising Activated becomes ActiveView, Leave is re-raised as ViewLeave, and Deleted removes
 * the view. ActiveView's setter notifies the outgoing view before raising ViewActivated, and
 * Remove falls back to the first remaining view.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class Views : ApplicationObjectCollection<View>
    {
        public const string TIME_ENTRIES = "Time Entries";
        public const string COST_RECOVERIES = "Cost Recoveries";

        /// <summary>
        /// Stays null until a view raises Activated or a view is removed.
        /// </summary>
        private View _activeView = null;
        /// <summary>
        /// Set to the time-entry grid at construction and kept apart from ActiveView, which only
        /// activation and removal change.
        /// </summary>
        public View ViewSelected { set; get; }

        private readonly Application _application;
        private readonly Worksheet _workSheet;

        protected View ActiveView
        {
            set
            {
                // The outgoing view gets OnLeave before the swap. Reassigning the same view still
                // calls OnLeave on it and raises ViewActivated again.
                if (_activeView != null)
                    _activeView.OnLeave();

                _activeView = value;

                OnViewActivated(_activeView);
            }
            get { return _activeView; }
        }

        private readonly ViewGrid _timeEntryGrid;

        public ViewGrid TimeEntryGrid { get { return _timeEntryGrid; } }

        private readonly CostRecoveryGridView _costRecoveryGridView;

        public CostRecoveryGridView CostRecoveryGrid { get { return _costRecoveryGridView; } }

        public Views(Application application, Worksheet worksheet)
        {
            // The worksheet is mandatory because every view below is built with it and the grid
            // events forward to it.
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            _application = application;
            _workSheet = worksheet;

            _timeEntryGrid = new ViewGrid(_application, TIME_ENTRIES, _workSheet);
            Add(_timeEntryGrid);
            ViewSelected = _timeEntryGrid;
            // Grid focus changes are forwarded to the worksheet, unwrapping the row or column from
            // DataEventArgs.
            _timeEntryGrid.ActiveRowChanged += (sender, e) => _workSheet.OnActiveRowChanged((e as DataEventArgs<IRow>).Data);
            _timeEntryGrid.ActiveColumnChanged += (sender, e) => _workSheet.OnActiveColumnChanged((e as DataEventArgs<Column>).Data);

            _costRecoveryGridView = new CostRecoveryGridView(_application, COST_RECOVERIES, _workSheet);
            Add(_costRecoveryGridView);
            _costRecoveryGridView.ActiveRowChanged += (sender, e) => _workSheet.OnCostRecoveryActiveRowChanged((e as DataEventArgs<IRow>).Data);
            _costRecoveryGridView.ActiveColumnChanged += (sender, e) => _workSheet.OnCostRecoveryActiveColumnChanged((e as DataEventArgs<Column>).Data);

            // Each matter-info view is given the grid it accompanies: time-entry grid here,
            // cost-recovery grid next.
            var info = new ViewMatterInfo(_application, _workSheet, _timeEntryGrid);
            Add(info);

            var crInfo = new CostRecoveryViewMatterInfo(_application, _workSheet, _costRecoveryGridView);
            Add(crInfo);

            var chart = new ViewPerformanceChart(_application, _workSheet);
            Add(chart);

            var work = new ViewPerformanceDetail(_application, _workSheet);
            Add(work);
        }

        public TView Get<TView>() where TView : View
        {
            // Returns the first view whose runtime type is TView or derives from it, or null if
            // none matches.
            return ToList().Find(delegate(View v)
            {
                return v is TView;
            }) as TView;
        }

        protected override void Insert(int index, object value)
        {
            try
            {
                var view = value as View;

                // The view is stored before its handlers are attached, so ViewAdded is raised only
                // once the view is fully wired.
                base.Insert(index, value);
                view.Activated += (sender, e) => ActiveView = sender as View;
                view.Leave += (sender, e) => OnViewLeave(view);
                // Deleting a view routes through Remove below, which also re-activates the first
                // remaining view.
                view.Deleted += (sender, e) => Remove(view);

                OnViewAdded(view);
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Views:Insert Error occurs when inserting views.", caught);
            }
        }

        public override void Remove(object value)
        {
            try
            {
                var view = value as View;

                // ViewDeleted is raised before activation moves, so handlers see the removal
                // first. When the collection is left empty, this[0] throws and the catch logs it.
                base.Remove(view);
                OnViewDeleted(view);

                ActiveView = this[0];
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Views:Remove Error occurs when removing views.", caught);
            }
        }

        /// <summary>
        /// The null-conditional invoke makes raising an event with no subscribers a no-op.
        /// </summary>
        private void OnViewActivated(View view) { ViewActivated?.Invoke(this, new DataEventArgs<View>(view)); }
        private void OnViewAdded(View view) { ViewAdded?.Invoke(this, new DataEventArgs<View>(view)); }
        private void OnViewLeave(View view) { ViewLeave?.Invoke(this, new DataEventArgs<View>(view)); }
        private void OnViewDeleted(View view) { ViewDeleted?.Invoke(this, new DataEventArgs<View>(view)); }

        public event EventHandler<DataEventArgs<View>> ViewAdded;
        public event EventHandler<DataEventArgs<View>> ViewActivated;
        public event EventHandler<DataEventArgs<View>> ViewLeave;
        public event EventHandler<DataEventArgs<View>> ViewDeleted;
    }
}

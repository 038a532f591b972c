namespace Leap.Timesheet.ObjectModel
{
    using System;
    using System.Windows.Forms;
    using Leap.Timesheet.Common;
    using Leap.Timesheet.Client.Core;
    using Leap.Timesheet.Client.Data.BusinessObjects;
    using System.ComponentModel;

    /// <summary>
    /// Wraps the WinForms binding source so that cell edits raise ItemChanged and list-level
    /// changes reach the grid on its UI thread.
    /// </summary>
    public class BindingSource : System.Windows.Forms.BindingSource
    {
        private readonly DataGridView _gridView;

        public event EventHandler<ItemChangedArgs> ItemChanged;

        public BindingSource(DataGridView gridView)
        {
            _gridView = gridView;
        }

        /// <summary>
        /// Represent the event when the row has been changed.
        /// Has been done because we need to change the value of
        /// One cell depending on the new value of another cell
        /// </summary>
        /// <param name="e"></param>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // Item edits go only to ItemChanged and never to the base class, so the grid is
                // not re-bound for a single cell change.
                OnItemChanged(new ItemChangedArgs(e.NewIndex, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null));
            }
            else
            {
                // Check if it's needed update the gridview using the main thread. This is due when we are using the timer.
                if (_gridView != null && _gridView.InvokeRequired)
                {
                    // When called from a background thread, the base notification is marshalled
                    // onto the grid's thread, because WinForms controls must only be touched from
                    // the thread that created them.
                    System.Action updateGridViewDelegate = new System.Action(delegate()
                    {
                        UpdateGridView(e);
                    });
                    // Invoke blocks this thread until the grid has handled the change.
                    _gridView.Invoke(updateGridViewDelegate, null);
                }
                else
                {
                    base.OnListChanged(e);
                }
            }
        }

        private void OnItemChanged(ItemChangedArgs e)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, e);
            }
        }

        /// <summary>
        /// A separate method is used because base members cannot be called from inside an anonymous
        /// delegate without a helper.
        /// </summary>
        private void UpdateGridView(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
        }
    }
}

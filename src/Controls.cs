/*
 * A control collection that raises ControlAdded after each insert and ControlDeleted after each
 * removal. It also removes a control automatically when that control raises its own Deleted event.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class Controls : ApplicationObjectCollection<Control>
    {
        public event EventHandler<DataEventArgs<Control>> ControlAdded;
        public event EventHandler<DataEventArgs<Control>> ControlDeleted;

        protected override void Insert(int index, object value)
        {
            var control = value as Control;
            base.Insert(index, value);
            // Removing through Remove here also raises ControlDeleted for the deleted control.
            control.Deleted += (sender, e) => Remove(control);
            OnControlAdded(control);
        }

        public override void Remove(object value)
        {
            base.Remove(value);
            OnControlDeleted(value as Control);
        }

        private void OnControlAdded(Control control)
        {
            if (ControlAdded != null)
                ControlAdded(this, new DataEventArgs<Control>(control));
        }

        private void OnControlDeleted(Control control)
        {
            if (ControlDeleted != null)
                ControlDeleted(this, new DataEventArgs<Control>(control));
        }
    }
}

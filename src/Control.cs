/*
 * Abstract base for bar items that holds a visibility flag, an enabled flag and a free-form tag.
 * Setting Visible or Enabled raises the matching event on every assignment. It declares empty
 * Accept overloads for five visitor kinds; subclasses override only those for the bars they
 * support, so visiting an item on any other bar does nothing.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class Control : ItemBase
    {
        public event EventHandler VisibleChanged;
        public event EventHandler EnableChanged;

        /// <summary>
        /// Items start visible and enabled.
        /// </summary>
        private bool _visible = true;
        private bool _enabled = true;
        private object _tag;
        
        public object Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
            }
        }
        
        public bool Visible
        {
            get { return _visible; }
            // The event fires even when the value is unchanged.
            set { _visible = value; OnVisibleChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnEnableChanged(); }
        }

        public virtual void Accept(IStatusBarVisitor v)
        {
        }
        
        public virtual void Accept(IMenuBarVisitor v)
        {
        }

        public virtual void Accept(IWorksheetBarVisitor v)
        {
        }

        public virtual void Accept(IWorksheetViewBarVisitor v)
        {
        }

        public virtual void Accept(IToolBarVisitor v)
        {
        }

        private void OnVisibleChanged()
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this, new EventArgs());
            }
        }

        private void OnEnableChanged()
        {
            if (EnableChanged != null)
            {
                EnableChanged(this, new EventArgs());
            }
        }
    }
}

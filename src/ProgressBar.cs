/*
 * Progress item for the status bar that stores an integer and raises ValueChanged on every
 * assignment, even an unchanged one. No range check is applied here.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class ProgressBar : Control
    {
        public event EventHandler ValueChanged;

        private int _value;
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnValueChanged();
            }
        }

        private void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Routes status-bar visitors to their ProgressBar overload; the other bars use Control's
        /// empty Accept methods, so they skip it.
        /// </summary>
        public override void Accept(IStatusBarVisitor v)
        {
            v.Visit(this);
        }
    }
}

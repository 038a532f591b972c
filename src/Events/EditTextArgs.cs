/*
 * Event data carrying an EditTextMethod, fixed at construction and read-only afterwards.
 */
using System;

namespace Leap.Timesheet.ObjectModel.Events
{
    public class EditTextArgs : EventArgs
    {
        private readonly EditTextMethod _method;

        public EditTextArgs( EditTextMethod method )
        {
            _method = method;
        }

        public EditTextMethod Method
        {
            get { return _method; }
        }
    }
}

#region Imports

using System;
using System.Linq;
using Leap.Timesheet.Common;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Carries the time entry of the active row and the column being entered. Both properties have
    /// public setters, so handlers can replace them.
    /// </summary>
    public class TimeEntryEnterEventArgs : EventArgs
    {
        #region Fields

        private int _columnIndex;
        private TimeEntry _timeEntry = null;

        #endregion

        #region Properties

        public int ColumnIndex
        {
            get { return _columnIndex; }
            set { _columnIndex = value; }
        }
        public TimeEntry TimeEntry
        {
            get { return _timeEntry; }
            set { _timeEntry = value; }
        } 

        #endregion

        #region Pseudo-Constructors

        /// <summary>
        /// Initializes a new instance of the TimeEntryEnterEventArgs class.
        /// </summary>
        /// <param name="columnIndex">Column index of the row</param>
        /// <param name="timeEntry">TimeEntry from the ActiveRow</param>
        public TimeEntryEnterEventArgs(TimeEntry timeEntry, int columnIndex)
        {
            // The entry is stored as given; nothing checks it for null.
            _columnIndex = columnIndex;
            _timeEntry = timeEntry;
        }

        #endregion
    }
}

/*
 * Carries the row and column index of a focus change; both are fixed at construction and exposed
 * read-only.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class IRowFocusEventArgs : EventArgs
    {
        private readonly int _columnIndex;
        private readonly IRow _row;

        public IRowFocusEventArgs(IRow row, int columnIndex)
        {
            _row = row;
            _columnIndex = columnIndex;
        }

        public int ColumnIndex
        {
            get { return _columnIndex; }
        }

        public IRow Row
        {
            get { return _row; }
        }
    }
}

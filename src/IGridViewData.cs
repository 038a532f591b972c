/*
 * Grid data source contract: loads rows and columns, refreshes, adds rows, and raises events when
 * rows are focused, refreshed, added or removed.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public interface IGridViewData
    {
        event EventHandler Refreshed;

        event EventHandler<IRowFocusEventArgs> RowFocused;

        event EventHandler<DataEventArgs<IRow>> RowRefreshed;

        event EventHandler<DataEventArgs<IRow>> RowAdded;

        event EventHandler<DataEventArgs<IRow>> RowRemoved;

        List<IRow> LoadRows();

        List<Column> LoadColumns();

        void Refresh();

        IRow AddRow();
    }
}

/*
 * Holds the row list and the active row and column for a named view, and raises change events for
 * the active row and column. Changing ActiveRow records the previous row as the last active one
 * and gives subclasses a hook before the switch, which by default saves that row. Subclasses fill
 * Rows and may use LastActiveRow to act on the row just left.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class GridView : View
    {
        public GridView(string gridName)
            : base(gridName)
        {
        }

        public event EventHandler<DataEventArgs<Column>> ActiveColumnChanged;

        public event EventHandler<DataEventArgs<IRow>> ActiveRowChanged;

        List<IRow> _rows = new List<IRow>();
        /// <summary>
        /// The list is exposed directly, so callers change its contents without any event from this
        /// class.
        /// </summary>
        public List<IRow> Rows
        {
            get
            {
                return _rows;
            }
        }

        IRow _activeRow;
        public IRow ActiveRow
        {
            get
            {
                return _activeRow;
            }
            set
            {
                // Setting the current row again does nothing, so no save or event happens.
                if (_activeRow == value)
                {
                    return;
                }

                // Only a non-null previous row is recorded and passed to the hook. Moving from
                // null to a row skips both.
                if (_activeRow != null)
                {
                    _lastActiveRow = _activeRow;
                    OnActiveRowChanging(_activeRow);
                }
                _activeRow = value;

                // Runs after the field is updated, so handlers reading ActiveRow see the new row.
                OnActiveRowChanged(_activeRow);
            }
        }

        /// <summary>
        /// Set only by the ActiveRow setter and by subclasses; it keeps its value until the next
        /// switch away from a non-null row.
        /// </summary>
        protected IRow LastActiveRow
        {
            get
            {
                return _lastActiveRow;
            }
            set
            {
                _lastActiveRow = value;
            }
        }

        Column _activeColumn;
        public Column ActiveColumn
        {
            get
            {
                return _activeColumn;
            }
            set
            {
                if (_activeColumn == value)
                {
                    return;
                }

                _activeColumn = value;

                OnActiveColumnChanged(_activeColumn);
            }
        }
        
        protected virtual void OnActiveRowChanging(IRow row)
        {
            row.Save();
        }

        IRow _lastActiveRow;

        protected void OnActiveRowChanged(IRow row)
        {
            // Switching to null raises no event, so listeners never receive a null row.
            if (ActiveRowChanged != null && row != null)
            {
                ActiveRowChanged(this, new DataEventArgs<IRow>(row));
            }
        }

        protected void OnActiveColumnChanged(Column column)
        {
            if (ActiveColumnChanged != null && column != null)
            {
                ActiveColumnChanged(this, new DataEventArgs<Column>(column));
            }
        }
    }
}

/*
 * Adapts the event-raising collection for grid columns. Clear and Insert add steps to the base
 * ones so that each change to the columns also raises a column-specific event. The Focused event
 * of every inserted column is passed on as ColumnFocused from the collection.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class GridViewColumns : ApplicationObjectCollection<Column>
    {
        #region Events

        public event EventHandler<DataEventArgs<Column>> ColumnAdded;
        public event EventHandler<DataEventArgs<Column>> ColumnFocused;
        public event EventHandler ColumnsCleared;

        #endregion Events

        #region Constructors

        public GridViewColumns() {}

        #endregion Constructors

        #region EventHandlers

        public override void Clear()
        {
            // The base Clear raises Cleared first, then ColumnsCleared follows.
            base.Clear();
            OnColumnsCleared();
        }

        protected override void Insert(Int32 index, Object value)
        {
            Column column = value as Column;

            // base.Insert casts the value to Column and throws for a non-Column or null value
            // before reaching the lines below, so column is not null here. It also raises
            // ItemAdded before ColumnAdded.
            base.Insert(index, value);

            column.Focused += delegate(Object sender, EventArgs e)
            {
                OnColumnFocused((Column)sender);
            };

            OnColumnAdded(column);
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Lists the key of every column held, in collection order, building a new list on each
        /// read.
        /// </summary>
        public List<String> VisibleColumns
        {
            get
            {
                List<String> visibleColumnKeys = new List<string>();

                foreach (Column column in this)
                    visibleColumnKeys.Add(column.Key); 

                return visibleColumnKeys;
            }
        }

        #endregion Properties

        #region EventHandlers

        protected void OnColumnAdded(Column column)
        {
            if (ColumnAdded != null)
                ColumnAdded(this, new DataEventArgs<Column>(column));
        }

        protected void OnColumnFocused(Column column)
        {
            if (ColumnFocused != null)
                ColumnFocused(this, new DataEventArgs<Column>(column));
        }

        protected void OnColumnsCleared()
        {
            if (ColumnsCleared != null)
                ColumnsCleared(this, new EventArgs());
        }
        #endregion EventHandlers
    }
}

/*
 * Describes the columns of the time entry and cost recovery grids. ItemBase supplies Saved and
 * Deleted events that its default Save and Delete raise. Column holds a fixed key, bound property
 * name, type, alignment and owning Columns, plus an editable header, width, format and flags. It
 * raises Focused when focus is requested and the column is not already active. Subclasses decide
 * which application column counts as active, mark columns read-only, or add a list of choices with
 * a selection event.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public enum ColumnAlignment
    {
        Left,
        Right,
        Center
    }

    public abstract class ItemBase
    {
        public event EventHandler Deleted;
        public event EventHandler Saved;

        public virtual void Save()
        {
            OnSaved();
        }

        public virtual void Delete()
        {
            OnDeleted();
        }

        /// <summary>
        /// Copies the delegate into a local first, so a handler removed between the null test and
        /// the call cannot leave a null to invoke.
        /// </summary>
        protected void OnSaved()
        {
            var handler = Saved;
            if (handler != null) handler(this, new EventArgs());
        }

        protected void OnDeleted()
        {
            var handler = Deleted;
            if (handler != null) handler(this, new EventArgs());
        }
    }

    public abstract class Column : ItemBase
    {
        private readonly string _propertyName;
        private readonly string _key;
        private readonly ColumnAlignment _alignment;
        private readonly ColumnType _columnType;
        private readonly Columns _parent;

        public event EventHandler Focused;
        /// <summary>
        /// Starts from IsDefaultHighlighted in the constructor and can be changed afterwards.
        /// </summary>
        public bool HighlightWhenEntered { get; set; }
        public bool IsReadOnly { get; set; }
        public string Format { get; set; }

        public bool HasFormatting
        {
            get { return !String.IsNullOrEmpty(Format); }
        }

        public ColumnAlignment Alignment
        {
            get { return _alignment; }
        }

        public string Key
        {
            get { return _key; }
        }

        public string HeaderText { get; set; }
        public int Width { get; set; }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public ColumnType ColumnType
        {
            get { return _columnType; }
        }

        protected Columns Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Computed on each read from the column's position in the parent collection, so it follows
        /// later inserts and removals.
        /// </summary>
        public int Index
        {
            get { return Parent.IndexOf(this); }
        }

        public Column(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width)
        {
            _parent = parent;
            _key = key;
            _propertyName = propertyName;
            _columnType = columnType;
            HeaderText = headerText;
            Width = width;
            _alignment = alignment;
            HighlightWhenEntered = IsDefaultHighlighted(key);
        }

        /// <summary>
        /// Compared by reference with the application's active time entry column;
        /// CostRecoveryColumn compares with the cost recovery active column instead.
        /// </summary>
        protected virtual bool IsActive
        {
            get { return (this == Application.Instance.ActiveColumn); }
        }

        /// <summary>
        /// Does nothing when this column is already active. Otherwise it raises Focused, which the
        /// owning Columns passes on as ColumnFocused.
        /// </summary>
        public void Focus()
        {
            if (IsActive)
                return;

            OnFocused();
        }

        private void OnFocused()
        {
            if (Focused != null)
                Focused(this, new EventArgs());
        }

        /// <summary>
        /// Only the keys Units, Each and Quantity are highlighted by default, and the match is
        /// exact and case-sensitive.
        /// </summary>
        private static bool IsDefaultHighlighted(string key)
        {
            switch (key)
            {
                case "Units":
                case "Each":
                case "Quantity":
                    return true;
            }

            return false;
        }
    }

    public class TimeEntryColumn : Column
    {
        public TimeEntryColumn(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width)
            : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
        }

        protected override bool IsActive
        {
            get { return (this == Application.Instance.ActiveColumn); }
        }
    }

    public class CheckBoxColumn : TimeEntryColumn
    {
        public CheckBoxColumn(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width, bool isReadOnly = false)
            : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            // Set after the base constructor, which leaves IsReadOnly at its default of false.
            IsReadOnly = isReadOnly;
        }
    }

    public class ComboBoxColumn : TimeEntryColumn
    {
        #region Private Members

        /// <summary>
        /// Holds the list passed to the constructor. There is no setter, so the choices change only
        /// through that same list object.
        /// </summary>
        private List<string> _dataSource;

        #endregion

        public event EventHandler<DataEventArgs<int>> SelectedIndexChanged;

        public virtual List<string> DataSource
        {
            get { return _dataSource; }
        }

        public ComboBoxColumn(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width, List<string> datasource)
            : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            _dataSource = datasource;
        }

        /// <summary>
        /// Stores no selection; it only raises SelectedIndexChanged with the given index.
        /// </summary>
        public void SelectIndex(int index)
        {
            OnSelectedIndexChanged(index);
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new DataEventArgs<int>(index));
        }
    }

    public class CostRecoveryColumn : Column
    {
        public CostRecoveryColumn(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width)
            : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
        }

        /// <summary>
        /// Cost recovery columns are active when they match the cost recovery grid's active column,
        /// not the time entry one.
        /// </summary>
        protected override bool IsActive
        {
            get { return (this == Application.Instance.CostRecoveryActiveColumn); }
        }
    }

    public class CostRecoveryCheckBoxColumn : CostRecoveryColumn
    {
        public CostRecoveryCheckBoxColumn(Columns parent, string key, string propertyName, string headerText, ColumnType columnType, ColumnAlignment alignment, int width, bool isReadOnly = false)
            : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            IsReadOnly = isReadOnly;
        }
    }
}

/*
 * A time-entry text box column whose three constructors differ only in what they set beyond the
 * base arguments: nothing, IsReadOnly, or Format plus IsReadOnly.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class TextBoxColumn : TimeEntryColumn
    {
        #region Constructors
        /// <summary>
        /// Leaves IsReadOnly and Format at whatever values TimeEntryColumn gives them.
        /// </summary>
        public TextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width) : base(parent,key,propertyName,headerText,columnType,alignment,width)
        {}

        public TextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, Boolean isReadOnly) : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            IsReadOnly = isReadOnly;
        }

        public TextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, Boolean isReadOnly, String format) : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            // Format is assigned before IsReadOnly, and both are set after the base constructor
            // has run.
            Format = format;
            IsReadOnly = isReadOnly;
        }
        #endregion Constructors
    }
}

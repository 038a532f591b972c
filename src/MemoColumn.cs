/*
 * A time-entry column type that adds nothing: its constructor passes all seven arguments unchanged
 * to TimeEntryColumn.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class MemoColumn : TimeEntryColumn
    {
        #region Constructors
        public MemoColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width) : base(parent,key,propertyName,headerText,columnType,alignment,width)
        {}
        #endregion Constructors
    }
}

/*
 * A cost-recovery text box column whose three constructors differ only in what they set beyond the
 * base arguments: nothing, IsReadOnly, or Format plus IsReadOnly.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class CostRecoveryTextBoxColumn : CostRecoveryColumn
    {
        #region Constructors
        /// <summary>
        /// Leaves IsReadOnly and Format at whatever values CostRecoveryColumn gives them.
        /// </summary>
        public CostRecoveryTextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width) : base(parent,key,propertyName,headerText,columnType,alignment,width)
        {}

        public CostRecoveryTextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, Boolean isReadOnly) : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            IsReadOnly = isReadOnly;
        }

        public CostRecoveryTextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, Boolean isReadOnly, String format) : base(parent, key, propertyName, headerText, columnType, alignment, width)
        {
            // Format is assigned before IsReadOnly, and both are set after the base constructor
            // has run.
            Format = format;
            IsReadOnly = isReadOnly;
        }
        #endregion Constructors
    }
}

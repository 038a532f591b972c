/*
 * A cost-recovery text box column, created not read-only and with a given format, whose
 * autocomplete entries come from a handler passed in by the caller.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class CostRecoveryFindTextBoxColumn : CostRecoveryTextBoxColumn
    {
        #region Fields

        private readonly AutoCompleteHandler _autoCompleteSource;

        #endregion Fields

        public CostRecoveryFindTextBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, String format, AutoCompleteHandler autoCompleteHandler) : base(parent,key,propertyName,headerText,columnType,alignment,width, false, format)
        {
            _autoCompleteSource = autoCompleteHandler;
        }

        public System.Windows.Forms.AutoCompleteStringCollection AutoCompleteStringCollection
        {
            // The handler is called on every read, so the entries are rebuilt each time and no
            // result is cached.
            get { return _autoCompleteSource(); }
        }
    }
}

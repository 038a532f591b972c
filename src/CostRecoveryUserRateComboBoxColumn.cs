/*
 * A fixed Use Rate combo box column for cost recovery, bound to RateName, whose list narrows to
 * the rates of the active time entry.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public class CostRecoveryUserRateComboBoxColumn : CostRecoveryComboBoxColumn
    {
        public CostRecoveryUserRateComboBoxColumn(Columns parent) : base(parent, "UseRate","RateName", "Use Rate", ColumnType.UserRateColumn, ColumnAlignment.Left,50, TimeEntry.AllRates)
        {
        }

        public List<String> FilteredDataSource
        {
            get
            {
                // An active row that is not a TimeEntry, including no row at all, gives the full
                // TimeEntry.AllRates list.
                TimeEntry timeEntry = Application.Instance.ActiveRow as TimeEntry;
                //If nothing is selected return a general list
                return timeEntry == null ? TimeEntry.AllRates : timeEntry.AvailableRates;
            }
        }
    }
}

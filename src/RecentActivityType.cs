/*
 * Categories of recent activity, ranging from time entries and narratives to supplier orders.
 */
using System;

namespace Leap.Timesheet.ObjectModel {
    [Serializable]
    public enum RecentActivityType {
        TimeEntry,
        Narrative,
        CostRecovery,
        PersonalExpense,
        SupplierOrder
    }
}

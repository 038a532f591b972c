/*
 * Expense types with StringValue strings; StaffExpense's string is "Reimburse", not its member
 * name.
 */
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public enum ExpenseType
    {
        [StringValue("Sundry")]
        Sundry,
        [StringValue("Supplier Order")]
        SupplierOrder,
        [StringValue("Reimburse")]
        StaffExpense
    }
}

/*
 * Expense subtypes, each tagged with a StringValue string; NotRequired's string is "Not Required",
 * with a space.
 */
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public enum ExpenseSubType
    {
        [StringValue("NotApplicable")]
        NotApplicable,
        [StringValue("Required")]
        Required,
        [StringValue("Not Required")]
        NotRequired,
        [StringValue("Paid")]
        Paid
    }
}

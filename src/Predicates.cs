/*
 * Static type tests for rows and columns, shaped as predicate methods so they can be passed where
 * a filter is expected.
 */
namespace Leap.Timesheet.ObjectModel
{
    internal class Predicates
    {
        #region Methods

        /// <summary>
        /// Checks the runtime type, so a row that implements both interfaces passes both row tests,
        /// and a null row fails both.
        /// </summary>
        internal static bool IsTimeEntryRow(IRow row)
        {
            return (row is ITimeEntry);
        }

        internal static bool IsCostRecoveryRow(IRow row)
        {
            return (row is ICostRecovery);
        }

        internal static bool IsTimeEntryColumn(Column column)
        {
            return true;
        }

        internal static bool IsCostRecoveryColumn(Column column)
        {
            return true;
        }

        #endregion
    }
}

/*
 * A cost recovery combo box column preset with fixed arguments: left aligned, 160 wide and limited
 * to CostRecovery.AllExpenseType.
 */
namespace Leap.Timesheet.ObjectModel
{
    public class ExpenseTypeComboBoxColumn : CostRecoveryComboBoxColumn
    {
        #region Constructor

        public ExpenseTypeComboBoxColumn(Columns parent)
            : base(parent, "Reimburse", "PersonalExpenseString", "Cost Recovery Type", ColumnType.PersonalExpenseComboBoxColumn, ColumnAlignment.Left, 160, CostRecovery.AllExpenseType)
        {
        }

        #endregion
    }
}

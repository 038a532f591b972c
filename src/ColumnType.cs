/*
 * Lists the thirteen column kinds a grid column can be declared as, from matter and task columns
 * to checkbox and combo-box columns.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum ColumnType
    {
        MatterColumn,
        TaskColumn,
        DateColumn,
        TimeColumn,
        TimeSpanColumn,
        MemoColumn,
        TextBoxColumn,
        NumericTextBoxColumn,
        CurrencyTextBoxColumn,
        CheckBoxColumn,
        UserRateColumn,
        PaymentColumn,
        PersonalExpenseComboBoxColumn
    }
}

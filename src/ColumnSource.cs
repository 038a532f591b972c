/*
 * Builds the grid column definitions for two entry forms. GetAllColumns creates the time-and-fee
 * set and GetAllCostRecoveryColumns the cost-recovery set, each as fresh Column objects attached
 * to the given parent. The string constants are the keys those columns carry, and the GetColumn
 * overloads pick one column by key, set its width and optionally its highlight flag. The overloads
 * that take a parent rebuild the whole time-and-fee list on every call and keep an existing
 * highlight setting. The overloads that take a list search and change a column inside a list the
 * caller already holds.
 */
using System.Collections.Generic;

using Leap.Timesheet;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Collects all source names such as DataSource, AutoCompleteHanlder, and TooltipText.
    /// </summary>
    public static class ColumnSource
    {
        /// <summary>
        /// GetColumn compares these keys with Column.Key using ordinal, case-sensitive string
        /// equality, so callers must pass the constant itself. Several values differ from the
        /// constant's name; for example, FILENUMBER holds "MatterNumber".
        /// </summary>
        public const string DATESTART = "DateStart";
        public const string TIMESTART = "TimeStart";
        public const string MATTER = "Matter";
        public const string CLIENT = "Client";
        public const string FILENUMBER = "MatterNumber";
        public const string TASKCODE = "TaskCode";
        public const string DESCRIPTION = "Description";
        public const string COMMENTS = "Comment";
        public const string RATE = "Rate";
        public const string UNITS = "Units";
        public const string ELAPSED = "Elapsed";
        public const string VALUE = "Value";
        public const string INITIALS = "Initials";
        public const string ENTEREDBYINITIALS = "EnteredByInitials";
        public const string ISBILLABLE = "IsBillable";
        public const string ISFIXEDFEE = "IsFixedFee";
        public const string ISFIRMTIME = "IsFirmTime";
        public const string INCLUDESTAX = "IncludesTax";
        public const string USERATE = "UseRate";
        public const string HOLD = "Hold";
        public const string UNITLENGTH = "UnitLength";
        public const string EACH = "Each";
        public const string QUANTITY = "Quantity";
        public const string PERSONALEXPENSE = "Reimburse";
        public const string ISFIRMCOST = "IsFirmCost";
        public const string PAYMENT = "Payment";
        public const string PAYMENTMETHOD = "PaymentMethod";
        public const string HOURS_QTY = "HoursQuantity";

        /// <summary>
        /// Returns a newly built column, not the one already in parent, or null when key matches
        /// none of the time-and-fee columns. Keys found only in the cost-recovery set, such as
        /// PAYMENT, are never found here.
        /// </summary>
        public static Column GetColumn(Columns parent, string key, int width)
        {
            // Every call constructs all the time-and-fee columns and discards the unmatched ones,
            // so the Application.Instance values used while building are read again each time.
            var columns = ColumnSource.GetAllColumns(parent);
            foreach (Column col in columns)
            {
                if (col.Key == key)
                {
                    col.Width = width;

                    // All columns generate from this method has highlightWhenEntered False. 
                    // Copy the value from existing entryform column so that it will retain the old value.
                    Column existCol = parent.FindByName(key);
                    // When parent has no column by that name, the new column keeps the highlight
                    // value its constructor gave it.
                    if (existCol != null)
                    {
                        col.HighlightWhenEntered = existCol.HighlightWhenEntered;
                    }

                    return col;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the overload above, but the highlight flag comes from the argument and
        /// parent's existing column is not consulted.
        /// </summary>
        public static Column GetColumn(Columns parent, string key, int width, bool IsHightlighted)
        {
            var columns = ColumnSource.GetAllColumns(parent);

            foreach (Column col in columns)
            {
                if (col.Key == key)
                {
                    col.Width = width;
                    col.HighlightWhenEntered = IsHightlighted;
                    return col;
                }
            }

            return null;
        }

        /// <summary>
        /// Column order here is the order GetAllColumnKeys reports. Each call reads
        /// Application.Instance. The Value column's flag comes from the user's AmountColumnReadOnly
        /// setting, and the Billable column's flag from the negation of CanWriteOffTimeAndFees, so
        /// a changed user or setting shows up only in lists built afterwards.
        /// </summary>
        public static List<Column> GetAllColumns(Columns parent)
        {
            // Default width for most columns; Rate and Hours/Quantity use 86 and the check boxes
            // use 40. GetColumn overrides whichever width is set here.
            const int WIDTH = 60;
            // The Matter, Client and Matter No. columns share the same matter auto-complete
            // collection and the same second argument, ColumnSource.MATTER. They differ only in
            // key, heading and the field name passed after the width.
            return new List<Column>(new Column[]
            {
                new TextBoxColumn(parent, DATESTART, "DateStartDateTime", "Date", ColumnType.DateColumn, ColumnAlignment.Left, WIDTH,false,"dd-MM-yyyy"),
                new TextBoxColumn(parent, TIMESTART, "TimeStartDateTime", "Time", ColumnType.TimeColumn, ColumnAlignment.Left, WIDTH,false,"HH:mm:ss"),
                new FindTextBoxColumn(parent, MATTER, MATTER, "Matter Description", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, ColumnSource.DESCRIPTION, new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new FindTextBoxColumn(parent, CLIENT, ColumnSource.MATTER, "Client (Short)", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, ColumnSource.CLIENT, new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new FindTextBoxColumn(parent, FILENUMBER, ColumnSource.MATTER, "Matter No.", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, "FileNumber", new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new FindTextBoxColumn(parent, TASKCODE, "Task", "Task Code", ColumnType.TaskColumn, ColumnAlignment.Left, WIDTH, "Code", new AutoCompleteHandler(TaskAutosuggestService.TaskStringCollection)),
                new MemoColumn(parent,DESCRIPTION, ColumnSource.DESCRIPTION, "Billing Description", ColumnType.MemoColumn, ColumnAlignment.Left, WIDTH),
                new MemoColumn(parent, COMMENTS, "Comments", ColumnSource.COMMENTS, ColumnType.MemoColumn, ColumnAlignment.Left, WIDTH),
                new UserRateComboBoxColumn(parent),
                new TextBoxColumn( parent, RATE, ColumnSource.RATE, "Rate/Each", ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, 86,false,"C2"),
                new TextBoxColumn( parent, HOURS_QTY, ColumnSource.HOURS_QTY, "Hours/Quantity", ColumnType.NumericTextBoxColumn, ColumnAlignment.Right, 86),
                new TextBoxColumn(parent, UNITS, ColumnSource.UNITS, ColumnSource.UNITS, ColumnType.NumericTextBoxColumn, ColumnAlignment.Right, WIDTH),
                new TextBoxColumn(parent, ELAPSED, "ElapsedTimeSpan", ColumnSource.ELAPSED, ColumnType.TimeSpanColumn, ColumnAlignment.Right, WIDTH,false,"HH:mm:ss"),
                new TextBoxColumn(parent, VALUE, "Total", ColumnSource.VALUE, ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, WIDTH, Application.Instance.UserSettings.AmountColumnReadOnly,"C2"),
                new TextBoxColumn(parent, INITIALS, "StaffInitials", "Staff", ColumnType.TextBoxColumn, ColumnAlignment.Left, WIDTH, true),
                new TextBoxColumn(parent, ENTEREDBYINITIALS, "StaffEnteredByInitials", "Entered By", ColumnType.TextBoxColumn, ColumnAlignment.Left, WIDTH, true),
                new CheckBoxColumn(parent, ISBILLABLE, ISBILLABLE, "Billable", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, !Application.Instance.ActiveUser.CanWriteOffTimeAndFees),
                new CheckBoxColumn(parent, ISFIRMTIME, ISFIRMTIME, "Firm Time", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false),
                new CheckBoxColumn(parent, ISFIXEDFEE, ISFIXEDFEE, "Fixed Fee", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false),
                new CheckBoxColumn(parent, INCLUDESTAX, INCLUDESTAX, "Tax Inc.", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false),
                new CheckBoxColumn(parent, HOLD, "IsHeld", ColumnSource.HOLD, ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false),
                new TextBoxColumn(parent, UNITLENGTH, ColumnSource.UNITLENGTH, "Unit Length", ColumnType.NumericTextBoxColumn, ColumnAlignment.Right, WIDTH, true)
                
            });
        }

        /// <summary>
        /// Builds the time-and-fee list with a null parent and returns each Key in GetAllColumns
        /// order. Building the list still reads Application.Instance.
        /// </summary>
        public static List<string> GetAllColumnKeys()
        {
            var list = new List<string>();
            // The null parent is passed straight into every column constructor.
            var all = GetAllColumns(null);
            foreach (var item in all)
            {
                list.Add(item.Key);
            }
            return list;
        }

        /// <summary>
        /// Cost-recovery counterpart of GetAllColumns with a different set of columns. It has no
        /// Time, Rate, Hours/Quantity, Units, Elapsed or Unit Length columns, but adds Payment
        /// Method, Each, Quantity, an expense-type combo box and Firm Cost. Its Value column passes
        /// a fixed true instead of the user setting, Billable follows CanWriteOffCostRecoveries,
        /// and the task column uses the cost-recovery task collection. The GetColumn overloads that
        /// take a parent never search this list.
        /// </summary>
        public static List<Column> GetAllCostRecoveryColumns(Columns parent)
        {
            const int WIDTH = 60;
            return new List<Column>(new Column[]
            {
                new CostRecoveryTextBoxColumn(parent,DATESTART, "DateStartDateTime", "Date", ColumnType.DateColumn, ColumnAlignment.Left, WIDTH,false,"dd-MM-yyyy"),
                new CostRecoveryFindTextBoxColumn(parent,MATTER, ColumnSource.MATTER, "Matter Description", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, ColumnSource.DESCRIPTION, new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new CostRecoveryFindTextBoxColumn(parent,CLIENT, ColumnSource.MATTER, "Client (Short)", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, ColumnSource.CLIENT, new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new CostRecoveryFindTextBoxColumn(parent,FILENUMBER, ColumnSource.MATTER, "Matter No.", ColumnType.MatterColumn, ColumnAlignment.Left, WIDTH, "FileNumber", new AutoCompleteHandler(MatterAutoSuggestService.MatterStringCollection)),
                new CostRecoveryFindTextBoxColumn(parent,TASKCODE, "Task", "Task Code", ColumnType.TaskColumn, ColumnAlignment.Left, WIDTH, "Code", new AutoCompleteHandler(TaskAutosuggestService.CostRecoveryTaskStringCollection)),
                new CostRecoveryMemoColumn(parent,DESCRIPTION, ColumnSource.DESCRIPTION, "Billing Description", ColumnType.MemoColumn, ColumnAlignment.Left, WIDTH),
                new CostRecoveryMemoColumn(parent,COMMENTS, "Comments", ColumnSource.COMMENTS, ColumnType.MemoColumn, ColumnAlignment.Left, WIDTH),
                new CostRecoveryFindTextBoxColumn(parent,PAYMENT, PAYMENTMETHOD,  "Payment Method", ColumnType.PaymentColumn, ColumnAlignment.Left, WIDTH, "Name", new AutoCompleteHandler(PaymentMethodAutoSuggestService.PaymentMethodStringCollection)),
                new CostRecoveryTextBoxColumn( parent,EACH, ColumnSource.EACH, ColumnSource.EACH, ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, WIDTH,false,"C2"),
                new CostRecoveryTextBoxColumn(parent,QUANTITY, ColumnSource.QUANTITY, ColumnSource.QUANTITY, ColumnType.NumericTextBoxColumn, ColumnAlignment.Right, WIDTH),
                new CostRecoveryTextBoxColumn(parent,VALUE, "Total", ColumnSource.VALUE, ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, WIDTH, true,"C2"),
                new CostRecoveryTextBoxColumn(parent,INITIALS, "StaffInitials", "Staff", ColumnType.TextBoxColumn, ColumnAlignment.Left, WIDTH, true),
                new CostRecoveryTextBoxColumn(parent,ENTEREDBYINITIALS, "StaffEnteredByInitials", "Entered By", ColumnType.TextBoxColumn, ColumnAlignment.Left, WIDTH, true),
                new ExpenseTypeComboBoxColumn(parent),
                new CostRecoveryCheckBoxColumn(parent,ISBILLABLE,ISBILLABLE, "Billable", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, !Application.Instance.ActiveUser.CanWriteOffCostRecoveries),
                new CostRecoveryCheckBoxColumn(parent,ISFIRMCOST, ISFIRMCOST, "Firm Cost",  ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40,false),
                new CostRecoveryCheckBoxColumn(parent,INCLUDESTAX, INCLUDESTAX, "Tax Inc.", ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false),
                new CostRecoveryCheckBoxColumn(parent,HOLD, "IsHeld", ColumnSource.HOLD, ColumnType.CheckBoxColumn, ColumnAlignment.Left, 40, false)
            });
        }

        /// <summary>
        /// Returns the keys of any list in its current order; duplicates are kept, and a null list
        /// throws when enumerated.
        /// </summary>
        public static List<string> GetAllColumnKeys(List<Column> colList)
        {
            var list = new List<string>();
            foreach (var item in colList)
            {
                list.Add(item.Key);
            }
            return list;
        }

        /// <summary>
        /// Searches the caller's own list and changes the Width of the column object inside it, so
        /// anyone holding that list sees the change. The first column with the key wins, and the
        /// method returns null when none matches. Unlike the parent overload, it leaves
        /// HighlightWhenEntered as it is.
        /// </summary>
        public static Column GetColumn(List<Column> list, string key, int width)
        {
            foreach (Column col in list)
            {
                if (col.Key == key)
                {
                    col.Width = width;
                    return col;
                }
            }

            return null;
        }

        /// <summary>
        /// As above, but also overwrites HighlightWhenEntered on the found column.
        /// </summary>
        public static Column GetColumn(List<Column> list, string key, int width, bool IsHightlighted)
        {
            foreach (Column col in list)
            {
                if (col.Key == key)
                {
                    col.Width = width;
                    col.HighlightWhenEntered = IsHightlighted;
                    return col;
                }
            }

            return null;
        }
    }
}

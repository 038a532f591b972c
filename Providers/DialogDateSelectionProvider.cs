/*
 * Builds small modal date dialogs through DialogHelper and turns the picked values into a date or
 * a DateTimeRange. Each picker starts at today. Only the date part of a picked value is returned,
 * so any time of day is dropped.
 */
using System;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Date and date-range dialogs for the date filter. Cancel gives DateTime.MinValue or null,
    /// which the callers in Application take as "leave the filter".
    /// </summary>
    public class DialogDateSelectionProvider : DateSelectionProvider
    {
        public override DateTime SelectDate()
        {
            using (Form form = DialogHelper.NewForm("Select Date", 240, 80))
            {
                var date = AddPicker(form, "date", "Date:", 12);
                DialogHelper.AddOkCancel(form);
                return DialogHelper.ShowDialog(form) == DialogResult.OK ? date.Value.Date : DateTime.MinValue;
            }
        }

        public override DateTimeRange SelectDateRange()
        {
            using (Form form = DialogHelper.NewForm("Select Date Range", 240, 110))
            {
                var start = AddPicker(form, "startDate", "From:", 12);
                // The two rows sit 30 px apart (tops 12 and 42), which fits the 110 px client
                // height above the button panel.
                var end = AddPicker(form, "endDate", "To:", 42);
                DialogHelper.AddOkCancel(form);
                if (DialogHelper.ShowDialog(form) != DialogResult.OK)
                    return null;
                return new DateTimeRange(start.Value.Date, end.Value.Date);
            }
        }

        /// <summary>
        /// The label goes at x 12 and the picker at x 70 on the same top. AddLabel shifts the label
        /// 3 px down so its text lines up with the picker box.
        /// </summary>
        private static DateTimePicker AddPicker(Form form, string name, string label, int top)
        {
            DialogHelper.AddLabel(form, label, 12, top);
            var picker = new DateTimePicker { Name = name, Left = 70, Top = top, Width = 150, Format = DateTimePickerFormat.Short, Value = DateTime.Today };
            form.Controls.Add(picker);
            return picker;
        }
    }
}

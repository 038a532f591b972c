/*
 * Drop-down toolbar button for picking the date range. Its caption follows the date filter's
 * description, it is enabled only while the active worksheet is a WorksheetStaff, and its items
 * run the application's today, week, month and custom-date handlers. Both constructors build the
 * same items; the second takes its initial caption and click action from the caller, while the
 * first uses the current description and no click action.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class DateFilterButton : DropDownButton
    {
        public DateFilterButton(Application application)
            : base(application.DateFilter.Description, null, "Date Selection", true, true)
        {
            // Sets the initial state from the worksheet active now, and the WorksheetActivated
            // handler keeps it in step; a null or non-staff worksheet gives false.
            Enabled = application.Worksheets.ActiveWorksheet is WorksheetStaff;
            application.Worksheets.WorksheetActivated += delegate(object sender, DataEventArgs<Worksheet> e)
            {
                Enabled = e.Data is WorksheetStaff;
            };
            // These anonymous handlers capture this button, so the application's events keep it
            // referenced for as long as they hold the handlers.
            application.DateFilter.DateRangeChanged += delegate
            {
                Text = application.DateFilter.Description;
            };
            Items.Add(new Button("Today", Image.Day1, application.TodayClick));
            Items.Add(new Button("This Week", Image.Day7, application.ThisWeekClick));
            Items.Add(new Button("This Month", Image.Day31, application.ThisMonthClick));
            // The separator divides the preset ranges from the two custom-date entries.
            Items.Add(new Separator());
            Items.Add(new Button("Select Date", application.CustomDateClick));
            Items.Add(new Button("Select Date Range", application.CustomDateRangeClick));
        }
        /// <summary>
        /// When desc differs from the filter description, the caption changes to the filter's text
        /// only at the next DateRangeChanged.
        /// </summary>
        public DateFilterButton(Application application, string desc, Action onClickHandler)
            : base(desc, onClickHandler, "Date Selection", true, true)
        {
            Enabled = application.Worksheets.ActiveWorksheet is WorksheetStaff;
            application.Worksheets.WorksheetActivated += delegate(object sender, DataEventArgs<Worksheet> e)
            {
                Enabled = e.Data is WorksheetStaff;
            };
            application.DateFilter.DateRangeChanged += delegate
            {
                Text = application.DateFilter.Description;
            };
            Items.Add(new Button("Today", Image.Day1, application.TodayClick));
            Items.Add(new Button("This Week", Image.Day7, application.ThisWeekClick));
            Items.Add(new Button("This Month", Image.Day31, application.ThisMonthClick));
            Items.Add(new Separator());
            Items.Add(new Button("Select Date", application.CustomDateClick));
            Items.Add(new Button("Select Date Range", application.CustomDateRangeClick));
        }
    }
}

/*
 * Drives the running program's main window from the test thread through its tool bar, menus, view
 * bar and grids, then checks the result in the object model, the grid or the accounting server.
 * All tests share the one program that the collection fixture started and logged on, so the date
 * filter, the selected view and any rows added carry over from test to test. Ui.Click returns
 * without waiting, so each step is followed by a wait, usually read on the window's thread, for
 * its effect to show. NewEntry is also called by the closing tests' Driver program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The jobs a user does in the main window, through the window's own bars and grids.
    /// </summary>
    [Collection("Application")]
    public class ShellTests
    {
        /// <summary>
        /// Lets the tests write App.X for members of the single Application instance.
        /// </summary>
        private static App App
        {
            get { return App.Instance; }
        }

        /// <summary>
        /// Always the time entry grid of the current main window, which may be hidden while another
        /// view is shown.
        /// </summary>
        private static RowGrid Grid
        {
            get { return Ui.Main.TimeGrid; }
        }

        /// <summary>
        /// Shows the entries of the days given through the tool bar's date range dialog.
        /// </summary>
        internal static void ShowRange(DateTime from, DateTime to)
        {
            Ui.Click(Ui.ToolItem("Select Date Range"));
            Form dialog = null;
            // The click does not wait, so the dialog is found by polling for a visible form that
            // holds a startDate control.
            Ui.Until(() => (dialog = Ui.OpenForms().FirstOrDefault(f => f.Controls.Find("startDate", true).Length > 0)) != null, "the date range dialog");
            // Both dates are set and OK is pressed in one call on the dialog's own thread.
            dialog.Invoke((Action)(() =>
            {
                Ui.Find<DateTimePicker>(dialog, "startDate").Value = from;
                Ui.Find<DateTimePicker>(dialog, "endDate").Value = to;
                Ui.Find<System.Windows.Forms.Button>(dialog, "okButton").PerformClick();
            }));
            // Only the lower bound is checked against from; the upper bound is taken as set once
            // the filter has moved and the range button is on the tool bar.
            Ui.WaitFor(() => App.DateFilter.Lower.Date == from.Date && Ui.ToolItem("Select Date Range") != null, "the new date range");
        }

        /// <summary>
        /// Adds a time entry with the tool bar's New button and stops its timer.
        /// </summary>
        internal static TimeEntry NewEntry()
        {
            // A snapshot of the rows, so that an older row that happens to be active is not taken
            // for the new one.
            List<IRow> before = Ui.Get(() => Grid.ModelRows.ToList());
            Ui.Click(Ui.ToolItem("New"));
            TimeEntry entry = null;
            // The new row is the active row when it is a TimeEntry missing from the snapshot;
            // until then the wait keeps polling.
            Ui.WaitFor(() => (entry = Ui.ActiveRow(Grid) as TimeEntry) != null && !before.Contains(entry), "a new row");
            // A new entry may start with its timer running; the same tool bar button stops it, so
            // callers get an entry whose timer is not active.
            if (entry.TimerState == TimeEntryTimerState.Active)
            {
                Ui.Click(Ui.ToolItem("Start/Stop Timer"));
                Ui.WaitFor(() => entry.TimerState != TimeEntryTimerState.Active, "the timer to stop");
            }
            return entry;
        }

        [Fact]
        public void StartUpShowsTheUsersWorksheetWithItsEntriesFromTheServer()
        {
            // The seed's staff member is alice, and the window title carries the user's name.
            Assert.Contains("alice", Ui.Get(() => Ui.Main.Text));
            ToolStripButton active = Ui.Get(() => Ui.Main.WorksheetStrip.Items.OfType<ToolStripButton>().Single(b => b.Checked));
            Assert.Equal(App.Worksheets.ActiveWorksheet.Name, active.Text);
            Assert.Equal("alice", App.Worksheets.ActiveWorksheet.Staff.Username);

            // The last seven days up to today: the seed's first two entries fall inside this range
            // and its third does not.
            ShowRange(DateTime.Today.AddDays(-7), DateTime.Today);
            List<string> shown = Ui.Get(() => Grid.ModelRows.Cast<TimeEntry>().Select(e => e.UUIDString.ToLowerInvariant()).ToList());
            Assert.Contains("0b4c3d20-0001-4000-8000-000000000001", shown);
            Assert.Contains("0b4c3d20-0001-4000-8000-000000000002", shown);
            Assert.DoesNotContain("0b4c3d20-0001-4000-8000-000000000003", shown);
            // The index in shown is also the grid row index, because shown was built from
            // ModelRows in their order.
            Assert.Equal("Initial conference with client", Ui.Get(() => Grid["Description", shown.IndexOf("0b4c3d20-0001-4000-8000-000000000001")].FormattedValue));
        }

        [Fact]
        public void NewEntryTakesTheTypedMatterAndReachesTheServerWhenLeft()
        {
            ShowRange(DateTime.Today.AddDays(-7), DateTime.Today);
            TimeEntry entry = NewEntry();
            Ui.WaitFor(() => Grid.CurrentCell != null && Grid.CurrentCell.OwningColumn.Name == "MatterNumber", "focus on the first empty column");
            // The typed file number is resolved to a Matter object on the entry.
            Ui.Type(Grid, entry, "MatterNumber", "2026-0002");
            Assert.Equal("2026-0002", entry.Matter.FileNumber);
            // An AutoText key typed last expands as the cell is left, before the text goes into the row.
            App.AutoTextCollection.Add(new AutoText("cwos", "with the other side"));
            Ui.Select(Grid, entry, "Description");
            // AppendText puts the AutoText key at the end of the editor's text; EndEdit then
            // commits the cell, which is when the key expands.
            Ui.Run(() => { Grid.BeginEdit(true); ((TextBox)Grid.EditingControl).AppendText("Call cwos"); Grid.EndEdit(); });
            Assert.Equal("Call with the other side", entry.Description);

            // Part of a matter's name goes to the find, which acts on this row though the cell has moved on (Enter).
            var other = (TimeEntry)Ui.Get(() => Grid.ModelRows.First(r => r != entry));
            // Kept so the test can check that the find dialog changes only the row typed into.
            Matter otherMatter = other.Matter;
            Ui.Select(Grid, entry, "MatterNumber");
            // The edit is left open while the current cell moves to another row; leaving the cell
            // this way opens the find with "Quay".
            Ui.Run(() => { Grid.BeginEdit(true); Grid.EditingControl.Text = "Quay"; Grid.CurrentCell = Grid["MatterNumber", Grid.ModelRows.IndexOf(other)]; });
            Form find = null;
            Ui.Until(() => (find = Ui.OpenForms().FirstOrDefault(f => f.Text == "Find Matter")) != null, "the find dialog");
            // The first result is taken; the wait that follows expects it to be matter 2026-0001.
            find.Invoke((Action)(() => { Ui.Find<ListView>(find, "resultList").Items[0].Selected = true; Ui.Find<System.Windows.Forms.Button>(find, "okButton").PerformClick(); }));
            Ui.WaitFor(() => entry.Matter.FileNumber == "2026-0001" && Ui.ActiveRow(Grid) == entry, "the found matter on the row typed into");
            Assert.Same(otherMatter, other.Matter);
            // Moving to another row saves the entry locally; synchronisation then gives it the
            // server's id.
            Ui.Select(Grid, other, "Description");

            Ui.Until(() => BusinessLogic.GetTimeEntry(entry.UUID) != null, "the local save");
            // Up to 60 seconds, because the id arrives only after a synchronisation with the
            // server.
            Ui.Until(() => entry.ExternalId > 0, "the server's id", 60);
            // Read straight from the server, with the UUID compared ignoring case.
            LaTimeEntry onServer = App.LaDataProvider.FetchTimeEntryMultiple(new[] { entry.ExternalId }).TimeEntries.Single();
            Assert.Equal(entry.UUIDString, onServer.UUID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("Call with the other side", onServer.Description);
        }

        [Fact]
        public void TimerButtonStartsAndStopsTheTimerWhileElapsedGrows()
        {
            TimeEntry entry = NewEntry();
            int start = entry.Elapsed;
            Ui.Click(Ui.ToolItem("Start/Stop Timer"));
            Ui.WaitFor(() => entry.TimerState == TimeEntryTimerState.Active, "the timer to start");
            // Waits for at least two more seconds of elapsed time.
            Ui.WaitFor(() => entry.Elapsed >= start + 2, "elapsed to grow");
            int row = Ui.Get(() => Grid.ModelRows.IndexOf(entry));
            // Both values are read together on the window's thread, so the timer cannot tick
            // between reading the grid and reading the entry.
            Ui.WaitFor(() => (string)Grid["Elapsed", row].FormattedValue == ElapsedText(entry.Elapsed), "the grid to show it");

            Ui.Click(Ui.ToolItem("Start/Stop Timer"));
            Ui.WaitFor(() => entry.TimerState != TimeEntryTimerState.Active, "the timer to stop");
            int stopped = entry.Elapsed;
            // Longer than one second, so a timer still running would have changed Elapsed.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(stopped, entry.Elapsed);
        }

        private static string ElapsedText(int seconds)
        {
            // Hours are not wrapped at 24, so 3725 seconds gives 01:02:05 and 90000 gives
            // 25:00:00.
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        [Fact]
        public void ViewBarSwitchesToCostRecoveriesWhereNewAddsOne()
        {
            ToolStripItem costRecoveries = Ui.Get(() => Ui.Main.ViewStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Cost Recoveries"));
            // The view is switched back in finally because later tests share the window and expect
            // the time entry view.
            try
            {
                Ui.Click(costRecoveries);
                // The cost recovery view is recognised by its grid being shown, the time grid
                // hidden and the timer button gone from the tool bar.
                Ui.WaitFor(() => Ui.Main.CostGrid.Visible && !Ui.Main.TimeGrid.Visible && Ui.ToolItem("Start/Stop Timer") == null, "the cost recovery view");
                Assert.Equal("Cost Recoveries", App.SelectedViewBar);
                int count = Ui.Get(() => Ui.Main.CostGrid.RowCount);
                Ui.Click(Ui.ToolItem("New"));
                Ui.WaitFor(() => Ui.Main.CostGrid.RowCount == count + 1, "a new cost recovery row");
                var costRecovery = Assert.IsType<CostRecovery>(Ui.ActiveRow(Ui.Main.CostGrid));

                // Photocopying supports only Sundry: another type is refused with a warning and the old one stays.
                RowGrid costGrid = Ui.Main.CostGrid;
                // Task code PHOTO, which per the comment above supports only Sundry.
                Ui.Type(costGrid, costRecovery, "TaskCode", "PHOTO");
                Ui.Select(costGrid, costRecovery, "Reimburse");
                // Do rather than Run: choosing Reimburse opens a message box on the window's
                // thread, and Run would block the test thread so that nothing could answer the
                // box.
                Ui.Do(() => { costGrid.BeginEdit(true); ((ComboBox)costGrid.EditingControl).SelectedItem = "Reimburse"; costGrid.EndEdit(); });
                // Answer waits for the box, reads its text and presses OK, which lets the queued
                // edit finish.
                Assert.Equal("The Cost Recovery type of Reimburse is not supported by the selected task.", Ui.Answer("Type selection", "OK"));
                Ui.WaitFor(() => !costGrid.IsCurrentCellInEditMode, "the edit to end");
                // The refused type leaves the default Sundry in place.
                Assert.Equal(ExpenseType.Sundry, costRecovery.PersonalExpense);
            }
            finally
            {
                Ui.Click(Ui.Get(() => Ui.Main.ViewStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Time Entries")));
                Ui.WaitFor(() => Ui.Main.TimeGrid.Visible && Ui.ToolItem("Start/Stop Timer") != null, "the time entry view");
            }
        }

        [Fact]
        public void DeleteAnsweredYesRemovesTheRow()
        {
            TimeEntry entry = NewEntry();
            Ui.Click(Ui.ToolItem("Delete"));
            // The message text includes a trailing space.
            Assert.Equal("Are you sure you want to delete this time entry? ", Ui.Answer("Delete Time Entry", "Yes"));
            Ui.WaitFor(() => !Grid.ModelRows.Contains(entry), "the row to go");
            // The entry is marked deleted as well as taken out of the grid.
            Assert.True(entry.IsDeleted);
        }

        [Fact]
        public void TodayAndThisWeekChangeTheRowsShown()
        {
            // Makes sure at least one row falls on today, so the NotEmpty check can hold.
            NewEntry();
            Ui.Click(Ui.ToolItem("Today"));
            Ui.WaitFor(() => App.DateFilter.Lower.Date == DateTime.Today && App.DateFilter.Upper.Date == DateTime.Today, "today's range");
            List<DateTime> days = Ui.Get(() => Grid.ModelRows.Select(r => r.Start.Date).ToList());
            Assert.NotEmpty(days);
            Assert.All(days, day => Assert.Equal(DateTime.Today, day));

            Ui.Click(Ui.ToolItem("This Week"));
            // This Week is recognised by bounds six days apart, which is seven days counting both
            // ends.
            Ui.WaitFor(() => (App.DateFilter.Upper.Date - App.DateFilter.Lower.Date).Days == 6, "this week's range");
            DateTime lower = App.DateFilter.Lower.Date, upper = App.DateFilter.Upper.Date;
            Assert.InRange(DateTime.Today, lower, upper);
            // The expected rows come from the object model: entries that are not deleted, belong
            // to the active user and start inside the bounds. Both lists are ordered by UUID so
            // that only their contents are compared.
            List<TimeEntry> inWeek = App.Worksheets.ActiveWorksheet.WorkSheetData.TimeEntries.GetList()
                .Where(e => !e.IsDeleted && e.StaffId == App.ActiveUser.Id && e.Start.Date >= lower && e.Start.Date <= upper).ToList();
            Assert.Equal(inWeek.OrderBy(e => e.UUIDString), Ui.Get(() => Grid.ModelRows.Cast<TimeEntry>().OrderBy(e => e.UUIDString).ToList()));
        }

        [Fact]
        public void PerformanceChartAndDetailShowTheBillableHoursAndValueOfTheEntriesInRange()
        {
            TimeEntry entry = NewEntry();
            Ui.Type(Grid, entry, "MatterNumber", "2026-0001");
            // 15 units on matter 2026-0001; the assertion below counts this as 1.5 billable hours.
            Ui.Type(Grid, entry, "Units", "15");
            ShowRange(DateTime.Today.AddDays(-7), DateTime.Today);
            // Moving to another row commits the new entry, so its values count in the totals.
            Ui.Select(Grid, Ui.Get(() => Grid.ModelRows.First(r => r != entry)), "Description");

            List<TimeEntry> billable = Ui.Get(() => Grid.ModelRows.Cast<TimeEntry>().Where(e => e.IsBillable).ToList());
            double hours = billable.Sum(e => e.Hours);
            // Tax-inclusive totals are divided by 1.1 before summing, so a total of 110 counts as
            // 100.00.
            decimal value = billable.Sum(e => e.IncludesTax ? e.Total / 1.1m : e.Total);
            Assert.True(hours >= 4.5, "the seed's 3 hours and the new 1.5");
            // Both figures are matched with two decimals and a trailing space, e.g. 4.5 hours must
            // appear as "Billable time: 4.50 ".
            Ui.WaitFor(() => Ui.Main.Detail.Text.Contains("Billable time: " + hours.ToString("0.00") + " ")
                             && Ui.Main.Detail.Text.Contains("Billable value: " + value.ToString("0.00") + " "), "the detail");

            double today = Ui.Get(() => Grid.ModelRows.Cast<TimeEntry>().Where(e => e.IsBillable && e.Start.Date == DateTime.Today).Sum(e => e.Hours));
            // Today's billable hours as a whole percentage of the daily budget: 1.5 hours against
            // a budget of 6 gives "25%".
            string percent = (today / App.ActiveUser.BudgetDailyBillHours * 100).ToString("0") + "%";
            // The chart text in the description is read once, before the wait starts, so a timeout
            // reports the text from that moment.
            Ui.WaitFor(() => Ui.Main.Chart.Text.Contains("Today: " + percent), "the chart's " + percent + " (it shows " + Ui.Get(() => Ui.Main.Chart.Text) + ")");
        }

        [Fact]
        public void EditCopyAndPasteMoveACellsTextThroughTheEditor()
        {
            TimeEntry entry = NewEntry();
            Ui.Type(Grid, entry, "Description", "Perused file notes");
            Ui.Select(Grid, entry, "Description");
            // Copy opens the cell's editor, so the test waits for edit mode and then closes the
            // editor again.
            Ui.Click(Ui.MenuItem("Edit", "Copy"));
            Ui.WaitFor(() => Grid.IsCurrentCellInEditMode, "the editor");
            Ui.Run(() => Grid.EndEdit());

            Ui.Select(Grid, entry, "Comment");
            Ui.Click(Ui.MenuItem("Edit", "Paste"));
            // Paste into the Comment cell puts the copied text into a fresh editor; EndEdit
            // commits it to the entry's Comments.
            Ui.WaitFor(() => Grid.IsCurrentCellInEditMode && Grid.EditingControl.Text == "Perused file notes", "the pasted text");
            Ui.Run(() => Grid.EndEdit());
            Assert.Equal("Perused file notes", entry.Comments);
        }
    }
}

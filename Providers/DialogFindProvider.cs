/*
 * Lets the user pick a matter, task, staff member or payment method from a modal list that narrows
 * as they type. Each public method copies and filters one of the Application collections. It then
 * hands that list to the generic Find, along with column headers, a function giving each row's
 * cells and a match test. Find builds the dialog, refills the list on every change to the search
 * text and returns the object behind the selected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Find dialogs over the program's own collections: the list follows the search text, and the
    /// chosen row is returned (null on Cancel).
    /// </summary>
    public class DialogFindProvider : FindProvider
    {
        private static ObjectModel.Application App
        {
            get { return ObjectModel.Application.Instance; }
        }

        public override Matter FindMatter()
        {
            return FindMatter(string.Empty);
        }

        public override Matter FindMatter(string searchValue)
        {
            // The collection is copied once here, so changes made while the dialog is open are not
            // shown. Inactive matters are left out.
            List<Matter> matters = App.Matters.ToList().Where(m => m.IsActive).ToList();
            return Find("Find Matter", matters, new[] { "Matter No.", "Client", "Description" },
                        m => new[] { m.FileNumber, m.ClientShortName, m.ShortDescription },
                        (m, text) => m.ContainsText(text), searchValue, null);
        }

        public override Task FindTask()
        {
            return FindTask(null, null, string.Empty);
        }

        public override Task FindTask(string searchValue)
        {
            return FindTask(null, null, searchValue);
        }

        public override Task FindTask(Matter relatedMatter)
        {
            return FindTask(relatedMatter, null, string.Empty);
        }

        public override Task FindTask(Matter relatedMatter, string searchValue)
        {
            return FindTask(relatedMatter, null, searchValue);
        }

        /// <summary>
        /// Lists the undeleted tasks of the current grid's kind (time entry or cost recovery) that
        /// fit the matter, as the task cells do.
        /// </summary>
        public override Task FindTask(Matter relatedMatter, Task oCurrentTask, string searchValue)
        {
            // The kind is read from the view bar's caption. The exact text Cost Recoveries selects
            // cost recovery tasks, and any other view selects time entry tasks.
            bool costRecovery = App.SelectedViewBar == "Cost Recoveries";
            Matter matter = Matter.IsNullOrEmpty(relatedMatter) ? null : relatedMatter;
            List<Task> tasks = App.Tasks.ToList().Where(t => !t.IsDeleted && t.IsRelevant(matter)
                && (costRecovery ? t.IsCostRecoveryTask : t.IsTimeEntryTask)).ToList();
            // oCurrentTask becomes Find's current item, so that task is preselected whenever it is
            // among the listed rows.
            return Find("Find Task", tasks, new[] { "Code", "Description", "Category", "Type" },
                        t => new[] { t.Code, t.Description, t.MatterCategoryName, t.MatterTypeName },
                        (t, text) => t.ContainsText(text), searchValue, oCurrentTask);
        }

        public override Staff FindStaff()
        {
            return FindStaff(false);
        }

        public override Staff FindStaff(bool excludeWorksheetStaff)
        {
            // With excludeWorksheetStaff true, staff whose worksheet is already open are left out
            // as well as deleted staff.
            List<Staff> staff = App.StaffMembers.ToList().Where(s => !s.IsDeleted
                && !(excludeWorksheetStaff && App.Worksheets.IsWorkSheetOpened(s))).ToList();
            return Find("Find Staff", staff, new[] { "Initials", "Name" },
                        s => new[] { s.Initials, s.FullName },
                        (s, text) => (s.Initials + " " + s.FullName).ToLower().Contains(text), string.Empty, null);
        }

        public override PaymentMethod FindPaymentMethod(string searchValue)
        {
            return Find("Find Payment Method", App.PaymentMethods.ToList(), new[] { "Name", "Type" },
                        p => new[] { p.Name, p.MethodTypeName },
                        (p, text) => p.ContainsText(text), searchValue, null);
        }

        /// <summary>
        /// The dialog: a search box (searchText), the matching rows (resultList) and OK/Cancel.
        /// </summary>
        private static T Find<T>(string title, List<T> items, string[] headers, Func<T, string[]> cells,
                                 Func<T, string, bool> matches, string searchValue, T current) where T : class
        {
            using (Form form = DialogHelper.NewForm(title, 520, 340))
            {
                var search = new TextBox { Name = "searchText", Dock = DockStyle.Top, Text = searchValue ?? string.Empty };
                var list = new ListView { Name = "resultList", Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
                foreach (string header in headers)
                    list.Columns.Add(header, 500 / headers.Length);

                Action fill = () =>
                {
                    // The search text is trimmed and lowercased once per refill, so every match
                    // function receives lowercase text. An empty box lists every item.
                    string text = search.Text.Trim().ToLower();
                    list.BeginUpdate();
                    list.Items.Clear();
                    foreach (T item in items.Where(i => text.Length == 0 || matches(i, text)))
                        list.Items.Add(new ListViewItem(cells(item).Select(c => c ?? string.Empty).ToArray()) { Tag = item });
                    // This prefers the row holding the current object, compared by reference, and
                    // otherwise falls back to the first row. So OK works without a click whenever
                    // at least one row is listed.
                    ListViewItem selected = list.Items.Cast<ListViewItem>().FirstOrDefault(r => r.Tag == current)
                        ?? list.Items.Cast<ListViewItem>().FirstOrDefault();
                    if (selected != null)
                        selected.Selected = true;
                    list.EndUpdate();
                };
                search.TextChanged += (s, e) => fill();
                list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
                // Runs once before the form is shown, so the list starts already filtered by
                // searchValue.
                fill();

                form.Controls.Add(list);
                form.Controls.Add(search);
                DialogHelper.AddOkCancel(form);
                // Focus is set on Shown because the box cannot take focus before the form is
                // visible.
                form.Shown += (s, e) => search.Focus();

                // Cancel gives null, and so does OK with no row selected, for example when nothing
                // matches.
                if (DialogHelper.ShowDialog(form) != DialogResult.OK || list.SelectedItems.Count == 0)
                    return null;
                return (T)list.SelectedItems[0].Tag;
            }
        }
    }
}

/*
 * Builds the Format Columns, Options and AutoText dialogs in code and applies their results only
 * when the user presses OK; Cancel leaves the columns, settings and AutoText untouched. Each
 * dialog edits working copies (list box contents, check boxes or a dictionary) and copies them
 * back in one step at the end. The column editor serves either the time entry grid or the cost
 * recovery grid, chosen by the selected view bar. Server settings are handed on to the server
 * setting provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The Format Columns, Options and AutoText dialogs; the server settings go to the
    /// ServerSettingProvider.
    /// </summary>
    public class OptionsProvider : ObjectModel.OptionsProvider
    {
        private static ObjectModel.Application App
        {
            get { return ObjectModel.Application.Instance; }
        }

        #region Columns

        /// <summary>
        /// Chooses and orders the visible columns of the current grid (hiddenList, visibleList,
        /// showButton, hideButton, upButton, downButton). The compulsory columns cannot be hidden.
        /// On OK the grid's columns are rebuilt in the chosen order, keeping the widths.
        /// </summary>
        public override void EditColumns()
        {
            // The view bar's name chooses the grid: exactly "Cost Recoveries" selects the cost
            // recovery columns, and any other name the time entry columns.
            bool costRecovery = App.SelectedViewBar == "Cost Recoveries";
            Columns columns = costRecovery ? App.CostRecoveryColumns : App.Columns;
            List<Column> all = costRecovery ? ColumnSource.GetAllCostRecoveryColumns(columns) : ColumnSource.GetAllColumns(columns);
            List<string> compulsory = columns.CompulsoryColumns;

            using (Form form = DialogHelper.NewForm("Format Columns", 420, 260))
            {
                var hidden = new ListBox { Name = "hiddenList", Left = 12, Top = 12, Width = 160, Height = 200 };
                var visible = new ListBox { Name = "visibleList", Left = 248, Top = 12, Width = 160, Height = 200 };
                // The hidden list starts with every known column whose key is not visible, while
                // the visible list keeps the grid's current order.
                foreach (Column column in all.Where(c => !columns.VisibleColumns.Contains(c.Key)))
                    hidden.Items.Add(new ColumnItem(column));
                // Shows the matching entry from the full list when there is one, else the grid's
                // own column.
                foreach (Column column in columns)
                    visible.Items.Add(new ColumnItem(all.FirstOrDefault(c => c.Key == column.Key) ?? column));

                // The buttons sit between the two lists. Showing is always allowed, but hiding
                // refuses a compulsory key, so those columns cannot leave the visible list.
                AddButton(form, "showButton", ">", 40, () => Move(hidden, visible, c => true));
                AddButton(form, "hideButton", "<", 75, () => Move(visible, hidden, c => !compulsory.Contains(c.Key)));
                AddButton(form, "upButton", "Up", 130, () => Shift(visible, -1));
                AddButton(form, "downButton", "Down", 165, () => Shift(visible, 1));
                form.Controls.Add(hidden);
                form.Controls.Add(visible);
                DialogHelper.AddOkCancel(form);

                if (DialogHelper.ShowDialog(form) != DialogResult.OK)
                    return;

                // Rebuilt from the visible list in its final order. A column already in the grid
                // keeps its width and, for cost recoveries, its highlight flag; a newly shown one
                // takes those values from the full list.
                var chosen = new List<Column>();
                foreach (ColumnItem item in visible.Items)
                {
                    Column existing = columns.FindByName(item.Column.Key);
                    int width = existing != null ? existing.Width : item.Column.Width;
                    chosen.Add(costRecovery
                        ? ColumnSource.GetColumn(ColumnSource.GetAllCostRecoveryColumns(columns), item.Column.Key, width,
                                                 existing != null ? existing.HighlightWhenEntered : item.Column.HighlightWhenEntered)
                        : ColumnSource.GetColumn(columns, item.Column.Key, width));
                }
                // Null answers from GetColumn are dropped before the grid's columns are replaced.
                chosen.RemoveAll(c => c == null);
                // The same Columns object is cleared and refilled in place, so every reference to
                // it sees the new columns.
                columns.Clear();
                columns.AddRange(chosen);
            }
        }

        /// <summary>
        /// Wraps a column for the list boxes; ToString makes each row show the header text instead
        /// of the type name.
        /// </summary>
        private class ColumnItem
        {
            public readonly Column Column;

            public ColumnItem(Column column)
            {
                Column = column;
            }

            public override string ToString()
            {
                return Column.HeaderText;
            }
        }

        private static void AddButton(Form form, string name, string text, int top, Action click)
        {
            var button = new System.Windows.Forms.Button { Name = name, Text = text, Left = 180, Top = top, Width = 60 };
            button.Click += (s, e) => click();
            form.Controls.Add(button);
        }

        /// <summary>
        /// Moves the selected item and selects it in the target list. Nothing happens when nothing
        /// is selected or when the rule refuses the column.
        /// </summary>
        private static void Move(ListBox from, ListBox to, Func<Column, bool> allowed)
        {
            var item = from.SelectedItem as ColumnItem;
            if (item == null || !allowed(item.Column))
                return;
            from.Items.Remove(item);
            to.SelectedIndex = to.Items.Add(item);
        }

        /// <summary>
        /// Moves the selected item one place up (-1) or down (1) and keeps it selected. Moves out
        /// of range are ignored, e.g. index 0 with step -1 gives -1 and returns, as does the last
        /// index with step 1.
        /// </summary>
        private static void Shift(ListBox list, int step)
        {
            int index = list.SelectedIndex;
            if (index < 0 || index + step < 0 || index + step >= list.Items.Count)
                return;
            object item = list.Items[index];
            list.Items.RemoveAt(index);
            list.Items.Insert(index + step, item);
            list.SelectedIndex = index + step;
        }

        #endregion

        #region User preferences

        /// <summary>
        /// The user settings the program reads, one control each, named after the setting.
        /// </summary>
        public override void EditUserPreferences()
        {
            UserSettings settings = App.UserSettings;
            using (Form form = DialogHelper.NewForm("Options", 340, 290))
            {
                var checks = new Dictionary<string, CheckBox>();
                // Each first entry must be the exact name of a bool property of UserSettings,
                // because it is read and written by reflection. A wrong name throws when the
                // dialog opens.
                string[,] flags =
                {
                    { "StartOnNew", "Start the timer on a new time entry" },
                    { "SingleActive", "Only one timer running at a time" },
                    { "StopOnUnits", "Stop the timer when units or elapsed time are edited" },
                    { "UseLastMatter", "Use the last matter on a new time entry" },
                    { "WarnDeletingTimeEntry", "Warn before deleting entries of other users" },
                    { "AmountColumnReadOnly", "Value column is read-only" }
                };
                for (int i = 0; i < flags.GetLength(0); i++)
                {
                    // The check boxes stack 28 pixels apart from 12, so the sixth sits at 152,
                    // clear of the numeric fields at 186.
                    var check = new CheckBox { Name = flags[i, 0], Text = flags[i, 1], Left = 12, Top = 12 + i * 28, Width = 316 };
                    check.Checked = (bool)typeof(UserSettings).GetProperty(flags[i, 0]).GetValue(settings, null);
                    checks.Add(flags[i, 0], check);
                    form.Controls.Add(check);
                }
                DialogHelper.AddLabel(form, "Days of entries kept in the grid (0-30):", 12, 186);
                // Setting Value outside Minimum and Maximum throws, so a stored CacheDays outside
                // 0 to 30 stops the dialog from opening; the same holds for DownloadDays outside 0
                // to 3650.
                var cacheDays = new NumericUpDown { Name = "CacheDays", Left = 250, Top = 186, Width = 70, Minimum = 0, Maximum = 30, Value = settings.CacheDays };
                DialogHelper.AddLabel(form, "Days of entries to download:", 12, 216);
                var downloadDays = new NumericUpDown { Name = "DownloadDays", Left = 250, Top = 216, Width = 70, Minimum = 0, Maximum = 3650, Value = settings.DownloadDays };
                form.Controls.Add(cacheDays);
                form.Controls.Add(downloadDays);
                DialogHelper.AddOkCancel(form);

                if (DialogHelper.ShowDialog(form) != DialogResult.OK)
                    return;

                // Every check box is written back, changed or not, and the settings are saved once
                // after the two day counts are set.
                foreach (KeyValuePair<string, CheckBox> check in checks)
                    typeof(UserSettings).GetProperty(check.Key).SetValue(settings, check.Value.Checked, null);
                settings.CacheDays = (int)cacheDays.Value;
                settings.DownloadDays = (int)downloadDays.Value;
                App.UserSettingsService.SaveSettings(false);
            }
        }

        #endregion

        public override void EditServerSettings()
        {
            App.ServerSettingProvider.ShowServerSettingDialog();
        }

        #region AutoText

        /// <summary>
        /// Adds, changes and removes AutoText entries (autoTextList, keyText, valueText, setButton,
        /// removeButton). A key is one word, since the expansion works word by word; setting an
        /// existing key changes its text. OK applies the changes to the collection and saves it.
        /// </summary>
        public override void EditAutoText()
        {
            // Edits go to a dictionary copy keyed by AutoText key, so Cancel discards them. Keys
            // compare with the default case-sensitive comparer, so "Re" and "re" are separate
            // entries.
            AutoTextCollection collection = App.AutoTextCollection;
            var edited = new Dictionary<string, string>();
            foreach (AutoText autoText in collection)
                edited[autoText.Key] = autoText.Value;

            using (Form form = DialogHelper.NewForm("AutoText", 420, 250))
            {
                var list = new ListBox { Name = "autoTextList", Left = 12, Top = 12, Width = 140, Height = 200, Sorted = true };
                DialogHelper.AddLabel(form, "Key:", 164, 12);
                var key = new TextBox { Name = "keyText", Left = 210, Top = 12, Width = 198 };
                DialogHelper.AddLabel(form, "Text:", 164, 42);
                var value = new TextBox { Name = "valueText", Left = 210, Top = 42, Width = 198, Height = 110, Multiline = true, ScrollBars = ScrollBars.Vertical };
                // The list is sorted, so a key added later still lands in alphabetical order.
                list.Items.AddRange(edited.Keys.ToArray<object>());
                list.SelectedIndexChanged += (s, e) =>
                {
                    // With no selection the text boxes are left as they are.
                    if (list.SelectedItem == null) return;
                    key.Text = (string)list.SelectedItem;
                    value.Text = edited[key.Text];
                };
                var set = new System.Windows.Forms.Button { Name = "setButton", Text = "Add/Change", Left = 210, Top = 162, Width = 95 };
                set.Click += (s, e) =>
                {
                    // The key is trimmed but the text is kept as typed. An empty key, or one with
                    // a space inside, is ignored without a message.
                    string k = key.Text.Trim();
                    if (k.Length == 0 || k.Contains(" ")) return;
                    // Only a new key gets a list entry; an existing key just takes the new text.
                    if (!edited.ContainsKey(k)) list.Items.Add(k);
                    edited[k] = value.Text;
                    list.SelectedItem = k;
                };
                var remove = new System.Windows.Forms.Button { Name = "removeButton", Text = "Remove", Left = 313, Top = 162, Width = 95 };
                remove.Click += (s, e) =>
                {
                    // Removes the selected key from both the dictionary and the list and empties
                    // the text boxes; with nothing selected it does nothing.
                    if (list.SelectedItem == null) return;
                    edited.Remove((string)list.SelectedItem);
                    list.Items.Remove(list.SelectedItem);
                    key.Text = value.Text = string.Empty;
                };
                form.Controls.AddRange(new System.Windows.Forms.Control[] { list, key, value, set, remove });
                DialogHelper.AddOkCancel(form);

                if (DialogHelper.ShowDialog(form) != DialogResult.OK)
                    return;

                // Reconciles the collection with the dictionary: keys no longer present are
                // deleted and changed texts updated. Each visited key is removed from the
                // dictionary, so only new keys remain for the next loop. The loop walks a copy, so
                // it is unaffected if Delete changes the collection.
                foreach (AutoText autoText in collection.ToList())
                {
                    string text;
                    if (!edited.TryGetValue(autoText.Key, out text))
                        autoText.Delete();
                    else if (text != autoText.Value)
                        autoText.Value = text;
                    edited.Remove(autoText.Key);
                }
                foreach (KeyValuePair<string, string> added in edited)
                    collection.Add(new AutoText(added.Key, added.Value));
                // Saved once, after every deletion, change and addition.
                collection.Save(false);
            }
        }

        #endregion
    }
}

/*
 * Shows one model view at a time in a virtual-mode grid and keeps the two in step. Bind swaps in
 * delegates that read and set the view's rows, active row, active column and find, and attaches
 * handlers to its events; each handler hands its work to the window's thread through the ui
 * action. Cell values are read and written by reflection on the row property named by the column's
 * PropertyName, with typed text parsed on the way in. Moves the grid makes to follow the model run
 * inside Obey, which sets _obeying, so the user-move handlers do not write them back to the model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Events;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// A grid over one view of the active worksheet (its ViewGrid or its CostRecoveryGridView). It
    /// reads the rows and columns from the model, tells the model what the user does and obeys
    /// what the model raises, on this grid's thread.
    /// </summary>
    public sealed class RowGrid : DataGridView
    {
        /// <summary>
        /// Used to tell the timer that a time changed, to check whether the main form is still
        /// shown before a find, and to compare against this grid's column set.
        /// </summary>
        private readonly App _app;
        /// <summary>
        /// The column set this grid shows. When it is the application's own set, leaving a Units or
        /// Elapsed cell also updates the timer status.
        /// </summary>
        private readonly Columns _columns;
        private readonly AutoTextComponent _autoText;
        private readonly Action<Action> _ui;
        /// <summary>
        /// Before the first Bind these defaults give no rows, no active row and setters that do
        /// nothing, so virtual-mode events raised earlier show an empty grid.
        /// </summary>
        private Func<List<IRow>> _rows = () => new List<IRow>();
        private Func<IRow> _activeRow = () => null;
        private Action<IRow> _setActiveRow = row => { };
        private Action<Column> _setActiveColumn = column => { };
        private Action<string> _find = text => { };
        /// <summary>
        /// Detaches the previously bound view's handlers. Without it, a view bound before would
        /// keep reloading this grid.
        /// </summary>
        private Action _unbind = () => { };
        /// <summary>
        /// The columns copied at the last LoadColumns: grid column i is _shown[i]. It stays as it
        /// is until LoadColumns runs again, even if the column set changes.
        /// </summary>
        private List<Column> _shown = new List<Column>();

        /// <summary>
        /// Set while the grid follows the model, so its own cell moves are not fed back.
        /// </summary>
        private bool _obeying;

        /// <param name="ui">runs an action on the window's thread</param>
        public RowGrid(App app, Columns columns, Action<Action> ui)
        {
            _app = app;
            _columns = columns;
            _ui = ui;
            _autoText = new AutoTextComponent(app.AutoTextCollection);
            Dock = DockStyle.Fill;
            // The grid holds no values: every paint asks CellValueNeeded and every commit goes
            // through CellValuePushed to the model row.
            VirtualMode = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersWidth = 24;
            EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            // A binding context of its own from the start: Mono's first edit of a combo cell would make one,
            // and the rebinding that follows moves the current cell to the first column.
            BindingContext = new BindingContext();

            CellValueNeeded += OnCellValueNeeded;
            CellValuePushed += OnCellValuePushed;
            // Rows are coloured by the model row's Color and are read again on each paint.
            CellFormatting += (sender, e) =>
            {
                IRow row = RowAt(e.RowIndex);
                if (row != null)
                    e.CellStyle.BackColor = row.Color;
            };
            CurrentCellChanged += OnCurrentCellChanged;
            // A check box commits as soon as it is clicked, so its value is pushed straight away
            // rather than when the cell is left.
            CurrentCellDirtyStateChanged += (sender, e) =>
            {
                if (CurrentCell is DataGridViewCheckBoxCell && IsCurrentCellDirty)
                    CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            EditingControlShowing += OnEditingControlShowing;
            // Only a text cell's editor has AutoText (not a combo or check box, nor a find cell); its
            // expansion on leaving is made as the value is pushed (OnCellValuePushed).
            CellEndEdit += (sender, e) => _autoText.TextComponent = null;
            // Only Units and Elapsed in the application's own column set touch the timer.
            CellLeave += (sender, e) =>
            {
                Column column = ColumnAt(e.ColumnIndex);
                if (column != null && (column.Key == ColumnSource.UNITS || column.Key == ColumnSource.ELAPSED) && _columns == _app.Columns)
                    _app.UpdateTimerStatus();
            };
            // A value a cell cannot show, such as a combo value missing from its Items, is dropped
            // quietly instead of raising an exception.
            DataError += (sender, e) => e.ThrowException = false;
            // A width the user drags is the model's, which saves it with the column layout.
            ColumnWidthChanged += (sender, e) =>
            {
                // Widths that LoadColumns sets run inside Obey and are not written back. For
                // example, a model width of 0 is shown as 20, and without the check 20 would be
                // saved.
                Column column = ColumnAt(e.Column.Index);
                if (!_obeying && column != null)
                    column.Width = e.Column.Width;
            };
        }

        /// <summary>
        /// The model rows now shown, in display order.
        /// </summary>
        public List<IRow> ModelRows
        {
            get { return _rows(); }
        }

        /// <summary>
        /// Returns null for the header row (-1) or for an index past the model's rows, such as
        /// while RowCount lags behind a shrinking model.
        /// </summary>
        public IRow RowAt(int index)
        {
            List<IRow> rows = _rows();
            return index >= 0 && index < rows.Count ? rows[index] : null;
        }

        public Column ColumnAt(int index)
        {
            return index >= 0 && index < _shown.Count ? _shown[index] : null;
        }

        /// <summary>
        /// The handlers are kept in locals so that _unbind removes exactly the delegates added
        /// here. The view may raise events on any thread, so each one runs through Ui. The binding
        /// ends by building the columns, showing the rows and placing the cell on the view's active
        /// row.
        /// </summary>
        public void Bind(ViewGrid grid)
        {
            _unbind();
            EventHandler loaded = (sender, e) => Ui(Reload);
            EventHandler<DataEventArgs<IRow>> changed = (sender, e) => Ui(Reload);
            EventHandler<DataEventArgs<IRow>> refreshed = (sender, e) => Ui(() => RefreshRow(e.Data));
            EventHandler<DataEventArgs<IRow>> focused = (sender, e) => Ui(() => FocusRow(e.Data));
            EventHandler<DataEventArgs<int>> columnFocused = (sender, e) => Ui(() => FocusColumn(e.Data));
            EventHandler<DataEventArgs<Column>> columnAdded = (sender, e) => Ui(LoadColumns);
            EventHandler columnsCleared = (sender, e) => Ui(LoadColumns);
            EventHandler edit = (sender, e) => Ui(() => EditText(((EditTextArgs)e).Method));
            grid.RowsLoaded += loaded;
            grid.RowAdded += changed;
            grid.RowRemoved += changed;
            grid.RowRefreshed += refreshed;
            grid.RowFocused += focused;
            grid.ColumnFocused += columnFocused;
            grid.ColumnAdded += columnAdded;
            grid.ColumnsCleared += columnsCleared;
            grid.EditSelectedCellText += edit;
            // Lets the model ask the grid which of its rows the user has selected.
            grid.NotifyGetSelectedTimeEntries = SelectedModelRows;
            _rows = () => grid.Rows;
            _activeRow = () => grid.ActiveRow;
            _setActiveRow = row => grid.ActiveRow = row;
            _setActiveColumn = column => grid.ActiveColumn = column;
            _find = grid.ProcessFind;
            _unbind = () =>
            {
                grid.RowsLoaded -= loaded;
                grid.RowAdded -= changed;
                grid.RowRemoved -= changed;
                grid.RowRefreshed -= refreshed;
                grid.RowFocused -= focused;
                grid.ColumnFocused -= columnFocused;
                grid.ColumnAdded -= columnAdded;
                grid.ColumnsCleared -= columnsCleared;
                grid.EditSelectedCellText -= edit;
            };
            // LoadColumns already reloads, so the Reload that follows only puts the cell right
            // again once the rows are counted.
            LoadColumns();
            Reload();
            FocusRow(grid.ActiveRow);
        }

        /// <summary>
        /// Does the same as the ViewGrid binding, except that the selection is handed over through
        /// NotifyGetSelectedCostRecoveries.
        /// </summary>
        public void Bind(CostRecoveryGridView grid)
        {
            _unbind();
            EventHandler loaded = (sender, e) => Ui(Reload);
            EventHandler<DataEventArgs<IRow>> changed = (sender, e) => Ui(Reload);
            EventHandler<DataEventArgs<IRow>> refreshed = (sender, e) => Ui(() => RefreshRow(e.Data));
            EventHandler<DataEventArgs<IRow>> focused = (sender, e) => Ui(() => FocusRow(e.Data));
            EventHandler<DataEventArgs<int>> columnFocused = (sender, e) => Ui(() => FocusColumn(e.Data));
            EventHandler<DataEventArgs<Column>> columnAdded = (sender, e) => Ui(LoadColumns);
            EventHandler columnsCleared = (sender, e) => Ui(LoadColumns);
            EventHandler edit = (sender, e) => Ui(() => EditText(((EditTextArgs)e).Method));
            grid.RowsLoaded += loaded;
            grid.RowAdded += changed;
            grid.RowRemoved += changed;
            grid.RowRefreshed += refreshed;
            grid.RowFocused += focused;
            grid.ColumnFocused += columnFocused;
            grid.ColumnAdded += columnAdded;
            grid.ColumnsCleared += columnsCleared;
            grid.EditSelectedCellText += edit;
            grid.NotifyGetSelectedCostRecoveries = SelectedModelRows;
            _rows = () => grid.Rows;
            _activeRow = () => grid.ActiveRow;
            _setActiveRow = row => grid.ActiveRow = row;
            _setActiveColumn = column => grid.ActiveColumn = column;
            _find = grid.ProcessFind;
            _unbind = () =>
            {
                grid.RowsLoaded -= loaded;
                grid.RowAdded -= changed;
                grid.RowRemoved -= changed;
                grid.RowRefreshed -= refreshed;
                grid.RowFocused -= focused;
                grid.ColumnFocused -= columnFocused;
                grid.ColumnAdded -= columnAdded;
                grid.ColumnsCleared -= columnsCleared;
                grid.EditSelectedCellText -= edit;
            };
            LoadColumns();
            Reload();
            FocusRow(grid.ActiveRow);
        }

        /// <summary>
        /// The rows holding a selected cell, or the current row when none is selected.
        /// </summary>
        public List<IRow> SelectedModelRows()
        {
            // A SortedSet drops a row that holds several selected cells and orders the rows by
            // display index. For example, cells in rows 5, 2 and 5 give rows 2 and 5.
            var indexes = new SortedSet<int>(SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.RowIndex));
            foreach (DataGridViewRow row in SelectedRows)
                indexes.Add(row.Index);
            if (indexes.Count == 0 && CurrentCell != null)
                indexes.Add(CurrentCell.RowIndex);
            // Indexes past the model's rows are left out, so the list may be empty.
            return indexes.Select(RowAt).Where(row => row != null).ToList();
        }

        private void Ui(Action action)
        {
            _ui(action);
        }

        /// <summary>
        /// Saves and restores the earlier value, so a nested Obey, such as FocusRow inside Reload
        /// inside LoadColumns, does not clear the flag too soon. The finally restores it even when
        /// the action throws.
        /// </summary>
        private void Obey(Action action)
        {
            bool obeying = _obeying;
            _obeying = true;
            try
            {
                action();
            }
            finally
            {
                _obeying = obeying;
            }
        }

        private void LoadColumns()
        {
            Obey(() =>
            {
                // These are the grid's own DataGridView columns, not the model's column set.
                Columns.Clear();
                _shown = _columns.ToList();
                foreach (Column column in _shown)
                {
                    DataGridViewColumn gridColumn;
                    // Check box and combo columns of both views get matching cell kinds; any other
                    // column is edited as text.
                    if (column is CheckBoxColumn || column is CostRecoveryCheckBoxColumn)
                        gridColumn = new DataGridViewCheckBoxColumn();
                    else if (column is ComboBoxColumn || column is CostRecoveryComboBoxColumn)
                    {
                        // The drop-down button appears only while the cell is being edited.
                        var combo = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                        List<string> items = column is ComboBoxColumn ? ((ComboBoxColumn)column).DataSource : ((CostRecoveryComboBoxColumn)column).DataSource;
                        // A combo with no data source gets no items; its values still show,
                        // because DataError is suppressed.
                        if (items != null)
                            combo.Items.AddRange(items.Cast<object>().ToArray());
                        gridColumn = combo;
                    }
                    else
                        gridColumn = new DataGridViewTextBoxColumn();
                    gridColumn.Name = column.Key;
                    gridColumn.HeaderText = column.HeaderText;
                    // At least 20 pixels wide, so a column saved as 0 wide can still be seen and
                    // dragged.
                    gridColumn.Width = Math.Max(20, column.Width);
                    gridColumn.ReadOnly = column.IsReadOnly;
                    // Rows keep the model's order, because clicking a header does not sort.
                    gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                    if (column.Alignment == ColumnAlignment.Right)
                        gridColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    else if (column.Alignment == ColumnAlignment.Center)
                        gridColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    Columns.Add(gridColumn);
                }
            });
            // Clearing the columns dropped the rows and the current cell.
            Reload();
        }

        /// <summary>
        /// Shows the model's rows again, keeping the cell on the model's active row; when there is
        /// none (the rows were loaded anew) or it is gone (deleted), the row under the cell becomes
        /// active, as a user's move to it would make it.
        /// </summary>
        private void Reload()
        {
            // The rows are counted first, so that display indexes match the model before the
            // current cell is checked.
            Recount();
            IRow active = _activeRow();
            if (active != null && _rows().Contains(active))
            {
                // The cell moves only when it is not already on the active row, and it keeps its
                // column.
                if (CurrentCell == null || RowAt(CurrentCell.RowIndex) != active)
                    FocusRow(active);
            }
            else if (CurrentCell != null)
                _setActiveRow(RowAt(CurrentCell.RowIndex));
            Invalidate();
        }

        private void Recount()
        {
            Obey(() =>
            {
                // Example: with 3 model rows and 5 grid rows, RowCount becomes 3; with an empty
                // model the rows are cleared.
                int count = _rows().Count;
                // Rows need columns: with none (the columns were cleared) they come back once columns are added.
                if (RowCount != count && ColumnCount > 0)
                {
                    if (count == 0)
                        Rows.Clear();
                    else
                        RowCount = count;
                }
                Invalidate();
            });
        }

        private void RefreshRow(IRow row)
        {
            // The row is only repainted, and its values are read again through CellValueNeeded. A
            // row not yet counted is skipped.
            int index = _rows().IndexOf(row);
            if (index >= 0 && index < RowCount)
                InvalidateRow(index);
        }

        private void FocusRow(IRow row)
        {
            // The rows are counted first, so a row the model has just added already has a grid row
            // to move to.
            Recount();
            int index = row == null ? -1 : _rows().IndexOf(row);
            if (index < 0 || index >= RowCount || ColumnCount == 0)
                return;
            Obey(() =>
            {
                // The cell keeps its column and moves to column 0 only when there is no current
                // cell. For example, from column 3, row 7, focusing model row 2 moves the cell to
                // column 3, row 2. Obey keeps OnCurrentCellChanged from passing this move back to
                // the model.
                CurrentCell = this[CurrentCell != null ? CurrentCell.ColumnIndex : 0, index];
                ClearSelection();
                CurrentCell.Selected = true;
            });
        }

        private void FocusColumn(int index)
        {
            // The index is a grid column index, the same as its place in _shown, and a current
            // cell is needed to know the row.
            if (index < 0 || index >= ColumnCount || CurrentCell == null)
                return;
            Obey(() =>
            {
                CurrentCell = this[index, CurrentCell.RowIndex];
                ClearSelection();
                CurrentCell.Selected = true;
            });
        }

        /// <summary>
        /// A cell the user moved to makes its row and column the model's active ones; leaving a
        /// row saves it there.
        /// </summary>
        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            // Moves made inside Obey come from the model and are not echoed back to it.
            if (_obeying || CurrentCell == null)
                return;
            IRow row = RowAt(CurrentCell.RowIndex);
            if (row != null)
                _setActiveRow(row);
            // A cell the user moves to ends the adding of its entry: leaving its Units or Elapsed now stops its timer.
            var entry = row as TimeEntry;
            if (entry != null)
                entry.IsAddingCompleted = true;
            // Only a column found in _shown becomes the model's active column.
            Column column = ColumnAt(CurrentCell.ColumnIndex);
            if (column != null)
                _setActiveColumn(column);
        }

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                // A missing row, column or property leaves the cell blank.
                IRow row = RowAt(e.RowIndex);
                Column column = ColumnAt(e.ColumnIndex);
                PropertyInfo property = Property(row, column);
                if (property == null)
                    return;
                object value = property.GetValue(row, null);
                if (value is TimeSpan)
                {
                    var span = (TimeSpan)value;
                    // Hours are not wrapped at 24. For example, 1 day, 2 hours, 5 minutes and 9
                    // seconds shows as 26:05:09.
                    e.Value = string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
                }
                else if (value is IFormattable && column.HasFormatting)
                    e.Value = ((IFormattable)value).ToString(column.Format, CultureInfo.CurrentCulture);
                else
                    e.Value = value;
            }
            catch (Exception ex)
            {
                // A getter that throws is logged and its cell is left blank, so one bad cell does
                // not stop the paint.
                LogHelper.LogError("RowGrid: unable to show a cell", ex);
            }
        }

        /// <summary>
        /// Puts an edited value into the row. Typed matter, task and payment text is resolved by
        /// its Parse, and what that cannot resolve goes to the view's find.
        /// </summary>
        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                IRow row = RowAt(e.RowIndex);
                Column column = ColumnAt(e.ColumnIndex);
                PropertyInfo property = Property(row, column);
                // A property without a setter takes no edit.
                if (property == null || !property.CanWrite)
                    return;
                // AutoText expansion is applied to the editor's text before the value is trimmed
                // and parsed.
                if (_autoText.TextComponent != null)
                {
                    _autoText.ProcessAutoTextLeave();
                    e.Value = _autoText.TextComponent.Text;
                }
                // Null becomes an empty string, and surrounding spaces are removed before any
                // parse.
                string text = e.Value == null ? string.Empty : e.Value.ToString().Trim();
                object value;
                switch (column.ColumnType)
                {
                    case ColumnType.MatterColumn:
                        value = Matter.Parse(text);
                        break;
                    case ColumnType.TaskColumn:
                        value = ObjectModel.Task.Parse(text);
                        break;
                    case ColumnType.PaymentColumn:
                        value = PaymentMethod.Parse(text);
                        break;
                    case ColumnType.PersonalExpenseComboBoxColumn:
                        // A type the row's task does not support is refused with a warning; the old type stays.
                        var costRecovery = (CostRecovery)row;
                        if (!costRecovery.ValidateTaskAndCRTypeRelation(costRecovery.ConvertToExpenseType(text)))
                            return;
                        value = text;
                        break;
                    default:
                        // Any other column type goes through Convert, which uses the property's
                        // type and the column's format.
                        value = Convert(e.Value, text, property.PropertyType, column.Format);
                        break;
                }
                // Empty text is never unresolved: whatever Parse returns for it is stored. Only
                // typed text that parses to an Empty matter, task or payment method goes to the
                // find.
                bool unresolved = text.Length > 0 && (value == Matter.Empty || value == ObjectModel.Task.Empty || value == PaymentMethod.Empty);
                if (unresolved)
                {
                    // By the time the find runs, Enter or Tab has moved the cell: it acts on the row and
                    // column typed into. Once closing has begun (it clears IsMainFormShown) it does not open.
                    BeginInvoke((Action)(() =>
                    {
                        if (!_app.IsMainFormShown)
                            return;
                        // The model's active row and column are set before the grid cell, so the
                        // find acts on the row and column that were typed into.
                        _setActiveRow(row);
                        _setActiveColumn(column);
                        FocusRow(row);
                        _find(text);
                    }));
                    // The unresolved text is not written to the row; only the find gets it.
                    return;
                }
                property.SetValue(row, value, null);
            }
            catch (Exception ex)
            {
                // A value that cannot be parsed, such as "abc" in a decimal column, is logged and
                // not stored, so the row keeps its old value.
                LogHelper.LogError("RowGrid: unable to take an edited value", ex);
            }
        }

        /// <summary>
        /// edited is the value the cell pushed, and text is that value trimmed. Each parse uses the
        /// current culture.
        /// </summary>
        private static object Convert(object edited, string text, Type type, string format)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
                return edited is bool ? edited : bool.Parse(text);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.CurrentCulture);
            if (type == typeof(DateTime))
                return string.IsNullOrEmpty(format)
                    ? DateTime.Parse(text, CultureInfo.CurrentCulture)
                    : DateTime.ParseExact(text, format, CultureInfo.CurrentCulture);
            if (type == typeof(decimal))
                return decimal.Parse(text, NumberStyles.Currency, CultureInfo.CurrentCulture);
            // Any other type, such as int, is converted from the text.
            return System.Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
        }

        private static PropertyInfo Property(IRow row, Column column)
        {
            if (row == null || column == null)
                return null;
            // Only a public instance property of the row's runtime type counts; a missing one
            // gives null.
            return row.GetType().GetProperty(column.PropertyName, BindingFlags.Public | BindingFlags.Instance);
        }

        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Combo and check box editors are not text boxes and are left as they are.
            var textBox = e.Control as TextBox;
            if (textBox == null)
                return;
            Column column = ColumnAt(CurrentCell.ColumnIndex);
            AutoCompleteStringCollection suggestions = column is FindTextBoxColumn ? ((FindTextBoxColumn)column).AutoCompleteStringCollection
                : column is CostRecoveryFindTextBoxColumn ? ((CostRecoveryFindTextBoxColumn)column).AutoCompleteStringCollection : null;
            // The editing text box is reused from cell to cell, so both branches set the
            // autocomplete mode each time. Find columns get suggestions and no AutoText, and other
            // text cells get AutoText with suggestions turned off.
            if (suggestions != null)
            {
                textBox.AutoCompleteCustomSource = suggestions;
                textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                _autoText.TextComponent = null;
            }
            else
            {
                textBox.AutoCompleteMode = AutoCompleteMode.None;
                _autoText.TextComponent = textBox;
            }
        }

        /// <summary>
        /// Performs an Edit menu command in the current cell's editor.
        /// </summary>
        private void EditText(EditTextMethod method)
        {
            // Commands are ignored when there is no current cell or the cell is read-only.
            if (CurrentCell == null || CurrentCell.ReadOnly)
                return;
            // BeginEdit(true) opens the editor with all its text selected.
            if (!IsCurrentCellInEditMode)
                BeginEdit(true);
            var textBox = EditingControl as TextBox;
            // Combo and check box editors take no Edit menu command.
            if (textBox == null)
                return;
            switch (method)
            {
                case EditTextMethod.Cut:
                    textBox.Cut();
                    break;
                case EditTextMethod.Copy:
                    textBox.Copy();
                    break;
                case EditTextMethod.Paste:
                    textBox.Paste();
                    break;
                case EditTextMethod.SelectAll:
                    textBox.SelectAll();
                    break;
                case EditTextMethod.Undo:
                    textBox.Undo();
                    break;
            }
        }
    }
}

/*
 * Builds the main window in code around a shared object-model Application. ShowBuilt subscribes to
 * the model's events and then fills each bar by visiting its model. A change to a bar's item list
 * queues a full rebuild of that bar through Later, while a change to one item's text, image, state
 * or highlight is copied onto the strip item already built. Handlers that touch controls go
 * through Ui or BeginInvoke, so they run on the window's thread whichever thread raises the event.
 * Keyboard shortcuts collected from tool bar buttons are dispatched in ProcessCmdKey, and the view
 * methods keep the grids, matter text and performance tabs in step with the active worksheet and
 * selected view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using App = Leap.Timesheet.ObjectModel.Application;
using ModelButton = Leap.Timesheet.ObjectModel.Button;
using ModelControl = Leap.Timesheet.ObjectModel.Control;
using ModelImage = Leap.Timesheet.ObjectModel.Image;
using ModelLabel = Leap.Timesheet.ObjectModel.Label;
using ModelProgressBar = Leap.Timesheet.ObjectModel.ProgressBar;
using ModelView = Leap.Timesheet.ObjectModel.View;
using MenuItem = Leap.Timesheet.ObjectModel.MenuItem;
using ToolBar = Leap.Timesheet.ObjectModel.ToolBar;
using StatusBar = Leap.Timesheet.ObjectModel.StatusBar;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// The main window. Its menu, tool bar, status bar, worksheet tabs and view bar are built from
    /// the object model's bar models through their visitors and rebuilt when those change; the two
    /// grids show the active worksheet's time entries and cost recoveries.
    /// </summary>
    public sealed class MainForm : Form, IMenuBarVisitor, IToolBarVisitor, IStatusBarVisitor, IWorksheetBarVisitor, IWorksheetViewBarVisitor
    {
        /// <summary>
        /// The model that every bar, grid and text panel reads from and sends clicks to.
        /// </summary>
        private readonly App _app;
        /// <summary>
        /// Filled while the tool bar is built, keyed by each button's Keys, and cleared on every
        /// tool bar rebuild. A later button with the same keys replaces an earlier one.
        /// </summary>
        private readonly Dictionary<Keys, ModelButton> _shortcuts = new Dictionary<Keys, ModelButton>();
        /// <summary>
        /// Rebuilds already queued by Later. Delegates made from the same method on the same
        /// instance compare equal, so BuildMenu queued twice is held only once.
        /// </summary>
        private readonly HashSet<Action> _pending = new HashSet<Action>();
        /// <summary>
        /// Static, so generated icons are shared by every instance, with one bitmap per image
        /// value.
        /// </summary>
        private static readonly Dictionary<ModelImage, System.Drawing.Image> Icons = new Dictionary<ModelImage, System.Drawing.Image>();

        /// <summary>
        /// Where the visited items go, and the caption of the menu being filled.
        /// </summary>
        private ToolStripItemCollection _target;
        /// <summary>
        /// True while the tool bar visitor fills the list of a split or drop-down button, so plain
        /// buttons there become menu items instead of strip buttons.
        /// </summary>
        private bool _inDropDown;
        /// <summary>
        /// Text of the menu whose drop-down is being filled, or null at the top level; it is used
        /// to pick out the Edit menu's items.
        /// </summary>
        private string _parentMenu;

        public MenuStrip MenuBarStrip { get; } = new MenuStrip { Name = "menuBar" };
        public ToolStrip ToolBarStrip { get; } = new ToolStrip { Name = "toolBar" };
        public ToolStrip WorksheetStrip { get; } = new ToolStrip { Name = "worksheetBar" };
        public ToolStrip ViewStrip { get; } = new ToolStrip { Name = "viewBar", Dock = DockStyle.Bottom };
        public StatusStrip StatusBarStrip { get; } = new StatusStrip { Name = "statusBar" };
        public RowGrid TimeGrid { get; }
        public RowGrid CostGrid { get; }
        public System.Windows.Forms.Label MatterInfo { get; } = new System.Windows.Forms.Label { Name = "matterInfo", Dock = DockStyle.Fill };
        public System.Windows.Forms.Label Chart { get; } = new System.Windows.Forms.Label { Name = "chart", Dock = DockStyle.Fill };
        public System.Windows.Forms.Label Detail { get; } = new System.Windows.Forms.Label { Name = "detail", Dock = DockStyle.Fill };
        /// <summary>
        /// Page 0 shows Chart and page 1 shows Detail; the selected page is kept in the user
        /// settings.
        /// </summary>
        private readonly TabControl _performance = new TabControl { Dock = DockStyle.Bottom, Height = 170 };

        public MainForm(App app)
        {
            _app = app;
            Text = app.Text;
            ClientSize = new Size(1000, 600);
            KeyPreview = true;
            // Both grids get Ui as their way to run actions on this window's thread. The cost grid
            // starts hidden until the cost-recovery view is selected.
            TimeGrid = new RowGrid(app, app.Columns, Ui) { Name = "timeEntries" };
            CostGrid = new RowGrid(app, app.CostRecoveryColumns, Ui) { Name = "costRecoveries", Visible = false };

            var grids = new Panel { Dock = DockStyle.Fill };
            grids.Controls.Add(TimeGrid);
            grids.Controls.Add(CostGrid);
            _performance.TabPages.Add(new TabPage("Chart"));
            _performance.TabPages.Add(new TabPage("Details"));
            _performance.TabPages[0].Controls.Add(Chart);
            _performance.TabPages[1].Controls.Add(Detail);
            var side = new Panel { Dock = DockStyle.Right, Width = 260 };
            side.Controls.Add(MatterInfo);
            side.Controls.Add(_performance);

            // Docked controls are laid out from the last added to the first. The status strip
            // therefore takes the bottom edge with the view strip above it, the menu takes the top
            // with the tool bar and worksheet strips below it, the side panel takes the right, and
            // the grid panel fills what is left.
            Controls.Add(grids);
            Controls.Add(side);
            Controls.Add(WorksheetStrip);
            Controls.Add(ToolBarStrip);
            Controls.Add(MenuBarStrip);
            Controls.Add(ViewStrip);
            Controls.Add(StatusBarStrip);
            MainMenuStrip = MenuBarStrip;

            // Closing goes through the object model, which saves, logs off and ends the process.
            FormClosing += (sender, e) =>
            {
                // Cancelling and queueing Quit makes every close, the title-bar button included,
                // take the model's path, and Quit runs after this handler has returned.
                e.Cancel = true;
                BeginInvoke((Action)_app.Quit);
            };
        }

        /// <summary>
        /// Builds the window from the started object model, follows its changes and shows it.
        /// </summary>
        public void ShowBuilt()
        {
            // Changes to a bar's item list rebuild the whole bar later; the menu and the status
            // bar only react to additions. Changes to a single item are handled by the handlers
            // Follow attaches.
            _app.MenuBar.Items.ControlAdded += (sender, e) => Later(BuildMenu);
            _app.ToolBar.Items.ControlAdded += (sender, e) => Later(BuildToolBar);
            _app.ToolBar.Items.ControlDeleted += (sender, e) => Later(BuildToolBar);
            _app.ToolBar.Items.Cleared += (sender, e) => Later(BuildToolBar);
            _app.StatusBar.Items.ControlAdded += (sender, e) => Later(BuildStatusBar);
            _app.WorksheetBar.ButtonsChanged += (sender, e) => Later(BuildWorksheetBar);
            _app.WorksheetViewBar.Buttons.ControlAdded += (sender, e) => Later(BuildViewBar);
            // SwitchView runs on the thread that raised the event and only moves to the window's
            // thread when it shows the grid.
            _app.WorksheetViewBar.ViewChanged += (sender, e) => SwitchView(e.Data);
            _app.Worksheets.WorksheetActivated += (sender, e) => Ui(() => BindWorksheet(e.Data));
            _app.TextChanged += (sender, e) => Ui(() => Text = _app.Text);
            _app.RefreshGrid += (sender, e) => Ui(() => { TimeGrid.Invalidate(); CostGrid.Invalidate(); });
            _app.LeavingTimeEntryCell += (sender, e) => Ui(() => TimeGrid.EndEdit());
            _app.LeavingCostRecoveryCell += (sender, e) => Ui(() => CostGrid.EndEdit());
            _app.MatterChanged += (sender, e) => Ui(ShowMatterInfo);
            _app.RecentActivitiesChanged += (sender, e) => Ui(ShowMatterInfo);
            _app.RefreshChart += (sender, e) => Ui(ShowChart);
            _app.RefreshDetails += (sender, e) => Ui(ShowDetail);
            // Clamped to 0 or 1, the only tab indexes, so a stored value of 5 selects Details.
            _performance.SelectedIndex = Math.Max(0, Math.Min(1, _app.UserSettings.SelectedPerformanceTab));
            // Subscribed after the initial selection, so a clamped restore does not overwrite the
            // stored value.
            _performance.SelectedIndexChanged += (sender, e) => _app.UserSettings.SelectedPerformanceTab = _performance.SelectedIndex;

            // The bars are built only after every subscription is in place, so no change is missed
            // between building and listening.
            BuildMenu();
            BuildToolBar();
            BuildStatusBar();
            BuildWorksheetBar();
            BuildViewBar();
            BindWorksheet(_app.Worksheets.ActiveWorksheet);
            Text = _app.Text;
            Show();
            Activate();
        }

        /// <summary>
        /// Runs the action on this window's thread: at once when already there, else queued.
        /// </summary>
        public void Ui(Action action)
        {
            // Calls that arrive after the window is disposed are dropped.
            if (IsDisposed)
                return;
            // BeginInvoke does not wait, so a caller on another thread carries on before the
            // action runs.
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Queues a rebuild once however many changes ask for it before it runs.
        /// </summary>
        private void Later(Action build)
        {
            // The lock is needed because Later can be called from the raising thread while queued
            // rebuilds remove their entries on the window's thread. Add returns false when the
            // same rebuild is already queued, so ten ControlAdded events in a row give one
            // BuildToolBar.
            lock (_pending)
            {
                if (!_pending.Add(build))
                    return;
            }
            BeginInvoke((Action)(() =>
            {
                // The entry is removed before the build runs, so a change raised during the build
                // queues a new rebuild instead of being lost.
                lock (_pending)
                    _pending.Remove(build);
                build();
            }));
        }

        /// <summary>
        /// Checked before normal key handling, so a registered shortcut takes precedence over menu
        /// and control keys. A disabled button's keys fall through to the default handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            ModelButton button;
            if (_shortcuts.TryGetValue(keyData, out button) && button.Enabled)
            {
                button.Execute();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #region Bars

        private void BuildMenu()
        {
            ((IMenuBarVisitor)this).Visit(_app.MenuBar);
        }

        private void BuildToolBar()
        {
            ((IToolBarVisitor)this).Visit(_app.ToolBar);
        }

        private void BuildStatusBar()
        {
            ((IStatusBarVisitor)this).Visit(_app.StatusBar);
        }

        private void BuildWorksheetBar()
        {
            ((IWorksheetBarVisitor)this).Visit(_app.WorksheetBar);
        }

        private void BuildViewBar()
        {
            ((IWorksheetViewBarVisitor)this).Visit(_app.WorksheetViewBar);
        }

        void IMenuBarVisitor.Visit(MenuBar bar)
        {
            MenuBarStrip.Items.Clear();
            // The model's Edit entries are cleared too, because the visit below fills them again
            // with the new strip items.
            _app.EditMenuItem.Clear();
            _target = MenuBarStrip.Items;
            _parentMenu = null;
            // The loop walks a copy, so the model's list can change during the visit without
            // breaking it.
            foreach (ModelControl item in bar.Items.ToList())
                item.Accept((IMenuBarVisitor)this);
        }

        void IMenuBarVisitor.Visit(MenuItem menuItem)
        {
            var item = new ToolStripMenuItem { Alignment = menuItem.Alignment };
            Follow(menuItem, item);
            // Only leaf items execute on click; an item with children just opens its drop-down.
            if (menuItem.Items.Count == 0)
                item.Click += (sender, e) => menuItem.Execute();
            // Direct children of the top-level "Edit" menu are stored by their text in the model,
            // which gives the model access to those strip items.
            if (_parentMenu == "Edit")
                _app.EditMenuItem[menuItem.Text] = item;
            _target.Add(item);

            // Saving and restoring the target and parent around the recursion puts children into
            // this item's drop-down and returns later siblings to the outer list.
            ToolStripItemCollection target = _target;
            string parent = _parentMenu;
            _target = item.DropDownItems;
            _parentMenu = menuItem.Text;
            foreach (ModelControl child in menuItem.Items)
                child.Accept((IMenuBarVisitor)this);
            _target = target;
            _parentMenu = parent;
        }

        void IMenuBarVisitor.Visit(Separator separator)
        {
            _target.Add(new ToolStripSeparator());
        }

        void IToolBarVisitor.Visit(ToolBar bar)
        {
            ToolBarStrip.Items.Clear();
            _shortcuts.Clear();
            _target = ToolBarStrip.Items;
            _inDropDown = false;
            foreach (ModelControl item in bar.Items.ToList())
                item.Accept((IToolBarVisitor)this);
        }

        void IToolBarVisitor.Visit(ModelButton button)
        {
            // Text is always shown here, so AddToolItem never makes a plain button image-only.
            AddToolItem(button, _inDropDown ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton(), null, true, true);
        }

        void IToolBarVisitor.Visit(ToolTipButton button)
        {
            AddToolItem(button, new ToolStripButton(), button.IsToolTipShown ? button.ToolTipText : null, button.IsTextShown, true);
        }

        void IToolBarVisitor.Visit(SplitButton button)
        {
            var item = new ToolStripSplitButton();
            item.ButtonClick += (sender, e) => button.Execute();
            // Execution is wired to ButtonClick above, so AddToolItem is told not to hook Click as
            // well.
            AddToolItem(button, item, button.IsToolTipShown ? button.ToolTipText : null, button.IsTextShown, false);
            AddDropDown(item, button.Items);
        }

        void IToolBarVisitor.Visit(DropDownButton button)
        {
            var item = new ToolStripDropDownButton();
            AddToolItem(button, item, button.IsToolTipShown ? button.ToolTipText : null, button.IsTextShown, false);
            AddDropDown(item, button.Items);
        }

        void IToolBarVisitor.Visit(Separator separator)
        {
            _target.Add(new ToolStripSeparator());
        }

        private void AddToolItem(ModelButton button, ToolStripItem item, string toolTip, bool showText, bool click)
        {
            Follow(button, item);
            // With its text hidden the item shows only its image, unless the model asks for text
            // only; this overrides the style Follow set.
            if (!showText && button.DisplayStyle != ObjectModel.DisplayStyle.Text)
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            if (toolTip != null)
                item.ToolTipText = toolTip;
            if (click)
                item.Click += (sender, e) => button.Execute();
            // Shortcuts are registered for every tool bar button that has keys, including buttons
            // inside drop-downs.
            if (button.Keys != Keys.None)
                _shortcuts[button.Keys] = button;
            _target.Add(item);
        }

        private void AddDropDown(ToolStripDropDownItem item, List<ModelControl> children)
        {
            ToolStripItemCollection target = _target;
            // The children go into the drop-down's list as drop-down entries, and the outer target
            // is restored afterwards.
            _target = item.DropDownItems;
            _inDropDown = true;
            foreach (ModelControl child in children)
                child.Accept((IToolBarVisitor)this);
            _inDropDown = false;
            _target = target;
        }

        void IStatusBarVisitor.Visit(StatusBar bar)
        {
            StatusBarStrip.Items.Clear();
            foreach (ModelControl item in bar.Items.ToList())
                item.Accept((IStatusBarVisitor)this);
        }

        void IStatusBarVisitor.Visit(ModelLabel label)
        {
            // Spring makes the label take up the free width of the strip; the handler below copies
            // later changes.
            var item = new ToolStripStatusLabel { Spring = label.Spring, TextAlign = ContentAlignment.MiddleLeft };
            Follow(label, item);
            label.SpringChanged += (sender, e) => Ui(() => item.Spring = label.Spring);
            StatusBarStrip.Items.Add(item);
        }

        void IStatusBarVisitor.Visit(ModelProgressBar progressBar)
        {
            var item = new ToolStripProgressBar { Visible = progressBar.Visible };
            // Clamped to 0–100, the strip bar's default range, because a value outside the range
            // throws. A model value of 130 shows as 100 and -5 shows as 0.
            Action show = () => item.Value = Math.Max(0, Math.Min(100, progressBar.Value));
            show();
            progressBar.ValueChanged += (sender, e) => Ui(show);
            progressBar.VisibleChanged += (sender, e) => Ui(() => item.Visible = progressBar.Visible);
            StatusBarStrip.Items.Add(item);
        }

        void IStatusBarVisitor.Visit(Separator separator)
        {
            StatusBarStrip.Items.Add(new ToolStripSeparator());
        }

        void IWorksheetBarVisitor.Visit(WorksheetBar bar)
        {
            WorksheetStrip.Items.Clear();
            // The loop walks a copy of the buttons so that changes during the visit do not break
            // it.
            foreach (ModelButton button in bar.Buttons.ToArray())
                button.Accept((IWorksheetBarVisitor)this);
        }

        void IWorksheetBarVisitor.Visit(ModelButton button)
        {
            AddTab(WorksheetStrip, button);
        }

        void IWorksheetViewBarVisitor.Visit(ViewBar bar)
        {
            ViewStrip.Items.Clear();
            foreach (ModelControl button in bar.Buttons.ToList())
                button.Accept((IWorksheetViewBarVisitor)this);
        }

        void IWorksheetViewBarVisitor.Visit(ModelButton button)
        {
            AddTab(ViewStrip, button);
        }

        /// <summary>
        /// A tab button, checked while its model button is highlighted.
        /// </summary>
        private void AddTab(ToolStrip strip, ModelButton button)
        {
            var item = new ToolStripButton { Checked = button.Highlighted };
            Follow(button, item);
            item.Click += (sender, e) => button.Execute();
            // The tab's pressed look follows the model's highlight as it changes, not just its
            // state when the tab was built.
            button.HighlightChanged += (sender, e) => Ui(() => item.Checked = button.Highlighted);
            strip.Items.Add(item);
        }

        /// <summary>
        /// Shows a model label's text, image, state and changes on a tool strip item.
        /// </summary>
        private void Follow(ModelLabel label, ToolStripItem item)
        {
            Action show = () =>
            {
                item.Text = label.Text;
                // Text-only style drops the image; every other style uses a generated placeholder
                // icon.
                item.Image = label.DisplayStyle == ObjectModel.DisplayStyle.Text ? null : PlaceholderIcon(label.Image);
                item.DisplayStyle = label.DisplayStyle == ObjectModel.DisplayStyle.Text ? ToolStripItemDisplayStyle.Text
                    : label.DisplayStyle == ObjectModel.DisplayStyle.Image ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            };
            show();
            // The tag keeps the model label, so code holding only the strip item can reach it.
            item.Tag = label;
            item.Enabled = label.Enabled;
            item.Visible = label.Visible;
            // Every handler goes through Ui, so a change raised on any thread updates the item on
            // the window's thread.
            label.TextChanged += (sender, e) => Ui(show);
            label.ImageChanged += (sender, e) => Ui(show);
            label.DisplayStyleChanged += (sender, e) => Ui(show);
            label.EnableChanged += (sender, e) => Ui(() => item.Enabled = label.Enabled);
            label.VisibleChanged += (sender, e) => Ui(() => item.Visible = label.Visible);
        }

        /// <summary>
        /// A placeholder icon: the image's first letter (a question mark for the help menu).
        /// </summary>
        private static System.Drawing.Image PlaceholderIcon(ModelImage image)
        {
            System.Drawing.Image icon;
            // The cache means each image value's bitmap is drawn once and shared by every item
            // that shows it.
            if (Icons.TryGetValue(image, out icon))
                return icon;
            var bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
            {
                graphics.Clear(Color.Transparent);
                // The letter is the first character of the enum member's name, so a member named
                // Save gives "S"; QuestionMark gives "?" rather than "Q".
                string letter = image == ModelImage.QuestionMark ? "?" : image.ToString().Substring(0, 1);
                graphics.DrawString(letter, font, Brushes.DarkBlue, 2, 1);
            }
            Icons[image] = bitmap;
            return bitmap;
        }

        #endregion

        #region Views

        /// <summary>
        /// Selects and activates the view on the active worksheet (which rebuilds the tool bar),
        /// then shows its grid.
        /// </summary>
        private void SwitchView(Types type)
        {
            Views views = _app.Views;
            // Without a Views object nothing is switched or shown.
            if (views == null)
                return;
            // Any type other than CostRecovery selects the time-entry grid.
            ModelView view = type == Types.CostRecovery ? (ModelView)views.CostRecoveryGrid : views.TimeEntryGrid;
            // A view is selected and activated only when it changes, so repeated events for the
            // current view do not activate it again. The grid is shown either way.
            if (views.ViewSelected != view)
            {
                views.ViewSelected = view;
                view.Activate();
            }
            Ui(ShowSelectedGrid);
        }

        private void BindWorksheet(Worksheet worksheet)
        {
            if (worksheet == null)
                return;
            // Both grids are bound to the worksheet's own grid views, and the current view is then
            // applied again, so a newly active worksheet opens on the same view as the last.
            TimeGrid.Bind(worksheet.WorksheetGridViews.TimeEntryGrid);
            CostGrid.Bind(worksheet.WorksheetGridViews.CostRecoveryGrid);
            SwitchView(_app.WorksheetViewBar.CurrentView);
            ShowSelectedGrid();
            ShowMatterInfo();
            ShowChart();
            ShowDetail();
        }

        private void ShowSelectedGrid()
        {
            Views views = _app.Views;
            // The cost grid is shown only while the cost-recovery view is selected; with no views
            // the time grid is shown.
            bool costRecoveries = views != null && views.ViewSelected == views.CostRecoveryGrid;
            TimeGrid.Visible = !costRecoveries;
            CostGrid.Visible = costRecoveries;
            // Visibility is set before ShowMatterInfo runs because that method picks its source
            // from which grid is visible.
            ShowMatterInfo();
        }

        private void ShowMatterInfo()
        {
            Views views = _app.Views;
            if (views == null)
                return;
            // CostRecoveryViewMatterInfo is itself a ViewMatterInfo, so the time-entry case must
            // exclude it to avoid picking it up through OfType.
            ViewMatterInfo info = CostGrid.Visible ? views.Get<CostRecoveryViewMatterInfo>() : views.ToList().OfType<ViewMatterInfo>().FirstOrDefault(v => !(v is CostRecoveryViewMatterInfo));
            if (info == null)
                return;
            var text = new StringBuilder();
            text.AppendLine(info.Title);
            text.AppendLine("Matter No.: " + info.FileNumber);
            text.AppendLine("Client: " + info.Client);
            text.AppendLine("Phone: " + info.Phone);
            text.AppendLine("Responsible: " + info.Responsible);
            // Amounts use N2, so 1234.5 shows as "1,234.50" in a culture with comma grouping.
            text.AppendLine("Unbilled fees: " + info.UnbilledFees.ToString("N2"));
            text.AppendLine("Unbilled disbursements: " + info.UnbilledDisbursements.ToString("N2"));
            text.AppendLine("Billed fees: " + info.BilledFees.ToString("N2"));
            text.AppendLine("Cleared trust: " + info.ClearedTrust.ToString("N2"));
            text.AppendLine("Estimated fees: " + info.EstimatedFees.ToString("N2") + (info.IsApproachingCompletion ? " (approaching)" : string.Empty));
            text.AppendLine("Estimated balance: " + info.EstimatedBalance.ToString("N2"));
            text.AppendLine("Estimated disbursements: " + info.EstimatedDisbursements.ToString("N2"));
            text.AppendLine("Debtor balance: " + info.DebtorBalance.ToString("N2"));
            text.AppendLine("Recent activity:");
            // A null list gives the heading with no lines under it, and the loop walks a copy of
            // the list.
            foreach (RecentActivity activity in (info.RecentActivities ?? new List<RecentActivity>()).ToList())
                text.AppendLine(activity.DateTimeStart.ToString("dd-MM-yyyy") + " " + activity.StaffInitials + " " + activity.Description + " " + activity.AmountWithPrefix);
            MatterInfo.Text = text.ToString();
        }

        private void ShowChart()
        {
            ViewPerformanceChart chart = _app.Views == null ? null : _app.Views.Get<ViewPerformanceChart>();
            // Without a chart view or a staff member, the text shown before stays.
            if (chart == null || chart.Staff == null)
                return;
            // Percentages are rounded to whole numbers, so 87.6 shows as "88%".
            Chart.Text = chart.Title + Environment.NewLine
                + "Today: " + chart.DayPercent.ToString("0") + "%" + Environment.NewLine
                + "This week: " + chart.WeekPercent.ToString("0") + "%" + Environment.NewLine
                + "This month: " + chart.MonthPercent.ToString("0") + "%";
        }

        private void ShowDetail()
        {
            ViewPerformanceDetail detail = _app.Views == null ? null : _app.Views.Get<ViewPerformanceDetail>();
            if (detail == null || detail.Staff == null)
                return;
            // Times and values show two decimals, so billable time of 6.5 against a budget of 7
            // shows as "6.50 of 7.00".
            Detail.Text = detail.Description + Environment.NewLine
                + "Billable time: " + detail.BillableTime.ToString("0.00") + " of " + detail.BudgetBillableTime.ToString("0.00") + Environment.NewLine
                + "Billable value: " + detail.BillableValue.ToString("0.00") + " of " + detail.BudgetBillableValue.ToString("0.00") + Environment.NewLine
                + "Non-billable time: " + detail.NonBillableTime.ToString("0.00") + " of " + detail.BudgetNonBillableTime.ToString("0.00") + Environment.NewLine
                + "Firm time: " + detail.FirmTime.ToString("0.00");
        }

        #endregion
    }
}

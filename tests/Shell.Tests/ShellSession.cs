using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
    [CollectionDefinition("Application")]
    public class ApplicationCollection : ICollectionFixture<ShellSession>
    {
    }

    /// <summary>
    /// The program as Program starts it, once per test process (the object model is one per
    /// process): the server replacement, then Program.Run on a UI thread, logged on through the
    /// startup form with the seed's staff member.
    /// </summary>
    public sealed class ShellSession : IDisposable
    {
        public readonly TestEnvironment Environment = TestEnvironment.Start("shell");

        public ShellSession()
        {
            try
            {
                var ui = new Thread(() => Program.Run(new string[0])) { IsBackground = true, Name = "UI" };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                LogOn(Environment.UserName, Environment.Password);
                Ui.WaitFor(() => App.Instance.FirstSynchronisationCompleted, "the first synchronisation", 60);
            }
            catch
            {
                Environment.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Answers the startup form's panels as a user does, until the main window shows.
        /// </summary>
        public static void LogOn(string userName, string password)
        {
            Ui.Until(() => Program.StartupWindow != null && Program.StartupWindow.IsHandleCreated, "the startup form");
            StartupForm startup = Program.StartupWindow;
            while (true)
            {
                string panel = null;
                Ui.Until(() => Program.MainWindow.Visible || !string.IsNullOrEmpty(panel = On(startup, () => startup.PanelName)), "a startup panel or the main window", 60);
                if (Program.MainWindow.Visible)
                    return;
                On(startup, () =>
                {
                    if (panel == "message" || panel == "firm")
                        throw new InvalidOperationException("Start-up stopped at the " + panel + " panel: " + (panel == "message" ? Ui.Find<System.Windows.Forms.Label>(startup, "messageText").Text : "no accounting prefs or server"));
                    if (panel == "logIn")
                    {
                        Ui.Find<TextBox>(startup, "userName").Text = userName;
                        Ui.Find<TextBox>(startup, "password").Text = password;
                    }
                    Ui.Find<System.Windows.Forms.Button>(startup, "okButton").PerformClick();
                    return true;
                });
                Ui.Until(() => Program.MainWindow.Visible || On(startup, () => startup.PanelName) != panel, "the panel to close");
            }
        }

        internal static T On<T>(System.Windows.Forms.Control control, Func<T> read)
        {
            return (T)control.Invoke(read);
        }

        public void Dispose()
        {
            Environment.Dispose();
        }
    }

    /// <summary>
    /// Reaches the running program's window from a test thread, as a user would.
    /// </summary>
    public static class Ui
    {
        public static MainForm Main
        {
            get { return Program.MainWindow; }
        }

        /// <summary>
        /// Reads or does something on the window's thread and waits for it.
        /// </summary>
        public static T Get<T>(Func<T> read)
        {
            return (T)Main.Invoke(read);
        }

        public static void Run(Action action)
        {
            Main.Invoke(action);
        }

        /// <summary>
        /// Does something on the window's thread without waiting (it may open a dialog).
        /// </summary>
        public static void Do(Action action)
        {
            Main.BeginInvoke(action);
        }

        /// <summary>
        /// Waits until the condition, read on the window's thread, holds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            Until(() => Get(condition), what, seconds);
        }

        /// <summary>
        /// Waits until the condition, read on the test thread, holds.
        /// </summary>
        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (Exception) when (DateTime.Now < end)
                {
                }
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for " + what + "; windows open: " + string.Join(", ", OpenForms().Select(f => "'" + f.Text + "'")));
                Thread.Sleep(100);
            }
        }

        public static T Find<T>(System.Windows.Forms.Control parent, string name) where T : System.Windows.Forms.Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// A tool bar item by its text, also inside split and drop-down buttons.
        /// </summary>
        public static ToolStripItem ToolItem(string text)
        {
            return Get(() => All(Main.ToolBarStrip.Items).FirstOrDefault(i => i.Text == text));
        }

        /// <summary>
        /// A menu item by the captions on its path, e.g. "Edit", "Copy".
        /// </summary>
        public static ToolStripMenuItem MenuItem(params string[] path)
        {
            return Get(() =>
            {
                ToolStripItemCollection items = Main.MenuBarStrip.Items;
                ToolStripMenuItem item = null;
                foreach (string text in path)
                {
                    item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                    items = item.DropDownItems;
                }
                return item;
            });
        }

        private static IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                var dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                    foreach (ToolStripItem child in All(dropDown.DropDownItems))
                        yield return child;
            }
        }

        /// <summary>
        /// Clicks a tool bar or menu item (the button part of a split button) without waiting.
        /// </summary>
        public static void Click(ToolStripItem item)
        {
            Assert.NotNull(item);
            Do(() =>
            {
                var split = item as ToolStripSplitButton;
                if (split != null)
                    split.PerformButtonClick();
                else
                    item.PerformClick();
            });
        }

        /// <summary>
        /// Waits for the message box with the title, presses one of its buttons and gives its text.
        /// </summary>
        public static string Answer(string title, string button, int seconds = 30)
        {
            Form box = null;
            Until(() => (box = OpenForms().FirstOrDefault(f => f.Text == title)) != null, "the message box " + title, seconds);
            var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((Action)(() => box.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text.Replace("&", string.Empty) == button).PerformClick()));
            return text;
        }

        public static List<Form> OpenForms()
        {
            return Get(() => System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList());
        }

        /// <summary>
        /// Moves to a cell as a click does (leaving the row saves it).
        /// </summary>
        public static void Select(RowGrid grid, IRow row, string columnKey)
        {
            Run(() =>
            {
                grid.Focus();
                grid.CurrentCell = grid[columnKey, grid.ModelRows.IndexOf(row)];
            });
        }

        /// <summary>
        /// Types the text into a cell's editor and commits it, as a user does.
        /// </summary>
        public static void Type(RowGrid grid, IRow row, string columnKey, string text)
        {
            Select(grid, row, columnKey);
            Run(() =>
            {
                grid.BeginEdit(true);
                grid.EditingControl.Text = text;
                grid.EndEdit();
            });
        }

        public static IRow ActiveRow(RowGrid grid)
        {
            return Get(() => grid.CurrentCell == null ? null : grid.RowAt(grid.CurrentCell.RowIndex));
        }
    }
}

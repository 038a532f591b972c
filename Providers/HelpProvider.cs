/*
 * Provides the About, shortcut list and help actions, showing the first two as information
 * messages through ShellNotificationProvider. The shortcut list walks the menu bar and then the
 * tool bar recursively. It writes one tab-separated line for each button that has a key assigned.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// About box, the list of shortcut keys the tool bar and menus carry, and the wiki help.
    /// </summary>
    public class HelpProvider : ObjectModel.HelpProvider
    {
        public override void ShowAbout()
        {
            // Name and version come from the Windows Forms Application, which reads them from the
            // executable's assembly attributes.
            string text = string.Format("{0}\nVersion {1}", System.Windows.Forms.Application.ProductName,
                                        System.Windows.Forms.Application.ProductVersion);
            ObjectModel.Application.Instance.ShellNotificationProvider.GiveInformation(text, "About");
        }

        public override void ShowShortcuts()
        {
            var lines = new StringBuilder();
            ObjectModel.Application app = ObjectModel.Application.Instance;
            foreach (ObjectModel.Control control in app.MenuBar.Items)
                AddShortcuts(control, lines);
            // Menu bar lines come first, then tool bar lines. A command present on both is listed
            // twice.
            foreach (ObjectModel.Control control in app.ToolBar.Items)
                AddShortcuts(control, lines);
            app.ShellNotificationProvider.GiveInformation(lines.ToString(), "Shortcut Keys");
        }

        public override void ShowHelp()
        {
            ObjectModel.Application.Instance.OpenWikiHelpLink();
        }

        private static void AddShortcuts(ObjectModel.Control control, StringBuilder lines)
        {
            var button = control as ObjectModel.Button;
            if (button != null && button.Keys != Keys.None)
                lines.AppendFormat("{0}\t{1}\n", button.Text, new KeysConverter().ConvertToString(button.Keys));

            // The walk only goes into menu items, split buttons and drop-down buttons. Any other
            // control ends that branch.
            List<ObjectModel.Control> items = control is ObjectModel.MenuItem ? ((ObjectModel.MenuItem)control).Items
                : control is SplitButton ? ((SplitButton)control).Items
                : control is DropDownButton ? ((DropDownButton)control).Items : null;
            if (items != null)
                foreach (ObjectModel.Control item in items)
                    AddShortcuts(item, lines);
        }
    }
}

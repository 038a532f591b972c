/*
 * Builds the application's menu model once the user is authenticated: the constructor only
 * subscribes to the log-on manager. When authentication fires, the handler creates the File, Edit,
 * View, Tools and Help menus plus a right-aligned support menu. Each item is bound to an action on
 * the application or its providers. The handler also keeps the Hide Sheet item's enabled state
 * tied to the active worksheet.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System;
    using Leap.Timesheet.Common;

    public class MenuBar
    {
        readonly Application _application;
        /// <summary>
        /// Set only after every menu has been added to Items; the WorksheetActivated handler
        /// ignores activations until then.
        /// </summary>
        bool _initialised;
        public Controls Items { get { return _controls; } }
        readonly Controls _controls = new Controls();

        public MenuBar(Application application)
        {
            _application = application;
            _application.LogOnManager.Authenticated += OnAuthenticated;
        }

        void OnAuthenticated(object sender, EventArgs args)
        {
            // Sets the startup progress bar to 67 before the menus are built.
            _application.StartupUI.UpdateProgressBar(67, "Loading Time Entries...");            
            var fileMenu = new MenuItem("File", null);
            fileMenu.Items.Add(new MenuItem("New Sheet", _application.NewWorksheet));
            var hideSheetMenuItem = new MenuItem("Hide Sheet", _application.CloseWorksheet);
            // The starting state is read from the worksheet active at build time, so a worksheet
            // must already be active when authentication fires.
            hideSheetMenuItem.Enabled = _application.Worksheets.ActiveWorksheet.AllowClose;
            // The closure captures hideSheetMenuItem, so later activations set its Enabled from
            // the newly active worksheet's AllowClose, once _initialised is set.
            _application.Worksheets.WorksheetActivated +=
                delegate(object s, DataEventArgs<Worksheet> e)
                    {if (_initialised) {
                            hideSheetMenuItem.Enabled = e.Data.AllowClose;
                        }};
            fileMenu.Items.Add(hideSheetMenuItem);
            fileMenu.Items.Add(new Separator());
            fileMenu.Items.Add(new MenuItem("Print", Image.Printer, _application.Print));
            fileMenu.Items.Add(new Separator());
            fileMenu.Items.Add(new MenuItem("Exit", _application.Quit));

            var editMenu = new MenuItem("Edit", null);
            editMenu.Items.Add(new MenuItem("Undo", _application.Undo));
            editMenu.Items.Add(new Separator());
            editMenu.Items.Add(new MenuItem("Cut", _application.Cut));
            editMenu.Items.Add(new MenuItem("Copy", _application.Copy));
            editMenu.Items.Add(new MenuItem("Paste", _application.Paste));
            editMenu.Items.Add(new Separator());
            editMenu.Items.Add(new MenuItem("Select All", _application.SelectAllText));

            var viewMenu = new MenuItem("View", null);
            viewMenu.Items.Add(new MenuItem("Format Columns", _application.OptionsProvider.EditColumns));

            var settingsMenu = new MenuItem("Tools", null);
            settingsMenu.Items.Add(new MenuItem("AutoText...", _application.OptionsProvider.EditAutoText));
            settingsMenu.Items.Add(new MenuItem("Synchronise", _application.Synchronize));
            settingsMenu.Items.Add(new Separator());
            var optionsMenuItem = new MenuItem("Options", _application.OptionsProvider.EditUserPreferences);
            settingsMenu.Items.Add(optionsMenuItem);

            var helpMenu = new MenuItem("Help", null);
            helpMenu.Items.Add(new MenuItem("About LEAP Timesheet...", _application.HelpProvider.ShowAbout));

            // An icon-only item with empty text and the question-mark image. Its right alignment
            // lets the menu show it apart from the left-aligned menus.
            var support = new MenuItem(string.Empty, Image.QuestionMark, null, System.Windows.Forms.ToolStripItemAlignment.Right);
            support.Items.Add(new MenuItem("Wiki Help...", _application.OpenWikiHelpLink));
            support.Items.Add(new MenuItem("Log a Support Call Online...", _application.OpenLogSupportCall));
            
            // Menus are added in display order; support goes last.
            Items.Add(fileMenu);
            Items.Add(editMenu);
            Items.Add(viewMenu);
            Items.Add(settingsMenu);
            Items.Add(helpMenu);
            Items.Add(support);
            _initialised = true;
        }
    }
}

/*
 * A tool bar model that rebuilds its item list to match the active view. After authentication, and
 * each time a ViewGrid is activated, it shows the time entry buttons. When a CostRecoveryGridView
 * is activated, it shows the cost recovery buttons. Activating any other view type leaves the
 * current buttons in place.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class ToolBar
    {
        public ToolBar(Application application)
        {
            _application = application;
            _application.LogOnManager.Authenticated += OnAuthenticated;
            // The worksheet's ViewActivated event passes the newly active view, which decides
            // which button set is built.
            _application.Worksheets.ViewActivated += ActiveWorkSheet_ViewActivated;
        }

        public Controls Items
        {
            get
            {
                return _menuItems;
            }
        }

        void ActiveWorkSheet_ViewActivated(Object sender, DataEventArgs<View> e)
        {
            // ViewGrid is tested first. Only when that test fails is the view checked for
            // CostRecoveryGridView.
            if(e.Data is ViewGrid)
            {
                AddGridButtons();
            }
            else if(e.Data is CostRecoveryGridView)
            {
                AddCostRecoveryGridButtons();
            }
        }

        void OnAuthenticated(Object sender, EventArgs e)
        {
            AddGridButtons();
           
        }

        void AddGridButtons()
        {
            // This runs after authentication and again on every grid view activation. Progress
            // reporting is skipped whenever StartupUI is null.
            if(_application.StartupUI != null)
            {
                _application.StartupUI.UpdateProgressBar(67, "Loading Tool Bar...");
            }

            // The list is cleared first, so repeated activations replace the buttons instead of
            // stacking duplicates.
            Items.Clear();

            // The order of the Add calls is the order of the items: the new entry button, print
            // and delete, the date filter, the timer, then the document and accounting buttons,
            // with separators between groups.
            Items.Add(new NewTimeEntryButton(_application));

            Items.Add(new Separator());

            Items.Add(new PrintButton(_application));
            Items.Add(new DeleteButton(_application));

            Items.Add(new Separator());
            Items.Add(new DateFilterButton(_application));
            Items.Add(new Separator());

            Items.Add(new TimerButton(_application));
            
            Items.Add(new Separator());
            Items.Add(new LeapDocButton(_application));
            
            Items.Add(new Separator());
            Items.Add(new LeapAccountingButton(_application));
        }

        void AddCostRecoveryGridButtons()
        {
            // The cost recovery set has no timer button. Print calls PrintSilentCostRecovery, and
            // delete calls DeleteCostRecovery.
            Items.Clear();

            Items.Add(new NewCostRecoveryButton(_application));

            Items.Add(new Separator());

            Items.Add(new PrintButton(_application, "Print", new Action(() => _application.PrintSilentCostRecovery())));
            Items.Add(new DeleteButton("Delete", Image.Cross, _application.DeleteCostRecovery));

            Items.Add(new Separator());
            // The date filter caption is read from DateFilter.Description at the moment the
            // buttons are built, and the button is given a null action.
            Items.Add(new DateFilterButton(_application, _application.DateFilter.Description, (Action)null));

            Items.Add(new Separator());
            Items.Add(new LeapDocButton(_application));

            Items.Add(new Separator());
            Items.Add(new LeapAccountingButton(_application));
        }

        readonly Controls _menuItems = new Controls();
        readonly Application _application;
    }
}

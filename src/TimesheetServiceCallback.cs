/*
 * Handles requests that arrive through the local timesheet service. Each XML request is
 * deserialized into an action, and its record type decides whether a new time entry or a new cost
 * recovery row is created in the worksheet. TimeSheetWCFService.Start installs an instance of this
 * class as IServiceCallback.CallbackHandler. For each request the handler switches the view, adds
 * a default row, attaches the matter found by file number and selects the row.
 */
#region NameSpace

using Leap.Timesheet.Common;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    internal sealed class TimesheetServiceCallback : IServiceCallback
    {
        #region Fields

        private readonly Application _application;
        #endregion //Fields

        #region Constructor

        public TimesheetServiceCallback(Application application)
        {
            _application = application;
        }
        #endregion //Constructor

        #region Overriden Method

        /// <summary>
        /// Returns quietly when the XML yields no action or no PerformAction. A record type that
        /// matches neither enum name is ignored. Any exception, including malformed XML, is caught
        /// and logged, so nothing is thrown back to the service that invoked the callback.
        /// </summary>
        public override void Callback(string request)
        {
            try
            {
                LaRequestAction action = XmlHelper.Deserialize<LaRequestAction>(request);
                if (action == null || action.PerformAction == null)
                {
                    return;
                }
                if (action.PerformAction.RecordType.Equals(Types.TimeEntry.ToString()))
                {
                    AddNewTimeEntry(action.PerformAction);
                }
                else if (action.PerformAction.RecordType.Equals(Types.CostRecovery.ToString()))
                {
                    AddNewCostRecovery(action.PerformAction);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("Error occured in TimesheetServiceCallback.Callback()", ex);
            }
        }

        #endregion //Overriden Methods

        #region Private Methods

        private void AddNewCostRecovery(LaPerformAction action)
        {
            // A cost recovery request is refused while the server settings disable the feature, so
            // no view change happens and no row is created.
            if (!_application.ServerSettings.CostRecoveryEnabled)
            {
                LogHelper.LogError("TimesheetServiceCallback was sent a Cost Recovery request, but Cost Recovery support is disabled");
                return;
            }
            // The view is switched before the row is added. When AddCostRecoveryRow returns null
            // the request ends without selecting anything.
            _application.WorksheetViewBar.ChangeToCostRecoveryView();
            IRow costRecovery = _application.AddCostRecoveryRow(AddRowMethod.Default);
            if (costRecovery == null) 
                return;
            CostRecovery cr = costRecovery as CostRecovery;
            // An unknown file number leaves the new row without a matter, but the row is still
            // selected.
            Matter matter = _application.Matters.GetByFileNumber(action.MatterFileNumber);
            if (matter != null)
            {
                cr.Matter = matter;
            }
            _application.SelectCostRecovery(costRecovery);
        }

        private void AddNewTimeEntry(LaPerformAction action)
        {
            // Same steps as the cost recovery path, but there is no settings check: time entries
            // are always accepted.
            _application.WorksheetViewBar.ChangeToTimeEntryView();
            IRow timeEntry = _application.AddTimeEntry(AddRowMethod.Default);
            if (timeEntry == null) 
                return;
            TimeEntry te = timeEntry as TimeEntry;
            Matter matter = _application.Matters.GetByFileNumber(action.MatterFileNumber);
            if (matter != null)
            {
                te.Matter = matter;
            }
            _application.SelectTimeEntry(timeEntry);
        }
        #endregion //Private Methods
    }
}

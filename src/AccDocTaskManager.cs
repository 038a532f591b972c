/*
 * Creates one AccDocTask per request after checking that the application has a usable matter or
 * staff selection. Each task whose start succeeded is kept in a list. A task takes itself out
 * through Remove when its worker ends, and Abort asks every listed task to stop its worker. When
 * the selection check fails, a warning is shown and no task is created.
 */
using System.Collections.Generic;
using Leap.Timesheet.Common;
using System;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class AccDocTaskManager
    {
        private readonly Application _application;
        /// <summary>
        /// Tasks whose worker has started and that have not yet been passed to Remove.
        /// </summary>
        private readonly List<AccDocTask> _tasks = new List<AccDocTask>();

        internal AccDocTaskManager(Application application)
        {
            _application = application;
        }

        public void OpenMatterInLeapAccounting(string processName)
        {
            // The cost recovery grid test runs first. The time entry grid's active matter is used
            // only when that test fails, and a warning is shown when neither test finds a selected
            // grid whose matter has a positive ExternalId.
            if (_application.CostRecoveryGridView.IsSelected &&
               _application.Matters.CostRecoveryActiveMatter.ExternalId > 0)
            {
                AccDocTask task = new AccDocTask(_application, this, processName);
                if (task.OpenMatterInLeapAccounting(_application.Matters.CostRecoveryActiveMatter.ExternalId))
                {
                    _tasks.Add(task);
                }
            }
            else if (_application.ViewGrid.IsSelected &&
                _application.Matters.ActiveMatter.ExternalId > 0)
            {
                AccDocTask task = new AccDocTask(_application, this, processName);
                if (task.OpenMatterInLeapAccounting(_application.Matters.ActiveMatter.ExternalId))
                {
                    _tasks.Add(task);
                }
            }
            else
                _application.GiveWarning("No matter has been selected. Please select a matter.", "Invalid Data (LEAP Accounting)");
        }

        public void OpenTimeAndFeesAnalysisInLeapAccounting(string processName)
        {
            // Needs both a staff object on the active worksheet and a positive ExternalId. A null
            // staff goes to the warning.
            if (_application.Worksheets.ActiveWorksheet.Staff != null && 
                _application.Worksheets.ActiveWorksheet.Staff.ExternalId > 0)
            {
                AccDocTask task = new AccDocTask(_application, this, processName);
                if (task.OpenTimeAndFeeAnalysisInLeapAccounting(_application.Worksheets.ActiveWorksheet.Staff.ExternalId))
                {
                    _tasks.Add(task);
                }
            }
            else
                _application.GiveWarning("No staff has been selected. Please switch to a staff worksheet", "Invalid Data (LEAP Accounting)");
        }

        public void OpenMatterInLeapDocs(string processName)
        {
            // Checks LeapDocumentsId here; the task reads the same id again from the active matter
            // itself.
            if (_application.Matters.ActiveMatter.LeapDocumentsId > 0)
            {
                AccDocTask task = new AccDocTask(_application, this, processName);
                if (task.OpenMatterInLeapDocs())
                {
                    _tasks.Add(task);
                }
            }
            else
                _application.GiveWarning("No matter has been selected. Please select a matter.", "Invalid Data (LEAP Documents)");
        }

        /// <summary>
        /// A task that is not in the list, such as one whose start failed, is ignored.
        /// </summary>
        public void Remove(AccDocTask task)
        {
            try
            {
                if (_tasks != null && _tasks.Contains(task))
                {
                    _tasks.Remove(task);

                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(@"AccDocTaskManager:Remove - Failed to remove task", ex);
            }
        }

        public void Abort()
        {
            if (_tasks == null) return;
            // Only calls each task's Abort. Entries leave the list only through Remove.
            foreach (AccDocTask obj in _tasks)
            {
                obj.Abort();
            }
        }
    }
}

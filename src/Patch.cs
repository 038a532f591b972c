/*
 * Brings a local install up to date with the running build. Once the server settings have loaded,
 * it reads the version number stored at the last open and the current product version. RunPatch
 * then applies each database schema script whose threshold is above the stored version, backing up
 * the database before each one. It also deletes column settings files older than 2.0.56 and
 * records the current version. RunPatch depends on the Loaded event having fired first; otherwise
 * it finds no stored version and does nothing.
 */
using System;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Common;
using System.Windows.Forms;
using Leap.Timesheet.Client.Data;
using System.ServiceModel;

namespace Leap.Timesheet.ObjectModel
{
    public class Patch
    {
        /// <summary>
        /// Set to false only while a database fix is running, and back to true after each fix
        /// completes. If a fix throws, the exception leaves RunPatch with this still false.
        /// </summary>
        public bool IsPatch { get; set; }
        private Version _lastOpenVersion;
        private Version _currentOpenVersion;
        private readonly Application _application;

        /// <summary>
        /// These thresholds are compared as System.Version values, component by component, so
        /// 2.0.56 counts as lower than 2.0.113.
        /// </summary>
        private readonly Version Version1357 = new Version("1.3.57");
        private readonly Version Version2056 = new Version("2.0.56");
        private readonly Version Version20113 = new Version("2.0.113");
        private readonly Version Version20118 = new Version("2.0.118");

        public Patch(Application application)
        {
            _application = application;
            // Both version fields are filled only when this event fires, so a RunPatch call before
            // then finds no stored version and returns.
            _application.ServerSettings.Loaded += this.OnServerSettingsLoaded;
            IsPatch = true;
        }

        private void OnServerSettingsLoaded(object sender, EventArgs e)
        {
            Initialise();
        }

        private void Initialise()
        {
            // An empty or missing stored number leaves _lastOpenVersion null, which makes RunPatch
            // skip everything, including recording the current version.
            if (!string.IsNullOrEmpty(_application.ServerSettings.LastOpenedVersionNumber))
            {
                _lastOpenVersion = new Version(_application.ServerSettings.LastOpenedVersionNumber);
            }
            _currentOpenVersion = new Version(System.Windows.Forms.Application.ProductVersion);
        }

        public void RunPatch()
        {
            // Each check below is independent, so one stored version can trigger several fixes in
            // order. For example, 2.0.100 skips fix 1357 but runs 20113 and then 20118, each with
            // its own backup.
            if (_lastOpenVersion == null)
                return;

            if (_lastOpenVersion < Version1357)
            {
                IsPatch = false;
                BackupDatabase();
                LogHelper.LogInfo("Patch.RunPatch()... running Database Fix 1357...");
                RunDatabaseFix1357(GetResourceName("1357"));
                LogHelper.LogInfo("Patch.RunPatch()... Database Fix 1357 ran successfully ...");
                IsPatch = true;
            }

            if (_lastOpenVersion < Version20113)
            {
                IsPatch = false;
                BackupDatabase();
                LogHelper.LogInfo("Patch.RunPatch()... running Database Fix 20113...");
                ExecuteResourceCommands(GetResourceName("20113"));
                LogHelper.LogInfo("Patch.RunPatch()... Database Fix 20113 ran successfully ...");
                IsPatch = true;
            }
            if (_lastOpenVersion < Version20118)
            {
                IsPatch = false;
                BackupDatabase();
                LogHelper.LogInfo("Patch.RunPatch()... running Database Fix 20118...");
                ExecuteResourceCommands(GetResourceName("20118"));
                LogHelper.LogInfo("Patch.RunPatch()... Database Fix 20118 ran successfully ...");
                IsPatch = true;
            }

            // Column settings files carry their own version, separate from the database, and any
            // older than 2.0.56 are deleted.
            Version worksheetColumnsVersion = _application.ConfigurationProvider.GetColoumnsVersion(
                _application.ConfigurationProvider.ColumnSettingsPath);
            Version costRecoveryColumnsVersion = _application.ConfigurationProvider.GetColoumnsVersion(
                _application.ConfigurationProvider.CostRecoveryColumnSettingsPath);

            if (worksheetColumnsVersion < Version2056)
            {
                _application.ConfigurationProvider.DeleteColumnsFile(_application.ConfigurationProvider.ColumnSettingsPath);
            }

            if (costRecoveryColumnsVersion < Version2056)
            {
                _application.ConfigurationProvider.DeleteColumnsFile(_application.ConfigurationProvider.CostRecoveryColumnSettingsPath);
            }

            // This is reached only after every applicable fix has run without throwing. An
            // exception in any fix leaves the stored number unchanged, so the same fixes apply
            // again on a later run.
            _application.ServerSettings.LastOpenedVersionNumber = _currentOpenVersion.ToString();
        }

        private void BackupDatabase()
        {
            LogHelper.LogInfo("Patch.RunPatch()... backing up DB now...");
            _application.DataProvider.BackupDatabase();
            LogHelper.LogInfo("Patch.RunPatch()... DB is backed up successfully...");
        }

        public string GetResourceName(string ver)
        {
            // For example, "1357" gives "_1357_ChangeDatabaseSchema", the resource name passed to
            // GetSqlCommands.
            return "_" + ver + "_ChangeDatabaseSchema";
        }

        /// <summary>
        /// Besides running the script, this sets the task and payment method sync numbers to -1. It
        /// also sets the cost recovery sequence numbers of every worksheet staff member to -1.
        /// </summary>
        private void RunDatabaseFix1357(string resourceName)
        {
            ExecuteResourceCommands(resourceName);
            _application.ServerSettings.SyncNumbers.TaskSyncNumber = -1;
            _application.ServerSettings.SyncNumbers.PaymentMethodSyncNumber = -1;
            ClearCostRecoverySyncNumbers();
        }

        private void ExecuteResourceCommands(string resourceName)
        {
            // The data provider turns the named resource into an array of SQL commands, which is
            // then passed whole to ExecuteSqlCommands.
            string[] commands = _application.DataProvider.GetSqlCommands(resourceName);
            _application.DataProvider.ExecuteSqlCommands(commands);
        }

        private void ClearCostRecoverySyncNumbers()
        {
            foreach (Staff staff in _application.Worksheets.WorksheetStaffMembers)
            {
                var syncNum = _application.ServerSettings.GetTimesheetSyncNumber(staff.Id);
                syncNum.CostRecoveriesInvoiceSequenceNumber = -1;
                syncNum.CostRecoveriesSequenceNumber = -1;
            }
        }
    }
}

/*
 * Decides whether the local SQL Server Compact timesheet data file must be regenerated, and if so,
 * sends every unsynchronised time entry and cost recovery to the server before clearing and
 * reinitialising the local database. ToProcessLegacyDatabase returns true in three cases: the
 * stored tune-up version is below 2.0.79, an outdated database has fewer than 28 TimeEntry
 * columns, or the file cannot be opened in this engine's format. ProcessLegacyDatabase then logs
 * on, works from a GUID-named copy of the data file and loads the Matter, Task and Staff tables
 * into fields. It translates ids per entry through lookups on the copy, and clears the local
 * database only when every entry was accepted. The staff rows read beforehand are written back
 * into the new database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

namespace Leap.Timesheet.ObjectModel
{
    internal sealed class UpgradeManager
    {
        /// <summary>
        /// Result of GetDatabaseVersion, derived from the 32-bit value 16 bytes into the data file;
        /// any other value is Unknown.
        /// </summary>
        private enum SSCEVersion
        {
            Unknown = 0x00,
            v3_1 = 0x01,
            v3_5 = 0x02
        }

        /// <summary>
        /// Checked only when the stored tune-up version is older than the running product. A
        /// TimeEntry table with fewer columns than this marks the schema as out of date.
        /// </summary>
        private const int _expectedNoOfColumnsInDatabase = 28;
        private const string _columnsCheckSQL = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TimeEntry'";

        private readonly string _connectionString =  "Data Source=" + GeneralUtilities.ApplicationDataDirectory + "\\LEAP_Timesheet.sdf;";
        private readonly string _dataFile = GeneralUtilities.ApplicationDataDirectory + "\\LEAP_Timesheet.sdf";
        /// <summary>
        /// A row is unsynchronised when it has no server id (ExternalId = 0) or has local changes
        /// newer than the server copy. For example, Version 5 with VersionOnServer 3 is selected,
        /// while Version 3 with VersionOnServer 3 and a nonzero ExternalId is not.
        /// </summary>
        private readonly string _unSynchronisedTimeEntriesQuery = "SELECT * FROM TimeEntry WHERE ExternalId = 0 OR Version > VersionOnServer";
        private readonly string _unSynchronisedCostRecoveriesQuery = "SELECT * FROM CostRecovery WHERE ExternalId = 0 OR Version > VersionOnServer";
        /// <summary>
        /// Any database whose last tune-up version is below this is regenerated, whatever its
        /// column count.
        /// </summary>
        private readonly Version _minimumVersion = new Version("2.0.79");

        /// <summary>
        /// Filled from the temporary copy by ProcessLegacyDatabase before the local database is
        /// cleared. Only _staffTable is written back afterwards, through SaveStaffToFile.
        /// </summary>
        private DataTable _matterTable;
        private DataTable _taskTable;
        private DataTable _staffTable;

        private readonly Application _application;

        internal UpgradeManager(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Returns false when the data file does not exist. Reading this property has a side
        /// effect: a stored tune-up version of 0.0.0 is replaced with the current product version
        /// and the settings are saved.
        /// </summary>
        public bool ToProcessLegacyDatabase
        {
            get
            {
                bool toProcess = false;

                bool isDataFileExist = System.IO.File.Exists(_dataFile);

                if (!isDataFileExist) return toProcess;

                #region If the tune up number is 0.0.0, it means an upgrade and need to be checked
                
                SqlCeConnection sqlConnection = null;

                try
                {
                    sqlConnection = new SqlCeConnection(_connectionString);
                    // A file whose format this engine cannot open raises
                    // SqlCeInvalidDatabaseFormatException, which is caught below and counts as
                    // needing regeneration.
                    sqlConnection.Open();

                    if (_application.ServerSettings != null)
                    {
                        //get the tune up number in the database
                        var versionOnDatabase = _application.ServerSettings.LastTuneUpVersion;
                        string productVersion = System.Windows.Forms.Application.ProductVersion;
                        // Version compares component by component. For example, 2.0.9 is below
                        // 2.0.79 because 9 < 79, so it sets toProcess. A stored value that does
                        // not parse throws, and the general catch leaves the result false.
                        var versionOnDatabaseTest = new Version(versionOnDatabase);
                        var assemblyVersion = new Version(productVersion);

                        if (versionOnDatabaseTest < _minimumVersion)
                        {
                            toProcess = true;
                            LogHelper.LogInfo("Timesheet database is regenerated as last tune up version is before the minimum version required.");
                        }

                        // This check is independent of the minimum-version check above, so either
                        // one can set the result. It runs only for a database older than the
                        // running product.
                        if (versionOnDatabaseTest < assemblyVersion)
                        {
                            const string sQuery = _columnsCheckSQL;
                            SqlCeCommand sqlCommand = new SqlCeCommand(sQuery, sqlConnection);
                            SqlCeDataReader dr = sqlCommand.ExecuteReader();

                            if (dr.Read())
                            {
                                // Example: a TimeEntry table with 26 columns is below 28 and
                                // triggers regeneration; 28 or more does not.
                                int noOfColumns = Convert.ToInt32(dr.GetValue(0));
                                if (noOfColumns < _expectedNoOfColumnsInDatabase)
                                {
                                    toProcess = true;
                                    LogHelper.LogInfo("Timesheet database is regenerated as different number of columns in the data file is detected.");
                                }
                            }
                        }
                        
                        // Because 0.0.0 is also below the minimum version, this case returns true
                        // as well as recording the current version.
                        if (versionOnDatabase == "0.0.0")
                        {
                            //if the tune up number is 0.0.0, means this is a fresh install. Update the latest tune up version into the database.  
                            _application.ServerSettings.LastTuneUpVersion = System.Windows.Forms.Application.ProductVersion;
                            _application.ConfigurationProvider.SaveServerSettings(_application.ServerSettings);
                        }
                    }
                    else
                    {
                        LogHelper.LogError("Unable to add and detect tune up version to the server setting");
                    }
                }
                catch(SqlCeInvalidDatabaseFormatException)
                {
                    toProcess = true;
                    LogHelper.LogInfo("Timesheet database is regenerated as different data file version is detected.");
                }
                catch
                {
                }
                finally
                {
                    try
                    {
                        // Errors from Close are ignored, including the case where no connection
                        // object was created.
                        sqlConnection.Close();
                    }
                    catch
                    {
                    }
                }
                

                #endregion

                return toProcess;
            }
        }

        /// <summary>
        /// Order matters: data is read from a copy and pushed to the server before anything local
        /// is cleared. The clear, the settings reset and the reinitialisation are skipped entirely
        /// if any entry could not be sent.
        /// </summary>
        public void ProcessLegacyDatabase()
        {
            #region Log on

            try
            {
                // Only LicenseException is handled here. It warns and calls Quit, while any other
                // logon error leaves this method because it is outside the later try.
                _application.LaDataProvider.LogOn(Environment.UserName, string.Empty, Environment.MachineName);
            }
            catch (LicenseException)
            {
                _application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
                _application.Quit();
            }

            #endregion

            try
            {
                // Returns only the file name of the copy. Every reader below prepends the
                // application data directory to it.
                string sTemp = CreateBackupDataFile();

                // Read now because ClearDatabase runs later. A failed read leaves the field null,
                // and the matching save then writes nothing.
                _matterTable = GetDataFromDataFile(sTemp, "SELECT * FROM Matter", "Matter");
                _taskTable = GetDataFromDataFile(sTemp, "SELECT * FROM Task", "Task");
                _staffTable = GetDataFromDataFile(sTemp, "SELECT * FROM Staff", "Staff");

                // Each call returns the entries the server did not confirm, so an empty list means
                // every unsynchronised row was accepted.
                List<LaTimeEntry> undatedTimeEntries = SynchroniseTimeEntries(sTemp);
                List<LaCostRecovery> undatedCostRecoveries = SynchroniseCostRecoveries(sTemp);

                // One warning is shown for any mix of failures, and a separate log entry is
                // written for each kind that failed.
                if (undatedTimeEntries.Count > 0 || undatedCostRecoveries.Count > 0)
                {
                    _application.GiveWarning("Timesheet detects errors when attempting to upgrade the database. Please contact LEAP Help Desk.", "Error in data file upgrade");
                    if (undatedTimeEntries.Count > 0)
                    {
                        LogHelper.LogError("Unable to update all unsynchronise Time Entries data to server during data file upgrade.");
                    }

                    if (undatedCostRecoveries.Count > 0)
                    {
                        LogHelper.LogError("Unable to update all unsynchronise Cost Recoveries data to server during data file upgrade.");
                    }
                }

                // The copy is removed whether or not every entry was sent. A failed delete is only
                // logged and does not stop the upgrade.
                try
                {
                    //Delete the temporary file. 
                    string sTempFile = GeneralUtilities.ApplicationDataDirectory + "\\" + sTemp;
                    File.Delete(sTempFile);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to delete the temp copy of legacy datafile: " + sTemp, ex);
                }

                // The clear only runs when every entry reached the server. Otherwise the legacy
                // file is kept so that no unsent entry is lost.
                if (undatedTimeEntries.Count > 0 || undatedCostRecoveries.Count > 0)
                {
                    return;
                }

                _application.DataProvider.ClearDatabase();

                // The sync numbers are reset together with the cleared data and are persisted by
                // the SaveServerSettings call that follows.
                _application.ServerSettings.SyncNumbers = new SyncNumbers();

                try
                {
                    // Recording the product version as the tune-up version makes later reads of
                    // ToProcessLegacyDatabase return false, provided that version is at least
                    // 2.0.79. If the save fails it is only logged, so the check can trigger again
                    // on the next start.
                    _application.ServerSettings.LastTuneUpVersion = System.Windows.Forms.Application.ProductVersion;
                    _application.ConfigurationProvider.SaveServerSettings(_application.ServerSettings);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Failed to update the tune up number in server settings." , ex);
                }

                // The staff rows can be inserted only after InitialiseDatabase has recreated the
                // schema. The bool returned by SaveStaffToFile is ignored.
                _application.DataProvider.InitialiseDatabase();

                SaveStaffToFile();
            }
            catch (Exception ex)
            {
                // Any failure after logon, including from copying, upgrading, clearing or
                // initialising, produces the same warning as a partial sync, plus a log entry with
                // the exception.
                _application.GiveWarning("Timesheet detects errors when attempting to upgrade the database. Please contact LEAP Help Desk.", "Error in data file upgrade");
                LogHelper.LogError("Unable to process the legacy data file.", ex);
            }
        }

        /// <summary>
        /// Rebuilds each row of _matterTable as a literal INSERT. Column 0 is skipped and columns 1
        /// to 20 are copied by position, so the source column order must match the listed names.
        /// Text values have single quotes doubled, and columns 15 and 16 are read as booleans and
        /// written as 0 or 1. One bad value stops the remaining rows and returns false, while rows
        /// already inserted stay.
        /// </summary>
        private bool SaveMatterToFile()
        {
            string sQuery;
            try
            {
                if (_matterTable != null && _matterTable.Rows != null)
                {
                    foreach (DataRow dr in _matterTable.Rows)
                    {
                        sQuery = "INSERT INTO Matter (ExternalId, ClientId, StaffResponsibleId, StaffActingId,";
                        sQuery += " FileNumber, ShortDescription, NickName, EstimatedDisb, EstimatedFees, TrustAvailable, ";
                        sQuery += " DebtorsBalance, UnbilledTime, UnbilledDisb, BilledFees, IsArchived, IsCompleted, TypeId,";
                        sQuery += " CategoryId, State, LeapDocumentsId) VALUES (";
                        sQuery += Convert.ToInt32(dr.ItemArray[1].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[2].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[3].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[4].ToString()) + ",";
                        sQuery += "'" + dr.ItemArray[5].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[6].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[7].ToString().Replace("'", "''") + "',";
                        sQuery += Convert.ToDecimal(dr.ItemArray[8].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[9].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[10].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[11].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[12].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[13].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[14].ToString()) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[15].ToString())) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[16].ToString())) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[17].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[18].ToString()) + ",";
                        sQuery += "'" + dr.ItemArray[19].ToString().Replace("'", "''") + "',";
                        sQuery += Convert.ToInt32(dr.ItemArray[20].ToString()) + ")";
                        // Each row is inserted through its own connection opened by ExecuteQuery.
                        ExecuteQuery(sQuery);
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                LogHelper.LogError("Failed to save relational data during back up. - Matters", ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the matter copy, for columns 1 to 18 of Staff, with no boolean columns.
        /// Quote doubling turns a value such as ab'c into 'ab''c' inside the statement.
        /// </summary>
        private bool SaveStaffToFile()
        {
            string sQuery;
            try
            {
                if (_staffTable != null && _staffTable.Rows != null)
                {
                    foreach (DataRow dr in _staffTable.Rows)
                    {
                        sQuery = "INSERT INTO Staff (ExternalId, FirstName, LastName, MiddleName,";
                        sQuery += " UserName, Password, Initials, BillRate1, BillRate2, BillRate3, ";
                        sQuery += " BillRate4, BillRate5, BillRate6, DefaultBillRate, MachineName, BudgetDailyBillHours,";
                        sQuery += " BudgetDailyNonBillHours, BudgetDailyRate) VALUES (";
                        sQuery  += Convert.ToInt32(dr.ItemArray[1].ToString()) + ",";
                        sQuery += "'" + dr.ItemArray[2].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[3].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[4].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[5].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[6].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[7].ToString().Replace("'", "''") + "',";
                        sQuery += Convert.ToDecimal(dr.ItemArray[8].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[9].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[10].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[11].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[12].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[13].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[14].ToString()) + ",";
                        sQuery += "'" + dr.ItemArray[15].ToString().Replace("'", "''") + "',";
                        sQuery += Convert.ToDecimal(dr.ItemArray[16].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[17].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[18].ToString()) + ")";
                        ExecuteQuery(sQuery);
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                LogHelper.LogError("Failed to save relational data during back up - Staff.", ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern for columns 1 to 15 of Task. Columns 7, 8, 9, 14 and 15 are parsed as
        /// booleans and written as 0 or 1, so a value of True becomes 1.
        /// </summary>
        private bool SaveTaskToFile()
        {
            string sQuery;
            try
            {
                if (_taskTable != null && _taskTable.Rows != null)
                {
                    foreach (DataRow dr in _taskTable.Rows)
                    {
                        sQuery = "INSERT INTO Task (ExternalId, Code, Description, MatterCategoryId,";
                        sQuery += " MatterTypeId, ProfileId, IsBillable, IsFirmTime, IncludesTax, RateNumber, RateValue,";
                        sQuery += " DefaultQuantity, Type, IsDeleted, IsPersonalExpense) VALUES (";
                        sQuery += Convert.ToInt32(dr.ItemArray[1].ToString()) + ",";
                        sQuery += "'" + dr.ItemArray[2].ToString().Replace("'", "''") + "',";
                        sQuery += "'" + dr.ItemArray[3].ToString().Replace("'", "''") + "',";
                        sQuery += Convert.ToInt32(dr.ItemArray[4].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[5].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[6].ToString()) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[7].ToString())) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[8].ToString())) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[9].ToString())) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[10].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[11].ToString()) + ",";
                        sQuery += Convert.ToDecimal(dr.ItemArray[12].ToString()) + ",";
                        sQuery += Convert.ToInt32(dr.ItemArray[13].ToString()) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[14].ToString())) + ",";
                        sQuery += Convert.ToInt32(Convert.ToBoolean(dr.ItemArray[15].ToString())) + ")";
                        ExecuteQuery(sQuery);
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                LogHelper.LogError("Failed to save relational data during back up. - Task", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a new connection to the live data file for each statement and disposes it
        /// afterwards. Any error is left to the caller.
        /// </summary>
        private void ExecuteQuery(string sQuery)
        {
            using (SqlCeConnection conn = new SqlCeConnection(_connectionString))
            {
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand(sQuery, conn);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the unsigned 32-bit value 16 bytes into the file, in the little-endian order that
        /// BinaryReader uses, and maps it to a known engine version. The file must exist, or the
        /// FileStream constructor throws.
        /// </summary>
        private SSCEVersion GetDatabaseVersion(string path)
        {
            uint headerValue = 0x0;

            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    stream.Seek(16, SeekOrigin.Begin);

                    headerValue = reader.ReadUInt32();
                }
            }

            switch (headerValue)
            {
                // http://blogs.msdn.com/b/sqlservercompact/archive/2006/12/23/sql-server-compact-edition-database-version-interoperability-architecture-and-troubleshooting-tips.aspx
                case 0x002DC675:
                    {
                        return SSCEVersion.v3_1;
                    }
                case 0x00357CDD:
                    {
                        return SSCEVersion.v3_5;
                    }
                default:
                    {
                        return SSCEVersion.Unknown;
                    }
            }
        }

        /// <summary>
        /// Copies the live data file to a new GUID-named .sdf in the application data directory and
        /// returns just that name. The engine version is read from the DataProvider database path.
        /// When it is 3.1 or Unknown, the copy is upgraded in place with SqlCeEngine.Upgrade before
        /// any reader opens it.
        /// </summary>
        private string CreateBackupDataFile()
        {
            string sTempFile = Guid.NewGuid().ToString() + ".sdf";
            string sTempFilePath = GeneralUtilities.ApplicationDataDirectory + "\\" + sTempFile;
            // File.Copy throws when the target exists. The fresh GUID gives each call a new name,
            // so a leftover copy is never hit.
            File.Copy(_dataFile, sTempFilePath);

            // update to the latest if required
            SSCEVersion oDatabaseVersion = this.GetDatabaseVersion(this._application.DataProvider.DatabasePath);

            if (oDatabaseVersion == SSCEVersion.v3_1 || oDatabaseVersion == SSCEVersion.Unknown)
            {
                string sConnection = "Data Source=" + sTempFilePath;

                SqlCeEngine ceEngine = new SqlCeEngine(sConnection);

                ceEngine.Upgrade();
            }

            return sTempFile;
        }

        /// <summary>
        /// Sends each unsynchronised time entry in the copy to the server and returns those that
        /// were not confirmed. Each row is loaded into a local TimeEntry and translated to the
        /// server form. Its matter, task, billed-by and entered-by ids are then replaced by
        /// external ids looked up in the copy, with 0 when a lookup finds nothing.
        /// </summary>
        private List<LaTimeEntry> SynchroniseTimeEntries(string sTempDataFile)
        {
            List<LaTimeEntry> undatedTimeEntries = new List<LaTimeEntry>();

            try
            {
                DataTable dtTimeEntries = GetUnsyncronisedTimeEntries(sTempDataFile);
                if (dtTimeEntries != null && dtTimeEntries.Rows != null)
                {
                    foreach (DataRow dr in dtTimeEntries.Rows)
                    {
                        // Reset for every row, so a failure can only add the entry built for this
                        // row. A row that fails before translation leaves it null and adds
                        // nothing.
                        LaTimeEntry laTimeEntry = null;
                        FirmCodeUniquePair pair = null;
                        try
                        {
                            if (dr != null)
                            {
                                TimeEntry lleTimeEntry = new TimeEntry();
                                lleTimeEntry.Translate(dr);
                                laTimeEntry = EntityTranslatorService.Translate(lleTimeEntry);

                                laTimeEntry.MatterId = GetExternalMatterId(sTempDataFile, lleTimeEntry.MatterId);
                                laTimeEntry.StaffBilledById = GetExternalStaffId(sTempDataFile, lleTimeEntry.StaffId);
                                laTimeEntry.StaffEnteredById = GetExternalStaffId(sTempDataFile, lleTimeEntry.StaffEnteredById);
                                laTimeEntry.TaskId = GetExternalTaskId(sTempDataFile, lleTimeEntry.TaskId);

                                #region Save to server

                                // A logon is made for every entry, and the save happens only when
                                // it returns a positive ConnectionId.
                                LaLogOnResponse logOnResponse = _application.LaDataProvider.LogOn(Environment.UserName, string.Empty, Environment.MachineName);
                                if (logOnResponse != null && logOnResponse.ConnectionId > 0)
                                {
                                    pair = _application.LaDataProvider.SaveTimeEntryForBackup(logOnResponse.ConnectionId, laTimeEntry);
                                }
                                else
                                {
                                    pair = null;
                                }
                                #endregion
                            }

                            // A null pair covers both a failed logon and a save that returned
                            // nothing. A CodeUnique of 0 or below also counts as not saved; for
                            // example, -1 adds the entry to the returned list.
                            if (pair == null || pair.CodeUnique <= 0)
                            {
                                if (laTimeEntry != null)
                                {
                                    undatedTimeEntries.Add(laTimeEntry);
                                }
                            }
                        }
                        catch (LicenseException)
                        {
                            _application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
                            _application.Quit();
                        }
                        catch (Exception ex)
                        {
                            if (laTimeEntry != null)
                            {
                                undatedTimeEntries.Add(laTimeEntry);
                            }
                            LogHelper.LogError("Failed to send time entry to LAC server", ex);
                        }
                    }
                }
            }
            catch (LicenseException)
            {
                _application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
                _application.Quit();
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to synchronise all data from legacy data file.", ex);
            }
            return undatedTimeEntries;
        }

        /// <summary>
        /// Mirrors SynchroniseTimeEntries for cost recoveries. Here a LicenseException raised
        /// outside the per-row try falls into the general catch and is only logged.
        /// </summary>
        private List<LaCostRecovery> SynchroniseCostRecoveries(string sTempDataFile)
        {
            List<LaCostRecovery> undatedCostRecoveries = new List<LaCostRecovery>();

            try
            {
                DataTable dtCostRecoveries = GetUnsyncronisedCostRecoveries(sTempDataFile);
                if (dtCostRecoveries != null && dtCostRecoveries.Rows != null)
                {
                    foreach (DataRow dr in dtCostRecoveries.Rows)
                    {
                        LaCostRecovery laCostRecovery = null;
                        FirmCodeUniquePair pair = null;
                        try
                        {
                            if (dr != null)
                            {
                                CostRecovery lleCostRecovery = new CostRecovery();
                                lleCostRecovery.Translate(dr);
                                laCostRecovery = EntityTranslatorService.Translate(lleCostRecovery);

                                laCostRecovery.MatterId = GetExternalMatterId(sTempDataFile, lleCostRecovery.MatterId);
                                laCostRecovery.StaffBilledById = GetExternalStaffId(sTempDataFile, lleCostRecovery.StaffId);
                                laCostRecovery.StaffEnteredById = GetExternalStaffId(sTempDataFile, lleCostRecovery.StaffEnteredById);
                                laCostRecovery.TaskId = GetExternalTaskId(sTempDataFile, lleCostRecovery.TaskId);

                                #region Save to server

                                LaLogOnResponse logOnResponse = _application.LaDataProvider.LogOn(Environment.UserName, string.Empty, Environment.MachineName);
                                if (logOnResponse != null && logOnResponse.ConnectionId > 0)
                                {
                                    pair = _application.LaDataProvider.SaveCostRecoveryForBackup(logOnResponse.ConnectionId, laCostRecovery);
                                }
                                else
                                {
                                    pair = null;
                                }
                                #endregion
                            }

                            if (pair == null || pair.CodeUnique <= 0)
                            {
                                if (laCostRecovery != null)
                                {
                                    undatedCostRecoveries.Add(laCostRecovery);
                                }
                            }
                        }
                        catch (LicenseException)
                        {
                            _application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
                            _application.Quit();
                        }
                        catch (Exception ex)
                        {
                            if (laCostRecovery != null)
                            {
                                undatedCostRecoveries.Add(laCostRecovery);
                            }
                            LogHelper.LogError("Failed to send time entry to LAC server", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to synchronise all data from legacy data file.", ex);
            }
            return undatedCostRecoveries;
        }

        /// <summary>
        /// Translates each server-form entry with TranslateLaToLLBL and saves it through
        /// BusinessLogic.SaveTimeEntry. A failing entry is logged and the rest are still tried. The
        /// result is false if any entry failed and true for a null or empty list.
        /// </summary>
        private bool SaveTimeEntriesToNewDataFile(List<LaTimeEntry> dtData)
        {
            bool bSuccess = true;

            if (dtData != null)
            {
                foreach (LaTimeEntry laTimeEntry in dtData)
                {
                    try
                    {
                        TimeEntryEntity lleTimeEntry = EntityTranslatorService.TranslateLaToLLBL(laTimeEntry);
                        BusinessLogic.SaveTimeEntry(lleTimeEntry);
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                        LogHelper.LogError("Failed to save the legacy time entry into new data file", ex);
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Fills a DataSet from the named copy. Open or query errors are swallowed; the DataSet
        /// then holds no table, so the final Tables[0] throws to the caller.
        /// </summary>
        private DataTable GetUnsyncronisedTimeEntries(string sFilePath)
        {
            DataSet data = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                string sConnection = "Data Source=" + GeneralUtilities.ApplicationDataDirectory + "\\" + sFilePath;
                conn = new SqlCeConnection(sConnection);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand(_unSynchronisedTimeEntriesQuery, conn);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter(cmd);
                adapter.Fill(data);
            }
            catch
            { }
            finally
            {
                try
                {
                    if (conn != null && conn.State != ConnectionState.Closed)
                    {
                        conn.Close();                        
                    }
                }
                catch
                { }
            }
            return data.Tables[0];
        }

        /// <summary>
        /// Same as GetUnsyncronisedTimeEntries but runs the cost recovery query, so it has the same
        /// empty-DataSet behaviour on error.
        /// </summary>
        private DataTable GetUnsyncronisedCostRecoveries(string sFilePath)
        {
            DataSet data = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                string sConnection = "Data Source=" + GeneralUtilities.ApplicationDataDirectory + "\\" + sFilePath;
                conn = new SqlCeConnection(sConnection);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand(_unSynchronisedCostRecoveriesQuery, conn);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter(cmd);
                adapter.Fill(data);
            }
            catch
            { }
            finally
            {
                try
                {
                    if (conn != null && conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                catch
                { }
            }
            return data.Tables[0];
        }

        /// <summary>
        /// Runs any SELECT against a file in the application data directory and returns the first
        /// result table renamed to sTableName. On any error it returns null. The connection is
        /// closed in finally on both paths.
        /// </summary>
        private DataTable GetDataFromDataFile(string sFilePath, string sQuery, string sTableName)
        {
            string sConnection = "Data Source=" + GeneralUtilities.ApplicationDataDirectory + "\\" + sFilePath;
            SqlCeConnection conn = new SqlCeConnection(sConnection); ;
            try
            {
                conn.Open();
                
                SqlCeCommand cmd = new SqlCeCommand(sQuery, conn);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter(cmd);

                DataSet dsOut = new DataSet();
                adapter.Fill(dsOut);

                DataTable dtOut = dsOut.Tables[0];
                dtOut.TableName = sTableName;
                return dtOut;
            }
            catch
            {
                return null;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Finds the copy's Matter row by internal Id and returns its column 1, the value that
        /// SaveMatterToFile writes as ExternalId. For example, internal Id 7 whose row holds 1042
        /// in column 1 yields 1042. A missing row, more than one row, or a failed query gives 0.
        /// </summary>
        private int GetExternalMatterId(string sTempDataFile, int iInternalId)
        {
            string sTempFile = sTempDataFile;
            DataTable table = GetDataFromDataFile(sTempFile, "SELECT * FROM Matter WHERE Id = " + iInternalId, "Matter");

            if (table != null && table.Rows != null)
            {
                if (table.Rows.Count == 1)
                    return Convert.ToInt32(table.Rows[0].ItemArray[1].ToString());
            }

            return 0;
        }

        private int GetExternalTaskId(string sTempDataFile, int iInternalId)
        {
            string sTempFile = sTempDataFile;
            // Same lookup on Task. The table name argument only renames the result table and does
            // not change the query.
            DataTable table = GetDataFromDataFile(sTempFile, "SELECT * FROM Task WHERE Id = " + iInternalId, "Matter");

            if (table != null && table.Rows != null)
            {
                if (table.Rows.Count == 1)
                    return Convert.ToInt32(table.Rows[0].ItemArray[1].ToString());
            }

            return 0;
        }

        private int GetExternalStaffId(string sTempDataFile, int iInternalId)
        {
            string sTempFile = sTempDataFile;
            // Same lookup on Staff, used for both the billed-by and entered-by ids; 0 when no
            // single row matches.
            DataTable table = GetDataFromDataFile(sTempFile, "SELECT * FROM Staff WHERE Id = " + iInternalId, "Matter");

            if (table != null && table.Rows != null)
            {
                if (table.Rows.Count == 1)
                    return Convert.ToInt32(table.Rows[0].ItemArray[1].ToString());
            }

            return 0;
        }
    }
}

/*
 * Keeps a local timesheet store in step with a server reached through _application.LaDataProvider,
 * in both directions. Synchronise drives each run: it checks lockout and the minimum client
 * version, pushes pending local time entries and cost recoveries, and copies server preferences
 * into ServerSettings. It then downloads each reference entity kind (staff, clients, matters and
 * so on) whose stored sync number trails the server's sequence number, handing each record to
 * EntityTranslatorService. After that it pulls time entries and cost recoveries per staff member,
 * and their per-staff numbers advance only when every record in the pass was processed.
 * SaveTimeEntry and SaveCostRecovery push one item, copy the server keys back, persist it locally
 * and retry once from the server copy when the keys come back non-positive. On network failures
 * the provider is moved to an address found again through FetchNewServerSetting, and
 * _isNewIPRequired carries that state into the next run.
 */
#region -- NameSpace --

using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.ObjectModel.DataObjects;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

using Leap.Timesheet.ObjectModel.AuditTrail;
using Leap.Timesheet.Client.Data.BusinessObjects;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Synchroniser tied to one worksheet, Owner, which is passed to the base constructor, and to
    /// the application object. Its sync numbers, settings and local collections are
    /// application-wide, so whatever one run stores there is what the next run compares against.
    /// </summary>
    public class LacSynchroniser : ISynchroniser
    {
        #region -- Private Fields --
        /// <summary>
        /// Application context used by every method here: the data provider for server calls,
        /// server and user settings, the local collections, the grids' active rows, and status and
        /// progress reporting.
        /// </summary>
        private readonly Application _application;
        /// <summary>
        /// Set by Synchronise's WebException handler when rediscovery reports the IP already
        /// recorded in NewServerSettings. The next Synchronise then asks for server settings again,
        /// switches only once a different IP comes back, and clears the flag at that point.
        /// </summary>
        private bool _isNewIPRequired;
        #endregion

        #region -- Private Properties --
        /// <summary>
        /// True when the owning worksheet's staff member is the application's active user. It is
        /// used to decide whether download progress is shown before the first full synchronisation
        /// has completed.
        /// </summary>
        private bool IsActiveUser
        {
            get
            {
                try
                {
                    // An Owner or Staff that is null gives false rather than an exception.
                    if (Owner != null && Owner.Staff != null)
                        return Owner.Staff.Id == _application.ActiveUser.Id;
                    return false;
                }
                catch (Exception ex)
                {
                    // Any exception during the comparison is logged and read as "not the active
                    // user", so the caller only loses the progress display while the download
                    // itself carries on.
                    LogHelper.LogError("Error occurs when determining the active user.", ex);
                    return false;
                }
            }
        }
        #endregion

        #region -- Constructor --
        /// <summary>
        /// Stores the application. The worksheet goes to the base class, which exposes it as Owner
        /// to every method below.
        /// </summary>
        public LacSynchroniser(Application application, Worksheet owner) : base(owner)
        {
            _application = application;
        }
        #endregion

        #region -- Synchroniser Initialize Method --

        /// <summary>
        /// Full synchronisation pass. Order matters: lockout and server info come first, then the
        /// pending local pushes, then preferences, then the entity downloads compared against one
        /// snapshot of server sequence numbers, then the per-staff time entry and cost recovery
        /// pulls, and a single grid refresh last. Each failure type is handled separately in the
        /// catch blocks. A failure part way through keeps whatever sync numbers had already been
        /// stored by the download methods that finished.
        /// </summary>
        public override void Synchronise()        
        { 
            // Checked before anything else, so in lockout mode nothing is sent or fetched. This
            // return and the one for missing worksheet data below sit outside the try, so
            // ReportCompletion in the finally does not run on these two paths.
            if (_application.LaDataProvider.FetchLockoutMode())
            {
                _application.ReportStatus("LAC is in Logout mode");
                return;
            }

            // Set when any billing rate name or any reference entity changes in this run. It
            // triggers one grid refresh at the end instead of one refresh per change.
            var refreshGridRequired = false;
            if (Owner.WorkSheetData == null)
                return;
            try
            {
                _application.ReportStatus("Synchronizing Server Information...");
                LogHelper.LogInfo("Synchronizing Server Information...");
                // Server info for the configured address. A null result ends the run, and because
                // this return is inside the try, the finally still reports completion.
                var bas = _application.LaDataProvider.FetchInfo(_application.ServerSettings.Address);
                if (bas == null)
                    return;
                // AutoLogOn is the inverse of the server's LogOnRequired, and CurrentVersion takes
                // the server's version date.
                _application.ServerSettings.AutoLogOn = !bas.LogOnRequired;
                _application.ServerSettings.CurrentVersion = bas.VersionDate;

                if (bas.MintTimeSheetVersion != null)
                {
                    // For example, a client whose CurrentOpenTimesheetVersion is below the
                    // server's minimum gets the warning and Quit is called. The check is skipped
                    // entirely when the server sends no minimum.
                    if (_application.ServerSettings.CurrentOpenTimesheetVersion < bas.MintTimeSheetVersion)
                    {
                        _application.GiveWarning(string.Format("LEAP Accounting requires LEAP Timesheet version v{0} or above.", bas.MinTimesheetVersionString), "Installation Error");
                        _application.Quit();
                    }
                }
                // Follow-up to an earlier WebException that rediscovered the same IP. The settings
                // are asked for again, and the provider moves only when the IP now differs from
                // the one recorded in NewServerSettings.
                if (_isNewIPRequired)
                {
                    var newSettings = _application.LaDataProvider.FetchNewServerSetting(new LaTerminal(), _application.ServerSettings.Address);
                    if (newSettings != null && newSettings.IPAddress != _application.NewServerSettings.IPAddress)
                    {
                        // The new service is built from newSettings.Address. NewServerSettings is
                        // then overwritten field by field, so the next comparison uses the IP that
                        // was just applied.
                        _application.LaDataProvider.CreateNewService(newSettings.Address);
                        _isNewIPRequired = false;

                        _application.NewServerSettings.IPAddress = newSettings.IPAddress;
                        _application.NewServerSettings.MachineName = newSettings.MachineName;
                        _application.NewServerSettings.PortNumber = newSettings.PortNumber;
                        _application.NewServerSettings.Type = newSettings.Type;
                    }
                }
                LogHelper.LogInfo("Completed Synchronizing Server Information...");

                // Synchronise Preferences
                _application.ReportStatus("Synchronizing Server Preferences...");
                LogHelper.LogInfo("Synchronizing Server Preferences...");
                // Server sequence numbers for each entity kind. This one snapshot drives every
                // comparison further down, so records the server changes after this call wait for
                // the next run.
                var seqs = _application.LaDataProvider.FetchSequenceNumbers(0, 0);
                // seqs is passed on here before its null check further down.
                _application.LogOnManager.UpdateLocalDataFileForLAC(seqs);
                // Checked after the local data file update. When it is set, the run stops before
                // any local changes are pushed or any server data is pulled, and the finally still
                // reports completion.
                if (_application.TimesheetClientLockOutMode)
                {
                    return;
                }

                // Pending local edits are sent before anything is pulled, so they reach the server
                // before the download phase merges server copies into the same local objects.
                SaveTimeEntriesToServer();
                SaveCostRecoveriesToServer();

                LogHelper.LogInfo("Fetching Server Preferences...");
                // A null preferences result leaves every stored setting and rate name as it was,
                // and the run carries on to the downloads.
                var prefs = _application.LaDataProvider.FetchPreferences();
                LogHelper.LogInfo("Completed Fetching Server Preferences...");
                if (prefs != null)
                {
                    _application.ServerSettings.WarnWithinAmount = prefs.WarnWithinAmount;
                    _application.ServerSettings.WarnWithinPercent = prefs.WarnWithinPercent;
                    _application.ServerSettings.DefaultUnitLength = prefs.DefaultUnitLength;
                    // Integer fields from the server become flags: TaskNotCompulsory of 0 makes a
                    // task required, AllowFirmTimeMatter above 0 allows firm time matters, and any
                    // non-zero CostRecoveryEnabled turns cost recovery on.
                    _application.ServerSettings.TaskRequired = (prefs.TaskNotCompulsory == 0);
                    _application.ServerSettings.AllowFirmTimeMatters = (prefs.AllowFirmTimeMatter > 0);
                    _application.ServerSettings.TimesheetServer.UserName = prefs.SupportUserName;
                    // The support password is stored after passing through Cryptography.Encrypt,
                    // not in the form the server sent.
                    _application.ServerSettings.TimesheetServer.Password = Cryptography.Encrypt(prefs.SupportPassword);

                    _application.ServerSettings.CostRecoveryEnabled = !(prefs.CostRecoveryEnabled == 0);

                    // The names are compared before being overwritten below, so the refresh flag
                    // is set only when at least one of the six names really changed.
                    if (!_application.BillingRateNames.RateName01.Equals(prefs.BillingRateName01) ||
                        !_application.BillingRateNames.RateName02.Equals(prefs.BillingRateName02) ||
                        !_application.BillingRateNames.RateName03.Equals(prefs.BillingRateName03) ||
                        !_application.BillingRateNames.RateName04.Equals(prefs.BillingRateName04) ||
                        !_application.BillingRateNames.RateName05.Equals(prefs.BillingRateName05) ||
                        !_application.BillingRateNames.RateName06.Equals(prefs.BillingRateName06))
                        refreshGridRequired = true;
                    _application.BillingRateNames.RateName01 = prefs.BillingRateName01;
                    _application.BillingRateNames.RateName02 = prefs.BillingRateName02;
                    _application.BillingRateNames.RateName03 = prefs.BillingRateName03;
                    _application.BillingRateNames.RateName04 = prefs.BillingRateName04;
                    _application.BillingRateNames.RateName05 = prefs.BillingRateName05;
                    _application.BillingRateNames.RateName06 = prefs.BillingRateName06;
                }
                LogHelper.LogInfo("Completed Synchronizing Server Preferences...");


                // Without sequence numbers there is nothing to compare against, so every download
                // below is skipped. The saves and preferences above have already been applied.
                if (seqs == null) { return; }

                // Synchronise Data
                var syncNumbers = _application.ServerSettings.SyncNumbers;

                // Each block applies the same test: it downloads only when the local number is
                // lower than the server's. For example, a local staff number of 120 against a
                // server value of 125 calls SynchroniseStaff(120), while equal values skip the
                // block. The blocks always run in this fixed order.
                if (syncNumbers.StaffSyncNumber < seqs.StaffSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing Staff...");
                    SynchroniseStaff(syncNumbers.StaffSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing Staff...");
                }
                if (syncNumbers.ClientSyncNumber < seqs.ClientSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing Clients...");

                    SynchroniseClients(syncNumbers.ClientSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing Clients...");
                }
                if (syncNumbers.MatterCategorySyncNumber < seqs.MatterCategorySequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing MatterCategories...");
                    SynchroniseMatterCategories(syncNumbers.MatterCategorySyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing MatterCategories...");
                }
                if (syncNumbers.MatterTypeSyncNumber < seqs.MatterTypeSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing MatterType...");
                    SynchroniseMatterType(syncNumbers.MatterTypeSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing MatterType...");
                }
                if (syncNumbers.TaskSyncNumber < seqs.TaskSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing Tasks...");
                    SynchroniseTasks(syncNumbers.TaskSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing Tasks...");
                }
                if (syncNumbers.SpecialFeeSyncNumber < seqs.SpecialFeeSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing SpecialFees...");
                    SynchroniseSpecialFees(syncNumbers.SpecialFeeSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing SpecialFees...");
                }
                // Matters are fetched again when either the matter sequence or the matter
                // financials sequence trails. Both local numbers are passed along, and
                // SynchroniseMatters moves each one forward on its own.
                if (syncNumbers.MatterSyncNumber < seqs.MatterSequenceNumber || syncNumbers.MatterFinancialSyncNumber < seqs.MatterFinancialsSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing Matters...");
                    SynchroniseMatters(syncNumbers.MatterSyncNumber, syncNumbers.MatterFinancialSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing Matters...");
                }
                if (syncNumbers.ClientSpecialFeeSyncNumber < seqs.ClientSpecialFeeSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing ClientSpecialFees...");
                    SynchroniseClientSpecialFees(syncNumbers.ClientSpecialFeeSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing ClientSpecialFees...");
                }
                if (syncNumbers.PaymentMethodSyncNumber < seqs.PaymentMethodSequenceNumber)
                {
                    ISynchroniser.DisplaySynchronisationWarning(_application);
                    LogHelper.LogInfo("Synchronizing PaymentMethod...");
                    SynchronisePaymentMethod(syncNumbers.PaymentMethodSyncNumber);
                    refreshGridRequired = true;
                    LogHelper.LogInfo("Completed Synchronizing PaymentMethod...");
                }
                // These two calls are not gated by the numbers above and run on every pass that
                // gets this far. Each one decides, per staff member, whether anything needs
                // downloading.
                SynchroniseTimeEntries();
                SynchroniseCostRecoveries();

                // One refresh covers every change found in this run.
                if (refreshGridRequired)
                    _application.OnRefreshGrid();
            }
            catch (WebException)
            {
                // On a network failure the server settings are looked up again. If the reported IP
                // matches the recorded one, the provider is recreated on the configured address
                // and _isNewIPRequired is set so the next run checks again. Otherwise the provider
                // moves to the new IP, which is also recorded. A null result leaves everything
                // unchanged.
                var newSettings = _application.LaDataProvider.FetchNewServerSetting(new LaTerminal(), _application.ServerSettings.Address);
                if (newSettings != null)
                {
                    if (newSettings.IPAddress == _application.NewServerSettings.IPAddress)
                    {
                        _application.LaDataProvider.CreateNewService(_application.ServerSettings.Address);
                        _isNewIPRequired = true;
                    }
                    else
                    {
                        _application.LaDataProvider.CreateNewService(newSettings.IPAddress);
                        _application.NewServerSettings.IPAddress = newSettings.IPAddress;
                        _application.NewServerSettings.MachineName = newSettings.MachineName;
                        _application.NewServerSettings.PortNumber = newSettings.PortNumber;
                        _application.NewServerSettings.Type = newSettings.Type;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is caught here on its own, so the general handler below does not
                // log it as a synchronisation error.
                ;
            }
            catch (InvalidConnectionIdException icidex)
            {
                LogHelper.LogError("LacSynchroniser:Synchronise - Invalid connection ID", icidex);
                // A rejected connection id resets the server detector's connection, and the rest
                // of the run is abandoned.
                _application.ServerDetector.ResetConnection();
            }
            catch (LicenseException)
            {
                // License failures are handed to the application's license handler instead of
                // being logged here.
                _application.OnLicenseError();
            }
            catch (XmlDeserializationException ex)
            {
                // The raw payload that failed to deserialise is written to an error file, and its
                // path is included in the warning shown to the user.
                string path = GeneralUtilities.GetErrorFilePath();
                GeneralUtilities.SaveXmlToFile(path, ex.Buffer);
                _application.GiveWarning(ex.Message + ". Error saved to " + path + ". Please contact LEAP for resolution", "Synchronization Error");
            }
            catch (Exception ex)
            {
                // Any other failure is only logged. Sync numbers already stored by the download
                // methods that finished stay as they are.
                LogHelper.LogError("LacSynchroniser:Synchronise - Synchronisation error", ex);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns inside it.
                _application.ReportCompletion();
            }
        }
        #endregion

        #region -- Clients Synchronisation Method --

        /// <summary>
        /// Downloads clients changed since seqNum. FetchClientList returns the changed ids plus the
        /// server's MaxSequenceNumber. SplitArray cuts the ids into chunks, each chunk is fetched
        /// with one FetchClientMultiple call, and every record goes to EntityTranslatorService. The
        /// sync number is stored only after all chunks finish, so an exception leaves it unchanged
        /// and the next run starts from the same number. The other batch methods below follow this
        /// pattern.
        /// </summary>
        public void SynchroniseClients(int seqNum)
        {
            var clientList = _application.LaDataProvider.FetchClientList(seqNum);
            var clientsArrays = GeneralUtilities.SplitArray(clientList.List);

            for (int i = 0; i < clientsArrays.Count; i++)
            {
                var clientArray = clientsArrays[i];
                var clientForEachRecords = _application.LaDataProvider.FetchClientMultiple(clientArray);
                for (var j = 0; j < clientArray.Length; j++)
                {
                    // Records are read by position, so the j-th entry of Clients has to line up
                    // with the j-th id of the chunk that was requested.
                    var clientForEachRecord = clientForEachRecords.Clients[j];
                    // The status shows the chunk position, not the record position: with three
                    // chunks, every record of the second chunk reads "2 of 3".
                    var displayText = string.Format("Extracting Clients Data {0} of {1}: {2}", i + 1, clientsArrays.Count, clientForEachRecord.ShortName);
                    _application.ReportStatus(displayText);
                    // Progress starts again for each chunk. A chunk of 4 records reports 25, 50,
                    // 75 and 100. Integer division rounds down, so a chunk of 3 reports 33, 66 and
                    // 100.
                    _application.ReportProgress((j + 1) * 100 / clientArray.Length);
                    EntityTranslatorService.Translate(clientForEachRecord);
                }
            }

            _application.ServerSettings.SyncNumbers.ClientSyncNumber = clientList.MaxSequenceNumber;
            // In cache mode, when the database is not ready, the client collection is marked as
            // loaded once this download has finished.
            if (!_application.IsDatabaseReady)
                _application.Clients.IsDataLoaded = true;
        }

        #endregion

        #region -- Client Special Fee Synchronisation Method --
        /// <summary>
        /// Same batch pattern for client special fees. The status text shows each record's Id, and
        /// no progress percentage is reported.
        /// </summary>
        public void SynchroniseClientSpecialFees(int clientSpecialFeeNumber)
        {
            // Synchronise Client Special Fee
            var clientSpecialFeelist = _application.LaDataProvider.FetchClientSpecialFees(clientSpecialFeeNumber);
            var clientSpecialFeelistsArrays = GeneralUtilities.SplitArray(clientSpecialFeelist.List);
            for (int i = 0; i < clientSpecialFeelistsArrays.Count; i++)
            {
                var clientSpecialFeelistArray = clientSpecialFeelistsArrays[i];
                var clientSpecialFeeForEachRecords = _application.LaDataProvider.FetchClientSpecialFeesMultiple(clientSpecialFeelistArray);
                for (var j = 0; j < clientSpecialFeelistArray.Length; j++)
                {
                    var clientSpecialFeeForEachRecord = clientSpecialFeeForEachRecords.ClientSpecialFees[j];
                    var displayText = string.Format("Extracting Client Special Fee Data {0} of {1}: {2}", i + 1, clientSpecialFeelistsArrays.Count, clientSpecialFeeForEachRecord.Id);
                    _application.ReportStatus(displayText);
                    EntityTranslatorService.Translate(clientSpecialFeeForEachRecord);
                }
            }
            // Stored last, as in every batch method, so a failure in any chunk above makes the
            // next run ask from the same number again.
            _application.ServerSettings.SyncNumbers.ClientSpecialFeeSyncNumber = clientSpecialFeelist.MaxSequenceNumber;
        }
        #endregion

        #region -- Matter Categories Synchronisation Method --
        /// <summary>
        /// Same batch pattern for matter categories. The status shows each category's ShortName.
        /// </summary>
        public void SynchroniseMatterCategories(int seqNum)
        {
            var matterCategoryList = _application.LaDataProvider.FetchMatterCategories(seqNum);
            var matterCategoryArrays = GeneralUtilities.SplitArray(matterCategoryList.List);
            for (int i = 0; i < matterCategoryArrays.Count; i++)
            {
                var matterCategoryArray = matterCategoryArrays[i];
                var matterCategoryForEachRecords = _application.LaDataProvider.FetchMatterCategoryMultiple(matterCategoryArray);
                for (var j = 0; j < matterCategoryArray.Length; j++)
                {
                    var matterCategoryForEachRecord = matterCategoryForEachRecords.Categories[j];
                    var displayText = string.Format("Extracting Matter Categories Data {0} of {1}: {2}", i + 1, matterCategoryArrays.Count, matterCategoryForEachRecord.ShortName);
                    _application.ReportStatus(displayText);
                    _application.ReportProgress((j + 1) * 100 / matterCategoryArray.Length);
                    EntityTranslatorService.Translate(matterCategoryForEachRecord);
                }
            }
            _application.ServerSettings.SyncNumbers.MatterCategorySyncNumber = matterCategoryList.MaxSequenceNumber;

        }
        #endregion

        #region -- Matter Synchronisation Method --
        /// <summary>
        /// Downloads matters changed since either the matter number or the financials number, using
        /// the batch pattern. Afterwards each of the two numbers may move forward independently.
        /// </summary>
        public void SynchroniseMatters(int seqNum, int finSeqNum)
        {
            var matterList = _application.LaDataProvider.FetchMatterList(seqNum, finSeqNum);
            var matterArrays = GeneralUtilities.SplitArray(matterList.List);
            for (var i = 0; i < matterArrays.Count; i++)
            {
                var matterArray = matterArrays[i];
                var matterForEachRecords = _application.LaDataProvider.FetchMatterMultiple(matterArray);
                for (var j = 0; j < matterArray.Length; j++)
                {
                    var matterForEachRecord = matterForEachRecords.Matters[j];
                    // Matters with a non-zero StatutoryDeposit are skipped: they are not
                    // translated and not reported. Their ids still count toward the chunk length,
                    // so the progress percentages of the other records keep their positions.
                    if (matterForEachRecord.StatutoryDeposit == 0)
                    {
                        var displayText = string.Format("Extracting Matter Data {0} of {1}: {2}", i + 1,
                                                        matterArrays.Count, matterForEachRecord.FileNumber);
                        _application.ReportStatus(displayText);
                        _application.ReportProgress((j + 1) * 100 / matterArray.Length);
                        EntityTranslatorService.Translate(matterForEachRecord);
                    }
                }
            }

            // Both numbers only move forward. If the server's maximum is not above the number
            // passed in, the stored value is left untouched. For example, seqNum 300 with server
            // max 300 leaves MatterSyncNumber unchanged.
            if (seqNum < matterList.MaxSequenceNumber)
                _application.ServerSettings.SyncNumbers.MatterSyncNumber = matterList.MaxSequenceNumber;
            if (finSeqNum < matterList.MaxFinancialsSequenceNumber)
                _application.ServerSettings.SyncNumbers.MatterFinancialSyncNumber = matterList.MaxFinancialsSequenceNumber;

            // Called after every matter has been translated, so it runs against the newly stored
            // matters.
            MatterAutoSuggestService.Refresh();
        }
        #endregion

        #region -- Matter Types Synchronisation Method --
        /// <summary>
        /// Same batch pattern for matter types. The status shows each type's Name.
        /// </summary>
        public void SynchroniseMatterType(int seqNum)
        {
            var matterTypeList = _application.LaDataProvider.FetchMatterTypes(seqNum);
            var matterTypeArrays = GeneralUtilities.SplitArray(matterTypeList.List);
            for (var i = 0; i < matterTypeArrays.Count; i++)
            {
                var matterTypeArray = matterTypeArrays[i];
                var matterTypeForEachRecords = _application.LaDataProvider.FetchMatterTypeMultiple(matterTypeArray);
                for (var j = 0; j < matterTypeArray.Length; j++)
                {
                    var matterTypeForEachRecord = matterTypeForEachRecords.Types[j];

                    var displayText = string.Format("Extracting Matter Types Data {0} of {1}: {2}", i + 1, matterTypeArrays.Count, matterTypeForEachRecord.Name);
                    _application.ReportStatus(displayText);
                    _application.ReportProgress((j + 1) * 100 / matterTypeArray.Length);
                    EntityTranslatorService.Translate(matterTypeForEachRecord);

                }
            }
            _application.ServerSettings.SyncNumbers.MatterTypeSyncNumber = matterTypeList.MaxSequenceNumber;
        }
        #endregion

        #region -- Payment Method Synchronisation Method --

        /// <summary>
        /// Same batch pattern for payment methods, read from the LayPaymentMethods array. The
        /// payment method auto-suggest service is refreshed once at the end.
        /// </summary>
        public void SynchronisePaymentMethod(int seqNum)
        {
            var paymentMethodList = _application.LaDataProvider.FetchPaymentMethodList(seqNum);
            var paymentMethodArrays = GeneralUtilities.SplitArray(paymentMethodList.List);
            for (var i = 0; i < paymentMethodArrays.Count; i++)
            {
                var paymentArray = paymentMethodArrays[i];
                var paymentForEachRecords = _application.LaDataProvider.FetchPaymentMethodMultiple(paymentArray);
                for (var j = 0; j < paymentArray.Length; j++)
                {
                    var paymentForEachRecord = paymentForEachRecords.LayPaymentMethods[j];
                    var displayText = string.Format("Extracting Payment Method Data {0} of {1}: {2}", i + 1, paymentMethodArrays.Count, paymentForEachRecord.Name);
                    _application.ReportStatus(displayText);
                    _application.ReportProgress((j + 1) * 100 / paymentArray.Length);
                    EntityTranslatorService.Translate(paymentForEachRecord);
                }
            }
            _application.ServerSettings.SyncNumbers.PaymentMethodSyncNumber = paymentMethodList.MaxSequenceNumber;
            PaymentMethodAutoSuggestService.Refresh();
        }
        #endregion

        #region -- Profile Synchronisation Method --

        /// <summary>
        /// Unlike the batch methods, each profile id is fetched with its own FetchProfile call.
        /// Progress runs across the whole list, so 5 ids report 20, 40, 60, 80 and 100. The sync
        /// number is stored once, after the loop.
        /// </summary>
        public void SynchroniseProfiles(int seqNum)
        {
            // Synchronise Profile
            var profileList = _application.LaDataProvider.FetchProfiles(seqNum);
            // An empty id list skips the loop and still stores the server's MaxSequenceNumber.
            for (int i = 0; i < profileList.List.Length; i++)
            {
                int num = profileList.List[i];
                string displayText = string.Format("Extracting Profile {0}. {1} of {2}", num, i + 1, profileList.List.Length); ;
                _application.ReportStatus(displayText);
                _application.ReportProgress((i + 1) * 100 / profileList.List.Length);
                LaProfile profile = _application.LaDataProvider.FetchProfile(num);
                EntityTranslatorService.Translate(profile);
            }
            _application.ServerSettings.SyncNumbers.ProfileSyncNumber = profileList.MaxSequenceNumber;
        }

        #endregion

        #region -- Special Fees Synchronisation Method --

        /// <summary>
        /// Same batch pattern for special fees. The status shows each fee's Description.
        /// </summary>
        public void SynchroniseSpecialFees(int specialFeeSequenceNumber)
        {
            var specialFeeList = _application.LaDataProvider.FetchSpecialFees(specialFeeSequenceNumber);
            var specialFeeArrays = GeneralUtilities.SplitArray(specialFeeList.List);
            for (int i = 0; i < specialFeeArrays.Count; i++)
            {
                var specialFeeArray = specialFeeArrays[i];
                var specialFeeForEachRecords = _application.LaDataProvider.FetchSpecialFeesMultiple(specialFeeArray);
                for (var j = 0; j < specialFeeArray.Length; j++)
                {
                    var specialFeeForEachRecord = specialFeeForEachRecords.SpecialFees[j];
                    var displayText = string.Format("Extracting Special Fee Data {0} of {1}: {2}", i + 1, specialFeeArrays.Count, specialFeeForEachRecord.Description);
                    _application.ReportStatus(displayText);
                    _application.ReportProgress((j + 1) * 100 / specialFeeArray.Length);
                    EntityTranslatorService.Translate(specialFeeForEachRecord);
                }
            }
            _application.ServerSettings.SyncNumbers.SpecialFeeSyncNumber = specialFeeList.MaxSequenceNumber;
        }
        #endregion

        #region -- Staff Sync Method --

        /// <summary>
        /// for updated items use the seqNum = last modified
        /// </summary>
        /// <param name="seqNum"></param>
        public void SynchroniseStaff(int seqNum)
        {
            // Same batch pattern for staff records. The status shows each UserName, and the stored
            // staff sync number becomes the list's MaxSequenceNumber.
            var staffList = _application.LaDataProvider.FetchStaffList(seqNum);
            var staffArrays = GeneralUtilities.SplitArray(staffList.List);
            for (var i = 0; i < staffArrays.Count; i++)
            {
                var staffArray = staffArrays[i];
                var staffForEachRecords = _application.LaDataProvider.FetchStaffMultiple(staffArray);
                for (var j = 0; j < staffArray.Length; j++)
                {
                    var staffForEachRecord = staffForEachRecords.StaffMembers[j];
                    var displayText = string.Format("Extracting Staff Data {0} of {1}: {2}", i + 1, staffArrays.Count, staffForEachRecord.UserName);
                    _application.ReportStatus(displayText);
                    _application.ReportProgress((j + 1) * 100 / staffArray.Length);
                    EntityTranslatorService.Translate(staffForEachRecord);
                }
            }

            _application.ServerSettings.SyncNumbers.StaffSyncNumber = staffList.MaxSequenceNumber;
        }
        #endregion

        #region -- Tasks Synchronisation Method --

        /// <summary>
        /// Fetches the whole task list in one call and translates every task. A null Tasks array
        /// ends the method before the sync number is stored, so the next run tries again. An empty
        /// array stores MaxSequenceNumber without translating anything.
        /// </summary>
        public void SynchroniseTasks(int seqNum)
        {
            var taskList = _application.LaDataProvider.FetchTasks();
            if (taskList.Tasks == null)
                return;
            for (int j = 0; j < taskList.Tasks.Length; j++)
            {
                var task = taskList.Tasks[j];
                string displayText = string.Format("Extracting Task {0}. {1} of {2}", task.Code, j + 1, taskList.Tasks.Length);
                _application.ReportStatus(displayText);
                _application.ReportProgress((j + 1) * 100 / taskList.Tasks.Length);
                EntityTranslatorService.Translate(task);
            }

            _application.ServerSettings.SyncNumbers.TaskSyncNumber = taskList.MaxSequenceNumber;
            // In cache mode the task collection is marked as loaded, and the task auto-suggest
            // service is refreshed after every download.
            if (!_application.IsDatabaseReady)
                _application.Tasks.IsDataLoaded = true;
            TaskAutosuggestService.Refresh();
        }
        #endregion

        #region -- TimeEntries Sync Methods --

        /// <summary>
        /// sync all worksheets by staff since the last time sync
        /// </summary>
        public void SynchroniseTimeEntries()
        {
            // The thread id in the start and end log lines lets entries from overlapping runs be
            // matched up in the log.
            LogHelper.LogInfo("Time entries sync started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : ") + Thread.CurrentThread.ManagedThreadId);

            // True until any staff member's download fails. A false value ends the method with an
            // error status for the user; the exception itself is never rethrown.
            var swallowExceptionFlag = true;
            try
            {
                // Nothing is downloaded while disconnected, and no error status is shown in that
                // case.
                if (_application.LogOnManager.IsConnected)
                {
                    // In cache mode every worksheet staff member is downloaded, whatever kind of
                    // worksheet Owner is. Once the database is ready, only a staff worksheet or
                    // the incomplete worksheet triggers a download, and any other worksheet type
                    // downloads nothing.
                    if (!_application.IsDatabaseReady)
                    {
                        // in cache mode, ignore sequence number and process all time entries
                        foreach (var s in _application.Worksheets.WorksheetStaffMembers)
                        {
                            // A staff member that returns false does not stop the loop. A
                            // SynchronizationException for a missing sync record does stop it, and
                            // the catch below takes over.
                            if (!GetTimeEntryForStaff(s))
                                swallowExceptionFlag = false;
                        }

                        // The caching start date and the loaded flag are set after the loop, even
                        // when some staff members failed.
                        Owner.WorkSheetData.TimeEntries.StartCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays).Date;
                        Owner.WorkSheetData.TimeEntries.IsDataLoaded = true;
                    }
                    else if (Owner is WorksheetStaff)
                    {
                        // only one staff's data is downloaded
                        if (!GetTimeEntryForStaff(Owner.Staff))
                            swallowExceptionFlag = false;
                    }
                    else if (Owner is WorksheetIncomplete)
                    {
                        // all staff's worksheets need to be refreshed
                        foreach (var s in _application.Worksheets.WorksheetStaffMembers)
                            if (!GetTimeEntryForStaff(s))
                                swallowExceptionFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A thrown exception also leaves the remaining staff members unprocessed for this
                // run.
                swallowExceptionFlag = false;
                LogHelper.LogError("LacSynchroniser:SynchroniseTimeEntries() - Failed to synchronise time entry", ex);
            }

            LogHelper.LogInfo("Time entries sync ended: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : ") + Thread.CurrentThread.ManagedThreadId);

            if (!swallowExceptionFlag)
            {
                _application.ReportStatus("Error occurs when Timesheet attempts to synchronise with time entry data from LEAP Accounting.");
            }
        }

        /// <summary>
        /// Downloads one staff member's time entries changed since that member's own sync and
        /// invoice numbers, and merges them into Owner's data. It returns false when any record or
        /// chunk failed. In that case the numbers are not advanced, so the same range is requested
        /// on the next run.
        /// </summary>
        private bool GetTimeEntryForStaff(Staff s)
        {
            var swallowExceptionFlag = true;

            // Per-staff sync numbers live in ServerSettings. A missing record is thrown to the
            // caller instead of returning false, which ends the caller's loop.
            var syncNumbers = _application.ServerSettings.GetTimesheetSyncNumber(s.Id);
            if (syncNumbers == null)
                throw new SynchronizationException("LacSynchroniser:GetTimeEntryForStaff() - TimesheetSyncNumber not found");

            var staff = _application.StaffMembers.GetById(syncNumbers.StaffId);
            // A sync record whose staff member is not known locally counts as success, so it never
            // causes the caller's error status.
            if (staff == null)
                return true;

            // The request carries the staff member's ExternalId, both local numbers and the
            // DownloadDays setting. The reply gives the changed ids plus both server maxima.
            var list = _application.LaDataProvider.FetchTimeEntryList(staff.ExternalId, syncNumbers.SyncNumber, syncNumbers.InvoiceSyncNumber, _application.UserSettings.DownloadDays);

            LogHelper.LogInfo("Synchronizing TimeEntries for staff..." + staff.Id);
            // Nothing is downloaded when neither number trails. For example, SyncNumber 500
            // against a server max of 500, with invoice numbers 40 and 40, goes straight to the
            // final log line and returns true.
            if (syncNumbers.SyncNumber < list.MaxSequenceNumber || syncNumbers.InvoiceSyncNumber < list.InvoiceMaxSequenceNumber)
            {
                ISynchroniser.DisplaySynchronisationWarning(_application);

                var teArrays = GeneralUtilities.SplitArray(list.List);
                try
                {
                    for (var i = 0; i < teArrays.Count; i++)
                    {
                        var teArray = teArrays[i];
                        var teForEachRecords = _application.LaDataProvider.FetchTimeEntryMultiple(teArray);
                        for (var j = 0; j < teArray.Length; j++)
                        {
                            // Declared outside the try so the catch can log which entry failed. It
                            // stays 0 if the failure happens before the record is read.
                            var id = 0;
                            try
                            {
                                // When true, the merge at the end of this iteration is skipped. It
                                // is set when the entry's matter cannot be stored locally, or when
                                // the entry is the grid's active row and was handled there.
                                var exceptionOccurs = false;
                                var teForEachRecord = teForEachRecords.TimeEntries[j];
                                id = teForEachRecord.Id;

                                // An entry can point at a matter that has not been downloaded yet.
                                // That matter is fetched on demand and stored only when it has no
                                // statutory deposit and is not marked removed. Otherwise the entry
                                // is skipped, and because the success flag stays true, the sync
                                // numbers can still move past it.
                                if (teForEachRecord.MatterId > 0)
                                {
                                    var m = _application.Matters.GetByExternalId(teForEachRecord.MatterId);
                                    if (Matter.IsNullOrEmpty(m))
                                    {
                                        var laMatter = _application.LaDataProvider.FetchMatter(teForEachRecord.MatterId);
                                        try
                                        {
                                            if (laMatter != null && laMatter.StatutoryDeposit == 0 && laMatter.Removed == 0)
                                                EntityTranslatorService.Translate(laMatter);
                                            else
                                                exceptionOccurs = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            exceptionOccurs = true;
                                            LogHelper.LogError("LacSynchroniser:GetTimeEntryForStaff() - Error occurs when synchronising the new Matter", ex);
                                        }
                                    }
                                }

                                var displayText = string.Format("Extracting TimeEntry Data for {0} {1} of {2}: {3}", staff.Username, i + 1, teArrays.Count, teForEachRecord.Id);
                                // Before the first full synchronisation completes, progress is
                                // shown only when this worksheet belongs to the active user. After
                                // that it is shown only when the owning worksheet is active.
                                if (!_application.FirstSynchronisationCompleted)
                                {
                                    if (IsActiveUser)
                                    {
                                        _application.ReportStatus(displayText);
                                        _application.ReportProgress((j + 1) * 100 / teArray.Length);
                                    }
                                }
                                else if (Owner.IsActive)
                                {
                                    _application.ReportStatus(displayText);
                                    _application.ReportProgress((j + 1) * 100 / teArray.Length);
                                }

                                // When the time grid's active row is this entry, matched by
                                // ExternalId, the server copy is applied to that row here instead
                                // of through the merge. A running timer keeps the copy in a temp
                                // buffer through SaveTempEntry, while an idle entry clears its
                                // buffer and takes the server keys.
                                if (_application.ViewGrid.IsSelected)
                                {
                                    var timeEntry = _application.ActiveRow as TimeEntry;
                                    if (timeEntry != null)
                                        if (timeEntry.ExternalId == teForEachRecord.Id)
                                        {
                                            if (timeEntry.TimerState != TimeEntryTimerState.None)
                                                timeEntry.SaveTempEntry(teForEachRecord);
                                            else
                                            {
                                                timeEntry.ClearTempBuffer();
                                                timeEntry.UpdateTimeEntryKeys(teForEachRecord);
                                            }
                                            exceptionOccurs = true;
                                            timeEntry.IsSynchronising = false;
                                        }
                                }

                                // Merge for entries not handled above, looked up by UUID only
                                // within the owning worksheet's time entries.
                                if (!exceptionOccurs)
                                {
                                    // override with new values
                                    TimeEntry storedTe = null;
                                    if (Owner != null && Owner.WorkSheetData != null && Owner.WorkSheetData.TimeEntries != null)
                                        storedTe = Owner.WorkSheetData.TimeEntries.GetTimeEntryByUUID(teForEachRecord.UUID);
                                    if (storedTe != null)
                                    {
                                        // might be a dup
                                        storedTe.IsSynchronising = false;
                                        // A stored copy is taken out of its synchronising state
                                        // and its temp buffer is cleared before the server record
                                        // is applied.
                                        storedTe.ClearTempBuffer();

                                        // An idle stored entry keeps its local field values and
                                        // only takes the server keys. An entry with a timer state
                                        // gets the full server record through the translator.
                                        if (storedTe.TimerState == TimeEntryTimerState.None)
                                            storedTe.UpdateTimeEntryKeys(teForEachRecord);
                                        else
                                        {
                                            bool newVersionFlag;
                                            EntityTranslatorService.Translate(Owner, teForEachRecord, out newVersionFlag);
                                        }
                                    }
                                    else
                                    {
                                        // is it a new entry
                                        bool newVersionFlag;
                                        // No local match by UUID, so the record goes to the
                                        // translator with Owner. The returned newVersionFlag is
                                        // not read.
                                        EntityTranslatorService.Translate(Owner, teForEachRecord, out newVersionFlag);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // One bad record does not stop the chunk. It only stops the sync
                                // numbers from advancing, so the full list is requested again next
                                // time.
                                swallowExceptionFlag = false;
                                LogHelper.LogError("LacSynchroniser:GetTimeEntryForStaff() - Failed to process a time entry with ID: " + id, ex);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Reached when fetching a chunk fails, and any chunks after it are not
                    // processed.
                    swallowExceptionFlag = false;
                    LogHelper.LogError("LacSynchroniser:GetTimeEntryForStaff() - Failed to get a list of time entry IDs", ex);
                }

                // The numbers only move forward, and only after a clean pass. For example, local
                // 500 with server max 520 becomes 520, but a single failed record keeps 500.
                if (swallowExceptionFlag)
                {
                    if (syncNumbers.SyncNumber < list.MaxSequenceNumber)
                        syncNumbers.SyncNumber = list.MaxSequenceNumber;
                    if (syncNumbers.InvoiceSyncNumber < list.InvoiceMaxSequenceNumber)
                        syncNumbers.InvoiceSyncNumber = list.InvoiceMaxSequenceNumber;
                }
            }

            LogHelper.LogInfo("LacSynchroniser:GetTimeEntryForStaff() - Completed Synchronizing Time Entries...");
            return swallowExceptionFlag;
        }
        #endregion

        #region -- Cost Recoveries Sync Methods --

        /// <summary>
        /// sync all worksheets by staff since the last time sync
        /// </summary>
        public void SynchroniseCostRecoveries()
        {
            // Skipped entirely when cost recovery is switched off in the preferences Synchronise
            // stored. Otherwise it follows SynchroniseTimeEntries step for step, but calls
            // GetCostRecoveryForStaff and sets up the cost recoveries cache.
            if(!_application.ServerSettings.CostRecoveryEnabled)
            {
                LogHelper.LogInfo("Cost recoveries sync disabled by configuration");
                return;
            }

            LogHelper.LogInfo("Cost recoveries sync started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : ") + Thread.CurrentThread.ManagedThreadId);

            var swallowExceptionFlag = true;
            try
            {
                if (_application.LogOnManager.IsConnected)
                {
                    if (!_application.IsDatabaseReady)
                    {
                        // in cache mode, ignore sequence number and process all cost recoveries
                        foreach (var s in _application.Worksheets.WorksheetStaffMembers)
                        {
                            if (!GetCostRecoveryForStaff(s))
                                swallowExceptionFlag = false;
                        }

                        // As with time entries, the caching start date and loaded flag are set
                        // after the loop, even when some staff members failed.
                        Owner.WorkSheetData.CostRecoveries.StartCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays).Date;
                        Owner.WorkSheetData.CostRecoveries.IsDataLoaded = true;
                    }
                    else if (Owner is WorksheetStaff)
                    {
                        // only one staff's data is downloaded
                        if (!GetCostRecoveryForStaff(Owner.Staff))
                            swallowExceptionFlag = false;
                    }
                    else if (Owner is WorksheetIncomplete)
                    {
                        // all staff's worksheets need to be refreshed
                        foreach (var s in _application.Worksheets.WorksheetStaffMembers)
                            if (!GetCostRecoveryForStaff(s))
                                swallowExceptionFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                swallowExceptionFlag = false;
                LogHelper.LogError("LacSynchroniser:SynchroniseCostRecoveries() - Failed to synchronise cost recoveries", ex);
            }

            LogHelper.LogInfo("Cost recoveries sync ended: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : ") + Thread.CurrentThread.ManagedThreadId);

            if (!swallowExceptionFlag)
            {
                _application.ReportStatus("Error occurs when Timesheet attempts to synchronise with cost recoveries data from LEAP Accounting.");
            }
        }

        /// <summary>
        /// Follows GetTimeEntryForStaff using the cost recovery sequence and invoice numbers. It
        /// differs in how the grid's active row and locally stored copies are treated.
        /// </summary>
        private bool GetCostRecoveryForStaff(Staff s)
        {
            var syncNumbers = _application.ServerSettings.GetTimesheetSyncNumber(s.Id);
            if (syncNumbers == null)
                throw new SynchronizationException("LacSynchroniser:GetTimeEntryForStaff() - TimesheetSyncNumber not found");

            var staff = _application.StaffMembers.GetById(syncNumbers.StaffId);
            if (staff == null)
                return true;

            var list = _application.LaDataProvider.FetchCostRecoveryList(staff.ExternalId, syncNumbers.CostRecoveriesSequenceNumber, syncNumbers.CostRecoveriesInvoiceSequenceNumber, _application.UserSettings.DownloadDays);

            LogHelper.LogInfo("Synchronizing Cost Recoveries for staff..." + staff.Id);
            var swallowExceptionFlag = true;
            // Downloads only when either cost recovery number trails the server's maximum.
            // Otherwise it returns true without a warning.
            if (syncNumbers.CostRecoveriesSequenceNumber < list.MaxSequenceNumber || syncNumbers.CostRecoveriesInvoiceSequenceNumber < list.InvoiceMaxSequenceNumber)
            {
                ISynchroniser.DisplaySynchronisationWarning(_application);

                var crArrays = GeneralUtilities.SplitArray(list.List);
                try
                {
                    for (var i = 0; i < crArrays.Count; i++)
                    {
                        var crArray = crArrays[i];
                        var crForEachRecords = _application.LaDataProvider.FetchCostRecoveryMultiple(crArray);
                        for (var j = 0; j < crArray.Length; j++)
                        {
                            var id = 0;
                            try
                            {
                                var exceptionOccurs = false;

                                var crForEachRecord = crForEachRecords.CostRecoveries[j];
                                id = crForEachRecord.Id;

                                // A missing matter is fetched and stored under the same statutory
                                // deposit and removed rules as for time entries, and the record is
                                // skipped when the matter is refused.
                                if (crForEachRecord.MatterId > 0)
                                {
                                    var m = _application.Matters.GetByExternalId(crForEachRecord.MatterId);
                                    if (Matter.IsNullOrEmpty(m))
                                    {
                                        var laMatter =_application.LaDataProvider.FetchMatter(crForEachRecord.MatterId);
                                        try
                                        {
                                            if (laMatter != null && laMatter.StatutoryDeposit == 0 && laMatter.Removed == 0)
                                                EntityTranslatorService.Translate(laMatter);
                                            else
                                                exceptionOccurs = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            exceptionOccurs = true;
                                            LogHelper.LogError("LacSynchroniser:GetTimeEntryForStaff() - Error occurs when synchronising the new Matter", ex);
                                        }
                                    }
                                }

                                var displayText = string.Format("Extracting Cost Recovery Data for {0} {1} of {2}: {3}", staff.Username, i + 1, crArrays.Count, crForEachRecord.Id);
                                if (!_application.FirstSynchronisationCompleted)
                                {
                                    if (IsActiveUser)
                                    {
                                        _application.ReportStatus(displayText);
                                        _application.ReportProgress((j + 1) * 100 / crArray.Length);
                                    }
                                }
                                else if (Owner.IsActive)
                                {
                                    _application.ReportStatus(displayText);
                                    _application.ReportProgress((j + 1) * 100 / crArray.Length);
                                }

                                var viewHasCostRecovery = false;
                                // When the cost recovery grid's active row is this record, the
                                // server copy always goes to the row's temp buffer, whatever its
                                // state. The row stops waiting for a response, and the merge below
                                // is skipped.
                                if (_application.CostRecoveryGridView.IsSelected)
                                {
                                    var costRecovery = _application.CostRecoveryActiveRow as CostRecovery;
                                    if (costRecovery != null)
                                        if (costRecovery.ExternalId == crForEachRecord.Id)
                                        {
                                            costRecovery.SaveTempEntry(crForEachRecord);
                                            viewHasCostRecovery = true;
                                            costRecovery.WaitingForResponse = false;
                                        }
                                }

                                // Unlike the time entry merge, a stored copy found by UUID only
                                // has WaitingForResponse cleared. The full server record is then
                                // translated whether or not a stored copy was found.
                                if (!exceptionOccurs && !viewHasCostRecovery)
                                {
                                    CostRecovery storedCr = null;
                                    if (Owner != null && Owner.WorkSheetData != null && Owner.WorkSheetData.CostRecoveries != null)
                                        storedCr = Owner.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(crForEachRecord.UUIDString);
                                    if (storedCr != null)
                                    {
                                        //might be a dup : update exising
                                        storedCr.WaitingForResponse = false;
                                    }
            
                                     bool newVersionFlag;
                                     EntityTranslatorService.Translate(Owner, crForEachRecord, out newVersionFlag);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A per-record failure is logged and the loop moves on to the next
                                // record, but the sync numbers for this staff member stay where
                                // they were.
                                swallowExceptionFlag = false;
                                LogHelper.LogError("LacSynchroniser:GetCostRecoveryForStaff() - Failed to process a cost recovery with ID: " + id, ex);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    swallowExceptionFlag = false;
                    LogHelper.LogError("LacSynchroniser:GetTimeEntryForStaff() - Failed to get a list of time entry IDs", ex);
                }

                // Same forward-only rule as time entries: the numbers change only after a pass in
                // which every record succeeded.
                if (swallowExceptionFlag)
                {
                    if (syncNumbers.CostRecoveriesSequenceNumber < list.MaxSequenceNumber)
                        syncNumbers.CostRecoveriesSequenceNumber = list.MaxSequenceNumber;
                    if (syncNumbers.CostRecoveriesInvoiceSequenceNumber < list.InvoiceMaxSequenceNumber)
                        syncNumbers.CostRecoveriesInvoiceSequenceNumber = list.InvoiceMaxSequenceNumber;
                }
            }
            LogHelper.LogInfo("LacSynchroniser:GetTimeEntryForStaff() - Completed Synchronizing Time Entries...");
            return swallowExceptionFlag;
        }
        #endregion

        #region -- Save Entries To Server Methods --

        /// <summary>
        /// Scan through all registrations that were not saved to the server
        /// and are no longer active. Use a SendAndReceive (save) to get them
        /// resubmitted
        /// </summary>
        private void SaveTimeEntriesToServer()
        {
            // Resends entries saved locally that the server has not confirmed: dirty, not
            // synchronized, or not saved externally. It skips the grid's active row, matched by
            // UUID, and any entry already being synchronised. Only entries whose TimerState is not
            // None are saved. Any exception ends the scan and is only logged.
            try
            {
                List<TimeEntry> list = _application.TimeEntries.GetList();
                foreach (TimeEntry timeEntry in list)
                {
                    if (timeEntry.IsSavedLocally)
                    {
                        // only sync dirty registration entries
                        if (timeEntry.IsDirty || !timeEntry.IsSynchronized || !timeEntry.IsSavedExternally)
                        {
                            // skip the one that is still being edited
                            var timerEntryTmp = _application.ActiveRow as TimeEntry;
                            if (timerEntryTmp != null)
                            {
                                // Compared by UUID string, so the row being edited is left alone
                                // even when it meets every other condition.
                                if (!timeEntry.UUIDString.Equals(timerEntryTmp.UUIDString))
                                {
                                    if (!timeEntry.IsSynchronising)
                                        if (timeEntry.TimerState != TimeEntryTimerState.None)
                                            timeEntry.Save(false);
                                }
                            }
                            else if (!timeEntry.IsSynchronising)
                                if (timeEntry.TimerState != TimeEntryTimerState.None)
                                    timeEntry.Save(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LacSynchroniser:SaveTimeEntriesToServer - Error occurs in saving time entry to server", ex);
            }
        }

        /// <summary>
        /// Scan through all registrations that were not saved to the server
        /// and are no longer active. Use a SendAndReceive (save) to get them
        /// resubmitted
        /// </summary>
        private void SaveCostRecoveriesToServer()
        {
            // Uses the same selection, without the synchronized check and without the timer
            // condition. There is no local catch, so an exception here reaches Synchronise's
            // handlers and ends that run.
            List<CostRecovery> list = _application.CostRecoveries.ToList();
            foreach (CostRecovery costRecovery in list)
            {
                if (costRecovery.IsSavedLocally)
                {
                    // only sync dirty registration entries
                    if (costRecovery.IsDirty || !costRecovery.IsSavedExternally)
                    {
                        // skip the one that is still being edited
                        var crTmp = _application.CostRecoveryActiveRow as CostRecovery;
                        if (crTmp != null)
                        {
                            // The cost recovery row currently being edited is skipped, matched by
                            // UUID string.
                            if (!costRecovery.UUIDString.Equals(crTmp.UUIDString))
                            {
                                if (!costRecovery.IsSynchronising)
                                    costRecovery.Save(false);
                            }
                        }
                        else if (!costRecovery.IsSynchronising)
                            costRecovery.Save(false);
                    }
                }
            }
        }
        #endregion

        #region -- Interaction with LAC --

        #region -- Auditling from Web Service --
        /// <summary>
        /// Static, so subscribers receive the audit text from every SaveTimeEntry call on any
        /// instance. The text describes the entry sent plus the server's CodeUnique and
        /// LacSeqNumber.
        /// </summary>
        public static event Action<string> AuditEvent;
        #endregion

        /// <summary>
        /// Sends one time entry to the server and copies the returned keys back into it. When the
        /// keys come back non-positive, it fetches the server copy by ExternalId and tries once
        /// more; if that also fails, it keeps the server's version. The entry's UUID is always
        /// removed from the application's registered list at the end.
        /// </summary>
        public override void SaveTimeEntry(TimeEntry timeEntryToSynch)
        {
            var uuidStr = timeEntryToSynch.UUID.ToString();
            // Locking the entry object serialises concurrent saves of the same entry, so two calls
            // cannot interleave their key updates.
            lock (timeEntryToSynch)
            {
                LogHelper.LogInfo("LacSynchroniser:SaveTimeEntry - Saving Time Entry to LAC: UUID {" + uuidStr + "} CodeUnique {" + timeEntryToSynch.ExternalId + "} ... Stack: " + StackTracer.StackTrace);
                var sb = new StringBuilder();
                sb.AppendLine("Sending updated time entry to LAC.");
                sb.AppendLine(AuditTrailListener.TimeEntryToString(timeEntryToSynch));
                try
                {
                    // Swallow the duplicates
                    if (_application.IsTimeEntryUUIDDuplicated(timeEntryToSynch))
                    {
                        // A duplicated UUID is dropped only when the entry has no server id yet,
                        // which avoids creating a second server record. A duplicate of an entry
                        // the server already knows is still sent as an update.
                        if (timeEntryToSynch.ExternalId == 0) // only do this for new entries only
                        {
                            LogHelper.LogError("LacSynchroniser:SaveTimeEntry() - Timesheet attempts to save the same entry to the accounting server.");
                            return;
                        }
                    }

                    // A null reply ends the save without logging, auditing, or marking the entry
                    // clean.
                    var savedTime = _application.LaDataProvider.SaveTimeEntry(EntityTranslatorService.Translate(timeEntryToSynch));
                    if (savedTime == null)
                        return;

                    sb.AppendFormat("Result: CU:{0} LacSeqNumber:{1}\n", savedTime.CodeUnique, savedTime.LacSeqNumber);

                    // The handler is copied to a local first, so a subscriber removed between the
                    // null check and the call cannot cause a null invocation.
                    var handler = AuditEvent;
                    if (handler != null)
                        handler(sb.ToString());


                    // Both server keys must be positive. The entry then takes the server id,
                    // sequence number and invoice status number, is marked synchronized, is
                    // persisted locally through BusinessLogic, and is only then marked clean.
                    if (savedTime.CodeUnique > 0 && savedTime.LacSeqNumber > 0)
                    {
                        timeEntryToSynch.ExternalId = savedTime.CodeUnique;
                        timeEntryToSynch.LacSeqNumber = savedTime.LacSeqNumber;
                        timeEntryToSynch.InvStatusSeqNumber = savedTime.InvStatusSeqNumber;
                        timeEntryToSynch.Synchronize();
                        var timeEntry = EntityTranslatorService.TranslateTsToLLBL(timeEntryToSynch);
                        BusinessLogic.SaveTimeEntry(timeEntry);
                        timeEntryToSynch.MarkClean();

                        LogHelper.LogInfo("LacSynchroniser:SaveTimeEntry - Item saved to the server. UUID: {" + timeEntryToSynch.UUIDString + "} CodeUnique {" + timeEntryToSynch.ExternalId + "}");
                    }
                    else
                    {
                        // something went wrong, try and re-get the latest version of the time entry
                        LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Failed to save time entry due to seq number corruption.");
                        try
                        {
                            // Recovery needs a known server id. A new entry whose first save
                            // returned bad keys is only logged.
                            if (timeEntryToSynch.ExternalId > 0)
                            {
                                var id = new int[] { timeEntryToSynch.ExternalId };
                                var list = _application.LaDataProvider.FetchTimeEntryMultiple(id);
                                // Exactly one record must come back. Its keys are applied locally
                                // and the entry is sent a second time.
                                if (list != null && list.TimeEntries != null && list.TimeEntries.Length == 1)
                                {
                                    timeEntryToSynch.UpdateTimeEntryKeys(list.TimeEntries[0]);
                                    var savedItem2 = _application.LaDataProvider.SaveTimeEntry(EntityTranslatorService.Translate(timeEntryToSynch));

                                    if (savedItem2.CodeUnique > 0 && savedItem2.LacSeqNumber > 0)
                                    {
                                        timeEntryToSynch.ExternalId = savedItem2.CodeUnique;
                                        timeEntryToSynch.LacSeqNumber = savedItem2.LacSeqNumber;
                                        timeEntryToSynch.InvStatusSeqNumber = savedItem2.InvStatusSeqNumber;
                                        timeEntryToSynch.Synchronize();
                                        var timeEntry = EntityTranslatorService.TranslateTsToLLBL(timeEntryToSynch);
                                        BusinessLogic.SaveTimeEntry(timeEntry);
                                        timeEntryToSynch.MarkClean();

                                        LogHelper.LogInfo("LacSynchroniser:SaveTimeEntry - Item saved to the server. UUID: {" + timeEntryToSynch.UUIDString + "} CodeUnique {" + timeEntryToSynch.ExternalId + "}");
                                    }
                                    else
                                    {
                                        // The second attempt also failed, so the local entry is
                                        // overwritten with the server's copy, marked synchronized
                                        // and clean, and persisted. Any local edits are replaced
                                        // by the server version.
                                        timeEntryToSynch.Translate(list.TimeEntries.ElementAt(0));
                                        timeEntryToSynch.Synchronize();
                                        timeEntryToSynch.MarkClean();
                                        var timeEntry = EntityTranslatorService.TranslateTsToLLBL(timeEntryToSynch);
                                        BusinessLogic.SaveTimeEntry(timeEntry);
                                    }
                                }
                                else
                                    LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Failed to retreive the latest version of time entry item from server as multiple items returns.");
                            }
                            else
                                LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Failed to re-retreive the latest version of time entry item as external id is invalid in DB.");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Failed to re-retreive the latest version of time entry item due to exception.", ex);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is caught here so the general handler below does not log it;
                    // the finally still runs.
                    ;
                }
                catch (InvalidConnectionIdException ex)
                {
                    // An invalid connection id is reported in the status bar and logged, and the
                    // server detector's connection is reset.
                    _application.ReportStatus("Invalid LEAP Accounting Connection Id.");
                    LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Connection error", ex);
                    LogHelper.LogError(ex);
                    _application.ServerDetector.ResetConnection();
                }
                catch (LicenseException ex)
                {
                    LogHelper.LogError("LacSynchroniser:SaveTimeEntry - License error", ex);
                    LogHelper.LogError(ex);
                    _application.OnLicenseError();
                }
                catch (WebException ex)
                {
                    // Network failures are only logged here. Unlike Synchronise, no server
                    // rediscovery is attempted.
                    LogHelper.LogError("LacSynchroniser:SaveTimeEntry - Network error", ex);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("LacSynchroniser:SaveTimeEntry - General exception", ex);
                }
                finally
                {
                    // Runs on every path, including the duplicate and null-reply returns inside
                    // the try.
                    _application.RemoveGuidFromRegisteredList(uuidStr);
                }
            }
        }

        /// <summary>
        /// Sends one cost recovery, following the same flow as SaveTimeEntry: duplicate check,
        /// save, copy back the keys, and one retry from the server copy. Differences: a null reply
        /// is logged, no audit event is raised, and a thread abort is not caught on its own but
        /// falls to the general handler.
        /// </summary>
        public override void SaveCostRecovery(CostRecovery costRecoveryToSynch)
        {
            var uuidStr = costRecoveryToSynch.UUID.ToString();
            lock (costRecoveryToSynch)
            {
                try
                {
                    // Swallow the duplicates
                    if (_application.IsCostRecoveryUUIDDuplicated(costRecoveryToSynch))
                    {
                        // As with time entries, a duplicated UUID is dropped only for a record
                        // that has no server id yet.
                        if (costRecoveryToSynch.ExternalId == 0) // only do this for new entries only
                        {
                            return;
                        }
                    }

                    var savedCostRecovery = _application.LaDataProvider.SaveCostRecovery(EntityTranslatorService.Translate(costRecoveryToSynch));
                    if (savedCostRecovery == null)
                    {
                        LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Failed to re-retreive the latest version of cost recovery item due to invalid result returned.");
                        return;
                    }

                    // The keys are copied and the record is marked Synchronized, persisted through
                    // BusinessLogic, and then marked clean.
                    if (savedCostRecovery.CodeUnique > 0 && savedCostRecovery.LacSeqNumber > 0)
                    {
                        costRecoveryToSynch.ExternalId = savedCostRecovery.CodeUnique;
                        costRecoveryToSynch.LacSeqNumber = savedCostRecovery.LacSeqNumber;
                        costRecoveryToSynch.InvStatusSeqNumber = savedCostRecovery.InvStatusSeqNumber;
                        costRecoveryToSynch.Synchronized();

                        var persistCostReoovery = EntityTranslatorService.TranslateTsToLLBL(costRecoveryToSynch);
                        BusinessLogic.SaveCostRecovery(persistCostReoovery);
                        costRecoveryToSynch.MarkClean();
                    }
                    else
                    {
                        // something went wrong, try and re-get the latest version of the cost recovery
                        LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Failed to save cost recovery due to seq number corruption.");
                        try
                        {
                            // A record with no server id cannot be fetched again, so recovery
                            // stops here after logging.
                            if (costRecoveryToSynch.ExternalId == 0)
                            {
                                LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Failed to retreive the latest version of cost recovery item from server as multiple items returns.");
                                return;
                            }

                            var id = new int[] { costRecoveryToSynch.ExternalId };
                            var list = _application.LaDataProvider.FetchCostRecoveryMultiple(id);
                            // Exactly one server record must come back. Its keys are applied and
                            // the record is saved a second time.
                            if (list != null && list.CostRecoveries != null && list.CostRecoveries.Length == 1)
                            {
                                costRecoveryToSynch.UpdateCostRecoveryKeys(list.CostRecoveries[0]);
                                var savedItem2 = _application.LaDataProvider.SaveCostRecovery(EntityTranslatorService.Translate(costRecoveryToSynch));

                                if (savedItem2.CodeUnique > 0 && savedItem2.LacSeqNumber > 0)
                                {
                                    costRecoveryToSynch.ExternalId = savedItem2.CodeUnique;
                                    costRecoveryToSynch.LacSeqNumber = savedItem2.LacSeqNumber;
                                    costRecoveryToSynch.InvStatusSeqNumber = savedItem2.InvStatusSeqNumber;
                                    costRecoveryToSynch.Synchronized();
        
                                    var costRecovery = EntityTranslatorService.TranslateTsToLLBL(costRecoveryToSynch);
                                    BusinessLogic.SaveCostRecovery(costRecovery);
                                    costRecoveryToSynch.MarkClean();
                                }
                                else
                                {
                                    // The second save also failed, so the local record is replaced
                                    // by the server copy and persisted.
                                    costRecoveryToSynch.Translate(list.CostRecoveries.ElementAt(0));
                                    costRecoveryToSynch.MarkClean();
                                    costRecoveryToSynch.Synchronized();

                                    var costRecovery = EntityTranslatorService.TranslateTsToLLBL(costRecoveryToSynch);
                                    BusinessLogic.SaveCostRecovery(costRecovery);
                                }
                            }
                            else
                                LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Failed to re-retreive the latest version of cost recovery item as external id is invalid in DB.");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Failed to re-retreive the latest version of cost recovery item due to exception.", ex);
                        }
                    }
                }
                catch (InvalidConnectionIdException ex)
                {
                    LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Invalid connection is detected.", ex);
                    // The server detector's connection is reset, as in the other handlers for an
                    // invalid connection id.
                    _application.ServerDetector.ResetConnection();
                }
                catch (LicenseException)
                {
                    LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Invalid license error is detected.");
                    _application.OnLicenseError();
                }
                catch (WebException)
                {
                    LogHelper.LogError("LacSynchroniser:SaveCostRecovery - Network error is detected.");
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("LacSynchroniser:SaveCostRecovery - General exception", ex);
                }
                finally
                {
                    _application.RemoveGuidFromRegisteredList(uuidStr);
                }
            }
        }

        /// <summary>
        /// Builds the recent activity list for a matter from the server's time entries. The result
        /// is never null: it is empty on failure, or partial when a failure happens part way
        /// through.
        /// </summary>
        public override List<RecentActivity> FetchRecentTimeEntries(int activeMatterId)
        {
            var recentRecords = new List<RecentActivity>();
            try
            {
                var list = _application.LaDataProvider.FetchMatterTimeEntryList(activeMatterId, 8);
                // A null list or an empty id list returns the empty result without a second server
                // call.
                if (list != null && list.List.Length > 0)
                {
                    var teForEachRecords = _application.LaDataProvider.FetchTimeEntryMultiple(list.List);
                    for (var i = 0; i < teForEachRecords.TimeEntries.Length; i++)
                    {
                        var laTimeEntry = teForEachRecords.TimeEntries[i];
                        // Each server record is converted with Owner for display and is not stored
                        // locally.
                        var timeEntry = laTimeEntry.ToTimeEntry(Owner);
                        recentRecords.Add(new RecentActivity(timeEntry, RecentActivityType.TimeEntry));
                        // An entry with comments appears twice, once as a time entry and once as a
                        // narrative, so the list can be longer than the number of entries.
                        if (timeEntry.HasComments)
                        {
                            recentRecords.Add(new RecentActivity(timeEntry, RecentActivityType.Narrative));
                        }
                    }
                }
            }
            catch (InvalidConnectionIdException icidex)
            {
                LogHelper.LogError("LacSynchroniser:FetchRecentTimeEntries - Invalid connection ID", icidex);
                // Same connection reset as in Synchronise; the activities gathered so far are
                // still returned.
                _application.ServerDetector.ResetConnection();
            }
            catch (Exception ex)
            {
                // Any other failure is only logged as a warning, and whatever was added before it
                // is returned.
                LogHelper.LogWarning("ViewMatterInfo.RefreshMostRecent() - CONNECT/DISCONNECT", ex);
            }

            return recentRecords;
        }

        /// <summary>
        /// Builds the recent activity list for a matter from the server's cost recoveries. There is
        /// one row per record, typed by its expense kind, and the same empty-or-partial result
        /// rules apply as for time entries.
        /// </summary>
        public override List<RecentActivity> FetchRecentCostRecoveries(int activeMatterId)
        {
            var recentRecords = new List<RecentActivity>();
            try
            {
                var list = _application.LaDataProvider.FetchMatterCostRecoveryList(activeMatterId, 8);
                // A null list or an empty id list returns the empty result.
                if (list != null && list.List.Length > 0)
                {
                    var crForEachRecords = _application.LaDataProvider.FetchCostRecoveryMultiple(list.List);
                    for (var i = 0; i < crForEachRecords.CostRecoveries.Length; i++)
                    {
                        var laCostRecovery = crForEachRecords.CostRecoveries[i];
                        var costRecovery = laCostRecovery.ToCostRecovery(Owner);

                        // Supplier orders and sundries get their own activity types. Every other
                        // expense type, including values added later, is shown as a personal
                        // expense.
                        if(costRecovery.PersonalExpense == ExpenseType.SupplierOrder)
                        {
                            recentRecords.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.SupplierOrder));
                        }
                        else if(costRecovery.PersonalExpense == ExpenseType.Sundry)
                        {
                            recentRecords.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.CostRecovery));
                        }
                        else
                        {
                            recentRecords.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.PersonalExpense));
                        }
                    }
                }
            }
            catch (InvalidConnectionIdException icidex)
            {
                LogHelper.LogError("LacSynchroniser:FetchRecentTimeEntries - Invalid connection ID", icidex);
                _application.ServerDetector.ResetConnection();
            }
            catch (Exception ex)
            {
                // Any other failure is only logged as a warning, and the records gathered so far
                // are returned.
                LogHelper.LogWarning("CostRecoveryViewMatterInfo.RefreshMostRecent() - CONNECT/DISCONNECT", ex);
            }

            return recentRecords;
        }

        #endregion
    }
}

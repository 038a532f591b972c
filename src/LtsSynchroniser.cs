/*
 * Keeps a worksheet's time entries, cost recoveries and reference data in step with a remote
 * timesheet server reached through _application.LtsDataProvider. A shared listener held in
 * SynchroniserManager raises an event, and Update polls against the PTSSynchroniseDurationInMs
 * setting; both lead to Synchronise. Synchronise authenticates, pushes changed local records,
 * refreshes server settings, pulls each reference kind whose server sequence number is ahead, then
 * pulls entries per staff member. SaveTimeEntry and SaveCostRecovery send single records and mark
 * them pending. The pull side reconciles server copies against those pending records, the active
 * grid row and a retry count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Leap.Timesheet.ObjectModel.DataObjects.Server;
using Leap.Timesheet.Common;
using Leap.Timesheet.Synchronisation.Receiver;
using System.Configuration;

using Leap.Timesheet.Client.Data;
using NHibernate;
using NHibernate.Criterion;

using Leap.Timesheet.Client.Data.BusinessObjects;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Instance state belongs to one worksheet owner, but the listener and its active flag are
    /// static members of SynchroniserManager, so Stop or ForcedStop on any instance discards the
    /// listener for all of them. Update, Start, Stop and the listener handler lock on this
    /// instance, while Synchronise additionally serialises whole passes on _synchronisationLock.
    /// </summary>
    public class LtsSynchroniser : ISynchroniser
    {
        #region Constructors
        /// <summary>
        /// Owner goes to the base class and is read back through Owner; the application supplies
        /// the data provider, authentication, server settings and the status and progress reporting
        /// used throughout.
        /// </summary>
        public LtsSynchroniser(Application application, Worksheet owner)
            : base(owner)
        {
            _application = application;
        }
        #endregion

        #region Properties

        /// <summary>
        /// True only while the body of Synchronise runs: it is set after the lockout and owner
        /// checks and cleared in that method's finally block. Update and the listener handler read
        /// it to avoid starting a pass while one is running, but Synchronise itself does not check
        /// it.
        /// </summary>
        private bool _isSynchronising = false;
        private readonly Application _application;

        /// <summary>
        /// Outside code can set this flag; while it is true, Update and the listener event handler
        /// do not call Synchronise, though a direct call to Synchronise still runs.
        /// </summary>
        public bool IsSynchronising
        {
            get { return _isSynchronising; }
            set { _isSynchronising = value; }
        }
        /// <summary>
        /// Compares the owner worksheet's staff Id with the application's active user Id. A missing
        /// owner or staff yields false; an exception from the comparison, such as the one thrown
        /// when ActiveUser is null, is logged and also yields false. Entry progress is shown
        /// through this check only until the first synchronisation has completed.
        /// </summary>
        private bool IsActiveUser
        {
            get
            {
                bool isActiveUser = false;
                try
                {
                    if (Owner != null && Owner.Staff != null && Owner.Staff.Id == _application.ActiveUser.Id)
                        isActiveUser = true;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Error occurs when determining the active user.", ex);
                }

                return isActiveUser;
            }
        }

        /// <summary>
        /// Returns the owner's dictionary keyed by UUID string, so entries added here are visible
        /// to the worksheet. With no owner, each read returns a new empty dictionary, so adds and
        /// removes made then do not last beyond the call and pending lookups find nothing.
        /// </summary>
        private SortedDictionary<string, TimeEntry> PendingTimeEntries
        {
            get
            {
                if (Owner == null)
                    return new SortedDictionary<string, TimeEntry>();

                return Owner.PendingTimeEntries;
            }
        }
        /// <summary>
        /// Same rule as PendingTimeEntries, for cost recoveries: the owner's dictionary when there
        /// is an owner, otherwise a new empty one on each read.
        /// </summary>
        private SortedDictionary<string, CostRecovery> PendingCostRecoveries
        {
            get
            {
                if (Owner == null)
                    return new SortedDictionary<string, CostRecovery>();

                return Owner.PendingCostRecoveries;
            }
        }

        /// <summary>
        /// Starts at construction time, so the first timed pass waits a full interval; Synchronise
        /// resets it just before authenticating in each pass that gets past the lockout and owner
        /// checks. Example: with a 60000 ms setting and construction at 10:00:00, IsExpired first
        /// reports true after 10:01:00.
        /// </summary>
        private DateTime _lastSyncTime = DateTime.Now;

        /// <summary>
        /// Reads every stored TimeEntryPendingSynchroniseEntity row through DOHelper each time the
        /// property is read; those rows are written by RegisterFailedUpdateForTimeEntryInSync and
        /// deleted by UnRegisterFailedUpdateForTimeEntryInSync.
        /// </summary>
        private List<TimeEntryPendingSynchroniseEntity> GetFailedTimeEntryInSync
        {
            get
            {
                return DOHelper.GetAllTimeEntryPendingSynchronise();
            }
        }
        /// <summary>
        /// Converts the ExternalId of every non-null stored row to an int, in list order. Duplicate
        /// ids are kept, and a null list gives an empty result rather than null.
        /// </summary>
        private List<int> GetFailedTimeEntryCodeUniqueList
        {
            get
            {
                List<TimeEntryPendingSynchroniseEntity> timeEntryInSyncLs = this.GetFailedTimeEntryInSync;
                List<int> ret = new List<int>();

                if (timeEntryInSyncLs != null)
                {
                    for (int i = 0; i < timeEntryInSyncLs.Count; i++)
                    {
                        TimeEntryPendingSynchroniseEntity timeEntryInSync = timeEntryInSyncLs.ElementAt(i);
                        if (timeEntryInSync != null)
                        {
                            ret.Add(Convert.ToInt32(timeEntryInSync.ExternalId));
                        }
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Property that returns true if synchronisation duration has expired, false if not
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // Any exception in the try is swallowed by the empty catch and leaves this false.
                // That includes a missing PTSSynchroniseDurationInMs setting, where ToString runs
                // on null, and a value that is not an integer. In those cases Update never starts
                // a timed pass.
                bool isExpired = false;
                try
                {
                    // fetch the synchronise duration in ms
                    int iSynchroniseDurationInMs = Convert.ToInt32(ConfigurationManager.AppSettings["PTSSynchroniseDurationInMs"].ToString());

                    // get the current datetime
                    DateTime currentTime = DateTime.Now;

                    // A clock moved backwards would otherwise give a negative span that never
                    // exceeds the duration. Example: last sync at 10:05 and the clock set back to
                    // 09:00 make currentTime earlier, so the pass is due at once.
                    if (currentTime < _lastSyncTime)
                    {
                        // date time has been changed, resynch immediately
                        isExpired = true;
                    }
                    else
                    {
                        // see if synchronise duration has elapsed
                        TimeSpan ts = currentTime.Subtract(_lastSyncTime);

                        // if true, return false, if not return true
                        if (ts.TotalMilliseconds > iSynchroniseDurationInMs)
                        {
                            // The comparison is strict: with a 30000 ms duration, an elapsed time
                            // of exactly 30000 ms is not expired, while 30001 ms is.
                            isExpired = true;
                        }
                    }
                }
                catch
                {
                }

                return isExpired;
            }
        }
        #endregion

        #region Methods
        #region Start/Stop

        /// <summary>
        /// Marks the shared listener active and creates it on first use with the integer firm code.
        /// Every call subscribes this instance's handler again, even when the listener already
        /// existed.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                SynchroniserManager.IsListenerActive = true;

                // If the singleton hasn't been create ... set flag so that Start is called later
                bool bStartListener = false;
                if (SynchroniserManager.Listener == null)
                {
                    SynchroniserManager.Listener = new SynchroniseListener(_application.ServerSettings.FirmCodeInt);
                    bStartListener = true;
                }

                SynchroniserManager.Listener.SynchroniseNowEvent += new SynchroniseListener.SynchroniseEventHandler(m_SynchroniseListener_SynchroniseNowEvent);
                // Start is called only on a listener created by this call; an existing listener is
                // not started again. If starting fails, the exception leaves the new listener in
                // SynchroniserManager.Listener, so a later Start does not try to start it again.
                if (bStartListener && !SynchroniserManager.Listener.Start(_application.TimesheetGuid))
                    throw new ApplicationException("Start() - Unable to start Lts Listener");
            }
        }

        /// <summary>
        /// Runs on the caller's thread while holding the lock on this instance, so a due pass
        /// blocks Stop and the listener handler until it finishes. It first renews an expired
        /// listener, then calls Synchronise when IsExpired reports that the interval has passed.
        /// Nothing happens while a pass is marked in progress or after Stop has cleared the
        /// listener.
        /// </summary>
        public void Update()
        {
            lock (this)
            {
                if (!_isSynchronising)
                {
                    if (SynchroniserManager.Listener != null)
                        if (SynchroniserManager.Listener.IsExpired)
                        {
                            // A failed renewal throws ApplicationException out of Update, so no
                            // pass runs on this call.
                            if (!SynchroniserManager.Listener.Renew(_application.TimesheetGuid))
                                throw new ApplicationException("Update() - Unable to start Lts Listener");
                        }
                    if (SynchroniserManager.Listener != null)
                        if (IsExpired)
                            if (!_isSynchronising)
                            {
                                this.Synchronise();
                            }
                }
            }
        }

        /// <summary>
        /// Because the listener is shared, stopping it here stops notifications for every instance;
        /// the next Start creates and starts a new one with the current firm code.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                SynchroniserManager.IsListenerActive = false;

                if (SynchroniserManager.Listener != null)
                {
                    SynchroniserManager.Listener.Stop();
                    SynchroniserManager.Listener = null;
                }
            }
        }

        /// <summary>
        /// Does the same as Stop without taking the lock on this instance, so it does not wait for
        /// a pass that Update or the listener handler is running under that lock.
        /// </summary>
        public void ForcedStop()
        {
            SynchroniserManager.IsListenerActive = false;

            if (SynchroniserManager.Listener != null)
            {
                SynchroniserManager.Listener.Stop();
                SynchroniserManager.Listener = null;
            }
        }

        /// <summary>
        /// Raised by the shared listener, on whatever thread it uses. The pass runs under this
        /// instance's lock and is skipped when Stop has already cleared the listener or a pass is
        /// marked in progress.
        /// </summary>
        private void m_SynchroniseListener_SynchroniseNowEvent(object sender, EventArgs e)
        {
            lock (this)
            {
                if (SynchroniserManager.Listener != null)
                    if (!_isSynchronising)
                    {
                        Synchronise();
                    }
            }
        }
        #endregion

        #region Pending List
        /// <summary>
        /// Every entry with a UUID is marked as waiting for a server response, but it enters the
        /// pending dictionary only once it has a server id (ExternalId &gt; 0). SaveTimeEntry calls
        /// this before the server replies, so a brand-new entry is waiting but not pending on its
        /// first save. A second add for the same UUID replaces the stored instance.
        /// </summary>
        public void AddTimeEntryToPending(TimeEntry oEntry)
        {
            if (oEntry != null && !string.IsNullOrEmpty(oEntry.UUIDString))
            {
                oEntry.WaitingForResponse = true;
                if (oEntry.ExternalId > 0)
                {
                    if (!PendingTimeEntries.ContainsKey(oEntry.UUIDString))
                    {
                        PendingTimeEntries.Add(oEntry.UUIDString, oEntry);
                    }
                    else
                    {
                        PendingTimeEntries[oEntry.UUIDString] = oEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the waiting flag on the passed object and on the stored instance, which can be a
        /// different object with the same UUID. An unknown UUID clears only the passed object's
        /// flag; null or an empty UUID does nothing.
        /// </summary>
        public void RemoveTimeEntryFromPendingList(TimeEntry oEntry)
        {
            if (oEntry != null && !string.IsNullOrEmpty(oEntry.UUIDString))
            {
                oEntry.WaitingForResponse = false;
                if (PendingTimeEntries.ContainsKey(oEntry.UUIDString))
                {
                    PendingTimeEntries[oEntry.UUIDString].WaitingForResponse = false;
                    PendingTimeEntries.Remove(oEntry.UUIDString);
                }
            }
        }

        /// <summary>
        /// Same rules as AddTimeEntryToPending: waiting is set for any recovery with a UUID, the
        /// dictionary entry is added only once ExternalId is positive, and a repeated UUID replaces
        /// the stored instance.
        /// </summary>
        public void AddCostRecoveryToPending(CostRecovery oEntry)
        {
            if (oEntry != null && !string.IsNullOrEmpty(oEntry.UUIDString))
            {
                oEntry.WaitingForResponse = true;
                if (oEntry.ExternalId > 0)
                {
                    if (!PendingCostRecoveries.ContainsKey(oEntry.UUIDString))
                    {
                        PendingCostRecoveries.Add(oEntry.UUIDString, oEntry);
                    }
                    else
                    {
                        PendingCostRecoveries[oEntry.UUIDString] = oEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as RemoveTimeEntryFromPendingList; ProcessCostRecoveryFromServer passes null
        /// when the server record had no local counterpart, and null does nothing here.
        /// </summary>
        public void RemoveCostRecoveryFromPendingList(CostRecovery oEntry)
        {
            if (oEntry != null && !string.IsNullOrEmpty(oEntry.UUIDString))
            {
                oEntry.WaitingForResponse = false;
                if (PendingCostRecoveries.ContainsKey(oEntry.UUIDString))
                {
                    PendingCostRecoveries[oEntry.UUIDString].WaitingForResponse = false;
                    PendingCostRecoveries.Remove(oEntry.UUIDString);
                }
            }
        }

        #endregion

        #region Synchronise
        /// <summary>
        /// Forces the time entries in a worksheet to be synchronised with the timesheet server
        /// </summary>
        public override void Synchronise()
        {
            // Serialises whole passes. Update and the listener handler also hold this instance's
            // lock around the call, but a direct call takes only this one.
            lock (_synchronisationLock)
            {
                // Only a server status of PTS starts a pass. Any other status returns without
                // touching _lastSyncTime, so IsExpired stays true and each Update call tries
                // again.
                if (_application.ServerDetector.ServerStatus == ServerStatus.PTS)
                {
                    // Lockout mode and the local data file are refreshed before the lockout test,
                    // so a lockout set on the server takes effect in this same pass.
                    _application.LtsDataProvider.FetchLockoutMode(_application.Authentication);
                    _application.LogOnManager.UpdateLocalDataFileForPTS();

                    // A lockout reported by the provider or by the client setting stops the pass
                    // before _isSynchronising or _lastSyncTime change, and before the try whose
                    // finally reports completion.
                    if (LtsDataProvider.IsLockedOut ||
                        _application.TimesheetClientLockOutMode)
                    {
                        _application.ReportStatus("Portable Timesheet Server is in Logout mode.");
                        return;
                    }

                    Console.WriteLine("Synchronising with LTS...");
                    // Without an owner worksheet and its data nothing is synchronised, and
                    // _lastSyncTime is again left as it was.
                    if (Owner != null && Owner.WorkSheetData != null)
                    {
                        _isSynchronising = true;
                        try
                        {
                            // Set before any network call, so a pass that fails authentication or
                            // throws still waits a full interval before Update tries again.
                            _lastSyncTime = DateTime.Now;

                            bool authenticationSuccessfull = false;
                            // A failed authentication returns from inside the try, so the finally
                            // still reports completion and clears _isSynchronising.
                            authenticationSuccessfull = _application.LtsDataProvider.Authenticate(_application.Authentication);
                            if (!authenticationSuccessfull)
                                return;  // Break not successfull

                            // Save TimeEntries and CostRecoveries to Lacs
                            this.SaveTimeEntriesToServer();
                            // Pushing comes first, and each push method catches and logs its own
                            // exceptions, so a failed push does not stop the pull that follows.
                            this.SaveCostRecoveriesToServer();

                            // Fetch latest Server Settings
                            LaServerSetting ls = _application.LtsDataProvider.GetLacServerSetting(_application.Authentication);
                            // Without server settings the pass ends here, so neither reference
                            // data nor entries are pulled in this pass.
                            if (ls == null)
                                return;

                            // These values replace the locally held settings field by field;
                            // FirmCode is stored as a string, while Start builds the listener from
                            // FirmCodeInt.
                            _application.ServerSettings.AllowFirmTimeMatters = ls.AllowFirmTimeMatters;
                            _application.ServerSettings.AutoLogOn = ls.AutoLogon;
                            _application.ServerSettings.CurrentVersion = ls.CurrentVersionDateTime;
                            _application.ServerSettings.DefaultUnitLength = ls.DefaultUnitLength;
                            _application.ServerSettings.FirmCode = ls.FirmCode.ToString();
                            _application.ServerSettings.TaskRequired = ls.TaskRequired;
                            _application.ServerSettings.WarnWithinAmount = ls.WarnWithinAmount;
                            _application.ServerSettings.WarnWithinPercent = ls.WarnWithinPercent;

                            // Holds the server's highest sequence number for each reference kind;
                            // a null reply ends the pass before any reference data is pulled.
                            SequenceNumbers lmsn = _application.LtsDataProvider.GetMaxSeqNumbers(_application.Authentication);
                            if (lmsn == null)
                                return;

                            // Each kind below is pulled only when its stored number is lower than
                            // the server maximum, and the called method writes the new number
                            // back. Example: StaffSyncNumber 120 and StaffSequenceNumber 125 call
                            // SynchroniseStaff(120); equal numbers skip staff entirely. The kinds
                            // run in this fixed order, and a caught exception in one skips all
                            // later ones.
                            SyncNumbers lsyn = _application.ServerSettings.SyncNumbers;

                            if (lsyn.StaffSyncNumber < lmsn.StaffSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing Staff...");
                                this.SynchroniseStaff(lsyn.StaffSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing Staff...");
                            }

                            if (lsyn.ClientSyncNumber < lmsn.ClientSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing Clients...");
                                this.SynchroniseClients(lsyn.ClientSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing Clients...");
                            }

                            if (lsyn.MatterCategorySyncNumber < lmsn.MatterCategorySequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing MatterCategories...");
                                this.SynchroniseMatterCategories(lsyn.MatterCategorySyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing MatterCategories...");
                            }

                            if (lsyn.MatterTypeSyncNumber < lmsn.MatterTypeSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing MatterType...");
                                this.SynchroniseMatterType(lsyn.MatterTypeSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing MatterType...");
                            }

                            if (lsyn.TaskSyncNumber < lmsn.TaskSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing Tasks...");
                                this.SynchroniseTasks(lsyn.TaskSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing Tasks...");
                            }

                            if (lsyn.SpecialFeeSyncNumber < lmsn.SpecialFeeSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing SpecialFees...");
                                this.SynchroniseSpecialFees(lsyn.SpecialFeeSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing SpecialFees...");
                            }

                            if (lsyn.ClientSpecialFeeSyncNumber < lmsn.ClientSpecialFeeSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing ClientSpecialFees...");
                                this.SynchroniseClientSpecialFees(lsyn.ClientSpecialFeeSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing ClientSpecialFees...");
                            }

                            // Both matter numbers are passed, and a lag in either one triggers the
                            // fetch; SynchroniseMatters then advances each number on its own.
                            if (lsyn.MatterSyncNumber < lmsn.MatterSequenceNumber ||
                                lsyn.MatterFinancialSyncNumber < lmsn.MatterFinancialsSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing Matters...");
                                this.SynchroniseMatters(lsyn.MatterSyncNumber, lsyn.MatterFinancialSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing Matters...");
                            }

                            if (lsyn.PaymentMethodSyncNumber < lmsn.PaymentMethodSequenceNumber)
                            {
                                DisplaySynchronisationWarning(_application);
                                LogHelper.LogInfo("Synchronizing PaymentMethod...");
                                this.SynchronisePaymentMethod(lsyn.PaymentMethodSyncNumber);
                                LogHelper.LogInfo("Completed Synchronizing PaymentMethod...");
                            }

                            // Entries and cost recoveries are pulled on every pass that gets this
                            // far; their per-staff sequence numbers are compared inside
                            // GetTimeEntryForStaff and GetCostRecoveryForStaff.
                            this.SynchroniseTimeEntries();
                            this.SynchroniseCostRecoveries();
                        }
                        catch (System.Net.WebException wex)
                        {
                            // Communication failures are logged and end the pass. Exceptions other
                            // than this one and XmlDeserializationException leave Synchronise once
                            // the finally has run.
                            LogHelper.LogError("LtsSynchroniser - Synchronise: Error occured while Synchronising with the Timesheet Server", wex);
                        }
                        catch (XmlDeserializationException dex)
                        {
                            // The raw reply kept in the exception's Buffer is written to an error
                            // file so it can be examined later, and the user is warned with the
                            // file's path.
                            string filepath = GeneralUtilities.GetErrorFilePath();
                            GeneralUtilities.SaveXmlToFile(filepath, dex.Buffer);
                            _application.GiveWarning(dex.Message + ". Error saved to " + filepath + ". Please contact LEAP for resolution", "Synchronization Error");
                        }
                        finally
                        {
                            // Runs after every early return inside the try as well as after
                            // errors, so the flag does not stay set once the pass ends.
                            _application.ReportCompletion();
                            _isSynchronising = false;
                        }
                    }
                }
            }
        }

        #region Client

        /// <summary>
        /// Fetches the ids changed since clientSyncNumb, then fetches the records in pages. If a
        /// page comes back null the method returns without advancing the sync number, so the
        /// missed records are asked for again on the next sync.
        /// </summary>
        public void SynchroniseClients(int clientSyncNumb)
        {
            // The reply's MaxSequenceNumber is kept until the end. An empty id list returns at
            // once and leaves the stored number unchanged.
            LaGenericList rspList = _application.LtsDataProvider.GetClientList(_application.Authentication, clientSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            // GeneralUtilities.SplitArray cuts the id list into pages, so each GetClients request
            // carries only one page of ids.
            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaClientMultiple clients = _application.LtsDataProvider.GetClients(_application.Authentication, oLaGenericList);
                if (clients.Clients == null)
                    return;

                int i = 0;
                foreach (LaClient client in clients.Clients)
                {
                    string statusText = string.Format("Extracting Clients Data {0} of {1}: {2}", j + 1, subLists.Count, client.ShortName);
                    _application.ReportStatus(statusText);
                    // Progress restarts for each page and uses integer division over the page's id
                    // count. Example: a page of 40 ids reports 2 for the first client (100/40), 50
                    // for the twentieth and 100 for the fortieth.
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(client);
                    i++;
                }
            }

            // Stored only after every page has been translated. A null page or an exception from
            // Translate leaves the old number, so the whole id list is requested again on the next
            // pass.
            _application.ServerSettings.SyncNumbers.ClientSyncNumber = rspList.MaxSequenceNumber;
        }
        #endregion

        #region Client Special Fee

        /// <summary>
        /// Follows the page-by-page pattern of SynchroniseClients, with one request per page of ids
        /// and the sync number stored only after all pages; it reports status text but no progress
        /// percentage.
        /// </summary>
        public void SynchroniseClientSpecialFees(int clientSpeFeeSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetClientSpecialFeeList(_application.Authentication, clientSpeFeeSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaClientSpecialFeeMultiple speFee = _application.LtsDataProvider.GetClientSpecialFees(_application.Authentication, oLaGenericList);
                // A page that comes back without records returns without storing
                // ClientSpecialFeeSyncNumber, so every id is asked for again next pass, including
                // pages already translated.
                if (speFee.ClientSpecialFees == null)
                    return;

                int i = 0;
                foreach (LaClientSpecialFee speFeeItem in speFee.ClientSpecialFees)
                {
                    statusText = string.Format("Extracting Client Special Fee Data {0} of {1}: {2}", j + 1, subLists.Count, speFeeItem.Id);
                    _application.ReportStatus(statusText);
                    EntityTranslatorService.Translate(speFeeItem);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.ClientSpecialFeeSyncNumber = rspList.MaxSequenceNumber;
        }
        #endregion

        #region Cost Recovery
        /// <summary>
        /// Forces the cost recoveries in a worksheet to be synchronised with the timesheet server
        /// </summary>
        public void SynchroniseCostRecoveries()
        {
            // When cost recovery is switched off in the server settings nothing is pulled and no
            // error status is shown.
            if (!_application.ServerSettings.CostRecoveryEnabled)
            {
                LogHelper.LogInfo("Cost recoveries sync disabled by configuration");
                return;
            }

            LogHelper.LogInfo("Cost recoveries sync started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : " + System.Threading.Thread.CurrentThread.ManagedThreadId));
            bool bResult = true;
            try
            {
                // When not connected nothing is pulled and bResult stays true, so no error status
                // appears.
                if (_application.LogOnManager.IsLtsConnected)
                {
                    // While the database is not ready, recoveries are pulled for every worksheet
                    // staff member and the owner's cost recovery collection is then marked loaded.
                    // Once it is ready, a staff worksheet pulls only its own staff member, an
                    // incomplete worksheet pulls every staff member, and any other worksheet type
                    // pulls nothing.
                    if (!_application.IsDatabaseReady)
                    {
                        foreach (Staff staff in _application.Worksheets.WorksheetStaffMembers)
                        {
                            if (!GetCostRecoveryForStaff(staff))
                                bResult = false;
                        }

                        // Set whatever bResult is, so the collection counts as loaded even when
                        // some staff members failed.
                        Owner.WorkSheetData.CostRecoveries.IsDataLoaded = true;
                    }
                    // synchronise all ManagerView worksheets
                    else if (Owner is WorksheetStaff) 
                    {
                        if (!GetCostRecoveryForStaff(Owner.Staff))
                            bResult = false;
                    }
                    else if (Owner is WorksheetIncomplete) 
                    {
                        foreach (Staff staff in _application.Worksheets.WorksheetStaffMembers)
                        {
                            if (!GetCostRecoveryForStaff(staff))
                                bResult = false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // An exception stops the remaining staff members for this pass; it is logged and
                // turned into the status message below.
                bResult = false;
                LogHelper.LogError("LtsSynchroniser:SynchroniseCostRecoveries() - Failed to synchronise cost recoveries", ex);
            }
            LogHelper.LogInfo("Cost recoveries sync ended: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : " + System.Threading.Thread.CurrentThread.ManagedThreadId));
            if (bResult == false)
                _application.ReportStatus("Error occurs when Timesheet attempts to synchronise with cost recoveries data from LEAP Accounting.");
        }
        #endregion

        #region Matter Category
        /// <summary>
        /// Same pattern as SynchroniseClients for matter categories: ids changed since
        /// matCatSyncNumb, fetched page by page, with MatterCategorySyncNumber stored only when
        /// every page returned records.
        /// </summary>
        public void SynchroniseMatterCategories(int matCatSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetMatterCategroyList(_application.Authentication, matCatSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaMatterCategoryMultiple cat = _application.LtsDataProvider.GetMatterCategories(_application.Authentication, oLaGenericList);
                if (cat.Categories == null)
                    return;

                int i = 0;
                foreach (LaMatterCategory catItem in cat.Categories)
                {
                    statusText = string.Format("Extracting Matter Categories Data {0} of {1}: {2}", j + 1, subLists.Count, catItem.ShortName);
                    _application.ReportStatus(statusText);
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(catItem);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.MatterCategorySyncNumber = rspList.MaxSequenceNumber;
        }
        #endregion

        #region Matter
        /// <summary>
        /// Fetches matters changed in either their main or financial sequence, page by page. Only
        /// matters whose StatutoryDeposit is 0 are translated and counted; others in the page are
        /// passed over without status or progress.
        /// </summary>
        public void SynchroniseMatters(int matSyncNumb, int matFinSyncNumb)
        {
            string statusText = string.Empty;
            LaMatterList rspList = _application.LtsDataProvider.GetMatterList(_application.Authentication, matSyncNumb, matFinSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oSubList = new LaGenericList();
                oSubList.List = subLists[j];

                LaMatterMultiple matters = _application.LtsDataProvider.GetMatters(_application.Authentication, oSubList);
                if (matters.Matters == null)
                {
                    return;
                }

                int i = 0;
                foreach (LaMatter matter in matters.Matters)
                {
                    if (matter.StatutoryDeposit == 0)
                    {
                        statusText = string.Format("Extracting Matter Data {0} of {1}: {2}", j + 1, subLists.Count, matter.FileNumber);
                        _application.ReportStatus(statusText);
                        // Progress here divides by the number of matters returned for the page,
                        // and i counts only translated matters. Example: 10 matters with 2 skipped
                        // report 10, 20 and so on up to 80 for the last translated one.
                        _application.ReportProgress(((i + 1) * 100) / matters.Matters.Length);
                        EntityTranslatorService.Translate(matter);
                        i++;
                    }
                }
            }

            // Each number moves forward only when the reply's maximum is higher, so a reply with a
            // lower maximum never lowers the stored value; the two numbers are advanced
            // independently.
            if (matSyncNumb < rspList.MaxSequenceNumber)
            {
                _application.ServerSettings.SyncNumbers.MatterSyncNumber = rspList.MaxSequenceNumber;
            }
            if (matFinSyncNumb < rspList.MaxFinancialsSequenceNumber)
            {
                _application.ServerSettings.SyncNumbers.MatterFinancialSyncNumber = rspList.MaxFinancialsSequenceNumber;
            }

            // The matter suggestions are refreshed only when the list was non-empty and every page
            // returned records, because the earlier returns skip this call.
            MatterAutoSuggestService.Refresh();
        }
        #endregion

        #region Matter Type
        /// <summary>
        /// Matter types follow the SynchroniseClients pattern: ids since matTypeSyncNumb, paged
        /// fetches, per-page progress, and MatterTypeSyncNumber stored only after all pages.
        /// </summary>
        public void SynchroniseMatterType(int matTypeSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetMatterTypeList(_application.Authentication, matTypeSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaMatterTypeMultiple types = _application.LtsDataProvider.GetMatterTypes(_application.Authentication, oLaGenericList);
                if (types.Types == null)
                    return;

                int i = 0;
                foreach (LaMatterType type in types.Types)
                {
                    statusText = string.Format("Extracting Matter Types Data {0} of {1}: {2}", j + 1, subLists.Count, type.Name);
                    _application.ReportStatus(statusText);
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(type);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.MatterTypeSyncNumber = rspList.MaxSequenceNumber;
        }
        #endregion

        #region Payment Method
        /// <summary>
        /// Payment methods follow the same paged pattern without a progress percentage. The payment
        /// method suggestions are refreshed after the sync number is stored, and both steps are
        /// skipped when a page returns no records.
        /// </summary>
        public void SynchronisePaymentMethod(int payMethSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetPaymentMethodList(_application.Authentication, payMethSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaPaymentMethodMultiple payMethod = _application.LtsDataProvider.GetPaymentMethods(_application.Authentication, oLaGenericList);
                if (payMethod.LayPaymentMethods == null)
                    return;

                int i = 0;
                foreach (LaPaymentMethod payMethodItem in payMethod.LayPaymentMethods)
                {
                    statusText = string.Format("Extracting Payment Method Data {0} of {1}: {2}", j + 1, subLists.Count, payMethodItem.Name);
                    _application.ReportStatus(statusText);
                    EntityTranslatorService.Translate(payMethodItem);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.PaymentMethodSyncNumber = rspList.MaxSequenceNumber;
            PaymentMethodAutoSuggestService.Refresh();
        }

        #endregion

        #region Special Fee
        /// <summary>
        /// Special fee schedules follow the SynchroniseClients pattern, storing
        /// SpecialFeeSyncNumber only after every page returned records.
        /// </summary>
        public void SynchroniseSpecialFees(int specFeeSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetSpecialFeeScheduleList(_application.Authentication, specFeeSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaSpecialFeeScheduleMultiple spePayment = _application.LtsDataProvider.GetSpecialFeeSchedules(_application.Authentication, oLaGenericList);
                if (spePayment.SpecialFees == null)
                    return;

                int i = 0;
                foreach (LaSpecialFeeSchedule speFee in spePayment.SpecialFees)
                {
                    statusText = string.Format("Extracting Special Fee Data {0} of {1}: {2}", j + 1, subLists.Count, speFee.Description);
                    _application.ReportStatus(statusText);
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(speFee);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.SpecialFeeSyncNumber = rspList.MaxSequenceNumber;
        }

        #endregion

        #region Staff
        /// <summary>
        /// Staff records follow the same paged pattern. In a pass, Synchronise calls this before
        /// clients, matters and the per-staff entry pulls.
        /// </summary>
        public void SynchroniseStaff(int syncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetStaffList(_application.Authentication, syncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaStaffMultiple staffs = _application.LtsDataProvider.GetStaffs(_application.Authentication, oLaGenericList);
                if (staffs.StaffMembers == null)
                    return;

                int i = 0;
                foreach (LaStaff staff in staffs.StaffMembers)
                {
                    statusText = string.Format("Extracting Staff Data {0} of {1}: {2}", j + 1, subLists.Count, staff.UserName);
                    _application.ReportStatus(statusText);
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(staff);
                    i++;
                }
            }

            _application.ServerSettings.SyncNumbers.StaffSyncNumber = rspList.MaxSequenceNumber;
        }
        #endregion

        #region Task
        public void SynchroniseTasks(int taskSyncNumb)
        {
            string statusText = string.Empty;
            LaGenericList rspList = _application.LtsDataProvider.GetTaskList(_application.Authentication, taskSyncNumb);
            if (rspList.List.Length == 0)
                return; // Current cache

            List<Int32[]> subLists = GeneralUtilities.SplitArray(rspList.List);

            for (int j = 0; j < subLists.Count; j++)
            {
                LaGenericList oLaGenericList = new LaGenericList();
                oLaGenericList.List = subLists[j];

                LaTaskList tasks = _application.LtsDataProvider.GetTasks(_application.Authentication, oLaGenericList);
                if (tasks.Tasks == null)
                    return;

                int i = 0;
                foreach (LaTask task in tasks.Tasks)
                {
                    // Unlike the other kinds, the status counts items within the current page of
                    // returned tasks rather than pages. Example: the third of 25 tasks on a page
                    // reads "Extracting Task <code>. 3 of 25".
                    statusText = string.Format("Extracting Task {0}. {1} of {2}", task.Code, i + 1, tasks.Tasks.Length);

                    _application.ReportStatus(statusText);
                    _application.ReportProgress(((i + 1) * 100) / oLaGenericList.List.Length);
                    EntityTranslatorService.Translate(task);
                    i++;
                }
            }
            // Before the database is ready, the task collection is flagged as loaded here once all
            // pages have been translated; an empty id list returns earlier and leaves the flag
            // unset.
            if (!_application.IsDatabaseReady)
            {
                _application.Tasks.IsDataLoaded = true;
            }
            _application.ServerSettings.SyncNumbers.TaskSyncNumber = rspList.MaxSequenceNumber;

            // Task suggestions are refreshed after the stored number is advanced, so they reflect
            // the tasks just translated.
            TaskAutosuggestService.Refresh();
        }
        #endregion

        #region TimeEntry
        /// <summary>
        /// Forces the time entries in a worksheet to be synchronised with the timesheet server
        /// </summary>
        public void SynchroniseTimeEntries()
        {
            LogHelper.LogInfo("Time entries sync started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : " + System.Threading.Thread.CurrentThread.ManagedThreadId));
            bool bResult = true;
            try
            {
                // Mirrors SynchroniseCostRecoveries without an enable switch: nothing is pulled
                // unless connected, and the worksheet type decides whose entries are pulled.
                if (_application.LogOnManager.IsLtsConnected)
                {
                    // Before the database is ready, entries for every worksheet staff member are
                    // pulled and the owner's time entry collection is flagged loaded. Afterwards a
                    // staff worksheet pulls one staff member and an incomplete worksheet pulls all
                    // of them.
                    if (!_application.IsDatabaseReady)
                    {
                        foreach (Staff staff in _application.Worksheets.WorksheetStaffMembers)
                        {
                            if (!GetTimeEntryForStaff(staff))
                                bResult = false;
                        }

                        Owner.WorkSheetData.TimeEntries.IsDataLoaded = true;
                    }
                    // synchronise all ManagerView worksheets
                    else if (Owner is WorksheetStaff) 
                    {
                        if (!GetTimeEntryForStaff(Owner.Staff))
                            bResult = false;
                    }
                    else if (Owner is WorksheetIncomplete) 
                    {
                        foreach (Staff staff in _application.Worksheets.WorksheetStaffMembers)
                        {
                            if (!GetTimeEntryForStaff(staff))
                                bResult = false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the loop over staff, is logged, and produces the error status
                // below.
                bResult = false;
                LogHelper.LogError("LtsSynchroniser:SynchroniseTimeEntries() - Failed to synchronise time entry", ex);
            }

            LogHelper.LogInfo("Time entries sync ended: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : " + System.Threading.Thread.CurrentThread.ManagedThreadId));
            if (bResult == false)
                _application.ReportStatus("Error occurs when Timesheet attempts to synchronise with time entry data from LEAP Accounting.");
        }
        /// <summary>
        /// Pulls one staff member's cost recoveries in two parts: records the server lists since
        /// the stored sequence numbers, then any pending recoveries the list did not include. The
        /// stored per-staff numbers move forward only when every record was processed. A null staff
        /// returns true without work, and an exception is logged while bResult keeps its value.
        /// </summary>
        private bool GetCostRecoveryForStaff(Staff oStaff)
        {
            bool bResult = true;

            int latestSyncNumber = 0;
            int latestInvoiceSyncNumber = 0;

            if (oStaff != null)
            {
                try
                {
                    // tmpNumber is updated in place at the end; when it is null the list fetch is
                    // skipped, but pending ids are still fetched below.
                    TimesheetSyncNumber tmpNumber = _application.ServerSettings.GetTimesheetSyncNumber(oStaff.Id);   // stuff that was already synchronized

                    // Collects the server ids of all pending recoveries in the owner's dictionary,
                    // whichever staff member they belong to; ids of 0 or less have no server
                    // record and are left out.
                    List<int> lstOfUnsavedCodeUniques = new List<int>();
                    for (int i = 0; i < PendingCostRecoveries.Count; i++)
                    {
                        CostRecovery cre = PendingCostRecoveries.ElementAt(i).Value;
                        int codeUnique = PendingCostRecoveries.ElementAt(i).Value.ExternalId;
                        if (codeUnique > 0)
                            lstOfUnsavedCodeUniques.Add(codeUnique);
                    }

                    // dont synchronize cost recoveries if screen isn't visible
                    if (_application.CostRecoveryGridView.IsSelected && tmpNumber != null)
                    {
                        LogHelper.LogInfo("Synchronizing CostRecoveries for staff..." + oStaff.Id.ToString());

                        LaCostRecoveryList costRecoveryList = _application.LtsDataProvider.GetCostRecoveriesList(_application.Authentication, oStaff.ExternalId, tmpNumber.CostRecoveriesSequenceNumber, tmpNumber.CostRecoveriesInvoiceSequenceNumber);

                        // Nothing from the list is processed unless the server is ahead in either
                        // the main or the invoice sequence. The maxima are kept so they can be
                        // stored once all processing succeeds.
                        if (tmpNumber.CostRecoveriesSequenceNumber < costRecoveryList.MaxSequenceNumber ||
                            tmpNumber.CostRecoveriesInvoiceSequenceNumber < costRecoveryList.InvoiceMaxSequenceNumber)
                        {
                            latestSyncNumber = costRecoveryList.MaxSequenceNumber;
                            latestInvoiceSyncNumber = costRecoveryList.InvoiceMaxSequenceNumber;
                            DisplaySynchronisationWarning(_application);

                            List<int[]> subLists = GeneralUtilities.SplitArray(costRecoveryList.List);
                            if (subLists != null)
                            {
                                for (int j = 0; j < subLists.Count; j++)
                                {
                                    // to avoid fetching CostRecoveries from server - if they are already cached
                                    int[] items = subLists[j];
                                    // Ids in this page are struck from the pending list so they
                                    // are not fetched a second time below. Example: pending {501,
                                    // 502} and a page [500, 501] leave only 502 for the later
                                    // fetch.
                                    for (int i = 0; i < items.Length; i++)
                                    {
                                        int tempCodeUnique = items.ElementAt(i);
                                        if (tempCodeUnique > 0)
                                        {
                                            if (lstOfUnsavedCodeUniques.Contains(tempCodeUnique))
                                            {
                                                lstOfUnsavedCodeUniques.Remove(tempCodeUnique);
                                            }
                                        }
                                    }

                                    // only get data that hasn't already been cached => << network latency
                                    if (!ProcessCostRecoveryListFromServer(subLists[j], oStaff.Username, j + 1, subLists.Count))
                                    {
                                        bResult = false;
                                    }
                                }
                            }
                        }
                    }

                    // include pending but unsaved cost recoveries from web server
                    if (lstOfUnsavedCodeUniques != null && lstOfUnsavedCodeUniques.Count > 0)
                    {
                        // Leftover pending ids are fetched in a single request, even when the grid
                        // is not selected. The page index and total are both the count, so the
                        // status reads "3 of 3" for three ids.
                        int[] pendingUnsavedCodeUniquesToFetch = new int[lstOfUnsavedCodeUniques.Count];
                        for(int i = 0; i < lstOfUnsavedCodeUniques.Count; i++)
                            pendingUnsavedCodeUniquesToFetch[i] = lstOfUnsavedCodeUniques.ElementAt(i);

                        if (!ProcessCostRecoveryListFromServer(pendingUnsavedCodeUniquesToFetch, oStaff.Username, pendingUnsavedCodeUniquesToFetch.Length, pendingUnsavedCodeUniquesToFetch.Length))
                        {
                            bResult = false;
                        }
                    }

                    if (bResult)
                    {
                        // Both maxima must be positive before anything is stored, and each stored
                        // number is raised here, never lowered. Example: stored 40/12 and maxima
                        // 45/12 store 45 and keep 12; maxima of 45 and 0 store nothing, so the
                        // same ids come back next pass.
                        if (latestSyncNumber > 0 && latestInvoiceSyncNumber > 0)
                        {
                            if (tmpNumber.CostRecoveriesSequenceNumber < latestSyncNumber)
                                tmpNumber.CostRecoveriesSequenceNumber = latestSyncNumber;
                            if (tmpNumber.CostRecoveriesInvoiceSequenceNumber < latestInvoiceSyncNumber)
                                tmpNumber.CostRecoveriesInvoiceSequenceNumber = latestInvoiceSyncNumber;
                        }
                    }
                }
                catch (Exception exDataException)
                {
                    LogHelper.LogError("LtsSyncroniser:GetCostRecoveryForStaff - Error occurs in synchronising cost recoveries", exDataException);
                }
            }
            return bResult;
        }
        /// <summary>
        /// Fetches full records for the given ids in one request and processes them in reply order,
        /// passing each record's position and the reply length for progress. A null reply or a null
        /// record array processes nothing and returns true.
        /// </summary>
        private bool ProcessCostRecoveryListFromServer(int[] lstOfCodeUniques, string sUserName, int iCurrentIndex, int iTotal)
        {
            bool bResult = true;

            LaGenericList oLaGenericList = new LaGenericList();
            oLaGenericList.List = lstOfCodeUniques;
            LaCostRecoveryMultiple actualItems = _application.LtsDataProvider.GetCostRecoveries(_application.Authentication, oLaGenericList);

            if (actualItems != null && actualItems.CostRecoveries != null)
            {
                for (int i = 0; i < actualItems.CostRecoveries.Length; i++)
                {
                    LaCostRecovery costRecovery = actualItems.CostRecoveries[i];

                    if (!ProcessCostRecoveryFromServer(
                        costRecovery,
                        sUserName,
                        iCurrentIndex,
                        iTotal,
                        i + 1,
                        actualItems.CostRecoveries.Length))
                    {
                        bResult = false;
                    }
                }
            }
            return bResult;
        }
        /// <summary>
        /// Merges one server cost recovery into local state. It matches the active grid row first,
        /// then the owner's collection by UUID; failing both, the server record is translated into
        /// the worksheet. Whether local edits or the server copy win depends on IsDirty,
        /// WaitingForResponse, whether our RequestUUID was completed, and the retry count against
        /// Application.PTSRetryCount.
        /// </summary>
        private bool ProcessCostRecoveryFromServer(LaCostRecovery oServerEntry, string sUserName, int iCurrentPageIndex, int iPageTotal, int iCurrentTEIndex, int iCRTotal)
        {
            bool bResult = true;
            bool bSkip = false;

            string statusText = string.Empty;
            if (oServerEntry != null)
            {
                // check if this timeentry has a corresponding matter - incase it was deleted
                if (oServerEntry.MatterId > 0)
                {
                    // An unknown matter skips the merge below but not the progress report; a
                    // MatterId of 0 or less is never looked up.
                    Matter matter = _application.Matters.GetByExternalId(oServerEntry.MatterId);
                    if (matter == null)
                        bSkip = true;
                }

                statusText = string.Format("Extracting Cost Recovery Data for {0} {1} of {2}: {3}",
                    sUserName,
                    iCurrentPageIndex,
                    iPageTotal,
                    oServerEntry.Id);

                // Guards the percentage division against a zero or negative total.
                if (iCRTotal <= 0)
                    iCRTotal = 1;

                // Until the first synchronisation completes, progress shows only for the active
                // user's worksheet; afterwards it shows only for the active owner worksheet.
                // Example: position 3 of 12 reports 25.
                if (_application.FirstSynchronisationCompleted == false)
                {
                    if (IsActiveUser)
                    {
                        _application.ReportStatus(statusText);
                        _application.ReportProgress((iCurrentTEIndex * 100) / iCRTotal);
                    }
                }
                else
                {
                    if (Owner.IsActive)
                    {
                        _application.ReportStatus(statusText);
                        _application.ReportProgress((iCurrentTEIndex * 100) / iCRTotal);
                    }
                }

                // dont synchronize if screen isn't visible
                if (_application.CostRecoveryGridView.IsSelected &&
                    bSkip == false)
                {
                    // The grid must be selected and the record not flagged to skip; otherwise
                    // nothing is merged.
                    CostRecovery activeRow = _application.CostRecoveryActiveRow as CostRecovery;
                    // if it's part of active row
                    if (activeRow != null && ISynchroniser.IsUUIDIdenticalAndValid(activeRow.UUID.ToString(), oServerEntry.UUIDString))
                    {
                        // For a dirty, waiting row with retries left, a completed RequestUUID
                        // triggers a comparison of the reply with the local copy. Equal values
                        // become the temp entry with retries reset, and different values clear the
                        // buffer. In both cases the keys are updated and the row leaves pending.
                        // Otherwise the row stays pending and only its keys are updated.
                        if (activeRow.IsDirty)
                        {
                            if (activeRow.WaitingForResponse)
                            {
                                if (activeRow.PTSRetryCount < Application.PTSRetryCount)
                                {
                                    // if its me that changed this cost recovery ("i set this request id")
                                    if (activeRow.RequestUUID != Guid.Empty && oServerEntry.IsRequestCompleted(activeRow.RequestUUID.ToString()))
                                    {
                                        // compare receieved to in temp buffer - if identical the current entry is clean
                                        if (activeRow.Compare(oServerEntry.ToCostRecovery(this.Owner), false))
                                        {
                                            activeRow.PTSRetryCount = 0;
                                            activeRow.SaveTempEntry(oServerEntry);
                                        }
                                        else
                                        {
                                            activeRow.ClearTempBuffer();
                                        }
                                        activeRow.UpdateCostRecoveryKeys(oServerEntry);
                                        RemoveCostRecoveryFromPendingList(activeRow);
                                    }
                                    else
                                    {
                                        if (oServerEntry.RequestItems != null)
                                        {
                                            // A change recorded with the 'Accounting' source makes
                                            // the local temp buffer stale, so it is cleared before
                                            // the keys are copied.
                                            if (oServerEntry.CurrentAppSource == "Accounting")
                                                activeRow.ClearTempBuffer();
                                        }

                                        // server may have modified the record - copy changed attributes
                                        activeRow.UpdateCostRecoveryKeys(oServerEntry);
                                    }
                                }
                                else // we've had too many failed attempts - need to override what is in the UI to sync with server
                                {
                                    // Once the retry count reaches the application limit, the
                                    // server copy wins and the row leaves pending.
                                    activeRow.PTSRetryCount = 0;
                                    activeRow.SaveTempEntry(oServerEntry);
                                    RemoveCostRecoveryFromPendingList(activeRow);
                                }
                            }
                            else // i think i changed this cost recovery locally, but wmwa/server has abandoned it/never received it
                            {
                                // Dirty but no longer waiting: the retry count restarts, the
                                // buffer is cleared and the server's keys are copied over the row.
                                activeRow.PTSRetryCount = 0;
                                activeRow.ClearTempBuffer();
                                // server may have modified the record - copy changed attributes
                                activeRow.UpdateCostRecoveryKeys(oServerEntry);
                            }
                        }
                        else // this cost recovery hasnt been changed in the UI 
                        {
                            if (activeRow.WaitingForResponse)  // another instance of WMWA/lac accountned has changed this cost recovery
                            {
                                // Not dirty but waiting, with retries left: the server copy is
                                // taken into the worksheet when no request id was set or ours
                                // completed. Otherwise an expired request is sent again with
                                // Save(true), but only if the row already has a server id, and the
                                // retry count is not increased on this path.
                                if (activeRow.PTSRetryCount < Application.PTSRetryCount)
                                {
                                    // server may have modified the record - copy changed attributes
                                    activeRow.ClearTempBuffer();
                                    activeRow.UpdateCostRecoveryKeys(oServerEntry);
                                    if (activeRow.RequestUUID == Guid.Empty || oServerEntry.IsRequestCompleted(activeRow.RequestUUID.ToString()))
                                    {
                                        EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                        RemoveCostRecoveryFromPendingList(activeRow);
                                    }
                                    else
                                    {
                                        // if request has timed out - and it exists on server - resend request
                                        if (activeRow.IsLastRequestExpired)
                                        {
                                            activeRow.UpdateCostRecoveryKeys(oServerEntry);
                                            if (activeRow.ExternalId > 0)
                                                activeRow.Save(true);
                                        }
                                    }
                                }
                                else // we've had too many failed attempts - need to override what is in the UI to sync with server
                                {
                                    activeRow.PTSRetryCount = 0;
                                    activeRow.SaveTempEntry(oServerEntry);
                                    RemoveCostRecoveryFromPendingList(activeRow);
                                }
                            }
                            else
                            {
                                // neither server nor local has changed this cost recovery ==> update this UI object
                                activeRow.PTSRetryCount = 0;
                                // Neither side holds a change: the server copy becomes the row's
                                // temp entry and the row leaves pending.
                                activeRow.SaveTempEntry(oServerEntry);
                                RemoveCostRecoveryFromPendingList(activeRow);
                            }
                        }
                    }
                    else
                    {
                        // Not the active row, so the worksheet copy is looked up by UUID; with no
                        // owner data the lookup is skipped and the server record is translated
                        // into the worksheet.
                        CostRecovery costRecoveryFromOurSync = null;
                        if (Owner != null && Owner.WorkSheetData != null && Owner.WorkSheetData.CostRecoveries != null)
                            costRecoveryFromOurSync = Owner.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(oServerEntry.UUIDString);

                        if (costRecoveryFromOurSync != null)
                        {
                            // With retries left, the buffer is cleared first. A completed request
                            // or a row that is not waiting takes the server copy, while an expired
                            // request is resent with Save(false) and its retry count rises by one.
                            // Example: with a limit of 3, the expired resend at count 2 raises it
                            // to 3, and the next pass takes the server copy in the branch below.
                            if (costRecoveryFromOurSync.PTSRetryCount < Application.PTSRetryCount)
                            {
                                costRecoveryFromOurSync.ClearTempBuffer();
                                if (costRecoveryFromOurSync.WaitingForResponse)
                                {
                                    if (costRecoveryFromOurSync.RequestUUID != Guid.Empty && oServerEntry.IsRequestCompleted(costRecoveryFromOurSync.RequestUUID.ToString()))
                                    {
                                        costRecoveryFromOurSync.PTSRetryCount = 0;
                                        EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                        RemoveCostRecoveryFromPendingList(costRecoveryFromOurSync);
                                    }
                                    else
                                    {
                                        if (costRecoveryFromOurSync.IsLastRequestExpired)
                                        {
                                            costRecoveryFromOurSync.UpdateCostRecoveryKeys(oServerEntry);
                                            costRecoveryFromOurSync.PTSRetryCount = costRecoveryFromOurSync.PTSRetryCount + 1;
                                            if (costRecoveryFromOurSync.ExternalId > 0)
                                                costRecoveryFromOurSync.Save(false);
                                        }
                                    }
                                }
                                else
                                {
                                    costRecoveryFromOurSync.PTSRetryCount = 0;
                                    EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                    RemoveCostRecoveryFromPendingList(costRecoveryFromOurSync);
                                }
                            }
                            else
                            {
                                costRecoveryFromOurSync.PTSRetryCount = 0;
                                EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                RemoveCostRecoveryFromPendingList(costRecoveryFromOurSync);
                            }
                        }
                        else
                        {
                            // this recovery does not exist locally
                            EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                            // costRecoveryFromOurSync is null here, so this removal does nothing.
                            RemoveCostRecoveryFromPendingList(costRecoveryFromOurSync);
                        }
                    }
                }
            }
            return bResult;
        }
        #endregion

        #region TimeEntry
        /// <summary>
        /// Time entry counterpart of GetCostRecoveryForStaff. It lists entries since the stored
        /// SyncNumber and InvoiceSyncNumber while the time grid is selected and strikes pending ids
        /// from each page. Leftovers are fetched in one request. Stored numbers are raised only
        /// when every record succeeded and both maxima are positive. A null staff returns true, and
        /// an exception is logged without changing bResult.
        /// </summary>
        private bool GetTimeEntryForStaff(Staff oStaff)
        {
            bool bResult = true;

            int latestSyncNumber = 0;
            int latestInvoiceSyncNumber = 0;

            if (oStaff != null)
            {
                try
                {
                    TimesheetSyncNumber tmpNumber = _application.ServerSettings.GetTimesheetSyncNumber(oStaff.Id);   // stuff that was already synchronized

                    List<int> lstOfUnsavedCodeUniques = new List<int>();
                    // Pending ids come from the owner's whole dictionary, not only this staff
                    // member's entries, so each staff member in a loop can fetch the same leftover
                    // ids.
                    for (int i = 0; i < PendingTimeEntries.Count; i++)
                    {
                        TimeEntry tme = PendingTimeEntries.ElementAt(i).Value;
                        int codeUnique = PendingTimeEntries.ElementAt(i).Value.ExternalId;
                        if (codeUnique > 0)
                            lstOfUnsavedCodeUniques.Add(codeUnique);
                    }

                    // dont synchronize time entries if screen isn't visible
                    if (_application.ViewGrid.IsSelected && tmpNumber != null)
                    {
                        LogHelper.LogInfo("Synchronizing TimeEntries for staff..." + oStaff.Id.ToString());

                        LaTimeEntryList timeEntryList = _application.LtsDataProvider.GetTimeEntryList(_application.Authentication, oStaff.ExternalId, tmpNumber.SyncNumber, tmpNumber.InvoiceSyncNumber);

                        // The list is processed only when the server is ahead in the main or
                        // invoice sequence; otherwise only leftover pending ids are fetched.
                        if (tmpNumber.SyncNumber < timeEntryList.MaxSequenceNumber ||
                            tmpNumber.InvoiceSyncNumber < timeEntryList.InvoiceMaxSequenceNumber)
                        {
                            latestSyncNumber = timeEntryList.MaxSequenceNumber;
                            latestInvoiceSyncNumber = timeEntryList.InvoiceMaxSequenceNumber;
                            DisplaySynchronisationWarning(_application);

                            List<int[]> subLists = GeneralUtilities.SplitArray(timeEntryList.List);
                            if (subLists != null)
                            {
                                for (int j = 0; j < subLists.Count; j++)
                                {
                                    // to avoid having to fetch timeentries from web server if it is already cached
                                    int[] items = subLists[j];
                                    // Ids appearing in this page are dropped from the leftover
                                    // list, so no entry is fetched twice in one call.
                                    for (int i = 0; i < items.Length; i++)
                                    {
                                        int tempCodeUnique = items.ElementAt(i);
                                        if (tempCodeUnique > 0)
                                        {
                                            if (lstOfUnsavedCodeUniques.Contains(tempCodeUnique))
                                            {
                                                lstOfUnsavedCodeUniques.Remove(tempCodeUnique);
                                            }
                                        }
                                    }

                                    // only fetch timeentries we dont already have => avoiding network latency
                                    if (!ProcessTimeEntryListFromServer(subLists[j], oStaff.Username, j + 1, subLists.Count))
                                    {
                                        bResult = false;
                                    }
                                }
                            }
                        }
                    }

                    // include pending but unsaved time entries from web server
                    if (lstOfUnsavedCodeUniques != null && lstOfUnsavedCodeUniques.Count > 0)
                    {
                        // Leftovers go in one request whose status reads "n of n", and they are
                        // fetched even when the grid is not selected.
                        int[] pendingUnsavedCodeUniquesToFetch = new int[lstOfUnsavedCodeUniques.Count];
                        for(int i = 0; i < lstOfUnsavedCodeUniques.Count; i++)
                            pendingUnsavedCodeUniquesToFetch[i] = lstOfUnsavedCodeUniques.ElementAt(i);

                        if (!ProcessTimeEntryListFromServer(pendingUnsavedCodeUniquesToFetch, oStaff.Username, pendingUnsavedCodeUniquesToFetch.Length, pendingUnsavedCodeUniquesToFetch.Length))
                        {
                            bResult = false;
                        }
                    }
                    if (bResult)
                    {
                        // only update latest sync-numbers if they are increasing - otherwise we are loop the same time entries
                        if (latestSyncNumber > 0 && latestInvoiceSyncNumber > 0)
                        {
                            if (tmpNumber.SyncNumber < latestSyncNumber)
                                tmpNumber.SyncNumber = latestSyncNumber;
                            if (tmpNumber.InvoiceSyncNumber < latestInvoiceSyncNumber)
                                tmpNumber.InvoiceSyncNumber = latestInvoiceSyncNumber;
                        }
                    }
                }
                catch (Exception exDataException)
                {
                    LogHelper.LogError("LtsSyncroniser:GetTimeEntryForStaff - Error occurs in synchronising time entry", exDataException);
                }
            }
            return bResult;
        }
        /// <summary>
        /// Fetches full records for the ids in one request and merges each one. It also keeps the
        /// persisted failure table in step: a failed merge registers the entry's UUID and a
        /// successful one removes it. A null reply returns true.
        /// </summary>
        private bool ProcessTimeEntryListFromServer(int[] lstOfCodeUniques, string sUserName, int iCurrentIndex, int iTotal)
        {
            bool bResult = true;

            LaGenericList oLaGenericList = new LaGenericList();
            oLaGenericList.List = lstOfCodeUniques;
            LaTimeEntryMultiple actualItems = _application.LtsDataProvider.GetTimeEntries(_application.Authentication, oLaGenericList);

            if (actualItems != null && actualItems.TimeEntries != null)
            {
                for (int i = 0; i < actualItems.TimeEntries.Length; i++)
                {
                    LaTimeEntry timeEntry = actualItems.TimeEntries[i];

                    if (!ProcessTimeEntryFromServer(
                        timeEntry,
                        sUserName,
                        iCurrentIndex,
                        iTotal,
                        i + 1,
                        actualItems.TimeEntries.Length))
                    {
                        bResult = false;
                        if (timeEntry != null)
                            this.RegisterFailedUpdateForTimeEntryInSync(timeEntry.UUID);
                    }
                    else
                    {
                        this.UnRegisterFailedUpdateForTimeEntryInSync(timeEntry.UUID);
                    }
                }
            }
            return bResult;
        }
        /// <summary>
        /// Keeps one TimeEntryPendingSynchroniseEntity row per UUID, but only for entries present
        /// in the application's time entries. With no row, one is inserted; with one row, its
        /// sequence numbers and timestamp are refreshed; with several, all are deleted and replaced
        /// by a fresh one. A malformed UUID makes the Guid constructor throw, which is logged like
        /// any other error.
        /// </summary>
        private void RegisterFailedUpdateForTimeEntryInSync(string sUUID)
        {
            try
            {
                // Rows are selected with an NHibernate equality restriction on the Uuid property.
                List<TimeEntryPendingSynchroniseEntity> failedTimeEntryInSyncLs = DOHelper.GetTimeEntryPendingSynchronise(Restrictions.Eq("Uuid", new Guid(sUUID)));
                TimeEntryPendingSynchroniseEntity failedTimeEntryInSync = null;

                TimeEntry localTimeEntry = _application.TimeEntries.GetTimeEntryByUUID(sUUID);
                if (failedTimeEntryInSyncLs != null && localTimeEntry != null)
                {
                    if (failedTimeEntryInSyncLs.Count == 0)
                    {
                        failedTimeEntryInSync = new TimeEntryPendingSynchroniseEntity();
                        failedTimeEntryInSync.ExternalId = localTimeEntry.ExternalId;
                        failedTimeEntryInSync.LacSeqNumber = localTimeEntry.LacSeqNumber;
                        failedTimeEntryInSync.TsSeqNumber = Convert.ToInt32(localTimeEntry.TsSeqNumber);
                        failedTimeEntryInSync.Uuid = new Guid(localTimeEntry.UUIDString);
                        failedTimeEntryInSync.LastSynchronisedDateTime = DateTime.Now;

                        DOHelper.Save(failedTimeEntryInSync);
                    }
                    else if (failedTimeEntryInSyncLs.Count == 1)
                    {
                        failedTimeEntryInSync = failedTimeEntryInSyncLs.ElementAt(0);
                        failedTimeEntryInSync.LacSeqNumber = localTimeEntry.LacSeqNumber;
                        failedTimeEntryInSync.TsSeqNumber = Convert.ToInt32(localTimeEntry.TsSeqNumber);
                        failedTimeEntryInSync.LastSynchronisedDateTime = DateTime.Now;

                        DOHelper.Update(failedTimeEntryInSync);
                    }
                    else
                    {
                        for (int i = 0; i < failedTimeEntryInSyncLs.Count; i++)
                            DOHelper.Delete(failedTimeEntryInSyncLs.ElementAt(i));

                        failedTimeEntryInSync = new TimeEntryPendingSynchroniseEntity();
                        failedTimeEntryInSync.ExternalId = localTimeEntry.ExternalId;
                        failedTimeEntryInSync.LacSeqNumber = localTimeEntry.LacSeqNumber;
                        failedTimeEntryInSync.TsSeqNumber = Convert.ToInt32(localTimeEntry.TsSeqNumber);
                        failedTimeEntryInSync.Uuid = new Guid(localTimeEntry.UUIDString);
                        failedTimeEntryInSync.LastSynchronisedDateTime = DateTime.Now;

                        DOHelper.Save(failedTimeEntryInSync);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser: RegisterFailedUpdateForTimeEntryInSync - Failed to register the time entry from sync table", ex);
            }
        }
        /// <summary>
        /// Deletes every row stored for the UUID, but only when the entry still exists locally;
        /// rows for an entry no longer held by the application stay in the table.
        /// </summary>
        private void UnRegisterFailedUpdateForTimeEntryInSync(string sUUID)
        {
            try
            {
                List<TimeEntryPendingSynchroniseEntity> failedTimeEntryInSyncLs = DOHelper.GetTimeEntryPendingSynchronise(Restrictions.Eq("Uuid", new Guid(sUUID)));

                TimeEntry localTimeEntry = _application.TimeEntries.GetTimeEntryByUUID(sUUID);
                if (failedTimeEntryInSyncLs != null && localTimeEntry != null)
                {
                    if (failedTimeEntryInSyncLs.Count > 0)
                    {
                        for (int i = 0; i < failedTimeEntryInSyncLs.Count; i++)
                            DOHelper.Delete(failedTimeEntryInSyncLs.ElementAt(i));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser: UnRegisterFailedUpdateForTimeEntryInSync - Failed to unregister the time entry from sync table", ex);
            }
        }
        /// <summary>
        /// Time entry counterpart of ProcessCostRecoveryFromServer, with one extra rule: a row
        /// whose TimerState is None, whether active or not, only has its buffer cleared and keys
        /// copied, with no pending or retry handling. Completed requests on rows other than the
        /// selected one are also marked clean after translation.
        /// </summary>
        private bool ProcessTimeEntryFromServer(LaTimeEntry oServerEntry, string sUserName, int iCurrentPageIndex, int iPageTotal, int iCurrentTEIndex, int iTETotal)
        {
            bool bResult = true;
            bool bSkip = false;

            string statusText = string.Empty;
            if (oServerEntry != null)
            {
                // check if this timeentry has a corresponding matter - incase it was deleted
                if (oServerEntry.MatterId > 0)
                {
                    // A positive MatterId with no local matter sets bSkip, which stops the merge
                    // but not the status and progress report.
                    Matter matter = _application.Matters.GetByExternalId(oServerEntry.MatterId);
                    if (matter == null)
                        bSkip = true;
                }

                statusText = string.Format("Extracting TimeEntry Data for {0} {1} of {2}: {3}",
                    sUserName,
                    iCurrentPageIndex,
                    iPageTotal,
                    oServerEntry.Id);

                // Keeps the percentage division below from dividing by zero; with one record the
                // report is 100.
                if (iTETotal <= 0)
                    iTETotal = 1;

                // Progress visibility follows the same rule as for cost recoveries: the active
                // user's worksheet before the first full synchronisation, the active owner
                // worksheet afterwards.
                if (_application.FirstSynchronisationCompleted == false)
                {
                    if (IsActiveUser)
                    {
                        _application.ReportStatus(statusText);
                        _application.ReportProgress((iCurrentTEIndex * 100) / iTETotal);
                    }
                }
                else
                {
                    if (this.Owner.IsActive)
                    {
                        _application.ReportStatus(statusText);
                        _application.ReportProgress((iCurrentTEIndex * 100) / iTETotal);
                    }
                }

                // dont synchronize if screen isn't visible
                if (_application.ViewGrid.IsSelected && bSkip == false)
                {
                    // Runs only while the time grid is selected and the record is not flagged to
                    // skip; the selected row is matched by UUID through
                    // ISynchroniser.IsUUIDIdenticalAndValid.
                    TimeEntry activeRow = _application.ActiveRow as TimeEntry;
                    // if the timeentry is the currently selected timeentry
                    if (activeRow != null && ISynchroniser.IsUUIDIdenticalAndValid(activeRow.UUID.ToString(), oServerEntry.UUID))
                    {
                        if (activeRow.TimerState == TimeEntryTimerState.None)// if timerstate is not dynamic - dont bother comparing
                        {
                            activeRow.ClearTempBuffer();
                            activeRow.UpdateTimeEntryKeys(oServerEntry);
                        }
                        else
                        {
                            if (activeRow.IsDirty)  //if the record was changed by me
                            {
                                if (activeRow.WaitingForResponse)
                                {
                                    // Retries below the application limit keep the local edit in
                                    // play. When our request completed, equal values become the
                                    // temp entry and different ones clear the buffer; then keys
                                    // are copied and the row leaves pending.
                                    if (activeRow.PTSRetryCount < Application.PTSRetryCount)
                                    {
                                        // if its me that changed this time ("i set this request ID")
                                        if (activeRow.RequestUUID != Guid.Empty && oServerEntry.IsRequestCompleted(activeRow.RequestUUID.ToString()))
                                        {
                                            // compare receieved to in temp buffer - if identical the current entry is clean
                                            if (activeRow.Compare(oServerEntry.ToTimeEntry(Owner), false))
                                            {
                                                activeRow.PTSRetryCount = 0;
                                                activeRow.SaveTempEntry(oServerEntry);
                                            }
                                            else
                                            {
                                                // clear the buffer 
                                                activeRow.ClearTempBuffer();
                                            }
                                            activeRow.UpdateTimeEntryKeys(oServerEntry);
                                            RemoveTimeEntryFromPendingList(activeRow);
                                        }
                                        else
                                        {
                                            // if the server changed the record from the accounting side, the current temp buffer is out of date
                                            if (oServerEntry.RequestItems != null && oServerEntry.CurrentAppSource == "Accounting")
                                            {
                                                activeRow.ClearTempBuffer();
                                            }
                                            // server may have modified the record - copy changed attributes
                                            activeRow.UpdateTimeEntryKeys(oServerEntry);
                                        }
                                    }
                                    else // we've had too many failed attempts - need to override what is in the UI to sync with server
                                    {
                                        // At the retry limit the server copy replaces the UI row
                                        // and the row leaves pending.
                                        activeRow.PTSRetryCount = 0;
                                        activeRow.SaveTempEntry(oServerEntry);
                                        RemoveTimeEntryFromPendingList(activeRow);
                                    }
                                }
                                else // i think i changed this time locally, but wmwa/server has abandoned it/never received it
                                {
                                    activeRow.PTSRetryCount = 0;
                                    activeRow.ClearTempBuffer();
                                    // server may have modified the record - copy changed attributes
                                    activeRow.UpdateTimeEntryKeys(oServerEntry);
                                }
                            }
                            else // this entry hasnt been changed in the UI 
                            {
                                // With retries left, the buffer is cleared and keys copied, then
                                // the server copy is translated in if no request id was set or
                                // ours completed. An expired request with a server id is sent
                                // again with Save(false), and the retry count is not increased on
                                // this path.
                                if (activeRow.WaitingForResponse)  // another instance of WMWA has changed this time entry
                                {
                                    if (activeRow.PTSRetryCount < Application.PTSRetryCount)
                                    {
                                        // server may have modified the record - copy changed attributes
                                        activeRow.ClearTempBuffer();
                                        activeRow.UpdateTimeEntryKeys(oServerEntry);
                                        if (activeRow.RequestUUID == Guid.Empty || oServerEntry.IsRequestCompleted(activeRow.RequestUUID.ToString()))
                                        {
                                            EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                            RemoveTimeEntryFromPendingList(activeRow);
                                        }
                                        else
                                        {
                                            // if request has timed out - and it exists on server - resend request
                                            if (activeRow.IsLastRequestExpired)
                                            {
                                                activeRow.UpdateTimeEntryKeys(oServerEntry);
                                                if (activeRow.ExternalId > 0)
                                                    activeRow.Save(false);
                                            }
                                        }
                                    }
                                    else // we've had too many failed attempts - need to override what is in the UI to sync with server
                                    {
                                        activeRow.PTSRetryCount = 0;
                                        activeRow.SaveTempEntry(oServerEntry);
                                        RemoveTimeEntryFromPendingList(activeRow);
                                    }
                                }
                                else
                                {
                                    // neither server nor local has changed this time entry ==> update this UI object
                                    activeRow.PTSRetryCount = 0;
                                    activeRow.SaveTempEntry(oServerEntry);
                                    RemoveTimeEntryFromPendingList(activeRow);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Not the selected row, so the entry is looked up by UUID in the owner's
                        // collection; null owner data skips the lookup and the server record is
                        // translated into the worksheet.
                        TimeEntry timeEntryFromOurSync = null;
                        if (Owner != null && Owner.WorkSheetData != null && Owner.WorkSheetData.TimeEntries != null)
                            timeEntryFromOurSync = Owner.WorkSheetData.TimeEntries.GetTimeEntryByUUID(oServerEntry.UUID);

                        if (timeEntryFromOurSync != null)
                        {
                            if (timeEntryFromOurSync.TimerState == TimeEntryTimerState.None)
                            {
                                timeEntryFromOurSync.ClearTempBuffer();
                                timeEntryFromOurSync.UpdateTimeEntryKeys(oServerEntry);
                            }
                            else
                            {
                                timeEntryFromOurSync.ClearTempBuffer();

                                if (timeEntryFromOurSync.WaitingForResponse)
                                {
                                    // Waiting with retries left: a completed request takes the
                                    // server copy, leaves pending and is marked clean. An expired
                                    // one is resent and its retry count rises by one, so after
                                    // enough expired resends the next pass reaches the branch
                                    // below.
                                    if (timeEntryFromOurSync.PTSRetryCount < Application.PTSRetryCount)
                                    {
                                        if (timeEntryFromOurSync.RequestUUID != Guid.Empty && oServerEntry.IsRequestCompleted(timeEntryFromOurSync.RequestUUID.ToString()))
                                        {
                                            timeEntryFromOurSync.PTSRetryCount = 0;
                                            EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                            RemoveTimeEntryFromPendingList(timeEntryFromOurSync);
                                            timeEntryFromOurSync.MarkClean();
                                        }
                                        else
                                        {
                                            if (timeEntryFromOurSync.IsLastRequestExpired)
                                            {
                                                timeEntryFromOurSync.UpdateTimeEntryKeys(oServerEntry);
                                                timeEntryFromOurSync.PTSRetryCount = timeEntryFromOurSync.PTSRetryCount + 1;
                                                if (timeEntryFromOurSync.ExternalId > 0)
                                                    timeEntryFromOurSync.Save(false);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // At the limit, the server copy is taken, the count
                                        // restarts and the entry is marked clean.
                                        timeEntryFromOurSync.PTSRetryCount = 0;
                                        EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                        RemoveTimeEntryFromPendingList(timeEntryFromOurSync);
                                        timeEntryFromOurSync.MarkClean();
                                    }
                                }
                                else
                                {
                                    // Not waiting: the server copy is taken and the count
                                    // restarts; unlike the waiting paths, MarkClean is not called.
                                    timeEntryFromOurSync.PTSRetryCount = 0;
                                    EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                                    RemoveTimeEntryFromPendingList(timeEntryFromOurSync);
                                }
                            }
                        }
                        else
                        {
                            // No local copy was found, so the server record is translated into the
                            // worksheet without pending or retry handling.
                            EntityTranslatorService.Translate(Owner, oServerEntry, out bSkip);
                        }
                    }
                }
            }
            return bResult;
        }
        #endregion
        #endregion

        #region Save Entity Methods
        #region SaveTimeEntryToServer
        /// <summary>
        /// Pushes locally saved entries that are dirty, unsynchronised or not yet saved externally.
        /// The selected row, entries already waiting for a reply and entries whose TimerState is
        /// None are left out. An exception from any Save ends the loop, leaving later entries for
        /// the next pass, and is only logged.
        /// </summary>
        private void SaveTimeEntriesToServer()
        {
            try
            {
                List<TimeEntry> lsTimeEntries = _application.TimeEntries.GetList();
                foreach (TimeEntry tsTEntry in lsTimeEntries)
                {
                    if (tsTEntry != null && tsTEntry.IsSavedLocally)
                    {
                        if (tsTEntry.IsDirty
                            || !tsTEntry.IsSynchronized
                            || !tsTEntry.IsSavedExternally)
                        {
                            TimeEntry activeRow = _application.ActiveRow as TimeEntry;
                            if (activeRow != null)
                            {
                                if (!tsTEntry.UUIDString.Equals(activeRow.UUIDString)
                                    && !tsTEntry.WaitingForResponse
                                    && tsTEntry.TimerState != TimeEntryTimerState.None)
                                {
                                    tsTEntry.Save(false);
                                }
                            }
                            else
                            {
                                if (!tsTEntry.WaitingForResponse
                                    && tsTEntry.TimerState != TimeEntryTimerState.None)
                                {
                                    tsTEntry.Save(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser:SaveTimeEntriesToServer - Error occurs in saving time entry to server", ex);
            }
        }
        #endregion

        #region SaveCostRecoveryToServer
        /// <summary>
        /// Same selection as SaveTimeEntriesToServer, for cost recoveries and without the timer
        /// check: the active cost recovery row and recoveries waiting for a reply are not sent.
        /// </summary>
        private void SaveCostRecoveriesToServer()
        {
            try
            {
                List<CostRecovery> lsCostRecoveries = _application.CostRecoveries.ToList();
                foreach (CostRecovery tsCRecovery in lsCostRecoveries)
                {
                    if (tsCRecovery != null && tsCRecovery.IsSavedLocally)
                    {
                        if (tsCRecovery.IsDirty
                            || !tsCRecovery.IsSynchronized
                            || !tsCRecovery.IsSavedExternally)
                        {
                            CostRecovery activeCostRecoveryRow = _application.CostRecoveryActiveRow as CostRecovery;
                            if (activeCostRecoveryRow != null)
                            {
                                if (!tsCRecovery.UUIDString.Equals(activeCostRecoveryRow.UUIDString)
                                    && !tsCRecovery.WaitingForResponse)
                                {
                                    tsCRecovery.Save(false);
                                }
                            }
                            else
                            {
                                if (!tsCRecovery.WaitingForResponse)
                                {
                                    tsCRecovery.Save(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser:SaveCostRecoveriesToServer - Error occurs in saving cost recoveries to server", ex);
            }
        }

        #endregion

        #region Save Time Entry
        /// <summary>
        /// Sends one entry to the server and stores the ids it returns. An entry whose UUID is
        /// duplicated is sent only when it already has a server id. The entry stays marked as
        /// waiting after this method; ProcessTimeEntryFromServer clears it once the server reports
        /// RequestUUID as completed. Exceptions are logged, and the UUID is removed from the
        /// application's registered list on every path.
        /// </summary>
        public override void SaveTimeEntry(TimeEntry timeEntryToSynch)
        {
            Console.WriteLine("Saving Time Entry to LTS: UUID {" + timeEntryToSynch.UUIDString + "} CodeUnique {" + timeEntryToSynch.ExternalId + "} ...");
            string sTimeEntryUUID = string.Empty;

            try
            {
                sTimeEntryUUID = timeEntryToSynch.UUID.ToString();
                if (!_application.IsTimeEntryUUIDDuplicated(timeEntryToSynch) || timeEntryToSynch.ExternalId > 0)
                {
                    // A fresh RequestUUID for each send lets the pull recognise its own completed
                    // request through IsRequestCompleted; LastRequestSent records when this send
                    // began.
                    timeEntryToSynch.RequestUUID = System.Guid.NewGuid();
                    this.AddTimeEntryToPending(timeEntryToSynch);
                    timeEntryToSynch.LastRequestSent = DateTime.Now;

                    LaTimeEntry layTimeEntry = EntityTranslatorService.Translate(timeEntryToSynch);

                    LaTimeEntryMultiple layTimeEntries = new LaTimeEntryMultiple();
                    layTimeEntries.TimeEntries = new LaTimeEntry[1];
                    layTimeEntries.TimeEntries[0] = layTimeEntry;
                    // The batch holds just this entry and is tagged 'Timesheet' as its application
                    // source, while the pull side treats records sourced from 'Accounting'
                    // differently.
                    layTimeEntries.ApplicationSource = "Timesheet";

                    ResponseMessage resp = _application.LtsDataProvider.SaveTimeEntries(_application.Authentication, layTimeEntries);
                    bool bSaveCompleted = false;

                    if (resp != null)
                    {
                        if (resp.ErrorCode == 0)
                        {
                            // On success, the first returned pair supplies the server id, UUID and
                            // both sequence numbers. These are copied onto the entry before it is
                            // marked synchronised and written to the local store.
                            FirmCodeUniquePair fcp = resp.FirmCodeUniques[0];
                            timeEntryToSynch.ExternalId = fcp.CodeUnique;
                            timeEntryToSynch.UUIDString = fcp.UuidString;
                            timeEntryToSynch.TsSeqNumber = fcp.TsSeqNumber;
                            timeEntryToSynch.LacSeqNumber = fcp.LacSeqNumber;
                            timeEntryToSynch.Synchronize();

                            TimeEntryEntity timeEntryEntity = EntityTranslatorService.TranslateTsToLLBL(timeEntryToSynch);
                            Leap.Timesheet.Client.Core.BusinessLogic.SaveTimeEntry(timeEntryEntity);
                            bSaveCompleted = true;
                        }
                        else
                            LogHelper.LogError("LtsSynchroniser - SaveTimeEntry: Unable to save a Time Entry onto the Timesheet Server. Update Id and try again");
                    }
                    // A null reply or a nonzero ErrorCode leads here. After five seconds on the
                    // calling thread, the server copy is read by UUID. Its keys are merged and the
                    // entry sent a second time only if its LacSeqNumber or InvStatusSeqNumber is
                    // higher than the local one. Example: local LacSeqNumber 7 and server 8 cause
                    // one resend; server 7 with equal invoice numbers sends nothing more.
                    if (!bSaveCompleted)
                    {
                        Thread.Sleep(5000);
                        LaTimeEntry oStableServerEntry = _application.LtsDataProvider.GetTimeEntryByUUID(_application.Authentication, layTimeEntry.UUID);

                        if (oStableServerEntry != null)
                        {
                            if (oStableServerEntry.LacSeqNumber > timeEntryToSynch.LacSeqNumber ||
                                oStableServerEntry.InvStatusSeqNumber > timeEntryToSynch.InvStatusSeqNumber)
                            {
                                timeEntryToSynch.UpdateTimeEntryKeys(oStableServerEntry);
                                LaTimeEntry oLaExtraTimeEntry = EntityTranslatorService.Translate(timeEntryToSynch);

                                LaTimeEntryMultiple oLaExtraTimeEntries = new LaTimeEntryMultiple();
                                oLaExtraTimeEntries.TimeEntries = new LaTimeEntry[1];
                                oLaExtraTimeEntries.TimeEntries[0] = oLaExtraTimeEntry;
                                oLaExtraTimeEntries.ApplicationSource = "Timesheet";

                                ResponseMessage oExtraResp = _application.LtsDataProvider.SaveTimeEntries(_application.Authentication, oLaExtraTimeEntries);

                                // A failed second send is neither retried nor logged here; the
                                // entry remains waiting for the pull side to resolve.
                                if (oExtraResp != null && oExtraResp.ErrorCode == 0)
                                {
                                    FirmCodeUniquePair fcp = oExtraResp.FirmCodeUniques[0];
                                    timeEntryToSynch.ExternalId = fcp.CodeUnique;
                                    timeEntryToSynch.UUIDString = fcp.UuidString;
                                    timeEntryToSynch.TsSeqNumber = fcp.TsSeqNumber;
                                    timeEntryToSynch.LacSeqNumber = fcp.LacSeqNumber;
                                    timeEntryToSynch.Synchronize();

                                    TimeEntryEntity oTimeEntryEntity = EntityTranslatorService.TranslateTsToLLBL(timeEntryToSynch);
                                    Leap.Timesheet.Client.Core.BusinessLogic.SaveTimeEntry(oTimeEntryEntity);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                LogHelper.LogError("LtsSynchroniser - SaveTimeEntry: Unable to save a Time Entry onto the Timesheet Server due to communication error.", wex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser - SaveTimeEntry: Unable to save a Time Entry onto the Timesheet Server.", ex);
            }
            finally
            {
                // Runs on every path, including when the duplicate check skipped the send;
                // sTimeEntryUUID stays empty if reading the UUID threw.
                _application.RemoveGuidFromRegisteredList(sTimeEntryUUID);
            }
        }
        #endregion

        #region Save Cost Recovery
        /// <summary>
        /// Cost recovery counterpart of SaveTimeEntry. It uses a fresh RequestUUID, a pending entry
        /// and a one-item batch tagged 'Timesheet'. Ids are copied back on ErrorCode 0; any other
        /// outcome leads to one delayed check of the server copy and at most one resend.
        /// </summary>
        public override void SaveCostRecovery(CostRecovery costRecoveryToSynch)
        {
            Console.WriteLine("Saving Cost Recovery to LTS: UUID {" + costRecoveryToSynch.UUIDString + "} CodeUnique {" + costRecoveryToSynch.ExternalId + "} ...");
            string sCostRecoveryUUID = string.Empty;

            try
            {
                sCostRecoveryUUID = costRecoveryToSynch.UUID.ToString();
                if (!_application.IsCostRecoveryUUIDDuplicated(costRecoveryToSynch) || costRecoveryToSynch.ExternalId > 0)
                {
                    costRecoveryToSynch.RequestUUID = System.Guid.NewGuid();
                    this.AddCostRecoveryToPending(costRecoveryToSynch);
                    costRecoveryToSynch.LastRequestSent = DateTime.Now;

                    LaCostRecovery oLaCostRecovery = EntityTranslatorService.Translate(costRecoveryToSynch);

                    LaCostRecoveryMultiple layCostRecoveries = new LaCostRecoveryMultiple();
                    layCostRecoveries.CostRecoveries = new LaCostRecovery[1];
                    layCostRecoveries.CostRecoveries[0] = oLaCostRecovery;
                    layCostRecoveries.ApplicationSource = "Timesheet";

                    ResponseMessage resp = _application.LtsDataProvider.SaveCostRecoveries(_application.Authentication, layCostRecoveries);
                    bool bSaveCompleted = false;

                    if (resp != null)
                    {
                        if (resp.ErrorCode == 0)
                        {
                            FirmCodeUniquePair fcp = resp.FirmCodeUniques[0];
                            costRecoveryToSynch.ExternalId = fcp.CodeUnique;
                            costRecoveryToSynch.UUIDString = fcp.UuidString;
                            costRecoveryToSynch.TsSeqNumber = fcp.TsSeqNumber;
                            costRecoveryToSynch.LacSeqNumber = fcp.LacSeqNumber;
                            costRecoveryToSynch.Synchronized();

                            CostRecoveryEntity costRecoveryEntity = EntityTranslatorService.TranslateTsToLLBL(costRecoveryToSynch);
                            Leap.Timesheet.Client.Core.BusinessLogic.SaveCostRecovery(costRecoveryEntity);
                            bSaveCompleted = true;
                        }
                        else
                            LogHelper.LogError("LtsSynchroniser - SaveCostRecovery: Unable to save a Cost Recovery onto the Timesheet Server.");
                    }
                    if (!bSaveCompleted)
                    {
                        Thread.Sleep(5000);
                        // Waits five seconds on the calling thread before reading the server copy
                        // by UUID; a resend happens only when the server's LacSeqNumber or
                        // InvStatusSeqNumber is ahead of the local one.
                        LaCostRecovery oStableServerEntry = _application.LtsDataProvider.GetCostRecoveryByUUID(_application.Authentication, oLaCostRecovery.UUIDString);

                        if (oStableServerEntry != null)
                        {
                            if (oStableServerEntry.LacSeqNumber > costRecoveryToSynch.LacSeqNumber ||
                                oStableServerEntry.InvStatusSeqNumber > costRecoveryToSynch.InvStatusSeqNumber)
                            {
                                costRecoveryToSynch.UpdateCostRecoveryKeys(oStableServerEntry);
                                LaCostRecovery oLaExtraCostRecovery = EntityTranslatorService.Translate(costRecoveryToSynch);

                                LaCostRecoveryMultiple oLaExtraCostRecoveries = new LaCostRecoveryMultiple();
                                oLaExtraCostRecoveries.CostRecoveries = new LaCostRecovery[1];
                                oLaExtraCostRecoveries.CostRecoveries[0] = oLaExtraCostRecovery;
                                oLaExtraCostRecoveries.ApplicationSource = "Timesheet";

                                ResponseMessage oExtraResp = _application.LtsDataProvider.SaveCostRecoveries(_application.Authentication, oLaExtraCostRecoveries);

                                // As in SaveTimeEntry, a failed second send is left for the pull
                                // side and is not logged.
                                if (oExtraResp != null && oExtraResp.ErrorCode == 0)
                                {
                                    FirmCodeUniquePair fcp = oExtraResp.FirmCodeUniques[0];
                                    costRecoveryToSynch.ExternalId = fcp.CodeUnique;
                                    costRecoveryToSynch.UUIDString = fcp.UuidString;
                                    costRecoveryToSynch.TsSeqNumber = fcp.TsSeqNumber;
                                    costRecoveryToSynch.LacSeqNumber = fcp.LacSeqNumber;
                                    costRecoveryToSynch.Synchronized();

                                    CostRecoveryEntity oCostRecoveryEntity = EntityTranslatorService.TranslateTsToLLBL(costRecoveryToSynch);
                                    Leap.Timesheet.Client.Core.BusinessLogic.SaveCostRecovery(oCostRecoveryEntity);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                LogHelper.LogError("LtsSynchroniser - SaveCostRecover: Unable to save a Cost Recovery onto the Timesheet Server due to communication error.", wex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser - SaveCostRecover: Unable to save a Cost Recovery onto the Timesheet Server.", ex);
            }
            finally
            {
                // Removes the UUID from the registered list on every path, including when the send
                // was skipped as a duplicate.
                _application.RemoveGuidFromRegisteredList(sCostRecoveryUUID);
            }
        }

        #endregion
        #endregion

        #region Recent Time Entries
        /// <summary>
        /// Asks the server for the last 8 entries on the matter. Each entry yields a TimeEntry
        /// activity, plus a Narrative activity when it has comments, so the list holds at most 16
        /// items. Errors are logged, and whatever was built before the failure is returned.
        /// </summary>
        public override List<RecentActivity> FetchRecentTimeEntries(int activeMatterId)
        {
            List<RecentActivity> recentActivityLs = new List<RecentActivity>();

            try
            {
                LaTimeEntryMultiple recentEntryMultiple = _application.LtsDataProvider.GetLastMatterTimeEntries(_application.Authentication, activeMatterId, 8);

                if (recentEntryMultiple != null && recentEntryMultiple.TimeEntries != null)
                {
                    for (int i = 0; i < recentEntryMultiple.TimeEntries.Length; i++)
                    {
                        LaTimeEntry item = recentEntryMultiple.TimeEntries[i];
                        TimeEntry timeEntry = item.ToTimeEntry(this.Owner);
                        recentActivityLs.Add(new RecentActivity(timeEntry, RecentActivityType.TimeEntry));
                        if (timeEntry.HasComments)
                            recentActivityLs.Add(new RecentActivity(timeEntry, RecentActivityType.Narrative));
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                LogHelper.LogError("LtsSynchroniser - FetchRecentTimeEntries: Unable to retrieve recent Time Entries from the Timesheet Server.", wex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser - FetchRecentTimeEntries: Unable to retrieve recent Time Entries from the Timesheet Server.", ex);
            }

            return recentActivityLs;
        }
        #endregion

        #region Recent Cost Recoveries
        public override List<RecentActivity> FetchRecentCostRecoveries(int activeMatterId)
        {
            List<RecentActivity> recentCostRecoveriesLs = new List<RecentActivity>();

            try
            {
                // Asks for the last 8 cost recoveries on the matter and turns each into exactly
                // one activity; an error is logged and the items built so far are returned.
                LaCostRecoveryMultiple recentCostRecoveryMultiple = _application.LtsDataProvider.GetLastMatterCostRecoveries(_application.Authentication, activeMatterId, 8);

                if (recentCostRecoveryMultiple != null && recentCostRecoveryMultiple.CostRecoveries != null)
                {
                    for (int i = 0; i < recentCostRecoveryMultiple.CostRecoveries.Length; i++)
                    {
                        LaCostRecovery item = recentCostRecoveryMultiple.CostRecoveries[i];
                        CostRecovery costRecovery = item.ToCostRecovery(this.Owner);
                        // SupplierOrder and Sundry map to their own activity types; every other
                        // expense type counts as a personal expense.
                        if (costRecovery.PersonalExpense == ExpenseType.SupplierOrder)
                        {
                            recentCostRecoveriesLs.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.SupplierOrder));
                        }
                        else if (costRecovery.PersonalExpense == ExpenseType.Sundry)
                        {
                            recentCostRecoveriesLs.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.CostRecovery));
                        }
                        else
                        {
                            recentCostRecoveriesLs.Add(new CostRecoveryRecentActivity(costRecovery, RecentActivityType.PersonalExpense));
                        }
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                LogHelper.LogError("LtsSynchroniser - FetchRecentCostRecoveries: Unable to retrieve recent Cost Recoveries from the Timesheet Server.", wex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("LtsSynchroniser - FetchRecentCostRecoveries: Unable to retrieve recent Cost Recoveries from the Timesheet Server.", ex);
            }

            return recentCostRecoveriesLs;
        }
        #endregion

        #endregion
    }
}

/*
 * Drives periodic synchronisation for one worksheet on its own background thread. Start launches a
 * loop that wakes about once a second and asks ToSynchronise whether a run is due. If one is, it
 * gets a synchroniser for the worksheet from SynchroniserFactory and hands it to
 * PerformSynchronisation. A LacSynchroniser runs once per tick, while an LtsSynchroniser is kept
 * in _ltsSynchroniser, started once and afterwards only updated. The first successful run by the
 * active user's manager marks the application's data as loaded and runs any startup command. Stop
 * aborts the loop and resets state through Initialise, and after an abort Start builds a new
 * thread.
 */
using System;
using System.Threading;
using Leap.Timesheet.Common;
using Leap.Timesheet.Synchronisation.Receiver;
using Leap.SvcLib.Timesheet;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// <para>
    /// <c>SynchroniserManager</c> is the manger for synchronising objects between client and server. This 
    /// manager firstly detects the type of the synchroniser it should use as the underlying synchroniser.
    /// <br />
    /// <c>SynchroniserManager</c> has two underlying synchroniser, 
    /// <see>Leap.Timesheet.ObjectModel.LtsSynchroniser</see> for PTS server synchronisation and 
    /// <see>Leap.Timesheet.ObjectModel.LacSynchroniser</see> for LAC server synchronisation.
    /// </para>
    /// </summary>
    public sealed class SynchroniserManager
    {
        #region Static Variables

        /// <summary>
        /// These are static, so one listener and one flag are shared by every manager. This class
        /// itself never reads them.
        /// </summary>
        private static SynchroniseListener _listener;
        private static bool _isListenerActive = false;

        #endregion

        #region Instance Variables

        private readonly Application _application;
        private readonly Worksheet _owner;

        /// <summary>
        /// Created in the constructor and set to null by Stop after an abort, so Start can build a
        /// fresh one, because a Thread cannot be started twice.
        /// </summary>
        private Thread _synchronisationThread;
        private bool _mustSynchronise;
        /// <summary>
        /// MinValue matters when a manager's first check comes after the application's first sync:
        /// the run is due at once, since the current time is past MinValue plus any interval.
        /// </summary>
        private DateTime _lastSynchronisedTime = DateTime.MinValue;
        /// <summary>
        /// Counts pending requests from Synchronise. ToSynchronise consumes one per tick, and only
        /// when no LtsSynchroniser is held.
        /// </summary>
        private int _synchronisationRequestCount;
        private bool _started = false;
        private LtsSynchroniser _ltsSynchroniser;

        #endregion

        #region Constructor

        /// <exception cref="ArgumentNullException">owner is null.</exception>
        public SynchroniserManager(Application application, Worksheet owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            _application = application;
            _owner = owner;

            _synchronisationThread = new Thread(this.Execute);
        }

        #endregion

        #region Methods

        public void Start()
        {
            try
            {
                // Locking on the instance serialises Start and Stop, so two callers cannot both
                // start the thread.
                lock (this)
                {
                    if (_started)
                        return;

                    // Stop nulls the thread after aborting it, so a restart needs a new one.
                    if (_synchronisationThread == null)
                        _synchronisationThread = new Thread(this.Execute);

                    if (_synchronisationThread != null && _synchronisationThread.ThreadState != ThreadState.Running)
                    {
                        _synchronisationThread.Start();
                        _started = true;
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to start a synchronisation thread - " + 
                    (_owner != null ? _owner.Name : string.Empty), 
                    exception);
            }
        }

        public void Stop()
        {
            try
            {
                lock (this)
                {
                    // A return inside the try still runs the finally block below, so _started and
                    // Initialise are reset on every path. These early returns do skip the final
                    // _synchronisationThread = null.
                    if (!_started)
                        return;

                    // If the thread has already ended there is nothing to abort, but finally still
                    // resets the state.
                    if (_synchronisationThread == null || !_synchronisationThread.IsAlive)
                        return;

                    try
                    {
                        // Abort raises ThreadAbortException inside Execute. Its catch there cannot
                        // keep the loop going, since the runtime re-raises that exception at the
                        // end of the catch block.
                        _synchronisationThread.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                        // Do nothing   
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to stop a synchronisation thread - " + (_owner != null ? _owner.Name : string.Empty), 
                    exception);
            }
            finally
            {
                try
                {
                    _started = false;
                    // Failures while resetting are swallowed, so this block never makes Stop
                    // throw.
                    Initialise();
                }
                catch
                {
                }
            }
            _synchronisationThread = null;
        }

        /// <summary>
        /// Resets the schedule, so after a restart, once the first sync is done, no run happens
        /// until the interval elapses or a new request arrives. Any held LtsSynchroniser gets
        /// ForcedStop and is dropped, so the next LTS run creates and starts a fresh one.
        /// </summary>
        private void Initialise()
        {
            _mustSynchronise = false;
            _lastSynchronisedTime = DateTime.Now;
            _synchronisationRequestCount = 0;
            
            if (_ltsSynchroniser != null)
            {
                _ltsSynchroniser.ForcedStop();
                _ltsSynchroniser = null;
            }
        }

        private void Execute()
        {
            // Only an abort ends this loop. Other exceptions are logged, and the next tick follows
            // after the one-second sleep.
            while (true)
            {
                try
                {
                    if (ToSynchronise)
                    {
                        // A null synchroniser skips the run without updating
                        // _lastSynchronisedTime, so the due check passes again on the next tick.
                        ISynchroniser synchroniser = SynchroniserFactory.GetSynchroniser(_owner);
                        if (synchroniser != null)
                        {
                            // A failed run is logged but still falls through to update
                            // _lastSynchronisedTime below. The retry therefore waits for the next
                            // due time rather than the next tick.
                            if (!PerformSynchronisation(synchroniser))
                            {
                                string userName;
                                try
                                {
                                    userName = _owner.Staff.FullName;
                                }
                                catch
                                {
                                    userName = "Unknown";
                                }

                                LogHelper.LogError("Unable to synchronise the timesheet data for the user: " + userName);
                            }
                            else if (!_application.FirstSynchronisationCompleted && IsActiveUser)
                            {
                                // This block runs once per application, after the active user's
                                // first successful run. Setting the flag first means later runs
                                // skip the block even if what follows throws.
                                _application.FirstSynchronisationCompleted = true;
                                if(!_application.IsDatabaseReady)
                                {
                                    // The chained assignment sets IsDataLoaded to true on all ten
                                    // collections at once.
                                    _application.Matters.IsDataLoaded
                                        = _application.Tasks.IsDataLoaded
                                        = _application.SpecialFees.IsDataLoaded
                                        = _application.Profiles.IsDataLoaded
                                        = _application.MatterTypes.IsDataLoaded
                                        = _application.MatterCategories.IsDataLoaded
                                        = _application.ClientSpecialFees.IsDataLoaded
                                        = _application.PaymentMethods.IsDataLoaded
                                        = _application.Clients.IsDataLoaded 
                                        = _application.BillingRateNames.IsDataLoaded 
                                        = true;

                                    // Time entries and cost recoveries get the same caching
                                    // window, from the date part of
                                    // DateUtilities.GetDayFromNow(CacheDays) up to now.
                                    _owner.WorkSheetData.TimeEntries.StartCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays).Date;

                                    _owner.WorkSheetData.TimeEntries.EndCachingDate = DateTime.Now;
                                    
                                    _owner.WorkSheetData.TimeEntries.IsDataLoaded
                                        = true;

                                    _owner.WorkSheetData.CostRecoveries.StartCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays).Date;

                                    _owner.WorkSheetData.CostRecoveries.EndCachingDate = DateTime.Now;
                                    
                                    _owner.WorkSheetData.CostRecoveries.IsDataLoaded
                                    = true;

                                    // Update the Worksheet Title of the open incomplete worksheet in the WorkSheets Browsership
                                    try
                                    {
                                        // A failure here is only logged, so IsDatabaseReady below
                                        // is still set.
                                        WorksheetIncomplete worksheetIncomplete =
                                            _application.Worksheets.FindIncompleteWorksheet();
                                        if(worksheetIncomplete != null)
                                        {
                                            worksheetIncomplete.WorkSheetData.TimeEntries.Populate();
                                            worksheetIncomplete.UpdateLabel();
                                        }
                                    }
                                    catch(Exception exception)
                                    {
                                        LogHelper.LogError("Unable to update Incomplete Worksheet title.", exception);
                                    }

                                    _application.IsDatabaseReady = true;
                                }

                                try
                                {
                                    // The startup command is sent once through the service client
                                    // and then cleared. If PerformAction throws, the command stays
                                    // set, but this branch does not run again because
                                    // FirstSynchronisationCompleted is already true.
                                    if(!string.IsNullOrEmpty(_application.CreateNewRecordCommand))
                                    {
                                        var client = new TimesheetServiceClient("BasicHttpBinding_ITimesheetService");
                                        client.PerformAction(_application.CreateNewRecordCommand);
                                        _application.CreateNewRecordCommand= string.Empty;
                                    }
                                }
                                catch
                                {
                                    LogHelper.LogError("Unable to perform action specified by start up.");
                                }
                            }

                            _lastSynchronisedTime = DateTime.Now;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do thing - accepted exception
                }
                catch (Exception exception)
                {
                    string userName;
                    if (_owner != null)
                        userName = _owner.Name;
                    else
                        userName = "Unknown";

                    LogHelper.LogError("Failure occurs in synchronisation process - " + userName, exception);
                }
                // Sets the tick rate. With the 5-second LTS check, successive LTS updates are at
                // least 5 seconds apart and are checked once per tick.
                Thread.Sleep(1000);
            }
        }

        public void Synchronise()
        {
            // Each call queues one extra run. For example, three calls give runs on three
            // successive ticks, provided the first sync is done, the owner is active and no
            // LtsSynchroniser is held.
            _synchronisationRequestCount++;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns true when the run raised nothing. That includes a synchroniser of neither known
        /// type, which counts as success without doing anything. An abort leaves the result false.
        /// </summary>
        private bool PerformSynchronisation(ISynchroniser Synchroniser)
        {
            bool result = false;

            try
            {
                // Switching to LAC calls Stop on any held LtsSynchroniser and drops it, so a later
                // switch back starts a fresh one.
                if (Synchroniser is LacSynchroniser)
                {
                    if (_ltsSynchroniser != null)
                    {
                        _ltsSynchroniser.Stop();
                        _ltsSynchroniser = null;
                    }
                    Synchroniser.Synchronise();

                    result = true;
                }
                else if (Synchroniser is LtsSynchroniser)
                {
                    // Before the application's first sync, only the active user's manager may
                    // create and start the LtsSynchroniser. Other managers only update one they
                    // already hold.
                    if (!_application.FirstSynchronisationCompleted)
                    {
                        if (IsActiveUser)
                        {
                            if (_ltsSynchroniser == null)
                            {
                                // The cast always succeeds after the is check. The instance is
                                // kept, so later ticks call Update instead of starting it again.
                                _ltsSynchroniser = Synchroniser as LtsSynchroniser;
                                _ltsSynchroniser.Synchronise();
                                _ltsSynchroniser.Start();
                            }
                        }
                        else
                        {
                            if (_ltsSynchroniser != null)
                            {
                                _ltsSynchroniser.Update();
                            }
                        }
                    }
                    else
                    {
                        // After the first sync, an active worksheet creates its synchroniser or
                        // updates the one it holds, and an inactive one only updates one it holds.
                        if (_owner.IsActive)
                        {
                            if (_ltsSynchroniser == null)
                            {
                                _ltsSynchroniser = Synchroniser as LtsSynchroniser;
                                _ltsSynchroniser.Synchronise();
                                _ltsSynchroniser.Start();
                            }
                            else
                            {
                                _ltsSynchroniser.Update();
                            }
                        }
                        else
                        {
                            if (_ltsSynchroniser != null)
                            {
                                _ltsSynchroniser.Update();
                            }
                        }
                    }
                }

                result = true;
            }
            catch (ThreadAbortException)
            {
                // accepted exception, wish
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Failure occurs when synchronising - "
                    + ReflectionHelper.GetTypeName<ISynchroniser>(Synchroniser), exception);
            }
            finally
            {
                _mustSynchronise = false;
            }

            return result;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Compares the worksheet's staff Id with the application's active user. A missing staff
        /// member gives false, and any exception, such as from a null active user, is logged and
        /// also gives false.
        /// </summary>
        private bool IsActiveUser
        {
            get
            {
                try
                {
                    if(_owner != null && _owner.Staff != null)
                    {
                        return _owner.Staff.Id ==_application.ActiveUser.Id;
                    }
                    return false;
                }
                catch (Exception exception)
                {
                    LogHelper.LogError("Error occurs when determining the active user.", exception);
                    return false;
                }
            }
        }

        public bool MustSynchronise
        {
            get { return _mustSynchronise; }
        }

        /// <summary>
        /// Decides on each tick whether to run. Take SyncInterval 60 after the first sync, with an
        /// active owner, no LtsSynchroniser and no requests: a last run at 10:00:00 gives false at
        /// 10:00:30 and true at 10:01:00. If the clock is set back before 10:00:00, the result is
        /// true at once. With an LtsSynchroniser held, the gap is a fixed 5 seconds instead.
        /// </summary>
        private bool ToSynchronise
        {
            get
            {
                bool result = false;
                try
                {
                    DateTime now = DateTime.Now;
                    // Nothing runs until the main form is shown. Until the first sync completes,
                    // only the active user's manager runs, and it runs on every tick.
                    if (!_application.IsMainFormShown)
                    {
                        result = false;
                    }
                    else if (!_application.FirstSynchronisationCompleted)
                    {
                        result = IsActiveUser;
                    }
                    else
                    {
                        if (_mustSynchronise)
                        {
                            result = true;
                            _mustSynchronise = false;
                        }
                        else
                        {
                            if (!_owner.IsActive)
                                result = false;
                            else
                            {
                                if (_ltsSynchroniser != null)
                                {
                                    if (now >= _lastSynchronisedTime.AddSeconds(5))
                                        result = true;
                                }
                                else
                                {
                                    // Requests are consumed only here, so they wait while an
                                    // LtsSynchroniser is held. The clamp keeps the count from
                                    // going negative.
                                    if (_synchronisationRequestCount > 0)
                                    {
                                        result = true;
                                        _synchronisationRequestCount--;
                                        if (_synchronisationRequestCount < 0)
                                            _synchronisationRequestCount = 0;
                                    }
                                    else if (now < _lastSynchronisedTime)
                                    {
                                        result = true;
                                    }
                                    else if (now >= _lastSynchronisedTime.AddSeconds(_application.ServerSettings.SyncInterval))
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception counts as not due, so a failing check only delays
                    // synchronisation.
                    result = false;
                    LogHelper.LogError("Unable to check whether the manager should synchronise or not", exception);
                }
                return result;
            }
        }

        public static SynchroniseListener Listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        public static bool IsListenerActive
        {
            get { return _isListenerActive; }
            set { _isListenerActive = value; }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data.BusinessObjects;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// A repository of datalayer TimeEntries.
    /// </summary>
    public class TimeEntries : ApplicationObjectCollection<TimeEntry>
    {
        /// <summary>
        /// The worksheet whose entries this repository caches; its concrete type decides which
        /// query Populate runs.
        /// </summary>
        private readonly Worksheet _owner;
        private readonly Application _application;

        //flag to check whether timeentries are loaded from the database
        public bool IsDataLoaded { get; set; }
        /// <summary>
        /// Lower bound of the cached range; stays at DateTime.MinValue until Populate sets it from
        /// the user's cache-days setting.
        /// </summary>
        private DateTime _startCachingDate = DateTime.MinValue;
        public DateTime StartCachingDate
        {
            get { return _startCachingDate; }
            set { _startCachingDate = value; }
        }

        /// <summary>
        /// Returns the StartCachingDate but minus one day
        /// </summary>
        public DateTime OldStartCachingDateMinusOneDay
        {
            // Subtracting a day from DateTime.MinValue throws, so before Populate has run this
            // logs and returns default(DateTime).
            get
            {
                try
                {
                    var oneDay = new TimeSpan(1, 0, 0, 0);

                    return _startCachingDate.Subtract(oneDay);
                }
                catch (Exception caught)
                {
                    LogHelper.LogError(string.Format("Unable to retrieve the OldStartCachingDateMinusOneDay..."), caught);
                    return new DateTime();
                }
            }
        }

        /// <summary>
        /// Upper bound of the cached range, fixed when the repository is created, not when Populate
        /// runs.
        /// </summary>
        private DateTime _endCachingDate = DateTime.Now;
        public DateTime EndCachingDate
        {
            get { return _endCachingDate; }
            set { _endCachingDate = value; }
        }

        /// <summary>
        /// Creates a repostiory of TimeEntry objects
        /// </summary>
        public TimeEntries(Application application, Worksheet owner)
        {
            _application = application;
            // Subscribed for the repository's lifetime so unsaved entries are written and timers
            // stopped on shutdown.
            _application.Closing += OnClosing;

            _owner = owner;
            IsDataLoaded = false;
        }

        /// <summary>
        /// Returns a list of all the time entries
        /// </summary>
        /// <returns></returns>
        public List<TimeEntry> GetList()
        {
            try
            {
                // Locked so a concurrent Insert or Populate cannot change the collection while it
                // is copied.
                lock (this)
                {
                    return ToList();
                }
            }
            catch (ThreadAbortException)
            {
                return new List<TimeEntry>();
            }
            catch (Exception caught)
            {
                LogHelper.LogError("TimeEntries:ToList() - Unable to return a list of time entries", caught);
                return new List<TimeEntry>();
            }
        }

        /// <summary>
        /// Populates the view with data for the day being considered
        /// </summary>
        public void Populate()
        {
            try
            {
                // Runs once per repository; after a successful load further calls return without
                // querying again.
                if (IsDataLoaded)
                    return;

                lock (this)
                {
                    // Only staff and incomplete worksheets load entries; any other owner leaves
                    // IsDataLoaded false.
                    if (_owner is WorksheetStaff || _owner is WorksheetIncomplete)
                    {
                        // Start of the cache window is taken at midnight so the whole first day is
                        // included.
                        _startCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays).Date;

                        LogHelper.LogInfo("NEW Timesheet...Caching Time Entries. Start time: " + DateTime.Now.ToString());

                        List<TimeEntryEntity> timeEntryEntities;
                        if (_owner != null && _owner is WorksheetStaff)
                        {
                            var owner = _owner as WorksheetStaff;
                            int staffId;
                            if (owner != null && owner.Staff != null)
                            {
                                staffId = owner.Staff.Id;
                            }
                            else
                            {
                                // Without a staff member the query runs with staff id 0.
                                staffId = 0;
                            }
                            timeEntryEntities = BusinessLogic.GetTimeEntriesByDateRange(_startCachingDate, _endCachingDate, staffId);
                        }
                        else if (_owner != null && _owner is WorksheetIncomplete)
                        {
                            timeEntryEntities = BusinessLogic.GetIncompleteTimeEntriesByDateRange(_startCachingDate, _endCachingDate, _application.ServerSettings.TaskRequired);
                        }
                        else
                        {
                            timeEntryEntities = null;
                        }

                        if (timeEntryEntities != null)
                        {
                            var entries = new List<TimeEntry>();

                            foreach (var timeEntryEntity in timeEntryEntities)
                            {
                                TimeEntry e = EntityTranslatorService.Translate(_owner, timeEntryEntity, false);

                                // Entries already synchronized are marked clean so OnClosing does
                                // not save them again.
                                if (e.IsSynchronized)
                                    e.MarkClean(false);

                                entries.Add(e);
                            }

                            // AddRange goes through Insert, so every loaded entry gets the change
                            // and timer handlers and raises TimeEntryAdded.
                            AddRange(entries);
                        }

                        LogHelper.LogInfo("NEW Timesheet...Caching Time Entries. End time for worksheet: " + _owner.Name + " - " + DateTime.Now.ToString());

                        IsDataLoaded = true;
                    }
                }
            }
            catch (Exception caught)
            {
                // A failure leaves IsDataLoaded false, so the next call tries again.
                LogHelper.LogError("Unable to populate the time entries for the work sheet - " + _owner.Name, caught);
            }
        }

        /// <summary>
        /// Returns the instance of the time entry represented by the id given
        /// </summary>
        /// <param name="id">Id of time entry to retrieve</param>
        /// <returns></returns>
        public TimeEntry GetTimeEntryById(int id)
        {
            try
            {
                lock (this)
                {
                    //cycle through time entry objects looking for one that has an id of 'id
                    foreach (TimeEntry timeEntry in this)
                    {
                        if (timeEntry.Id == id)
                            return timeEntry;
                    }
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("GetTimeEntryById: Unablr to find time entry", caught);
            }
            return null;
        }

        /// <summary>
        /// Returns the instance of the time entry represented by the id given
        /// </summary>
        /// <param name="externalId">ExternalId of time entry to retrieve</param>
        /// <returns></returns>
        public TimeEntry GetTimeEntryByExternalId(int externalId)
        {
            try
            {
                lock (this)
                {
                    //cycle through time entry objects looking for one that has an id of 'id
                    foreach (TimeEntry timeEntry in this)
                    {
                        if (timeEntry.ExternalId == externalId)
                            return timeEntry;
                    }
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("GetTimeEntryById: Unable to find time entry", caught);
            }
            return null;
        }

        public TimeEntry GetTimeEntryByUUID(string uuid)
        {
            Guid uuidGuid = GeneralUtilities.GetGuidFromString(uuid);

            // An unparsable or empty UUID never matches, so the scan is skipped.
            if (uuidGuid == Guid.Empty)
                return null;

            try
            {
                lock (this)
                {
                    foreach (TimeEntry timeEntry in this)
                    {
                        var uuidT = timeEntry.UUID;
                        if (uuidGuid == uuidT)
                            return timeEntry;
                    }
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("GetTimeEntryById: Unablr to find time entry", caught);
            }
            return null;
        }

        /// <summary>
        /// Called when the application performs a shut down.
        /// This iterates all unsynchronised timers and syncs them to the data layer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosing(object sender, EventArgs e)
        {
            try
            {
                // The progress value and text are shown on the closing screen while entries are
                // saved.
                _application.UpdateClosingScreenProgressBar(35, "Closing. Saving Time Entries.....");
                //1) Can the duration of the temp la time entry be recorded instead. Otherwise time is lost because after this point the temp la time entry record is deleted
                _application.SaveTempLaTimeEntry();
                //2) We are closing that means the user is no longer doing any timesheet entries - no more adding of new time entries. No need to setup a new Temp La time record.

                foreach (TimeEntry timeEntry in this)
                {
                    // Each entry has its own try so one failed save does not stop the rest being
                    // saved.
                    try
                    {
                        // Entries of an incomplete worksheet whose staff worksheet is open are
                        // left for that worksheet to save; their timers are still stopped.
                        bool save = true;
                        //only save and update cached super timers for worksheets that are not open
                        if (timeEntry.Owner is WorksheetIncomplete && _application.Worksheets.IsWorkSheetOpened(timeEntry.Staff))
                        {
                            save = false;
                        }

                        // Running timers are handled even when the entry is otherwise clean, so no
                        // timer is left active after shutdown.
                        if (timeEntry.IsDirty || !timeEntry.IsSynchronized || timeEntry.TimerState == TimeEntryTimerState.Active)
                        {
                            LogHelper.LogInfo("TimeEntries.OnClosing() - Saving 'dirty' TimeEntry with ID:" + timeEntry.Id);
                            //if any timer is still running stop all the timers
                            if (timeEntry.TimerState == TimeEntryTimerState.Active)
                                timeEntry.StopTimerOnClosing();

                            if (save)
                                timeEntry.Save(false); //don't sync the timeentry to the server - this will cause a duplicate when it comes time to save from the incomplete time entries list
                            LogHelper.LogInfo("TimeEntries.OnClosing() - 'clean' TimeEntry with ID:" + timeEntry.Id + " has been saved ...");
                        }
                    }
                    catch(Exception caught)
                    {
                        LogHelper.LogError("TimeEntries:OnClosing() - Error occurs in TimeEntries repository OnClosing - Saving a single entry.", caught);
                    }
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("TimeEntries:OnClosing() - Error occurs in TimeEntries repository OnClosing", caught);
            }
        }

        public override void Remove(object value)
        {
            try
            {
                var point = value as TimeEntry;
                if (point == null)
                    return;

                base.Remove(point);
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Unable to remove time entry from repository.", caught);
            }
        }

        /// <summary>
        /// Every entry added, whether singly or through AddRange, passes through here and gets its
        /// event wiring.
        /// </summary>
        protected override void Insert(int index, object value)
        {
            try
            {
                lock (this)
                {
                    var t = value as TimeEntry;
                    if (t == null)
                        return;

                    // Entries with ExternalId of zero or less are not checked for duplicates; a
                    // duplicate positive ExternalId is logged and not added.
                    if (t.ExternalId > 0)
                    {
                        TimeEntry temp = ToList().Find(delegate(TimeEntry te)
                        {
                            return te.ExternalId == t.ExternalId;
                        });

                        if (temp != null)
                        {
                            string message = string.Format("TimeEntry with ExternalId of {0} already exists in collection. Unable to add", t.ExternalId);
                            throw new DataIntegrityException(message);
                        }
                    }

                    // Handlers are attached only after the duplicate check so a rejected entry is
                    // never wired up.
                    t.PropertyChanged += (sender, e) => OnTimeEntryChanged(sender as TimeEntry);
                    t.Focused += (sender, e) => OnTimeEntryFocused(sender as TimeEntry);
                    t.Refreshed += (sender, e) => OnTimeEntryRefreshed(sender as TimeEntry);
                    t.TimerChanged += item_TimerChanged;
                    base.Insert(index, value);
                    OnTimeEntryAdded(t);
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Unable to insert a time entry.", caught);
            }
        }

        private void OnTimeEntryRefreshed(TimeEntry t)
        {
            TimeEntryRefreshed?.Invoke(this, new DataEventArgs<TimeEntry>(t));
        }

        //when one timer is active cycle through all time entries and cause them to pause if thery are active
        private void item_TimerChanged(object sender, EventArgs e)
        {
            try
            {
                var timeEntry = sender as TimeEntry;
                if (timeEntry == null)
                    return;

                lock (this)
                {
                    // With the single-active setting on, starting one timer pauses every other
                    // entry's timer.
                    if (timeEntry.TimerState == TimeEntryTimerState.Active && _application.UserSettings.SingleActive)
                        PauseAllTimeEntries(timeEntry);
                }
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Unable to change the timer status", caught);
            }
        }

        internal IEnumerable<IRow> ToRowList()
        {
            try
            {
                return ToList().Cast<IRow>();
            }
            catch (Exception caught)
            {
                LogHelper.LogError("Unable to return row list.", caught);
                return Enumerable.Empty<IRow>();
            }
        }

        private void PauseAllTimeEntries(TimeEntry t)
        {
            // Iterates over a copy so pausing an entry cannot disturb the enumeration.
            foreach (TimeEntry timeEntry in ToList())
            {
                if (timeEntry != t)
                    timeEntry.Pause();
            }
        }

        private void OnTimeEntryFocused(TimeEntry timeEntry)
        {
            TimeEntryFocused?.Invoke(this, new DataEventArgs<TimeEntry>(timeEntry));
        }

        private void OnTimeEntryAdded(TimeEntry t)
        {
            TimeEntryAdded?.Invoke(this, new DataEventArgs<TimeEntry>(t));
        }

        private void OnTimeEntryChanged(TimeEntry t)
        {
            TimeEntryChanged?.Invoke(this, new DataEventArgs<TimeEntry>(t));
        }

        public event EventHandler<DataEventArgs<TimeEntry>> TimeEntryChanged;
        public event EventHandler<DataEventArgs<TimeEntry>> TimeEntryAdded;
        public event EventHandler<DataEventArgs<TimeEntry>> TimeEntryFocused;
        public event EventHandler<DataEventArgs<TimeEntry>> TimeEntryRefreshed;
    }
}

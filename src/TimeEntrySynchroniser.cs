/*
 * Keeps matching TimeEntry and CostRecovery objects in the Incomplete worksheet and a staff
 * worksheet in step, pairing them by the UUID string they share. One process-wide instance works
 * on two static SortedDictionary maps from UUID to a pair of objects. A pair is stored the first
 * time a call finds, or creates, the counterpart in the other worksheet. Later calls copy data,
 * elapsed time or timer state from whichever side was passed in to the other side. The Remove
 * methods drop a pair and take the counterpart out of the Incomplete worksheet in the cases they
 * handle. Every method checks that the UUID parses as a Guid, and each logs rather than throws on
 * failure.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// All state lives in static fields, so the maps are shared across the process; callers reach
    /// the methods through Instance.
    /// </summary>
    internal sealed class TimeEntrySynchroniser
    {
        #region Private Members
        private static TimeEntrySynchroniser _instance = null;
        /// <summary>
        /// Thread Syncronization purposes.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// contains UUID as key, Source TimeEntry as the Key value and Destination TimeEntry as Value
        /// </summary>
        static SortedDictionary<String, KeyValuePair<TimeEntry, TimeEntry>> _linkedTimeEntries = null;
        /// <summary>
        /// contains UUID as key, Source CostRecovery as the Key value and Destination CostRecovery as Value
        /// </summary>
        static SortedDictionary<String, KeyValuePair<CostRecovery, CostRecovery>> _linkedCostRecoveries = null;
        #endregion Private Members

        #region Singleton
        /// <summary>
        /// Singleton Pattern
        /// </summary>
        public static TimeEntrySynchroniser Instance
        {
            get
            {
                // The lock makes the null check and the construction one step. Concurrent first
                // calls therefore still create a single instance, and the constructor, which
                // resets the static maps, runs only once.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new TimeEntrySynchroniser();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// private class
        /// </summary>
        private TimeEntrySynchroniser()
        {
            // Both maps start empty. A link is added only when a call finds or creates the
            // counterpart, and links are dropped only through the Remove methods.
            _linkedTimeEntries = new SortedDictionary<string, KeyValuePair<TimeEntry, TimeEntry>>();
            _linkedCostRecoveries = new SortedDictionary<string, KeyValuePair<CostRecovery, CostRecovery>>();
        }
        #endregion Singleton

        #region Internal Methods
        /// <summary>
        /// update the TimeEntry in Incomplete and Staff worksheet
        /// </summary>
        /// <param name="Source">TimeEntry in either Incomplete or Staff</param>
        public void Update(TimeEntry Source)
        {
            try
            {
                // Update, UpdateCostRecovery and the two Synchronise methods all lock on the
                // instance, so these four do not run at once. The nested SynchroniseTimerState
                // call re-enters the same monitor on this thread.
                lock (this)
                {
                    // A null Source or an empty UUID is ignored without logging.
                    if (Source != null &&
                        !string.IsNullOrEmpty(Source.UUIDString))
                    {
                        // The Guid constructor throws FormatException when the string is not a
                        // GUID. A malformed UUID then goes straight to the catch, is logged, and
                        // nothing is linked or copied for it.
                        string uuid = Source.UUIDString;
                        //check if its a valid Guid
                        Guid id = new Guid(uuid);

                        if (_linkedTimeEntries == null)
                        {
                            _linkedTimeEntries = new SortedDictionary<string, KeyValuePair<TimeEntry, TimeEntry>>();
                        }

                        // The pair's Key is the object that was passed in when the link was made,
                        // and its Value is the counterpart found or created then, so either side
                        // may be in the Incomplete or a staff worksheet. Both branches end with
                        // SynchroniseTimerState. After a new link is stored, that call takes its
                        // linked branch and pushes Source's timer state across.
                        if (_linkedTimeEntries.ContainsKey(uuid))
                        {
                            TimeEntry Source1 = _linkedTimeEntries[uuid].Key; //Incomplete
                            TimeEntry Source2 = _linkedTimeEntries[uuid].Value; //Staff
                            // Data flows from the object passed in to the other side of the pair.
                            // A Source that equals neither side, such as another object with the
                            // same UUID, copies nothing, and SynchroniseTimerState then does
                            // nothing for it either.
                            if (Source == Source1) //got the Incomplete to copy into the desitnation in staff
                            {
                                //update the destination
                                Source2.Copy(Source);
                            }
                            else if (Source == Source2) //got the staff, copy to souce in Incomplete
                            {
                                Source1.Copy(Source);
                            }
                            //We want to sync for the statys as well
                            SynchroniseTimerState(Source);
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the other worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                // A staff entry is matched against the Incomplete worksheet. If
                                // there is no Incomplete worksheet, no link is made and a later
                                // call tries again.
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    // The lookup is by UUID among that worksheet's entries; a hit
                                    // becomes the Value of a new pair whose Key is Source.
                                    TimeEntry Source1 = wi.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (Source1 != null)
                                    {
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source1);
                                        // Copy runs before the pair is stored, so if Copy throws
                                        // the link is not recorded and the next Update repeats the
                                        // lookup.
                                        Source1.Copy(Source);
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                    else
                                    {
                                        //create a new one in the destination
                                        if (Application.Instance.IsDatabaseReady)
                                        {
                                            // A missing counterpart is built from Source only once
                                            // the database is ready; until then nothing is added
                                            // or linked, and each Update retries. The new entry
                                            // joins the worksheet before the link is stored.
                                            Source1 = new TimeEntry(wi, false, Source);
                                            KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source1);
                                            wi.WorkSheetData.TimeEntries.Add(Source1);
                                            _linkedTimeEntries.Add(uuid, kp);
                                        }

                                    }
                                }
                            }
                            else if (Source.Owner is WorksheetIncomplete)
                            {
                                // An Incomplete entry is matched in the worksheet of the entry's
                                // own Staff; with no such worksheet, nothing is linked.
                                WorksheetStaff ws = Application.Instance.Worksheets.FindWorksheetByStaff(Source.Staff);
                                if (ws != null)
                                {
                                    TimeEntry Source2 = ws.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (Source2 != null)
                                    {
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source2);
                                        Source2.Copy(Source);
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                    else
                                    {
                                        //create a new one in the source
                                        if (Application.Instance.IsDatabaseReady)
                                        {
                                            // Mirrors the staff case: the copy is built from
                                            // Source and added to the staff worksheet, again only
                                            // when the database is ready.
                                            Source2 = new TimeEntry(ws, false, Source);
                                            KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source2);
                                            ws.WorkSheetData.TimeEntries.Add(Source2);
                                            _linkedTimeEntries.Add(uuid, kp);
                                        }
                                    }
                                }
                            }
                            //We want to sync for the statys as well
                            SynchroniseTimerState(Source);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed UUID or a failure in Copy or in a worksheet
                // lookup, is logged and swallowed. The two entries can then be out of step without
                // the caller being told.
                LogHelper.LogError("TimeEntrySynchroniser:Update() Unable to update the corresponding time entries", ex);
            }
        }

        /// <summary>
        /// Remove the source
        /// </summary>
        /// <param name="Source">Source to be removed</param>
        public void Remove(TimeEntry Source)
        {
            try
            {
                // Same guards as Update: a null Source or empty UUID is ignored, and a string that
                // is not a GUID is logged by the catch.
                if (Source != null &&
                    !string.IsNullOrEmpty(Source.UUIDString))
                {
                    string uuid = Source.UUIDString;
                    //check if its a valid Guid
                    Guid id = new Guid(uuid);

                    // This method does not create the map, so with a null map nothing is removed.
                    if (_linkedTimeEntries != null)
                    {
                        if (_linkedTimeEntries.ContainsKey(uuid))
                        {
                            TimeEntry Source1 = _linkedTimeEntries[uuid].Key; //Incomplete
                            TimeEntry Source2 = _linkedTimeEntries[uuid].Value; //Staff
                            // When the first-linked side or a staff entry is removed, its
                            // counterpart is taken out of the incomplete worksheet's list;
                            // removing an incomplete entry linked second only drops the link.
                            if (Source == Source1 || (Source == Source2 && Source.Owner is WorksheetStaff))
                            {
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    wi.WorkSheetData.TimeEntries.Remove(Source == Source1 ? Source2 : Source1);
                                }
                            }
                            // The link is dropped in every linked case, even when no worksheet
                            // change was made. A later Update on the surviving entry then looks up
                            // its counterpart again by UUID.
                            _linkedTimeEntries.Remove(uuid);
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the Incomplete worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                // An unlinked staff entry still removes any entry with the same
                                // UUID from the Incomplete worksheet; an unlinked Incomplete entry
                                // removes nothing.
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    TimeEntry source1 = wi.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (source1 != null)
                                    {
                                        wi.WorkSheetData.TimeEntries.Remove(source1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntrySynchroniser:Remove() Unable to remove the TimeEntry link", ex);
            }
        }

        /// <summary>
        /// update the CostRecovery in Incomplete and Staff worksheet
        /// </summary>
        /// <param name="Source">CostRecovery in either Incomplete or Staff</param>
        public void UpdateCostRecovery(CostRecovery Source)
        {
            try
            {
                // Follows the same lookup, link and create steps as Update, applied to
                // CostRecoveries, but copies with Copy(Source, false) and has no timer-state step.
                lock (this)
                {
                    if (Source != null &&
                        !string.IsNullOrEmpty(Source.UUIDString))
                    {
                        string uuid = Source.UUIDString;
                        //check if its a valid Guid
                        Guid id = new Guid(uuid);

                        if (_linkedCostRecoveries == null)
                        {
                            _linkedCostRecoveries = new SortedDictionary<string, KeyValuePair<CostRecovery, CostRecovery>>();
                        }

                        if (_linkedCostRecoveries.ContainsKey(uuid))
                        {
                            CostRecovery Source1 = _linkedCostRecoveries[uuid].Key; //Incomplete
                            CostRecovery Source2 = _linkedCostRecoveries[uuid].Value; //Staff
                            if (Source == Source1) //got the Incomplete to copy into the desitnation in staff
                            {
                                //update the destination
                                Source2.Copy(Source, false);
                                // After copying from the Key side, a cost recovery that is valid
                                // or deleted is unlinked through RemoveCostRecovery. That call
                                // takes the Value object out of the Incomplete worksheet's list.
                                // An update from the Value side never triggers this.
                                if (Source.IsValid || Source.IsDeleted)
                                {
                                    RemoveCostRecovery(Source1);
                                }
                            }
                            else if (Source == Source2) //got the staff, copy to souce in Incomplete
                            {
                                Source1.Copy(Source, false);
                            }
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the other worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                // Unlinked cost recoveries are paired as time entries are: a staff
                                // one with the Incomplete worksheet, an Incomplete one with its
                                // Staff's worksheet.
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    CostRecovery Source1 = wi.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(uuid);
                                    if (Source1 != null)
                                    {
                                        KeyValuePair<CostRecovery, CostRecovery> kp = new KeyValuePair<CostRecovery, CostRecovery>(Source, Source1);
                                        Source1.Copy(Source, false);
                                        _linkedCostRecoveries.Add(uuid, kp);
                                    }
                                    else
                                    {
                                        //create a new one in the destination
                                        if (Application.Instance.IsDatabaseReady)
                                        {
                                            // Created only when the database is ready; otherwise
                                            // nothing is linked and the next call retries.
                                            Source1 = new CostRecovery(wi, false, Source);
                                            KeyValuePair<CostRecovery, CostRecovery> kp = new KeyValuePair<CostRecovery, CostRecovery>(Source, Source1);
                                            wi.WorkSheetData.CostRecoveries.Add(Source1);
                                            _linkedCostRecoveries.Add(uuid, kp);
                                        }

                                    }
                                }
                            }
                            else if (Source.Owner is WorksheetIncomplete)
                            {
                                WorksheetStaff ws = Application.Instance.Worksheets.FindWorksheetByStaff(Source.Staff);
                                if (ws != null)
                                {
                                    CostRecovery Source2 = ws.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(uuid);
                                    if (Source2 != null)
                                    {
                                        KeyValuePair<CostRecovery, CostRecovery> kp = new KeyValuePair<CostRecovery, CostRecovery>(Source, Source2);
                                        Source2.Copy(Source, false);
                                        _linkedCostRecoveries.Add(uuid, kp);
                                    }
                                    else
                                    {
                                        //create a new one in the source
                                        if (Application.Instance.IsDatabaseReady)
                                        {
                                            Source2 = new CostRecovery(ws, false, Source);
                                            KeyValuePair<CostRecovery, CostRecovery> kp = new KeyValuePair<CostRecovery, CostRecovery>(Source, Source2);
                                            ws.WorkSheetData.CostRecoveries.Add(Source2);
                                            _linkedCostRecoveries.Add(uuid, kp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntrySynchroniser:Update() Unable to update the corresponding time entries", ex);
            }
        }

        /// <summary>
        /// Remove the source
        /// </summary>
        /// <param name="Source">Source to be removed</param>
        public void RemoveCostRecovery(CostRecovery Source)
        {
            try
            {
                if (Source != null &&
                    !string.IsNullOrEmpty(Source.UUIDString))
                {
                    string uuid = Source.UUIDString;
                    //check if its a valid Guid
                    Guid id = new Guid(uuid);

                    // Same rules as Remove, applied to CostRecoveries. UpdateCostRecovery also
                    // calls this while holding the instance lock, to unlink a Key-side cost
                    // recovery once it is valid or deleted.
                    if (_linkedCostRecoveries != null)
                    {
                        if (_linkedCostRecoveries.ContainsKey(uuid))
                        {
                            CostRecovery Source1 = _linkedCostRecoveries[uuid].Key; //Incomplete
                            CostRecovery Source2 = _linkedCostRecoveries[uuid].Value; //Staff
                            if (Source == Source1 || (Source == Source2 && Source.Owner is WorksheetStaff))
                            {
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    wi.WorkSheetData.CostRecoveries.Remove(Source == Source1 ? Source2 : Source1);
                                }
                            }
                            _linkedCostRecoveries.Remove(uuid);
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the Incomplete worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    CostRecovery source1 = wi.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(uuid);
                                    if (source1 != null)
                                    {
                                        wi.WorkSheetData.CostRecoveries.Remove(source1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntrySynchroniser:Remove() Unable to remove the TimeEntry link", ex);
            }
        }

        /// <summary>
        /// Sync the elapsed time in both timeentry in the source 
        /// </summary>
        /// <param name="Source">either source in incomplete or staff</param>
        public void SynchroniseElapsedTime(TimeEntry Source)
        {
            try
            {
                // Copies Elapsed and ElapsedOld from Source to its counterpart, linking the pair
                // first when needed, under the same instance lock as Update.
                lock (this)
                {
                    if (Source != null &&
                        !string.IsNullOrEmpty(Source.UUIDString))
                    {
                        string uuid = Source.UUIDString;
                        //check if its a valid Guid
                        Guid id = new Guid(uuid);

                        if (_linkedTimeEntries == null)
                        {
                            _linkedTimeEntries = new SortedDictionary<string, KeyValuePair<TimeEntry, TimeEntry>>();
                        }

                        if (_linkedTimeEntries.ContainsKey(uuid))
                        {
                            TimeEntry Source1 = _linkedTimeEntries[uuid].Key; //Incomplete
                            TimeEntry Source2 = _linkedTimeEntries[uuid].Value; //Staff
                            if (Source == Source1) //got the Incomplete to copy into the desitnation in staff
                            {
                                // The copy is skipped while the counterpart's own timer is Active,
                                // so a running timer keeps its own value, and Refresh runs only
                                // after a copy. Example: if the counterpart is Active, nothing
                                // changes; once it is Paused or None, the next call copies both
                                // values.
                                if (Source2.TimerState != TimeEntryTimerState.Active)
                                {
                                    // Only the two elapsed values are passed across here, not the
                                    // whole entry as Update's Copy does.
                                    Source2.SetElapseTime(Source.Elapsed);
                                    Source2.SetElapseTimeOld(Source.ElapsedOld);
                                    Source2.Refresh();
                                }
                            }
                            else if (Source == Source2) //got the staff, copy to souce in Incomplete
                            {
                                if (Source1.TimerState != TimeEntryTimerState.Active)
                                {
                                    Source1.SetElapseTime(Source.Elapsed);
                                    Source1.SetElapseTimeOld(Source.ElapsedOld);
                                    Source1.Refresh();
                                }
                            }
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the other worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    TimeEntry Source1 = wi.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (Source1 != null)
                                    {
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source1);
                                        // The pair is stored after the copy, as in Update.
                                        if (Source1.TimerState != TimeEntryTimerState.Active)
                                        {
                                            Source1.SetElapseTime(Source.Elapsed);
                                            Source1.SetElapseTimeOld(Source.ElapsedOld);
                                            Source1.Refresh();
                                        }
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                    else
                                    {
                                        //create a new one in the destination
                                        Source1 = new TimeEntry(wi, false, Source);
                                        // A staff entry with no Incomplete counterpart gets one
                                        // created and linked here, without the IsDatabaseReady
                                        // check that Update applies.
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source1);
                                        wi.WorkSheetData.TimeEntries.Add(Source1);
                                        if (Source1.TimerState != TimeEntryTimerState.Active)
                                        {
                                            Source1.SetElapseTime(Source.Elapsed);
                                            Source1.SetElapseTimeOld(Source.ElapsedOld);
                                            Source1.Refresh();
                                        }
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                }
                            }
                            else if (Source.Owner is WorksheetIncomplete)
                            {
                                WorksheetStaff ws = Application.Instance.Worksheets.FindWorksheetByStaff(Source.Staff);
                                if (ws != null)
                                {
                                    // If an Incomplete entry's staff counterpart is missing, no
                                    // new staff entry is created here and the entry stays
                                    // unlinked.
                                    TimeEntry Source2 = ws.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (Source2 != null)
                                    {
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source2);
                                        if (Source2.TimerState != TimeEntryTimerState.Active)
                                        {
                                            Source2.SetElapseTime(Source.Elapsed);
                                            Source2.SetElapseTimeOld(Source.ElapsedOld);
                                            Source2.Refresh();
                                        }
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntrySynchroniser:SynchronisedTimeEntry() - Unable to synchronise the elapsed time between time entry of Incomplete and staff worksheet", ex);
            }
        }
        #endregion Internal Methods

        #region Private Methods
        /// <summary>
        /// Sync the TimerState in both timeentry in the source 
        /// </summary>
        /// <param name="Source">either source in incomplete or staff</param>
        public void SynchroniseTimerState(TimeEntry Source)
        {
            try
            {
                // Update calls this at the end of each of its branches. It mirrors Source's timer
                // state onto the counterpart under the same instance lock.
                lock (this)
                {
                    if (Source != null &&
                        !string.IsNullOrEmpty(Source.UUIDString))
                    {
                        string uuid = Source.UUIDString;
                        //check if its a valid Guid
                        Guid id = new Guid(uuid);

                        if (_linkedTimeEntries == null)
                        {
                            _linkedTimeEntries = new SortedDictionary<string, KeyValuePair<TimeEntry, TimeEntry>>();
                        }

                        if (_linkedTimeEntries.ContainsKey(uuid))
                        {
                            TimeEntry Source1 = _linkedTimeEntries[uuid].Key; //Incomplete
                            TimeEntry Source2 = _linkedTimeEntries[uuid].Value; //Staff
                            if (Source == Source1) //got the Incomplete to copy into the desitnation in staff
                            {
                                // In the linked branch each state has its own call: Active starts
                                // the timer, None stops it, and Paused forces a pause. A call is
                                // made only when the counterpart's state differs, so repeating the
                                // call issues nothing more.
                                if (Source.TimerState == TimeEntryTimerState.Active && Source2.TimerState != TimeEntryTimerState.Active)
                                {
                                    Source2.StartTimer();
                                }
                                else if (Source.TimerState == TimeEntryTimerState.None && Source2.TimerState != TimeEntryTimerState.None)
                                {
                                    Source2.StopTimer();
                                }
                                else if (Source.TimerState == TimeEntryTimerState.Paused && Source2.TimerState != TimeEntryTimerState.Paused)
                                {
                                    Source2.ForcedPause();
                                }
                            }
                            else if (Source == Source2) //got the staff, copy to souce in Incomplete
                            {
                                    // Same mapping in the other direction, from the Value side
                                    // onto the Key side.
                                    if (Source.TimerState == TimeEntryTimerState.Active && Source1.TimerState != TimeEntryTimerState.Active)
                                    {
                                        Source1.StartTimer();
                                    }
                                    else if (Source.TimerState == TimeEntryTimerState.None && Source1.TimerState != TimeEntryTimerState.None)
                                    {
                                        Source1.StopTimer();
                                    }
                                    else if (Source.TimerState == TimeEntryTimerState.Paused && Source1.TimerState != TimeEntryTimerState.Paused)
                                    {
                                        Source1.ForcedPause();
                                    }
                            }
                        }
                        else
                        {
                            //not linked yet, look for the counterpart in the other worksheet
                            if (Source.Owner is WorksheetStaff)
                            {
                                WorksheetIncomplete wi = Application.Instance.Worksheets.FindIncompleteWorksheet();
                                if (wi != null)
                                {
                                    TimeEntry Source1 = wi.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    if (Source1 != null)
                                    {
                                        // The unlinked branch only tells Active apart from not
                                        // Active. Example: a Paused Source with an Active
                                        // counterpart and no link yet gets StopTimer. With the
                                        // same states once linked, the branch above calls
                                        // ForcedPause instead.
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source1);
                                        //update the destination
                                            if (Source.TimerState == TimeEntryTimerState.Active && Source1.TimerState != TimeEntryTimerState.Active)
                                            {
                                                Source1.StartTimer();
                                            }
                                            else if (Source.TimerState != TimeEntryTimerState.Active && Source1.TimerState == TimeEntryTimerState.Active)
                                            {
                                                Source1.StopTimer();
                                            }
                                        // The link is stored even when no timer call was needed,
                                        // so later calls use the three-state linked branch.
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                }
                            }
                            else if (Source.Owner is WorksheetIncomplete)
                            {
                                WorksheetStaff ws = Application.Instance.Worksheets.FindWorksheetByStaff(Source.Staff);
                                if (ws != null)
                                {
                                    TimeEntry Source2 = ws.WorkSheetData.TimeEntries.GetTimeEntryByUUID(uuid);
                                    // A missing counterpart is never created here; the entry stays
                                    // unlinked.
                                    if (Source2 != null)
                                    {
                                        KeyValuePair<TimeEntry, TimeEntry> kp = new KeyValuePair<TimeEntry, TimeEntry>(Source, Source2);
                                        //update the destination
                                            if (Source.TimerState == TimeEntryTimerState.Active && Source2.TimerState != TimeEntryTimerState.Active)
                                            {
                                                Source2.StartTimer();
                                            }
                                            else if (Source.TimerState != TimeEntryTimerState.Active && Source2.TimerState == TimeEntryTimerState.Active)
                                            {
                                                Source2.StopTimer();
                                            }
                                        _linkedTimeEntries.Add(uuid, kp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Source may be null or its UUIDString may throw, so the UUID for the log message
                // is read in its own try and falls back to the placeholder text.
                string uuidstring = "UNKNONW";
                try
                {
                    uuidstring = Source.UUIDString;
                }
                catch { }
                LogHelper.LogError("TimeEntrySynchroniser:SynchronisedTimeEntry() - Unable to synchronise the elapsed time between time entry of Incomplete and staff worksheet + UUID: " + uuidstring , ex);
            }
        
        }
        #endregion Private Methods
    }
}

/*
 * Models one timesheet row: its current values, a shadow "Old" copy of each value, a dirty flag,
 * and local and server version counters. It also controls how the row is timed, priced, saved and
 * reconciled with a server. Property setters write under lock(this), record the prior value, then
 * raise PropertyChanged; the constructors subscribe TimeEntry_PropertyChanged to that event, so
 * edits mark the row dirty. The Translate overloads and the Set* helpers write backing fields
 * directly and so bypass that path. Save runs PerformSave, which writes the local database through
 * BusinessLogic; when Version and VersionOnServer differ and a local Id exists, it queues
 * ServerSave with ServerSynchroniser, unless the server is offline, a lockout is reported or the
 * timer is Active. Server replies are buffered by SaveTempEntry and merged later by
 * UpdateEntryFromBuffer, while a one-second System.Timers.Timer advances Elapsed and ChangeTotal
 * keeps Total in step with Rate, Elapsed, Units and HoursQuantity.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;
using System.Security.Cryptography;
using System.ServiceModel;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Represents a time entry.
    /// </summary>
    public class TimeEntry : ItemBase, IPrimaryKey, ITimeEntry, ITask, IMatter, IStaff, IEditableObject, INotifyPropertyChanged, IRow
    {
        #region Fields

        /// <summary>
        /// Starts true and is changed only through IsAddingCompleted or by Copy; nothing else in
        /// this class reads it.
        /// </summary>
        private bool _isAddingCompleted = true;
        /// <summary>
        /// Timer state: StartTimer moves None or Paused to Active, Pause moves Active to Paused,
        /// and StopTimer or StopTimerOnClosing return Active or Paused to None. ForcedPause can
        /// also move None straight to Paused. IsValid treats every state other than None as
        /// invalid.
        /// </summary>
        private TimeEntryTimerState _timerState = TimeEntryTimerState.None;

        #endregion

        #region Events

        /// <summary>
        /// Primary purpose is to enable parameters to be passed back to the calling function after the save has finished.
        /// </summary>
        public event EventHandler SaveCompleted;

        /// <summary>
        /// Raised by the Matter setter after MatterId has been written and before the rate is
        /// recalculated; SetMatter does not raise it.
        /// </summary>
        public event EventHandler MatterChanged;

        /// <summary>
        /// Raised through OnTimerChanged on each start, resume, pause, forced pause and stop,
        /// always followed by Refreshed; StopTimerOnClosing does not raise it.
        /// </summary>
        public event EventHandler TimerChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Reference comparison with the application's active row; Focus uses it so that the row
        /// which is already active does not raise Focused again.
        /// </summary>
        private bool IsActive
        {
            get { return this == Application.Instance.ActiveRow; }
        }

        /// <summary>
        /// The backing field starts at DateTime.MinValue, which IsLastRequestExpired reads as "no
        /// request sent yet".
        /// </summary>
        public DateTime LastRequestSent
        {
            get { return _timeLastRequestSent;}
            set { _timeLastRequestSent = value; }
        }

        /// <summary>
        /// Plain auto-property; no member of this class reads or writes it.
        /// </summary>
        public int PTSRetryCount { get; set; }

        /// <summary>
        /// True only while WaitingForResponse is set and either no send time has been recorded or
        /// the retry delay has been passed. Example: with PTSRetryDelayInMs 5000, a request sent 6
        /// s ago gives 6000 &gt; 5000, so true; at exactly 5000 ms the strict comparison gives
        /// false.
        /// </summary>
        public bool IsLastRequestExpired
        {
            get
            {
                try
                {
                    // When no response is awaited there is nothing to resend, whatever the
                    // timestamp says.
                    if (!WaitingForResponse)
                        return false;

                    // If the time is empty, then return true
                    if (LastRequestSent == DateTime.MinValue)
                        return true;
                    // Measured against local DateTime.Now, so LastRequestSent is compared as a
                    // local time.
                    TimeSpan ts = DateTime.Now.Subtract(LastRequestSent);
                    return ts.TotalMilliseconds > Application.Instance.PTSRetryDelayInMs;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsLastRequestExpired - Unable to determine whether to send request or not.", ex);
                    // Any failure reads as "not expired", so this check never triggers a resend on
                    // error.
                    return false;
                }
            }
        }

        /// <summary>
        /// There are unhandled items not necessarily requested by user - used only for PTS architecture
        /// </summary>
        public bool HasPendingEntry
        {
            get
            {
                // True from the first SaveTempEntry call until UpdateEntryFromBuffer or
                // ClearTempBuffer empties the dictionary.
                return _tempBuffer != null && _tempBuffer.Count > 0;
            }
        }

        /// <summary>
        /// Taken only by ServerSave, so two queued server pushes of the same entry cannot run
        /// SaveTimeEntry at once. It is a different lock from lock(this), which the setters use.
        /// </summary>
        private readonly object _synchronisationLock = new object();
        
        /// <summary>
        /// Used to identify if a local or server request is empty
        /// </summary>
        private Guid _requestUUID = Guid.Empty;
        /// <summary>
        /// Taken from the server reply in Translate(LaTimeEntry), reset to Guid.Empty by
        /// Translate(DataRow) and copied by Copy.
        /// </summary>
        public Guid RequestUUID
        {
            get { return _requestUUID; }
            set { _requestUUID = value; }
        }

        private DateTime _timeLastRequestSent = DateTime.MinValue;

        /// <summary>
        /// Exposes _isAddingCompleted with no side effects: no event and no dirty marking.
        /// </summary>
        public bool IsAddingCompleted
        {
            get { return _isAddingCompleted; }
            set { _isAddingCompleted = value; }
        }

        /// <summary>
        /// Set once by the owner-taking constructors, whose SaveCompleted subscription goes to the
        /// owner's NotifySaveCompleted; null for an entry built with the parameterless constructor.
        /// </summary>
        public Worksheet Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Set true when PerformSave starts writing a dirty entry, and set false once the server
        /// push ends or is skipped for being offline, locked out, timed or already synchronised.
        /// </summary>
        public bool IsSynchronising
        {
            get { return _isSynchronising; }
            set { _isSynchronising = value; }
        }

        /// <summary>
        /// A deleted entry never counts as incomplete; otherwise any reason IsValid fails counts,
        /// including a running or paused timer.
        /// </summary>
        public bool IsIncompleted
        {
            get
            {
                return !_isDeleted && !IsValid;
            }
        }

        /// <summary>
        /// Gates IsLastRequestExpired; no member of this class sets it.
        /// </summary>
        public bool WaitingForResponse { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves _owner null, wires neither SaveCompleted nor TimeEntry_PropertyChanged, and
        /// leaves UnitLength at 0. Property edits on such an instance therefore do not mark it
        /// dirty.
        /// </summary>
        public TimeEntry()
        {
        }

        /// <summary>
        /// New rows default to dirty, so their first Save writes them to the local database.
        /// </summary>
        public TimeEntry(Worksheet owner)
            : this(owner, true)
        {
        }

        /// <summary>
        /// SaveCompleted is routed to the worksheet before any state is set; the worksheet must not
        /// be null or the subscription throws.
        /// </summary>
        public TimeEntry(Worksheet owner, bool isDirty)
        {
            _owner = owner;
            SaveCompleted += _owner.NotifySaveCompleted;
            _isDirty = isDirty;

            UnitLength = Application.Instance.DefaultUnitLength;
            // Subscribed after UnitLength is assigned, so the default unit length does not pass
            // through TimeEntry_PropertyChanged and the isDirty argument stands.
            PropertyChanged += TimeEntry_PropertyChanged;
        }

        /// <summary>
        /// Same wiring as the two-argument constructor, then all persisted fields are taken from
        /// entry.
        /// </summary>
        public TimeEntry(Worksheet owner, bool isDirty, TimeEntry entry)
        {
            _owner = owner;
            SaveCompleted += _owner.NotifySaveCompleted;
            _isDirty = isDirty;

            UnitLength = Application.Instance.DefaultUnitLength;
            PropertyChanged += TimeEntry_PropertyChanged;
            // Copy finishes by setting _isDirty to false, so an entry built here starts clean
            // whatever isDirty was passed.
            Copy(entry);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears out the buffer
        /// </summary>
        public void ClearTempBuffer()
        {
            // Empties the buffer but keeps the dictionary, so HasPendingEntry becomes false and
            // SaveTempEntry reuses it.
            if (_tempBuffer != null)
            {
                _tempBuffer.Clear();
            }
        }

        /// <summary>
        /// Methods for buffering the temporary server entry
        /// </summary>
        /// <param name="serverEntry"></param>
        public void SaveTempEntry(LaTimeEntry serverEntry)
        {
            // Allocated lazily, so HasPendingEntry and UpdateEntryFromBuffer must handle a null
            // buffer.
            if (_tempBuffer == null)
            {
                _tempBuffer = new SortedDictionary<int, LaTimeEntry>();
            }

            // The buffer is only ever emptied as a whole, so Count is always the next free key.
            // Three replies get keys 0, 1 and 2, and UpdateEntryFromBuffer applies key 2.
            _tempBuffer.Add(_tempBuffer.Count, serverEntry);
        }

        /// <summary>
        /// Update with only the buffered server response - only used with PTS architecture
        /// </summary>
        /// <returns></returns>
        public bool UpdateEntryFromBuffer()
        {
            // Stays false for an empty buffer, a null reply or a server status other than PTS or
            // LAC; only a reply applied to a clean or matching entry, or one whose keys were taken
            // while the timer is Active, returns true.
            bool result = false;

            try
            {
                //loads saved server replies
                if (_tempBuffer != null && _tempBuffer.Count > 0)
                {
                    //fetches the latest server request
                    int lastReply = _tempBuffer.Keys.Max();
                    // The highest key is the newest reply; older ones are never applied and are
                    // dropped by the clear in finally.
                    if (lastReply >= 0)
                    {
                        LaTimeEntry laTimeEntry = _tempBuffer[lastReply];
                        // A null reply is skipped, leaving result false.
                        if (laTimeEntry != null)
                        {
                            // The PTS and LAC branches run the same steps. Compare returns false
                            // when any compared field differs, so only an entry that is dirty and
                            // also differs from the reply keeps its local values.
                            if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.PTS)
                            {
                                //Check if timer entry is dirty but has not been changed
                                //Transfer latest unique codes but do not overwrite anything else
                                if (IsDirty && !Compare(laTimeEntry.ToTimeEntry(_owner), false))
                                {
                                    // Local edits win: only the external id and sequence numbers
                                    // are taken, and _isDirty stays true so the next save sends
                                    // the local values under the server keys.
                                    UpdateTimeEntryKeys(laTimeEntry);
                                    result = false;
                                }
                                else
                                {
                                    // With no active timer, the whole reply replaces local values
                                    // and is written to the local database.
                                    if (TimerState != TimeEntryTimerState.Active)
                                    {
                                        // Translate marks the entry dirty, so the save writes
                                        // the server state locally; MarkClean follows it, so the
                                        // entry is then current.
                                        Translate(laTimeEntry);

                                        //update saved record
                                        Save(true);
                                        MarkClean();
                                        // True tells the caller the reply was fully applied.
                                        result = true;
                                    }
                                    else
                                    {
                                        //update unique codes only - leave latest data untouched
                                        UpdateTimeEntryKeys(laTimeEntry);
                                        // With a running timer the server values would overwrite
                                        // the seconds being counted, so only the keys are taken;
                                        // unlike the dirty case this still returns true.
                                        result = true;
                                    }
                                }
                            }
                            else if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.LAC)
                            {
                                // Same rules as the PTS branch above; any other server status
                                // leaves result false, and the buffer is still cleared.
                                if (IsDirty && !Compare(laTimeEntry.ToTimeEntry(_owner), false))
                                {
                                    UpdateTimeEntryKeys(laTimeEntry);
                                    result = false;
                                }
                                else
                                {
                                    if (TimerState != TimeEntryTimerState.Active)
                                    {
                                        Translate(laTimeEntry);

                                        //update saved record
                                        Save(true);
                                        MarkClean();
                                        result = true;
                                    }
                                    else
                                    {
                                        //update unique codes only - leave latest data untouched
                                        UpdateTimeEntryKeys(laTimeEntry);
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Nothing buffered means nothing was applied.
                    result = false;
                }
            }
            finally
            {
                //clear buffer
                if (_tempBuffer != null)
                {
                    // Runs even when Translate or Save throws, so a reply that failed to apply is
                    // not retried from the buffer.
                    _tempBuffer.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when entry is null, so a reply that fails to convert is handled like a
        /// matching one. Id, Version, VersionOnServer and TotalSetByUser are never compared.
        /// </summary>
        public bool Compare(TimeEntry entry, bool compareSequenceNumber)
        {
            if (entry == null)
            {
                return true;
            }

            // HoursQuantity, Units and Elapsed are compared through their getters, which return
            // computed values and report 0 Units and 0 Elapsed for fixed-fee entries. UUIDs are
            // compared as strings.
            if (Comments != entry.Comments || ExternalId != entry.ExternalId || StaffId != entry.StaffId || StaffEnteredById != entry.StaffEnteredById ||
                MatterId != entry.MatterId || Description != entry.Description || DateStart != entry.DateStart || TimeStart != entry.TimeStart ||
                UnitLength != entry.UnitLength || Rate != entry.Rate || IncludesTax != entry.IncludesTax || IsBillable != entry.IsBillable ||
                IsFirmTime != entry.IsFirmTime || IsDeleted != entry.IsDeleted || IsHeld != entry.IsHeld || Elapsed != entry.Elapsed ||
                HoursQuantity != entry.HoursQuantity || Units != entry.Units || RateName != entry.RateName || Total != entry.Total ||
                InvoiceId != entry.InvoiceId || UUID.ToString() != entry.UUID.ToString() || TaskId != entry.TaskId || IsFixedFee != entry.IsFixedFee)
            {
                return false;
            }

            // Sequence numbers count only on request; UpdateEntryFromBuffer passes false, so a
            // reply that differs only in sequence numbers matches.
            if (compareSequenceNumber && (InvStatusSeqNumber != entry.InvStatusSeqNumber || LacSeqNumber != entry.LacSeqNumber || TsSeqNumber != entry.TsSeqNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passing true means the values already match the server: PerformSave copies Version into
        /// VersionOnServer, and marks the entry clean unless the server status is OFFLINE.
        /// </summary>
        public void Save(bool synchronized)
        {
            // Save the time entry
            PerformSave(synchronized);
        }

        /// <summary>
        /// Locks this entry, not Source, and reads Source through its public getters, so Source may
        /// change while being copied.
        /// </summary>
        public void Copy(TimeEntry Source)
        {
            lock (this)
            {
                // No PropertyChanged is raised because every value goes straight to a backing
                // field.
                _updating = true;

                _isSynchronising = Source.IsSynchronising;
                _comments = Source.Comments;
                _commentsOld = Source.CommentsOld;
                _dateStart = Source.DateStart;
                _dateStartOld = Source.DateStartOld;
                _description = Source.Description;
                _descriptionOld = Source.DescriptionOld;
                _elapsed = Source.Elapsed;
                _elapsedOld = Source.ElapsedOld;
                _externalId = Source.ExternalId;
                _externalIdOld = Source.ExternalIdOld;
                _id = Source.Id;
                _idOld = Source._idOld;
                _includesTax = Source.IncludesTax;
                _icludesTaxOld = Source._icludesTaxOld;
                _invoiceId = Source.InvoiceId;
                _invoiceIdOld = Source._invoiceIdOld;
                _invStatusSeqNumber = Source.InvStatusSeqNumber;
                _invStatusSeqNumberOld = Source.InvStatusSeqNumberOld;
                _isBillable = Source.IsBillable;
                _isBillableOld = Source.IsBillableOld;
                _isDeleted = Source.IsDeleted;
                _isDeletedOld = Source._isDeletedOld;
                // The copy always starts clean, whatever Source's state was.
                _isDirty = false;
                _isFirmTime = Source.IsFirmTime;
                _isFirmTimeOld = Source.IsFirmTimeOld;
                _isFixedFee = Source.IsFixedFee;
                _isFixedFeeOld = Source._isFixedFeeOld;
                _isHeld = Source.IsHeld;
                _isHeldOld = Source.IsHeldOld;
                _lacSeqNumber = Source.LacSeqNumber;
                _lacSeqNumberOld = Source.LacSeqNumberOld;
                _matterId = Source.MatterId;
                _matterIdOld = Source.MatterIdOld;
                _rate = Source.Rate;
                _rateOld = Source.RateOld;
                _staffEnteredById = Source.StaffEnteredById;
                _staffEnteredByIdOld = Source.StaffEnteredByIdOld;
                _staffId = Source.StaffId;
                _staffIdOld = Source.StaffIdOld;
                _taskId = Source.TaskId;
                _taskIdOld = Source.TaskIdOld;
                _timeStart = Source.TimeStart;
                _timeStartOld = Source.TimeStartOld;
                _total = Source.Total;
                _totalOld = Source.TotalOld;
                _totalSetByUser = Source.TotalSetByUser;
                _tsSeqNumber = Source.TsSeqNumber;
                _tsSeqNumberOld = Source.TsSeqNumberOld;
                _unitLength = Source.UnitLength;
                _unitLengthOld = Source.UnitLengthOld;
                _uuidString = Source.UUIDString;
                _uuidStringOld = Source.UUIDOld;
                _version = Source.Version;
                _versionOld = Source.VersionOld;
                _versionOnServer = Source.VersionOnServer;
                _versionOnServerOld = Source.VersionOnServerOld;
                _isAddingCompleted = Source.IsAddingCompleted;
                _requestUUID = Source.RequestUUID;

                // Unconditional, so calling Copy between BeginUpdate and EndUpdate ends the update
                // mode early.
                _updating = false;
            }
        }

        /// <summary>
        /// Picks a layout by column count. Layout 0 has 22 columns. Layout 1 has 23: LacSeqNumber
        /// at index 22. Layout 2 has 26: UUID, TsSeqNumber, LacSeqNumber and InvStatusSeqNumber at
        /// 22 to 25. Layout 3 has 28: those, plus IsFixedFee and HoursQuantity at 26 and 27. Any
        /// other count throws ArgumentException before any field changes. No events are raised, and
        /// the dirty flag is left as it was.
        /// </summary>
        public void Translate(DataRow source)
        {
            int layoutType = 0;

            // Need to determine the layout type
            if (source.ItemArray.Length == 22)
            {
                layoutType = 0;
            }
            else if (source.ItemArray.Length == 23)
            {
                layoutType = 1;
            }
            else if (source.ItemArray.Length == 26)
            {
                layoutType = 2;
            }
            else if (source.ItemArray.Length == 28)
            {
                layoutType = 3;
            }
            else
            {
                throw new ArgumentException("Unsupported data file.");
            }

            // A DBNull or non-numeric cell throws FormatException here; fields already assigned
            // keep their new values because nothing is rolled back.
            _id = Convert.ToInt32(source.ItemArray[0].ToString());
            _externalId = Convert.ToInt32(source.ItemArray[1].ToString());
            _staffId = Convert.ToInt32(source.ItemArray[2].ToString());
            _staffEnteredById = Convert.ToInt32(source.ItemArray[3].ToString());
            _matterId = Convert.ToInt32(source.ItemArray[4].ToString());
            _taskId = Convert.ToInt32(source.ItemArray[5].ToString());
            _invoiceId = Convert.ToInt32(source.ItemArray[6].ToString());
            _description = source.ItemArray[7].ToString();
            _comments = source.ItemArray[8].ToString();
            // The date is parsed from text and re-emitted through GeneralUtilities, so it is
            // stored in that helper's format rather than the row's.
            _dateStart = GeneralUtilities.GetUtcDateStringFromNullableValue(Convert.ToDateTime(source.ItemArray[9].ToString()));
            _timeStart = source.ItemArray[10].ToString();
            _elapsed = Convert.ToInt32(source.ItemArray[11].ToString());
            _unitLength = Convert.ToInt32(source.ItemArray[12].ToString());
            _rate = Convert.ToDecimal(source.ItemArray[13].ToString());
            _total = Convert.ToDecimal(source.ItemArray[14].ToString());
            _requestUUID = Guid.Empty;

            try
            {
                // Convert.ToBoolean on a string accepts only "True" or "False" (any case,
                // trimmed), so a cell holding "1" throws and is read as false here.
                _includesTax = Convert.ToBoolean(source.ItemArray[15].ToString());
            }
            catch { _includesTax = false; }

            try
            {
                _isBillable = Convert.ToBoolean(source.ItemArray[16].ToString());
            }
            catch { _isBillable = false; }

            try
            {
                _isFirmTime = Convert.ToBoolean(source.ItemArray[17].ToString());
            }
            catch { _isFirmTime = false; }

            try
            {
                _isDeleted = Convert.ToBoolean(source.ItemArray[18].ToString());
            }
            catch { _isDeleted = false; }

            try
            {
                _isHeld = Convert.ToBoolean(source.ItemArray[19].ToString());
            }
            catch { _isHeld = false; }

            // Versions have no fallback; a bad cell throws and ends the translation.
            _version = Convert.ToInt32(source.ItemArray[20].ToString());
            _versionOnServer = Convert.ToInt32(source.ItemArray[21].ToString());

            // Shorter layouts lack the newer columns, so their values are defaulted to 0 or false.
            if (layoutType == 0)
            {
                _uuidString = Guid.NewGuid().ToString(); // this is set automatically inside the table upon save
                _lacSeqNumber = 0;
                _tsSeqNumber = 0;
                _invStatusSeqNumber = 0;
                _isFixedFee = false;
                _hoursQuantity = 0;
            }
            else if (layoutType == 1)
            {
                _uuidString = Guid.NewGuid().ToString(); // This will get set to the server value after each save();
                // In the 23-column layout LacSeqNumber sits at index 22; in the wider layouts that
                // index holds the UUID.
                _lacSeqNumber = Convert.ToInt32(source.ItemArray[22].ToString());
                _tsSeqNumber = 0;
                _invStatusSeqNumber = 0;
                _isFixedFee = false;
                _hoursQuantity = 0;
            }
            else if (layoutType == 2)
            {
                // The UUID is kept as text and is not validated here; the UUID getter turns an
                // unparsable value into Guid.Empty.
                _uuidString = source.ItemArray[22].ToString();
                _tsSeqNumber = Convert.ToInt32(source.ItemArray[23].ToString());
                _lacSeqNumber = Convert.ToInt32(source.ItemArray[24].ToString());
                _invStatusSeqNumber = Convert.ToInt32(source.ItemArray[25].ToString());
                _isFixedFee = false;
                _hoursQuantity = 0;
            }
            else if (layoutType == 3)
            {
                _uuidString = source.ItemArray[22].ToString();
                _tsSeqNumber = Convert.ToInt32(source.ItemArray[23].ToString());
                _lacSeqNumber = Convert.ToInt32(source.ItemArray[24].ToString());
                _invStatusSeqNumber = Convert.ToInt32(source.ItemArray[25].ToString());
                // Unlike the flags at 15 to 19, this flag has no try/catch, so a bad cell throws
                // out of Translate.
                _isFixedFee = Convert.ToBoolean(source.ItemArray[26].ToString());
                _hoursQuantity = Convert.ToDecimal(source.ItemArray[27].ToString());
            }
        }

        /// <summary>
        /// Translate values from server
        /// </summary>
        /// <param name="source"></param>
        public void Translate(LaTimeEntry source)
        {
            // BeginUpdate sets _updating, so SetTask, SetMatter and SetStaff store ids without
            // recalculating rate or unit length, and the server's rate is kept. An exception is
            // logged and swallowed; EndUpdate is inside the try, so a failure leaves _updating
            // true and the fields assigned so far in place.
            lock (this)
            {
                try
                {
                    BeginUpdate();

                    // The server's own id becomes ExternalId; the local Id is left alone.
                    _externalId = source.Id;

                    // This needs to be converted into the correct language and gets stored as such until it's saved
                    // Once saved, it will be converted when loaded
                    _comments = GeneralUtilities.Convert4DString(source.Comments); ;

                    _uuidString = source.UUID;
                    _lacSeqNumber = source.LacSeqNumber;
                    _tsSeqNumber = source.TsSeqNumber;
                    _invStatusSeqNumber = source.InvStatusSeqNumber;
                    _requestUUID = source.RequestUUIDObject;

                    // The literal "00/00/00" marks a missing date and is stored as an empty
                    // string.
                    if (source.DateStart != "00/00/00")
                    {
                        _dateStart = source.DateStart;
                    }
                    else
                    {
                        _dateStart = "";
                    }

                    _timeStart = source.TimeStart;
                    _description = GeneralUtilities.Convert4DString(source.Description); ;
                    _unitLength = source.UnitLength;

                    try
                    {
                        string timeSpan = source.ElapsedTime;

                        // ElapsedTime is read at fixed positions as HH:MM:SS. Example: "01:30:15"
                        // gives 1 h 30 m 15 s, and TotalSeconds gives 5415.
                        int hours = Int32.Parse(timeSpan.Substring(0, 2));
                        int minutes = Int32.Parse(timeSpan.Substring(3, 2));
                        int seconds = Int32.Parse(timeSpan.Substring(6, 2));

                        TimeSpan ts = new TimeSpan(hours, minutes, seconds);

                        // A malformed value is swallowed and the previous _elapsed is kept.
                        _elapsed = Convert.ToInt32(ts.TotalSeconds);
                    }
                    catch { }

                    // Server flags are integers; any value above zero means true.
                    _includesTax = source.IncludesTax > 0;
                    _isFirmTime = source.FirmTime > 0;
                    _isFixedFee = false;
                    _isBillable = source.Billable > 0;
                    _isDeleted = source.Deleted > 0;
                    _isHeld = source.Hold > 0;
                    _invoiceId = source.InvoiceId;

                    // The server task id is resolved to a local task; when no task matches, the
                    // setter stores 0.
                    Task task = Application.Instance.Tasks.GetByExternalId(source.TaskId);
                    SetTask(task);


                    // A positive id with no local match keeps the current _matterId and only logs;
                    // 0 clears it; a negative id leaves it unchanged without logging.
                    if (source.MatterId > 0)
                    {
                        Matter matter = Application.Instance.Matters.GetByExternalId(source.MatterId);
                        if (matter != null)
                        {
                            SetMatter(matter);
                        }
                        else
                        {
                            string message = String.Format("Matter not found in TimeEntry Translation: ExternalId {0}", source.MatterId);
                            LogHelper.LogInfo(message);
                        }
                    }
                    else if (source.MatterId == 0)
                    {
                        SetMatter(Matter.Empty);
                    }

                    // Unknown staff map to 0 rather than keeping the server's id, since local ids
                    // and server ids differ.
                    Staff enteredStaff = Application.Instance.StaffMembers.GetByExternalId(source.StaffEnteredById);
                    if (enteredStaff != null)
                    {
                        _staffEnteredById = enteredStaff.Id;
                    }
                    else
                    {
                        _staffEnteredById = 0;
                    }

                    // SetStaff stores 0 when the staff lookup finds nobody.
                    Staff staff = Application.Instance.StaffMembers.GetByExternalId(source.StaffBilledById);
                    SetStaff(staff);

                    _rate = source.Rate;
                    // IncludesTax was set a few lines above from the reply, so the matching server
                    // total is taken.
                    if (IncludesTax)
                    {
                        _total = source.TotalIncludingTax;
                    }
                    else
                    {
                        _total = source.TotalExcludingTax;
                    }

                    // These go through the property setters, unlike the fields above. The
                    // IsFixedFee setter still calls SynchroniseTimerState and raises
                    // PropertyChanged, which marks the entry dirty while _updating is set. The
                    // HoursQuantity setter runs ChangeTotal, so the total finally kept is the one
                    // computed from Rate and quantity.
                    IsFixedFee = source.NoTimer > 0;
                    HoursQuantity = source.Hours;

                    // Dirty so that a following Save(true) writes the server state locally; true
                    // also raises Refreshed.
                    MarkDirty(true);
                    EndUpdate();

                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to translate LaTimeEntry:", ex);
                }
            }
        }

        /// <summary>
        /// Loads from the local database entity: each nullable column falls back to 0, false or the
        /// helper's string. Neither _updating nor the dirty flag is touched and no event is raised,
        /// and an exception is logged, leaving the fields written before it.
        /// </summary>
        public void Translate(TimeEntryEntity source)
        {
            lock (this)
            {
                try
                {
                    _id = source.Id;
                    // A missing external id becomes 0, which IsSavedExternally reads as "never
                    // saved to the server".
                    _externalId = source.ExternalId ?? 0;
                    _uuidString = GeneralUtilities.GetStringFromNullableValue(source.Uuid);
                    _lacSeqNumber = source.LacSeqNumber ?? 0;
                    _tsSeqNumber = source.TsSeqNumber ?? 0;
                    _invStatusSeqNumber = source.InvoiceStatusSeqNumber ?? 0;
                    _staffId = source.StaffId ?? 0;
                    _staffEnteredById = source.StaffEnteredById ?? 0;
                    _matterId = source.MatterId ?? 0;
                    _taskId = source.TaskId ?? 0;
                    _invoiceId = source.InvoiceId ?? 0;
                    _description = source.Description;
                    _comments = source.Comments;
                    _dateStart = GeneralUtilities.GetUtcDateStringFromNullableValue(source.DateStart);

                    _timeStart = source.TimeStart;
                    _elapsed = source.Elapsed ?? 0;
                    _unitLength = source.UnitLength ?? 0;
                    _rate = source.Rate ?? 0;
                    _total = source.Total ?? 0;
                    _includesTax = source.IncludesTax ?? false;
                    _isBillable = source.IsBillable ?? false;
                    _isFirmTime = source.IsFirmTime ?? false;
                    _isDeleted = source.IsDeleted ?? false;
                    _isHeld = source.IsHeld ?? false;
                    _version = source.Version ?? 0;
                    _versionOnServer = source.VersionOnServer ?? 0;

                    _isFixedFee = source.IsFixedFee ?? false;
                    _hoursQuantity = source.HoursQuantity ?? 0;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to translate TimeEntryEntity:", ex);
                }
            }
        }

        /// <summary>
        /// Needs a usable UUID. BusinessLogic reads the row, EntityTranslatorService fills this
        /// instance, and Refresh raises Refreshed for the display. An empty UUID only logs.
        /// </summary>
        public void Load()
        {
            if (!GeneralUtilities.IsGuidNullorEmpty(UUID))
            {
                TimeEntryEntity source = BusinessLogic.GetTimeEntry(UUID);

                TimeEntry entry = this;
                // The reference is passed in a local variable, so if the service assigned a new
                // object to it, this instance would be left unchanged.
                EntityTranslatorService.PopulateTimeEntry(source, ref entry);
                Refresh();
            }
            else
            {
                LogHelper.LogError("Unable to load record as GUID ID is not valid.");
            }
        }

        /// <summary>
        /// Three stages: write a dirty entry to the local database; when versions differ and a
        /// local Id exists, queue a server push unless blocked; then raise SaveCompleted. A clean
        /// entry skips the write but still reaches the server check.
        /// </summary>
        private void PerformSave(bool synchronized)
        {
            // Clean entries are not written locally again.
            if (IsDirty)
            {
                _isSynchronising = true;

                System.Console.WriteLine("Database Save for {0}", Id);
                LogHelper.LogInfo("TimeEntry.PerformSave() Database Save for time entry with ID: " + this.Id);
                // Version bookkeeping: Save(true) copies Version into VersionOnServer. Save(false)
                // on a synchronised entry bumps Version so the server check below sees a
                // difference. Example: Version 3 and VersionOnServer 3, then Save(false), gives
                // Version 4, and the entry is queued. An entry already behind (4 against 3) is not
                // bumped again.
                if (synchronized)
                {
                    // Synchronize is the same as NewVersion, but we reset the counts
                    Synchronize();
                }
                else if(IsSynchronized)
                {
                    // Saving to Client so need to update the versions so that things match up
                    NewVersion();
                }

                // A new UUID is given before translation, so the local row always carries one; the
                // setter's "UUID" notification also marks the entry dirty.
                if(GeneralUtilities.IsGuidNullorEmpty(UUID))
                {
                    UUIDString = Guid.NewGuid().ToString();
                }

                TimeEntryEntity entity = EntityTranslatorService.TranslateTsToLLBL(this);
                // A result above zero is the stored row's id; 0 or less leaves Id unchanged.
                int resultId = BusinessLogic.SaveTimeEntry(entity);

                if (resultId > 0)
                {
                    Id = resultId;
                }

                if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.OFFLINE)
                {
                    // This means that the above save to local database occured in the background thread so nothing has been updated
                    // on the server. If that is the case, set the IsSynchronising flag to false so that it can be sent off to the server
                    // once it has been determined whether the server is on.
                    _isSynchronising = false;
                }
                else
                {
                    // This means we're ok to save information back to server.
                    // So, if the server is not connected, this will not occur at all.

                    if (synchronized)
                    {
                        // Only a synchronised save with the server reachable clears the dirty
                        // flag; after Save(false) IsDirty stays true.
                        MarkClean();
                    }
                }
            }

            // Needs a local Id, which the write above may have just assigned, and a version
            // mismatch; otherwise the flag is cleared and no push is queued.
            if (IsSynchronized == false && IsSavedLocally == true)
            {
                // Either it doesn't have an external ID or it has not been updated on the server yet.
                // NOTE: We do not want to delete old saves that may have occured while offline since they still
                // may not have an External ID.
                // There is also the case where there are many time entries in the queue and we want to only update with the 
                // last one. Here we need to check the version numbers to determine which is the latest before updating the server.

                TimeEntrySynchroniser.Instance.Update(this);

                // Lockout is asked of the LAC provider or read from the PTS provider; every other
                // status counts as not locked out.
                bool isLockedOut;
                if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.LAC)
                {
                    isLockedOut = Application.Instance.LaDataProvider.FetchLockoutMode();
                }
                else if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.PTS)
                {
                    isLockedOut = DataObjects.Server.LtsDataProvider.IsLockedOut;
                }
                else
                {
                    isLockedOut = false;
                }

                if (!isLockedOut)
                {
                    if (Application.Instance.ServerDetector.ServerStatus != ServerStatus.OFFLINE)
                    {
                        // A running timer changes Elapsed every second, so the push waits until a
                        // later save made with the timer stopped.
                        if (TimerState != TimeEntryTimerState.Active)
                        {
                            // ServerSave is queued as a delegate and runs later; _isSynchronising
                            // stays true until it finishes.
                            ServerSynchroniser.Instance.SynchroniseToServer(ServerSave);
                        }
                        else
                        {
                            _isSynchronising = false;
                        }
                    }
                    else
                    {
                        _isSynchronising = false;
                    }
                }
                else
                {
                    _isSynchronising = false;
                }
            }
            else
            {
                _isSynchronising = false;
            }

            // Raised for every save, including clean ones; when a push was queued, ServerSave
            // raises it again on completion, so the owner can be notified twice.
            OnSaveCompleted();
        }

        /// <summary>
        /// Runs from the ServerSynchroniser queue, under _synchronisationLock so pushes of this
        /// entry are serialised.
        /// </summary>
        private void ServerSave()
        {
            lock (_synchronisationLock)
            {
                // Checked again because the entry may have been synchronised between queuing and
                // running.
                if (IsSynchronized == false && IsSavedLocally == true)
                {
                    // The synchroniser is chosen for the owner; a null result skips the push but
                    // the queue is still released below.
                    ISynchroniser synchroniser = SynchroniserFactory.GetSynchroniser(_owner);
                    if (synchroniser != null)
                    {
                        synchroniser.SaveTimeEntry(this);
                    }
                }

                // If SaveTimeEntry throws, none of these steps run, because there is no
                // try/finally.
                _isSynchronising = false;

                // Remove it from the queue
                TimeEntrySynchroniser.Instance.Update(this);

                // Let the Task Manager know that this item has been saved so that it can move onto the next one
                ServerSynchroniser.Instance.RemoveTask();
                OnSaveCompleted();
            }
        }

        /// <summary>
        /// Null-checked raise; used only by the Matter setter.
        /// </summary>
        private void OnMatterChanged()
        {
            if (MatterChanged != null)
            {
                MatterChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Null-checked raise; the constructors that take a worksheet connect it to the owner.
        /// </summary>
        private void OnSaveCompleted()
        {
            if (SaveCompleted != null)
            {
                SaveCompleted(this, new EventArgs());
            }
        }

        #endregion

        #region Implementation of TimeSheet[Worksheet]Item

        /// <summary>
        /// Invoiced entries are read-only and return before any state change or synchronisation.
        /// </summary>
        internal virtual void StartTimer()
        {
            if(IsReadOnly)
            {
                // Can't start a timer for something that is Read Only
                return;
            }

                // See if the timer is stopped
            if (_timerState == TimeEntryTimerState.None)
            {
                _timerState = TimeEntryTimerState.Active;

                // One-second interval; System.Timers.Timer raises Elapsed on a thread-pool thread,
                // so OnElapsed runs off the UI thread.
                _timer = new System.Timers.Timer(1000);
                _timer.Elapsed += OnElapsed;
                _timer.Start();
                
                OnTimerChanged();
            }
                // Or it could be paused
            else if (_timerState == TimeEntryTimerState.Paused)
            {
                _timerState = TimeEntryTimerState.Active;

                // Resumes the existing timer; the null check covers a Paused state reached through
                // ForcedPause, where no timer was created.
                if (_timer != null && _timer.Enabled == false)
                {
                    _timer.Start();
                }
                OnTimerChanged();
            }

            // Called for every non-read-only call, including when the timer was already Active and
            // nothing changed.
            TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
        }

        /// <summary>
        /// Timer method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnElapsed(object sender, ElapsedEventArgs e)
        {
            // Adds one second per tick. The Old values are saved first, then SetElapseTime writes
            // the field and total directly, so no PropertyChanged and no zero-elapsed log are
            // produced. Example: Rate 300 per hour, UnitLength 6, Elapsed from 360 to 361 moves
            // Units from 1 to 2 and Total from 30 to 60.
            int entryValue = Elapsed + 1;
            SetElapseTimeOld(Elapsed);  //set old total to total before it is changed
            // MarkDirty(false) then Refresh gives one Refreshed event per tick rather than two.
            SetElapseTime(entryValue);
            MarkDirty(false);
            Refresh();
        }

        /// <summary>
        /// Any state other than Active, Paused included, goes to StartTimer.
        /// </summary>
        internal virtual void StartStopTimer()
        {
            if (_timerState == TimeEntryTimerState.Active)
            {
                StopTimer();
            }
            else
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Does nothing from None. The timer is unhooked and dropped, so the next StartTimer builds
        /// a new one.
        /// </summary>
        internal virtual void StopTimer()
        {
            if (_timerState == TimeEntryTimerState.Active || _timerState == TimeEntryTimerState.Paused)
            {
                _timerState = TimeEntryTimerState.None;

                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= OnElapsed;
                    // Clearing the reference lets StartTimer from None create a fresh timer.
                    _timer = null;
                }

                OnTimerChanged();

                TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
            }
        }

        /// <summary>
        /// Avoids syncrhoniser croash
        /// </summary>
        public virtual void StopTimerOnClosing()
        {
            // Same as StopTimer except that OnTimerChanged is not called, so no TimerChanged or
            // Refreshed are raised during shutdown.
            if (_timerState == TimeEntryTimerState.Active || _timerState == TimeEntryTimerState.Paused)
            {
                _timerState = TimeEntryTimerState.None;

                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= OnElapsed;
                    _timer = null;
                }

                TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
            }
        }

        /// <summary>
        /// Only an Active entry pauses; the timer object is kept so StartTimer can resume it.
        /// </summary>
        internal virtual void Pause()
        {
            if (_timerState == TimeEntryTimerState.Active)
            {
                _timerState = TimeEntryTimerState.Paused;

                if (_timer != null && _timer.Enabled == true)
                {
                    _timer.Stop();
                }
                OnTimerChanged();

                TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
            }
        }

        /// <summary>
        /// Additional method here to make sure timer is paused
        /// </summary>
        internal virtual void ForcedPause()
      {
          // Puts the entry in Paused from None or Active; from Paused nothing happens. Unlike
          // Pause, it does not call SynchroniseTimerState.
          if (_timerState == TimeEntryTimerState.None)
          {
              _timerState = TimeEntryTimerState.Paused;

              if (_timer != null && _timer.Enabled == true)
              {
                  _timer.Stop();
              }
              OnTimerChanged();
          }
          else if (_timerState == TimeEntryTimerState.Active)
          {
              _timerState = TimeEntryTimerState.Paused;

              if (_timer != null && _timer.Enabled == true)
              {
                  _timer.Stop();
              }
              OnTimerChanged();
          }
      }

        /// <summary>
        /// TimerChanged goes out before Refreshed, so a handler of TimerChanged already sees the
        /// new state.
        /// </summary>
        private void OnTimerChanged()
        {
            if (TimerChanged != null)
            {
                TimerChanged(this, new EventArgs());
            }

            OnRefreshed();
        }

        #endregion

        #region Old Properties

        /// <summary>
        /// Version, VersionOnServer, Id, ExternalId and empty names are ignored, so the bookkeeping
        /// in PerformSave does not mark the entry dirty again. During _updating the entry is
        /// dirtied without Refreshed.
        /// </summary>
        protected virtual void TimeEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set by BeginUpdate, Copy and the IEditableObject methods; Translate(LaTimeEntry)
            // relies on this silent branch.
            if (_updating) // Amended 16/11/2009
            {
                if (e.PropertyName != "Version" && e.PropertyName != "VersionOnServer" && e.PropertyName != "Id" && e.PropertyName != "ExternalId" && !string.IsNullOrEmpty(e.PropertyName))
                {
                    // Mark entries "dirty" for saving only if they have already been saved on client once
                    MarkDirty(false);
                }
            }
            else
            {
                // Check the propertyname, cannot mark as dirty on Version, VersionOnServer, Id or ExternalId
                if (e.PropertyName != "Version" && e.PropertyName != "VersionOnServer" && e.PropertyName != "Id" && e.PropertyName != "ExternalId" && !string.IsNullOrEmpty(e.PropertyName))
                {
                    // MarkDirty already raises Refreshed, so together with the next call each
                    // ordinary edit raises Refreshed twice.
                    MarkDirty();
                    
                    // Updated so that the OnRefreshed is called when Dirty Flag on Entry is set
                    OnRefreshed();
                }
            }
        }

        /// <summary>
        /// Goes through the Version setter; its PropertyChanged is ignored by
        /// TimeEntry_PropertyChanged, so the dirty flag is unchanged.
        /// </summary>
        public void NewVersion()
        {
            ++Version;
            OnRefreshed();
        }

        /// <summary>
        /// After this IsSynchronized is true until the next NewVersion.
        /// </summary>
        public void Synchronize()
        {
            VersionOnServer = Version;
            OnRefreshed();
        }

        
        /// <summary>
        /// A flag, not a counter: nested calls are not tracked, and the first EndUpdate ends update
        /// mode.
        /// </summary>
        public void BeginUpdate()
        {
            _updating = true;
        }

        /// <summary>
        /// Does not raise any event for the changes made while updating.
        /// </summary>
        public void EndUpdate()
        {
            _updating = false;
        }
        
        /// <summary>
        /// Soft delete: the flag is set through its property, which marks the entry dirty, then
        /// Save(false) writes it and, for a synchronised entry, bumps Version so the deletion is
        /// pushed.
        /// </summary>
        public override void Delete()
        {
            IsDeleted = true;
            Save(false);
        }

        /// <summary>
        /// Virtual, so subclasses can change what counts as dirty; inside this class it is read by
        /// UpdateEntryFromBuffer, PerformSave and Color.
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }
        }

        /// <summary>
        /// Raises Refreshed so the row colour updates.
        /// </summary>
        public virtual void MarkClean()
        {
            _isDirty = false;
            OnRefreshed();
        }

        public virtual void MarkClean(bool notifyRefreshed)
        {
            _isDirty = false;
            if (notifyRefreshed)
            {
                OnRefreshed();
            }
        }

        /// <summary>
        /// Raises Refreshed; the overload below lets callers skip it during frequent updates such
        /// as timer ticks.
        /// </summary>
        public virtual void MarkDirty()
        {
            _isDirty = true;
            OnRefreshed();
        }

        public virtual void MarkDirty(bool notifyRefreshed)
        {
            _isDirty = true;
            if (notifyRefreshed)
            {
                OnRefreshed();
            }
        }

        /// <summary>
        /// An invoiced entry cannot be edited; StartTimer refuses to start on it.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return IsInvoiced; }
        }

        /// <summary>
        /// Colour for the display: white for an entry with no server id or that fails IsValid;
        /// otherwise one shade for invoiced, MistyRose for dirty or unsynchronised, and another
        /// shade for entries matching the server.
        /// </summary>
        public virtual Color Color
        {
            get
            {
                // Calculate the color for the time entry

                // Saved Valid Time Entry
                if (IsSavedExternally && IsValid)
                {
                    // Checked first, so an invoiced entry keeps its colour even if dirty.
                    if (IsInvoiced)
                    {
                        return Color.FromArgb(232,240,255);
                    }
                    else if (IsDirty || IsSynchronized == false)
                    {
                        return Color.MistyRose;
                    }
                    else
                    {
                        return Color.FromArgb(214, 251, 208);
                    }
                }
                else // Unsaved or Invalid Time Entry
                {
                    return Color.White;
                }
            }
        }

        #region Derived Properties

        /// <summary>
        /// Whole seconds only; fixed-fee entries read as zero because Elapsed does.
        /// </summary>
        public TimeSpan ElapsedTimeSpan
        {
            get { return new TimeSpan(0, 0, Elapsed); }
            // Convert.ToInt32 rounds half to even, so 2.5 s is stored as 2 and 1.5 s as 2.
            set { Elapsed = Convert.ToInt32(value.TotalSeconds); }
        }

        /// <summary>
        /// Any positive invoice id makes the entry read-only, always valid and not deletable.
        /// </summary>
        public bool IsInvoiced
        {
            get
            {
                return InvoiceId > 0;
            }
        }

        /// <summary>
        /// Getter looks the staff member up by StaffId on every call. Setter stores the id (0 for
        /// null), raising StaffId's change event, then recalculates pricing.
        /// </summary>
        public Staff Staff
        {
            get
            {
                return Application.Instance.StaffMembers.GetById(StaffId);
            }

            set
            {                
                if(value != null)
                {
                    StaffId = value.Id;
                }
                else
                {
                    StaffId = 0;
                }

                // Outside update mode, a special unit length comes first, then the rate: a special
                // fee beats a task rate. There is no staff default fallback here, unlike the
                // Matter and Task setters.
                if (!_updating)
                {
                    if (HasSpecialUnitLength)
                    {
                        UnitLength = SpecialUnitLength;
                    }
                    if (HasSpecialFeeRate)
                    {
                        Rate = SpecialFeeRate;
                    }
                    else if (HasTaskRate)
                    {
                        Rate = TaskRate;
                    }
                }
            }
        }

        /// <summary>
        /// Use this method insterad of directly using _staffId=_staffId to avoid having an incorrect rate
        /// </summary>
        /// <param name="source"></param>
        private void SetStaff(Staff source)
        {
            // Writes fields directly and raises no event; during update mode only the id is
            // stored.
            if (source != null)
            {
                _staffId = source.Id;
            }
            else
            {
                _staffId = 0;
            }

            if (!_updating)
            {
                if (HasSpecialUnitLength)
                {
                    _unitLength = SpecialUnitLength;
                }
                if (HasSpecialFeeRate)
                {
                    _rate = SpecialFeeRate;
                }
                else if (HasTaskRate)
                {
                    _rate = TaskRate;
                }
            }
        }

        /// <summary>
        /// Queried anew on each access, so each of the special-fee properties below repeats the
        /// lookup.
        /// </summary>
        private List<SpecialFee> RelevantSpecialFees
        {
            get { return Application.Instance.ClientSpecialFees.GetByTimeEntry(this); }
        }

        /// <summary>
        /// List order decides. The first fee with a fixed rate value wins; a fee using a rate
        /// number counts only if the staff rate it names is above zero. Example: fees [number whose
        /// staff rate is 0, fixed 250] skip the first and return 250. No matter, no fees or no
        /// match gives 0.
        /// </summary>
        public decimal SpecialFeeRate
        {
            get
            {
                if (Matter == null)
                {
                    return 0M;
                }

                List<SpecialFee> specialFees = RelevantSpecialFees;
                if (specialFees == null)
                {
                    return 0M;
                }
                Staff staff = Staff;
                foreach (SpecialFee fee in specialFees)
                {
                    if (fee.HasBillingRateValue)
                    {
                        return fee.BillingRate;
                    }
                    else if (fee.HasBillingRateNumber && staff != null)
                    {
                        decimal currentRate = staff.GetRate(fee.BillingNumber);
                        if (currentRate > 0)
                        {
                            return currentRate;
                        }
                    }
                }

                return 0M;
            }
        }

        /// <summary>
        /// Walks the same list with the same tests as SpecialFeeRate, so it is true exactly when
        /// SpecialFeeRate returns from inside its loop.
        /// </summary>
        public bool HasSpecialFeeRate
        {
            get
            {
                if (Matter == null)
                {
                    return false;
                }

                List<SpecialFee> specialFees = RelevantSpecialFees;
                if (specialFees == null)
                {
                    return false;
                }
                Staff staff = Staff;
                foreach (SpecialFee fee in specialFees)
                {
                    if (fee.HasBillingRateValue)
                    {
                        return true;
                    }
                    else if (fee.HasBillingRateNumber && staff != null)
                    {
                        decimal currentRate = staff.GetRate(fee.BillingNumber);
                        if (currentRate > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A task's fixed rate value wins; otherwise the staff rate named by the task's rate number
        /// is returned, even when it is 0. No task or no staff gives 0.
        /// </summary>
        public decimal TaskRate
        {
            get
            {
                if (Task == null)
                {
                    return 0M;
                }

                if (Task.HasBillingRateValue)
                {
                    return Task.RateValue;
                }
                else
                {
                    Staff s = Staff;
                    if(Task.HasBillingRateNumber && s != null)
                    {
                        return s.GetRate(Task.RateNumber);
                    }
                }

                return 0M;
            }
        }

        /// <summary>
        /// Stricter than TaskRate for the rate-number case: it needs the staff rate to be above
        /// zero.
        /// </summary>
        public bool HasTaskRate
        {
            get
            {
                if (Task == null)
                {
                    return false;
                }

                if (Task.HasBillingRateValue)
                {
                    return true;
                }
                else
                {
                    Staff s = Staff;
                    if (Task.HasBillingRateNumber && s != null)
                    {
                        if (s.GetRate(Task.RateNumber) > 0)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True when any relevant fee has a unit-length rule; false with no matter or no fee list.
        /// </summary>
        public bool HasSpecialUnitLength
        {
            get
            {
                if (Matter == null)
                {
                    return false;
                }

                List<SpecialFee> specialFees = RelevantSpecialFees;
                if (specialFees == null)
                {
                    return false;
                }
                return specialFees.Any(fee => fee.HasUnitLengthRule);
            }
        }

        /// <summary>
        /// The first fee with a unit-length rule supplies the value; in every other case the
        /// application default is used.
        /// </summary>
        public int SpecialUnitLength
        {
            get
            {
                if (Matter == null)
                {
                    return Application.Instance.DefaultUnitLength;
                }

                List<SpecialFee> specialFees = RelevantSpecialFees;
                if (specialFees == null)
                {
                    return Application.Instance.DefaultUnitLength;
                }

                foreach (SpecialFee fee in specialFees)
                {
                    if (fee.HasUnitLengthRule)
                    {
                        return fee.UnitLength;
                    }
                }

                return Application.Instance.DefaultUnitLength;
            }
        }

        /// <summary>
        /// Looks Staff up twice; empty when no staff member is found.
        /// </summary>
        public string StaffInitials
        {
            get
            {
                if (Staff == null)
                {
                    return string.Empty;
                }
                return Staff.Initials;
            }
        }

        public string StaffEnteredByInitials
        {
            get
            {
                if (StaffEnteredBy == null)
                {
                    return string.Empty;
                }
                return StaffEnteredBy.Initials;
            }
        }

        /// <summary>
        /// Unit length is in minutes; 6 gives 360 seconds per unit.
        /// </summary>
        private int SecondsPerUnit
        {
            get { return UnitLength*60; }
        }

        /// <summary>
        /// Rate is per hour, so 300 per hour with 6-minute units gives 300 * 6 / 60 = 30 per unit.
        /// </summary>
        private decimal RatePerUnit
        {
            get { return (Rate*UnitLength)/60M; }
        }

        /// <summary>
        /// Always eight entries: six configured names, or "A" to "F" when none are configured, then
        /// "Other" and "Special Rate".
        /// </summary>
        public static List<string> AllRates
        {
            get
            {
                List<string> rates = new List<string>();
                if (Application.Instance.BillingRateNames != null && !Application.Instance.BillingRateNames.IsNullOrEmpty())
                {
                    rates.Add(Application.Instance.BillingRateNames.RateName01);
                    rates.Add(Application.Instance.BillingRateNames.RateName02);
                    rates.Add(Application.Instance.BillingRateNames.RateName03);
                    rates.Add(Application.Instance.BillingRateNames.RateName04);
                    rates.Add(Application.Instance.BillingRateNames.RateName05);
                    rates.Add(Application.Instance.BillingRateNames.RateName06);
                }
                else
                {
                    // default names as in the xslt files, keep synchronised
                    rates.Add("A");
                    rates.Add("B");
                    rates.Add("C");
                    rates.Add("D");
                    rates.Add("E");
                    rates.Add("F");
                }

                rates.Add("Other");
                rates.Add("Special Rate");
                return rates;
            }
        }

        /// <summary>
        /// Null without staff; "Special Rate" is appended to the list from Staff.Rates only when a
        /// special fee applies.
        /// </summary>
        public List<string> AvailableRates
        {
            get
            {
                if (Staff == null)
                {
                    return null;
                }
                List<string> rates = Staff.Rates;
                if (HasSpecialFeeRate)
                {
                    rates.Add("Special Rate");
                }
                return rates;
            }
        }

        /// <summary>
        /// "Special Rate" is matched as a literal; any other name is resolved by the staff member.
        /// </summary>
        public decimal GetRate(string rateName)
        {
            if (rateName == "Special Rate")
            {
                return SpecialFeeRate;
            }
            else
            {
                // With no staff member found, Staff is null and this call throws
                // NullReferenceException.
                return Staff.GetRate(rateName);
            }
        }

        /// <summary>
        /// Read back only for fixed-fee entries; otherwise hours are derived from Units.
        /// </summary>
        private decimal _hoursQuantity = 0;
        public decimal HoursQuantity
        {
            get
            {
                if (IsFixedFee)
                {
                    return _hoursQuantity;
                }
                else
                {
                    // Truncated, not rounded, to two places. Example: 1 unit of 10 minutes is 10 /
                    // 60 = 0.1666..., which becomes 0.16.
                    return Math.Truncate((((decimal)(Units * UnitLength) / 60)) * 100) / 100;
                }
            }
        
            // Stores the value even for a time-based entry, where the getter ignores it, and
            // always recalculates the total.
            set 
            {
                _hoursQuantity = value;
                ChangeTotal();
                
            }
        
        }
        /// <summary>
        /// Same truncation at five places: 10 / 60 becomes 0.16666.
        /// </summary>
        public decimal HoursQuantityRoundedTo5DecPlaces
        {
            get
            {
                if (IsFixedFee)
                {
                    return _hoursQuantity;
                }
                else
                {
                    return Math.Truncate((((decimal)(Units * UnitLength) / 60)) * 100000) / 100000;
                }
            }
        }
        

        /// <summary>
        /// Fixed-fee entries have no units. Otherwise any part of a unit counts as a whole one: 361
        /// seconds with 360-second units gives 2.
        /// </summary>
        public virtual int Units
        {
            get
            {
                if (IsFixedFee)
                {
                    return 0;
                }
                else
                {
                    // Math.Ceiling on a double ratio; 0 seconds gives 0 units.
                    return (int)Math.Ceiling(((double)Elapsed/(double) SecondsPerUnit));
                }
            }
            set
            {
                int seconds = value*SecondsPerUnit;

                // Only 0 to 86400 seconds are accepted; anything outside is ignored silently.
                // Example: 241 six-minute units is 86760 seconds and changes nothing.
                if (seconds >= 0 && seconds <= 86400)
                {
                    bool restart = false;

                    // A running timer is stopped and restarted around the change, so no tick is
                    // applied between the new value and the restart.
                    if (TimerState == TimeEntryTimerState.Active)
                    {
                        restart = true;
                        StopTimer();
                        TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
                    }

                    Elapsed = value*SecondsPerUnit;
                    ChangeTotal();

                    if (restart)
                    {
                        StartTimer();
                        TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only; changed only through the timer methods.
        /// </summary>
        public TimeEntryTimerState TimerState
        {
            get { return _timerState; }
        }

        /// <summary>
        /// Checks in order: invoiced entries are always valid; a matter is required unless firm
        /// time; a task is required when the server setting asks for one; the timer must be
        /// stopped.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // An invoiced timeslip is always valid
                if (IsInvoiced)
                {
                    return true;
                }
                // A timeslip is invalid if
                // 1. It is not empty and missing a matter
                if (MatterId <= 0 && !IsFirmTime)
                {
                    return false;
                }
                if (TaskId <= 0 && Application.Instance.ServerSettings.TaskRequired)
                {
                    return false;
                }
                // A running or paused timer keeps the entry invalid, and therefore incomplete,
                // until stopped.
                if (_timerState != TimeEntryTimerState.None)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Technical time string and automatic update
        /// </summary>
        public string ElapsedString
        {
            // Uses only the Hours component, so 24 hours or more wrap: 90000 seconds shows as
            // "01:00:00".
            get
            {
                TimeSpan ts = new TimeSpan(0, 0, Elapsed);
                string second = ts.Seconds.ToString().PadLeft(2, '0');
                string minute = ts.Minutes.ToString().PadLeft(2, '0');
                string hour = ts.Hours.ToString().PadLeft(2, '0');
                return hour + ":" + minute + ":" + second;
            }
        }

        /// <summary>
        /// How Long Ago this timeslip was
        /// </summary>
        public string HowLongAgo
        {
            // Built from DateStartDateTime, so an empty or unparsable date is described as
            // DateTime.MinValue.
            get
            {
                return DateUtilities.GetRelativeTimeDescription(DateStartDateTime);
            }
        }

        /// <summary>
        /// Real Date Time Variable for Date Only
        /// </summary>
        public virtual DateTime DateStartDateTime
        {
            // Joins date and time text and parses it with the current culture; an empty date or a
            // failed parse gives DateTime.MinValue.
            get
            {
                if (string.IsNullOrEmpty(DateStart))
                {
                    return DateTime.MinValue;
                }

                try
                {
                    return DateTime.Parse(DateStart + " " + TimeStart);
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }

            // In a custom format "/" becomes the culture's date separator, so the stored DateStart
            // text varies by culture.
            set
            {
                DateStart = value.ToString("yyyy/MM/dd");
                TimeStart = value.ToString("HH:mm:ss");
            }
        }

        /// <summary>
        /// Same parse as DateStartDateTime; the setter changes only the time text.
        /// </summary>
        public DateTime TimeStartDateTime
        {
            get
            {
                if (string.IsNullOrEmpty(DateStart))
                {
                    return DateTime.MinValue;
                }

                    try
                    {
                        return DateTime.Parse(DateStart + " " + TimeStart);
                    }
                    catch
                    {
                        // The empty string is rejected and logged by the DateStart setter, so
                        // DateStart keeps its value and only MinValue is returned.
                        DateStart = "";
                        return DateTime.MinValue;
                    }
            }

            set { TimeStart = value.ToString("HH:mm:ss"); }
        }

        public bool HasComments
        {
            get
            {
                return !string.IsNullOrEmpty(Comments);
            }
        }

        /// <summary>
        /// Technically a check on External ID
        /// </summary>
        public bool IsSavedExternally
        {
            get
            {
                return ExternalId > 0;
            }
        }

        /// <summary>
        /// Equal counters mean the server already has this version; PerformSave relies on a
        /// mismatch to queue a push.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return (Version == VersionOnServer);
            }
        }

        public bool IsSavedLocally
        {
            get
            {
                return Id > 0;
            }
        }

        /// <summary>
        /// Not truncated, unlike HoursQuantity: 1 unit of 10 minutes gives 0.1666... here against
        /// 0.16 there. The Total setter uses it to back-calculate the rate.
        /// </summary>
        public double Hours
        {
            get
            {
                return (Units*UnitLength/60.0D);
            }
        }

        /// <summary>
        /// Locates the first EMPTY value missing - null or default
        /// </summary>
        public int FirstEmptyIndex
        {
            // Walks the configured columns and returns the first whose property is null or equals
            // its null marker. 0 is returned both when the first column is empty and when none is.
            get
            {
                for (int i = 0; i < Application.Instance.Columns.Count; i++)
                {
                    Column column = Application.Instance.Columns[i];

                    object value = GetValue(column.PropertyName);
                    object nullvalue = GetNull(column.PropertyName);

                    if (value == null || value.Equals(nullvalue))
                    {
                        return i;
                    }
                }

                // No empty column found.
                return 0;
            }
        }

        /// <summary>
        /// Reflection by name on each call; an unknown name gives null, which FirstEmptyIndex
        /// counts as empty.
        /// </summary>
        private object GetValue(string propertyName)
        {
            Type type = typeof (TimeEntry);
            List<PropertyInfo> properties = Helper.GetPropertyInfo(type);
            PropertyInfo property = properties.Find(p => p.Name == propertyName);
            if (property == null)
            {
                return null;
            }
            else
            {
                return property.GetValue(this, null);
            }
        }

        /// <summary>
        /// The format is spliced into a composite format string: "N2" becomes "{0:N2}"; a null
        /// value gives an empty string.
        /// </summary>
        public string GetValue(string propertyName, string format)
        {
            object value = GetValue(propertyName);
            if (value == null)
            {
                return string.Empty;
            }
            return string.Format("{0:" + format + "}", value);
        }

        /// <summary>
        /// Writes fields without events. Units reads 0 for a fixed-fee entry, so the total written
        /// then is 0.
        /// </summary>
        public void SetElapseTime(int elapseTime)
        {
            _elapsed = elapseTime;
            _total = RatePerUnit*Units;
        }

        /// <summary>
        /// Stores the previous elapsed time and the current total as the Old values; must run
        /// before SetElapseTime for that order to hold.
        /// </summary>
        public void SetElapseTimeOld(int elapseTime)
        {
            _elapsedOld = elapseTime;
            _totalOld = _total;
        }

        /// <summary>
        /// Resolves the type from its full name and asks Null for the marker that FirstEmptyIndex
        /// compares against.
        /// </summary>
        private object GetNull(string propertyName)
        {
            Type type = Type.GetType("Leap.Timesheet.ObjectModel.TimeEntry");
            List<PropertyInfo> properties = Helper.GetPropertyInfo(type);
            PropertyInfo property = properties.Find(p => p.Name == propertyName);
            if (property == null)
            {
                return null;
            }
            return Null.GetNull(property);
        }

        #endregion

        /// <summary>
        /// An empty format falls back to yyyy-MM-dd. A date that cannot be parsed, including an
        /// empty one, is logged and returned as raw text.
        /// </summary>
        public string GetDateStartInFormat(string format)
        {
            try
            {
                if (string.IsNullOrEmpty(format))
                    format = "yyyy-MM-dd";
                var date = Convert.ToDateTime(_dateStart);
                return date.ToString(format);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                return _dateStart;
            }
        }

        #endregion Old Properties

        #region Old Fields

        #region Old Private Fields

        // Workings for BeginEdit and Cancel Edit
        private int _idOld;
        /// <summary>
        /// Setters also write these fields with the prior value on each change, so each holds
        /// whichever was written last: the BeginEdit snapshot or the value before the latest setter
        /// call.
        /// </summary>
        private int _externalIdOld;
        private int _staffIdOld;
        private int _staffEnteredByIdOld;
        private int _matterIdOld;
        private int _taskIdOld;
        private int _invoiceIdOld;
        private string _descriptionOld = string.Empty;
        private string _commentsOld = string.Empty;
        private string _dateStartOld = string.Empty;
        private string _timeStartOld = string.Empty;
        private int _elapsedOld;
        private int _unitLengthOld;
        private decimal _rateOld;
        private decimal _totalOld;
        private bool _icludesTaxOld;
        private bool _isBillableOld;
        private bool _isFixedFeeOld;
        private bool _isFirmTimeOld;
        private bool _isDeletedOld;
        private bool _isHeldOld;
        private int _versionOld;
        private int _versionOnServerOld;
        private string _uuidStringOld = string.Empty;
        private long _tsSeqNumberOld;
        private int _lacSeqNumberOld;
        private int _invStatusSeqNumberOld;

        // TimeEntry variables
        private readonly Worksheet _owner;

        /// <summary>
        /// Non-null only between a StartTimer from None and the next StopTimer or
        /// StopTimerOnClosing.
        /// </summary>
        private System.Timers.Timer _timer;
        private bool _isDirty;
        /// <summary>
        /// Protected so subclasses can test update mode; it suppresses pricing cascades in the
        /// Matter, Task, Staff, IsFirmTime and IsFixedFee setters.
        /// </summary>
        protected bool _updating;
        private bool _isSynchronising;
        
        #endregion

        #region New Fields
        private int _id;
        private int _externalId;
        private int _staffId;
        private int _staffEnteredById;
        private int _matterId;
        private int _taskId;
        private int _invoiceId;
        private string _description = string.Empty;
        private string _comments = string.Empty;
        private string _dateStart = string.Empty;
        private string _timeStart = string.Empty;
        /// <summary>
        /// Seconds of recorded time; the Elapsed getter hides it for fixed-fee entries.
        /// </summary>
        private int _elapsed;
        /// <summary>
        /// Unit length in minutes, as SecondsPerUnit multiplies it by 60.
        /// </summary>
        private int _unitLength;
        /// <summary>
        /// Hourly rate, as RatePerUnit divides Rate times minutes by 60.
        /// </summary>
        private decimal _rate;
        private decimal _total;
        private bool _includesTax;
        private bool _isBillable;
        private bool _isFixedFee;
        private bool _isFirmTime;
        private bool _isDeleted;
        private bool _isHeld;
        private int _version;
        private int _versionOnServer;
        private bool _editing;
        private string _uuidString = string.Empty;
        private int _lacSeqNumber;
        private long _tsSeqNumber;
        private int _invStatusSeqNumber;
        /// <summary>
        /// Set true by the Total setter and kept until Copy or the setter changes it; while true,
        /// the Matter and Task setters do not fall back to the staff default bill rate.
        /// </summary>
        private bool _totalSetByUser;
        
        #endregion

        #endregion

        /// <summary>
        /// Temporary memory store for server updates - only used with PTS architecture
        /// </summary>
        private SortedDictionary<int, LaTimeEntry> _tempBuffer;

        #region Old Events

        // TimeEntry Events
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Persisted Properties

        /// <summary>
        /// Text over 30000 characters is cut to its first 30000; null is stored as is. The change
        /// event is raised outside the lock.
        /// </summary>
        public virtual string Comments
        {
            get { return _comments; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_comments != value)
                        {
                            _commentsOld = _comments;
                            if (value != null && value.Length > 30000)
                            {
                                _comments = value.Substring(0, 30000);
                            }
                            else
                            {
                                _comments = value;
                            }
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Comments - Error in setting Comments", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("Comments");
                }
            }
        }

        public virtual string CommentsOld
        {
            get { return _commentsOld; }
        }

        /// <summary>
        /// Null or empty values are rejected and logged with the caller's stack; equality is
        /// decided by DateUtilities.CompareDateString rather than plain string comparison.
        /// </summary>
        public string DateStart
        {
            get { return _dateStart; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (!DateUtilities.CompareDateString(_dateStart, value))
                            {
                                _dateStartOld = _dateStart;
                                _dateStart = value;
                                changed = true;
                            }
                        }
                        else
                        {
                            LogHelper.LogInfo("Empty date assignment is rejected. - " + StackTracer.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:DateStart - Error in setting DateStart", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("DateStart");
                }
            }
        }

        public string DateStartOld
        {
            get { return _dateStartOld; }
        }

        /// <summary>
        /// Same 30000-character cap and null handling as Comments.
        /// </summary>
        public virtual string Description
        {
            get { return _description; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_description != value)
                        {
                            _descriptionOld = _description;
                            if (value != null && value.Length > 30000)
                            {
                                _description = value.Substring(0, 30000);
                            }
                            else
                            {
                                _description = value;
                            }
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Description - Error in setting Description", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("Description");
                }
            }
        }

        public virtual string DescriptionOld
        {
            get { return _descriptionOld; }
        }

        /// <summary>
        /// Fixed-fee entries read as 0 while _elapsed keeps its value, and the IsFixedFee setter
        /// converts it back when fee mode is turned off. The setter compares with the raw field,
        /// recalculates Total and only then raises Elapsed, so listeners see the new total.
        /// </summary>
        public virtual int Elapsed
        {
            get
            {
                if (IsFixedFee)
                {
                    return 0;
                }
                return _elapsed;
            }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_elapsed != value)
                        {
                            // Clearing a non-zero time is logged with a stack trace; the message's
                            // Elapsed still reads the old value at this point.
                            if (value == 0 && _elapsed > 0)
                            {
                                string message = string.Format("Elapsed Time overridden: Id={0} ExternalId={1} MatterId={2} LacSeqNo={3} Total={4} Old ElapsedTime={5} StaffId={6} StaffEnteredById={7} UUID={8}",
                                    Id, ExternalId, MatterId, LacSeqNumber, Total, Elapsed, StaffId, StaffEnteredById, UUIDString);
                                LogHelper.LogError(message);
                                LogHelper.LogError("Elapsed Time overridden Stack trace: " + Environment.StackTrace);
                            }
                            _elapsedOld = _elapsed;
                            _elapsed = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Elapsed - Error in setting Elapsed", ex);
                }

                if (changed)
                {
                    ChangeTotal();
                    OnPropertyChanged("Elapsed");
                }
            }
        }

        public virtual int ElapsedOld
        {
            get { return _elapsedOld; }
        }

        /// <summary>
        /// Its change event is ignored by TimeEntry_PropertyChanged, so taking a server id does not
        /// mark the entry dirty.
        /// </summary>
        public int ExternalId
        {
            get { return _externalId; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_externalId != value)
                        {
                            _externalIdOld = _externalId;
                            _externalId = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:ExternalId - Error in setting ExternalId", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("ExternalId");
                }
            }
        }

        public int ExternalIdOld
        {
            get { return _externalIdOld; }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_id != value)
                        {
                            _idOld = _id;
                            _id = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Id - Error in setting Id", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("Id");
                }
            }
        }

        public int IdOld
        {
            get { return _idOld; }
        }

        public bool IncludesTax
        {
            get { return _includesTax; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_includesTax != value)
                        {
                            _icludesTaxOld = _includesTax;
                            _includesTax = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IncludesTax - Error in setting IncludesTax", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("IncludesTax");
                }
            }
        }

        public bool IncludesTaxOld
        {
            get { return _icludesTaxOld; }
        }

        /// <summary>
        /// A positive value makes the entry invoiced: read-only, always valid and not deletable.
        /// </summary>
        public int InvoiceId
        {
            get { return _invoiceId; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_invoiceId != value)
                        {
                            _invoiceIdOld = _invoiceId;
                            _invoiceId = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:InvoiceId - Error in setting InvoiceId", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("InvoiceId");
                }
            }
        }

        public int InvoiceIdOld
        {
            get { return _invoiceIdOld; }
        }

        public int InvStatusSeqNumber
        {
            get { return _invStatusSeqNumber; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_invStatusSeqNumber != value)
                        {
                            _invStatusSeqNumberOld = _invStatusSeqNumber;
                            _invStatusSeqNumber = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:InvStatusSeqNumber - Error in setting InvStatusSeqNumber", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("InvStatusSeqNumber");
                }
            }
        }

        public int InvStatusSeqNumberOld
        {
            get { return _invStatusSeqNumberOld; }
        }

        /// <summary>
        /// Turning billable on turns firm time off. The IsFirmTime setter does the reverse, so set
        /// through properties the two are never both true. Turning either off leaves the other
        /// alone.
        /// </summary>
        public bool IsBillable
        {
            get { return _isBillable; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_isBillable != value)
                        {
                            _isBillableOld = _isBillable;
                            _isBillable = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsBillable - Error in setting IsBillable", ex);
                }

                if (changed)
                {
                    if (value)
                    {
                        IsFirmTime = false;
                    }
                    OnPropertyChanged("IsBillable");
                }
            }
        }

        public bool IsBillableOld
        {
            get { return _isBillableOld; }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_isDeleted != value)
                        {
                            _isDeletedOld = _isDeleted;
                            _isDeleted = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsDeleted - Error in setting IsDeleted", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("IsDeleted");
                }
            }
        }

        public bool IsDeletedOld
        {
            get { return _isDeletedOld; }
        }

        /// <summary>
        /// Outside update mode, turning firm time on clears billable, and also clears the matter
        /// when the server does not allow firm-time matters.
        /// </summary>
        public bool IsFirmTime
        {
            get { return _isFirmTime; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_isFirmTime != value)
                        {
                            _isFirmTimeOld = _isFirmTime;
                            _isFirmTime = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsFirmTime - Error in setting IsFirmTime", ex);
                }

                if (changed)
                {
                    if (!_updating)
                    {
                        try
                        {
                            // Clearing the matter goes through the Matter setter, which raises
                            // MatterChanged and recalculates the rate.
                            if (!Application.Instance.ServerSettings.AllowFirmTimeMatters && IsFirmTime)
                            {
                                Matter = Matter.Empty;
                            }
                            if (IsFirmTime)
                            {
                                IsBillable = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError("TimeEntry:IsFirmTime - Error in determining Matter and Billable.", ex);
                        }
                    }
                    OnPropertyChanged("IsFirmTime");
                }
            }
        }

        public bool IsFirmTimeOld
        {
            get { return _isFirmTimeOld; }
        }

        /// <summary>
        /// Outside update mode, turning fee mode on stops the timer and converts elapsed time to
        /// hours; turning it off converts hours back to seconds. SynchroniseTimerState is called on
        /// every change, in update mode too.
        /// </summary>
        public bool IsFixedFee
        {
            get { return _isFixedFee; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_isFixedFee != value)
                        {
                            _isFixedFeeOld = _isFixedFee;
                            _isFixedFee = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsFixedFee - Error in setting IsFixedFee.", ex);
                }

                if (changed)
                {
                    if (!_updating)
                    {
                        if (value)
                        {
                            StopTimer();
                            // Whole units are rounded to 0.1 hour. Example: 1000 s with 6-minute
                            // units is 3 units, 18 / 60 = 0.3; one 10-minute unit is 0.1666...,
                            // stored as 0.2.
                            int units = (int)Math.Ceiling((double)_elapsed / (double)SecondsPerUnit);
                            _hoursQuantity = Math.Round((decimal)(units * UnitLength) / 60M, 1);
                        }
                        else
                        {
                            // Hours back to seconds, with the decimal-to-int cast dropping any
                            // fraction: 0.3 gives 1080.
                            _elapsed = (int)(_hoursQuantity * 60M * 60M);
                            ChangeTotal();
                        }
                    }
                    // Runs whether or not update mode is on.
                    TimeEntrySynchroniser.Instance.SynchroniseTimerState(this);
                    OnPropertyChanged("IsFixedFee");
                }
            }
        }

        public bool IsFixedFeeOld
        {
            get { return _isFixedFeeOld; }
        }

        public bool IsHeld
        {
            get { return _isHeld; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_isHeld != value)
                        {
                            _isHeldOld = _isHeld;
                            _isHeld = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsHeld - Error in setting IsHeld.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("IsHeld");
                }
            }
        }

        public bool IsHeldOld
        {
            get { return _isHeldOld; }
        }

        public int LacSeqNumber
        {
            get { return _lacSeqNumber; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_lacSeqNumber != value)
                        {
                            _lacSeqNumberOld = _lacSeqNumber;
                            _lacSeqNumber = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:LacSeqNumber - Error in setting LacSeqNumber.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("LacSeqNumber");
                }
            }
        }

        public int LacSeqNumberOld
        {
            get { return _lacSeqNumberOld; }
        }

        /// <summary>
        /// The getter looks up by MatterId and returns null on error. The setter stores 0 for a
        /// null or empty matter, calls OnAssigned on a real one, raises MatterChanged, and outside
        /// update mode recalculates unit length, rate and estimate warnings.
        /// </summary>
        public virtual Matter Matter
        {
            get
            {
                try
                {
                    return Application.Instance.Matters.GetById(MatterId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Matter - Error in getting Matter.", ex);
                    return null;
                }
            }
            set
            {
                // Empty and null are treated alike and clear the id.
                if (Matter.IsNullOrEmpty(value))
                {
                    MatterId = 0;
                }
                else
                {
                    MatterId = value.Id;
                    value.OnAssigned();
                }

                OnMatterChanged();

                if (!_updating)
                {
                    if (!Application.Instance.ServerSettings.AllowFirmTimeMatters && !Matter.IsNullOrEmpty(value))
                    {
                        IsFirmTime = false;
                    }
                    if (HasSpecialUnitLength)
                    {
                        UnitLength = SpecialUnitLength;
                    }
                    if (HasSpecialFeeRate)
                    {
                        Rate = SpecialFeeRate;
                    }
                    else if (HasTaskRate)
                    {
                        Rate = TaskRate;
                    }
                    else if (!TotalSetByUser && Staff != null)
                    {
                        // Fallback when no special fee or task rate applies and the user has not
                        // set the total: DefaultBillRate 0 or 1 picks BillRate1, and 2 to 6 pick
                        // the matching rate. Any other value leaves Rate unchanged.
                        switch (Staff.DefaultBillRate)
                        {
                            case 0:
                            case 1:
                                Rate = Staff.BillRate1;
                                break;
                            case 2:
                                Rate = Staff.BillRate2;
                                break;
                            case 3:
                                Rate = Staff.BillRate3;
                                break;
                            case 4:
                                Rate = Staff.BillRate4;
                                break;
                            case 5:
                                Rate = Staff.BillRate5;
                                break;
                            case 6:
                                Rate = Staff.BillRate6;
                                break;
                        }
                    }

                    // Warns only for matters that are near their estimate and ask for warnings;
                    // the exceeded message replaces the approaching one.
                    if (value != null && value.IsApproachingCompletion && value.WarnForEstimates)
                    {
                        if (value.IsExceedEstimatedFees)
                        {
                            Application.Instance.GiveWarning("This matter has exceeded the fees estimate.", "Estimated Fees Warning");
                        }
                        else
                        {
                            Application.Instance.GiveWarning("This matter is approaching the fees estimate.", "Estimated Fees Warning");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the matter without raising change notifications
        /// </summary>
        /// <param name="source"></param>
        private void SetMatter(Matter source)
        {
            // Same rules as the Matter setter but writes fields only; there is no MatterChanged,
            // no estimate warning and no TotalSetByUser check. Translate calls it in update mode,
            // where only the id is stored.
            if (!Matter.IsNullOrEmpty(source))
            {
                _matterId = source.Id;
            }
            else
            {
                _matterId = 0;
            }

            if (!_updating)
            {
                if (!Application.Instance.ServerSettings.AllowFirmTimeMatters && !Matter.IsNullOrEmpty(source))
                {
                    _isFirmTime = false;
                }
                if (HasSpecialUnitLength)
                {
                    _unitLength = SpecialUnitLength;
                }
                if (HasSpecialFeeRate)
                {
                    _rate = SpecialFeeRate;
                }
                else if (HasTaskRate)
                {
                    _rate = TaskRate;
                }
                else
                {
                    // Dereferences Staff without a null check; with no staff member this throws
                    // NullReferenceException.
                    switch (Staff.DefaultBillRate)
                    {
                        case 0:
                        case 1:
                            _rate = Staff.BillRate1;
                            break;
                        case 2:
                            _rate = Staff.BillRate2;
                            break;
                        case 3:
                            _rate = Staff.BillRate3;
                            break;
                        case 4:
                            _rate = Staff.BillRate4;
                            break;
                        case 5:
                            _rate = Staff.BillRate5;
                            break;
                        case 6:
                            _rate = Staff.BillRate6;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing a set matter is logged with a stack trace; the message's MatterId still shows
        /// the old value.
        /// </summary>
        public virtual int MatterId
        {
            get { return _matterId; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_matterId != value)
                        {
                            if (value == 0 && _matterId > 0)
                            {
                                string message = string.Format("Matter overridden: Id={0} ExternalId={1} Old MatterId={2} LacSeqNo={3} Total={4} ElapsedTime={5} StaffId={6} StaffEnteredById={7} UUID={8}",
                                    Id, ExternalId, MatterId, LacSeqNumber, Total, Elapsed, StaffId, StaffEnteredById, UUIDString);
                                LogHelper.LogError(message);
                                LogHelper.LogError("Matter overridden Stack trace: " + Environment.StackTrace);
                            }
                            _matterIdOld = _matterId;
                            _matterId = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:MatterId - Error in setting MatterId.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("MatterId");
                }
            }
        }

        public virtual int MatterIdOld
        {
            get { return _matterIdOld; }
        }

        /// <summary>
        /// Values above 100000 are ignored silently. Each accepted change is logged with a stack
        /// trace and recalculates Total. No "Rate" change event is raised; the "Total" event from
        /// ChangeTotal marks the entry dirty instead.
        /// </summary>
        public virtual decimal Rate
        {
            get { return _rate; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        // Example: setting 150000 leaves the rate and total unchanged.
                        if (_rate != value && value <= 100000M)
                        {
                            _rateOld = _rate;
                            _rate = value;
                            changed = true;

                            string message = string.Format("RATE has been changed from {0} to {1}. Time Slip ID: {2} CodeUnique: {3}. Stacktrace: {4}",
                                _rateOld, _rate, Id, ExternalId, Environment.StackTrace);
                            LogHelper.LogInfo(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Rate - Error in setting Rate.", ex);
                }

                if (changed)
                {
                    ChangeTotal();
                }
            }
        }

        public virtual decimal RateOld
        {
            get { return _rateOld; }
        }

        /// <summary>
        /// Getter: "Special Rate" when a special fee applies and Rate matches it; otherwise the
        /// staff member's name for this rate; "Other" without staff. The setter resolves the name
        /// through GetRate.
        /// </summary>
        public string RateName
        {
            get
            {
                if (HasSpecialFeeRate && Rate == SpecialFeeRate)
                {
                    return "Special Rate";
                }
                if (Staff != null)
                {
                    return Staff.GetUserRate(Rate);
                }
                return "Other";
            }
            set
            {
                Rate = GetRate(value);
            }
        }

        public int StaffId
        {
            get { return _staffId; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_staffId != value)
                        {
                            _staffIdOld = _staffId;
                            _staffId = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:StaffId - Error in setting StaffId.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("StaffId");
                }
            }
        }

        public int StaffIdOld
        {
            get { return _staffIdOld; }
        }

        /// <summary>
        /// Getter returns null when the lookup throws. Unlike Staff, the setter changes only the id
        /// and does not recalculate pricing.
        /// </summary>
        public Staff StaffEnteredBy
        {
            get
            {
                try
                {
                    return Application.Instance.StaffMembers.GetById(StaffEnteredById);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to determine the staff who enters this entry", ex);
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    StaffEnteredById = value.Id;
                }
                else
                {
                    StaffEnteredById = 0;
                }
            }
        }

        public int StaffEnteredById
        {
            get { return _staffEnteredById; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_staffEnteredById != value)
                        {
                            _staffEnteredByIdOld = _staffEnteredById;
                            _staffEnteredById = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:StaffEnteredById - Error in setting StaffEnteredById.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("StaffEnteredById");
                }
            }
        }

        public int StaffEnteredByIdOld
        {
            get { return _staffEnteredByIdOld; }
        }

        /// <summary>
        /// The getter looks up by TaskId, null on error. The setter stores 0 for null or
        /// cost-recovery tasks. Outside update mode a real task supplies billable, firm time, tax
        /// and description, sets or clears fee mode, then unit length and rate are recalculated.
        /// </summary>
        public virtual Task Task
        {
            get
            {
                try
                {
                    return Application.Instance.Tasks.GetById(TaskId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to find the task related to this time entry.", ex);
                    return null;
                }
            }
            set
            {
                // Cost-recovery tasks are treated like no task at all.
                if (value != null && !value.IsCostRecoveryTask)
                {
                    TaskId = value.Id;
                }
                else
                {
                    TaskId = 0;
                }

                if (!_updating)
                {
                    if (TaskId > 0)
                    {
                        IsBillable = value.IsBillable;
                        IsFirmTime = value.IsFirmTime;
                        IncludesTax = value.IncludesTax;
                        Description = GeneralUtilities.AddTrailingSpace(value.Description);
                    }

                    // A fixed-fee task stops any timer first, so no tick lands after the entry
                    // switches to hours.
                    if (value != null && value.IsFixedFee)
                    {
                        if (TimerState != TimeEntryTimerState.None)
                        {
                            StopTimer();
                        }
                        IsFixedFee = true;
                        // Set after IsFixedFee, so the task's default quantity replaces the hours
                        // converted from elapsed time.
                        HoursQuantity = value.DefaultQuantity;
                    }
                    else
                    {
                        IsFixedFee = false;
                    }

                    if (HasSpecialUnitLength)
                    {
                        UnitLength = SpecialUnitLength;
                    }
                    if (HasSpecialFeeRate)
                    {
                        Rate = SpecialFeeRate;
                    }
                    else if (HasTaskRate)
                    {
                        Rate = TaskRate;
                    }
                    else if (!TotalSetByUser && Staff != null)
                    {
                        switch (Staff.DefaultBillRate)
                        {
                            case 0:
                            case 1:
                                Rate = Staff.BillRate1;
                                break;
                            case 2:
                                Rate = Staff.BillRate2;
                                break;
                            case 3:
                                Rate = Staff.BillRate3;
                                break;
                            case 4:
                                Rate = Staff.BillRate4;
                                break;
                            case 5:
                                Rate = Staff.BillRate5;
                                break;
                            case 6:
                                Rate = Staff.BillRate6;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the task without raising change notifications
        /// </summary>
        /// <param name="source"></param>
        private void SetTask(Task source)
        {
            // Field-only version of the Task setter: no fee-mode handling, no events and no
            // TotalSetByUser check; during update mode only the id is stored.
            if (source != null)
            {
                _taskId = source.Id;
            }
            else
            {
                _taskId = 0;
            }

            if (!_updating)
            {
                if (_taskId > 0)
                {
                    _isBillable = source.IsBillable;
                    _isFirmTime = source.IsFirmTime;
                    _includesTax = source.IncludesTax;
                    _description = GeneralUtilities.AddTrailingSpace(source.Description);
                }
                if (HasSpecialUnitLength)
                {
                    _unitLength = SpecialUnitLength;
                }
                if (HasSpecialFeeRate)
                {
                    _rate = SpecialFeeRate;
                }
                else if (HasTaskRate)
                {
                    _rate = TaskRate;
                }
                else
                {
                    // As in SetMatter, Staff is used unchecked and a missing staff member throws
                    // here.
                    switch (Staff.DefaultBillRate)
                    {
                        case 0:
                        case 1:
                            _rate = Staff.BillRate1;
                            break;
                        case 2:
                            _rate = Staff.BillRate2;
                            break;
                        case 3:
                            _rate = Staff.BillRate3;
                            break;
                        case 4:
                            _rate = Staff.BillRate4;
                            break;
                        case 5:
                            _rate = Staff.BillRate5;
                            break;
                        case 6:
                            _rate = Staff.BillRate6;
                            break;
                    }
                }
            }
        }

        public virtual int TaskId
        {
            get { return _taskId; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_taskId != value)
                        {
                            _taskIdOld = _taskId;
                            _taskId = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:TaskId - Error in setting TaskId.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("TaskId");
                }
            }
        }

        public virtual int TaskIdOld
        {
            get { return _taskIdOld; }
        }

        /// <summary>
        /// Plain string comparison; unlike DateStart, empty values are accepted.
        /// </summary>
        public string TimeStart
        {
            get { return _timeStart; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_timeStart != value)
                        {
                            _timeStartOld = _timeStart;
                            _timeStart = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:TimeStart - Error in setting TimeStart.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("TimeStart");
                }
            }
        }

        public string TimeStartOld
        {
            get { return _timeStartOld; }
        }

        /// <summary>
        /// Plain flag with no event; set through this property or by the Total setter.
        /// </summary>
        public bool TotalSetByUser
        {
            get { return _totalSetByUser; }
            set { _totalSetByUser = value; }
        }

        /// <summary>
        /// A user total also sets TotalSetByUser and, when Hours is above 0, back-calculates the
        /// rate rounded to cents. Example: Total 100 over 0.3 hours gives 333.33. The rate goes to
        /// the field directly, so it escapes the 100000 cap and ChangeTotal.
        /// </summary>
        public decimal Total
        {
            get { return _total; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_total != value)
                        {
                            if (value == 0M && _total > 0M)
                            {
                                string message = string.Format("Total overridden: Id={0} ExternalId={1} MatterId={2} LacSeqNo={3} Old Total={4} ElapsedTime={5} StaffId={6} StaffEnteredById={7} UUID={8}",
                                    Id, ExternalId, MatterId, LacSeqNumber, Total, Elapsed, StaffId, StaffEnteredById, UUIDString);
                                LogHelper.LogError(message);
                                LogHelper.LogError("Total overridden Stack trace: " + Environment.StackTrace);
                            }
                            _totalOld = _total;
                            _total = value;
                            changed = true;
                            _totalSetByUser = true;

                            // Hours is a double and is cast to decimal before dividing; with no
                            // hours the rate is kept.
                            if (Hours > 0D)
                            {
                                decimal rate = value / (decimal)Hours;
                                _rate = Math.Round(rate, 2);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to change the total of the time entry", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("Total");
                }
            }
        }

        public decimal TotalOld
        {
            get { return _totalOld; }
        }

        public long TsSeqNumber
        {
            get { return _tsSeqNumber; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_tsSeqNumber != value)
                        {
                            _tsSeqNumberOld = _tsSeqNumber;
                            _tsSeqNumber = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:TsSeqNumber - Error in setting TsSeqNumber.", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("TsSeqNumber");
                }
            }
        }

        public long TsSeqNumberOld
        {
            get { return _tsSeqNumberOld; }
        }

        /// <summary>
        /// Changing it does not recalculate Total; that happens at the next Rate, Elapsed, Units or
        /// HoursQuantity change.
        /// </summary>
        public int UnitLength
        {
            get { return _unitLength; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_unitLength != value)
                        {
                            _unitLengthOld = _unitLength;
                            _unitLength = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:UnitLength  - Error in setting UnitLength .", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("UnitLength");
                }
            }
        }

        public int UnitLengthOld
        {
            get { return _unitLengthOld; }
        }

        /// <summary>
        /// The change event is raised as "UUID", the name of the parsed property, not "UUIDString".
        /// </summary>
        public string UUIDString
        {
            get { return _uuidString; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_uuidString != value)
                        {
                            _uuidStringOld = _uuidString;
                            _uuidString = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:UUIDString  - Error in setting UUIDString .", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("UUID");
                }
            }
        }

        public string UUIDOld
        {
            get { return _uuidStringOld; }
        }

        /// <summary>
        /// Empty text or "0" means no UUID; any text that does not parse also gives Guid.Empty.
        /// </summary>
        public Guid UUID
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(UUIDString) || UUIDString.Equals("0"))
                    {
                        return Guid.Empty;
                    }

                    try
                    {
                        return new Guid(UUIDString);
                    }
                    catch (Exception)
                    {
                        return Guid.Empty;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:UUID - Error in getting UUID.", ex);
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the total without touching TotalSetByUser, the rate or TotalOld; the event still
        /// marks the entry dirty.
        /// </summary>
        public void SetTotal(decimal total)
        {
            if (_total != total)
            {
                _total = total;
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Fixed fee: Rate times hours, e.g. 300 times 0.3 = 90. Time-based: per-unit rate times
        /// units, e.g. 300 per hour, 6-minute units and 1000 s give 30 times 3 = 90. "Total" is
        /// raised even when unchanged, which marks the entry dirty.
        /// </summary>
        private void ChangeTotal()
        {
            if (IsFixedFee)
            {
                _total = Rate * HoursQuantity;
            }
            else
            {
                _total = RatePerUnit * Units;
            }
            OnPropertyChanged("Total");
        }

        public int Version
        {
            get { return _version; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_version != value)
                        {
                            _versionOld = _version;
                            _version = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:Version  - Error in setting Version .", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("Version");
                }
            }
        }

        public int VersionOld
        {
            get { return _versionOld; }
        }

        public int VersionOnServer
        {
            get { return _versionOnServer; }
            set
            {
                bool changed = false;
                try
                {
                    lock (this)
                    {
                        if (_versionOnServer != value)
                        {
                            _versionOnServerOld = _versionOnServer;
                            _versionOnServer = value;
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:VersionOnServer  - Error in setting VersionOnServer .", ex);
                }

                if (changed)
                {
                    OnPropertyChanged("VersionOnServer");
                }
            }
        }

        public int VersionOnServerOld
        {
            get { return _versionOnServerOld; }
        }

        /// <summary>
        /// Null-checked raise; a property name here decides, in TimeEntry_PropertyChanged, whether
        /// the edit marks the entry dirty.
        /// </summary>
        protected void OnPropertyChanged(string properyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(properyName));
            }
        }

        #endregion

        #region Old Implementation of IEditableObject

        /// <summary>
        /// Called by data binding when an edit starts. Copies every persisted field into its Old
        /// field; a second call while editing is ignored, so the first snapshot is kept.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            try
            {
                lock (this)
                {
                    // Prevents a nested BeginEdit from overwriting the snapshot taken at the start
                    // of the edit.
                    if (_editing)
                    {
                        return;
                    }

                    _updating = true;

                    _idOld = _id;
                    _externalIdOld = _externalId;
                    _staffIdOld = _staffId;
                    _staffEnteredByIdOld = _staffEnteredById;
                    _matterIdOld = _matterId;
                    _taskIdOld = _taskId;
                    _invoiceIdOld = _invoiceId;
                    _descriptionOld = _description;
                    _commentsOld = _comments;
                    _dateStartOld = _dateStart;
                    _timeStartOld = _timeStart;
                    _elapsedOld = _elapsed;
                    _unitLengthOld = _unitLength;
                    _rateOld = _rate;
                    _totalOld = _total;
                    _icludesTaxOld = _includesTax;
                    _isBillableOld = _isBillable;
                    _isFixedFeeOld = _isFixedFee;
                    _isFirmTimeOld = _isFirmTime;
                    _isDeletedOld = _isDeleted;
                    _isHeldOld = _isHeld;
                    _versionOld = _version;
                    _versionOnServerOld = _versionOnServer;
                    _uuidStringOld = _uuidString;
                    _tsSeqNumberOld = _tsSeqNumber;
                    _lacSeqNumberOld = _lacSeqNumber;
                    _invStatusSeqNumberOld = _invStatusSeqNumber;

                    _updating = false;

                    _editing = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntry:BeginEdit  - Error in BeginEdit .", ex);
            }
        }

        /// <summary>
        /// Restores fields directly: no PropertyChanged is raised and _isDirty is not reset, so an
        /// entry dirtied during the edit stays dirty. Nothing happens outside an edit.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            try
            {
                lock (this)
                {
                    if (!_editing)
                    {
                        return;
                    }

                    _updating = true;

                    _id = _idOld;
                    _externalId = _externalIdOld;
                    _staffId = _staffIdOld;
                    _staffEnteredById = _staffEnteredByIdOld;
                    _matterId = _matterIdOld;
                    _taskId = _taskIdOld;
                    _invoiceId = _invoiceIdOld;
                    _description = _descriptionOld;
                    _comments = _commentsOld;
                    _dateStart = _dateStartOld;
                    _timeStart = _timeStartOld;
                    _elapsed = _elapsedOld;
                    _unitLength = _unitLengthOld;
                    _rate = _rateOld;
                    _total = _totalOld;
                    _includesTax = _icludesTaxOld;
                    _isBillable = _isBillableOld;
                    _isFixedFee = _isFixedFeeOld;
                    _isFirmTime = _isFirmTimeOld;
                    _isDeleted = _isDeletedOld;
                    _isHeld = _isHeldOld;
                    _version = _versionOld;
                    _versionOnServer = _versionOnServerOld;
                    _uuidString = _uuidStringOld;
                    _tsSeqNumber = _tsSeqNumberOld;
                    _lacSeqNumber = _lacSeqNumberOld;
                    _invStatusSeqNumber = _invStatusSeqNumberOld;

                    _updating = false;

                    _editing = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("TimeEntry:CancelEdit  - Error in CancelEdit .", ex);
            }
        }

        /// <summary>
        /// Only ends the edit; the changes were applied as they were made.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            _editing = false;
        }

        #endregion

        #region Implementation of PrimaryKey

        /// <summary>
        /// Temporary store for the server values until they are to be displayed
        /// </summary>
        /// <param name="laTimeEntry"></param>
        public void UpdateTimeEntryKeys(LaTimeEntry laTimeEntry)
        {
            // Takes only the server id and sequence numbers, recording the previous values; no
            // events are raised and Refreshed is not fired. A null reply does nothing.
            if (laTimeEntry == null) { return; }

            _externalIdOld = _externalId;
            _externalId = laTimeEntry.Id;
            _lacSeqNumberOld = _lacSeqNumber;
            _lacSeqNumber = laTimeEntry.LacSeqNumber;
            _tsSeqNumberOld = _tsSeqNumber;
            _tsSeqNumber = laTimeEntry.TsSeqNumber;
            _invStatusSeqNumberOld = _invStatusSeqNumber;
            _invStatusSeqNumber = laTimeEntry.InvStatusSeqNumber;
            
            //just to make sure record is overwritten next time
            _isDirty = true;

            //don't mark the timer as dirty gives problem with PTS being updated with old values
            //when timer is running in background
        }

        #endregion

        #region Implementation of TaskPaneItem

        /// <summary>
        /// Focused is raised by Focus for a row that is not active; Refreshed is raised by Refresh,
        /// the MarkClean and MarkDirty overloads, timer changes and version updates.
        /// </summary>
        public event EventHandler Focused;
        public event EventHandler Refreshed;

        

        /// <summary>
        /// Does nothing for the row that is already active.
        /// </summary>
        public void Focus()
        {
            if (!IsActive)
            {
                OnFocused();
            }
        }

        /// <summary>
        /// An ordinary user save: Save(false).
        /// </summary>
        public override void Save()
        {
            Save(false);
        }

        public void Refresh()
        {
            OnRefreshed();
        }

        
        private void OnFocused()
        {
            if (Focused != null)
            {
                Focused(this, new EventArgs());
            }
        }

        private void OnRefreshed()
        {
            if (Refreshed != null)
            {
                Refreshed(this, new EventArgs());
            }

        }

        /// <summary>
        /// Invoiced or already deleted entries cannot be deleted.
        /// </summary>
        public bool AllowDelete
        {
            get { return !IsInvoiced && !IsDeleted; }
        }

        #endregion

        #region Timer Methods

        public bool SupportsTimer
        {
            get { return true; }
        }

        #endregion

        #region Implementation of WorkSheetItem

        /// <summary>
        /// Both members read other properties; an unparsable date gives DateTime.MinValue, and a 0
        /// column index can mean either the first column is empty or none is.
        /// </summary>
        public DateTime Start
        {
            get { return DateStartDateTime; }
        }

        public int FirstEmptyColumnIndex
        {
            get { return FirstEmptyIndex; }
        }

        #endregion
        
    }
}

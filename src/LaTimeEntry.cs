/*
 * Maps one time entry between its XML form and the application's TimeEntry object. XmlSerializer
 * fills the private fields through the TE_-named properties. ToTimeEntry then turns the flat ints
 * and strings into booleans, looked-up task, matter and staff objects, elapsed seconds and a
 * single total, and finishes with EndUpdate, Synchronize and MarkClean. The RequestHistory string
 * holds serialized RequestItems XML. The request-tracking getters parse it again on every read and
 * turn any failure into null, Guid.Empty or "Unknown" instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using Leap.Timesheet.ObjectModel.DataObjects;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Flags such as Billable, Hold and Deleted stay ints here and only become booleans in
    /// ToTimeEntry, where any value above zero counts as true.
    /// </summary>
    [Serializable, XmlRoot("TimeEntry")]
    public class LaTimeEntry
    {
        private int id;
        private int staffBilledById;
        private int staffEnteredById;
        private int matterId;
        private int taskId;
        private string description;
        private string comments;
        private string dateStart;
        private string timeStart;
        /// <summary>
        /// Expected as "hh:mm:ss" with two-digit fields, because ToTimeEntry reads it by fixed
        /// offsets 0, 3 and 6.
        /// </summary>
        private string elapsedTime;
        private decimal hours;
        private int units;
        /// <summary>
        /// A zero or negative value is reported as 6 by the UnitLength getter.
        /// </summary>
        private int unitLength;
        private decimal rate;
        private decimal totalIncTax;
        private decimal totalExTax;
        private int includesTax;
        private int billable;
        private int firmTime;
        private int hold;
        private int invoiceId;
        private int deleted;
        private string uuid;
        private int lacSeqNumber;
        private long tsSeqNumber;
        private int invStatusSeqNumber;
        /// <summary>
        /// Carried into TimeEntry.IsFixedFee, which is true when this is above zero.
        /// </summary>
        private int noTimer = 0;

        // Request UUID
        private string m_RequestUUID = string.Empty;
        /// <summary>
        /// Raw RequestItems XML. It is not cached, so every read of RequestItems,
        /// TransactionHistory, CurrentAppSource or IsRequestCompleted deserializes it again.
        /// </summary>
        private string m_RequestHistory = string.Empty;

        private int _incompleted;

       
        [XmlElement("TE_NoTimer")]
        public int NoTimer
        {
            get
            {
                return noTimer;
            }
            set
            {
                noTimer = value;
            }
        }




        [XmlElement("TE_CodeUnique")]
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        // Request UUID member
        [XmlElement("TE_RequestUUID")]
        public string RequestUUID
        {
            get
            {
                return m_RequestUUID;
            }
            set
            {
                m_RequestUUID = value;
            }
        }

        /// <summary>
        /// Null, empty and malformed RequestUUID text all yield Guid.Empty, so a caller cannot tell
        /// a missing UUID from an invalid one.
        /// </summary>
        [XmlIgnore]
        public Guid RequestUUIDObject
        {
            get
            {
                if (string.IsNullOrEmpty(m_RequestUUID))
                {
                    return Guid.Empty;
                }

                try
                {
                    return new Guid(m_RequestUUID);
                }
                catch
                {
                    return Guid.Empty; ;
                }
            }
        }

        /// <summary>
        /// Returns null when the history is empty or when deserialization throws.
        /// </summary>
        [XmlIgnore]
        public RequestItems RequestItems
        {
            get
            {
                RequestItems items = null;

                try
                {
                    if (!string.IsNullOrEmpty(m_RequestHistory))
                    {
                        items = Common.XmlHelper.Deserialize<RequestItems>(m_RequestHistory);
                    }
                }
                catch
                {
                    items = null;
                }

                return items;
            }
        }

        /// <summary>
        /// Reads RequestItems twice, so the history is deserialized twice. Any exception gives
        /// "Unknown", including the NullReferenceException from an empty or unparsable history,
        /// where RequestItems is null.
        /// </summary>
        [XmlIgnore]
        public string CurrentAppSource
        {
            get
            {
                string appSource = "Unknown";

                try
                {
                    RequestItem item = RequestItems.Items[RequestItems.MaxOrderNumber];
                    appSource = item.AppSource;
                }
                catch
                {
                    appSource = "Unknown";
                }

                return appSource;
            }
        }

        [XmlElement("TE_UUID")]
        public string UUID
        {
            get
            {
                return this.uuid;
            }
            set
            {
                this.uuid = value;
            }
        }
        /// <summary>
        /// The three sequence numbers are copied unchanged onto the TimeEntry by ToTimeEntry.
        /// </summary>
        [XmlElement("TE_UpdateSeqNum")]
        public int LacSeqNumber
        {
            get
            {
                return this.lacSeqNumber;
            }
            set
            {
                this.lacSeqNumber = value;
            }
        }
        [XmlElement("TE_TS_UpdateSeqNum")]
        public long TsSeqNumber
        {
            get
            {
                return this.tsSeqNumber;
            }
            set
            {
                this.tsSeqNumber = value;
            }
        }

        [XmlElement("TE_InvStatus_UpdateSeqNum")]
        public int InvStatusSeqNumber
        {
            get
            {
                return this.invStatusSeqNumber;
            }
            set
            {
                this.invStatusSeqNumber = value;
            }
        }

        [XmlElement("TE_Staff_BilledBy_CU")]
        public int StaffBilledById
        {
            get
            {
                return staffBilledById;
            }
            set
            {
                staffBilledById = value;
            }
        }

        [XmlElement("TE_Staff_EnteredBy_CU")]
        public int StaffEnteredById
        {
            get
            {
                return staffEnteredById;
            }
            set
            {
                staffEnteredById = value;
            }
        }

        [XmlElement("TE_Matter_CU")]
        public int MatterId
        {
            get
            {
                return matterId;
            }
            set
            {
                matterId = value;
            }
        }

        [XmlElement("TE_TaskCode_CU")]
        public int TaskId
        {
            get
            {
                return taskId;
            }
            set
            {
                taskId = value;
            }
        }

        [XmlElement("TE_Description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        [XmlElement("TE_Comments")]
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }

        /// <summary>
        /// ToTimeEntry turns the value "00/00/00" into an empty string.
        /// </summary>
        [XmlElement("TE_Date_UTC")]
        public string DateStart
        {
            get
            {
                return dateStart;
            }
            set
            {
                dateStart = value;
            }
        }

        [XmlElement("TE_StartTime")]
        public string TimeStart
        {
            get
            {
                return timeStart;
            }
            set
            {
                timeStart = value;
            }
        }

        [XmlElement("TE_ElapsedTime")]
        public string ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
            set
            {
                elapsedTime = value;
            }
        }

        [XmlElement("TE_Hours")]
        public decimal Hours
        {
            get
            {
                return hours;
            }
            set
            {
                hours = value;
            }
        }

        [XmlElement("TE_Units")]
        public int Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
            }
        }

        /// <summary>
        /// Falls back to 6 when the stored length is zero or negative. XmlSerializer writes through
        /// this getter, so a deserialized 0 is written back out as 6.
        /// </summary>
        [XmlElement("TE_UnitLength")]
        public int UnitLength
        {
            get
            {
                if (unitLength <= 0)
                {
                    return 6;
                }
                return unitLength;
            }
            set
            {
                unitLength = value;
            }
        }

        [XmlElement("TE_Rate")]
        public decimal Rate
        {
            get
            {
                return rate;
            }
            set
            {
                rate = value;
            }
        }

        /// <summary>
        /// ToTimeEntry uses only one of the two totals, chosen by IncludesTax.
        /// </summary>
        [XmlElement("TE_Total_IncTax")]
        public decimal TotalIncludingTax
        {
            get
            {
                return totalIncTax;
            }
            set
            {
                totalIncTax = value;
            }
        }

        [XmlElement("TE_Total_ExTax")]
        public decimal TotalExcludingTax
        {
            get
            {
                return totalExTax;
            }
            set
            {
                totalExTax = value;
            }
        }

        [XmlElement("TE_TaxInclusive")]
        public int IncludesTax
        {
            get
            {
                return includesTax;
            }
            set
            {
                includesTax = value;
            }
        }

        [XmlElement("TE_Billable")]
        public int Billable
        {
            get
            {
                return billable;
            }
            set
            {
                billable = value;
            }
        }

        [XmlElement("TE_FirmTime")]
        public int FirmTime
        {
            get
            {
                return firmTime;
            }
            set
            {
                firmTime = value;
            }
        }

        [XmlElement("TE_Hold")]
        public int Hold
        {
            get
            {
                return hold;
            }
            set
            {
                hold = value;
            }
        }

        [XmlElement("TE_InvoiceCU")]
        public int InvoiceId
        {
            get
            {
                return invoiceId;
            }
            set
            {
                invoiceId = value;
            }
        }

        [XmlElement("TE_Deleted")]
        public int Deleted
        {
            get
            {
                return deleted;
            }
            set
            {
                deleted = value;
            }
        }

        [XmlElement("TE_Incomplete")]
        public int Incompleted
        {
            get
            {
                return _incompleted;
            }
            set
            {
                _incompleted = value;
            }
        }

        /// <summary>
        /// Holds the raw history that all the request-tracking members parse.
        /// </summary>
        [XmlElement("TE_RequestHistory")]
        public string RequestHistory
        {
            get
            {
                return m_RequestHistory;
            }
            set
            {
                m_RequestHistory = value;
            }
        }

        /// <summary>
        /// Gives the same result as RequestItems: null on an empty or unparsable history.
        /// </summary>
        [XmlIgnore]
        public RequestItems TransactionHistory
        {
            get
            {
                RequestItems items = null;

                if (!string.IsNullOrEmpty(m_RequestHistory))
                {
                    try
                    {
                        items = Common.XmlHelper.Deserialize<RequestItems>(m_RequestHistory);
                    }
                    catch
                    {
                        items = null;
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// Builds a TimeEntry for Owner from these serialized values. The field copies sit between
        /// BeginUpdate and EndUpdate, and Synchronize then MarkClean run before the object is
        /// returned.
        /// </summary>
        public TimeEntry ToTimeEntry(Worksheet Owner)
        {
            var result = new TimeEntry(Owner, true);

            result.BeginUpdate();
            result.ExternalId = Id;
            result.Comments = Common.GeneralUtilities.Convert4DString(Comments);
            // An all-zero date means no date, so an empty string is stored instead.
            if (DateStart != "00/00/00")
                result.DateStart = DateStart;
            else
                result.DateStart = string.Empty;
            result.TimeStart = TimeStart;
            result.Description = Common.GeneralUtilities.Convert4DString(Description);
            result.UnitLength = UnitLength;
            // ElapsedTime is cut at fixed positions, so "01:30:15" gives 1 h, 30 min and 15 s,
            // which is 5415 seconds. A null, short or non-numeric value throws, and the empty
            // catch swallows it, so result.Elapsed is not assigned here.
            try
            {
                string strTime = this.ElapsedTime;
                int hours = int.Parse(strTime.Substring(0, 2));
                int mins = int.Parse(strTime.Substring(3, 2));
                int secs = int.Parse(strTime.Substring(6, 2));
                TimeSpan ts = new TimeSpan(hours, mins, secs);
                int elapsed = System.Convert.ToInt32(ts.TotalSeconds);
                result.Elapsed = elapsed;
               
            }
            catch
            {
            }

            // Each flag is true only when above zero, so negative values read as false.
            result.IncludesTax = (IncludesTax > 0);
            result.IsFirmTime = (FirmTime > 0);
            result.IsFixedFee = (NoTimer > 0);
            result.IsBillable = (Billable > 0);
            result.IsDeleted = (Deleted > 0);
            result.IsHeld = (Hold > 0);
            result.InvoiceId = InvoiceId;
            // Task and staff lookups run whatever the id is. The matter lookup is skipped when
            // MatterId is zero or negative, which leaves result.Matter untouched.
            result.Task = Application.Instance.Tasks.GetByExternalId(TaskId);
            if (MatterId > 0)
                result.Matter = Application.Instance.Matters.GetByExternalId(MatterId);
            result.StaffEnteredBy = Application.Instance.StaffMembers.GetByExternalId(StaffEnteredById);
            result.Staff = Application.Instance.StaffMembers.GetByExternalId(StaffBilledById);
            result.Rate = Rate;
            // With tax included the inclusive total is used, otherwise the exclusive one. The
            // total is set only after Rate has been assigned.
            if (result.IncludesTax)
                result.SetTotal(TotalIncludingTax);
            else
                result.SetTotal(TotalExcludingTax);

            result.UUIDString = UUID;
            result.TsSeqNumber = TsSeqNumber;
            result.LacSeqNumber = LacSeqNumber;
            result.InvStatusSeqNumber = InvStatusSeqNumber;
            // EndUpdate closes the BeginUpdate batch before Synchronize and MarkClean run.
            result.EndUpdate();
            result.Synchronize();
            result.MarkClean();
            return result;
        }

        /// <summary>
        /// Returns true only when the given UUID and the stored history are both non-empty and the
        /// parsed history contains a response for that UUID. Parse errors are logged and give
        /// false.
        /// </summary>
        public bool IsRequestCompleted(string sCurrentUUID)
        {
            bool bIsCompleted = false;

            try
            {
                if (!string.IsNullOrEmpty(sCurrentUUID) && !string.IsNullOrEmpty(m_RequestHistory))
                {
                    RequestItems rIs = Common.XmlHelper.Deserialize<RequestItems>(m_RequestHistory);

                    if (rIs != null && rIs.ContainResponse(sCurrentUUID))
                    {
                        bIsCompleted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogHelper.LogError("LaTimeEntry:IsRequestCompleted - Failed to check the request has been completed.", ex);
            }

            return bIsCompleted;
        }
    }
}

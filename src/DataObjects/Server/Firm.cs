/*
 * Holds a firm's details as an XML-serializable object and moves them between that object and the
 * firm-detail records reached through DOHelper. Load builds a Firm from the first stored record
 * and returns null when there is none or the read fails. Save maps the properties onto a new
 * FirmDetailEntity and then does one of three things: inserts it, updates the lone existing record
 * by taking that record's Id, or deletes every record and inserts afresh. A successful save
 * therefore leaves one record. Compare orders a given time against the stored resync time, to the
 * second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Xml;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Client.Data.Base;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel.DataObjects.Server
{
    /// <summary>
    /// XML element names come from the attributes, not the property names: IsResynch is written as
    /// IsReSynch and LastResyncDate as ReSynchDate. Changing an attribute therefore stops existing
    /// documents from filling that property.
    /// </summary>
    [Serializable, XmlRoot("Firm")]
    public class Firm
    {
        private int m_FirmCode = 0;
        private bool m_IsPortable = false;
        private string m_UserName = string.Empty;
        private string m_Password = string.Empty;
        private string m_LacDatabaseGuid = string.Empty;
        private string m_LacMACAddress = string.Empty;
        /// <summary>
        /// Save does not copy this flag to the entity and Load always sets it to false, so it is
        /// kept only in memory and in XML.
        /// </summary>
        private bool m_IsCreditHold = false;
        private bool m_IsLockOut = false;
        private bool m_IsResynch = false;
        /// <summary>
        /// Starts at DateTime.MaxValue, so until a date is set the getter returns that value and
        /// Compare returns 1 for an argument on any earlier day.
        /// </summary>
        private DateTime m_LastResynchDate = DateTime.MaxValue;

        [XmlElement("FirmCode")]
        public int FirmCode
        {
            get { return m_FirmCode; }
            set { m_FirmCode = value; }
        }

        [XmlElement("IsPortable")]
        public bool IsPortable
        {
            get { return m_IsPortable; }
            set { m_IsPortable = value; }
        }

        [XmlElement("UserName")]
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        [XmlElement("Password")]
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        [XmlElement("LacDatabaseGuid")]
        public string LacDatabaseGuid
        {
            get { return m_LacDatabaseGuid; }
            set { m_LacDatabaseGuid = value; }
        }

        [XmlElement("LacMacAddress")]
        public string LacMacAddress
        {
            get { return m_LacMACAddress; }
            set { m_LacMACAddress = value; }
        }

        [XmlElement("IsCreditHold")]
        public bool IsCreditHold
        {
            get { return m_IsCreditHold; }
            set { m_IsCreditHold = value; }
        }

        [XmlElement("IsLockOut")]
        public bool IsLockOut
        {
            get { return m_IsLockOut; }
            set { m_IsLockOut = value; }
        }

        [XmlElement("IsReSynch")]
        public bool IsResynch
        {
            get { return m_IsResynch; }
            set { m_IsResynch = value; }
        }

        [XmlElement("ReSynchDate")]
        public DateTime LastResyncDate
        {
            get
            {
                // A value earlier than SqlDateTime.MinValue, the smallest a SQL Server datetime
                // holds, such as DateTime.MinValue, is raised to it and written back to the field
                // before being returned.
                if (m_LastResynchDate < SqlDateTime.MinValue.Value)
                {
                    m_LastResynchDate = SqlDateTime.MinValue.Value;
                }
                return m_LastResynchDate;
            }
            set
            {
                // This tests the value already stored, not the incoming one. The incoming value is
                // kept as given and is raised to the minimum only when the getter next reads it.
                if (m_LastResynchDate < SqlDateTime.MinValue.Value)
                {
                    m_LastResynchDate = SqlDateTime.MinValue.Value;
                }
                m_LastResynchDate = value;
            }
        }

        public void Save()
        {
            FirmDetailEntity firm = new FirmDetailEntity();
            firm.Id = 0;
            firm.FirmCode = FirmCode;
            firm.IsLockedOut = IsLockOut;
            firm.LacDatabaseGuid = LacDatabaseGuid;
            firm.LacMacAddress = LacMacAddress;
            // Read through the getter, so a date below the SQL minimum is saved as that minimum.
            firm.ResynchDate = LastResyncDate;
            firm.Password = Password;
            firm.UserName = UserName;
            firm.Portability = IsPortable;
            firm.IsResynch = IsResynch;
            List<FirmDetailEntity> li = DOHelper.GetAllFirmDetail();
            // A null list writes nothing; with exactly one record the update also needs that
            // record to be non-null.
            if (li != null)
            {
                if (li.Count == 0)
                {
                    //just add
                    DOHelper.Save(firm);
                }
                else if (li.Count == 1)
                {
                    FirmDetailEntity re = li.ElementAt(0);
                    if (re != null)
                    {
                        //update the record
                        firm.Id = re.Id;
                        DOHelper.Update(firm);
                    }
                }
                else
                {
                    //delete all
                    for (int f = 0; f < li.Count; f++)
                    {
                        // Every existing record is deleted first, so the single insert below
                        // leaves exactly one record.
                        FirmDetailEntity delFirm = li.ElementAt(f);
                        if (delFirm != null)
                        {
                            DOHelper.Delete(delFirm);
                        }
                    }
                    //insert new record
                    DOHelper.Save(firm);
                }
            }
        }
        public static Firm Load()
        {
            Firm f = null;
            try
            {
                //Get the Data from the database
                List<FirmDetailEntity> li = DOHelper.GetAllFirmDetail();
                // Only the first record is used; any further records are ignored.
                if (li != null && li.Count > 0)
                {
                    FirmDetailEntity ef = li.ElementAt(0);
                    if (ef != null)
                    {
                        f = new Firm();
                        f.FirmCode = Convert.ToInt32(ef.FirmCode);
                        f.IsCreditHold = false;
                        f.IsLockOut = ef.IsLockedOut;
                        f.IsPortable = ef.Portability;
                        f.LacDatabaseGuid = ef.LacDatabaseGuid;
                        f.LacMacAddress = ef.LacMacAddress;
                        f.LastResyncDate = ef.ResynchDate;
                        f.IsResynch = ef.IsResynch;
                        f.UserName = ef.UserName;
                        f.Password = ef.Password;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a null return means either no record or a
                // failed load.
                LogHelper.LogError("Firm:Load - Failed to load data", ex);
            }
            return f;
        }

        public int Compare(DateTime dtToBeCompared)
        {
            // Take the dates and compare them to figure out which one is later
            int result = -999;
            // Reads the field directly, bypassing the getter's clamp, and checks date, hour,
            // minute, then second, ignoring fractions. On the same day, stored 10:15:30.2 against
            // an argument of 10:15:30.9 gives 0, and an argument of 10:15:45 gives -1, meaning the
            // argument is later. The -999 start value is always replaced.
            if (dtToBeCompared.Date > m_LastResynchDate.Date)
            {
                result = -1;
            }
            else if (dtToBeCompared.Date < m_LastResynchDate.Date)
            {
                result = 1;
            }
            else if (dtToBeCompared.Hour > m_LastResynchDate.Hour)
            {
                result = -1;
            }
            else if (dtToBeCompared.Hour < m_LastResynchDate.Hour)
            {
                result = 1;
            }
            else if (dtToBeCompared.Minute > m_LastResynchDate.Minute)
            {
                result = -1;
            }
            else if (dtToBeCompared.Minute < m_LastResynchDate.Minute)
            {
                result = 1;
            }
            else if (dtToBeCompared.Second > m_LastResynchDate.Second)
            {
                result = -1;
            }
            else if (dtToBeCompared.Second < m_LastResynchDate.Second)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }

            // Return the result
            return result;
        }
    }
}

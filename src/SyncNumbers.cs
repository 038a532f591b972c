/*
 * Holds one integer counter per kind of synchronised data, such as clients, matters, staff,
 * special fees, ledgers and payment methods, plus a list of per-staff timesheet counters, all
 * shaped for XmlSerializer. The root attribute and the element attribute on each property make an
 * instance serialize to a single element whose children are named after the properties. A fresh
 * instance starts every counter at zero and the timesheet list empty. Every property is a plain
 * get and set with no checks, so any int, negative included, is stored as given.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot]
    public class SyncNumbers
    {
        /// <summary>
        /// Each of these counters stays at zero until it is set or read back from XML; the class
        /// itself never advances or compares them.
        /// </summary>
        private int _clientSyncNumber;
        private int _matterCategorySyncNumber;
        private int _taskSyncNumber;
        private int _matterTypeSyncNumber;
        private int _matterSyncNumber;
        private int _matterFinancialSyncNumber;
        private int _profileSyncNumber;
        private int _staffSyncNumber;
        private int _specialFeeSyncNumber;
        private int _clientSpecialFeeSyncNumber;
        private int _autoTimeMappingSyncNumber;
        private int _paymentMethodSyncNumber;
        private int _officeLedgerSyncNumber;
        private int _trustAccountSyncNumber;
        private int _trustLedgerSyncNumber;
        /// <summary>
        /// Created up front so callers can add per-staff entries straight away; the setter below
        /// can still replace the whole list, null included.
        /// </summary>
        private List<TimesheetSyncNumber> _timesheetSyncNumbers = new List<TimesheetSyncNumber>();

        /// <summary>
        /// The element attribute takes the property name as the element name, so renaming any of
        /// these properties changes the XML they read and write.
        /// </summary>
        [XmlElement]
        public int AutoTimeMappingSyncNumber
        {
            get { return _autoTimeMappingSyncNumber; }
            set { _autoTimeMappingSyncNumber = value; }
        }

        [XmlElement]
        public int SpecialFeeSyncNumber
        {
            get { return _specialFeeSyncNumber; }
            set { _specialFeeSyncNumber = value; }
        }

        [XmlElement]
        public int ClientSpecialFeeSyncNumber
        {
            get { return _clientSpecialFeeSyncNumber; }
            set { _clientSpecialFeeSyncNumber = value; }
        }

        [XmlElement]
        public int ProfileSyncNumber
        {
            get { return _profileSyncNumber; }
            set { _profileSyncNumber = value; }
        }
        [XmlElement]
        public int ClientSyncNumber
        {
            get { return _clientSyncNumber; }
            set { _clientSyncNumber = value; }
        }
        [XmlElement]
        public int TaskSyncNumber
        {
            get { return _taskSyncNumber; }
            set { _taskSyncNumber = value; }
        }
        [XmlElement]
        public int MatterCategorySyncNumber
        {
            get { return _matterCategorySyncNumber; }
            set { _matterCategorySyncNumber = value; }
        }
        [XmlElement]
        public int MatterTypeSyncNumber
        {
            get { return _matterTypeSyncNumber; }
            set { _matterTypeSyncNumber = value; }
        }
        [XmlElement]
        public int MatterSyncNumber
        {
            get { return _matterSyncNumber; }
            set { _matterSyncNumber = value; }
        }
        [XmlElement]
        public int MatterFinancialSyncNumber
        {
            get { return _matterFinancialSyncNumber; }
            set { _matterFinancialSyncNumber = value; }
        }
        [XmlElement]
        public int StaffSyncNumber
        {
            get { return _staffSyncNumber; }
            set { _staffSyncNumber = value; }
        }
        [XmlElement]
        public int OfficeLedgerSyncNumber
        {
            get { return _officeLedgerSyncNumber; }
            set { _officeLedgerSyncNumber = value; }
        }

        [XmlElement]
        public int TrustAccountSyncNumber
        {
            get { return _trustAccountSyncNumber; }
            set { _trustAccountSyncNumber = value; }
        }

        [XmlElement]
        public int TrustLedgerSyncNumber
        {
            get { return _trustLedgerSyncNumber; }
            set { _trustLedgerSyncNumber = value; }
        }

        /// <summary>
        /// Serializes as a TimesheetSyncNumbers wrapper element holding one TimesheetSyncNumber
        /// element per entry, in list order; nothing here stops two entries from sharing a StaffId.
        /// </summary>
        [XmlArrayItemAttribute(typeof(TimesheetSyncNumber))]
        public List<TimesheetSyncNumber> TimesheetSyncNumbers
        {
            get { return _timesheetSyncNumbers; }
            set { _timesheetSyncNumbers = value; }
        }

        //PaymentMethod
        [XmlElement]
        public int PaymentMethodSyncNumber
        {
            get { return _paymentMethodSyncNumber; }
            set { _paymentMethodSyncNumber = value; }
        }
    }
}

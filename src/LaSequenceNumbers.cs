/*
 * Carries one int per *_MaxSeqNum element in a single XML document, as the highest update sequence
 * number for each kind of record. Each property is a plain get/set over its own field with no
 * checks, so any int, negatives included, is kept as given, and fields never set stay 0. The class
 * is also marked [Serializable], so runtime serialization can carry it by its fields rather than
 * by the XML names.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[Serializable]
	[XmlRoot("LAC_TimeSheet_SequenceNumbers")]
	public class LaSequenceNumbers
	{
		private int _profileSeqNum;
		private int _timeEntriesSeqNum;
		private int _invoiceTimeEntrySeqNum;
		private int _mattersSeqNum;
		private int _matterFinanceSeqNum;
		private int _staffSeqNum;
		private int _taskSeqNum;
		private int _clientSeqNum;
		private int _matterTypeSeqNum;
		private int _matterCatSeqNum;
		private int _specialFeeSequenceNumber;
		private int _clientSpecialFeeSequenceNumber;
		private int _paymentMethodSequenceNumber;
		private int _officeLedgerSequenceNumber;
		private int _trustAccountSequenceNumber;
		private int _trustLedgerSequenceNumber;

		/// <summary>
		/// The cost-recovery counters come in a pair, like the time-entry ones: one for the records
		/// and one for their invoice-status element.
		/// </summary>
		private int m_CostRecoveriesSeqNumber;
		private int m_CostRecoveriesInvSeqNumber;

		/// <summary>
		/// The property and element names differ here: ProfileSequenceNumber reads and writes
		/// TaskCodeProfiles_MaxSeqNum, so code and XML have to be matched by attribute, not by
		/// name.
		/// </summary>
		[XmlElement("TaskCodeProfiles_MaxSeqNum")]
		public int ProfileSequenceNumber
		{
			get { return _profileSeqNum; }
			set { _profileSeqNum = value; }
		}

		[XmlElement("TimeEntries_MaxSeqNum")]
		public int TimeEntriesSequenceNumber
		{
			get { return _timeEntriesSeqNum; }
			set { _timeEntriesSeqNum = value; }
		}

		/// <summary>
		/// This maps to TimeEntriesInvStatus_MaxSeqNum, a separate counter from
		/// TimeEntries_MaxSeqNum above; neither is derived from the other here.
		/// </summary>
		[XmlElement("TimeEntriesInvStatus_MaxSeqNum")]
		public int InvoiceTimeEntrySequenceNumber
		{
			get { return _invoiceTimeEntrySeqNum; }
			set { _invoiceTimeEntrySeqNum = value; }
		}

		[XmlElement("Matters_MaxSeqNum")]
		public int MatterSequenceNumber
		{
			get { return _mattersSeqNum; }
			set { _mattersSeqNum = value; }
		}

		/// <summary>
		/// The XML name is shortened to MatterFin while the property spells out MatterFinancials.
		/// </summary>
		[XmlElement("MatterFin_MaxSeqNum")]
		public int MatterFinancialsSequenceNumber
		{
			get { return _matterFinanceSeqNum; }
			set { _matterFinanceSeqNum = value; }
		}

		[XmlElement("Staff_MaxSeqNum")]
		public int StaffSequenceNumber
		{
			get { return _staffSeqNum; }
			set { _staffSeqNum = value; }
		}

		[XmlElement("TaskCodes_MaxSeqNum")]
		public int TaskSequenceNumber
		{
			get { return _taskSeqNum; }
			set { _taskSeqNum = value; }
		}

		[XmlElement("Client_MaxSeqNum")]
		public int ClientSequenceNumber
		{
			get { return _clientSeqNum; }
			set { _clientSeqNum = value; }
		}

		[XmlElement("MatterType_MaxSeqNum")]
		public int MatterTypeSequenceNumber
		{
			get { return _matterTypeSeqNum; }
			set { _matterTypeSeqNum = value; }
		}

		[XmlElement("MatterCategory_MaxSeqNum")]
		public int MatterCategorySequenceNumber
		{
			get { return _matterCatSeqNum; }
			set { _matterCatSeqNum = value; }
		}

		[XmlElement("SpecialFeeSchedule_MaxSeqNum")]
		public int SpecialFeeSequenceNumber
		{
			get { return _specialFeeSequenceNumber; }
			set { _specialFeeSequenceNumber = value; }
		}

		/// <summary>
		/// Client_SpecialFees_MaxSeqNum is a separate counter from SpecialFeeSchedule_MaxSeqNum,
		/// and each is read on its own.
		/// </summary>
		[XmlElement("Client_SpecialFees_MaxSeqNum")]
		public int ClientSpecialFeeSequenceNumber
		{
			get { return _clientSpecialFeeSequenceNumber; }
			set { _clientSpecialFeeSequenceNumber = value; }
		}

		[XmlElement("PaymentMethod_MaxSeqNum")]
		public int PaymentMethodSequenceNumber
		{
			get { return _paymentMethodSequenceNumber; }
			set { _paymentMethodSequenceNumber = value; }
		}

		[XmlElement("OfficeLedger_MaxSeqNum")]
		public int OfficeLedgerSequenceNumber
		{
			get { return _officeLedgerSequenceNumber; }
			set { _officeLedgerSequenceNumber = value; }
		}

		[XmlElement("TrustAccount_MaxSeqNum")]
		public int TrustAccountSequenceNumber
		{
			get { return _trustAccountSequenceNumber; }
			set { _trustAccountSequenceNumber = value; }
		}

		[XmlElement("TrustLedger_MaxSeqNum")]
		public int TrustLedgerSequenceNumber
		{
			get { return _trustLedgerSequenceNumber; }
			set { _trustLedgerSequenceNumber = value; }
		}

		/// <summary>
		/// A property can be renamed without affecting the XML as long as its XmlElement name
		/// stays. Changing an element name stops documents that use the previous name from filling
		/// that value, and it then stays 0.
		/// </summary>
		[XmlElement("CostRecoveries_MaxSeqNum")]
		public int CostRecoveriesSeqNumber 
		{
			get { return m_CostRecoveriesSeqNumber; }
			set { m_CostRecoveriesSeqNumber = value; }
		}

		[XmlElement("CostRecoveriesInvStatus_MaxSeqNum")]
		public int CostRecoveriesInvSeqNumber
		{
			get { return m_CostRecoveriesInvSeqNumber; }
			set { m_CostRecoveriesInvSeqNumber = value; }
		}
	}
}

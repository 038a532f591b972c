/*
 * Stores a staff id and four integer counters named after timesheets, invoices and cost recoveries
 * for that staff member, shaped for XmlSerializer as one entry in the SyncNumbers timesheet list.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot]
	public class TimesheetSyncNumber
	{
		#region Fields

		int m_StaffId;
		int m_InvoiceSyncNumber;
		int m_SyncNumber;
		int m_CostRecoveriesSequenceNumber;
		int m_CostRecoveriesInvoiceSequenceNumber;

		#endregion

		#region Properties

		[XmlElement]
		public int StaffId
		{
			get { return m_StaffId; }
			set { m_StaffId = value; }
		}

		[XmlElement]
		public int SyncNumber
		{
			get { return m_SyncNumber; }
			set { m_SyncNumber = value; }
		}

		[XmlElement]
		public int InvoiceSyncNumber
		{
			get { return m_InvoiceSyncNumber; }
			set { m_InvoiceSyncNumber = value; }
		}

		[XmlElement]
		public int CostRecoveriesSequenceNumber
		{
			get { return m_CostRecoveriesSequenceNumber; }
			set { m_CostRecoveriesSequenceNumber = value; }
		}

		[XmlElement]
		public int CostRecoveriesInvoiceSequenceNumber
		{
			get { return m_CostRecoveriesInvoiceSequenceNumber; }
			set { m_CostRecoveriesInvoiceSequenceNumber = value; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to build an instance on load; it
		/// leaves every field, StaffId included, at zero.
		/// </summary>
		public TimesheetSyncNumber()
		{
		}
		/// <summary>
		/// Sets only StaffId, so every counter for that staff member starts at zero.
		/// </summary>
		public TimesheetSyncNumber(int iStaffId)
		{
			m_StaffId = iStaffId;
		}

		#endregion
	}
}

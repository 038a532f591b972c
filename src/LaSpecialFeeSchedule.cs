/*
 * Holds one special fee schedule entry as SpecialFeeSchedule XML. It pairs a staff member and a
 * task code, each carried both as an int reference and as display text, with a billing rate.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("SpecialFeeSchedule")]
	public class LaSpecialFeeSchedule
	{
		private int		_id;
		/// <summary>
		/// The string fields start as empty strings rather than null. As a result, XmlSerializer
		/// writes an empty element for an unset description, staff name or task code instead of
		/// leaving the element out.
		/// </summary>
		private string	_description = string.Empty;
		private int		_unitLength;
		private int		_sequenceNumber;
		private int		_isDeleted;
		private int		_staffId;
		private string	_staffName = string.Empty;
		private int		_taskId;
		private string	_taskCode = string.Empty;
		private int		_billingRateNumber;
		private decimal _billingRate;

		[XmlElement("SFS_CodeUnique")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlElement("SFS_UpdateSeqNum")]
		public int SequenceNumber
		{
			get { return _sequenceNumber; }
			set { _sequenceNumber = value; }
		}

		[XmlElement("SFS_Deleted")]
		public int IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}

		[XmlElement("SFS_Description")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[XmlElement("SFS_StaffCU")]
		public int StaffId
		{
			get { return _staffId; }
			set { _staffId = value; }
		}

		[XmlElement("SFS_StaffName")]
		public string StaffName
		{
			get { return _staffName; }
			set { _staffName = value; }
		}

		[XmlElement("SFS_TaskCodeCU")]
		public int TaskId
		{
			get { return _taskId; }
			set { _taskId = value; }
		}

		[XmlElement("SFS_TaskCode")]
		public string TaskCode
		{
			get { return _taskCode; }
			set { _taskCode = value; }
		}

		/// <summary>
		/// BillingRateNumber and BillingRate are stored side by side and never checked against each
		/// other here; setting one does not update the other.
		/// </summary>
		[XmlElement("SFS_BillingRateNumber")]
		public int BillingRateNumber
		{
			get { return _billingRateNumber; }
			set { _billingRateNumber = value; }
		}

		[XmlElement("SFS_BillingRate")]
		public decimal BillingRate
		{
			get { return _billingRate; }
			set { _billingRate = value; }
		}

		[XmlElement("SFS_UnitLength")]
		public int UnitLength
		{
			get { return _unitLength; }
			set { _unitLength = value; }
		}
	}
}

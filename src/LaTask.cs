/*
 * Maps one task code to Task XML, with its profile, matter category and matter type references,
 * billing flags and a rate. Every yes-or-no setting is an int rather than a bool, so the class
 * keeps any integer it is given. It stores values and has no other logic.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[Serializable]
	[XmlRoot("Task")]
	public class LaTask
	{
		private int _id;
		private int _profileId;
		private string _profileName;
		private string _code;
		private string _description;
		private int _deleted;
		private int _matterCategoryId;
		private int _matterTypeId;
		private int _isBillable;
		private int _isFirmTime;
		private int _includesTax;
		private int _rateNumber;
		private decimal _rateValue;
		private int _type;
		private decimal _defaultHoursQuantity;
		private int _isPersonalExpense;
		private int _isFixedFee;
		private int m_IsSupplierOrder;

		/// <summary>
		/// IsFixedFee reads and writes Task_TimeActivity_NoTimer. The element name does not contain
		/// FixedFee, so trace this value by its attribute rather than by name.
		/// </summary>
		[XmlElement("Task_TimeActivity_NoTimer")]
		public int IsFixedFee
		{
			get { return _isFixedFee; }
			set { _isFixedFee = value; }
		}

		[XmlElement("Task_CodeUnique")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// The task carries the profile id and the profile name as separate fields; changing one
		/// does not change the other.
		/// </summary>
		[XmlElement("Task_Profile_CU")]
		public int ProfileId
		{
			get { return _profileId; }
			set { _profileId = value; }
		}

		[XmlElement("Task_Profile_Name")]
		public string ProfileName
		{
			get { return _profileName; }
			set { _profileName = value; }
		}

		[XmlElement("Task_TaskCode")]
		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		/// <summary>
		/// Type is a plain int, with no enum or range check here.
		/// </summary>
		[XmlElement("Task_Type")]
		public int Type
		{
			get { return _type; }
			set { _type = value; }
		}

		[XmlElement("Task_Description")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// This flag is named Deleted here, while the other classes in this model call the same
		/// kind of flag IsDeleted.
		/// </summary>
		[XmlElement("Task_Deleted")]
		public int Deleted
		{
			get { return _deleted; }
			set { _deleted = value; }
		}

		[XmlElement("Task_Group_MattCatCU")]
		public int MatterCategoryId
		{
			get { return _matterCategoryId; }
			set { _matterCategoryId = value; }
		}

		[XmlElement("Task_Group_MattTypeCU")]
		public int MatterTypeId
		{
			get { return _matterTypeId; }
			set { _matterTypeId = value; }
		}

		[XmlElement("Task_Billable")]
		public int IsBillable
		{
			get { return _isBillable; }
			set { _isBillable = value; }
		}

		[XmlElement("Task_FirmTime")]
		public int IsFirmTime
		{
			get { return _isFirmTime; }
			set { _isFirmTime = value; }
		}

		[XmlElement("Task_Rate_IncludesTax")]
		public int IncludesTax
		{
			get { return _includesTax; }
			set { _includesTax = value; }
		}

		/// <summary>
		/// RateNumber and RateValue are independent: setting the number does not look up or change
		/// the value.
		/// </summary>
		[XmlElement("Task_Rate_Number")]
		public int RateNumber
		{
			get { return _rateNumber; }
			set { _rateNumber = value; }
		}

		[XmlElement("Task_Rate_Value")]
		public decimal RateValue
		{
			get { return _rateValue; }
			set { _rateValue = value; }
		}

		/// <summary>
		/// DefaultHoursQuantity is a decimal, so fractional hours such as 0.25 are kept exactly.
		/// </summary>
		[XmlElement("Task_HoursQuantity")]
		public decimal DefaultHoursQuantity
		{
			get { return _defaultHoursQuantity; }
			set { _defaultHoursQuantity = value; }
		}

		[XmlElement("Task_PersonalExpense")]
		public int IsPersonalExpense
		{
			get { return _isPersonalExpense; }
			set { _isPersonalExpense = value; }
		}

		[XmlElement("Task_SupplierOrder")]
		public int IsSupplierOrder
		{
			get { return m_IsSupplierOrder; }
			set { m_IsSupplierOrder = value; }
		}
	}
}

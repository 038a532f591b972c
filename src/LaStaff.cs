/*
 * Describes one staff member as LAC_TimeSheet_StaffDetails XML: names, login details, six billing
 * rates with a default rate number, and nested budget and security elements. The budget and
 * security objects are serialized as child elements through their own classes.
 * StaffSecurityXmlString builds a separate raw string form of the security part by hand.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[Serializable]
	[XmlRoot("LAC_TimeSheet_StaffDetails")]
	public class LaStaff
	{
		private LaStaffSecurity m_StaffSecurity;
		private int				id;
		private string			firstName;
		private string			lastName;
		private string			username;
		private string			initials;
		private string			machineName;
		private string			password;
		private decimal			billingRate1;
		private decimal			billingRate2;
		private decimal			billingRate3;
		private decimal			billingRate4;
		private decimal			billingRate5;
		private decimal			billingRate6;
		private int				defaultBillingRate;
		private LaStaffBudget	budget;
		private int				_isDeleted;

		[XmlElement("Staff_CodeUnique")]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		[XmlElement("Staff_FirstName")]
		public string FirstName
		{
			get { return firstName; }
			set { firstName = value; }
		}

		[XmlElement("Staff_LastName")]
		public string LastName
		{
			get { return lastName; }
			set { lastName = value; }
		}

		/// <summary>
		/// UserName is bound to Staff_FullName rather than to a user-name element, so the XML name
		/// and the property name do not match.
		/// </summary>
		[XmlElement("Staff_FullName")]
		public string UserName
		{
			get { return username; }
			set { username = value; }
		}

		[XmlElement("Staff_Initials")]
		public string Initials
		{
			get { return initials; }
			set { initials = value; }
		}

		[XmlElement("Staff_ComputerName")]
		public string MachineName
		{
			get { return machineName; }
			set { machineName = value; }
		}

		[XmlElement("Staff_Password")]
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		[XmlElement("Staff_BillingRate_1")]
		public decimal BillingRate1
		{
			get { return billingRate1; }
			set { billingRate1 = value; }
		}

		[XmlElement("Staff_BillingRate_2")]
		public decimal BillingRate2
		{
			get { return billingRate2; }
			set { billingRate2 = value; }
		}

		[XmlElement("Staff_BillingRate_3")]
		public decimal BillingRate3
		{
			get { return billingRate3; }
			set { billingRate3 = value; }
		}

		[XmlElement("Staff_BillingRate_4")]
		public decimal BillingRate4
		{
			get { return billingRate4; }
			set { billingRate4 = value; }
		}

		[XmlElement("Staff_BillingRate_5")]
		public decimal BillingRate5
		{
			get { return billingRate5; }
			set { billingRate5 = value; }
		}

		[XmlElement("Staff_BillingRate_6")]
		public decimal BillingRate6
		{
			get { return billingRate6; }
			set { billingRate6 = value; }
		}

		/// <summary>
		/// This holds a rate number, not an amount. The six rates above are separate properties
		/// rather than an array, and nothing in this class picks a rate by this number.
		/// </summary>
		[XmlElement("Staff_DefaultBillingRateNumber")]
		public int DefaultBillingRate
		{
			get { return defaultBillingRate; }
			set { defaultBillingRate = value; }
		}

		[XmlElement("LAC_Staff_Budget", typeof (LaStaffBudget))]
		public LaStaffBudget Budget
		{
			get { return budget; }
			set { budget = value; }
		}

		[XmlElement("LAC_Staff_Security", typeof (LaStaffSecurity))]
		public LaStaffSecurity StaffSecurity
		{
			get { return m_StaffSecurity; }
			set { m_StaffSecurity = value; }
		}

		[XmlElement("Staff_Deleted")]
		public int IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}

		/// <summary>
		/// This property has no setter, so XmlSerializer neither writes nor reads it. The security
		/// XML is concatenated, without escaping, inside fixed LAC_Staff_Security tags. With no
		/// security object set, the result is just the empty pair of tags, never null.
		/// </summary>
		public string StaffSecurityXmlString
		{
			get
			{
				string returnValue = "<LAC_Staff_Security>";

				if (m_StaffSecurity != null)
				{
					returnValue += m_StaffSecurity.SecurityXml;
				}

				returnValue += "</LAC_Staff_Security>";

				return returnValue;
			}
		}
	}
}

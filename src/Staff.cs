/*
 * Models a staff member: names, login details, six bill rates with a default selector, daily
 * budget figures and a security XML string. Each property setter raises PropertyChanged, and
 * IEditableObject snapshots most fields on BeginEdit so that CancelEdit can roll them back. The
 * rate helpers translate between rate numbers, the configured rate names in
 * Application.Instance.BillingRateNames, and amounts. The budget helpers scale the daily figures
 * to weeks and months, and the security helpers parse StaffSecurity on every read to look for
 * given Security_Id values.
 */
namespace Leap.Timesheet.ObjectModel
{
    #region using declarations
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;

    using Leap.Timesheet.Common;
    #endregion

    public class Staff : ItemBase, System.ComponentModel.IEditableObject, INotifyPropertyChanged, IPrimaryKey
    {
        #region PropertyChangedEventHandler (Event Handler)

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Fires the property changed notification.
        /// </summary>
        /// <param name="propName">Name of the prop.</param>
        private void FirePropertyChangedNotification(string propName)
        {
            // Listeners receive the name string exactly as passed, so each setter must pass its
            // own property's name.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region IEditableObject Members
        /// <summary>
        /// Fields come in pairs: the live value, and an Old copy that BeginEdit writes and
        /// CancelEdit reads back.
        /// </summary>
        private int _id = new Int32();
        private int _idOld = new Int32();
        private string _firstName = string.Empty;
        private string _firstNameOld = string.Empty;
        private string _lastName = string.Empty;
        private string _lastNameOld = string.Empty;
        private string _middleName = string.Empty;
        private string _middleNameOld = string.Empty;
        private string _username = string.Empty;
        private string _usernameOld = string.Empty;
        private string _password = string.Empty;
        private string _passwordOld = string.Empty;
        private string _initials = string.Empty;
        private string _initialsOld = string.Empty;
        private int _externalId = new Int32();
        private int _externalIdOld = new Int32();
        private decimal _billRate1 = new Decimal();
        private decimal _billRate1Old = new Decimal();
        private decimal _billRate2 = new Decimal();
        private decimal _billRate2Old = new Decimal();
        private decimal _billRate3 = new Decimal();
        private decimal _billRate3Old = new Decimal();
        private decimal _billRate4 = new Decimal();
        private decimal _billRate4Old = new Decimal();
        private decimal _billRate5 = new Decimal();
        private decimal _billRate5Old = new Decimal();
        private decimal _billRate6 = new Decimal();
        private decimal _billRate6Old = new Decimal();
        private int _defaultBillRate = new int();
        private int _defaultBillRateOld = new int();
        private bool _isDeleted = new bool();
        private bool _isDeletedOld = new bool();
        private string _machineName = string.Empty;
        private string _machineNameOld = string.Empty;
        private double _budgetDailyBillHours = new double();
        private double _budgetDailyBillHoursOld = new double();
        private double _budgetDailyNonBillHours = new double();
        private double _budgetDailyNonBillHoursOld = new double();
        private decimal _budgetDailyRate = new Decimal();
        private decimal _budgetDailyRateOld = new Decimal();
        /// <summary>
        /// This field has no Old partner, so BeginEdit and CancelEdit leave StaffSecurity
        /// untouched.
        /// </summary>
        private string m_StaffSecurityXml = string.Empty;

        /// <summary>
        /// True after BeginEdit until EndEdit or CancelEdit; it stops a second BeginEdit from
        /// overwriting the snapshot.
        /// </summary>
        private bool m_Editing;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                FirePropertyChangedNotification("Id");
            }
        }

        public int ExternalId
        {
            get
            {
                return _externalId;
            }
            set
            {
                _externalId = value;
                FirePropertyChangedNotification("ExternalId");
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                FirePropertyChangedNotification("FirstName");
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                FirePropertyChangedNotification("LastName");
            }
        }

        public string MiddleName
        {
            get
            {
                return _middleName;
            }
            set
            {
                _middleName = value;
                FirePropertyChangedNotification("MiddleName");
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                FirePropertyChangedNotification("Username");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                FirePropertyChangedNotification("Password");
            }
        }

        public string Initials
        {
            get
            {
                return _initials;
            }
            set
            {
                _initials = value;
                FirePropertyChangedNotification("Initials");
            }
        }

        public decimal BillRate1
        {
            get
            {
                return _billRate1;
            }
            set
            {
                _billRate1 = value;
                FirePropertyChangedNotification("BillRate1");
            }
        }

        public decimal BillRate2
        {
            get
            {
                return _billRate2;
            }
            set
            {
                _billRate2 = value;
                FirePropertyChangedNotification("BillRate2");
            }
        }

        public decimal BillRate3
        {
            get
            {
                return _billRate3;
            }
            set
            {
                _billRate3 = value;
                FirePropertyChangedNotification("BillRate3");
            }
        }

        public decimal BillRate4
        {
            get
            {
                return _billRate4;
            }
            set
            {
                _billRate4 = value;
                FirePropertyChangedNotification("BillRate4");
            }
        }

        public decimal BillRate5
        {
            get
            {
                return _billRate5;
            }
            set
            {
                _billRate5 = value;
                FirePropertyChangedNotification("BillRate5");
            }
        }

        public decimal BillRate6
        {
            get
            {
                return _billRate6;
            }
            set
            {
                _billRate6 = value;
                FirePropertyChangedNotification("BillRate6");
            }
        }

        /// <summary>
        /// DefaultRate reads this as 1 to 6 to pick BillRate1 through BillRate6; any other value
        /// makes DefaultRate return 0.
        /// </summary>
        public int DefaultBillRate
        {
            get
            {
                return _defaultBillRate;
            }
            set
            {
                _defaultBillRate = value;
                FirePropertyChangedNotification("DefaultBillRate");
            }
        }

        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                _isDeleted = value;
                FirePropertyChangedNotification("IsDeleted");
            }
        }

        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                _machineName = value;
                FirePropertyChangedNotification("MachineName");
            }
        }

        public double BudgetDailyBillHours
        {
            get
            {
                return _budgetDailyBillHours;
            }
            set
            {
                _budgetDailyBillHours = value;
                FirePropertyChangedNotification("BudgetDailyBillHours");
            }
        }

        public double BudgetDailyNonBillHours
        {
            get
            {
                return _budgetDailyNonBillHours;
            }
            set
            {
                _budgetDailyNonBillHours = value;
                FirePropertyChangedNotification("BudgetDailyNonBillHours");
            }
        }

        public decimal BudgetDailyRate
        {
            get
            {
                return _budgetDailyRate;
            }
            set
            {
                _budgetDailyRate = value;
                FirePropertyChangedNotification("BudgetDailyRate");
            }
        }

        /// <summary>
        /// Raw XML text; CanViewOthers and SecurityIdExists parse it on every read, so nothing
        /// derived from it is cached when it changes.
        /// </summary>
        public string StaffSecurity
        {
            get
            {
                return m_StaffSecurityXml;
            }
            set
            {
                m_StaffSecurityXml = value;
                FirePropertyChangedNotification("StaffSecurity");
            }
        }

        void IEditableObject.BeginEdit()
        {
            // Only the first call of an edit takes the snapshot; nested calls keep the one already
            // taken.
            if (m_Editing == false)
            {
                _idOld = _id;
                _externalIdOld = _externalId;
                _firstNameOld = _firstName;
                _lastNameOld = _lastName;
                _middleNameOld = _middleName;
                _usernameOld = _username;
                _passwordOld = _password;
                _initialsOld = _initials;
                _billRate1Old = _billRate1;
                _billRate2Old = _billRate2;
                _billRate3Old = _billRate3;
                _billRate4Old = _billRate4;
                _billRate5Old = _billRate5;
                _billRate6Old = _billRate6;
                _defaultBillRateOld = _defaultBillRate;
                _isDeletedOld = _isDeleted;
                _machineNameOld = _machineName;
                _budgetDailyBillHoursOld = _budgetDailyBillHours;
                _budgetDailyNonBillHoursOld = _budgetDailyNonBillHours;
                _budgetDailyRateOld = _budgetDailyRate;
            }
            m_Editing = true;
        }

        void IEditableObject.CancelEdit()
        {
            // Without a prior BeginEdit nothing is restored and only the flag is cleared. Restored
            // fields are written directly, so no PropertyChanged fires.
            if (m_Editing == true)
            {
                _id = _idOld;
                _externalId = _externalIdOld;
                _firstName = _firstNameOld;
                _lastName = _lastNameOld;
                _middleName = _middleNameOld;
                _username = _usernameOld;
                _password = _passwordOld;
                _initials = _initialsOld;
                _billRate1 = _billRate1Old;
                _billRate2 = _billRate2Old;
                _billRate3 = _billRate3Old;
                _billRate4 = _billRate4Old;
                _billRate5 = _billRate5Old;
                _billRate6 = _billRate6Old;
                _defaultBillRate = _defaultBillRateOld;
                _isDeleted = _isDeletedOld;
                _machineName = _machineNameOld;
                _budgetDailyBillHours = _budgetDailyBillHoursOld;
                _budgetDailyNonBillHours = _budgetDailyNonBillHoursOld;
                _budgetDailyRate = _budgetDailyRateOld;
            }
            m_Editing = false;
        }

        void IEditableObject.EndEdit()
        {
            // Commits by clearing the flag; the Old values stay but are ignored until the next
            // BeginEdit.
            m_Editing = false;
        }
        #endregion

        #region BudgetNonBillableDayHours
        internal double BudgetNonBillableDayHours
        {
            // Plain alias for BudgetDailyNonBillHours.
            get{ return this.BudgetDailyNonBillHours; }
        }
        #endregion
        #region BudgetNonBillableWeekHours
        internal double BudgetNonBillableWeekHours
        {
            // Scales by 5 days per week: 6 daily hours become 30.
            get { return this.BudgetNonBillableDayHours * 5; }
        }
        #endregion
        #region BudgetNonBillableMonthHours
        internal double BudgetNonBillableMonthHours
        {
            // Scales by 4.3 weeks per month: 30 weekly hours become 129.
            get { return this.BudgetNonBillableWeekHours * 4.3; }
        }
        #endregion
        #region BudgetDayHours
        internal double BudgetDayHours
        {
            get{return this.BudgetDailyBillHours;}
        }
        #endregion
        #region BudgetDayValue
        internal decimal BudgetDayValue
        {
            // Alias for BudgetDailyRate, which is the base of the week and month values.
            get{return this.BudgetDailyRate;}
        }
        #endregion
        #region BudgetWeekValue
        internal decimal BudgetWeekValue
        {
            // Day value times 5: a daily rate of 1000 gives 5000.
            get { return this.BudgetDayValue * 5; }
        }
        #endregion
        #region BudgetMonthValue
        internal decimal BudgetMonthValue
        {
            // The double 4.3 is cast to decimal before multiplying, so the arithmetic stays
            // decimal: 5000 weekly gives 21500.
            get{return this.BudgetWeekValue * (decimal)(4.3);}
        }
        #endregion
        #region BudgetWeekHours
        internal double BudgetWeekHours
        {
            // Uses the same 5-day factor as the other weekly figures: 7.5 daily billable hours
            // give 37.5.
            get { return this.BudgetDayHours * 5; }
        }
        #endregion
        #region BudgetMonthHours
        internal double BudgetMonthHours
        {
            // Uses the same 4.3 factor: 37.5 weekly hours give 161.25.
            get { return this.BudgetWeekHours * 4.3; }
        }
        #endregion
        #region ToString (Override)
        public override string ToString()
        {
            // Returns Username, so controls bound to staff show the login name rather than
            // FullName.
            return this.Username;
        }
        #endregion
        #region DefaultRate
        public decimal DefaultRate
        {
            get
            {
                // Values outside 1 to 6, including 0 and negatives, fall through to the final
                // return 0. For example, DefaultBillRate 3 returns BillRate3, while 7 returns 0.
                if (this.DefaultBillRate > 0 && this.DefaultBillRate <= 6)
                {
                    switch (this.DefaultBillRate)
                    {
                        case 1: return this.BillRate1;
                        case 2: return this.BillRate2;
                        case 3: return this.BillRate3;
                        case 4: return this.BillRate4;
                        case 5: return this.BillRate5;
                        case 6: return this.BillRate6;
                    }
                }

                return 0;
            }
        }
        #endregion
        #region GetUserRate
        /// <summary>
        /// Maps an amount back to a configured rate name by checking BillRate1 to BillRate6 in
        /// order, each time also requiring that name to appear in Rates; the first match wins,
        /// otherwise "Other".
        /// </summary>
        public string GetUserRate(decimal rate)
        {
            // Read once per call, because Rates builds a fresh list on each access.
            List<string> rates = Rates;
            // Rates holds only names whose rate is above zero, so an amount equal to an unset rate
            // falls through. Example: with BillRate1 0 and BillRate2 150, an amount of 150 returns
            // RateName02, and 0 returns "Other" unless RateName01 equals the name of a positive
            // rate.
            if (rate == this.BillRate1 && rates.IndexOf(Application.Instance.BillingRateNames.RateName01) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName01;
            }
            if (rate == this.BillRate2 && rates.IndexOf(Application.Instance.BillingRateNames.RateName02) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName02;
            }
            if (rate == this.BillRate3 && rates.IndexOf(Application.Instance.BillingRateNames.RateName03) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName03;
            }
            if (rate == this.BillRate4 && rates.IndexOf(Application.Instance.BillingRateNames.RateName04) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName04;
            }
            if (rate == this.BillRate5 && rates.IndexOf(Application.Instance.BillingRateNames.RateName05) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName05;
            }
            if (rate == this.BillRate6 && rates.IndexOf(Application.Instance.BillingRateNames.RateName06) >= 0)
            {
                return Application.Instance.BillingRateNames.RateName06;
            }
            return "Other";
        }
        #endregion
        #region GetRate
        /// <summary>
        /// A numeric lookup like DefaultRate, but for any number passed in; anything outside 1 to 6
        /// gives 0.
        /// </summary>
        public decimal GetRate(int rateNumber)
        {
            switch (rateNumber)
            {
                case 1: return BillRate1;
                case 2: return BillRate2;
                case 3: return BillRate3;
                case 4: return BillRate4;
                case 5: return BillRate5;
                case 6: return BillRate6;
                default: return 0;
            }
        }
        #endregion

        #region CanViewOthers
        public bool CanViewOthers
        {
            get
            {
                // Starts true, so empty XML, no matching id, or a parse error all leave viewing
                // allowed.
                bool can = true;
                try
                {
                    if (string.IsNullOrEmpty(m_StaffSecurityXml) == false)
                    {
                        XmlDocument xd = new XmlDocument();
                        // A null resolver stops the loader from fetching external entities or
                        // DTDs.
                        xd.XmlResolver = null;
                        xd.LoadXml(m_StaffSecurityXml);
                        // The path is relative to the document, so it matches Security_Id children
                        // of a root element named LAC_Staff_Security; any other root name yields
                        // no nodes.
                        XmlNodeList xnl = xd.SelectNodes("LAC_Staff_Security/Security_Id");
                        foreach (XmlNode xn in xnl)
                        {
                            // The text must equal "2012" exactly, so surrounding whitespace
                            // prevents a match. One matching node sets the result to false, and
                            // later iterations cannot set it back.
                            if (xn.InnerText == "2012")
                            {
                                can = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged and swallowed, so a malformed string returns true.
                    LogHelper.LogError("Unable to determine staff security setting.", ex);
                }
                return can;
            }
        }
        #endregion

        #region SecurityIdExists

        /// <summary>
        /// Uses the same parse and path as CanViewOthers but has no try/catch, so malformed XML
        /// throws out to callers of CanWriteOffTimeAndFees and CanWriteOffCostRecoveries.
        /// </summary>
        private bool SecurityIdExists(int id)
        {
            // Null or empty XML means no id is present, so both write-off properties return true.
            if (string.IsNullOrEmpty(m_StaffSecurityXml))
                return false;

            var xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(m_StaffSecurityXml);

            // Compared as exact text, so 2018 matches only a node whose text is "2018".
            var idString = id.ToString();

            // Any stops at the first matching node.
            return xd.SelectNodes("LAC_Staff_Security/Security_Id")
                     .Cast<XmlNode>()
                     .Any(node => node.InnerText == idString);
        }

        #endregion

        #region CanWriteOffTimeAndFees

        public bool CanWriteOffTimeAndFees
        {
            // True unless id 2018 appears in StaffSecurity.
            get { return !SecurityIdExists(2018); }
        }

        #endregion

        #region CanWriteOffCostRecoveries

        public bool CanWriteOffCostRecoveries
        {
            // True unless id 2019 appears in StaffSecurity.
            get { return !SecurityIdExists(2019); }
        }

        #endregion

        #region GetRate
        public decimal GetRate(string key)
        {
            // The name-based counterpart of GetRate(int): it compares key with RateName01 to
            // RateName06 in order and returns the first matching rate, or 0. string.Equals is
            // ordinal and case-sensitive, and a null key matches nothing.
            if (Application.Instance.BillingRateNames.RateName01.Equals(key)) return BillRate1;
            else if (Application.Instance.BillingRateNames.RateName02.Equals(key)) return BillRate2;
            else if (Application.Instance.BillingRateNames.RateName03.Equals(key)) return BillRate3;
            else if (Application.Instance.BillingRateNames.RateName04.Equals(key)) return BillRate4;
            else if (Application.Instance.BillingRateNames.RateName05.Equals(key)) return BillRate5;
            else if (Application.Instance.BillingRateNames.RateName06.Equals(key)) return BillRate6;
            else return 0;
        }
        #endregion
        #region UserRates
        /// <summary>
        /// A static list of nine fixed labels, built new on each read so callers can change their
        /// copy; unlike Rates, it depends neither on the configured names nor on this staff
        /// member's rates.
        /// </summary>
        public static List<string> UserRates
        {
            get
            {
                List<string> rates = new List<string>();
                rates.Add("A");
                rates.Add("B");
                rates.Add("C");
                rates.Add("D");
                rates.Add("E");
                rates.Add("F");
                rates.Add("Other");
                rates.Add("Special Rate");
                rates.Add("Task Rate");
                return rates;
            }
        }
        #endregion
        #region Rates
        public List<string> Rates
        {
            get
            {
                // Rebuilt on each read: names of the positive rates in order 1 to 6, then "Other"
                // always last. Example: BillRate1 200 and BillRate3 120 with the rest 0 gives
                // RateName01, RateName03, "Other".
                List<string> rates = new List<string>();
                if (this.BillRate1 > 0) rates.Add(Application.Instance.BillingRateNames.RateName01);
                if (this.BillRate2 > 0) rates.Add(Application.Instance.BillingRateNames.RateName02);
                if (this.BillRate3 > 0) rates.Add(Application.Instance.BillingRateNames.RateName03);
                if (this.BillRate4 > 0) rates.Add(Application.Instance.BillingRateNames.RateName04);
                if (this.BillRate5 > 0) rates.Add(Application.Instance.BillingRateNames.RateName05);
                if (this.BillRate6 > 0) rates.Add(Application.Instance.BillingRateNames.RateName06);

                rates.Add("Other");
                return rates;
            }
        }
        #endregion
        #region FullName
        public string FullName
        {
            // The middle name is not included, and empty first and last names yield a single
            // space.
            get { return this.FirstName + " " + this.LastName; }
        }
        #endregion
    }
}

using System;
using Leap.Timesheet.ObjectModel.DataObjects;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel{
	
	/// <summary>
	/// Wire form of one expense charge from the practice-management server. Flags arrive as
	/// integers and are turned into booleans and an expense type only in ToCostRecovery.
	/// </summary>
	[XmlRoot("CostRecovery")]
	public class LaCostRecovery
	{
        #region Mutex Control Properties
        /// <summary>
        /// Both start empty rather than null, so the parsing properties below take their "nothing
        /// here" branch on a new object that was never deserialized.
        /// </summary>
        private string m_RequestUUID = string.Empty;
        private string m_RequestHistory = string.Empty;

        /// <summary>
        ///	UUID String for the object waiting for a response
        /// </summary>
        [XmlElement("CR_RequestUUID")]
        public string RequestUUID {
            get { return m_RequestUUID; }
            set { m_RequestUUID = value; }
        }

        /// <summary>
        /// Guid Object
        /// </summary>
        [XmlIgnore]
        public Guid RequestUUIDObject {
            // Returns Guid.Empty when the stored UUID is null, empty or not in a format the Guid
            // constructor accepts. Callers therefore cannot tell a missing UUID from a malformed
            // one.
            get {
                Guid tempGuid = Guid.Empty;
                
                try {
                    // The Guid constructor throws on null and on malformed text. That exception is
                    // swallowed here on purpose, so reading this property never throws.
                    tempGuid = new Guid(this.m_RequestUUID);
                } catch {
                    tempGuid = Guid.Empty;
                }
                
                return tempGuid;
            }
        }

        /// <summary>
        ///	Request history which store what all transactions have been done
        /// </summary>
        [XmlElement("CR_RequestHistory")]
        public string RequestHistory {
            get { return m_RequestHistory; }
            set { m_RequestHistory = value; }
        }

        /// <summary>
        /// Transaction history deserialized from the request history
        /// </summary>
        [XmlIgnore]
        public RequestItems TransactionHistory
        {
            // Parses the history XML again on every read, so keep the result in a local rather
            // than reading the property in a loop. Returns null both for an empty history and for
            // XML that does not deserialize.
            get
            {
                RequestItems transactionHistory = null;

                // The empty check skips the deserializer entirely, so an empty history gives null
                // without going through the catch.
                if (!String.IsNullOrEmpty(this.m_RequestHistory))
                {
                    try
                    {
                        transactionHistory = Common.XmlHelper.Deserialize<RequestItems>(this.m_RequestHistory);
                    }
                    catch
                    {
                        transactionHistory = null;
                    }
                }

                return transactionHistory;
            }
        }

        /// <summary>
        /// Request items fully deserialized into objects
        /// </summary>
        [XmlIgnore]
        public RequestItems RequestItems
        {
            // Gives the same result as TransactionHistory: null for empty or unparsable history,
            // and a fresh parse on every read. Here the empty check sits inside the try, so
            // nothing escapes either way.
            get
            {
                RequestItems requestHistory = null;

                try
                {
                    if (!String.IsNullOrEmpty(this.m_RequestHistory))
                    {
                        requestHistory = Common.XmlHelper.Deserialize<RequestItems>(this.m_RequestHistory);
                    }
                }
                catch
                {
                    requestHistory = null;
                }

                return requestHistory;
            }
        }

		/// <summary>
		///	Current application source for the behaviour
		/// </summary>
		[XmlIgnore]
		public string CurrentAppSource {
			// Falls back to "Unknown" on any failure. That includes no history, history that does
			// not parse, a null Items collection, or no item stored under MaxOrderNumber.
			get {
				String currentAppSource = "Unknown";

				try {
					// Each mention of RequestItems parses the history again, so this line
					// deserializes twice. The item is looked up under the key MaxOrderNumber, and
					// a missing key lands in the catch.
					RequestItem item = this.RequestItems.Items[this.RequestItems.MaxOrderNumber];
					currentAppSource = item.AppSource;
				} catch {
					currentAppSource = "Unknown";
				}

				return currentAppSource;

			}

		}

		/// <summary>
		///	Does it have a complete response been received for this request UUID?
		/// </summary>
		/// <returns></returns>
		public Boolean IsRequestCompleted(string sCurrentUUID) {
			// False means either that no response is recorded for the UUID or that the check
			// itself failed. Failures are logged, not thrown.
			Boolean isCompleted = false;

			try {

				// A null or empty UUID, or an empty history, returns false without parsing
				// anything.
				if (!String.IsNullOrEmpty(sCurrentUUID) && !string.IsNullOrEmpty(this.m_RequestHistory)) {
					RequestItems v_RequestItems = Common.XmlHelper.Deserialize<RequestItems>(this.m_RequestHistory);
					// The deserializer is not assumed to throw on bad input, so a null result is
					// also treated as "not completed".
					if (v_RequestItems != null) {
						if (v_RequestItems.ContainResponse(sCurrentUUID)) {
							isCompleted = true;
						}
					}
				}

			} catch (Exception ex) {
				LogHelper.LogError("LaCostRecovery:IsRequestCompleted - Failed to check the request has been completed.", ex);
			}

			return isCompleted;

		}

        #endregion

		/// <summary>
		/// Converts an external object to a timesheet object.
		/// </summary>
		/// <param name="Owner">The worksheet to attach this new cost recovery to</param>
		public CostRecovery ToCostRecovery(Worksheet Owner)
		{
			// Builds a new worksheet entry from this wire object. Lookups of task, matter and
			// staff go through the application-wide collections, so those must already be loaded
			// before this is called.
			CostRecovery cr = new CostRecovery(Owner);

			// Every assignment below happens inside BeginUpdate/EndUpdate. MarkClean runs before
			// EndUpdate so the entry is not left flagged as edited merely because it was filled in
			// from the server.
			cr.BeginUpdate();

			cr.ExternalId = Id;

			// "00/00/00" is the server's empty date and becomes an empty string. Any other text,
			// including null, is copied through unchanged.
			if(this.DateStart != "00/00/00") {
				cr.DateStart = DateStart;
			} else {
				cr.DateStart = String.Empty;
			}

			// Free text from the server goes through Convert4DString before use. Quantity and rate
			// are copied as they are.
			cr.Description = GeneralUtilities.Convert4DString(Description);
			cr.Comments = GeneralUtilities.Convert4DString(Comments);
			cr.Quantity = Quantity;
			cr.Each = ValueEach;
			// Only one of the two totals is kept, chosen by the tax flag. For example, with
			// IncludesTax 1, TotalIncludingTax 110 and TotalExcludingTax 100, Total becomes 110.
			// With IncludesTax 0 it becomes 100. TotalTax is never copied.
			if(IncludesTax > 0) {
				cr.Total = TotalIncludingTax;
            }
            else {
                cr.Total = TotalExcludingTax;
            }

            // PersonalExpense takes precedence. Any non-zero value makes a staff expense, whatever
            // SupplierOrder holds. Only when PersonalExpense is 0 does SupplierOrder decide, and
            // only the exact value 1 counts as a supplier order.
            if (PersonalExpense == 0)
            {
                if (SupplierOrder == 1)
                {
                    //Supplier Order
                    cr.PersonalExpense = ExpenseType.SupplierOrder;
                }
                else
                {
                    //Sundry Expense
                    cr.PersonalExpense = ExpenseType.Sundry;
                }
            }
            else
            {
                //Staff Expense
                cr.PersonalExpense = ExpenseType.StaffExpense;
            }

			// Every integer flag counts as set only when it is greater than zero. Zero and
			// negative values both read as false.
			cr.IncludesTax = IncludesTax > 0;
			cr.IsFirmCost = FirmCost > 0;
			cr.IsBillable = Billable > 0;
			cr.IsDeleted = Deleted > 0;
			cr.IsHeld = Hold > 0;
			cr.InvoiceId = InvoiceId;
			// The task is assigned directly from the lookup, whatever that returns for the id.
			cr.Task = Application.Instance.Tasks.GetByExternalId(TaskId);

			// A matter id of zero or less, or one that does not resolve to a local matter, leaves
			// the entry's matter at whatever the constructor set.
			if(MatterId > 0) {
				Matter matter = Application.Instance.Matters.GetByExternalId(MatterId);
				if(matter != null) {
					cr.Matter = matter;
				}
			}
			// Staff lookups, like the task lookup, assign the result without a check.
			cr.StaffEnteredBy = Application.Instance.StaffMembers.GetByExternalId(StaffEnteredById);
			cr.Staff = Application.Instance.StaffMembers.GetByExternalId(StaffBilledById);

			// Sequence numbers are copied so later syncs can compare this entry against the
			// server's counters.
			cr.UUIDString = UUIDString;
			cr.LacSeqNumber = LacSeqNumber;
			cr.TsSeqNumber = TsSeqNumber;
			cr.InvStatusSeqNumber = InvStatusSeqNumber;

			//Mark the new cost recovery as clean as any modification is unnecessary.
			cr.MarkClean();
			cr.EndUpdate();
			// Runs after EndUpdate, so the entry is marked as matching the server once updating
			// has finished.
			cr.Synchronized();

			return cr;
		}

		private int _id;							// Chits contain an internal 4D database ID used in the <id> element.
		private string _uuid;
		private int _lacSeqNumber;
		private long _tsSeqNumber;
        private int m_IsSupplierOrder = 0;

		private int _invStatusSeqNumber;			// TFS 851.  'Invoiced' and 'Has been invoiced' status added.
		private int _staffBilledById;					// Chits contain an internal 4D database ID used in the <by> element.
		private int _staffEnteredById;
		private int _matterId;				// Chits contain an internal 4D database ID used in the <matter> element.
		private int _taskId;					// Chits contain an internal 4D database ID used in the <task> element.
		private string _description;				// Short description included in the <desc> element.
		private string _comments;					// Longer comments included in the <detail> element.
		private string _date;					// Chits contain a date value included in the <date> element.
		private decimal _quantity;					// The number of chargeable units inluded in the <qty> element.
		private decimal _valueEach;					// The charge-out rate for each unit included in the <rate> element.
		private decimal _totalIncludingTax;			// The total charge in here in the <value> element.
		private decimal _totalExcludingTax;
		private decimal _totalTax;
		private int _includesTax;					// 0 = <tax> element indicates tax exclusive charging, 1 = tax inclusive.
		private int _billable;						// 0 = <billable> element indicates charge is non-billable, 1 = charge is billable.
		private int _hold;							// 0 = <hold> element indicates charge is not on hold, 1 = on hold.
		private int _firmCost;						// 0 = <firm> element indicates charge is not a firm disbursement, 1 = it has been recorded as a firm disbursement.
		private int _invoiceId;							// If the charge has been included on a bill, then InvoiceId holds the ID of the 4D invoice record.
		private int _deleted;						// 0 = <del> element indicates charge has not been deleted, 1 = it has been deleted.
        private int _personalExpense = 0;			// 0 = not a personal expense (maybe firm cost), 1 = personal expense
        private int _paymentMethodId = 0;
		private int _incompleted;					// 0 = <incomplete> element indicates charge is not incomplete (i.e. completed), 1 = it's incomplete.
        private Boolean m_ReimburseRequired = false;
        private Boolean m_ReimbursePaid = false;
        
		/// <summary>
		/// Parameterless constructor required by XmlSerializer.
		/// </summary>
		public LaCostRecovery(){}
        

        #region Chit Properties

        /// <summary>
        ///	The unique ID for the database
        /// </summary>
        [XmlElement("CR_CodeUnique")]
        public int Id{
            get{return _id;}
            set{_id = value;}
        }

        /// <summary>
        ///	CostRecovery UUIDString
        /// </summary>
        [XmlElement("CR_UUID")]
        public string UUIDString{
            get{return _uuid;}
            set{_uuid = value;}
        }

        /// <summary>
        /// Update Sequence Number
        /// </summary>
        [XmlElement("CR_UpdateSeqNum")]
        public int LacSeqNumber{
            get{return _lacSeqNumber;}
            set{_lacSeqNumber = value;}
        }

        /// <summary>
        /// TimeSheet Sequence Number
        /// </summary>
        [XmlElement("CR_TS_UpdateSeqNum")]
        public long TsSeqNumber{
            get{return _tsSeqNumber;}
            set{_tsSeqNumber = value;}
        }

		/// <summary>
		///	Invoice status sequence number
		/// </summary>
		/// TFS 851.  'Invoiced' and 'Has been invoiced' status added.
        [XmlElement("CR_InvStatus_UpdateSeqNum")]
		public int InvStatusSeqNumber{
			get{return _invStatusSeqNumber;}
			set{_invStatusSeqNumber = value;}
		}

        /// <summary>
        /// Staff ID of the person who billed to the client
        /// </summary>
        [XmlElement("CR_Staff_BilledBy_CU")]
        public int StaffBilledById{
            get{return _staffBilledById;}
            set{_staffBilledById = value;}
        }

        /// <summary>
        /// Staff ID of the person who entered it into the bill
        /// </summary>
        [XmlElement("CR_Staff_EnteredBy_CU")]
        public int StaffEnteredById{
            get{return _staffEnteredById;}
            set{_staffEnteredById = value;}
        }

        /// <summary>
        /// Matter ID
        /// </summary>
        [XmlElement("CR_Matter_CU")]
        public int MatterId{
            get{return _matterId;}
            set{_matterId = value;}
        }

        /// <summary>
        /// Task code ID holding the nature of this cost recovery
        /// </summary>
        [XmlElement("CR_TaskCode_CU")]
        public int TaskId{
            get{return _taskId;}
            set{_taskId = value;}
        }

        /// <summary>
        /// Short description of the fee
        /// </summary>
        [XmlElement("CR_Description")]
        public string Description{
            get{return _description;}
            set{_description = value;}
        }

        /// <summary>
        /// Long comments about the fee
        /// </summary>
        [XmlElement("CR_Comments")]
        public string Comments{
            get{return _comments;}
            set{_comments = value;}
        }

        /// <summary>
        /// Date of the cost recovery
        /// </summary>
        [XmlElement("CR_Date_UTC")]
        public string DateStart{
            get{return _date;}
            set{_date = value;}
        }

        /// <summary>
        /// Number of units to bill
        /// </summary>
        [XmlElement("CR_Quantity")]
        public decimal Quantity{
            get{return _quantity;}
            set{_quantity = value;}
        }

        /// <summary>
        /// Value of one unit in the given rate card
        /// </summary>
        [XmlElement("CR_ValueEach")]
        public decimal ValueEach{
            get{return _valueEach;}
            set{_valueEach = value;}
        }

        /// <summary>
        ///	Just the plain value (without tax)
        /// </summary>
        [XmlElement("CR_Total_ExTax")]
        public decimal TotalExcludingTax{
            get{return _totalExcludingTax;}
            set{_totalExcludingTax = value;}
        }

        /// <summary>
        /// Total value to bill for this cost recovery
        /// </summary>
        [XmlElement("CR_Total_IncTax")]
        public decimal TotalIncludingTax{
            get{return _totalIncludingTax;}
            set{_totalIncludingTax = value;}
        }

        /// <summary>
        /// How much is tax
        /// </summary>
        [XmlElement("CR_Total_Tax")]
        public decimal TotalTax{
            get{return _totalTax;}
            set{_totalTax = value;}
        }

        /// <summary>
        /// 1, if value includes tax
        /// </summary>
        [XmlElement("CR_TaxInclusive")]
        public int IncludesTax{
            get{return _includesTax;}
            set{_includesTax = value;}
        }

        /// <summary>
        /// 1 if the cost recovery is billable, else 0
        /// </summary>
        [XmlElement("CR_Billable")]
        public int Billable{
            get{return _billable;}
            set{_billable = value;}
        }

        /// <summary>
        /// Put on hold flag
        /// </summary>
        [XmlElement("CR_Hold")]
        public int Hold{
            get{return _hold;}
            set{_hold = value;}
        }

        /// <summary>
        /// Is this a firm cost?
        /// </summary>
        [XmlElement("CR_FirmCost")]
        public int FirmCost{
            get{return _firmCost;}
            set{_firmCost = value;}
        }

        /// <summary>
        /// WILL BE ZERO MOST OF THE TIME
        /// Do NOT use this to work out whether ot not a fee is invoiced.
        /// This will only point to the timesheet's default invoice (TSInvoice), for bill auditing 
        /// it's important to retain the invoice untill the timeEntry is actually deleted.
        /// Use worksheet.Owner.Invoice to find out.
        /// If we are worried that TimeSheet and SMP are not in sync, then we should use the invoice in the timeEntry to work out 
        /// what the invoice should be, and whether it matches the worksheets owner.
        /// </summary>
        [XmlElement("CR_InvoiceCU")]
        public int InvoiceId{
            get{return _invoiceId;}
            set{_invoiceId = value;}
        }

        /// <summary>
        /// Was the cost deleted?
        /// </summary>
        [XmlElement("CR_Deleted")]
        public int Deleted{
            get{return _deleted;}
            set{_deleted = value;}
        }

        /// <summary>
        /// Only one cost recovery on the worksheet can have PersonalExpense set to 1.
        /// This is the cost recovery that will be reimbursed by the firm after the
        /// worksheet is submitted.
        /// </summary>
        [XmlElement("CR_PersonalExpense")]
        public int PersonalExpense{
            get{return _personalExpense;}
            set{_personalExpense = value;}
        }

        /// <summary>
        /// <para>The method by which the client is paying this fee.</para>
        /// <para>This property is set at the point of creation as the worksheet cannot be submitted without it.</para>
        /// </summary>
        [XmlElement("CR_PaymentMethod_CU")]
        public int PaymentMethodId{
            get{return _paymentMethodId;}
            set{_paymentMethodId = value;}
        }

        /// <summary>
        ///	Is this CostRecovery complete?
        /// </summary>
        [XmlElement("CR_Incomplete")]
        public int Incompleted{
            get{return _incompleted;}
            set{_incompleted = value;}
        }

        /// <summary>
        ///	Is the cost being reimbursed?
        /// </summary>
        [XmlElement("CR_Reimburse_Required")]
        public Boolean ReimburseRequired{
            get{return m_ReimburseRequired;}
            set{m_ReimburseRequired = value;}
        }

        /// <summary>
        ///	Has it been paid ? 
        /// </summary>
        [XmlElement("CR_Reimburse_Paid")]
        public Boolean ReimbursePaid{
            get{return m_ReimbursePaid;}
            set{m_ReimbursePaid = value;}
        }

        /// <summary>
        /// Supplier Order
        /// </summary>
        [XmlElement("CR_SupplierOrder")]
        public int SupplierOrder{
            get { return this.m_IsSupplierOrder; }
            set { this.m_IsSupplierOrder = value; }
        }

        #endregion
	}

    /// <summary>
    /// Server list of cost recovery ids plus the highest update sequence numbers. List stays null
    /// when the CostRecList element is absent.
    /// </summary>
    [XmlRoot("LAC_TimeSheet_CostRecList")]
    public class LaCostRecoveryList
    {
        public LaCostRecoveryList(){}

        /// <summary>
        /// Interface version read as a float, so it compares numerically rather than component by
        /// component.
        /// </summary>
        private float version;
        private int maxSeqNum;
        private int invoiceMaxSeqNum;		// TFS 851.  'Invoiced' and 'Has been invoiced' status added.
        private int[] list;

        [XmlElement("Version")]
        public float Version
        {
            set { version = value; }
            get { return version; }
        }

        [XmlElement("CR_MaxUpdateSeqNum")]
        public int MaxSequenceNumber
        {
            set{ this.maxSeqNum = value;}
            get{ return this.maxSeqNum;}
        }

		/// <summary>
		///	CostRecovery invoice max sequence
		/// </summary>
        [XmlElement("CR_InvStatus_MaxUpdateSeqNum")]
		public int InvoiceMaxSequenceNumber{
			set{ invoiceMaxSeqNum = value;}
			get{ return invoiceMaxSeqNum;}
		}

        [XmlArray("CostRecList"),XmlArrayItem("CodeUnique")]
        public int[] List
        {
            set { list = value; }
            get { return list; }
        }
    }

    /// <summary>
    ///	 Multiple Cost Recovery
    /// </summary>
    [XmlRoot("CostRecovery_Multi")]
    public class LaCostRecoveryMultiple
    {
        /// <summary>
        /// Starts as an empty array, so a newly constructed object never reports null.
        /// </summary>
        private LaCostRecovery[] _costRecoveries = new LaCostRecovery[0];

        public LaCostRecoveryMultiple()
        {

        }

        /// <summary>
        /// Elements repeat directly under the root with no wrapping list element.
        /// </summary>
        [XmlElement(typeof(LaCostRecovery), ElementName = "CostRecovery")]
        public LaCostRecovery[] CostRecoveries
        {
            set { _costRecoveries = value; }
            get { return _costRecoveries; }
        }

        /// <summary>
        ///	Application source of the response
        /// </summary>
		[XmlElement("ApplicationSource")]
		public String ApplicationSource {
			get;
			set;
		}
    }


    /// <summary>
    /// Server information returned to the client. The derived properties below are not serialized
    /// back because they have no setters.
    /// </summary>
    [XmlRoot("TS_GetInfo")]
    public class LaInfo
    {
        public LaInfo(){}

        private string _firmCode;
        private string _firmName;
        private string _logOnRequiredString;
        private string _versionDateString;
        private string _minTimesheetVersion;

        [XmlElement("TS_GI_VersionDate_UTC")]
        public string VersionDateString
        {
            set { _versionDateString = value; }
            get { return _versionDateString; }
        }

        /// <summary>
        /// DateTime.Parse throws when the string is null or not a recognizable date, and it reads
        /// the text using the current culture's conventions.
        /// </summary>
        public DateTime VersionDate
        {
            get { return DateTime.Parse(VersionDateString); }
        }

        [XmlElement("TS_GI_FirmCode")]
        public string FirmCode
        {
            set { _firmCode = value; }
            get { return _firmCode; }
        }

        [XmlElement("TS_GI_FirmName")]
        public string FirmName
        {
            set { _firmName = value; }
            get { return _firmName; }
        }

        [XmlElement("TS_GI_LoginRequired")]
        public string LogOnRequiredString
        {
            set { _logOnRequiredString = value; }
            get { return _logOnRequiredString; }
        }

        /// <summary>
        /// True only for the exact string "1". Anything else, including null, means no logon is
        /// needed.
        /// </summary>
        public Boolean LogOnRequired
        {
            get{ return LogOnRequiredString == "1"; }
        }
 
        [XmlElement("TS_GI_MinTSVersion")]
        public string MinTimesheetVersionString
        {
            set { _minTimesheetVersion = value;}
            get { return _minTimesheetVersion;}
        }

        /// <summary>
        /// Null when no minimum version was sent. Text that the Version constructor rejects makes
        /// this getter throw.
        /// </summary>
        public Version MintTimeSheetVersion
        {
            get
            {
                Version v = null;
                if(!String.IsNullOrEmpty(this._minTimesheetVersion))
                {
                    v = new Version(this._minTimesheetVersion);
                }

                return v;
            }
        }
    }

    /// <summary>
    ///	 Matters
    /// </summary>
    [XmlRoot("Matter")]
    public class LaMatter
    {
        /// <summary>
        /// String fields start empty so that elements missing from the XML read as empty rather
        /// than null. Numeric fields default to 0.
        /// </summary>
        public LaMatter() {
            FileNumber = String.Empty;
            ShortDescription = String.Empty;
            Nickname = String.Empty;
            ClientShortName = String.Empty;
            ClientLongName = String.Empty;
            StaffResponsibleName = String.Empty;
            StaffResponsibleInitials = String.Empty;
            StaffActingInitials = String.Empty;
            StaffActingName = String.Empty;
            BilledTimeIncludingGST = String.Empty;
            BilledTimeExcludingGST = String.Empty;
            CategoryShortName = String.Empty;
            CategoryLongName = String.Empty;
            TypeName = String.Empty;
            TypeState = String.Empty;
        }

        #region Properties
        /// <summary>
        /// The identifier of the matter
        /// </summary>
        [XmlElement("Matter_CodeUnique")]
        public int Id { get; set; }

        /// <summary>
        /// The documents identifier
        /// </summary>
        [XmlElement("Matter_Documents_CU")]
        public int DocumentsId { get; set; }

        /// <summary>
        ///	Matter max sequence number
        /// </summary>
        [XmlElement("Matter_UpdateSeqNum")]
        public int MaxSequenceNumber { get; set; }

        /// <summary>
        ///	MatterTrust max sequence number
        /// </summary>
        [XmlElement("MatterFin_UpdateSeqNum")]
        public int MaxFinancialsSequenceNumber { get; set; }

        /// <summary>
        ///	File number to support searching
        /// </summary>
        [XmlElement("Matter_FileNumber")]
        public String FileNumber { get; set; }

        /// <summary>
        ///	Short description
        /// </summary>
        [XmlElement("Matter_ShortDescription")]
        public String ShortDescription { get; set; }

        /// <summary>
        ///	Nickname for quick reference
        /// </summary>
        [XmlElement("Matter_NickName")]
        public String Nickname { get; set; }

        /////////////////////
        // Client

        /// <summary>
        /// The client identifier of the associated client
        /// </summary>
        [XmlElement("Matter_Client_CU")]
        public int ClientId { get; set; }

        /// <summary>
        ///	Client short name (for quick reference)
        /// </summary>
        [XmlElement("Matter_Client_ShortName")]
        public String ClientShortName { get; set; }

        /// <summary>
        ///	Client long name
        /// </summary>
        [XmlElement("Matter_Client_LongName")]
        public String ClientLongName { get; set; }

        /////////////////////
        // Staff Responsible

        /// <summary>
        /// The staff (responsible) identifier of the corresponding staff member
        /// </summary>
        [XmlElement("Matter_Staff_Responsible_CU")]
        public int StaffResponsibleId { get; set; }

        /// <summary>
        ///	Staff long name
        /// </summary>
        [XmlElement("Matter_Staff_Responsible_Name")]
        public String StaffResponsibleName { get; set; }

        /// <summary>
        /// The staff responsible initials of the corresponding staff member
        /// </summary>
        [XmlElement("Matter_Staff_Responsible_Initials")]
        public String StaffResponsibleInitials { get; set; }

        /////////////////////
        // Staff Acting

        /// <summary>
        /// The staff identifier of the corresponding staff member
        /// </summary>
        [XmlElement("Matter_Staff_Acting_CU")]
        public int StaffActingId { get; set; }

        /// <summary>
        ///	Staff long name
        /// </summary>
        [XmlElement("Matter_Staff_Acting_Name")]
        public String StaffActingName { get; set; }

        /// <summary>
        /// The staff initials of the corresponding staff member
        /// </summary>
        [XmlElement("Matter_Staff_Acting_Initials")]
        public String StaffActingInitials { get; set; }

        ///////////////////
        // Unbilled Time

        /// <summary>
        /// The including GST format of the unbilled time
        /// </summary>
        [XmlElement("Matter_UnbilledTime_IncGST")]
        public decimal UnbilledTimeIncludingGST { get; set; }

        /// <summary>
        /// The excluding GST format of the unbilled time
        /// </summary>
        [XmlElement("Matter_UnbilledTime_ExGST")]
        public decimal UnbilledTimeExcludingGST { get; set; }

        ///////////////////
        // Billed Time

        /// <summary>
        /// The including GST format of the billed time
        /// </summary>
        /// <remarks>
        ///	This needs to be a string because of the money formatting of the plugin for synchronisation
        /// It is stored as a money in the database and serialised as a string on the web services
        /// </remarks>
        [XmlElement("Matter_BilledTime_IncGST")]
        public String BilledTimeIncludingGST { get; set; }

        /// <summary>
        /// The excluding GST format of the billed time
        /// </summary>
        /// <remarks>
        ///	This needs to be a string because of the money formatting of the plugin for synchronisation
        /// It is stored as a money in the database and serialised as a string on the web services
        /// </remarks>
        [XmlElement("Matter_BilledTime_ExGST")]
        public String BilledTimeExcludingGST { get; set; }

        ////////////////////
        // Unbilled Disbursements

        /// <summary>
        /// The including GST format of the unbilled disbursements
        /// </summary>
        [XmlElement("Matter_UnbilledDisb_IncGST")]
        public decimal UnbilledDisbursementsIncludingGST { get; set; }

        /// <summary>
        /// The excluding GST format of the unbilled disbursements
        /// </summary>
        [XmlElement("Matter_UnbilledDisb_ExGST")]
        public decimal UnbilledDisbursementsExcludingGST { get; set; }

        /// <summary>
        /// The format of the debtors balance
        /// </summary>
        [XmlElement("Matter_DebtorsBalance")]
        public decimal DebtorsBalance { get; set; }

        /// <summary>
        /// The format of the trust available
        /// </summary>
        [XmlElement("Matter_Trust_Available")]
        public decimal TrustAvailable { get; set; }

        /// <summary>
        /// The including GST format of the estimated fees
        /// </summary>
        [XmlElement("Matter_EstimatedFees_IncGST")]
        public decimal EstimatedFeesIncludingGST { get; set; }

        /// <summary>
        /// The excluding GST format of the estimated fees
        /// </summary>
        [XmlElement("Matter_EstimatedFees_ExGST")]
        public decimal EstimatedFeesExcludingGST { get; set; }

        /// <summary>
        /// The including GST format of the estimated disbursements
        /// </summary>
        [XmlElement("Matter_EstimatedDisb_IncGST")]
        public decimal EstimatedDisbursementsIncludingGST { get; set; }

        /// <summary>
        /// The excluding GST format of the estimated disbursements
        /// </summary>
        [XmlElement("Matter_EstimatedDisb_ExGST")]
        public decimal EstimatedDisbursementsExcludingGST { get; set; }

        /// <summary>
        /// Indicates whether this matter was removed
        /// </summary>
        [XmlElement("Matter_Removed")]
        public int Removed { get; set; }

        /// <summary>
        /// Indicates if the complete confirmation is set
        /// </summary>
        [XmlElement("Matter_CompleteConfirmation")]
        public int CompleteConfirmation { get; set; }

        /// <summary>
        /// Indicates if the matter is archived
        /// </summary>
        [XmlElement("Matter_Archived")]
        public int Archived { get; set; }

        /// <summary>
        /// The category identifier of the corresponding matter category
        /// </summary>
        [XmlElement("Matter_Category_CU")]
        public int CategoryId { get; set; }

        /// <summary>
        /// The short name of the corresponding matter category
        /// </summary>
        [XmlElement("Matter_Category_ShortName")]
        public string CategoryShortName { get; set; }

        /// <summary>
        /// The long name of the corresponding matter category
        /// </summary>
        [XmlElement("Matter_Category_LongName")]
        public string CategoryLongName { get; set; }

        /// <summary>
        /// The type identifier of the corresponding matter type
        /// </summary>
        [XmlElement("Matter_Type_CU")]
        public int TypeId { get; set; }

        /// <summary>
        /// The name of the corresponding matter type
        /// </summary>
        [XmlElement("Matter_Type_Name")]
        public string TypeName { get; set; }

        /// <summary>
        /// The state code of the corresponding matter type
        /// </summary>
        [XmlElement("Matter_State")]
        public string TypeState { get; set; }

        /// <summary>
        /// Indicates if the matter have a statutory deposit or not
        /// </summary>
        [XmlElement("Matter_StatDep")]
        public int StatutoryDeposit { get; set; }

        /// <summary>
        ///	Whether warnings will be displayed for this matter before saving a worksheet or not
        /// </summary>
        [XmlElement("Matter_Estimates_Warn")]
        public int WarnForEstimates { get; set; }

        /// <summary>
        /// A special fee type for conveyancing matters only.
        /// </summary>
        /// <remarks>
        /// The available options are:
        /// 0 – None not on SSS
        /// 1– Administration fee not on SSS
        /// 2– Property sale not on SSS
        /// 3- Property Purchase not on SSS
        /// 4 - Property Both Purchase and Sale not on SSS
        /// </remarks>
        [XmlElement("Matter_SpecialFeeType")]
        public int SpecialFeeType { get; set; }
        #endregion
    }

    /// <summary>
    ///	Multiple Matters
    /// </summary>
    [XmlRoot("Matter_Multi")]
    public class LaMatterMultiple
    {
        /// <summary>
        /// Starts as an empty array, so a newly constructed object never reports null.
        /// </summary>
        private LaMatter[] matters = new LaMatter[0];

        public LaMatterMultiple()
        {

        }

        [XmlElement(typeof(LaMatter), ElementName = "Matter")]
        public LaMatter[] Matters
        {
            set { matters = value; }
            get { return matters; }
        }
    }


    /// <summary>
    ///	Matter list with sequence numbers
    /// </summary>
    [XmlRoot("LAC_TimeSheet_MattersList")]
    public class LaMatterList
    {
        public LaMatterList(){}

        /// <summary>
        /// List stays null when the MattersList element is absent. The two maximums track matter
        /// records and matter financials separately.
        /// </summary>
        private float version;
        private int maxSeqNum;
        private int maxFinSeqNum;
        private int[] list;

        /// <summary>
        ///	The version number of the interface
        /// </summary>
        [XmlElement("Version")]
        public float Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        ///	Maximum Matter sequence number
        /// </summary>
        [XmlElement("Matter_MaxUpdateSeqNum")]
        public int MaxSequenceNumber
        {
            set { this.maxSeqNum = value; }
            get { return this.maxSeqNum; }
        }

        /// <summary>
        ///	Maximum MatterTrust sequence number
        /// </summary>
        [XmlElement("MatterFinancials_MaxUpdateSeqNum")]
        public int MaxFinancialsSequenceNumber
        {
            set { this.maxFinSeqNum = value; }
            get { return this.maxFinSeqNum; }
        }

        /// <summary>
        ///	Unique code list
        /// </summary>
        [XmlArray("MattersList"), XmlArrayItem("MatterCU")]
        public int[] List
        {
            set { list = value; }
            get { return list; }
        }
    }

    /// <summary>
    ///	Matter Category
    /// </summary>
    [XmlRoot("MatterCategory")]
    public class LaMatterCategory
    {
        private int updateSeqNum;
        private int codeUnique;
        private int deleted;
        private string longName;
        private string shortName;

        [XmlElement("MC_UpdateSeqNum")]
        public int UpdateSequenceNumber
        {
            get { return updateSeqNum; }
            set { updateSeqNum = value; }
        }

        [XmlElement("MC_CodeUnique")]
        public int CodeUnique
        {
            get { return codeUnique; }
            set { codeUnique = value; }
        }

        [XmlElement("MC_Deleted")]
        public int Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        [XmlElement("MC_LongName")]
        public string LongName
        {
            get { return longName; }
            set { longName = value; }
        }

        [XmlElement("MC_ShortName")]
        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }
    }

    /// <summary>
    ///	Multiple Matter Categories
    /// </summary>
    [XmlRoot("MatterCategory_Multi")]
    public class LaMatterCategoryMultiple
    {
        /// <summary>
        /// Starts as an empty array, so a newly constructed object never reports null.
        /// </summary>
        private LaMatterCategory[] categories = new LaMatterCategory[0];

        public LaMatterCategoryMultiple()
        {

        }

        [XmlElement(typeof(LaMatterCategory), ElementName = "MatterCategory")]
        public LaMatterCategory[] Categories
        {
            set { categories = value; }
            get { return categories; }
        }
    }

    
    /// <summary>
    ///	Matter Time Entries
    /// </summary>
    [XmlRoot("LAC_TimeSheet_LastMatterTimeSheets")]
    public class LaMatterTimeEntryList
    {
        public LaMatterTimeEntryList(){}

        /// <summary>
        /// List stays null when the TimeEntriesList element is absent.
        /// </summary>
        private float version;
        private int[] list;

        /// <summary>
        ///	The version number of the interface
        /// </summary>
        [XmlElement("Version")]
        public float Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        ///	Last time entries 
        /// </summary>
        [XmlArray("TimeEntriesList"), XmlArrayItem("TimeEntryCU")]
        public int[] List
        {
            set { list = value; }
            get { return list; }
        }
    }

    /// <summary>
    ///	Matter Type
    /// </summary>
    [XmlRoot("MatterType")]
    public class LaMatterType
    {
        private int updateSeqNum;
        private int codeUnique;
        private int matterCategoryId;
        private int deleted;
        private string name;
        private string state;

        [XmlElement("MT_UpdateSeqNum")]
        public int UpdateSequenceNumber
        {
            get { return updateSeqNum; }
            set { updateSeqNum = value; }
        }

        [XmlElement("MT_CodeUnique")]
        public int CodeUnique
        {
            get { return codeUnique; }
            set { codeUnique = value; }
        }

        [XmlElement("MT_MatterCategory_CU")]
        public int MatterCategoryId
        {
            get { return matterCategoryId; }
            set { matterCategoryId = value; }
        }

        [XmlElement("MT_Deleted")]
        public int Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        [XmlElement("MT_Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("MT_State")]
        public string State
        {
            get { return state; }
            set { state = value; }
        }
    }

    /// <summary>
    ///	Multiple Matter Types
    /// </summary>
    [XmlRoot("MatterType_Multi")]
    public class LaMatterTypeMultiple
    {
        /// <summary>
        /// Starts as an empty array, so a newly constructed object never reports null.
        /// </summary>
        private LaMatterType[] types = new LaMatterType[0];

        public LaMatterTypeMultiple()
        {

        }

        [XmlElement(typeof(LaMatterType), ElementName = "MatterType")]
        public LaMatterType[] Types
        {
            set { types = value; }
            get { return types; }
        }
    }
    
    /// <summary>
    ///	Genreic List Helper
    /// </summary>
    [XmlRoot("LAC_GenericList")]
    public class LaGenericList
    {
        /// <summary>
        /// Shared shape for id lists with a single maximum sequence number. List stays null when
        /// GenericList_Items is absent.
        /// </summary>
        public LaGenericList(){}

        private float version;
        private int maxSequenceNumber;
        private int[] list;

        /// <summary>
        ///	The version number of the interface
        /// </summary>
        [XmlElement("Version")]
        public float Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        ///	Max Sequence number of the interface
        /// </summary>
        [XmlElement("Generic_MaxUpdateSeqNum")]
        public int MaxSequenceNumber
        {
            get { return maxSequenceNumber; }
            set { maxSequenceNumber = value; }
        }

        /// <summary>
        ///	Unique code list
        /// </summary>
        [XmlArray("GenericList_Items"), XmlArrayItem("CodeUnique")]
        public int[] List
        {
            set { list = value; }
            get { return list; }
        }
        
    }

	[XmlRoot("LAC_TimeSheet_Preferences")]
	public class LaPreferences
    {
        /// <summary>
        /// Only the support credentials and billing rate names default to empty. The other string
        /// preferences stay null when their elements are missing.
        /// </summary>
        public LaPreferences() {
            SupportUserName = String.Empty;
            SupportPassword = String.Empty;
            BillingRateName01 = String.Empty;
            BillingRateName02 = String.Empty;
            BillingRateName03 = String.Empty;
            BillingRateName04 = String.Empty;
            BillingRateName05 = String.Empty;
            BillingRateName06 = String.Empty;
        }

        /// <summary>
        /// The external IP Address of the Firm
        /// </summary>
        [XmlElement("Pref_IPAddress_External")]
        public string IPAddressExternal { get; set; }

        /// <summary>
        /// The general ledger code of the Firm (cost recovery)
        /// </summary>
        [XmlElement("Pref_CostRec_GLCode")]
        public string CostRecoveryGlCode { get; set; }

        /// <summary>
        /// The update sequence number of the preferences
        /// </summary>
        [XmlElement("Prefs_Record_UpdateNum")]
        public int UpdateNumber { get; set; }

        /// <summary>
        /// The firm code identifier
        /// </summary>
        [XmlElement("Pref_FirmCode")]
        public int FirmCode { get; set; }

        /// <summary>
        /// The username used for support
        /// </summary>
        [XmlElement("Pref_Support_Username")]
        public string SupportUserName { get; set; }

        /// <summary>
        /// The password used for support
        /// </summary>
        [XmlElement("Pref_Support_Password")]
        public string SupportPassword { get; set; }

        /// <summary>
        /// The name of the first firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_01")]
        public string BillingRateName01 { get; set; }

        /// <summary>
        /// The name of the second firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_02")]
        public string BillingRateName02 { get; set; }

        /// <summary>
        /// The name of the third firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_03")]
        public string BillingRateName03 { get; set; }

        /// <summary>
        /// The name of the fourth firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_04")]
        public string BillingRateName04 { get; set; }

        /// <summary>
        /// The name of the fifth firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_05")]
        public string BillingRateName05 { get; set; }

        /// <summary>
        /// The name of the sixth firm billing rate
        /// </summary>
        [XmlElement("Pref_BillingRateName_06")]
        public string BillingRateName06 { get; set; }

        /// <summary>
        /// Task Code is not compulsory for time entries, if this is true
        /// </summary>
        [XmlElement("TimeEntries_TaskCode_NotCompulsory")]
        public int TaskNotCompulsory { get; set; }

        /// <summary>
        /// The estimate "warn-if-within", amount used to define the warning before entering a worksheet.
        /// </summary>
        [XmlElement("Estimates_WarnWithin_Amount")]
        public decimal WarnWithinAmount { get; set; }

        /// <summary>
        /// The indicator to be used if the estimate is gst inclusive.
        /// </summary>
        [XmlElement("Estimates_WarnWithin_GSTInclusive")]
        public int WarnWithinGSTInclusive { get; set; }

        /// <summary>
        /// The estimate "warn-if-within", percentage used to define the warning before entering a worksheet.
        /// </summary>
        [XmlElement("Estimates_WarnWithin_Percent")]
        public int WarnWithinPercent { get; set; }

        /// <summary>
        /// The indicator to control when warnings are to be shown to the user.
        /// </summary>
        [XmlElement("Estimates_WarnOncePerSession")]
        public int WarnOncePerSession { get; set; }

        /// <summary>
        /// The unit of measure in firm preferences to calculate the default quantity on a worksheet
        /// </summary>
        [XmlElement("Pref_UnitLength")]
        public int DefaultUnitLength { get; set; }

        /// <summary>
        /// The task code profile identifier, the FirmActiveProfileId is the default profile used in the tasks preferences
        /// </summary>
        [XmlElement("Pref_TaskCode_ProfileCU")]
        public int DefaultProfileId { get; set; }

        /// <summary>
        /// The firm tax code
        /// </summary>
        [XmlElement("Pref_TimeEntries_TaxCode")]
        public string TaxCode { get; set; }

        /// <summary>
        /// The firm general ledger code
        /// </summary>
        [XmlElement("Pref_TimeEntries_GLCode")]
        public string GLCode { get; set; }

        /// <summary>
        /// The check for whether the matter is compulsory when using firm time codes
        /// </summary>
        [XmlElement("Pref_FirmTime_AllowMatter")]
        public int AllowFirmTimeMatter { get; set; }

        /// <summary>
        /// The check for whether cost recovery is enabled
        /// </summary>
        [XmlElement("CostRecovery_Enabled")]
        public int CostRecoveryEnabled { get; set; }
    }
}

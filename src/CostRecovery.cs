/*
 * Holds one cost-recovery row of a worksheet: a set of change-tracked fields, each paired with an
 * "Old" copy, that can be edited through IEditableObject and watched through PropertyChanged. Most
 * setters lock the instance, record the previous value, and raise PropertyChanged after the lock
 * is released; the handler wired in the owner-taking constructors turns most changes into a dirty
 * mark plus a Refreshed event, unless BeginUpdate/EndUpdate bracket the work. The Translate
 * overloads load fields from a server record, a data row or a persistence entity. PerformSave
 * writes the row locally through BusinessLogic, then, if Version differs from VersionOnServer and
 * the row has a local Id, queues ServerSave, which pushes the row through a synchroniser and
 * raises SaveCompleted to the owning Worksheet. Server records that arrive while a save is pending
 * can be buffered with SaveTempEntry and applied later by UpdateEntryFromBuffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.ServiceModel;

using System.Windows.Forms;
using System.Reflection;
using System.Linq;

using Leap.Timesheet.Common;

using Leap.Timesheet.Client.Data.Base;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Client.Core;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Only the constructors that take a Worksheet attach the PropertyChanged handler and forward
    /// SaveCompleted to the owner. An instance built with the parameterless constructor has a null
    /// Owner and no handler, so its setters never mark it dirty by themselves.
    /// </summary>
    public class CostRecovery : ItemBase, IRow, IEditableObject, INotifyPropertyChanged, IPrimaryKey, ICostRecovery, ITask, IMatter, IStaff, IPaymentMethod
    {
        /// <summary>
        /// Raised by Focus only when this row is not already the application's ActiveRow, so
        /// focusing the active row again does nothing.
        /// </summary>
        public event EventHandler Focused;
        /// <summary>
        /// Raised through OnRefreshed by Refresh, MarkDirty, MarkClean, NewVersion and
        /// Synchronized, and by the PropertyChanged handler outside updates; listeners use it to
        /// redraw the row.
        /// </summary>
        public event EventHandler Refreshed;
        

        #region IRow Members

        /// <summary>
        /// Background colour for the row, derived from its save and sync state. ExternalId of 0 or
        /// an invalid row gives white. Otherwise: a row with InvoiceId 5 gets the fixed invoiced
        /// tint; an uninvoiced row that is dirty or whose Version differs from VersionOnServer gets
        /// MistyRose; a clean, synchronized row gets the second fixed tint. IsValid is only
        /// evaluated once the row is saved externally, because the || stops at the first true
        /// operand.
        /// </summary>
        public virtual Color Color
        {
            get
            {
                if ((!this.IsSavedExternally) || (!IsValid))
                {
                    return System.Drawing.Color.White;
                }
                else
                {
                    if (IsInvoiced)
                        return Color.FromArgb(232, 240, 255);
                    else if ((IsDirty) || (!this.IsSynchronized))
                        return Color.MistyRose;
                    else
                        return Color.FromArgb(214, 251, 208);
                }
            }
        }

        /// <summary>
        /// Compares this row by reference with Application.Instance.ActiveRow through IsActive.
        /// </summary>
        public void Focus()
        {
            if (!IsActive)
            {
                this.OnFocused();
            }
        }
        /// <summary>
        /// A plain save goes to PerformSave(false): if the row is dirty and currently synchronized,
        /// its Version is bumped so the change is later uploaded.
        /// </summary>
        public override void Save()
        {
            Save(false);
        }
        public void Refresh()
        {
            this.OnRefreshed();
        }
        private void OnFocused()
        {
            if (this.Focused != null)
            {
                this.Focused(this, new EventArgs());
            }
        }
        private void OnRefreshed()
        {
            if (this.Refreshed != null)
            {
                this.Refreshed(this, new EventArgs());
            }
        }

        #endregion

        #region ICostRecovery Members

        /// <summary>
        /// A row can be deleted only while it is neither invoiced (InvoiceId &gt; 0) nor already
        /// flagged deleted.
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return (!this.IsInvoiced)
                       && (!this.IsDeleted);
            }
        }
        /// <summary>
        /// Always true for this type; callers use it through the ICostRecovery contract.
        /// </summary>
        public Boolean SupportsTimer  //implimentation for time-entry only
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Delegates to DateStartDateTime, so reading Start can clear an unparsable DateStart and
        /// mark the row dirty as a side effect.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return this.DateStartDateTime;
            }
        }
        /// <summary>
        /// Delegates to FirstEmptyIndex, which walks the configured cost recovery columns by
        /// reflection on every read.
        /// </summary>
        public Int32 FirstEmptyColumnIndex  //implimentation for time-entry only
        {
            get
            {
                return this.FirstEmptyIndex;
            }
        }
        /// <summary>
        /// True for every expense type except Sundry and SupplierOrder; with the types offered by
        /// AllExpenseType, only StaffExpense yields true.
        /// </summary>
        public Boolean IsPersonalExpense
        {
            get
            {
                Boolean bIsPersonalExpense = false;
                if ((m_PersonalExpense != ExpenseType.Sundry)
                    && (m_PersonalExpense != ExpenseType.SupplierOrder))
                    bIsPersonalExpense = true;

                return bIsPersonalExpense;
            }
        }

        /// <summary>
        /// Expense type of the row. Assigning the current value raises nothing; any other value
        /// records the previous type and raises PropertyChanged("PersonalExpense"), which marks the
        /// row dirty.
        /// </summary>
        public ExpenseType PersonalExpense
        {
            get { return this.m_PersonalExpense; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_PersonalExpense != value)
                        {
                            m_PersonalExpenseOld = m_PersonalExpense;
                            // Entering StaffExpense from another type resets the reimbursement sub
                            // type to Required; switching between the other types leaves the sub
                            // type as it was.
                            if ((value == ExpenseType.StaffExpense)
                                && (m_PersonalExpenseOld != ExpenseType.StaffExpense))
                                m_ReimburseSubType = ExpenseSubType.Required;
                            m_PersonalExpense = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:PersonalExpense - Error in setting PersonalExpense", ex);
                }

                // The event is raised after the lock is released, so the handler's MarkDirty and
                // Refreshed listeners run without holding the lock on this instance.
                if (bFound == true)
                    OnPropertyChanged("PersonalExpense");
            }
        }
        public ExpenseType PersonalExpenseOld
        {
            get { return this.m_PersonalExpenseOld; }
        }
        /// <summary>
        /// Local database key; a value above 0 means the row has been saved locally
        /// (IsSavedLocally). Changes to Id never mark the row dirty because the PropertyChanged
        /// handler ignores the name "Id".
        /// </summary>
        public Int32 Id
        {
            get { return this.m_Id; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_Id != value)
                        {
                            // Every real change copies the current value into the Old field first,
                            // so Old holds the value before the last assignment, not only the
                            // value captured by BeginEdit.
                            m_IdOld = m_Id;
                            m_Id = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Id - Error in setting Id", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Id");
            }
        }
        public Int32 IdOld
        {
            get { return this.m_IdOld; }
        }
        /// <summary>
        /// Server-side key; a value above 0 means the row exists on the server (IsSavedExternally),
        /// which the Color property needs before showing any state tint. Like Id, changes here do
        /// not mark the row dirty.
        /// </summary>
        public Int32 ExternalId
        {
            get { return this.m_ExternalId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_ExternalId != value)
                        {
                            m_ExternalIdOld = m_ExternalId;
                            m_ExternalId = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:ExternalIdOld - Error in setting ExternalIdOld", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("ExternalId");
            }
        }
        public Int32 ExternalIdOld
        {
            get { return this.m_ExternalIdOld; }
        }
        /// <summary>
        /// Raw text form of the row's unique id. The change is announced under the name "UUID", not
        /// "UUIDString", so listeners bound to this property name see no notification; the handler
        /// still marks the row dirty because "UUID" is not in its ignore list.
        /// </summary>
        public String UUIDString
        {
            get { return this.m_Uuid; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_Uuid != value)
                        {
                            m_UuidOld = m_Uuid;
                            m_Uuid = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:UUIDString - Error in setting UUIDString", ex);
                }
                
                if (bFound == true)
                    OnPropertyChanged("UUID");
            }
        }
        public String UUIDStringOld
        {
            get { return this.m_UuidOld; }
        }
        /// <summary>
        /// Parses UUIDString on each read. Null, empty or the text "0" give Guid.Empty, and so does
        /// text that the Guid constructor rejects, so callers such as PerformSave treat all of
        /// these as having no id yet.
        /// </summary>
        public Guid UUID
        {
            get
            {
                Guid oGuid = Guid.Empty;
                try
                {
                    if ((!String.IsNullOrEmpty(this.UUIDString))
                        && (!this.UUIDString.Equals("0")))
                    {
                        try
                        {
                            oGuid = new Guid(this.UUIDString);
                        }
                        catch (Exception)
                        {
                            oGuid = Guid.Empty;
                        }
                    }
                    else
                        oGuid = Guid.Empty;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:UUID - Error in getting UUID", ex);
                }
                return oGuid;
            }
        }
        /// <summary>
        /// Sequence number adopted from the server by Translate and UpdateCostRecoveryKeys; Compare
        /// checks it only when asked to compare sequence numbers. Setting it through this property
        /// marks the row dirty.
        /// </summary>
        public Int32 LacSeqNumber
        {
            get { return this.m_LacSeqNumber; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_LacSeqNumber != value)
                        {
                            m_LacSeqNumberOld = m_LacSeqNumber;
                            m_LacSeqNumber = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:LacSeqNumber - Error in setting LacSeqNumber", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("LacSeqNumber");
            }
        }
        public Int32 LacSeqNumberOld
        {
            get { return this.m_LacSeqNumberOld; }
        }
        /// <summary>
        /// 64-bit sequence number, compared by Compare only when sequence comparison is requested;
        /// it is also refreshed from the server by UpdateCostRecoveryKeys.
        /// </summary>
        public Int64 TsSeqNumber
        {
            get { return this.m_TsSeqNumber; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_TsSeqNumber != value)
                        {
                            m_TsSeqNumberOld = m_TsSeqNumber;
                            m_TsSeqNumber = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:TsSeqNumber - Error in setting TsSeqNumber", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("TsSeqNumber");
            }
        }
        public Int64 TsSeqNumberOld
        {
            get { return this.m_TsSeqNumberOld; }
        }
        /// <summary>
        /// Invoice status sequence number; same handling as the other two sequence numbers in
        /// Compare, Translate and UpdateCostRecoveryKeys.
        /// </summary>
        public Int32 InvStatusSeqNumber
        {
            get { return this.m_InvStatusSeqNumber; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_InvStatusSeqNumber != value)
                        {
                            m_InvStatusSeqNumberOld = m_InvStatusSeqNumber;
                            m_InvStatusSeqNumber = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:InvStatusSeqNumber - Error in setting InvStatusSeqNumber", ex);
                }
                if (bFound == true)
                    OnPropertyChanged("InvStatusSeqNumber");
            }
        }
        public Int32 InvStatusSeqNumberOld
        {
            get { return this.m_InvStatusSeqNumberOld; }
        }
        /// <summary>
        /// Id of the staff member billed; the Staff property writes here, using 0 when assigned
        /// null. IsValid compares it with the active user when that user cannot view others.
        /// </summary>
        public Int32 StaffId
        {
            get { return this.m_StaffId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_StaffId != value)
                        {
                            m_StaffIdOld = m_StaffId;
                            m_StaffId = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:StaffId - Error in setting StaffId", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("StaffId");
            }
        }
        public Int32 StaffIdOld
        {
            get { return this.m_StaffIdOld; }
        }
        /// <summary>
        /// Id of the staff member who entered the row; StaffEnteredBy writes here and IsValid lets
        /// a restricted user see rows they entered.
        /// </summary>
        public Int32 StaffEnteredById
        {
            get { return this.m_StaffEnteredById; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_StaffEnteredById != value)
                        {
                            m_StaffEnteredByIdOld = m_StaffEnteredById;
                            m_StaffEnteredById = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:StaffEnteredById - Error in setting staff entered by ID", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("StaffEnteredById");
            }
        }
        public Int32 StaffEnteredByIdOld
        {
            get { return this.m_StaffEnteredByIdOld; }
        }
        /// <summary>
        /// Local matter id; 0 means no matter. IsValid rejects a row with no matter unless
        /// IsFirmCost is set, and the Matter setter clears IsFirmCost whenever a matter is
        /// assigned.
        /// </summary>
        public Int32 MatterId
        {
            get { return this.m_MatterId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock(this)
                    {
                        if (m_MatterId != value)
                        {
                            m_MatterIdOld = m_MatterId;
                            m_MatterId = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:MatterId - Error in setting MatterId", ex);
                }
                if (bFound == true)
                    OnPropertyChanged("MatterId");
            }
        }
        public Int32 MatterIdOld
        {
            get { return this.m_MatterIdOld; }
        }
        /// <summary>
        /// Local task id; 0 means no task. The Task setter rejects tasks flagged IsTimeEntryTask by
        /// storing 0 here instead.
        /// </summary>
        public Int32 TaskId
        {
            get { return this.m_TaskId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock(this)
                    {
                        if (m_TaskId != value)
                        {
                            m_TaskIdOld = m_TaskId;
                            m_TaskId = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:MatterId - Error in setting MatterId", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("TaskId");
            }
        }
        public Int32 TaskIdOld
        {
            get { return this.m_TaskIdOld; }
        }
        /// <summary>
        /// Any value above 0 makes the row invoiced: read-only, not deletable, always valid, and
        /// shown in the invoiced colour.
        /// </summary>
        public Int32 InvoiceId
        {
            get { return this.m_InvoiceId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_InvoiceId != value)
                        {
                            m_InvoiceIdOld = m_InvoiceId;
                            m_InvoiceId = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:InvoiceId - Error in setting InvoiceId", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("InvoiceId");
            }
        }
        public Int32 InvoiceIdOld
        {
            get { return this.m_InvoiceIdOld; }
        }
        /// <summary>
        /// Local payment method id; PaymentMethodTypeName and the PaymentMethod property look the
        /// method up by this id.
        /// </summary>
        public Int32 PaymentMethodId
        {
            get { return this.m_PaymentMethodId; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_PaymentMethodId != value)
                        {
                            m_PaymentMethodIdOld = m_PaymentMethodId;
                            m_PaymentMethodId = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:PaymentMethodId - Error in setting PaymentMethodId", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("PaymentMethodId");
            }
        }
        public Int32 PaymentMethodIdOld
        {
            get { return this.m_PaymentMethodIdOld; }
        }
        /// <summary>
        /// The getter ignores the stored m_PaymentMethodTypeName and looks the name up from
        /// PaymentMethodId on every read, returning "Unknown" when no method is found or the lookup
        /// throws. The stored value is only kept for change tracking, BeginEdit/CancelEdit and
        /// Copy.
        /// </summary>
        public String PaymentMethodTypeName
        {
            get
            {
                String sMethodTypeName = "Unknown";
                try
                {
                    PaymentMethod oPaymentMethod = Application.Instance.PaymentMethods.GetById(this.PaymentMethodId);
                    if (oPaymentMethod != null)
                        sMethodTypeName = oPaymentMethod.MethodTypeName;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:PaymentMethodTypeName - Unable to retreive the payment type name.", ex); 
                }
                return sMethodTypeName;
            }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_PaymentMethodTypeName != value)
                        {
                            m_PaymentMethodTypeNameOld = m_PaymentMethodTypeName;
                            m_PaymentMethodTypeName = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:PaymentMethodTypeName - Error in setting PaymentMethodTypeName", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("PaymentMethodTypeName");
            }
        }
        public String PaymentMethodTypeNameOld
        {
            get { return this.m_PaymentMethodTypeNameOld; }
        }
        /// <summary>
        /// Free text of the row. Text longer than 30000 characters is cut by CropText(value, 0,
        /// 30000) before it is stored; null and empty values are stored as given.
        /// </summary>
        public String Description
        {
            get { return this.m_Description; }
            set
            {
                Boolean bFound = false;

                try
                {
                    lock(this)
                    {
                        if (m_Description != value)
                        {
                            m_DescriptionOld = m_Description;

                            //trim the text if the length of the value exceeds 30000
                            if ((!string.IsNullOrEmpty(value))
                                    && (value.Length > 30000))
                            {
                                this.m_Description = Leap.Timesheet.Common.GeneralUtilities.CropText(value, 0, 30000);
                            }
                            else
                                this.m_Description = value;

                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Description - Error in setting Description", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Description");
            }
        }
        public String DescriptionOld
        {
            get { return this.m_DescriptionOld; }
        }
        /// <summary>
        /// Same storage rule as Description: text over 30000 characters is cropped to 30000,
        /// shorter text, empty or null is stored unchanged.
        /// </summary>
        public String Comments
        {
            get { return this.m_Comments; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_Comments != value)
                        {
                            m_CommentsOld = m_Comments;

                            //trim the text if the length of the value exceeds 30000
                            if ((!string.IsNullOrEmpty(value))
                                    && (value.Length > 30000))
                            {
                                this.m_Comments = Leap.Timesheet.Common.GeneralUtilities.CropText(value, 0, 30000);
                            }
                            else
                                this.m_Comments = value;

                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Comments - Error in setting Comments", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Comments");
            }
        }
        public String CommentsOld
        {
            get { return this.m_CommentsOld; }
        }
        /// <summary>
        /// Date part of the row's start as text. DateStartDateTime writes it as yyyy/MM/dd and
        /// reads it back by parsing it together with TimeStart, so any text stored here must be
        /// parseable in the current culture.
        /// </summary>
        public String DateStart
        {
            get { return this.m_DateStart; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_DateStart != value)
                        {
                            m_DateStartOld = m_DateStart;
                            m_DateStart = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:DateStart - Error in setting DateStart", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("DateStart");
            }
        }
        public String DateStartOld
        {
            get { return this.m_DateStartOld; }
        }
        /// <summary>
        /// Unit price. Unlike most setters this one has no equality check: every assignment records
        /// the old price, recomputes m_Total = Each × Quantity and raises "Each", which marks the
        /// row dirty even when the value is the same. Example: Each 12.50 with Quantity 3 gives
        /// Total 37.50. Total itself changes without its own PropertyChanged.
        /// </summary>
        public Decimal Each
        {
            get { return this.m_Each; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        m_EachOld = m_Each;
                        m_Each = value;
                        this.m_Total = (m_Each * this.Quantity);
                        bFound = true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Each - Error in setting Each", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Each");
            }
        }
        public Decimal EachOld
        {
            get { return this.m_EachOld; }
        }
        /// <summary>
        /// The getter rounds whatever is stored, including values written straight to the field by
        /// Translate or the Task setter, with decimal.Round, which rounds to a whole number and
        /// sends midpoints to the even neighbour (2.5 gives 2, 3.5 gives 4).
        /// </summary>
        public Decimal Quantity
        {
            get 
            {
                Decimal dQty = new Decimal(0);
                try
                {
                    dQty = decimal.Round(this.m_Quantity);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Quantity - Error to retreive the quantity.", ex);
                }
                return dQty;
            }
            // Stores the rounded value and recomputes m_Total from it. Example: Each 10 and value
            // 2.5 store Quantity 2 and Total 20. There is no equality check, so every assignment
            // records QuantityOld and marks the row dirty.
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        this.m_QuantityOld = this.m_Quantity;
                        this.m_Quantity = decimal.Round(value);
                        this.m_Total = (this.m_Each * this.m_Quantity);
                        bFound = true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Quantity - Error in setting the quantity", ex);
                }

                if (bFound == true)
                {
                    OnPropertyChanged("Quantity");
                }
            }
        }
        public Decimal QuantityOld
        {
            get { return this.m_QuantityOld; }
        }
        /// <summary>
        /// Time part of the start as text; DateStartDateTime and TimeStartDateTime write it as
        /// HH:mm:ss.
        /// </summary>
        public String TimeStart
        {
            get { return this.m_TimeStart; }
            set
            {
                Boolean bFound = false;

                try
                {
                    lock (this)
                    {
                        if (m_TimeStart != value)
                        {
                            m_TimeStartOld = m_TimeStart;
                            m_TimeStart = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:TimeStart - Error in setting TimeStart", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("TimeStart");
                
            }
        }
        public String TimeStartOld
        {
            get { return this.m_TimeStartOld; }
        }
        /// <summary>
        /// Units are not used in the Total calculation; Compare includes them when matching a
        /// server record.
        /// </summary>
        public Decimal Units
        {
            get { return this.m_Units; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_Units != value)
                        {
                            m_UnitsOld = m_Units;
                            m_Units = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Units - Error in setting Units", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Units");       
            }
        }
        public Decimal UnitsOld
        {
            get { return this.m_UnitsOld; }
        }
        /// <summary>
        /// Unit value is tracked and copied but not used in Total or in Compare.
        /// </summary>
        public Decimal UnitValue
        {
            get { return this.m_UnitValue; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_UnitValue != value)
                        {
                            m_UnitValueOld = m_UnitValue;
                            m_UnitValue = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:UnitValue - Error in setting UnitValue", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("UnitValue");
                
            }
        }
        public Decimal UnitValueOld
        {
            get { return this.m_UnitValueOld; }
        }
        /// <summary>
        /// Translate picks TotalIncludingTax or TotalExcludingTax from the server record depending
        /// on the same flag; the Task setter copies it from the task.
        /// </summary>
        public Boolean IncludesTax
        {
            get { return this.m_IncludesTax; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_IncludesTax != value)
                        {
                            m_IncludesTaxOld = m_IncludesTax;
                            m_IncludesTax = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:IncludesTax - Error in setting IncludesTax", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("IncludesTax");       
            }
        }
        public Boolean IncludesTaxOld
        {
            get { return this.m_IncludesTaxOld; }
        }
        /// <summary>
        /// Copied from the task when a task is assigned outside an update, and cleared when the
        /// task is removed.
        /// </summary>
        public Boolean IsBillable
        {
            get { return this.m_IsBillable; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_IsBillable != value)
                        {
                            m_IsBillableOld = m_IsBillable;
                            m_IsBillable = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:IsBillable - Error in setting IsBillable", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("IsBillable");       
            }
        }
        public Boolean IsBillableOld
        {
            get { return this.m_IsBillableOld; }
        }
        /// <summary>
        /// Hold flag; Translate sets it from the server's Hold value being above 0.
        /// </summary>
        public Boolean IsHeld
        {
            get { return this.m_IsHeld; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_IsHeld != value)
                        {
                            m_IsHeldOld = m_IsHeld;
                            m_IsHeld = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:IsHeld - Error in setting IsHeld", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("IsHeld");       
            }
        }
        public Boolean IsHeldOld
        {
            get { return this.m_IsHeldOld; }
        }
        /// <summary>
        /// Firm cost rows are valid without a matter (see IsValid). Assigning a matter through
        /// Matter or SetMatter clears this flag.
        /// </summary>
        public Boolean IsFirmCost
        {
            get { return this.m_IsFirmCost; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_IsFirmCost != value)
                        {
                            m_IsFirmCostOld = m_IsFirmCost;
                            m_IsFirmCost = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:IsFirmCost - Error in setting IsFirmCost", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("IsFirmCost");             
            }
        }
        public Boolean IsFirmCostOld
        {
            get { return this.m_IsFirmCostOld; }
        }
        /// <summary>
        /// Direct assignment is possible, but the Each and Quantity setters and the Task setter
        /// overwrite it with Each × Quantity. IsValid requires a Total above 0.
        /// </summary>
        public Decimal Total
        {
            get { return this.m_Total; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_Total != value)
                        {
                            m_TotalOld = m_Total;
                            m_Total = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Total - Error in setting Total", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("Total");             
            }
        }
        public Decimal TotalOld
        {
            get { return this.m_TotalOld; }
        }
        /// <summary>
        /// Local version counter. NewVersion increments it and Synchronized copies it to
        /// VersionOnServer; IsSynchronized is true only while the two are equal. Changing it does
        /// not mark the row dirty.
        /// </summary>
        public Int32 Version
        {
            get { return this.m_Version; }
            set
            {
                Boolean bFound = false;
                
                try
                {
                    lock (this)
                    {
                        if (m_Version != value)
                        {
                            m_VersionOld = m_Version;
                            m_Version = value;
                            bFound = true;
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Version - Error in setting Version", ex);
                }
                
                if (bFound == true)
                    OnPropertyChanged("Version");                
            }
        }
        public Int32 VersionOld
        {
            get { return this.m_VersionOld; }
        }
        /// <summary>
        /// Version last confirmed with the server; set to Version by Synchronized. Changes here are
        /// also ignored by the dirty handler.
        /// </summary>
        public Int32 VersionOnServer
        {
            get { return this.m_VersionOnServer; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_VersionOnServer != value)
                        {
                            m_VersionOnServerOld = m_VersionOnServer;
                            m_VersionOnServer = value;
                            bFound = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:VersionOnServer - Error in setting VersionOnServer", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("VersionOnServer");       
            }
        }
        public Int32 VersionOnServerOld
        {
            get { return this.m_VersionOnServerOld; }
        }
        /// <summary>
        /// Soft-delete flag: Delete sets it and saves, so the row remains and the flag is what is
        /// persisted and sent to the server.
        /// </summary>
        public Boolean IsDeleted
        {
            get { return this.m_IsDeleted; }
            set
            {
                Boolean bFound = false;
                try
                {
                    lock (this)
                    {
                        if (m_IsDeleted != value)
                        {
                            m_IsDeletedOld = m_IsDeleted;
                            m_IsDeleted = value;
                            bFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:IsDeleted - Error in setting IsDeleted", ex);
                }

                if (bFound == true)
                    OnPropertyChanged("IsDeleted");       
                
            }
        }
        public Boolean IsDeletedOld
        {
            get { return this.m_IsDeletedOld; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every tracked setter calls this after releasing its lock; with the handler attached by
        /// the constructors, most names mark the row dirty.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IEditableObject Members

        /// <summary>
        /// Snapshots every tracked value into its Old field, but only on the first call of an edit;
        /// repeated BeginEdit calls while already editing keep the first snapshot, so CancelEdit
        /// returns to the state before the first call. m_ReimburseSubType is not part of the
        /// snapshot.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            try
            {
                lock (this)
                {
                    if (!m_Editing)
                    {
                        m_IdOld = m_Id;
                        m_ExternalIdOld = m_ExternalId;
                        m_StaffIdOld = m_StaffId;
                        m_StaffEnteredByIdOld = m_StaffEnteredById;
                        m_MatterIdOld = m_MatterId;
                        m_TaskIdOld = m_TaskId;
                        m_InvoiceIdOld = m_InvoiceId;
                        
                        m_DescriptionOld = m_Description;
                        m_CommentsOld = m_Comments;
                        m_DateStartOld = m_DateStart;
                        m_TimeStartOld = m_TimeStart;
                        m_UnitsOld = m_Units;
                        m_UnitValueOld = m_UnitValue;
                        
                        m_IncludesTaxOld = m_IncludesTax;
                        m_IsBillableOld = m_IsBillable;
                        m_IsHeldOld = m_IsHeld;
                        m_IsFirmCostOld = m_IsFirmCost;
                        m_TotalOld = m_Total;

                        m_VersionOld = m_Version;
                        m_VersionOnServerOld = m_VersionOnServer;
                        m_IsDeletedOld = m_IsDeleted;

                        m_EachOld = m_Each;
                        m_QuantityOld = m_Quantity;

                        m_PersonalExpenseOld = m_PersonalExpense;
                        // Read through the property getter, which returns the same field value;
                        // the neighbouring lines read the same kind of values through their
                        // properties.
                        m_PaymentMethodIdOld = PaymentMethodId;
                        m_PaymentMethodTypeNameOld = m_PaymentMethodTypeName;

                        m_UuidOld = UUIDString;
                        m_TsSeqNumberOld = TsSeqNumber;
                        m_LacSeqNumberOld = LacSeqNumber;
                        m_InvStatusSeqNumberOld = InvStatusSeqNumber;
                        
                    }
                    m_Editing = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("CostRecovery:BeginEdit - Error in BeginEdit", ex);
            }
            
        }

        /// <summary>
        /// Restores the snapshot by direct field writes, so no PropertyChanged or Refreshed is
        /// raised and IsDirty keeps whatever value the edits left. Calling it without a preceding
        /// BeginEdit restores nothing and only clears the editing flag.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            try
            {
                lock (this)
                {
                    if (m_Editing)
                    {
                        this.m_Id = m_IdOld;
                        m_ExternalId = m_ExternalIdOld;
                        m_StaffId = m_StaffIdOld;
                        m_StaffEnteredById = m_StaffEnteredByIdOld;
                        m_MatterId = m_MatterIdOld;
                        m_TaskId = m_TaskIdOld;
                        m_InvoiceId = m_InvoiceIdOld;
                        
                        m_Description = m_DescriptionOld;
                        m_Comments = m_CommentsOld;
                        m_DateStart = m_DateStartOld;
                        m_TimeStart = m_TimeStartOld;
                        m_Units = m_UnitsOld;
                        m_UnitValue = m_UnitValueOld;
                        
                        m_IncludesTax = m_IncludesTaxOld;
                        m_IsBillable = m_IsBillableOld;
                        m_IsHeld = m_IsHeldOld;
                        m_IsFirmCost = m_IsFirmCostOld;
                        m_Total = m_TotalOld;

                        m_Version = m_VersionOld;
                        m_VersionOnServer = m_VersionOnServerOld;
                        m_IsDeleted = m_IsDeletedOld;

                        m_Each = m_EachOld;
                        m_Quantity = m_QuantityOld;
                        m_PersonalExpense = m_PersonalExpenseOld;
                        m_PaymentMethodId = m_PaymentMethodIdOld;
                        m_PaymentMethodTypeName = m_PaymentMethodTypeNameOld;
                        
                        m_Uuid = m_UuidOld;
                        m_TsSeqNumber = TsSeqNumberOld;
                        m_LacSeqNumber = LacSeqNumberOld;
                        m_InvStatusSeqNumber = m_InvStatusSeqNumberOld;
                    }
                    m_Editing = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("CostRecovery:CancelEdit - Error in CancelEdit", ex);
            }
        }

        /// <summary>
        /// Commits by simply ending the edit; the Old fields keep the snapshot until the next
        /// setter overwrites them.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            this.m_Editing = false;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Worksheet the row belongs to; passed to SynchroniserFactory.GetSynchroniser and to
        /// ToCostRecovery when a buffered server record is compared.
        /// </summary>
        private Worksheet m_Owner;
        /// <summary>
        /// True while a save is in progress: set at the start of PerformSave's local write and
        /// cleared when the local path ends, when the server is offline or locked out, or at the
        /// end of ServerSave.
        /// </summary>
        private Boolean m_IsSynchronising = false;
        /// <summary>
        /// Set by BeginUpdate. While true, property changes mark the row dirty without raising
        /// Refreshed, and the Matter, Task and PaymentMethod setters skip their warnings and
        /// defaults.
        /// </summary>
        protected Boolean m_Updating;

        /// <summary>
        /// Raised only through OnPaint.
        /// </summary>
        public event EventHandler Paint;
        /// <summary>
        /// Raised by the Matter setter both when a matter is assigned and when it is cleared;
        /// SetMatter raises nothing.
        /// </summary>
        public event EventHandler MatterChanged;
        /// <summary>
        /// Raised at the end of every ServerSave run, even when nothing was sent; the owner-taking
        /// constructors forward it to Worksheet.NotifySaveCompleted.
        /// </summary>
        public event EventHandler SaveCompleted;
        #endregion

        public Worksheet Owner
        {
            get { return m_Owner; }
        }

        /// <summary>
        /// Lets callers check or force the in-progress flag that PerformSave and ServerSave
        /// maintain.
        /// </summary>
        public Boolean IsSynchronising
        {
            get { return m_IsSynchronising; }
            set { m_IsSynchronising = value; }
        }

        #region Constructors

        /// <summary>
        /// Leaves Owner null and attaches no handlers; m_IsDirty still starts true from its
        /// initialiser.
        /// </summary>
        public CostRecovery()
        {
        }

        /// <summary>
        /// A new row starts dirty so its first PerformSave writes it. The owner must be non-null,
        /// because its NotifySaveCompleted is bound right after.
        /// </summary>
        public CostRecovery(Worksheet Owner)
        {
            m_Owner = Owner;
            m_IsDirty = true;
            PropertyChanged += new PropertyChangedEventHandler(CostRecovery_PropertyChanged);
            //connect the handler event to the owner
            SaveCompleted += new EventHandler (m_Owner.NotifySaveCompleted);

        }

        /// <summary>
        /// Same wiring as the one-argument constructor, with the caller choosing the initial dirty
        /// state, e.g. false for a row just loaded from storage.
        /// </summary>
        public CostRecovery(Worksheet Owner, Boolean isDirty)
        {
            m_Owner = Owner;
            m_IsDirty = isDirty;
            PropertyChanged += new PropertyChangedEventHandler(CostRecovery_PropertyChanged);
            //connect the handler event to the owner
            SaveCompleted += new EventHandler(m_Owner.NotifySaveCompleted);
        }

        /// <summary>
        /// Handlers are attached before Copy runs; Copy writes fields directly, so only its final
        /// MarkDirty(true) or MarkClean raises Refreshed.
        /// </summary>
        public CostRecovery(Worksheet Owner, Boolean bIsDirty, CostRecovery Source)
        {
            m_Owner = Owner;
            m_IsDirty = bIsDirty;
            PropertyChanged += new PropertyChangedEventHandler(CostRecovery_PropertyChanged);
            //connect the handler event to the owner
            SaveCompleted += new EventHandler(m_Owner.NotifySaveCompleted);

            Copy(Source, m_IsDirty);
        }

        #endregion
        
        #region Constructor Methods

        /// <summary>
        /// Copies every tracked field and its Old partner from Source. Quantity is read through the
        /// rounding getter and PaymentMethodTypeName through the lookup getter, so those copies may
        /// differ from Source's stored fields. m_ReimburseSubType and the editing state are not
        /// copied. A null Source or any other exception is caught and logged.
        /// </summary>
        public void Copy(CostRecovery Source, Boolean bIsDirty)
        {
            try
            {
                lock (this)
                {
                    // Field writes here raise no events; the update flag is set for the duration
                    // of the copy and cleared at EndUpdate.
                    BeginUpdate();
                    m_Comments = Source.Comments;
                    m_CommentsOld = Source.CommentsOld;

                    m_DateStart = Source.DateStart;
                    m_DateStartOld = Source.DateStartOld;

                    m_Description = Source.Description;
                    m_DescriptionOld = Source.DescriptionOld;

                    m_Each = Source.Each;
                    m_EachOld = Source.EachOld;

                    m_Id = Source.Id;
                    m_IdOld = Source.IdOld;

                    m_ExternalId = Source.ExternalId;
                    m_ExternalIdOld = Source.ExternalIdOld;

                    m_IncludesTax = Source.IncludesTax;
                    m_IncludesTaxOld = Source.IncludesTaxOld;

                    m_InvoiceId = Source.InvoiceId;
                    m_InvoiceIdOld = Source.InvoiceIdOld;

                    m_InvStatusSeqNumber = Source.InvStatusSeqNumber;
                    m_InvStatusSeqNumberOld = Source.InvStatusSeqNumberOld;

                    m_IsBillable = Source.IsBillable;
                    m_IsBillableOld = Source.IsBillableOld;

                    m_IsDeleted = Source.IsDeleted;
                    m_IsDeletedOld = Source.IsDeletedOld;

                    m_IsFirmCost = Source.IsFirmCost;
                    m_IsFirmCostOld = Source.IsFirmCostOld;

                    m_IsHeld = Source.IsHeld;
                    m_IsHeldOld = Source.IsHeldOld;

                    m_LacSeqNumber = Source.LacSeqNumber;
                    m_LacSeqNumberOld = Source.LacSeqNumberOld;

                    m_MatterId = Source.MatterId;
                    m_MatterIdOld = Source.MatterIdOld;

                    m_PaymentMethodId = Source.PaymentMethodId;
                    m_PaymentMethodIdOld = Source.PaymentMethodIdOld;

                    m_PaymentMethodTypeName = Source.PaymentMethodTypeName;
                    m_PaymentMethodTypeNameOld = Source.PaymentMethodTypeNameOld;

                    m_PersonalExpense = Source.PersonalExpense;
                    m_PersonalExpenseOld = Source.PersonalExpenseOld;

                    m_Quantity = Source.Quantity;
                    m_QuantityOld = Source.QuantityOld;

                    m_StaffEnteredById = Source.StaffEnteredById;
                    m_StaffEnteredByIdOld = Source.StaffEnteredByIdOld;

                    m_StaffId = Source.StaffId;
                    m_StaffIdOld = Source.StaffIdOld;

                    m_TaskId = Source.TaskId;
                    m_TaskIdOld = Source.TaskIdOld;

                    m_TimeStart = Source.TimeStart;
                    m_TimeStartOld = Source.TimeStartOld;

                    m_Total = Source.Total;
                    m_TotalOld = Source.TotalOld;

                    m_TsSeqNumber = Source.TsSeqNumber;
                    m_TsSeqNumberOld = Source.TsSeqNumberOld;

                    m_Units = Source.Units;
                    m_UnitsOld = Source.UnitsOld;

                    m_UnitValue = Source.UnitValue;
                    m_UnitValueOld = Source.UnitValueOld;

                    m_Uuid = Source.UUIDString;
                    m_UuidOld = Source.UUIDStringOld;
                    
                    m_Version = Source.Version;
                    m_VersionOld = Source.VersionOld;

                    m_VersionOnServer = Source.VersionOnServer;
                    m_VersionOnServerOld = Source.VersionOnServerOld;

                    // bIsDirty true gives MarkDirty(true), false gives MarkClean(); both raise
                    // Refreshed so bound views redraw the copied values.
                    if (bIsDirty)
                        MarkDirty(true);
                    else
                        MarkClean();

                    EndUpdate();
                }
            }
            catch(Exception ex)
            {
                LogHelper.LogError("CostRecovery:Copy - Error occurs when copying data to this cost recovery item.", ex);
            }
        }
        /// <summary>
        /// Drops buffered server records without applying them; a null buffer is left as is.
        /// </summary>
        public void ClearTempBuffer()
        {
            if (m_lstTempBuffer != null)
            {
                m_lstTempBuffer.Clear();
            }
        }
        /// <summary>
        /// Each record is keyed by the current count, so records arriving in order get keys 0, 1, 2
        /// and the highest key is always the latest; after a Clear the numbering starts again at 0.
        /// </summary>
        public void SaveTempEntry(LaCostRecovery oServerEntry)
        {
            if (m_lstTempBuffer == null)
            {
                m_lstTempBuffer = new SortedDictionary<int, LaCostRecovery>();
            }

            m_lstTempBuffer.Add(m_lstTempBuffer.Count, oServerEntry);
        }
        /// <summary>
        /// Applies only the most recent buffered server record and discards the rest. Under PTS or
        /// LAC, a row that is not dirty, or whose data equals the server record (sequence numbers
        /// ignored), takes the server data and is saved as synchronized, returning true. A dirty
        /// row that differs keeps its data, adopts the server keys and sequence numbers and returns
        /// false. Any other server status applies nothing and returns false.
        /// </summary>
        public bool UpdateEntryFromBuffer()
        {
            bool bResult = false;

            try
            {
                if (m_lstTempBuffer != null
                        && m_lstTempBuffer.Count > 0)
                {
                    // Keys start at 0, so the maximum is never negative here; it selects the
                    // newest record.
                    int iMaxIndex = m_lstTempBuffer.Keys.Max();
                    if (iMaxIndex >= 0)
                    {
                        LaCostRecovery oLaCostRecovery = m_lstTempBuffer[iMaxIndex];

                        if (oLaCostRecovery != null)
                        {
                            // The PTS and LAC branches run the same steps; only the detected
                            // server status selects them.
                            if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.PTS)
                            {
                                 if ((!this.IsDirty) ||
                                        (this.Compare(oLaCostRecovery.ToCostRecovery(this.m_Owner), false)))
                                {
                                    // Translate ends with MarkDirty(true), so PerformSave(true)
                                    // passes its IsDirty check, sets VersionOnServer to Version
                                    // and, unless offline, marks the row clean.
                                    this.Translate(oLaCostRecovery);
                                    this.PerformSave(true);
                                    bResult = true;
                                }
                                else
                                {
                                    // The local edits win: only ExternalId and sequence numbers
                                    // are taken, and the row is forced dirty so the edits are
                                    // still uploaded.
                                    UpdateCostRecoveryKeys(oLaCostRecovery);

                                    bResult = false;
                                }
                            }
                            else if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.LAC)
                            {
                                if ((!this.IsDirty) ||
                                        (this.Compare(oLaCostRecovery.ToCostRecovery(this.m_Owner), false)))
                                {
                                    this.Translate(oLaCostRecovery);
                                    this.PerformSave(true);
                                    bResult = true;
                                }
                                else
                                {
                                    UpdateCostRecoveryKeys(oLaCostRecovery);

                                    bResult = false;
                                }
                            }

                        }
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            finally
            {
                if (m_lstTempBuffer != null)
                {
                    m_lstTempBuffer.Clear();
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns true when oEntry is null. Compares the user-visible data but not Id, ExternalId,
        /// Version, VersionOnServer, TimeStart, UnitValue or PaymentMethodTypeName. UUIDs are
        /// compared as parsed Guids, so an empty UUIDString and the text "0" count as equal.
        /// </summary>
        public Boolean Compare(CostRecovery oEntry, Boolean bToCompareSequenceNumber)
        {
            Boolean bIsEqual = true;
            if (oEntry != null)
            {
                if (this.Comments != oEntry.Comments
                    || this.DateStart != oEntry.DateStart
                    || this.Description != oEntry.Description
                    || this.Each != oEntry.Each
                    || this.InvoiceId != oEntry.InvoiceId
                    || this.IncludesTax != oEntry.IncludesTax
                    || this.IsBillable != oEntry.IsBillable
                    || this.IsDeleted != oEntry.IsDeleted
                    || this.IsFirmCost != oEntry.IsFirmCost
                    || this.IsHeld != oEntry.IsHeld
                    || this.IsInvoiced != oEntry.IsInvoiced
                    || this.MatterId != oEntry.MatterId
                    || this.PaymentMethodId != oEntry.PaymentMethodId
                    || this.PersonalExpense != oEntry.PersonalExpense
                    || this.Quantity != oEntry.Quantity
                    || this.StaffId != oEntry.StaffId
                    || this.StaffEnteredById != oEntry.StaffEnteredById
                    || this.TaskId != oEntry.TaskId
                    || this.Units != oEntry.Units 
                    || this.Total != oEntry.Total
                    || this.UUID.ToString() != oEntry.UUID.ToString())
                {
                    bIsEqual = false;
                }

                // Sequence numbers are compared only when the data already matches and the caller
                // asked for it; UpdateEntryFromBuffer passes false.
                if (bIsEqual)
                {
                    if (bToCompareSequenceNumber)
                    {
                        if (this.InvStatusSeqNumber != oEntry.InvStatusSeqNumber
                            || this.LacSeqNumber != oEntry.LacSeqNumber
                            || this.TsSeqNumber != oEntry.TsSeqNumber)
                        {
                            bIsEqual = false;
                        }
                    }
                }
            }
            return bIsEqual;
        }

        #endregion
        
        /// <summary>
        /// Names Version, VersionOnServer, Id, ExternalId and null or empty names never mark the
        /// row dirty, so key and version bookkeeping during a save does not undo a MarkClean.
        /// Inside an update the row is marked dirty silently; outside, MarkDirty() raises Refreshed
        /// and the handler raises it a second time.
        /// </summary>
        protected virtual void CostRecovery_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (m_Updating)
            {
                if (e.PropertyName != "Version"
                    && e.PropertyName != "VersionOnServer"
                    && e.PropertyName != "Id"
                    && e.PropertyName != "ExternalId"
                    && !String.IsNullOrEmpty(e.PropertyName))
                {
                    MarkDirty(false);
                }
            }
            else
            {
                if (e.PropertyName != "Version"
                    && e.PropertyName != "VersionOnServer"
                    && e.PropertyName != "Id"
                    && e.PropertyName != "ExternalId"
                    && !String.IsNullOrEmpty(e.PropertyName))
                {
                    MarkDirty();
                    this.OnRefreshed();
                }

            }
            return;
        }
        /// <summary>
        /// Always sets the dirty flag; bValue only decides whether Refreshed is raised.
        /// </summary>
        public virtual void MarkDirty(Boolean bValue)
        {
            m_IsDirty = true;
            if (bValue)
                OnRefreshed();
        }

        public Boolean IsDirty
        {
            get { return this.m_IsDirty; }
        }
        /// <summary>
        /// Reference comparison with the application's active row, used by Focus.
        /// </summary>
        private Boolean IsActive
        {
            get
            {
                return (this == Application.Instance.ActiveRow);
            }
        }

        /// <summary>
        /// Empty DateStart gives DateTime.MinValue. Otherwise DateStart and TimeStart are joined
        /// with a space and parsed with the current culture. If parsing fails, DateStart is set to
        /// "" through its property, which raises PropertyChanged and marks the row dirty, and
        /// MinValue is returned.
        /// </summary>
        public virtual DateTime DateStartDateTime
        {
            get
            {
                DateTime dtStart;
                if (!String.IsNullOrEmpty(DateStart))
                {
                    try
                    {
                        dtStart = DateTime.Parse(DateStart + " " + TimeStart);
                    }
                    catch
                    {
                        DateStart = "";
                        return DateTime.MinValue;
                    }
                }
                else return DateTime.MinValue;
                return dtStart;
            }
            // Splits the value into a date written as yyyy/MM/dd, where "/" is replaced by the
            // current culture's date separator, and a time written as HH:mm:ss; each assignment
            // raises its own change notification.
            set
            {
                DateTime dt = value;
                String sDate = dt.ToString("yyyy/MM/dd");
                this.DateStart = sDate;
                String sTime = dt.ToString("HH:mm:ss");
                this.TimeStart = sTime;
            }
        }

        /// <summary>
        /// Reads exactly as DateStartDateTime, including clearing an unparsable DateStart; the
        /// setter changes only the time part.
        /// </summary>
        public DateTime TimeStartDateTime
        {
            get
            {
                DateTime dtStart;
                if (!String.IsNullOrEmpty(DateStart))
                {
                    try
                    {
                        dtStart = DateTime.Parse(DateStart + " " + TimeStart);
                    }
                    catch
                    {
                        DateStart = "";
                        return DateTime.MinValue;
                    }
                }
                else return DateTime.MinValue;
                return dtStart;
            }
            set
            {
                DateTime dt = value;
                String sTime = dt.ToString("HH:mm:ss");
                this.TimeStart = sTime;
            }
        }
        /// <summary>
        /// Walks Application.Instance.CostRecoveryColumns in order and returns the index of the
        /// first column whose property value equals the null value Null.GetNull gives for that
        /// property. When no column is empty it returns 0, the same result as an empty first
        /// column.
        /// </summary>
        public Int32 FirstEmptyIndex
        {
            get
            {
                for (Int32 icounter = 0; icounter < Application.Instance.CostRecoveryColumns.Count; icounter++)
                {
                    Column oColumn = Application.Instance.CostRecoveryColumns[icounter];

                    object EmptyValue = this.GetValue(oColumn.PropertyName);
                    object NullValue = this.GetNull(oColumn.PropertyName);
                    if (EmptyValue.Equals(NullValue))
                        return icounter;
                }
                return 0;
            }
        }

        /// <summary>
        /// Formats the named property with a composite format; for example format "0.00" on a value
        /// of 12.5 gives "12.50". An unknown property name or a null value gives String.Empty.
        /// </summary>
        public String GetValue(String propertyName, String format)
        {
            Object oValue = GetValue(propertyName);
            if (oValue != null)
            {
                return String.Format("{0:" + format + "}", oValue);
            }
            return String.Empty;
        }

        /// <summary>
        /// Reflection lookup through Helper.GetPropertyInfo, matching the property name exactly and
        /// case-sensitively; an unknown name returns null.
        /// </summary>
        private Object GetValue(String propertyName)
        {
            List<PropertyInfo> propertyInfos = Helper.GetPropertyInfo(typeof(CostRecovery));
            PropertyInfo propertyInfo = propertyInfos.Find(p => p.Name == propertyName);
            if(propertyInfo != null)
                return propertyInfo.GetValue(this, null);
            return null;
        }
        /// <summary>
        /// Resolves the type from its full name string, then asks Null.GetNull for the empty value
        /// of the matching property; an unknown name returns null.
        /// </summary>
        private Object GetNull(String propertyName)
        {
            Type ObjectType = System.Type.GetType("Leap.Timesheet.ObjectModel.CostRecovery");

            List<PropertyInfo> propertyInfos = Helper.GetPropertyInfo(ObjectType);
            PropertyInfo propertyInfo = propertyInfos.Find(p => p.Name == propertyName);

            if (propertyInfo != null)
                return Null.GetNull(propertyInfo);
            return null;
        }
        public void Save(Boolean synchronized)
        {
            PerformSave(synchronized);
        }
        /// <summary>
        /// Local save first, then an optional server push. With synchronized false, a synchronized
        /// row gets a new Version, e.g. Version 3 and VersionOnServer 3 become 4 and 3, so it is
        /// pending upload; a row already at 4 and 3 is not bumped again. With synchronized true,
        /// VersionOnServer is set to Version. The second half runs even when the row was not dirty,
        /// so a pending row can still be sent.
        /// </summary>
        public void PerformSave(Boolean synchronized)
        {
            if (IsDirty)
            {
                m_IsSynchronising = true;

                Console.WriteLine("CR Database Save for {0}", this.Id);
                LogHelper.LogInfo("CostRecovery.PerformSave() Database Save for cost recovery with ID: " + this.Id);
                
                if (synchronized)
                    Synchronized();
                else if (IsSynchronized)
                    NewVersion();

                // A row without a usable UUID gets a new one before it is persisted, so the entity
                // always carries an id the server can match.
                if (GeneralUtilities.IsGuidNullorEmpty(this.UUID))
                {
                    UUIDString = Guid.NewGuid().ToString();
                }

                CostRecoveryEntity paramEntity = EntityTranslatorService.TranslateTsToLLBL(this);

                // The returned id is adopted only when above 0; otherwise the existing Id is kept.
                // The assignment goes through the Id setter, which does not mark the row dirty.
                int iID = Leap.Timesheet.Client.Core.BusinessLogic.SaveCostRecovery(paramEntity);
                if (iID > 0)
                {
                    this.Id = iID;
                }

                // Offline, the save ends here for the flag. A row saved with synchronized false
                // stays dirty; only a synchronized save done while online is marked clean.
                if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.OFFLINE)
                {
                    m_IsSynchronising = false;
                }
                else
                {
                    if (synchronized)
                        MarkClean();
                }
            }


            // Upload is attempted only for rows that have a local Id and whose Version differs
            // from VersionOnServer.
            if (!IsSynchronized && IsSavedLocally)
            {
                if (Application.Instance.ServerDetector.ServerStatus != ServerStatus.OFFLINE)
                {
                    if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.LAC)
                    {
                        // LAC lockout is fetched from the data provider on each save, while PTS
                        // lockout is read from a static flag; when locked out the row stays
                        // pending and the in-progress flag is cleared.
                        if (!Application.Instance.LaDataProvider.FetchLockoutMode())
                        {
                            // ServerSave is queued on ServerSynchroniser rather than run inline,
                            // so PerformSave returns before the upload happens.
                            ServerSynchroniser.Instance.SynchroniseToServer(new Action(ServerSave));
                        }
                        else
                        {
                            m_IsSynchronising = false;
                        }
                    }
                    else if (Application.Instance.ServerDetector.ServerStatus == ServerStatus.PTS)
                    {
                        if (!Leap.Timesheet.ObjectModel.DataObjects.Server.LtsDataProvider.IsLockedOut)
                        {
                            ServerSynchroniser.Instance.SynchroniseToServer(new Action(ServerSave));
                        }
                        else
                        {
                            m_IsSynchronising = false;
                        }
                    }
                }
                else
                {
                    // No server is available: the row stays unsynchronized and will be picked up
                    // by a later save.
                    m_IsSynchronising = false;
                }
            }
            else
            {
                // Nothing to upload, either because the row is synchronized or because it has no
                // local Id yet.
                m_IsSynchronising = false;
            }
            // Runs on every PerformSave, whether or not a local write or upload happened.
            TimeEntrySynchroniser.Instance.UpdateCostRecovery(this);
            
        }
        /// <summary>
        /// Runs as the queued server task. m_SynchronisationLock serialises runs for this instance.
        /// The pending condition is checked again when the task runs, so a row that became
        /// synchronized meanwhile is not sent again. The in-progress flag is cleared, the task
        /// removed from ServerSynchroniser and SaveCompleted raised in every case.
        /// </summary>
        private void ServerSave()
        {
            lock (m_SynchronisationLock)
            {
                if (!this.IsSynchronized && IsSavedLocally)
                {
                    // A null synchroniser skips the upload without error; the clean-up steps below
                    // still run.
                    ISynchroniser synchroniser = SynchroniserFactory.GetSynchroniser(m_Owner);
                    if (synchroniser != null)
                    {
                        synchroniser.SaveCostRecovery(this);
                    }
                }
                m_IsSynchronising = false;
                TimeEntrySynchroniser.Instance.UpdateCostRecovery(this);
                ServerSynchroniser.Instance.RemoveTask();
                OnSaveCompleted();
            }
        }
        private void OnSaveCompleted()
        {
            if (SaveCompleted != null)
            {
                SaveCompleted(this, new EventArgs());
            }
        }
        #region IStaff Members

        /// <summary>
        /// Looks the staff member up by StaffId on each read; a lookup that throws is logged and
        /// yields null. Assigning null stores 0.
        /// </summary>
        public Staff Staff
        {
            get 
            {
                Staff oStaff = null;
                try
                {
                    oStaff = Application.Instance.StaffMembers.GetById(this.StaffId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("CostRecovery:Staff - Unable to find staff by ID.", ex);
                }
                return oStaff;
            }
            set
            { 
                lock(this)
                {
                    if (value != null)
                    {
                        StaffId = value.Id;
                    }
                    else
                    {
                        StaffId = 0;
                    }
                }
            }
        }

        #endregion

        #region IMatter Members

        /// <summary>
        /// The getter has no exception handling, unlike Staff and Task. Assigning a matter sets
        /// MatterId, clears IsFirmCost, calls the matter's OnAssigned and raises MatterChanged;
        /// assigning null stores 0 and also raises MatterChanged.
        /// </summary>
        public Matter Matter
        {
            get
            {
                return Application.Instance.Matters.GetById(this.MatterId);
            }
            set
            {
                lock(this)
                {
                    if (value != null)
                    {
                        MatterId = value.Id;
                        IsFirmCost = false;
                        value.OnAssigned();
                        this.OnMatterChanged();                        
                    }
                    else
                    {
                        if (m_MatterId > 0)
                        {
                            // Clearing a matter that was set logs the current stack trace, so
                            // unexpected clears can be traced in the log.
                            LogHelper.LogError("Matter overridden(CR): " + StackTracer.StackTrace);
                        }
                        MatterId = 0;
                        this.OnMatterChanged();
                    }

                    // Fee estimate warnings are shown only for interactive changes, not during
                    // BeginUpdate/EndUpdate loads, and only when the matter is approaching
                    // completion and asks for estimate warnings.
                    if (!m_Updating && value != null)
                    {
                        if (value.IsApproachingCompletion)
                        {
                            if (value.WarnForEstimates)
                            {
                                if (value.IsExceedEstimatedFees)
                                {
                                    Application.Instance.GiveWarning("This matter has exceeded the fees estimate.", "Estimated Fees Warning" );
                                }
                                else
                                {
                                    Application.Instance.GiveWarning("This matter is approaching the fees estimate.", "Estimated Fees Warning" );
                                }
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Field-only version of the Matter setter used by Translate: no events, no OnAssigned, no
        /// warnings, no dirty mark. Passing Matter.Empty stores whatever Id Matter.Empty carries.
        /// </summary>
        private void SetMatter(Matter oMatter)
        {
            lock (this)
            {
                if (oMatter != null)
                {
                    m_MatterId = oMatter.Id;
                    m_IsFirmCost = false;
                }
                else
                {
                    m_MatterId = 0;
                }
            }
        }
        private void OnMatterChanged()
        {
            if (MatterChanged != null)
            {
                MatterChanged(this, new EventArgs());
            }
        }

        #endregion

        #region ITask Members

        /// <summary>
        /// Looks the task up by TaskId on each read; a lookup that throws is logged and yields
        /// null.
        /// </summary>
        public Task Task
        {
            get
            {
                Task oTask = null;
                try
                {
                    oTask = Application.Instance.Tasks.GetById(this.TaskId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to find the task related to this cost recovery.", ex); 
                }
                return oTask; 
            }
            // A null task or one flagged IsTimeEntryTask stores TaskId 0. Outside an update, a
            // valid task copies its billable, firm-time and tax flags and its description; with no
            // task these are cleared. Quantity and Each then come from the task's default quantity
            // and rate, e.g. DefaultQuantity 2 and RateValue 15 give Quantity 2, Each 15 and Total
            // 30; these three are written to the fields without PropertyChanged.
            set
            {
                
                lock (this)
                {
                    if (value != null && !value.IsTimeEntryTask)
                    {
                        TaskId = value.Id;
                    }
                    else
                        TaskId = 0;

                    if (!m_Updating)
                    {
                                if (this.TaskId > 0)
                                {
                                    this.IsBillable = value.IsBillable;
                                    this.IsFirmCost = value.IsFirmTime;
                                    this.IncludesTax = value.IncludesTax;
                                    // The task description gets a trailing space through
                                    // AddTrailingSpace before it replaces the row's description.
                                    this.Description = Leap.Timesheet.Common.GeneralUtilities.AddTrailingSpace(value.Description);
                                }
                                else
                                {
                                    this.IsBillable = false;
                                    this.IsFirmCost = false;
                                    this.IncludesTax = false;
                                    this.Description = string.Empty;
                                }

                                // Only a positive default quantity is used; zero or a negative
                                // default leaves Quantity at 0.
                                if (value != null && value.DefaultQuantity > new decimal(0))
                                {
                                    this.m_Quantity = value.DefaultQuantity;
                                }
                                else
                                {
                                    this.m_Quantity = new decimal(0);
                                }

                                if (value != null && value.HasBillingRateValue)
                                {
                                    this.m_Each = value.RateValue;
                                }
                                else
                                {
                                    this.m_Each = new decimal(0);
                                }
                                this.m_Total = this.m_Each * this.m_Quantity;

                                // Brings the expense type in line with the task's kind; the result
                                // is ignored here because this overload only corrects the fields.
                                ValidateTaskAndCRTypeRelation(this.TaskId);
                            
                        }
                }
            }
        }
        /// <summary>
        /// Field-only task assignment used by Translate. The default block is skipped while
        /// m_Updating is set, which Translate always does, but the expense type is still brought in
        /// line with the task.
        /// </summary>
        private void SetTask(Task oTask)
        {
            lock (this)
            {
                if (oTask != null)
                {
                    m_TaskId = oTask.Id;
                }
                else
                {
                    m_TaskId = 0;
                }
                if ((!m_Updating) && (m_TaskId > 0))
                {
                    m_IsBillable = oTask.IsBillable;
                    m_IsFirmCost = oTask.IsFirmTime;
                    m_IncludesTax = oTask.IncludesTax;
                    m_Description = Leap.Timesheet.Common.GeneralUtilities.AddTrailingSpace(oTask.Description);
                }
                ValidateTaskAndCRTypeRelation(TaskId);
            }
        }

        #endregion
        
        #region IPaymentMethod Members

        /// <summary>
        /// Looks the payment method up by PaymentMethodId on each read. Assigning null stores 0;
        /// outside an update, a valid method also sets PaymentMethodTypeName to its type name with
        /// a trailing space.
        /// </summary>
        public PaymentMethod PaymentMethod
        {
            get
            {
                return Application.Instance.PaymentMethods.GetById(this.PaymentMethodId);
            }
            set
            {
                lock (this)
                {
                    if (value != null)
                    {
                        PaymentMethodId = value.Id;
                    }
                    else
                        PaymentMethodId = 0;

                    if ((!m_Updating) && (PaymentMethodId > 0))
                    {
                        PaymentMethodTypeName = Leap.Timesheet.Common.GeneralUtilities.AddTrailingSpace(value.MethodTypeName);
                    }
                }
            }
        }

        #endregion

        #region IStaff

        /// <summary>
        /// Same lookup pattern as Staff but without exception handling; assigning null stores 0.
        /// </summary>
        public Staff StaffEnteredBy
        {
            get
            {
                return Application.Instance.StaffMembers.GetById(StaffEnteredById);
            }
            set
            {                
                lock (this)
                {
                    if (value != null)
                    {
                        StaffEnteredById = value.Id;
                    }
                    else
                    {
                        StaffEnteredById = 0;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Empty string when the staff member cannot be found; Staff is looked up twice per read.
        /// </summary>
        public String StaffInitials
        {
            get
            {
                if (this.Staff != null)
                {
                    return Staff.Initials;
                }

                return "";
            }
        }

        /// <summary>
        /// Empty string when the entering staff member cannot be found.
        /// </summary>
        public String StaffEnteredByInitials
        {
            get
            {
                if (StaffEnteredBy != null)
                {
                    return StaffEnteredBy.Initials;
                }
                return "";
            }
        }

        private void OnPaint()
        {
            if (this.Paint != null)
            {
                this.Paint(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// The Version change itself does not mark the row dirty or raise Refreshed through the
        /// handler, so Refreshed is raised explicitly to redraw the now-pending row.
        /// </summary>
        public void NewVersion()
        {
            Version++;
            OnRefreshed();
        }
        /// <summary>
        /// Makes IsSynchronized true by copying Version to VersionOnServer, then redraws.
        /// </summary>
        public void Synchronized()
        {
            VersionOnServer = Version;
            OnRefreshed();
        }

        /// <summary>
        /// A plain flag, not a counter: nested BeginUpdate calls are all ended by the first
        /// EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            m_Updating = true;
        }
        public void EndUpdate()
        {
            m_Updating = false;
        }
        /// <summary>
        /// Soft delete: the IsDeleted change marks the row dirty, and Save(false) persists it and,
        /// if the row was synchronized, bumps its Version for upload.
        /// </summary>
        public override void Delete()
        {
            IsDeleted = true;
            Save(false);
        }
        /// <summary>
        /// Clears the dirty flag and always raises Refreshed.
        /// </summary>
        public virtual void MarkClean()
        {
            m_IsDirty = false;
            OnRefreshed();
        }
        /// <summary>
        /// Clears the dirty flag; bValue decides whether Refreshed is raised.
        /// </summary>
        public virtual void MarkClean(Boolean bValue)
        {
            m_IsDirty = false;
            if (bValue)
                OnRefreshed();
        }
        /// <summary>
        /// Sets the dirty flag and always raises Refreshed.
        /// </summary>
        public virtual void MarkDirty()
        {
            m_IsDirty = true;
            OnRefreshed();
        }
        /// <summary>
        /// True only while the local and server version counters are equal; PerformSave uploads
        /// rows where this is false.
        /// </summary>
        public Boolean IsSynchronized
        {
            get { return Version == VersionOnServer; }
        }
        public Boolean IsSavedLocally
        {
            get { return Id > 0; }
        }
        public Boolean IsSavedExternally
        {
            get { return ExternalId > 0; }
        }
        /// <summary>
        /// Checks in order: an invoiced row is always valid; a row needs a matter or the firm cost
        /// flag; Total must be above 0; and a user who cannot view others must have entered the row
        /// or be the billed staff member. Example: an uninvoiced row with a matter and Total 0 is
        /// invalid and shows white.
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                if (IsInvoiced)
                    return true;

                if (MatterId <= 0 && !IsFirmCost)
                    return false;

                if (Total <= new decimal(0))
                    return false;

                if (Application.Instance.ActiveUser != null
                    && !Application.Instance.ActiveUser.CanViewOthers
                    && StaffEnteredById != Application.Instance.ActiveUser.Id
                    && this.Staff.Id != Application.Instance.ActiveUser.Id)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Any positive InvoiceId counts as invoiced.
        /// </summary>
        public Boolean IsInvoiced
        {
            get { return InvoiceId > 0; }
        }
        /// <summary>
        /// Invoiced rows are read-only; derived types can widen this through the override.
        /// </summary>
        public virtual Boolean IsReadOnly
        {
            get { return IsInvoiced; }
        }

        #region fields
        /// <summary>
        /// Each tracked value has a current field and an Old field; setters, BeginEdit and
        /// UpdateCostRecoveryKeys fill the Old fields, CancelEdit reads them back.
        /// </summary>
        private Int32 m_Id;
        private Int32 m_IdOld;
        private Int32 m_ExternalId;
        private Int32 m_ExternalIdOld;
        private Int32 m_StaffId;
        private Int32 m_StaffIdOld;
        private Int32 m_StaffEnteredById;
        private Int32 m_StaffEnteredByIdOld;
        private Int32 m_MatterId;
        private Int32 m_MatterIdOld;
        private Int32 m_TaskId;
        private Int32 m_TaskIdOld;
        private Int32 m_InvoiceId;
        private Int32 m_InvoiceIdOld;

        private Int32 m_PaymentMethodId;
        private Int32 m_PaymentMethodIdOld;

        private String m_PaymentMethodTypeName;
        private String m_PaymentMethodTypeNameOld;

        private Decimal m_Units;
        private Decimal m_UnitsOld;

        private Decimal m_UnitValue;
        private Decimal m_UnitValueOld;

        private Decimal m_Total;
        private Decimal m_TotalOld;

        private Boolean m_IncludesTax;
        private Boolean m_IncludesTaxOld;

        private Boolean m_IsBillable;
        private Boolean m_IsBillableOld;

        private Boolean m_IsFirmCost;
        private Boolean m_IsFirmCostOld;

        private Boolean m_IsDeleted;
        private Boolean m_IsDeletedOld;

        private Boolean m_IsHeld;
        private Boolean m_IsHeldOld;
        
        private Int32 m_Version;
        private Int32 m_VersionOld;

        private Int32 m_VersionOnServer;
        private Int32 m_VersionOnServerOld;

        /// <summary>
        /// True between BeginEdit and EndEdit or CancelEdit; guards the snapshot against repeated
        /// BeginEdit calls.
        /// </summary>
        private Boolean m_Editing;

        #region Added member variables

        private Decimal m_Each = new Decimal(0);
        private Decimal m_EachOld = new Decimal(0);

        private Decimal m_Quantity = new Decimal(0);
        private Decimal m_QuantityOld = new Decimal(0);

        /// <summary>
        /// New rows start as Sundry with the reimbursement sub type NotApplicable.
        /// </summary>
        private ExpenseType m_PersonalExpense = ExpenseType.Sundry;
        private ExpenseSubType m_ReimburseSubType = ExpenseSubType.NotApplicable;
        private ExpenseType m_PersonalExpenseOld = ExpenseType.Sundry;

        private Int32 m_LacSeqNumber = 0;
        private Int32 m_LacSeqNumberOld = 0;

        private Int64 m_TsSeqNumber = 0L;
        private Int64 m_TsSeqNumberOld = 0L;

        private Int32 m_InvStatusSeqNumber = 0;
        private Int32 m_InvStatusSeqNumberOld = 0;

        #endregion

        #endregion

        #region IEditableRow Members


        /// <summary>
        /// Builds a new list of display strings on each call, in the order Sundry, SupplierOrder,
        /// StaffExpense; ConvertToExpenseType maps these same strings back.
        /// </summary>
        public static List<String> AllExpenseType
        {
            get
            {
                return new List<string>
                { 
                    StringEnum.GetStringValue(ExpenseType.Sundry),
                    StringEnum.GetStringValue(ExpenseType.SupplierOrder),
                    StringEnum.GetStringValue(ExpenseType.StaffExpense)
                };
            }
        }

        /// <summary>
        /// Converts between the display string and the enum; text that matches no display string
        /// sets Sundry.
        /// </summary>
        public String PersonalExpenseString
        {
            get { return ConvertToDisplayString(m_PersonalExpense); }
            set { PersonalExpense = ConvertToExpenseType(value); }
        }
        #region IEditableRow Members

        /// <summary>
        /// Direct field access without lock, event or dirty mark; PersonalExpense,
        /// ValidateTaskAndCRTypeRelation and Translate also change this value.
        /// </summary>
        public ExpenseSubType PersonalExpenseSubType
        {
            get
            {
                return this.m_ReimburseSubType;
            }
            set
            {
                this.m_ReimburseSubType = value;
            }
        }

        #endregion

        #endregion


        
        /// <summary>
        /// to indicate that a request was sent to the PTS server.  This prevents multiple LocallyRegistered Event.
        /// </summary>
        Boolean m_WaitingForResponse = false;

        /// <summary>
        /// Plain flag read by IsLastRequestExpired; callers set and clear it around their requests.
        /// </summary>
        public Boolean WaitingForResponse
        {
            get { return m_WaitingForResponse; }
            set { m_WaitingForResponse = value; }
        }

        /// <summary>
        /// this var is to keep track of the last server call.  This is for PTS to wait before
        /// trying to send request to another server again.
        /// </summary>
        DateTime m_dtLastRequestSent = DateTime.MinValue;

        /// <summary>
        /// Time of the last request, compared with DateTime.Now, so it is expected to hold local
        /// time.
        /// </summary>
        public DateTime LastRequestSent
        {
            get { return m_dtLastRequestSent; }
            set { m_dtLastRequestSent = value; }
        }


        /// <summary>
        /// False while no response is awaited. While waiting, true when no send time was recorded
        /// or the time since it exceeds Application.Instance.PTSRetryDelayInMs; for example with a
        /// delay of 5000 ms, a request sent 6 seconds ago has expired and one sent 3 seconds ago
        /// has not.
        /// </summary>
        public Boolean IsLastRequestExpired
        {
            get
            {
                Boolean bResult = false;
                try
                {
                    if (this.WaitingForResponse == true)
                    {
                        if (this.LastRequestSent == DateTime.MinValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            TimeSpan ts = DateTime.Now.Subtract(this.LastRequestSent);
                            if (ts.TotalMilliseconds > Application.Instance.PTSRetryDelayInMs)
                            {
                                bResult = true;
                            }
                        }
                    }                    
                    
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("TimeEntry:IsLastRequestExpired - Unable to determine whether to send request or not.", ex);
                }
                return bResult;
            }
        }
        /// <summary>
        /// variable to hold the buffer of the unused download until the transaction is successfully saved
        /// this is use to compare that the upload transaction are successful
        /// </summary>
        SortedDictionary<int, LaCostRecovery> m_lstTempBuffer = null;

        /// <summary>
        /// True when at least one server record is waiting in the buffer filled by SaveTempEntry.
        /// </summary>
        public Boolean HasPendingEntry
        {
            get
            {
                Boolean bResult = false;
                if (this.m_lstTempBuffer != null &&
                      this.m_lstTempBuffer.Count > 0)
                {
                    bResult = true;
                }
                return bResult;
            }
        }
        /// <summary>
        /// Retry counter read and written only through PTSRetryCount.
        /// </summary>
        int m_PTSRetryCount = 0;

        public int PTSRetryCount
        {
            get { return m_PTSRetryCount;}
            set { m_PTSRetryCount = value;}
        }

        /// <summary>
        /// Request id kept for callers; the shown code only stores and returns it.
        /// </summary>
        public Guid RequestUUID
        {
            get { return m_RequestUUID; }
            set { m_RequestUUID = value; }
        }


        
        #region Temporary Codes
        
        /// <summary>
        /// Loads a server record inside BeginUpdate, writing fields directly: server Id becomes
        /// ExternalId, the sequence numbers and UUID are adopted, and task, matter and staff ids
        /// are mapped from external to local ids. Local Id, Version, VersionOnServer and TimeStart
        /// are left as they are. Any exception is logged and leaves the row partly loaded.
        /// </summary>
        public void Translate(LaCostRecovery source)
        {                                      
            
            try
            {
                Task oTask = null;
                Matter oMatter = null;

                lock (this)
                {
                    BeginUpdate();

                    this.m_ExternalId = source.Id;
                    this.m_Uuid = source.UUIDString;
                    this.m_InvStatusSeqNumber = source.InvStatusSeqNumber;
                    this.m_LacSeqNumber = source.LacSeqNumber;
                    this.m_TsSeqNumber = source.TsSeqNumber;

                    // A server date of "00/00/00" means no date and is stored as an empty
                    // DateStart.
                    if (source.DateStart != "00/00/00")
                        this.m_DateStart = source.DateStart;
                    else
                        this.m_DateStart = string.Empty;

                    this.m_Description = GeneralUtilities.Convert4DString(source.Description);
                    this.m_Comments = GeneralUtilities.Convert4DString(source.Comments);
                    this.m_Quantity = source.Quantity;
                    this.m_Each = source.ValueEach;
                    // The stored Total follows the tax flag: with IncludesTax 1, TotalIncludingTax
                    // 110 and TotalExcludingTax 100, Total becomes 110; with IncludesTax 0 it
                    // becomes 100.
                    if (source.IncludesTax > 0)
                        this.m_Total = source.TotalIncludingTax;
                    else
                        this.m_Total = source.TotalExcludingTax;

                    // PersonalExpense 0 with SupplierOrder 1 gives SupplierOrder, with any other
                    // value Sundry, both with sub type NotApplicable. A non-zero PersonalExpense
                    // gives StaffExpense, with sub type NotRequired when reimbursement is not
                    // required, Paid when required and paid, and Required otherwise.
                    if (source.PersonalExpense == 0)
                    {
                        if (source.SupplierOrder == 1)
                        {
                            this.m_PersonalExpense = ExpenseType.SupplierOrder;
                        }
                        else
                        {
                            this.m_PersonalExpense = ExpenseType.Sundry;
                        }
                        this.m_ReimburseSubType = ExpenseSubType.NotApplicable;

                    }
                    else
                    {
                        this.m_PersonalExpense = ExpenseType.StaffExpense;
                        if ((false == source.ReimburseRequired))
                        {
                            this.m_ReimburseSubType = ExpenseSubType.NotRequired;
                        }
                        else
                        {
                            if (source.ReimbursePaid)
                            {
                                this.m_ReimburseSubType = ExpenseSubType.Paid;
                            }
                            else
                            {
                                this.m_ReimburseSubType = ExpenseSubType.Required;
                            }
                        }
                    }

                    this.m_IncludesTax = source.IncludesTax > 0;
                    this.m_IsFirmCost = source.FirmCost > 0;
                    this.m_IsBillable = source.Billable > 0;
                    this.m_IsDeleted = source.Deleted > 0;
                    this.m_IsHeld = source.Hold > 0;
                    this.m_InvoiceId = source.InvoiceId;
                    // Payment method id is taken as sent, without mapping from an external id.
                    this.m_PaymentMethodId = source.PaymentMethodId;

                    oTask = Application.Instance.Tasks.GetByExternalId(source.TaskId);
                    // SetTask runs after the expense mapping above and can override it to match
                    // the task's kind.
                    SetTask(oTask);

                    // A matter id that is 0 or cannot be found locally leaves the row with
                    // Matter.Empty.
                    if (source.MatterId > 0)
                    {
                        oMatter = Application.Instance.Matters.GetByExternalId(source.MatterId);
                        if (oMatter != null)
                        {
                            this.SetMatter(oMatter);
                        }
                        else
                        {
                            this.SetMatter(Matter.Empty);
                        }
                    }
                    else
                    {
                        this.SetMatter(Matter.Empty);
                    }

                    // If resolving the staff member by external id throws, the local id becomes 0.
                    try
                    {
                        this.m_StaffEnteredById = Application.Instance.StaffMembers.GetByExternalId(source.StaffEnteredById).Id;
                    }
                    catch
                    {
                        this.m_StaffEnteredById = 0;
                    }

                    try
                    {
                        this.m_StaffId = Application.Instance.StaffMembers.GetByExternalId(source.StaffBilledById).Id;
                    }
                    catch
                    {
                        this.m_StaffId = 0;
                    }

                    // The loaded row is marked dirty and Refreshed is raised, so a following
                    // PerformSave passes its IsDirty check.
                    MarkDirty(true);
                    EndUpdate();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occur in CostRecovery.Translate -", ex);
            }
            
        }

        /// <summary>
        /// Reads 27 columns by position in this fixed order, converting each through its string
        /// form; a null or empty cell makes the numeric and boolean conversions throw, and nothing
        /// here catches it. No update bracket, no events and no dirty change.
        /// </summary>
        public void Translate(System.Data.DataRow source)
        {
            m_Id = Convert.ToInt32(source.ItemArray[0].ToString());
            m_ExternalId = Convert.ToInt32(source.ItemArray[1].ToString());
            m_StaffId = Convert.ToInt32(source.ItemArray[2].ToString());
            m_StaffEnteredById = Convert.ToInt32(source.ItemArray[3].ToString());
            m_MatterId = Convert.ToInt32(source.ItemArray[4].ToString());
            m_TaskId = Convert.ToInt32(source.ItemArray[5].ToString());
            m_Description = source.ItemArray[6].ToString();
            m_Comments = source.ItemArray[7].ToString();
            m_IncludesTax = Convert.ToBoolean(source.ItemArray[8].ToString());
            m_IsBillable = Convert.ToBoolean(source.ItemArray[9].ToString());
            m_IsHeld = Convert.ToBoolean(source.ItemArray[10].ToString());
            m_IsFirmCost = Convert.ToBoolean(source.ItemArray[11].ToString());
            // The date column is parsed to a DateTime and then turned back into text by
            // GetUtcDateStringFromNullableValue.
            m_DateStart = GeneralUtilities.GetUtcDateStringFromNullableValue(Convert.ToDateTime(source.ItemArray[12].ToString()));
            m_Total = Convert.ToDecimal(source.ItemArray[13].ToString());
            m_Version = Convert.ToInt32(source.ItemArray[14].ToString());
            m_VersionOnServer = Convert.ToInt32(source.ItemArray[15].ToString());
            m_IsDeleted = Convert.ToBoolean(source.ItemArray[16].ToString());
            m_InvoiceId = Convert.ToInt32(source.ItemArray[17].ToString());
            m_TimeStart = source.ItemArray[18].ToString();
            m_Each = Convert.ToDecimal(source.ItemArray[19].ToString());
            m_Quantity = Convert.ToDecimal(source.ItemArray[20].ToString());
            // This column is matched against the display strings; any other text becomes Sundry.
            m_PersonalExpense = ConvertToExpenseType(source.ItemArray[21].ToString());
            m_PaymentMethodId = Convert.ToInt32(source.ItemArray[22].ToString());
            m_Uuid = source.ItemArray[23].ToString();
            m_TsSeqNumber = Convert.ToInt32(source.ItemArray[24].ToString());
            m_LacSeqNumber = Convert.ToInt32(source.ItemArray[25].ToString());
            m_InvStatusSeqNumber = Convert.ToInt32(source.ItemArray[26].ToString());
        }

        /// <summary>
        /// Loads the persisted entity inside BeginUpdate with direct field writes: null numbers
        /// become 0 and null flags false. Unlike the setters, Description and Comments are stored
        /// without cropping. The dirty flag is not changed and no events are raised.
        /// </summary>
        public void Translate(CostRecoveryEntity source)
        {
            lock (this)
            {
                BeginUpdate();
                // The entity is cast to BusinessBase<int> to read its integer Id.
                m_Id = ((BusinessBase<int>)source).Id;

                this.m_ExternalId = source.ExternalId == null ? 0 : source.ExternalId.GetValueOrDefault();
                this.m_Uuid = GeneralUtilities.GetStringFromNullableValue(source.Uuid);
                this.m_LacSeqNumber = source.LacSeqNumber == null ? 0 : source.LacSeqNumber.GetValueOrDefault();
                this.m_TsSeqNumber = source.TsSeqNumber == null ? 0 : source.TsSeqNumber.GetValueOrDefault();
                this.m_InvStatusSeqNumber = source.InvoiceStatusSeqNumber == null ? 0 : source.InvoiceStatusSeqNumber.GetValueOrDefault();
                this.m_StaffId = source.StaffId == null ? 0 : source.StaffId.GetValueOrDefault();
                this.m_StaffEnteredById = source.StaffEnteredById == null ? 0 : source.StaffEnteredById.GetValueOrDefault();
                this.m_MatterId = source.MatterId == null ? 0 : source.MatterId.GetValueOrDefault();
                this.m_TaskId = source.TaskId == null ? 0 : source.TaskId.GetValueOrDefault();
                this.m_PaymentMethodId = source.PaymentMethodId == null ? 0 : source.PaymentMethodId.GetValueOrDefault();
                this.m_InvoiceId = source.InvoiceId == null ? 0 : source.InvoiceId.GetValueOrDefault();
                this.m_Description = source.Description;
                this.m_Comments = source.Comments;
                this.m_DateStart = GeneralUtilities.GetUtcDateStringFromNullableValue(source.DateStart);
                this.m_TimeStart = source.TimeStart;
                
                this.m_Each = source.Each == null ? 0 : source.Each.GetValueOrDefault();
                this.m_Total = source.Total == null ? 0 : source.Total.GetValueOrDefault();
                
                this.m_IncludesTax = source.IncludesTax == null ? false : source.IncludesTax.GetValueOrDefault();
                this.m_IsBillable = source.IsBillable == null ? false : source.IsBillable.GetValueOrDefault();
                this.m_IsFirmCost = source.IsFirmCost == null ? false : source.IsFirmCost.GetValueOrDefault();
                this.m_IsDeleted = source.IsDeleted == null ? false : source.IsDeleted.GetValueOrDefault();
                this.m_IsHeld = source.IsHeld == null ? false : source.IsHeld.GetValueOrDefault();
                // The expense type is stored as text and parsed by SetPersonalExpense, which also
                // sets the reimbursement sub type.
                SetPersonalExpense(source.PersonalExpense);

                this.m_Version = source.Version == null ? 0 : source.Version.GetValueOrDefault();
                this.m_VersionOnServer = source.VersionOnServer == null ? 0 : source.VersionOnServer.GetValueOrDefault();
                this.m_Quantity = source.Quantity == null ? 0 : source.Quantity.GetValueOrDefault();

                EndUpdate();
            }


        }
        /// <summary>
        /// Formats DateStart with sFormat, defaulting to yyyy-MM-dd when none is given. Text that
        /// Convert.ToDateTime cannot parse in the current culture is logged and returned unchanged.
        /// </summary>
        public String GetDateStartInFormat(String sFormat)
        {
            String sDateString = this.m_DateStart;
            try
            {
                if (String.IsNullOrEmpty(sFormat))
                {
                    sFormat = "yyyy-MM-dd";
                }
                sDateString = Convert.ToDateTime(this.m_DateStart).ToString(sFormat);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return sDateString;

        }
        /// <summary>
        /// Sets Sundry when the first flag is false and StaffExpense otherwise; the reimbursement
        /// sub type is left as it is.
        /// </summary>
        private void SetPersonalExpense( Boolean bIsPersonalExpense, Boolean bIsReimburseRequired, Boolean bIsReimbursePaid)
        {
            if (!bIsPersonalExpense)
            {
                this.m_PersonalExpense = ExpenseType.Sundry;
                return;
            }
            //  Client declared it's an Expense Claim but active state unspecified => so just set it to default
            this.m_PersonalExpense = ExpenseType.StaffExpense;
        }
        /// <summary>
        /// Parses the stored text by enum name, not display string. Text such as
        /// "StaffExpense-Paid" sets StaffExpense with sub type Paid; text without the
        /// "StaffExpense-" prefix, such as "SupplierOrder", sets only the type and keeps the
        /// current sub type. Unparsable or empty text is logged and leaves both values unchanged.
        /// </summary>
        private void SetPersonalExpense(String sPersonalExpense)
        {
            if (!string.IsNullOrEmpty(sPersonalExpense))
            {
                try
                {
                    String sExpenseType = sPersonalExpense;
                    String sSubExpenseType = string.Empty;

                    if (sPersonalExpense.StartsWith(ExpenseType.StaffExpense.ToString() + "-"))
                    {
                        sExpenseType = ExpenseType.StaffExpense.ToString();
                        sSubExpenseType = sPersonalExpense.Substring(sExpenseType.Length + 1);
                        this.m_ReimburseSubType = (ExpenseSubType)Enum.Parse(typeof(ExpenseSubType), sSubExpenseType);
                    }
                    this.m_PersonalExpense = (ExpenseType)Enum.Parse(typeof(ExpenseType), sExpenseType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to determine personal expense for this cost recovery UUID: " + this.UUIDString + " Value: " + sPersonalExpense, ex);
                }
            }
            else
            {
                LogHelper.LogError("Unable to determine personal expense for this cost recovery UUID: " + this.UUIDString + " as value is not set");
            }

        }
        /// <summary>
        /// Returns the enum member's name; Enum.GetName gives null for a value that is not a
        /// defined member.
        /// </summary>
        private String GetPersonalExpenseString(ExpenseType oExpenseType)
        {
            String sExpenseType = string.Empty;
            try
            {
                sExpenseType = Enum.GetName(typeof(ExpenseType), oExpenseType);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to convert the personal expense for this cost recovery UUID to string: " + this.UUIDString + " as value is not set", ex);
            }
            return sExpenseType;
        }
        /// <summary>
        /// Exact, case-sensitive match against the three display strings; anything else, including
        /// null, gives Sundry.
        /// </summary>
        public ExpenseType ConvertToExpenseType(String sDisplayText)
        {
            ExpenseType oType = ExpenseType.Sundry;
            if (sDisplayText == StringEnum.GetStringValue(ExpenseType.Sundry))
            {
                oType = ExpenseType.Sundry;
            }
            else if (sDisplayText == StringEnum.GetStringValue(ExpenseType.SupplierOrder))
            {
                oType = ExpenseType.SupplierOrder;
            }
            else if (sDisplayText == StringEnum.GetStringValue(ExpenseType.StaffExpense))
            {
                oType = ExpenseType.StaffExpense;
            }
            return oType;
        }
        /// <summary>
        /// convert the ExpenseType to display string
        /// </summary>
        /// <param name="oType"></param>
        /// <returns></returns>
        private String ConvertToDisplayString(ExpenseType oType)
        {
            // Any value outside the three listed cases falls back to the Sundry display string.
            String sResult = StringEnum.GetStringValue(ExpenseType.Sundry);
            switch (oType)
            {
                case ExpenseType.Sundry:
                    sResult = StringEnum.GetStringValue(ExpenseType.Sundry);
                    break;
                case ExpenseType.SupplierOrder:
                    sResult = StringEnum.GetStringValue(ExpenseType.SupplierOrder);
                    break;
                case ExpenseType.StaffExpense:
                    sResult = StringEnum.GetStringValue(ExpenseType.StaffExpense);
                    break;
            }
            return sResult;
        }
        /// <summary>
        /// Forces the expense type to match the task and always returns true. A supplier-order task
        /// sets SupplierOrder and sub type NotApplicable; a personal-expense task turns Sundry or
        /// SupplierOrder into StaffExpense with sub type Required, but keeps an existing
        /// StaffExpense sub type; any other task sets Sundry and NotApplicable. A task id of 0 or
        /// an unknown task changes nothing. Writes are direct, so no events are raised.
        /// </summary>
        public Boolean ValidateTaskAndCRTypeRelation(Int32 iTaskId)
        {
            Boolean bResult = true;
            
            if (iTaskId > 0)
            {
                Task oTask = Application.Instance.Tasks.GetById(iTaskId);
                if (oTask != null)
                {
                    if (oTask.IsSupplierOrder)
                    {
                        if (this.m_PersonalExpense != ExpenseType.SupplierOrder)
                        {
                            this.m_PersonalExpenseOld = this.m_PersonalExpense;
                            this.m_PersonalExpense = ExpenseType.SupplierOrder;
                        }
                        m_ReimburseSubType = ExpenseSubType.NotApplicable;
                    }
                    else if (oTask.IsPersonalExpense)
                    {
                        if (this.m_PersonalExpense == ExpenseType.SupplierOrder || this.m_PersonalExpense == ExpenseType.Sundry)
                        {
                            this.m_PersonalExpenseOld = this.m_PersonalExpense;
                            this.m_PersonalExpense = ExpenseType.StaffExpense;
                            m_ReimburseSubType = ExpenseSubType.Required;
                        }
                    }
                    else
                    {
                        if (this.m_PersonalExpense != ExpenseType.Sundry)
                        {
                            this.m_PersonalExpenseOld = this.m_PersonalExpense;
                            this.m_PersonalExpense = ExpenseType.Sundry;
                        }
                        m_ReimburseSubType = ExpenseSubType.NotApplicable;
                    }
                }
            }
            return bResult;
        }
        /// <summary>
        /// Checks, without changing anything, whether a proposed expense type fits the current
        /// task, using the same rules as the other overload. A mismatch shows a warning and returns
        /// false; no task or an unknown task returns true.
        /// </summary>
        public Boolean ValidateTaskAndCRTypeRelation(ExpenseType oPersonalExpense)
        {
            Boolean bResult = true;
            if (this.m_TaskId > 0)
            {
                Task oTask = Application.Instance.Tasks.GetById(this.m_TaskId);
                if (oTask != null)
                {
                    if (oTask.IsSupplierOrder)
                    {
                        if (oPersonalExpense != ExpenseType.SupplierOrder)
                        {
                            bResult = false;
                        }
                    }
                    else if (oTask.IsPersonalExpense)
                    {
                        if (oPersonalExpense == ExpenseType.SupplierOrder || oPersonalExpense == ExpenseType.Sundry)
                        {
                            bResult = false;
                        }
                    }
                    else
                    {
                        if (oPersonalExpense != ExpenseType.Sundry)
                        {
                            bResult = false;
                        }
                    }
                    if (!bResult)
                    {
                        Leap.Timesheet.ObjectModel.Application.Instance.GiveWarning("The Cost Recovery type of " + StringEnum.GetStringValue(oPersonalExpense) + " is not supported by the selected task.", "Type selection");
                    }
                }
            }
            return bResult;
        }
        /// <summary>
        /// update the foreign keys only
        /// </summary>
        /// <param name="oLaCostRecovery"></param>
        public void UpdateCostRecoveryKeys(LaCostRecovery oLaCostRecovery)
        {
            // A null record changes nothing. The writes go straight to the fields, so no
            // PropertyChanged or Refreshed is raised, and Version and VersionOnServer are left as
            // they are.
            if (oLaCostRecovery != null)
            {

                this.m_ExternalIdOld = this.m_ExternalId;
                this.m_ExternalId = oLaCostRecovery.Id;

                this.m_LacSeqNumberOld = this.m_LacSeqNumber;
                this.m_LacSeqNumber = oLaCostRecovery.LacSeqNumber;

                this.m_TsSeqNumberOld = this.m_TsSeqNumber;
                this.m_TsSeqNumber = oLaCostRecovery.TsSeqNumber;

                this.m_InvStatusSeqNumberOld = this.m_InvStatusSeqNumber;
                this.m_InvStatusSeqNumber = oLaCostRecovery.InvStatusSeqNumber;
                //set this to force that it is still dirty
                this.m_IsDirty = true;
            }
        }
        /// <summary>
        /// Text fields start as empty strings rather than null, so a new row compares and formats
        /// without null checks.
        /// </summary>
        private String m_Description = string.Empty;
        private String m_DescriptionOld = string.Empty;
        private String m_Comments = string.Empty;
        private String m_CommentsOld = string.Empty;
        private String m_DateStart = string.Empty;
        private String m_DateStartOld = string.Empty;
        private String m_TimeStart = string.Empty;
        private String m_TimeStartOld = string.Empty;
        private String m_Uuid = string.Empty;
        private String m_UuidOld = string.Empty;
        /// <summary>
        /// Starts true for every instance, including those built with the parameterless
        /// constructor; the two-argument and copy constructors override it.
        /// </summary>
        private Boolean m_IsDirty = true;
        /// <summary>
        /// Separate from the lock(this) used by the setters, so a running ServerSave does not block
        /// property changes on the same row.
        /// </summary>
        private Object m_SynchronisationLock = new Object();
        /// <summary>
        /// Starts as Guid.Empty until a caller assigns a request id through RequestUUID.
        /// </summary>
        private Guid m_RequestUUID = Guid.Empty;

        #endregion
    }

}

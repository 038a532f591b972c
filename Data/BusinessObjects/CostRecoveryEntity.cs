/*
 * Holds one cost recovery as DOHelper maps it to the CostRecovery table, with each property a
 * column of the same name; the nullable types let an empty column load as null.
 */
using System;
using Leap.Timesheet.Client.Data.Base;

namespace Leap.Timesheet.Client.Data.BusinessObjects
{
    /// <summary>
    /// A row of the local CostRecovery table.
    /// </summary>
    public class CostRecoveryEntity : BusinessBase<int>
    {
        public virtual int? ExternalId { get; set; }
        /// <summary>
        /// BusinessLogic.SaveCostRecovery updates the row holding this UUID, or inserts a new row
        /// when it is null or not found.
        /// </summary>
        public virtual Guid? Uuid { get; set; }
        public virtual int? LacSeqNumber { get; set; }
        public virtual long? TsSeqNumber { get; set; }
        public virtual int? InvoiceStatusSeqNumber { get; set; }
        public virtual int? StaffId { get; set; }
        public virtual int? StaffEnteredById { get; set; }
        public virtual int? MatterId { get; set; }
        public virtual int? TaskId { get; set; }
        public virtual int? InvoiceId { get; set; }
        public virtual int? PaymentMethodId { get; set; }
        public virtual string Description { get; set; }
        public virtual string Comments { get; set; }
        public virtual DateTime? DateStart { get; set; }
        public virtual string TimeStart { get; set; }
        public virtual decimal? Quantity { get; set; }
        public virtual decimal? Each { get; set; }
        /// <summary>
        /// Null or at most zero counts as incomplete in BusinessLogic's incomplete-cost query, as
        /// does a missing MatterId unless IsFirmCost is true.
        /// </summary>
        public virtual decimal? Total { get; set; }
        public virtual bool? IncludesTax { get; set; }
        public virtual bool? IsBillable { get; set; }
        public virtual bool? IsFirmCost { get; set; }
        public virtual bool? IsDeleted { get; set; }
        public virtual bool? IsHeld { get; set; }
        public virtual string PersonalExpense { get; set; }
        public virtual int? Version { get; set; }
        public virtual int? VersionOnServer { get; set; }
    }
}

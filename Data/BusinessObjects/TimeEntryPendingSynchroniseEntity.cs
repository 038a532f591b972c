using System;
using Leap.Timesheet.Client.Data.Base;

namespace Leap.Timesheet.Client.Data.BusinessObjects
{
    /// <summary>
    /// A time entry that failed to reach the online timesheet server and waits for the next synchronisation.
    /// </summary>
    public class TimeEntryPendingSynchroniseEntity : BusinessBase<int>
    {
        public virtual Guid? Uuid { get; set; }
        public virtual int? ExternalId { get; set; }
        public virtual int? LacSeqNumber { get; set; }
        public virtual int? TsSeqNumber { get; set; }
        public virtual DateTime? LastSynchronisedDateTime { get; set; }
    }
}

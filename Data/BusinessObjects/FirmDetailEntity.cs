/*
 * Holds one FirmDetail row as DOHelper maps it. Unlike in the entry tables, its flags and
 * ResynchDate are plain value types, so each row needs values in those columns to load.
 */
using System;
using Leap.Timesheet.Client.Data.Base;

namespace Leap.Timesheet.Client.Data.BusinessObjects
{
    /// <summary>
    /// The firm's details as last fetched from the server.
    /// </summary>
    public class FirmDetailEntity : BusinessBase<int>
    {
        public virtual int? FirmCode { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
        public virtual string LacDatabaseGuid { get; set; }
        public virtual string LacMacAddress { get; set; }
        public virtual bool Portability { get; set; }
        public virtual bool IsLockedOut { get; set; }
        public virtual bool IsResynch { get; set; }
        public virtual DateTime ResynchDate { get; set; }
    }
}

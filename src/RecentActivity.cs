/*
 * Wraps a time entry or a cost recovery as a row of recent activity, exposing amount, billed
 * state, description, start time and staff initials as display values. The base class reads each
 * value from its TimeEntry. The subclass uses the parameterless constructor, leaves that entry
 * null and overrides each of those display members to read its CostRecovery instead.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class RecentActivity
    {
        /// <summary>
        /// Creates a RecentActivity from a TimeEntry
        /// </summary>
        /// <param name="timeEntry">Time Entrya</param>
        /// <param name="type">The type of recent activity</param>
        public RecentActivity(TimeEntry timeEntry, RecentActivityType type)
        {
            this.timeEntry = timeEntry;
            this.type = type;
        }

        public RecentActivity() {}

        #region Public Properties

        public virtual decimal Amount
        {
            get { return timeEntry.Total; }
        }

        public virtual string AmountWithPrefix
        {
            // Uses the decimal's default formatting, so the scale carried by Total shows through:
            // 12.5 gives "$12.5" and 12.50 gives "$12.50".
            get { return "$" + timeEntry.Total; }
        }

        public virtual string Billed
        {
            get
            {
                if (timeEntry.IsInvoiced)
                {
                    return "Yes";
                }
                else
                {
                    return "No";
                }
            }
        }

        public virtual string Description
        {
            get
            {
                // Narrative activities show the entry's comments; every other type shows its
                // description.
                if (type == RecentActivityType.Narrative)
                {
                    return timeEntry.Comments;
                }
                else
                {
                    return timeEntry.Description;
                }
            }
        }

        public virtual DateTime DateTimeStart
        {
            get { return timeEntry.DateStartDateTime; }
        }

        public virtual string StaffInitials
        {
            get { return timeEntry.StaffInitials; }
        }

        public RecentActivityType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Null for instances built with the parameterless constructor, which the cost recovery
        /// subclass uses.
        /// </summary>
        public TimeEntry TimeEntry
        {
            get { return timeEntry; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Protected so the subclass can set the type without the time-entry constructor.
        /// </summary>
        protected RecentActivityType type;
        private TimeEntry timeEntry;

        #endregion
    }

    public class CostRecoveryRecentActivity : RecentActivity
    {
        public CostRecoveryRecentActivity(CostRecovery costRec, RecentActivityType type)
        {
            this._costRecovery = costRec;
            this.type = type;
        }

        public override string Description
        {
            get
            {
                return _costRecovery.Description;
            }
        }

        public override string StaffInitials
        {
            get
            {
                // Initials come from the staff member who entered the cost recovery.
                return _costRecovery.StaffEnteredBy.Initials;
            }
        }

        public override DateTime DateTimeStart
        {
            get
            {
                return _costRecovery.DateStartDateTime;
            }
        }

        public override decimal Amount
        {
            get { return this._costRecovery.Total; }
        }

        public override string AmountWithPrefix
        {
            // Always two decimal places, unlike the base: a total of 12.5 gives "$12.50".
            get { return "$" + this._costRecovery.Total.ToString("f2"); }
        }

        public override string Billed
        {
            get { return this._costRecovery.IsInvoiced ? "Yes" : "No"; }
        }

        public CostRecovery CostRecovery
        {
            get { return _costRecovery; }
            set { _costRecovery = value; }
        }

        private CostRecovery _costRecovery;
    }
}

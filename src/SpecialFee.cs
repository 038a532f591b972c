#region Imports

using System;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Represents an specific billing rule.  A level 1 rule is the most specific, matching both staff and task.
    /// </summary>
    public class SpecialFee : ItemBase, IPrimaryKey
    {
        #region Fields

        private int _id;
        private int _externalId;
        private string _name = String.Empty;
        private int _unitLength;
        private int _staffId;
        private int _taskId;
        private int _billingNumber;
        private decimal _billRate;

        #endregion

        #region Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public int ExternalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }
        public int UnitLength
        {
            get { return _unitLength; }
            set { _unitLength = value; }
        }
        public int StaffId
        {
            get { return _staffId; }
            set { _staffId = value; }
        }
        public Staff Staff
        {
            // Looked up in the application-wide staff list on every read, not stored. StaffId 0
            // means no staff.
            get { return Application.Instance.StaffMembers.GetById(StaffId); }
            set
            {
                // Null stores 0, which Level treats as not matching on staff.
                if (value != null)
                    StaffId = value.Id;
                else
                    StaffId = 0;
            }
        }
        public int TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }
        public Task Task
        {
            get { return Application.Instance.Tasks.GetById(TaskId); }
            set
            {
                if (value != null)
                    TaskId = value.Id;
                else
                    TaskId = 0;
            }
        }
        public int BillingNumber
        {
            get { return _billingNumber; }
            set { _billingNumber = value; }
        }
        public decimal BillingRate
        {
            get { return _billRate; }
            set { _billRate = value; }
        }

        /// <summary>
        /// Get's the Level for this billing rule.
        /// </summary>
        public int Level
        {
            get
            {
                // Zero or negative ids count as unset. StaffId 5 with TaskId 0 gives level 2,
                // TaskId 7 alone gives level 3, and both unset gives level 4, the catch-all.
                if (StaffId > 0 && TaskId > 0) return 1;
                else if (StaffId > 0) return 2;
                else if (TaskId > 0) return 3;
                else return 4;
            }
        }

        /// <summary>
        /// Determines if the special fee has a valid billing rate.  This value is greater than 0.
        /// </summary>
        public bool HasBillingRateValue
        {
            // A zero or negative rate counts as no rate, so 0.00 is never a usable override.
            get { return _billRate > 0.0M; }
        }
        /// <summary>
        /// Determines if the special fee has a valid billing number. This value is greater than 0.
        /// </summary>
        public bool HasBillingRateNumber
        {
            get { return _billingNumber > 0; }
        }
        /// <summary>
        /// Determines if the special fee has a valid unit length. This value is greater than 0.
        /// </summary>
        public bool HasUnitLengthRule
        {
            get { return _unitLength > 0; }
        }
        public override string ToString()
        {
            return String.Format("{0}(Task:{1} Matter:{2} Level:{3})", Name, TaskId, StaffId, Level);
        }
        #endregion
    }
}

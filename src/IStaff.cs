namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// This interface is used to formally specify to the worksheet that certain objects house a staff member
    /// </summary>
    public interface IStaff
    {
        /// <summary>
        /// Staff is the member the record belongs to; StaffEnteredBy is the member who entered it.
        /// </summary>
        Staff Staff { get; set; }
        Staff StaffEnteredBy { get; set; }
    }
}

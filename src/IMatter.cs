namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// This interface is used to formally specify to the worksheet that certain objects house a matter
    /// </summary>
    public interface IMatter
    {
        /// <summary>
        /// The matter the object is recorded against.
        /// </summary>
        Matter Matter { get; set; }
    }
}

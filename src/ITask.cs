namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// This interface is used to formally specify to the worksheet that certain objects house a task
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// The task the object is recorded against.
        /// </summary>
        Task Task { get; set; }
    }
}

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Marks a grid row that is a time entry.
    /// </summary>
    public interface ITimeEntry
    {
    }
}

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Marks a grid row that is a cost recovery.
    /// </summary>
    public interface ICostRecovery
    {
    }
}

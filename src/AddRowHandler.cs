namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Provides a method run when the user adds a time entry to a view
    /// </summary>
    /// <param name="e">Event arguments containing the view and register in which the row is to be added</param>
    /// <returns></returns>
    public delegate IRow AddRowHandler(AddRowArgs e);
}

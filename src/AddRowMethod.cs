/*
 * Enumerates three options for adding a row; Default is the zero value.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum AddRowMethod
    {
        Default,
        UseLastMatter,
        CopyCurrentEntry
    }
}

/*
 * Named text-editing commands: cut, copy, paste, select all, and undo.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum EditTextMethod
    {
        Cut,
        Copy,
        Paste,
        SelectAll,
        Undo
    }
}

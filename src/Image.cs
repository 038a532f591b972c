/*
 * Symbolic image identifiers that let the object model refer to pictures by name, covering entry
 * actions, day ranges, printing, timing, connection state and branding.
 */
namespace Leap.Timesheet.ObjectModel {
    public enum Image {
        NewTimeEntry,
        Cross,
        Day1,
        Day7,
        Day31,
        Printer,
        Timer,
        Connected,
        Disconnected,
        LeapMan,
        QuestionMark,
        LeapDocs,
        LeapAccounting
    }
}

/*
 * Column sizing choices: a fixed absolute size or automatic sizing; Absolute is default.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum ColumnSizeType
    {
        Absolute,
        AutoSize
    }
}

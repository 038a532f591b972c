/*
 * Requires a readable and writable integer Id on each implementing type.
 */
namespace Leap.Timesheet.ObjectModel
{
    public interface IPrimaryKey
    {
        int Id { get; set; }
    }
}

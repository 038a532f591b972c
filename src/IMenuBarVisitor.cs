/*
 * Visitor with one Visit overload each for menu items, separators and bars.
 */
namespace Leap.Timesheet.ObjectModel
{
    public interface IMenuBarVisitor
    {
        void Visit(MenuItem m);
        void Visit(Separator m);
        void Visit(MenuBar bar);
    }
}

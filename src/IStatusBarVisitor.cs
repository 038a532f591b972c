/*
 * Visitor with one Visit overload per status bar element: bar, label, progress bar, separator.
 */
namespace Leap.Timesheet.ObjectModel
{
    public interface IStatusBarVisitor
    {
        void Visit(StatusBar bar);
        void Visit(Label label);
        void Visit(ProgressBar progressBar);
        void Visit(Separator separator);
    }
}

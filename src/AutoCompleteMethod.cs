using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Returns a string collection to be used as autocompletion data
    /// </summary>
    /// <returns></returns>
    public delegate AutoCompleteStringCollection AutoCompleteHandler();
}

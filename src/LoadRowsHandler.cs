/*
 * Delegate type for a parameterless callback that returns a list of rows.
 */
using System.Collections.Generic;
namespace Leap.Timesheet.ObjectModel {
    public delegate List<IRow> LoadRowsHandler();
}

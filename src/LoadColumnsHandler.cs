/*
 * Delegate type for a parameterless callback that returns a list of columns.
 */
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel {
    public delegate List<Column> LoadColumnsHandler();
}

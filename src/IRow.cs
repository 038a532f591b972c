/*
 * Grid row contract exposing colour, validity, deletion state and permission, start time and first
 * empty column index, with focus, save, delete and refresh operations and matching events.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace Leap.Timesheet.ObjectModel
{
    public interface IRow
    {
        event EventHandler Focused;

        event EventHandler Refreshed;

        event PropertyChangedEventHandler PropertyChanged;

        System.Drawing.Color Color { get; }

        int FirstEmptyColumnIndex { get; }

        bool IsValid { get; }

        bool IsDeleted { get; }

        bool AllowDelete { get; }

        DateTime Start { get; }

        void Focus();

        void Save();

        void Delete();

        void Refresh();
    }
}

/*
 * Event arguments carrying an AddRowMethod value that is fixed at construction and exposed
 * read-only through Method.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class AddRowArgs : EventArgs
    {
        private readonly AddRowMethod _method;

        public AddRowArgs(AddRowMethod method)
        {
            _method = method;
        }

        public AddRowMethod Method
        {
            get { return _method; }
        }
    }
}

/*
 * Exception type for synchronisation failures, built with or without a message; it adds no members
 * beyond the base Exception.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class SynchronizationException : Exception
    {
        #region Constructors

        public SynchronizationException(string msg)
            : base(msg)
        {
        }
        public SynchronizationException()
        {
        }
        #endregion

    }
}

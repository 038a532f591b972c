/*
 * Base class for server detectors. Subclasses implement DetectServer and may change the protected
 * detection flag, which starts false, and the refresh interval, which starts at 5000 ms; callers
 * read both through properties.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class ServerDetectionHelper
    {
        protected Boolean _hasDetected = false;
        public Boolean HasDetected
        {
            get { return _hasDetected; }
        }

        protected Int32 _refreshDurationInMs = 5000;

        public Int32 RefreshDurationInMs
        {
            get { return _refreshDurationInMs; }
        }

        public abstract void DetectServer();

    }
}

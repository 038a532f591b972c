using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// User preferences saved as XML. The field initialisers are the defaults, and they also apply
    /// to any element missing from the file.
    /// </summary>
    [XmlRoot]
    public class UserSettings
    {
        private bool _stopOnUnits = true;
        /// <summary>
        /// On by default: AddTimeEntry starts the timer of every new time entry.
        /// </summary>
        private bool _startOnNew = true;
        private bool _singleActive = true;
        /// <summary>
        /// Off by default. When on, new rows take the last used matter even when not asked for,
        /// unless the current row is being copied.
        /// </summary>
        private bool _useLastMatter = false;
        private int _cacheDays = 30;
        private int _downloadDays = 90;
        private bool _warnDeletingTimeEntry = true;
        private bool _amountColumnReadOnly = true;
        private bool _isFirstRun = true;
        private bool _isFirstWarning = true;
        /// <summary>
        /// Not range-checked; any int is kept.
        /// </summary>
        private int _selectedPerformanceTab = 0;

        /// <summary>
        /// Contains the selected Chart by the User.
        /// </summary>
        [XmlElement]
        public int SelectedPerformanceTab
        {
            get { return _selectedPerformanceTab; }
            set { _selectedPerformanceTab = value; }
        }

        /// <summary>
        /// Determines if the Start on New option is enabled.
        /// </summary>
        [XmlElement]
        public bool StartOnNew
        {
            get { return _startOnNew; }
            set { _startOnNew = value; }
        }

        /// <summary>
        /// Determines if the Single Active option is enabled.
        /// </summary>
        [XmlElement]
        public bool SingleActive
        {
            get { return _singleActive; }
            set { _singleActive = value; }
        }

        /// <summary>
        /// Determines if the Stop on Units option is enabled.
        /// </summary>
        [XmlElement]
        public bool StopOnUnits
        {
            get { return _stopOnUnits; }
            set { _stopOnUnits = value; }
        }

        /// <summary>
        /// Determines whether or not we should use the last selected matter by the staff
        /// on the next time entry created.
        /// </summary>
        [XmlElement]
        public bool UseLastMatter
        {
            get { return _useLastMatter; }
            set { _useLastMatter = value; }
        }

        /// <summary>
        /// Determines if we are running the first execute of the application.
        /// </summary>
        [XmlElement]
        public bool IsFirstRun
        {
            get { return _isFirstRun; }
            set { _isFirstRun = value; }
        }

        /// <summary>
        /// Determine if it is the first warning for the trust account update.
        /// </summary>
        [XmlElement]
        public bool IsFirstWarning
        {
            get { return _isFirstWarning; }
            set { _isFirstWarning = value; }
        }

        /// <summary>
        /// Determines the number of days time entries, invoices and matters are cached.  A
        /// value of 0 means 'Unlimited.'
        /// </summary>
        [XmlElement]
        public int CacheDays
        {
            get 
            {
              // Values outside 0..30 become 30 on both read and write, so 45 or -1 read back as
              // 30. Zero passes through unchanged.
              if(_cacheDays < 0 || _cacheDays > 30) _cacheDays = 30;
              return _cacheDays; 
            }
            set 
            {
              if (value < 0 || value > 30) _cacheDays = 30;
              else _cacheDays = value; 
            }
        }

        /// <summary>
        /// Determines the number of days time entries, invoices and matters are
        /// initially downloaded.  A value of 0 means 'Unlimited.'
        /// </summary>
        [XmlElement]
        public int DownloadDays
        {
            get 
            {
              // Only negative values are replaced, with 90. There is no upper bound, so 365 is
              // kept.
              if(_downloadDays < 0) _downloadDays = 90;
              return _downloadDays; 
            }
            set
            {
              if (value < 0) _downloadDays = 90;
              else _downloadDays = value; 
            }
        }

        /// <summary>
        /// Determines whether or not we should warn users when they try to delete a Time Entry.
        /// </summary>
        [XmlElement]
        public bool WarnDeletingTimeEntry
        {
            get { return _warnDeletingTimeEntry; }
            set { _warnDeletingTimeEntry = value; }
        }

        /// <summary>
        /// Determines whether or not the Amount Column in the Time Entries Grid should be always ReadOnly.
        /// </summary>
        [XmlElement]
        public bool AmountColumnReadOnly
        {
            get { return _amountColumnReadOnly; }
            set { _amountColumnReadOnly = value; }
        }
    }
}

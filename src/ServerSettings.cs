/*
 * Holds the firm's XML-serializable server preferences and loads and saves them around the
 * application's lifetime. The application constructor sets defaults and hooks Started and Closing.
 * On start, the stored settings are fetched from the configuration provider and applied to this
 * instance, worksheet additions start being tracked, and Loaded is raised. Each staff worksheet
 * added afterwards gets a sync number entry for its staff member if none exists, and on closing
 * the settings are saved back.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot]
    public class ServerSettings
    {
        public event EventHandler Loaded;

        #region constructor

        public ServerSettings(Application application)
        {
            _application = application;

            _application.Started += OnStarted;
            _application.Closing += OnClosing;
            SetDefaults();
        }

        public ServerSettings()
        {
            // XmlSerializer needs a public parameterless constructor to build an instance. Here
            // _application stays null, so this instance never reacts to start or close.
            SetDefaults();
        }

        private void SetDefaults()
        {
            TaskRequired = true;
            AutoLogOn = true;
            FirmCode = string.Empty;
            Address = string.Empty;
            SyncInterval = 180;
            WarnWithinPercent = 25;
            WarnWithinAmount = 1000;
            SyncNumbers = new SyncNumbers();
            CurrentVersion = DateTime.MinValue;
            // The minimum compatible version is read as a date from application settings;
            // IsCompatible compares against it.
            ValidVersion = Convert.ToDateTime(Settings.Default.LACVersionDate);
            DefaultUnitLength = 6;
            LastOpenedVersionNumber = string.Empty;
            TimesheetServer = new TimesheetServerSettings();
            AllowFirmTimeMatters = false;
            LastTuneUpVersion = "0.0.0";
            // Parsed from the running product's version string. It is marked XmlIgnore, so it is
            // never read from the stored file.
            CurrentOpenTimesheetVersion = new Version(System.Windows.Forms.Application.ProductVersion);
        }

        public void Clear()
        {
            // Resets the server values to defaults. AllowFirmTimeMatters, CostRecoveryEnabled,
            // TimesheetServer, LastOpenedVersionNumber, LastTuneUpVersion and
            // CurrentOpenTimesheetVersion keep their current values.
            TaskRequired = true;
            AutoLogOn = true;
            FirmCode = string.Empty;
            Address = string.Empty;
            SyncInterval = 180;
            WarnWithinPercent = 25;
            WarnWithinAmount = 1000;
            SyncNumbers = new SyncNumbers();
            CurrentVersion = DateTime.MinValue;
            ValidVersion = new DateTime(2006, 11, 21);
            DefaultUnitLength = 6;
        }
        #endregion

        #region public properties
        public bool AllowFirmTimeMatters { get; set; }
        public bool IsInitialised
        {
            get
            {
                // FirmCode and Address must both be non-empty. The defaults leave them empty, so a
                // fresh instance reports false.
                return !string.IsNullOrEmpty(FirmCode) && !string.IsNullOrEmpty(Address);
            }
        }

        [XmlIgnore]
        public Version CurrentOpenTimesheetVersion { get; set; }
        [XmlIgnore]
        public bool IsCompatible { get { return CurrentVersion >= ValidVersion; } }
        [XmlElement]
        public DateTime CurrentVersion { get; set; }
        [XmlElement]
        public int SyncInterval { get; set; }
        [XmlElement(typeof(SyncNumbers))]
        public SyncNumbers SyncNumbers { get; set; }
        [XmlElement]
        public bool AutoLogOn { get; set; }
        [XmlElement]
        public bool TaskRequired { get; set; }
        [XmlElement]
        public decimal WarnWithinAmount { get; set; }
        [XmlElement]
        public int WarnWithinPercent { get; set; }
        [XmlElement]
        public string FirmCode { get; set; }
        public int FirmCodeInt
        {
            get
            {
                int firmCode;
                // A failed parse leaves 0, so an empty or non-numeric code such as "AB1" yields 0,
                // while "42" yields 42.
                int.TryParse(FirmCode, out firmCode);
                return firmCode;
            }
        }
        [XmlElement]
        public string Address { get; set; }
        [XmlElement]
        public int DefaultUnitLength
        {
            get { return _defaultUnitLength; }
            set
            {
                // Zero or negative lengths fall back to 6: setting 0 or -3 stores 6, while setting
                // 10 stores 10.
                if (value <= 0)
                    _defaultUnitLength = 6;
                else
                    _defaultUnitLength = value;
            }
        }
        [XmlElement]
        public bool CostRecoveryEnabled { get; set; }
        [XmlIgnore]
        public DateTime ValidVersion { get; private set; }
        [XmlElement(typeof(TimesheetServerSettings))]
        public TimesheetServerSettings TimesheetServer { get; set; }
        [XmlElement]
        public string LastOpenedVersionNumber { get; set; }
        public bool IsLacServerSettingInitialised
        {
            get
            {
                // Adds to IsInitialised by also requiring the timesheet server user name and
                // password.
                return !string.IsNullOrEmpty(FirmCode) && !string.IsNullOrEmpty(Address)
                    && !string.IsNullOrEmpty(TimesheetServer.UserName) && !string.IsNullOrEmpty(TimesheetServer.Password);
            }
        }
        [XmlElement]
        public string LastTuneUpVersion { get; set; }
        #endregion

        #region private/protected methods

        private void OnStarted(object sender, EventArgs e)
        {
            _application.StartupUI.UpdateProgressBar(35, "Loading Brightfold Accounting Preferences...");
            ServerSettings serverSettings = _application.ConfigurationProvider.GetServerSettings();
            if (serverSettings != null)
            {
                // The stored values are applied onto this existing instance rather than replacing
                // it, so the instance keeps its event subscriptions.
                GeneralUtilities.Copy(serverSettings, this);
            }
            else
            {
                // First time use V3.0.3. Need to set it to the current version.
                // Otherwise the application will display the Tune ups form in this version.
                LastTuneUpVersion = System.Windows.Forms.Application.ProductVersion;
            }
            // Subscribed only after the stored settings are applied, so added worksheets are
            // checked against the sync numbers in effect after loading.
            _application.Worksheets.WorksheetAdded += (s, a) => { OnWorksheetAdded(a.Data); };
            OnLoaded();
        }


        private void OnClosing(object sender, EventArgs e)
        {
            try
            {
                // The last opened version is recorded only when the prerequisite checker has
                // loaded and a patch is in effect. The settings are saved either way.
                if (_application.PrerequisiteChecker.IsLoaded && _application.Patch.IsPatch)
                {
                    _application.ServerSettings.LastOpenedVersionNumber = System.Windows.Forms.Application.ProductVersion;
                }
                _application.ConfigurationProvider.SaveServerSettings(_application.ServerSettings);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the application keeps closing even when
                // saving fails.
                LogHelper.LogError("ServerSettings:OnClosing() - Error", ex);
            }
        }

        // Use this to associate a Timesheeter to the only timesheet that would be represented to them.
        // This is only for remote timesheeters.
        private void OnWorksheetAdded(Worksheet worksheet)
        {
            var worksheetStaff = worksheet as WorksheetStaff;
            if (worksheetStaff == null)
                return;

            // Check to see if we already have a sync number for this staff member.
            TimesheetSyncNumber timesheetSyncNumber = GetTimesheetSyncNumber(worksheetStaff.Staff.Id);
            // If there is no sync number, create a new one
            if (timesheetSyncNumber == null)
            {
                // Each staff Id gets one entry, because the lookup above prevents a second entry
                // when the same staff member's worksheet is added again.
                SyncNumbers.TimesheetSyncNumbers.Add(new TimesheetSyncNumber(worksheetStaff.Staff.Id));
            }
        }


        public TimesheetSyncNumber GetTimesheetSyncNumber(int iStaffId)
        {
            // List.Find returns the first entry with a matching StaffId, or null when none
            // matches.
            return SyncNumbers.TimesheetSyncNumbers.Find(delegate (TimesheetSyncNumber num)
            { return num.StaffId == iStaffId; });
        }

        private void OnLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new EventArgs());
            }
        }

        #endregion

        #region variables

        private readonly Application _application;
        private int _defaultUnitLength;

        #endregion
    }
}

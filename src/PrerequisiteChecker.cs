/*
 * Runs start-up checks in two phases driven by events on the Application. When server settings
 * load, it optionally clears them, then settles on ServerStatus.LAC, PTS or OFFLINE by reading
 * local accounting settings, testing the connection, checking firm code and versions and prompting
 * for firm details when needed, and raises ServerSettingsValidated. When the application starts,
 * it reads the ServerStatus chosen earlier to refresh the local data file, upgrade a legacy
 * database or apply a patch, then initialises the database and raises DatabaseInitialised. Fatal
 * mismatches warn, set IsLoaded to false and call Quit.
 */
using System;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class PrerequisiteChecker
    {
        private readonly Application _application;
        private readonly UpgradeManager _upgradeManager;

        /// <summary>
        /// Starts true in the constructor; every warning-and-quit path sets it to false, and
        /// nothing sets it back to true.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public PrerequisiteChecker(Application application)
        {
            _application = application;
            // Both subscriptions happen in the constructor, so the checker must exist before
            // ServerSettings.Loaded and Started fire, or it misses that phase entirely.
            _application.ServerSettings.Loaded += delegate { OnServerSettingsLoaded(); };
            _application.Started += delegate { OnStarted(); };
            _upgradeManager = new UpgradeManager(application);
            IsLoaded = true;
        }

        /// <summary>
        /// Raised at the end of ProcessDatabase on every path, after InitialiseDatabase has
        /// returned.
        /// </summary>
        public event Action DatabaseInitialised; 
        /// <summary>
        /// Raised after SetupLaServerSettings returns, whatever status it settled on, so listeners
        /// should read IsLoaded and the detector's ServerStatus rather than assume success.
        /// </summary>
        public event Action ServerSettingsValidated; 

        private void OnStarted()
        {
            ProcessDatabase();
        }

        private void ProcessDatabase()
        {
            // Becomes true only when settings are not being cleared, no server-side local data
            // update happened, and UpgradeManager reports a legacy database.
            bool toUpgradeDatabase = false;

            // The same flag is checked in ProcessLaSettings, so one clear request wipes both
            // server settings and the local database; the clear path skips data refresh, upgrade
            // and patch but still initialises the database below.
            if (_application.SetupProvider.IsClearSettingsRequested)
            {
                _application.DataProvider.ClearDatabase();
            }
            else
            {
                bool isLocalDataUpdated = false;

                // ServerStatus was written during the settings phase; OFFLINE matches neither
                // branch, which leaves isLocalDataUpdated false and leads on to the
                // upgrade-or-patch choice.
                if (_application.ServerDetector.ServerStatus == ServerStatus.LAC)
                {
                    if (_application.LogOnManager.UpdateLocalDataFileForLAC())
                    {
                        _application.StartupUI.UpdateProgressBar(55, "Verifying local data with LAC...");
                        isLocalDataUpdated = true;
                    }
                }
                else if (_application.ServerDetector.ServerStatus == ServerStatus.PTS)
                {
                    if (_application.LogOnManager.UpdateLocalDataFileForPTS())
                    {
                        _application.StartupUI.UpdateProgressBar(55, "Verifying local data with PTS...");
                        isLocalDataUpdated = true;
                    }
                }

                // Upgrade and patch are alternatives and run only when no refresh happened; for
                // example, status LAC with UpdateLocalDataFileForLAC returning false and no legacy
                // database leads to RunPatch.
                if (!isLocalDataUpdated)
                {
                    if (_upgradeManager.ToProcessLegacyDatabase)
                    {
                        toUpgradeDatabase = true;
                    }
                    else
                    {
                        _application.StartupUI.UpdateProgressBar(55, "Applying Software Updates...");
                        _application.Patch.RunPatch(); // apply software patch
                    }
                }
            }

            // The progress value stays at 55 on every path here; only the status text changes.
            if (!toUpgradeDatabase)
            {
                _application.StartupUI.UpdateProgressBar(55, "Verifying Local Database...");
            }
            else
            {
                _application.StartupUI.UpdateProgressBar(55, "Applying Database Updates...");
                _upgradeManager.ProcessLegacyDatabase(); // database upgrade 
            }

            // Runs on every path, after any clear or legacy upgrade, so initialisation always sees
            // the database in its final state.
            _application.DataProvider.InitialiseDatabase();
            OnDatabaseInitialised();
        }

        private void OnDatabaseInitialised()
        {
            // Copying the delegate to a local before the null check means a subscriber removed
            // between the check and the call cannot cause a null invocation.
            Action handler = DatabaseInitialised;
            if (handler != null)
            {
                handler();
            }
        }

        private void OnServerSettingsLoaded()
        {
            ProcessLaSettings();
        }

        private void ProcessLaSettings()
        {
            SetupProvider setup = _application.SetupProvider;

            // Cleared server settings are then rebuilt by SetupLaServerSettings, which may show
            // the firm-details panel again.
            if (setup.IsClearSettingsRequested)
            {
                setup.ClearServerSettings();
            }

            SetupLaServerSettings();
            OnServerSettingsValidated();
        }

        private void OnServerSettingsValidated()
        {
            Action handler = ServerSettingsValidated;
            if (handler != null)
            {
                handler();
            }
        }   

        /// <summary>
        /// Auto set the server's setting..
        /// Try to find LEAPAcccounting first
        /// </summary>
        private void SetupLaServerSettings()
        {
            ServerDetector detector = _application.ServerDetector;

            try
            {
                _application.ReportStatus("Checking Server Settings...");

                // With no local accounting settings, GetLeapAccountingInfo(false) decides the
                // status and everything below is skipped.
                _application.StartupUI.UpdateProgressBar(36, "Looking for LEAP Accounting Preferences...");
                // First we check if LACSettings is available in the Server.xml
                LaLocalSettings laLocalSettings = _application.LaLocalSettings;
                if (laLocalSettings == null)
                {
                    GetLeapAccountingInfo(false);
                    /**
                     * There is no LocalAccounting Settings Information available. We try to check the web for LA
                     */
                    return;
                }

                // The firm code is stored before the validity check, so it is kept even when the
                // settings turn out to be invalid, and it is the value the server's firm code is
                // compared with below.
                _application.ServerSettings.FirmCode = laLocalSettings.FirmCode.ToString();

                if (!laLocalSettings.IsValid)
                {
                    IsLoaded = false;
                    _application.GiveWarning(
                            "Leap Accounting not setup properly for Timesheet. Please setup Leap Accounting first...",
                            "Leap Accounting Settings");
                    _application.Quit();
                    return;
                }

                _application.StartupUI.UpdateProgressBar(37, "Looking for LEAP Accounting");
                // Verify LACSettings First 
                String laServerAdress = laLocalSettings.WebserviceAddress;
                LaInfo laInfo = null;
                LaNewServerSetting timesheetServerSetting = null;

                // laInfo and timesheetServerSetting stay null unless the address is non-empty, the
                // connection test passes and FetchInfo returns a value; any of those failing sends
                // control to the portability branch.
                if ((!String.IsNullOrEmpty(laServerAdress)) && _application.LaDataProvider.TestConnection(laServerAdress))
                {
                    if (!String.IsNullOrEmpty(laServerAdress))
                    {
                        _application.ServerSettings.Address = laServerAdress;
                        _application.StartupUI.UpdateProgressBar(38, "Loading LEAP Accounting Preferences...");
                        laInfo = _application.LaDataProvider.FetchInfo(_application.ServerSettings.Address);
                        if (laInfo != null)
                        {
                            timesheetServerSetting =
                                _application.LaDataProvider.FetchNewServerSetting(new LaTerminal(),
                                                                                  _application.ServerSettings.Address);
                        }
                    }
                }

                if ((laInfo != null) && (timesheetServerSetting != null))
                {
                    // An empty stored firm code skips this check; for example, stored "123"
                    // against a server reporting "456" warns, quits and returns before any setting
                    // is overwritten.
                    if (!String.IsNullOrEmpty(_application.ServerSettings.FirmCode) &&
                        laInfo.FirmCode != _application.ServerSettings.FirmCode)
                    {
                        IsLoaded = false;
                        String msgintToLog =
                            String.Format("Different Firm Code Detected. Please change back to datafile for firm:{0}", _application.ServerSettings.FirmCode);
                        _application.GiveWarning(msgintToLog, "Leap Accounting Settings");
                        _application.Quit();
                        return;
                    }
                    // Logging on is automatic exactly when the server does not require it.
                    _application.ServerSettings.AutoLogOn = !laInfo.LogOnRequired;
                    _application.ServerSettings.FirmCode = laInfo.FirmCode;
                    _application.ServerSettings.CurrentVersion = laInfo.VersionDate;

                    // IsCompatible is read after CurrentVersion has been set from the server's
                    // VersionDate, so the check reflects the server just contacted.
                    if (!_application.ServerSettings.IsCompatible)
                    {
                        IsLoaded = false;
                        _application.GiveWarning(
                            string.Format("This version of LEAP Timesheet requires LEAP Accounting v{0} or above.", Convert.ToDateTime(Settings.Default.LACVersionDate).ToShortDateString()),
                            "Installation Error");
                        _application.Quit();
                    }

                    // The minimum version check only applies when the server supplies a minimum.
                    if (laInfo.MintTimeSheetVersion != null)
                    {
                        if (_application.ServerSettings.CurrentOpenTimesheetVersion < laInfo.MintTimeSheetVersion)
                        {
                            IsLoaded = false;
                            _application.GiveWarning(
                                string.Format("LEAP Accounting requires LEAP Timesheet version v{0} or above.", laInfo.MinTimesheetVersionString), "Installation Error");
                            _application.Quit();
                        }
                    }

                    // The four values are copied from the fetched setting one by one onto
                    // NewServerSettings.
                    _application.NewServerSettings.IPAddress = timesheetServerSetting.IPAddress;
                    _application.NewServerSettings.MachineName = timesheetServerSetting.MachineName;
                    _application.NewServerSettings.PortNumber = timesheetServerSetting.PortNumber;
                    _application.NewServerSettings.Type = timesheetServerSetting.Type;

                    // This status makes ProcessDatabase take the LAC refresh branch.
                    detector.ServerStatus = ServerStatus.LAC;
                }
                else
                {
                    _application.StartupUI.UpdateProgressBar(38, "Looking for LEAP Accounting Online...");
                    // Dont have LACSettings .. PTS??
                    bool havePortability = GetPTSPortability(_application.ServerSettings.FirmCodeInt);
                    detector.HasPortability = havePortability;

                    // Without portability, an empty firm code is fatal; otherwise the application
                    // continues with status OFFLINE.
                    if (!havePortability)
                    {
                        if (String.IsNullOrEmpty(_application.ServerSettings.FirmCode))
                        {
                            IsLoaded = false;
                            _application.GiveWarning(
                              "Leap Accounting not setup properly for Timesheet. Please setup Leap Accounting first...",
                              "Leap Accounting Settings");
                            _application.Quit();
                        }
                        detector.ServerStatus = ServerStatus.OFFLINE;
                    }
                    else
                    {
                        GetLeapAccountingInfo(true);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the whole sequence, including the nested
                // GetLeapAccountingInfo calls, ends in OFFLINE without changing IsLoaded.
                detector.ServerStatus = ServerStatus.OFFLINE;
            }
        }

        /// <summary>
        /// Logs and swallows failures so callers only see a yes or no answer.
        /// </summary>
        private bool GetPTSPortability(int firmCode)
        {
            try
            {
                return (_application.LtsDataProvider.GetFirmPortability(firmCode));
            }
            catch (Exception ex)
            {
                LogHelper.LogError("PreRequisiteChecker:GetPTSPortability() - Failed to determine portability", ex);
                return false;
            }
        }

        /// <summary>
        /// isPTSFound tells whether portability is already known. When the settings are not yet
        /// initialised it prompts for firm details and authenticates, calling itself again after
        /// each failed attempt; when they are initialised it decides between PTS and OFFLINE
        /// without prompting.
        /// </summary>
        private void GetLeapAccountingInfo(bool isPTSFound)
        {
            ServerDetector detector = _application.ServerDetector;

            if (!_application.ServerSettings.IsLacServerSettingInitialised)
            {
                /**
                 * Force the display of the close button.
                 */
                _application.ForceCloseSplashScreen = true;
                /**
                 * The user may have entered the login information position LEAP Accounting
                 * as such, we cater for the Server Settings to have the necessary information
                 * once we know that we have the latest settings. We record them.
                 */                                
                String previousFirmCode = _application.ServerSettings.FirmCode;
                // These values are captured before the panel so they can be restored if the
                // details entered in it fail to authenticate.
                String previousAddress = _application.ServerSettings.Address;
                String previousUserName = _application.ServerSettings.TimesheetServer.UserName;
                String previousPassword = _application.ServerSettings.TimesheetServer.Password;
                
                _application.StartupUI.UpdateProgressBar(35, string.Empty);
                // A false result from the panel warns and quits instead of going on to
                // authentication.
                bool willExitApp = _application.StartupUI.ShowLacServerSettingPanel();

                if (!willExitApp)
                {
                    IsLoaded = false;
                    _application.GiveWarning("The Firm's Leap Accounting Details has not been set up.....Timesheet will shut down", "Leap Timesheet Settings");
                    _application.Quit();
                    return;
                }

                /**
                 * Switch back to the status we need.
                 */
                _application.ForceCloseSplashScreen = false;
                _application.StartupUI.UpdateProgressBar(45, "Sending Firm Details...");

                bool isAuthenticated;
                // Portability is checked again when it was not known earlier, because it may have
                // been granted since; without it authentication is treated as failed without
                // contacting the server.
                if (isPTSFound)
                {
                    isAuthenticated = _application.LtsDataProvider.Authenticate(_application.Authentication);
                }
                else
                {
                    isPTSFound = GetPTSPortability(_application.ServerSettings.FirmCodeInt);
                    /**
                     * There may be a delay in the server being converted into full PTS
                     * so a requested portability could lead to successful processing.
                     */
                    if (isPTSFound)
                    {
                        isAuthenticated = _application.LtsDataProvider.Authenticate(_application.Authentication);
                    }
                    else
                    {
                        isAuthenticated = false;
                    }
                }


                // HasPortability records the authentication result, not just whether portability
                // exists.
                detector.HasPortability = isAuthenticated;
                if (!isAuthenticated)
                {
                    /**
                     * We need to ensure whatever setting we need are restored.
                     */
                    _application.ServerSettings.FirmCode = previousFirmCode;
                    _application.ServerSettings.Address = previousAddress;
                    _application.ServerSettings.TimesheetServer.UserName = previousUserName;
                    _application.ServerSettings.TimesheetServer.Password = previousPassword;
                    // The warning text and the next attempt depend on whether portability was
                    // found; each failed attempt adds one level of recursion until authentication
                    // succeeds or the panel returns false.
                    if (isPTSFound)
                    {
                        string errorMsg = "LEAP Timesheet cannot authenticate with LEAP Timesheet Server." +
                                      Environment.NewLine + Environment.NewLine + "Invalid firm user name or password. Please re-enter the correct firm details.";
                        _application.GiveWarning(errorMsg, "Leap Timesheet Setting");
                        GetLeapAccountingInfo(true);
                    }
                    else
                    {
                        string errorMsg = "Unable to connect to the LEAP Timesheet Server.. Please re-enter the correct firm details.";
                        _application.GiveWarning(errorMsg, "Leap Timesheet Setting");
                        GetLeapAccountingInfo(false);
                    }
                    
                    return;
                }

                detector.ServerStatus = ServerStatus.PTS;
            }
            else
            {
                /**
                 * There is no need to force the closing of the start-up screen. The panel is not shown.
                 */
                _application.ForceCloseSplashScreen = false;
                // With settings already initialised and portability already known, PTS is chosen
                // without authenticating.
                if (isPTSFound)
                {
                    detector.ServerStatus = ServerStatus.PTS;
                    return;
                }
                /**
                 * We may have the settings by are not aware that we have
                 * portability and just waiting for the offline PTS to be converted.
                 */
                isPTSFound = GetPTSPortability(_application.ServerSettings.FirmCodeInt);
                  
                /**
                 * There may be a delay in the server being converted into full PTS
                 * so a requested portability could lead to successful processing.
                 */
                bool isAuthenticated = isPTSFound && _application.LtsDataProvider.Authenticate(_application.Authentication);
                // The && skips Authenticate when portability is not found, so HasPortability is
                // true only when both checks pass.
                detector.HasPortability = isAuthenticated;
                if (isAuthenticated)
                {
                    detector.ServerStatus = ServerStatus.PTS;
                    return;
                }

                // Reached when portability is missing or authentication fails; ProcessDatabase
                // then takes neither refresh branch.
                detector.ServerStatus = ServerStatus.OFFLINE;
            }
        }
    }
}

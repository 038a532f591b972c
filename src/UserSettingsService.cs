/*
 * Holds the current user's UserSettings and ties their loading and saving to application events.
 * It starts from a default UserSettings. On authentication, the stored settings replace the
 * default unless a settings clear was requested. On closing, they are saved only once loading has
 * run.
 */
using System;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class UserSettingsService
    {
        private readonly Application _application;
        
        public Boolean IsUserSettingsLoaded
         {get; private set;}

        private UserSettings _userSettings;

        public UserSettingsService(Application application)
        {
            //Instantiate with a Default UserSettings object
            _userSettings = new UserSettings();
            //Set properties
            _application = application;
            //Register handlers
            _application.LogOnManager.Authenticated += OnAuthenticated;
            _application.Closing += OnClosing;
        }

        public UserSettings UserSettings
        {
            get { return _userSettings; }
        }

        /// <summary>
        /// With force false, nothing is saved until OnAuthenticated has set IsUserSettingsLoaded;
        /// force true saves regardless.
        /// </summary>
        public void SaveSettings(Boolean force)
        {
            //Check the settings have been loaded before saving
            if (!force && !IsUserSettingsLoaded){
                return;
            }

            //Save the user settings xml
            _application.ConfigurationProvider.SaveUserSettings();
        }

        private void OnAuthenticated(object sender, EventArgs e)
        {
            _application.StartupUI.UpdateProgressBar(67, "Loading Staff Settings...");

            if (!_application.SetupProvider.IsClearSettingsRequested)
            {
                //Load the user settings, keep the default one if null.
                var temp = _application.ConfigurationProvider.LoadUserSettings();
                if (temp != null)
                {
                    _userSettings = temp;
                }

                // Reads through _application.UserSettings, not this service's field; on a first
                // run the download-days panel's result is stored there.
                if (_application.UserSettings.IsFirstRun)
                {
                    _application.StartupUI.UpdateProgressBar(85, String.Empty);
                    _application.UserSettings.DownloadDays = _application.StartupUI.ShowDownloadSettingPanel();
                }
            }

            // Set even when a clear was requested and nothing was loaded, so SaveSettings(false)
            // will then save.
            IsUserSettingsLoaded = true;
        }
        
        private void OnClosing(object sender, EventArgs e)
        {
            try
            {
                _application.UpdateClosingScreenProgressBar(35, "Closing. Saving User Settings.....");

                // Cleared before saving, so the saved settings no longer count as a first run.
                _application.UserSettings.IsFirstRun = false;
                SaveSettings(false);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("UserSettings:OnClosing() - Error", ex);    
            }  
        }
    }
}

using System;
using System.Linq;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Start-up setup: the clear-settings switch (/clearsettings on the command line) and the
    /// accounting server settings.
    /// </summary>
    public class SetupProvider : ObjectModel.SetupProvider
    {
        public const string ClearSettingsSwitch = "/clearsettings";

        public SetupProvider()
        {
        }

        public override bool IsClearSettingsRequested
        {
            get
            {
                return Environment.GetCommandLineArgs().Skip(1)
                    .Any(arg => string.Equals(arg, ClearSettingsSwitch, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Clears the server settings and stores them cleared, so start-up finds the servers and
        /// asks for the firm's details again.
        /// </summary>
        public override void ClearServerSettings()
        {
            Application application = Application.Instance;
            application.ServerSettings.Clear();
            application.ConfigurationProvider.SaveServerSettings(application.ServerSettings);
            LogHelper.LogInfo("SetupProvider.ClearServerSettings() - Server settings cleared.");
        }

        /// <summary>
        /// Takes the firm code and server address from the accounting program's local settings
        /// into the server settings, when those local settings are there and valid.
        /// </summary>
        public override void SetupLaServerSettings()
        {
            Application application = Application.Instance;
            LaLocalSettings localSettings = application.LaLocalSettings;
            if (localSettings == null || !localSettings.IsValid)
            {
                LogHelper.LogInfo("SetupProvider.SetupLaServerSettings() - No valid accounting settings found.");
                return;
            }
            application.ServerSettings.FirmCode = localSettings.FirmCode.ToString();
            application.ServerSettings.Address = localSettings.WebserviceAddress;
            application.ConfigurationProvider.SaveServerSettings(application.ServerSettings);
        }
    }
}

/*
 * Checks whether the PTS server at the configured timesheet server address answers and whether the
 * firm code has portability, exposing the results through _hasDetected and HasPortability. The
 * refresh interval comes from the PTSDetectionRefreshDurationInMs app setting.
 */
using System;
using System.Configuration;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Attempts to detect PTS server.
    /// </summary>
    public sealed class ServerDetectionHelperForLTS : ServerDetectionHelper
    {
        #region Varaibles

        private readonly Application _application;
        private bool _hasPortability;

        #endregion

        #region Properties

        public bool HasPortability
        {
            get { return _hasPortability; }
        }

        #endregion

        #region Constructors

        internal ServerDetectionHelperForLTS(Application application)
        {
            _application = application;

            _refreshDurationInMs = Convert.ToInt32(
                ConfigurationManager.AppSettings["PTSDetectionRefreshDurationInMs"].ToString());
        }

        #endregion

        #region Detection Methods

        public override void DetectServer()
        {
            // Both flags are cleared first, so an exception leaves them false. The one exception
            // is a successful TestConnection followed by a failing GetFirmPortability, which
            // leaves _hasDetected true and HasPortability false.
            _hasDetected = false;
            _hasPortability = false;

            try
            {
                _hasDetected = _application.LtsDataProvider.TestConnection(_application.ServerSettings.TimesheetServer.Address);
                _hasPortability = _application.LtsDataProvider.GetFirmPortability(_application.ServerSettings.FirmCodeInt);
            }
            catch (Exception e)
            {
                LogHelper.LogError("Error occurs in detecting PTS server.", e);
            }
        }

        #endregion
    }
}

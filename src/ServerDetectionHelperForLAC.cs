using System;
using System.Configuration;
using System.Threading;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Attempts to detect LAC server.
    /// </summary>
    public sealed class ServerDetectionHelperForLAC : ServerDetectionHelper
    {
        #region Variables

        private readonly Application _application;

        #endregion

        #region Constructors

        internal ServerDetectionHelperForLAC(Application application)
        {
            _application = application;

            // A missing setting converts to 0 rather than throwing.
            _refreshDurationInMs = Convert.ToInt32(ConfigurationManager.AppSettings["LacDetectionRefreshDurationInMs"]);
        }

        #endregion

        #region Detection Methods

        public override void DetectServer()
        {
            // Any failure, whether a general error or an abort, resets _hasDetected to
            // false.
            try
            {
                _hasDetected = _application.LaDataProvider.TestConnection(_application.ServerSettings.Address);
            }
            catch (ThreadAbortException)
            {
                // this exception is an accepted exception when use async function
                _hasDetected = false;
            }
            catch (Exception e)
            {
                _hasDetected = false;
                LogHelper.LogError("Error occurs in detecting LAC server.", e);
            }
        }

        #endregion
    }
}

using System;
using Leap.Timesheet.Common;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Factory for creating synchroniser based on Server status.
    /// </summary>
    /// <remarks>
    /// This follows a Simple-Factory pattern in design.
    /// </remarks>
    static class SynchroniserFactory
    {
        /// <summary>
        /// Connection is checked before any LTS state is touched. A LAC connection wins even when
        /// LTS is also connected. Any exception is logged and swallowed, so callers get null both
        /// when no connection exists and when creation fails, and must handle null.
        /// </summary>
        internal static ISynchroniser GetSynchroniser( Worksheet owner )
        {
            try
            {
                // Check only to see if is LAC connection
                if ( Application.Instance.LogOnManager.IsConnected )
                {
                    // Only care about this connection. Should not care about LTS database
                    return GetLacSynchroniser( owner );
                }
                // Only need to get LTS
                else if ( Application.Instance.LogOnManager.IsLtsConnected )
                {
                    return GetLtsSynchroniser( owner );
                }

            }
            catch ( Exception ex )
            {
                LogHelper.LogError( "Unable to find a valid synchroniser.", ex );
            }

            // Reached when neither connection is up, when creation threw, or after Quit was
            // requested from the LTS path.
            return null;
        }

        /// <summary>
        /// Gets LacSynchroniser.
        /// </summary>
        private static ISynchroniser GetLacSynchroniser( Worksheet owner )
        {
            return new LacSynchroniser( Application.Instance, owner );
        }

        /// <summary>
        /// Gets LtsSynchroniser.
        /// </summary>
        private static ISynchroniser GetLtsSynchroniser( Worksheet owner )
        {
            // Check to see if Portability is not setup
            if ( !Application.Instance.ServerDetector.HasPortability )
            {
                // If not already there
                if ( Application.Instance.LaLocalSettings == null )
                {
                    // Without portability and without local accounting settings the client cannot
                    // locate the server, so it warns and quits. Null is returned either way, so
                    // the caller still receives no synchroniser while the application shuts down.
                    string reminder =
                        string.Format( "Leap Accounting location file not found at {0}. Run Leap Accounting first...",
                                       Application.Instance.LaLocalSettingsPath );

                    Application.Instance.GiveWarning( reminder, "Leap Accounting Settings" );
                    Application.Instance.Quit();
                }

                return null;
            }

            // Check to see LAC setting in initialised
            if ( !Application.Instance.ServerSettings.IsLacServerSettingInitialised && !InitialiseLacServerSettings( owner ) )
            {
                return null;
            }

            return new LtsSynchroniser( Application.Instance, owner );
        }

        /// <summary>
        /// LAC server setting initialisation through showing ServerSettingProvider
        /// </summary>
        static bool InitialiseLacServerSettings( Worksheet owner )
        {
            // LAC settings required
            DialogResult result = Application.Instance.ServerSettingProvider.ShowServerSettingDialog();

            if ( result == DialogResult.Cancel )
            {
                Application.Instance.GiveWarning( "Please enter in your firm's Leap Accounting details...",
                                                  "Leap Timesheet Setting" );
                return false;
            }

            // Authentication runs only after the dialog closes with something other than Cancel,
            // so it uses whatever details the user has just entered.
            bool ok = Application.Instance.LtsDataProvider.Authenticate( Application.Instance.Authentication );
            if ( !ok )
            {
                Application.Instance.GiveWarning( "Invalid user name and password. Please enter in a correct one.",
                                                  "Leap Timesheet Setting" );
                return false;
            }

            return true;
        }
    }
}

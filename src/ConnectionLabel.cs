/*
 * Status label that follows the log-on manager's connection state. It shows connected text and
 * image for either a primary connection or an online-server connection, and a disconnected state
 * otherwise.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class ConnectionLabel : Label
    {
        private readonly Application _application;

        public ConnectionLabel(Application application)
            : base("Disconnected", Image.Disconnected)
        {
            DisplayStyle = DisplayStyle.ImageAndText;
            _application = application;
            _application.LogOnManager.ConnectionChanged += Instance_ServerConnectionChanged;
        }

        void Instance_ServerConnectionChanged(object sender, EventArgs e)
        {
            // Changes raised before the application is initialised are ignored, so the label keeps
            // its current text and image until the next change after initialisation.
            if (_application.Initialised)
            {
                // The primary connection is checked first, so when both flags are true its text
                // wins.
                if (_application.LogOnManager.IsConnected)
                {
                    Text = "Connected to LEAP Accounting";
                    Image = Image.Connected;
                }
                else if (_application.LogOnManager.IsLtsConnected)
                {
                    Text = "Connected to Online Server";
                    Image = Image.Connected;
                }
                else
                {
                    Text = "Disconnected";
                    _application.ReportStatus(string.Empty);
                    _application.ReportCompletion();
                    Image = Image.Disconnected;
                }
            }
        }
    }
}

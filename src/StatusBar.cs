/*
 * A status bar model whose items are added only once the log-on manager reports authentication. On
 * that event it updates the startup progress display, then appends a status label, a progress bar,
 * a separator and a connection label, in that order.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class StatusBar
    {
        public StatusBar(Application application)
        {
            _application = application;
            _application.LogOnManager.Authenticated += OnAuthenticated;
        }

        public Controls Items
        {
            get { return _items; }
        }

        readonly Controls _items = new Controls();

        void OnAuthenticated(Object sender, EventArgs e)
        {
            // StartupUI is used here without a null check.
            _application.StartupUI.UpdateProgressBar(67, "Loading Status Bar...");

            // The list is not cleared first, so each Authenticated event appends another four
            // items.
            Items.Add(new ApplicationStatusLabel(_application));
            Items.Add(new ApplicationProgressBar(_application));
            Items.Add(new Separator());
            Items.Add(new ConnectionLabel(_application));
        }

        readonly Application _application;
    }
}

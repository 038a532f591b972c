/*
 * Mirrors the application's progress reports in a status-bar progress item. It starts hidden, is
 * shown and updated on each ProgressChanged report, and is hidden again on ProcessCompletion.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class ApplicationProgressBar : ProgressBar
    {
        public ApplicationProgressBar(Application application)
        {
            Visible = false;
            application.ProcessCompletion += Instance_ProcessCompletion;
            application.ProgressChanged += Instance_ProgressChanged;
        }

        void Instance_ProgressChanged(object sender, DataEventArgs<int> e)
        {
            // Each report makes the bar visible again, so a process started after a completion
            // reappears without any extra call.
            Visible = true;
            Value = e.Data;
        }

        void Instance_ProcessCompletion(object sender, EventArgs e)
        {
            Visible = false;
        }
    }
}

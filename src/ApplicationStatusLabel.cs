/*
 * Shows the application's latest status text in a spring label, and sets a fixed completed message
 * when a process finishes. When the application keeps a report list, each accepted status message
 * is also appended to it as a timestamped log item of type "Session".
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class ApplicationStatusLabel : Label
    {
        private readonly Application _application;

        public ApplicationStatusLabel(Application application)
            : base("", true)
        {
            _application = application;

            _application.StatusChanged += Instance_StatusChanged;
            _application.ProcessCompletion += Instance_ProcessCompletion;
        }

        void Instance_ProcessCompletion(object sender, EventArgs e)
        {
            Text = "Completed.";
        }

        void Instance_StatusChanged(object sender, DataEventArgs<string> e)
        {
            // Null arguments and empty messages are ignored, so they neither clear the label nor
            // add a log entry.
            if (e == null || string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            Text = e.Data;

            // Logging is skipped when no report list exists; the logged message is the Text just
            // assigned, which equals e.Data.
            if (_application.ReportStatusList != null)
            {
                LogItem logItem = new LogItem
                {
                    DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"),
                    Message = Text,
                    Type = "Session"
                };

                _application.ReportStatusList.Add(logItem);
            }
        }
    }
}

/*
 * Appends timestamped lines to a per-user, per-day file in the application data directory. The
 * file is opened only when the first line is written and closed on Dispose.
 */
using System;
using System.IO;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel.AuditTrail
{
    internal class AuditTrailLogger : IDisposable
    {
        private readonly string _staffId;
        private string _logFilename;
        private TextWriter _logWriter;

        public AuditTrailLogger(string staffId)
        {
            _staffId = staffId;
            // The name is fixed here from today's date, in the pattern yyyyMMdd-AB-AuditTrail.log
            // for initials AB. A logger kept past midnight keeps writing to the earlier day's
            // file.
            string logFileName = string.Format("{0:yyyyMMdd}-{1}-AuditTrail.log", DateTime.Today, _staffId);
            _logFilename = Path.Combine(GeneralUtilities.ApplicationDataDirectory, logFileName);
        }

        public string LogFilename
        {
            get { return _logFilename; }
        }

        private TextWriter LogWriter
        {
            get
            {
                if (_logWriter == null)
                {
                    // AutoFlush sends each line to the file at once instead of holding it in a
                    // buffer until Dispose.
                    var logWriter = File.AppendText(LogFilename);
                    logWriter.AutoFlush = true;
                    _logWriter = logWriter;
                }

                return _logWriter;
            }
        }

        public void WriteLine(string line)
        {
            // Each line starts with the current local time in general date and time format.
            LogWriter.WriteLine("{0:G} {1}", DateTime.Now, line);
        }

        public void WriteLine(string format, params object[] arg)
        {
            WriteLine(string.Format(format, arg));
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_logWriter == null)
                return;

            _logWriter.Flush();
            _logWriter.Close();
            // Clearing the writer lets a later WriteLine reopen the file in append mode.
            _logWriter = null;
        }

        #endregion
    }
}

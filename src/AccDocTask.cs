/*
 * Hands a request to another application by writing an XML file into an AccDoc folder under the
 * temp path, then restoring and focusing that application's window. Each public Open method checks
 * its id and fills a settings template by replacing placeholder tokens. It stores the content,
 * folder and file name in fields, then starts a worker thread that reads those fields to write the
 * file. The worker calls the owning manager's Remove in a finally block when it ends, and Abort
 * can stop a worker that has not yet stopped.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using Leap.Timesheet.Common;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class AccDocTask
    {
        #region Dll Imports
        /// <summary>
        /// Passed to ShowWindow as the Win32 restore command, so a minimised window returns to its
        /// normal size before it is focused.
        /// </summary>
        private const Int32 RestoreCommand = 9;

        // This function sets the currently active window
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, Int32 iCommandShow);

        #endregion

        #region Private Members
        /// <summary>
        /// Worker running CreateXmlInAccDocFolder. It is null before a request starts and is
        /// cleared when the worker finishes or is aborted.
        /// </summary>
        private Thread _worker;

        private readonly Application _application;
        private readonly AccDocTaskManager _manager;
        #endregion

        public string ProcessName { get; set; }

        /// <summary>
        /// Set by an Open method before the worker starts and read by the worker, so they must be
        /// filled in first. The worker writes _content to _folder plus _fileName.
        /// </summary>
        private string _content = string.Empty;
        private string _folder = string.Empty;
        private string _fileName = string.Empty;

        public AccDocTask(Application application, AccDocTaskManager manager, string sProcessName)
        {
            _application = application;
            _manager = manager;

            ProcessName = sProcessName;
        }

        /// <summary>
        /// Returns true once the worker has started, not once the file is written. A non-positive
        /// id returns false without starting anything, and any exception is logged and returns
        /// false. For example, id 42 puts "42" in place of [Unique] in the template.
        /// </summary>
        public bool OpenMatterInLeapAccounting(int codeUnique)
        {
            bool result = false;

            try
            {
                if (codeUnique > 0)
                {
                    string actionName = "Open_TA";

                    string accDocMatterId = codeUnique.ToString();
                    _content = Settings.Default.LEAPAccMatterXmlTemplate.Replace("[Unique]", accDocMatterId);

                    // The action token depends on the selected grid: Open_CR when the cost
                    // recovery grid is selected, otherwise Open_TA.
                    if (_application.CostRecoveryGridView.IsSelected)
                    {
                        actionName = "Open_CR";
                    }

                    _content = _content.Replace("[Action]", actionName);

                    // Both accounting requests use this folder and file name, so a later request
                    // overwrites an earlier one's file when its worker writes.
                    _folder = Path.GetTempPath() + "AccDoc\\";
                    _fileName = "DocToAcc.xml";

                    _worker = new Thread(CreateXmlInAccDocFolder);
                    _worker.Start();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogHelper.LogError(@"AccDocTask:OpenMatterInLeapAccounting - Error occurs", ex);
            }

            return result;
        }

        /// <summary>
        /// Follows the same flow as OpenMatterInLeapAccounting, but fills the [Staff] token of the
        /// time and fee analysis template and replaces no action token.
        /// </summary>
        public bool OpenTimeAndFeeAnalysisInLeapAccounting(int staffCodeUnique)
        {
            bool result = false;

            try
            {
                if (staffCodeUnique > 0)
                {

                    string accDocStaffId = staffCodeUnique.ToString();
                    _content = Settings.Default.LEAPAccountingTimeFeeAnalysisTemplate.Replace("[Staff]", accDocStaffId);

                    _folder = Path.GetTempPath() + "AccDoc\\";
                    _fileName = "DocToAcc.xml";


                    _worker = new Thread(CreateXmlInAccDocFolder);
                    _worker.Start();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogHelper.LogError(@"AccDocTask:OpenTimeAndFeeAnalysisInLeapAccounting - Error occurs", ex);
            }

            return result;
        }

        /// <summary>
        /// Takes the id from the active matter rather than from a parameter. It writes a different
        /// file name from the accounting requests, so the two kinds of request do not overwrite
        /// each other's file.
        /// </summary>
        public bool OpenMatterInLeapDocs()
        {
            bool result = false;

            try
            {
                if (_application.Matters.ActiveMatter.LeapDocumentsId > 0)
                {
                    string accDocMatterId = _application.Matters.ActiveMatter.LeapDocumentsId.ToString();
                    _content = Settings.Default.LEAPDocMatterXmlTemplate.Replace("[Unique]", accDocMatterId);

                    _folder = Path.GetTempPath() + "AccDoc\\";
                    _fileName = "AccToDoc.xml";

                    _worker = new Thread(CreateXmlInAccDocFolder);
                    _worker.Start();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogHelper.LogError(@"AccDocTask:OpenMatterInLeapDocs - Error occurs", ex);
            }

            return result;
        }

        /// <summary>
        /// Acts only when a worker exists and has not stopped. The reference is cleared in every
        /// case, and failures other than the abort exception are logged.
        /// </summary>
        public void Abort()
        {
            if (_worker != null && _worker.ThreadState != System.Threading.ThreadState.Stopped)
            {
                try
                {
                    _worker.Abort();
                }
                catch (ThreadAbortException)
                {
                    // Forced thread termination throws an exception.
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to terminate AccDocTask thread.", ex);
                }
                finally
                {
                    _worker = null;
                }
            }
        }

        /// <summary>
        /// Worker body: makes sure the folder exists, waits five seconds if the target file is
        /// already present, then overwrites the file with the prepared content. Bringing the named
        /// process to the front has its own try, so a window failure is logged separately and does
        /// not count as a failed write.
        /// </summary>
        private void CreateXmlInAccDocFolder()
        {

            try
            {

                if (!Directory.Exists(_folder))
                {
                    Directory.CreateDirectory(_folder);
                }

                string xmlFileName = _folder + _fileName;

                if (File.Exists(xmlFileName))
                {
                    Thread.Sleep(5000);
                }

                // Write the string to a file.
                File.WriteAllText(xmlFileName, _content);

                try
                {
                    if (!string.IsNullOrEmpty(ProcessName))
                    {
                        // When several processes share the name, only the first one returned is
                        // restored and focused. An empty ProcessName skips this step.
                        var processes = Process.GetProcessesByName(ProcessName);
                        if (processes != null && processes.Length > 0)
                        {
                            Process lacProcess = processes.ElementAt(0);
                            ShowWindow(lacProcess.MainWindowHandle, RestoreCommand);
                            SetForegroundWindow(lacProcess.MainWindowHandle);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Unable to send the other application to front.", ex);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(@"AccDocTask:CreateXmlInAccDocFolder - Failed to create XML.", ex);
            }
            finally
            {
                // Runs on the worker thread after success or failure and takes this task out of
                // the manager's list.
                _manager.Remove(this);
                _worker = null;
            }

        }
    }
}

/*
 * Runs server save actions in the background through one shared instance. Each action gets its own
 * new thread, which is recorded in a lock-guarded list before it starts. RemoveTask prunes threads
 * that have finished, and Clear aborts any still running and then empties the list. Errors in all
 * three methods are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class ServerSynchroniser
    {
        #region Static Variables

        /// <summary>
        /// Created eagerly. The private constructor makes Instance the only way to reach it, so
        /// every caller shares the same thread list.
        /// </summary>
        private static readonly ServerSynchroniser _instance = new ServerSynchroniser();
        private readonly object _listLock = new object();
        private readonly List<Thread> _threads = new List<Thread>();

        #endregion

        #region Constructor

        private ServerSynchroniser()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Synchronise the data specified by behaviour of parameter to server
        /// </summary>
        /// <param name="SaveToServer">The behaviour of saving local data to Server</param>
        public void SynchroniseToServer(Action SaveToServer)
        {
            try
            {
                // The thread is added to the list before Start, so a later RemoveTask or Clear
                // sees it even if the action finishes at once.
                Thread thread = new Thread(SaveToServer.Invoke);

                lock (_listLock)
                {
                    _threads.Add(thread);
                }
                thread.Start();
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to save to server", exception);
            }
        }

        public void RemoveTask()
        {
            try
            {
                lock (_listLock)
                {
                    int i = 0;
                    // The index only advances when nothing is removed, because Remove shifts the
                    // next thread into slot i. For example, with [stopped, stopped, running], both
                    // removals happen at i = 0, then i becomes 1 and the loop ends.
                    while (i < _threads.Count)
                    {
                        Thread thread = _threads[i];
                        if (thread.ThreadState == ThreadState.Stopped)
                        {
                            _threads.Remove(thread);
                        }
                        else
                        {
                            ++i;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to remove the operation.", exception);
            }
        }

        public void Clear()
        {
            try
            {
                lock (_listLock)
                {
                    foreach (Thread thread in _threads)
                    {
                        // Only threads not yet Stopped are aborted. The list is emptied afterwards
                        // either way, so Clear drops its record of every thread.
                        if (thread.ThreadState != ThreadState.Stopped)
                        {
                            try
                            {
                                thread.Abort();
                            }
                            catch (ThreadAbortException)
                            {
                                // for active update thread, this exception is unavoidable
                            }
                            catch (Exception exception)
                            {
                                LogHelper.LogError("Error in aborting update thread when cleared", exception);
                            }
                        }
                    }
                    _threads.Clear();
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Unable to remove the operation.", exception);
            }
        }

        #endregion

        #region Properties

        public static ServerSynchroniser Instance
        {
            get { return _instance; }
        }

        #endregion

    }
}

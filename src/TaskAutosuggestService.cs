using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The private constructor subscribes to Tasks.Loaded, and one instance is created by the static
    /// initialisers. Fresh data depends on the static initialisers, the Loaded handler and explicit Refresh calls.
    /// </summary>
    public sealed class TaskAutosuggestService
    {
        #region Constructor

        private TaskAutosuggestService()
        {
            Application.Instance.Tasks.Loaded += new EventHandler( Tasks_Loaded );
        }

        #endregion Constructor

        #region Event Handlers

        private void Tasks_Loaded( object sender, EventArgs e )
        {
            Refresh();
        }

        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Refresh the task dictionary and string collection
        /// </summary>
        public static void Refresh()
        {
            // The dictionary keeps both kinds of task, while the string lists are split by kind.
            // Task.Parse reads the dictionary, so all three are rebuilt together.
            _taskDictionary = GetTaskDictionary();
            _timeEntryTaskStringCollection = GetTimeEntryTaskStringCollection();
            _costRecoveryTaskStringCollection = GetCostRecoveryTaskStringCollection();
        }

        #endregion Public Methods

        #region Public Properties

        public static Dictionary<string, List<Task>> TaskDictionary
        {
            get { return _taskDictionary; }
        }

        /// <summary>
        /// Get time entry task string collection
        /// </summary>
        /// <returns>time entry task string collection</returns>
        public static AutoCompleteStringCollection TaskStringCollection()
        {
            return _timeEntryTaskStringCollection;
        }

        /// <summary>
        /// Get cost recovery task string collection
        /// </summary>
        /// <returns>cost recovery task string collection</returns>
        public static AutoCompleteStringCollection CostRecoveryTaskStringCollection()
        {
            return _costRecoveryTaskStringCollection;
        }

        #endregion Public Properties

        #region Static methods

        /// <summary>
        /// Non-deleted tasks are keyed by lowercased code. A code reused by a time-entry task and a
        /// cost-recovery task maps to both, which is why Parse filters by type.
        /// </summary>
        private static Dictionary<string, List<Task>> GetTaskDictionary()
        {
            var taskDictionary = new Dictionary<string, List<Task>>();
            List<Task> tasks = Application.Instance.Tasks.ToList();

            foreach ( var task in tasks )
            {
                if ( !task.IsDeleted )
                {
                    if ( !taskDictionary.ContainsKey( task.Code.ToLower() ) )
                    {
                        taskDictionary.Add( task.Code.ToLower(), new List<Task>() );
                    }

                    if ( !taskDictionary[task.Code.ToLower()].Exists( delegate( Task t )
                    {
                        return t == task;
                    } ) )
                    {
                        taskDictionary[task.Code.ToLower()].Add( task );
                    }
                }
            }

            return taskDictionary;
        }

        /// <summary>
        /// Find all the time entry task available in the database
        /// </summary>
        private static AutoCompleteStringCollection GetTimeEntryTaskStringCollection()
        {
            var taskCollection = new AutoCompleteStringCollection();
            List<Task> tasks = Application.Instance.Tasks.ToList();
            
            foreach ( var task in tasks )
            {
                // Deleted tasks are skipped and each code is added once. A task with a negative
                // Type lands in neither list.
                if ( task.IsTimeEntryTask && !taskCollection.Contains( task.Code ) && !task.IsDeleted )
                {
                    taskCollection.Add( task.Code );
                }
            }

            return taskCollection;
        }

        /// <summary>
        /// Find all the cost recovery task available in the database
        /// </summary>
        private static AutoCompleteStringCollection GetCostRecoveryTaskStringCollection()
        {
            var taskCollection = new AutoCompleteStringCollection();
            List<Task> tasks = Application.Instance.Tasks.ToList();
            
            foreach ( var task in tasks )
            {
                if ( task.IsCostRecoveryTask && !taskCollection.Contains( task.Code ) && !task.IsDeleted )
                {
                    taskCollection.Add( task.Code );
                }
            }

            return taskCollection;
        }

        #endregion

        #region Private var

        /// <summary>
        /// Initialisers run in textual order on first type access. They run after the methods are
        /// declared, but before any static member read returns.
        /// </summary>
        private static Dictionary<string, List<Task>> _taskDictionary = GetTaskDictionary();
        private static AutoCompleteStringCollection _timeEntryTaskStringCollection = GetTimeEntryTaskStringCollection();
        private static AutoCompleteStringCollection _costRecoveryTaskStringCollection = GetCostRecoveryTaskStringCollection();
        private static readonly TaskAutosuggestService _instance = new TaskAutosuggestService();

        #endregion // private var
    }
}

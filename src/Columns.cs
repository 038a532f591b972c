/*
 * Keeps the application's ordered set of grid columns and ties it to the session. After
 * authentication it loads billing rate names and the saved column layout, falling back to a
 * built-in default set when the saved list is empty. On closing it writes the layout back only if
 * loading got far enough to mark the columns loaded. Each inserted column is hooked so its Focused
 * event is passed on as ColumnFocused, and inserts and clears raise ColumnAdded and
 * ColumnsCleared. The loading, saving, clearing, inserting and list-building members catch and log
 * their errors rather than throwing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class Columns : ApplicationObjectCollection<Column>
    {
        #region Events

        public event EventHandler<DataEventArgs<Column>> ColumnAdded;
        public event EventHandler<DataEventArgs<Column>> ColumnFocused;
        public event EventHandler ColumnsCleared;

        #endregion Events

        #region Fields

        readonly Application _application;
        protected Application Application
        {
            get { return _application; }
        }

        #endregion Fields

        #region Constructors

        public Columns(Application application)
        {
            _application = application;
            // Loading waits for the Authenticated event rather than happening in the constructor.
            _application.LogOnManager.Authenticated += OnAuthenticated;
            _application.Closing += OnClosing;
        }

        #endregion Constructors

        #region EventHandlers

        protected virtual void OnAuthenticated(Object sender, EventArgs args)
        {
            try
            {
                //Load Billing Rates On the Form
                _application.StartupUI.UpdateProgressBar(67, "Loading Time Entries...");
                // Billing rate names are populated before the saved columns are read, and the
                // progress bar is updated first.
                _application.BillingRateNames.Populate(_application.DataProvider);

                //Check if the previous settings of columns exists
                List<Column> retrievedColumns = _application.ConfigurationProvider.GetColumns(this);

                // Marked loaded before the columns are added, so OnClosing still saves the layout
                // if adding fails part way.
                IsColumnsLoaded = true;

                // An empty list from the configuration provider selects DefaultColumnSetup, which
                // holds up to eleven columns.
                if (retrievedColumns.Count > 0)
                    AddRange(retrievedColumns);
                else
                    AddRange(DefaultColumnSetup);

                OnLoaded();
            }
            catch (Exception e)
            {
                LogHelper.LogError("Unable to load columns during authentication.", e);
            }
        }

        public override void Clear()
        {
            try
            {
                // ColumnsCleared is raised only after the base clear succeeds. A failure is logged
                // and no event is raised.
                base.Clear();
                OnColumnsCleared();
            }
            catch (Exception e)
            {
                LogHelper.LogError("Unable to clear columns.", e);
            }
        }

        protected override void Insert(Int32 index, Object value)
        {
            try
            {
                Column column = value as Column;

                base.Insert(index, value);

                // The anonymous handler is attached after the base insert, so a column is
                // forwarded as ColumnFocused only once it is in the collection.
                column.Focused += delegate(Object sender, EventArgs e)
                {
                    OnColumnFocused((Column)sender);
                };

                OnColumnAdded(column);
            }
            catch (Exception e)
            {
                LogHelper.LogError("Unable to insert columns.", e);
            }
        }

        protected virtual void OnClosing(Object sender, EventArgs e)
        {
            try
            {
                // Progress is reported even when nothing is saved.
                _application.UpdateClosingScreenProgressBar(35, "Closing. Saving TimeEntry Column Settings.....");
                //Save Data
                if (IsColumnsLoaded)
                {
                    _application.ConfigurationProvider.SaveColumns();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to save column configurations.", ex);
            }
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Keys of the current columns in collection order. An error returns the keys gathered so
        /// far.
        /// </summary>
        public List<String> VisibleColumns
        {
            get
            {
                List<String> visibleColumnKeys = new List<string>();

                try
                {
                    foreach (Column column in this)
                        visibleColumnKeys.Add(column.Key);
                }
                catch (Exception e)
                {
                    LogHelper.LogError("Unable to load a list of visible columns.", e);
                }

                return visibleColumnKeys;
            }
        }

        public virtual List<Column> DefaultColumnSetup
        {
            get
            {
                //MatterNumber, Client, Matter, TaskCode, Description, Comment, Units, Hours, Elapsed, Rate, Value
                List<Column> dcs = new List<Column>();

                // Builds new Column objects with fixed widths on every read. If one lookup throws,
                // the columns added before it are returned.
                try
                {
                    dcs.Add(ColumnSource.GetColumn(this, "MatterNumber", 100));
                    dcs.Add(ColumnSource.GetColumn(this, "Client", 100));
                    dcs.Add(ColumnSource.GetColumn(this, "Matter", 117));
                    dcs.Add(ColumnSource.GetColumn(this, "TaskCode", 54));
                    dcs.Add(ColumnSource.GetColumn(this, "Description", 100));
                    dcs.Add(ColumnSource.GetColumn(this, "Comment", 100));
                    dcs.Add(ColumnSource.GetColumn(this, "Units", 43));
                    dcs.Add(ColumnSource.GetColumn(this, "HoursQuantity", 86));
                    dcs.Add(ColumnSource.GetColumn(this, "Elapsed", 54));
                    dcs.Add(ColumnSource.GetColumn(this, "Rate", 86));
                    dcs.Add(ColumnSource.GetColumn(this, "Value", 58));
                }
                catch (Exception e)
                {
                    LogHelper.LogError("Unable to load a list of default columns.", e);
                }

                return dcs;
            }
        }

        public virtual List<String> CompulsoryColumns
        {
            get
            {
                // Returns a new list on each read, holding Elapsed and Units.
                List<String> cc = new List<String>();

                try
                {
                    cc.Add("Elapsed");
                    cc.Add("Units");
                }
                catch (Exception e)
                {
                    LogHelper.LogError("Unable to load a list of compulsory columns.", e);
                }

                return cc;
            }
        }

        public virtual List<String> HiddenColumns
        {
            get
            {
                // Starts from every key ColumnSource knows and removes each key already in the
                // collection. For example, if the collection holds only MatterNumber and Units,
                // every other key is returned.
                List<String> hidden = ColumnSource.GetAllColumnKeys();

                try
                {
                    foreach (Column column in this)
                    {
                        if (hidden.Contains(column.Key))
                            hidden.Remove(column.Key);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.LogError("Unable to load a list of hidden columns.", e);
                }

                return hidden;
            }
        }

        public Boolean IsColumnsLoaded { get; set; }

        #endregion Properties

        /// <summary>
        /// Linear search by Key with an exact, case-sensitive match. Returns null when no column
        /// has that key.
        /// </summary>
        public Column FindByName(String sColName)
        {
            for(int i=0;i<Count;i++)
                if (this[i].Key == sColName)
                    return this[i];
            return null;
        }
        #region EventHandlers

        private void OnColumnAdded(Column column)
        {
            if (ColumnAdded != null)
                ColumnAdded(this, new DataEventArgs<Column>(column));
        }

        private void OnColumnFocused(Column column)
        {
            if (ColumnFocused != null)
                ColumnFocused(this, new DataEventArgs<Column>(column));
        }

        private void OnColumnsCleared()
        {
            if (ColumnsCleared != null)
                ColumnsCleared(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Gets the index of the first column that isn't a column that is editble for the matter (Client, Matter, Matter #).
        /// </summary>
        public int FirstNonMatterColumnIndex
        {
            // Scans from index 0. If columns 0 and 1 are matter columns and column 2 is not, the
            // result is 2. An empty collection, or one made only of matter columns, gives -1.
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    ColumnType columnType = this[i].ColumnType;

                    if (columnType != ColumnType.MatterColumn)
                        return i;
                }

                return -1;
            }
        }


        /// <summary>
        /// Gets the index of the first column that isn't a column that is editble for the task (Task Code).
        /// </summary>
        public int FirstNonTaskColumnIndex
        {
            // Same scan for TaskColumn: -1 means the collection is empty or every column is a task
            // column.
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    ColumnType columnType = this[i].ColumnType;

                    if (columnType != ColumnType.TaskColumn)
                        return i;
                }

                return -1;
            }
        }
    }
}

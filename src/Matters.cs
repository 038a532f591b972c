/*
 * Keeps the loaded matters and tracks the active matter for the current time entry row and for the
 * current cost recovery row, raising an event whenever either is set. After the application
 * starts, it listens to worksheet row changes, moves its MatterChanged subscription to the newly
 * active row, and takes the active matter from that row. Every inserted matter is checked for
 * active status and watched for assignment, which feeds LastUsed. Lookups scan the collection and
 * return Matter.Empty on a miss, and saves and deletes go to the application's data provider.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// aggregated root of matter
    /// </summary>
    public class Matters : ApplicationObjectCollection<Matter>
    {
        #region Public Events

        public event EventHandler ActiveMatterChanged;
        public event EventHandler CostRecoveryActiveMatterChanged;
      
        #endregion

        #region Public Properties

        // Contains the last matter that was assigned
        public Matter LastUsed { get { return _lastMatterUsed; } }
        public bool IsDataLoaded { get; set; }
        /// <summary>
        /// Filled only by Insert, from each matter's IsActive value at the moment it is added.
        /// </summary>
        public List<Matter> ActivedMatters { get { return _activeMatters; } }

        public Matter ActiveMatter
        {
            get { return _activeMatter; }
            // Raises ActiveMatterChanged on every assignment, even when the same matter is
            // assigned again.
            set
            {
                _activeMatter = value;
                OnActiveMatterChanged();
            }
        }

        public Matter CostRecoveryActiveMatter
        {
            get { return _costRecoveryActiveMatter; }
            set
            {
                _costRecoveryActiveMatter = value;
                OnCostRecoveryActiveMatterChanged();
            }
        }
        #endregion

        #region constructor
        private List<Matter> _activeMatters = new List<Matter>();
        /// <summary>
        /// Both active matters start as Matter.Empty rather than null.
        /// </summary>
        private Matter _activeMatter = Matter.Empty;
        private Matter _costRecoveryActiveMatter = Matter.Empty;

        public Matters(Application application)
        {
            _application = application;
            // Worksheet events are hooked later in OnStarted, only once the application has
            // started.
            _application.Started += OnStarted;
        }

        private void OnStarted(object sender, EventArgs e)
        {
            try
            {
                _application.Worksheets.ActiveRowChanged += Application_ActiveRowChanged;
                _application.Worksheets.CostRecoveryActiveRowChanged += Application_CostRecoveryActiveRowChanged;
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, which leaves the active matters at their
                // defaults because no row changes will reach them.
                Common.LogHelper.LogError(
                    "Matters:OnStarted() - Failed to subscribe to the TimeEntryActiveRowChanged and CostRecoveryActiveRowChanged event",
                    ex);
            }
        }

        #endregion

        #region Methods

        public void Populate()
        {
            if (IsDataLoaded) return;

            List<Matter> matters = _application.DataProvider.Fetch<Matter>();

            AddRange(matters);

            // Loaded handlers run while IsDataLoaded is still false; it becomes true only after
            // they return.
            OnLoaded();
            IsDataLoaded = true;
        }


        private void Application_CostRecoveryActiveRowChanged(object sender, DataEventArgs<IRow> e)
        {
            var lastCostRecovery = e.Data as CostRecovery;
            // Rows that are not cost recoveries are ignored, and the current cost recovery matter
            // is kept.
            if (lastCostRecovery == null)
                return;
            if (_lastCostRecovery != null)
            {
                // Detaching from the previous row stops matter edits on a row that is no longer
                // active from overwriting CostRecoveryActiveMatter.
                _lastCostRecovery.MatterChanged -= LastCostRecovery_MatterChanged;
            }
            _lastCostRecovery = lastCostRecovery;
            _lastCostRecovery.MatterChanged += LastCostRecovery_MatterChanged;

            CostRecoveryActiveMatter = lastCostRecovery.Matter;
        }

        private void LastCostRecovery_MatterChanged(object sender, EventArgs e)
        {
            var costRecovery = sender as CostRecovery;
            CostRecoveryActiveMatter = costRecovery.Matter;
        }

        private void Application_ActiveRowChanged(object sender, DataEventArgs<IRow> e)
        {
            var lastTimeEntry = e.Data as TimeEntry;
            // Rows that are not time entries leave ActiveMatter and the tracked entry untouched.
            if (lastTimeEntry == null)
                return;

            if (_lastTimeEntry != null)
            {
                // Only the current time entry stays subscribed, so a matter change on an earlier
                // row cannot move ActiveMatter. For example, after selecting row A and then row B,
                // a later change to A's matter is no longer heard.
                _lastTimeEntry.MatterChanged -= TimeEntry_MatterChanged;
            }
            _lastTimeEntry = lastTimeEntry;
            _lastTimeEntry.MatterChanged += TimeEntry_MatterChanged;

            ActiveMatter = lastTimeEntry.Matter;
        }

        private void TimeEntry_MatterChanged(object sender, EventArgs e)
        {
            try
            {
                var timeEntry = sender as TimeEntry;
                if (timeEntry == null) return;
                ActiveMatter = timeEntry.Matter;
            }
            catch (Exception ex)
            {
                // Errors from ActiveMatterChanged handlers are logged here rather than propagated
                // back into the time entry that raised MatterChanged.
                Common.LogHelper.LogError("Failure when handling the matter change for time entry", ex);
            }
        }

        protected override void Insert(int index, object value)
        {
            // Keep track of all the matters that are active.
            Matter matter = value as Matter;
            // Active status is captured once here, and the matter joins ActivedMatters before the
            // base insert runs.
            if (matter.IsActive)
            {
                _activeMatters.Add(matter);
            }
            base.Insert(index, value);

            // Single point of contact for a matter being assigned
            matter.Assigned += item_Assigned;
        }

        #region Data Provider methods

        protected override void OnItemDeleted(Matter item)
        {
            base.OnItemDeleted(item);
            // The base handling runs first, then the change is persisted through the application's
            // data provider. Any provider exception reaches the caller.
            _application.DataProvider.Delete<Matter>(item);
        }

        protected override void OnItemSaved(Matter item)
        {
            base.OnItemSaved(item);
            _application.DataProvider.Save<Matter>(item);
        }

        #endregion

        #endregion

        #region get methods

        /// <summary>
        /// Returns Matter.Empty rather than null when no matter matches
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        public Matter GetByExternalId(int externalId)
        {
            // Ids of zero or below skip the scan and return Matter.Empty straight away.
            if (externalId > 0)
            {
                foreach (Matter matter in this)
                {
                    if (matter.ExternalId == externalId)
                        return matter;
                }    
            }
            return Matter.Empty;
        }

        /// <summary>
        /// Returns Matter.Empty rather than null, so that sorting works
        /// </summary>
        /// <param name="fileNumber"></param>
        /// <returns></returns>
        public Matter GetByFileNumber(string fileNumber)
        {
            if (!string.IsNullOrEmpty(fileNumber))
            {
                foreach (Matter matter in this)
                {
                    // The comparison is case-insensitive because both sides go through ToLower, so
                    // "ab-12" finds a matter numbered "AB-12". The first match in collection order
                    // wins.
                    if (matter.FileNumber.ToLower() == fileNumber.ToLower())
                        return matter;
                }
            }
            return Matter.Empty;
        }   

        public Matter GetByLeapDocumentsId(int externalId)
        {
            if (externalId > 0)
            {
                foreach (var matter in this)
                {
                    if (matter.LeapDocumentsId == externalId)
                        return matter;
                }
            }
            return Matter.Empty;
        }

         /// <summary>
         /// Returns Matter.Empty rather than null, so that sorting works
         /// </summary>
         /// <param name="id"></param>
         /// <returns></returns>
        public Matter GetById(int id)
        {
            if (id > 0)
            {
                foreach (var matter in this)
                {
                    if (matter.Id == id)
                        return matter;
                }
            }
            return Matter.Empty;
        }

        #endregion

        #region private methods
        // Notify anyone that the active matter has changed
        private void OnActiveMatterChanged()
        {
            if (ActiveMatterChanged != null)
            {
                ActiveMatterChanged(this, new EventArgs());
            }
        }

        private void OnCostRecoveryActiveMatterChanged()
        {
            if (CostRecoveryActiveMatterChanged != null)
            {
                CostRecoveryActiveMatterChanged(this, new EventArgs());
            }
        }

        // Set the last matter to whatever was last assigned
        private void item_Assigned(object sender, EventArgs e)
        {
            Matter matter = sender as Matter;
            if (matter != null)
            {
                // Null or non-matter senders leave LastUsed unchanged; it stays null until some
                // matter raises Assigned.
                _lastMatterUsed = matter;
            }
        }
        #endregion

        #region Variables

        private Matter _lastMatterUsed;
        private TimeEntry _lastTimeEntry;
        private CostRecovery _lastCostRecovery;
        private readonly Application _application;

        #endregion
    }
}

/*
 * Holds the cost recoveries shown on one worksheet, loads them on request and saves changed ones
 * when the application closes. The constructor fixes the end of the caching window and subscribes
 * to the application's Closing event. Populate must then be called to pull entities for the
 * window, translate them and add them. Every inserted item goes through Insert, which blocks
 * duplicate external ids and forwards the item's own events as collection-level events. The
 * retrieval methods are linear scans over the current contents.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Leap.Timesheet.Common;
    using Leap.Timesheet.Client.Core;
    using Leap.Timesheet.Client.Data.BusinessObjects;

    public class CostRecoveries : ApplicationObjectCollection<CostRecovery>
    {
        #region Fields
        /// <summary>
        /// The worksheet these items belong to; its concrete type picks the query in Populate, and
        /// it is passed to the translator for every loaded item.
        /// </summary>
        private readonly Worksheet _owner;
        private readonly Application _application;
        #endregion

        #region Properties

        /// <summary>
        /// Starts false and is set true only at the end of Populate, even when no query matched the
        /// owner and nothing was loaded.
        /// </summary>
        public bool IsDataLoaded { get; set; }

        /// <summary>
        /// Set by Populate, not by the constructor, so it keeps its default value until Populate
        /// runs.
        /// </summary>
        public DateTime StartCachingDate { get; set; }

        /// <summary>
        /// Fixed to the construction time, so every Populate call on this instance queries up to
        /// that same moment.
        /// </summary>
        public DateTime EndCachingDate { get; set; }

        
        #endregion

        #region Events

        public event EventHandler<DataEventArgs<CostRecovery>> CostRecoveryChanged;

        public event EventHandler<DataEventArgs<CostRecovery>> CostRecoveryAdded;

        public event EventHandler<DataEventArgs<CostRecovery>> CostRecoveryFocused;
        
        public event EventHandler<DataEventArgs<CostRecovery>> CostRecoveryRefreshed;
        
        #endregion

        #region Constructor
        /// <summary>
        /// Throws ArgumentNullException when owner is null.
        /// </summary>
        public CostRecoveries(Application application, Worksheet owner) : base()
        {
            _application = application;
            _application.Closing += OnClosing;

            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            _owner = owner;
            EndCachingDate = DateTime.Now;
            IsDataLoaded = false;
        }

        #endregion // Constructor

        #region Public methods

        public void Populate()
        {
            // The window runs from this date, taken from the user's CacheDays setting, to
            // EndCachingDate.
            StartCachingDate = DateUtilities.GetDayFromNow(_application.UserSettings.CacheDays);

            LogHelper.LogInfo("NEW Timesheet...Caching Cost Recoveries. Start time: " + DateTime.Now.ToString());

            List<CostRecoveryEntity> laCostRecoveries = null;
            // Staff worksheets query by date range and that staff member's Id. Incomplete
            // worksheets query by date range alone. Any other worksheet type leaves the list null,
            // so nothing is loaded.
            if (_owner is WorksheetStaff)
            {
                WorksheetStaff ws = (WorksheetStaff)_owner;
                int staffId = ws.Staff.Id;

                laCostRecoveries = BusinessLogic.GetCostRecoveriesByDateRange(StartCachingDate, EndCachingDate, staffId);
            }
            else if (_owner is WorksheetIncomplete)
            {
                laCostRecoveries = BusinessLogic.GetIncompleteCostRecoveriesByDateRange(StartCachingDate, EndCachingDate);
            }

            #region Loading data into memory

            if (laCostRecoveries != null)
            {
                List<CostRecovery> costRecoveriesInMemory = new List<CostRecovery>();
                // Entities are translated and gathered in a local list first, then added in one
                // AddRange call.
                foreach (CostRecoveryEntity ct in laCostRecoveries)
                {
                    CostRecovery cr = EntityTranslatorService.Translate(_owner, ct, false);
                    // Items flagged as synchronized are marked clean as they load; the rest keep
                    // whatever state the translator gave them.
                    if (cr.IsSynchronized)
                    {
                        cr.MarkClean(false);
                    }
                    costRecoveriesInMemory.Add(cr);
                }

                this.AddRange(costRecoveriesInMemory);
            }
            #endregion

            LogHelper.LogInfo("NEW Timesheet...Caching Cost Recoveries. End time: " + DateTime.Now.ToString());
            IsDataLoaded = true;
        }

        #endregion // Public methods

        #region Event handlers

        /// <summary>
        /// Sets the closing progress bar to 35, saves the temporary cost recovery through the
        /// application, then saves each item whose IsDirty is set. The outer catch logs a failure
        /// in any of these steps so closing goes on.
        /// </summary>
        void OnClosing(object sender, EventArgs e)
        {
            try
            {
                // Save.
                _application.UpdateClosingScreenProgressBar(35, "Closing. Saving Cost Recoveries.....");
                _application.SaveTempLaCostRecovery();

                // Each item has its own try so one failed save does not stop the rest being
                // saved.
                foreach (CostRecovery cr in this)
                {
                    try
                    {
                        if (cr.IsDirty)
                        {
                            cr.Save(false);
                        }
                    }
                    catch (Exception exception)
                    {
                        LogHelper.LogError("CostRecoveries:OnClosing() - Error occurs in TimeEntries repository OnClosing - Saving a single entry.", exception);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("CostRecoveries:OnClosing() - Error occurs in TimeEntries repository OnClosing.", ex);
            }
        }

        /// <summary>
        /// An item with a positive ExternalId that is already present is rejected: inserting 42
        /// when 42 exists throws DataIntegrityException. An ExternalId of 0 or below is never
        /// checked, so several such items can coexist. The forwarding handlers are anonymous, so
        /// they stay attached for the item's lifetime. CostRecoveryAdded is raised only after the
        /// base insertion returns.
        /// </summary>
        protected override void Insert(int index, object value)
        {
            CostRecovery item = value as CostRecovery;

            if (item.ExternalId > 0)
            {
                CostRecovery repeatedCR = ToList().Find(cr => cr.ExternalId == item.ExternalId);
                if (repeatedCR != null)
                {
                    // Throw exction because we already have the same data on our side.
                    string error = string.Format("CostRecovery with ExternalId of {0} already exists in collection. Unable to add", item.ExternalId);
                    throw new DataIntegrityException(error);
                }
            }

            item.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                                        {
                                            OnCostRecoveryChanged(sender as CostRecovery);
                                        };

            item.Focused += delegate(object sender, EventArgs e)
                            {
                                OnCostRecoveryFocused(sender as CostRecovery);
                            };

            item.Refreshed += delegate(object sender, EventArgs e)
                                {
                                    OnCostRecoveryRefreshed(sender as CostRecovery);
                                };

            base.Insert(index, value);
            OnCostRecoveryAdded(item);
        }

        #endregion  // Event handlers
        
        #region Retrieval
        
        public CostRecovery GetById(int id)
        {
            foreach (CostRecovery costRecovery in this)
            {
                if (costRecovery.Id == id)
                {
                    return costRecovery;
                }
            }

            // We did not find the cost recovery item.
            return null;
        }
        /// <summary>
        /// Because Insert blocks duplicates only above zero, an ExternalId of 0 or less may match
        /// several items; the first one is returned.
        /// </summary>
        public CostRecovery GetByExternalId(int externalId)
        {
            foreach (CostRecovery costRecovery in this)
            {
                if (costRecovery.ExternalId == externalId)
                {
                    return costRecovery;
                }
            }

            // We did not find the cost recovery item.
            return null;
        }

        /// <summary>
        /// A string that parses to Guid.Empty is treated as invalid and returns null without
        /// searching.
        /// </summary>
        public CostRecovery GetCostRecoveryByUUID(string uuid)
        {
            Guid guid = GeneralUtilities.GetGuidFromString(uuid);

            if (guid == System.Guid.Empty)
            {
                // Invalid Guid.
                return null;
            }

            try
            {
                // Only this method locks the collection; the other scans here enumerate without
                // the lock.
                lock (this)
                {
                    foreach (CostRecovery costRecovery in this)
                    {
                        if (guid == costRecovery.UUID)
                        {
                            return costRecovery;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the method falls through to return null, so callers
                // cannot tell a failure from a miss.
                LogHelper.LogError("CostRecoveries:GetCostRecoveryByUUID - Error occurs when trying to find the cost recovery item by GUID Id", ex);
            }

            // We did not find the cost recovery item
            return null;
        }

        #endregion

        #region Raising events

        /// <summary>
        /// Each raiser wraps the item in DataEventArgs, passes the collection as sender and does
        /// nothing when no handler is attached.
        /// </summary>
        private void OnCostRecoveryFocused(CostRecovery costRecovery)
        {
            if (CostRecoveryFocused != null)
            {
                CostRecoveryFocused(this, new DataEventArgs<CostRecovery>(costRecovery));
            }
        }

        private void OnCostRecoveryAdded(CostRecovery costRecovery)
        {
            if (CostRecoveryAdded != null)
            {
                CostRecoveryAdded(this, new DataEventArgs<CostRecovery>(costRecovery));
            }
        }

        private void OnCostRecoveryChanged(CostRecovery costRecovery)
        {
            if (CostRecoveryChanged != null)
            {
                CostRecoveryChanged(this, new DataEventArgs<CostRecovery>(costRecovery));
            }
        }

        private void OnCostRecoveryRefreshed(CostRecovery costRecovery)
        {
            if (CostRecoveryRefreshed != null)
            {
                CostRecoveryRefreshed(this, new DataEventArgs<CostRecovery>(costRecovery));
            }
        }
        #endregion
    }
}

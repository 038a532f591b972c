/*
 * Gathers one worksheet's time entries and cost recoveries together with the application's shared
 * lookup lists, and re-raises their row and column events as one set of events. The constructor
 * wires the application's column lists and the two per-worksheet collections to matching On
 * methods, which raise this class's events with each item typed as IRow or Column. Populate fills
 * the lookup lists and then the worksheet collections, and Clear empties them in the same order.
 * Reload clears, marks the cleared lists unloaded and populates again.
 */
using System;

using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public sealed class DataRepository
    {
        /// <summary>
        /// The lookup lists live on this application object rather than on the repository, so
        /// Populate, Clear and Reload act on the application's lists.
        /// </summary>
        private readonly Application _application;
        /// <summary>
        /// Passed to both worksheet collections; also supplies the staff name used when
        /// IsDataLoaded logs an error.
        /// </summary>
        private readonly Worksheet _owner;
        
        /// <summary>
        /// Created in the constructor for the owner worksheet; its events feed the Row events
        /// below.
        /// </summary>
        private readonly TimeEntries _timeEntries;
        private readonly CostRecoveries _costRecoveries;

        /// <summary>
        /// Time entry events re-raised with the entry typed as IRow; ColumnFocused relays the
        /// application's Columns list.
        /// </summary>
        public event EventHandler<DataEventArgs<IRow>> RowAdded;
        public event EventHandler<DataEventArgs<IRow>> RowChanged;
        public event EventHandler<DataEventArgs<IRow>> RowFocused;
        public event EventHandler<DataEventArgs<IRow>> RowRefreshed;
        public event EventHandler<DataEventArgs<Column>> ColumnFocused;
        
        /// <summary>
        /// Cost recovery counterparts, fed by the CostRecoveries collection and the application's
        /// CostRecoveryColumns list.
        /// </summary>
        public event EventHandler<DataEventArgs<IRow>> CostRecoveryRowAdded;
        public event EventHandler<DataEventArgs<IRow>> CostRecoveryRowChanged;
        public event EventHandler<DataEventArgs<IRow>> CostRecoveryRowFocused;
        public event EventHandler<DataEventArgs<IRow>> CostRecoveryRowRefreshed;
        public event EventHandler<DataEventArgs<Column>> CostRecoveryColumnFocused;

        /// <summary>
        /// True only when the time entries, ten application lists and the cost recoveries all
        /// report loaded. The &amp;&amp; chain stops at the first false, so with Tasks unloaded the
        /// lists after it are never asked. Any exception is logged and reported as false.
        /// </summary>
        public bool IsDataLoaded
        {
            get
            {
                string username;
                try
                {
                    return (
                        // time entries
                         this._timeEntries.IsDataLoaded

                      && this._application.Matters.IsDataLoaded
                      && this._application.Tasks.IsDataLoaded
                      && this._application.SpecialFees.IsDataLoaded
                      && this._application.Profiles.IsDataLoaded
                      && this._application.MatterTypes.IsDataLoaded
                      && this._application.MatterCategories.IsDataLoaded
                      && this._application.ClientSpecialFees.IsDataLoaded
                      && this._application.Clients.IsDataLoaded
                      && this._application.PaymentMethods.IsDataLoaded
                      && this._application.BillingRateNames.IsDataLoaded

                         // cost recoveries
                      && this._costRecoveries.IsDataLoaded
                    );
                }
                catch (Exception ex)
                {
                    // Falls back to Unknown when the owner has no staff, so the log message still
                    // carries a user.
                    username = (this._owner.Staff != null) ? this._owner.Staff.FullName : "Unknown";
                    LogHelper.LogError("Unable to check that the data are loaded for this data repository - User: " + username, ex);
                    return false;
                }
            }
        }

        public TimeEntries TimeEntries
        {
            get { return _timeEntries; }
        }

        public CostRecoveries CostRecoveries
        {
            get { return _costRecoveries; }
        }

        /// <summary>
        /// Only the owner is checked; a null application fails at the first column subscription
        /// with a NullReferenceException.
        /// </summary>
        public DataRepository(Application application, Worksheet owner)
        {
            // only check if the worksheet owner is there
            if (owner == null)
            {
                throw new ApplicationException("Invalid worksheet owner for the repository");
            }
            this._application = application;
            this._owner = owner;

            // Each relay wraps the column in a new DataEventArgs with this repository as the
            // sender.
            _application.Columns.ColumnFocused += delegate(object sender, DataEventArgs<Column> e)
            {
                OnColumnFocused(e.Data);
            };
            _application.CostRecoveryColumns.ColumnFocused += delegate(object sender, DataEventArgs<Column> e)
            {
                OnCostRecoveryColumnFocused(e.Data);
            };

            // subscribe to time entries events
            this._timeEntries = new TimeEntries(this._application, _owner);
            // TimeEntry values are passed where IRow is expected, so each handler forwards the
            // same object under the row-level event.
            this._timeEntries.TimeEntryAdded += delegate(object sender, DataEventArgs<TimeEntry> e)
            {
                OnRowAdded(e.Data);
            };
            this._timeEntries.TimeEntryChanged += delegate(object sender, DataEventArgs<TimeEntry> e)
            {
                OnRowChanged(e.Data);
            };
            this._timeEntries.TimeEntryFocused += delegate(object sender, DataEventArgs<TimeEntry> e)
            {
                OnRowFocused(e.Data);
            };
            this._timeEntries.TimeEntryRefreshed += delegate(object sender, DataEventArgs<TimeEntry> e)
            {
                OnRowRefreshed(e.Data);
            };
            // subscribe to cost recoveries events
            this._costRecoveries = new CostRecoveries(this._application, _owner);
            // Same relay pattern as for time entries, routed to the CostRecovery events.
            this._costRecoveries.CostRecoveryAdded += delegate(object sender, DataEventArgs<CostRecovery> e)
            {
                OnCostRecoveryRowAdded(e.Data);
            };
            this._costRecoveries.CostRecoveryChanged += delegate(object sender, DataEventArgs<CostRecovery> e)
            {
                OnCostRecoveryRowChanged(e.Data);
            };
            this._costRecoveries.CostRecoveryFocused += delegate(object sender, DataEventArgs<CostRecovery> e)
            {
                OnCostRecoveryRowFocused(e.Data);
            };
            this._costRecoveries.CostRecoveryRefreshed += delegate(object sender, DataEventArgs<CostRecovery> e)
            {
                OnCostRecoveryRowRefreshed(e.Data);
            };
        }

        /// <summary>
        /// Returns without work when IsDataLoaded is already true or when the database is not ready
        /// yet.
        /// </summary>
        public void Populate()
        {
            // if we already have the data loaded then leave
            if (IsDataLoaded)
            {
                return;
            }

            // some times in his repository creation the database hasn't been
            // checked and made sure it is valid and there, so if the repository
            // attempts to populate his data fails with this message.
            // so put this check here until better method is found
            if (!this._application.IsDatabaseReady)
            {
                return;
            }
            // An exception from any Populate call stops the sequence and is only logged, so the
            // lists before it are filled and the later ones are not populated; callers see this
            // only through IsDataLoaded.
            try
            {
                #region populate database

                _application.Matters.Populate();
                _application.MatterTypes.Populate();
                _application.MatterCategories.Populate();
                _application.Tasks.Populate();
                _application.Profiles.Populate();
                _application.ClientSpecialFees.Populate();
                _application.SpecialFees.Populate();
                _application.PaymentMethods.Populate();
                _application.Clients.Populate();

                #endregion

                #region populate worksheet

                // Runs only if every lookup list above populated without throwing.
                _timeEntries.Populate();
                _costRecoveries.Populate();
                
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to populate data repository for the worksheet", ex);
            }
        }

        /// <summary>
        /// Empties the lookup lists and then both worksheet collections; an exception stops the
        /// remaining clears and is logged, not rethrown.
        /// </summary>
        public void Clear()
        {
            try
            {
                #region clear data repository

                _application.Matters.Clear();
                _application.MatterTypes.Clear();
                _application.MatterCategories.Clear();
                _application.Tasks.Clear();
                _application.Profiles.Clear();
                _application.ClientSpecialFees.Clear();
                _application.SpecialFees.Clear();
                _application.PaymentMethods.Clear();
                _application.Clients.Clear();

                #endregion

                #region clear worksheet

                // Reached only when all nine lookup clears succeed.
                _timeEntries.Clear();
                _costRecoveries.Clear();

                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to clear data repository for the worksheet", ex);
            }
        }

        /// <summary>
        /// The flags are set false between Clear and Populate so that Populate's IsDataLoaded check
        /// does not return early while the lists are empty. Clear and Populate log their own
        /// errors, so this catch only sees exceptions from setting the flags.
        /// </summary>
        public void Reload()
        {
            try
            {
                this.Clear();

                #region reset data repository

                // Resets the same nine lists that Clear emptied.
                _application.Matters.IsDataLoaded = false;
                _application.MatterTypes.IsDataLoaded = false;
                _application.MatterCategories.IsDataLoaded = false;
                _application.Tasks.IsDataLoaded = false;
                _application.Profiles.IsDataLoaded = false;
                _application.ClientSpecialFees.IsDataLoaded = false;
                _application.SpecialFees.IsDataLoaded = false;
                _application.PaymentMethods.IsDataLoaded = false;
                _application.Clients.IsDataLoaded = false;

                #endregion

                #region reset worksheet

                _timeEntries.IsDataLoaded = false;
                _costRecoveries.IsDataLoaded = false;

                #endregion

                // Still returns without loading anything if the database is not ready.
                this.Populate();
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to reload data repository for the worksheet", ex);
            }
        }

        /// <summary>
        /// Each On method raises its event only when it has subscribers, wrapping the row in a
        /// fresh DataEventArgs with this repository as the sender.
        /// </summary>
        private void OnRowAdded(IRow row)
        {
            if (RowAdded != null)
            {
                RowAdded(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnRowChanged(IRow row)
        {
            if (RowChanged != null)
            {
                RowChanged(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnRowRefreshed(IRow row)
        {
            if (RowRefreshed != null)
            {
                RowRefreshed(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnRowFocused(IRow row)
        {
            if (RowFocused != null)
            {
                RowFocused(this, new DataEventArgs<IRow>(row));
            }
        }

        /// <summary>
        /// Raised from the application's CostRecoveryColumns list rather than from a collection.
        /// </summary>
        private void OnCostRecoveryColumnFocused(Column column)
        {
            if (CostRecoveryColumnFocused != null)
            {
                CostRecoveryColumnFocused(this, new DataEventArgs<Column>(column));
            }
        }

        private void OnCostRecoveryRowAdded(IRow row)
        {
            if (CostRecoveryRowAdded != null)
            {
                CostRecoveryRowAdded(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnCostRecoveryRowChanged(IRow row)
        {
            if (CostRecoveryRowChanged != null)
            {
                CostRecoveryRowChanged(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnCostRecoveryRowFocused(IRow row)
        {
            if (CostRecoveryRowFocused != null)
            {
                CostRecoveryRowFocused(this, new DataEventArgs<IRow>(row));
            }
        }

        private void OnCostRecoveryRowRefreshed(IRow row)
        {
            if (CostRecoveryRowRefreshed != null)
            {
                CostRecoveryRowRefreshed(this, new DataEventArgs<IRow>(row));
            }
        }

        /// <summary>
        /// Relay target for the application's Columns list.
        /// </summary>
        private void OnColumnFocused(Column column)
        {
            if (ColumnFocused != null)
            {
                ColumnFocused(this, new DataEventArgs<Column>(column));
            }
        }
    }
}

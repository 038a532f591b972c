using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Leap.Timesheet.Client.Data;
using System.ServiceModel;
using Leap.Timesheet.Common;
using System.Runtime.CompilerServices;

namespace Leap.Timesheet.ObjectModel {
    /// <summary>
    /// Abstract base for sync components; derived classes supply the sync, save and fetch steps and
    /// share the owner and the lock.
    /// </summary>
    public abstract class ISynchroniser {
        private readonly Worksheet _owner;
        /// <summary>Synchronisation lock.</summary>
        protected readonly Object _synchronisationLock = new object();

        /// <summary>Constructor</summary>
        /// <param name="owner">Worksheet instance</param>
        public ISynchroniser(Worksheet owner) {
            // A null owner is rejected here, so Owner is never null in derived classes.
            if(owner == null) {
                throw new ArgumentNullException("owner");
            }
            _owner = owner;
        }

        protected Worksheet Owner {
            get { return _owner; }
        }

        /// <summary>
        /// Gives the warning on the synchronisation state
        /// </summary>
        /// <param name="application">The host app.</param> 
        protected static void DisplaySynchronisationWarning(Application application) {
            // Warns only once: it needs a pending create-record command, a first sync still
            // running, and no earlier warning for this request.
            if(!String.IsNullOrEmpty(application.CreateNewRecordCommand) && !application.FirstSynchronisationCompleted && !application.HasSynchroniseRequestSent) {
                application.GiveWarning("The slip will be created after the synchronisation is completed. Please wait....", "Leap Accounting");
                // Setting this flag stops repeat warnings until other code clears it.
                application.HasSynchroniseRequestSent = true;
            }
        }

        /// <summary>Synchronises the local database with the remote data store.</summary>
        public abstract void Synchronise();
        /// <summary>Persists the specified time entry.</summary>
        /// <param name="timeEntry">The time entry to persist.</param>
        public abstract void SaveTimeEntry(TimeEntry timeEntry);
        /// <summary>Persists the specified cost recovery entry.</summary>
        /// <param name="costRecovery">The cost recovery entry to persist.</param>
        public abstract void SaveCostRecovery(CostRecovery costRecovery);
        /// <summary>
        /// Fetches recent time entries from the server.
        /// </summary>
        /// <returns>
        /// The collection of recent time entries.
        /// </returns>
        public abstract List<RecentActivity> FetchRecentTimeEntries(int iActiveMatterId);
        /// <summary>
        /// Fetches recent cost recoveries from the server.
        /// </summary>
        /// <returns>
        /// The collection of recent recovery entries.
        /// </returns>
        public abstract List<RecentActivity> FetchRecentCostRecoveries(int iActiveMatterId);

        /// <summary>
        /// Checks if the outlook clientproduced UID is identical to the server returned UID.
        /// </summary>
        /// <param name="first">The outlook UID.</param>
        /// <param name="second">The server UID.</param> 
        protected static bool IsUUIDIdenticalAndValid(string first, string second) {
            try {
                // Both sides are upper-cased so the comparison ignores case; an empty or null
                // first value, or a null second value, is never a match, even when both are null.
                return !String.IsNullOrEmpty(first) && second != null && first.ToUpper().Equals(second.ToUpper());
            } catch {
                // Do nothing and just return false
            }

            // Reached only when the comparison above throws, so any failure there counts as no
            // match.
            return false;
        }
    }
}

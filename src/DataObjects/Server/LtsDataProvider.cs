/*
 * Defines the abstract server data provider that the timesheet code uses to read and save firm
 * data, plus a static lockout flag. CreateInstance builds the concrete provider by reflection and
 * caches the resolved constructor in a static field, so the lookup runs once while each call still
 * yields a fresh instance. Most reads come in pairs: a list method takes an int sequence number
 * and returns an LaGenericList, and its partner takes that list and returns the matching Multiple
 * of full records. Nearly every call takes an Authentication carrying firm code, user name and
 * password.
 */
namespace Leap.Timesheet.ObjectModel.DataObjects.Server
{
    #region using declarations
    using System;
    using System.Reflection;
    using System.Xml.Serialization;

    using Leap.Timesheet.Common;
    using Leap.Timesheet.ObjectModel.DataObjects;
    using Leap.Timesheet.ObjectModel.DataObjects.Server;
    #endregion

    #region LTSDataProvider (CLASS)
    public abstract class LtsDataProvider
    {
        /// <summary>
        /// Static and protected, so it is shared across all instances and only this class or
        /// derived classes can change it; nothing in this class assigns it.
        /// </summary>
        protected static bool _isLockedOut = false;
        /// <summary>
        /// IsLockedOut treats this flag exactly like the lockout flag, so either one being true
        /// reports the firm as locked out.
        /// </summary>
        protected static bool _ptsResync = false;
        #region IsLockedOut
        /// <summary>
        /// Read-only view over both static flags; outside code cannot set it, so the flags can only
        /// be changed from within the class hierarchy.
        /// </summary>
        public static bool IsLockedOut
        {
            get
            {
                // Added check to see if firm in PTS Resync mode to mimic PTS Lock out.
                bool isLacLoList = false;
                // Logical OR: _isLockedOut false with _ptsResync true still returns true, and only
                // both false returns false.
                if (_isLockedOut == true || _ptsResync == true)
                {
                    isLacLoList = true;
                }
                return isLacLoList;
            }
        }
        #endregion

        /// <summary>
        /// Filled after the first successful lookup; it stays null if the lookup throws, so the
        /// next CreateInstance call tries again.
        /// </summary>
        private static ConstructorInfo _contructor = null;

        /// <summary>
        /// Returns a new provider object on each call by invoking the cached parameterless
        /// constructor; the cast throws InvalidCastException if the resolved type does not derive
        /// from this class.
        /// </summary>
        internal static LtsDataProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    // Asks ReflectionHelper for the default constructor of the type named by these
                    // two strings.
                    _contructor = ReflectionHelper.GetDefaultConstructor(
                        "Leap.Timesheet.Providers.LtsDataProvider"
                        , "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    // Any lookup failure is rethrown as a general Exception with the original kept
                    // as InnerException, so callers see one message whatever went wrong.
                    throw new Exception("Unable to load provider", ex);
                }
            }
            // An empty argument array matches the parameterless constructor that was looked up.
            object[] parameters = new object[0];
            return (LtsDataProvider)_contructor.Invoke(parameters);
        }


        #region GetMaxSeqNumbers (Abstract)
        /// <summary>
        /// Gets all the max sequence number sync data
        /// [Common]
        /// </summary>
        public abstract SequenceNumbers GetMaxSeqNumbers(Authentication auth);

        #endregion
        #region GetLacServerMachineId (Abstract)
        public abstract string GetLacServerMachineId(Authentication auth);

        #endregion
        #region GetClients (Abstract)
        /// <summary>
        /// Second step of a pair with GetClientList: it takes the LaGenericList that call returns
        /// and yields the full client records as an LaClientMultiple.
        /// </summary>
        public abstract LaClientMultiple GetClients(Authentication auth, LaGenericList list);

        #endregion
        #region GetClientList (Abstract)
        /// <summary>
        /// First step of the pair: an int sequence number goes in and an LaGenericList comes out,
        /// ready to pass to GetClients.
        /// </summary>
        public abstract LaGenericList GetClientList(Authentication auth, int seqNumber);

        #endregion
        #region GetClientSpecialFees (Abstract)
        public abstract LaClientSpecialFeeMultiple GetClientSpecialFees(Authentication auth, LaGenericList list);

        #endregion
        #region GetClientSpecialFeeList (Abstract)
        public abstract LaGenericList GetClientSpecialFeeList(Authentication auth, int seqNumber);

        #endregion
        #region GetCostRecoveries (Abstract)
        public abstract LaCostRecoveryMultiple GetCostRecoveries(Authentication auth, LaGenericList list);

        #endregion
        #region GetCostRecoveriesList (Abstract)
        /// <summary>
        /// Unlike the generic list calls, this one also takes a staff code unique and a second
        /// sequence number for invoice status, and returns its own LaCostRecoveryList type.
        /// </summary>
        public abstract LaCostRecoveryList GetCostRecoveriesList(Authentication auth, int staffBilledByCu, int seqNumber, int invStatusSeqNumber);

        #endregion
        #region GetFirmPortability (Abstract)
        public abstract bool GetFirmPortability(Authentication auth);
        #endregion
        #region GetFirmPortability (Abstract)
        /// <summary>
        /// Overload keyed by firm code alone, so portability can be queried without an
        /// Authentication.
        /// </summary>
        public abstract bool GetFirmPortability(int firmCode);
        #endregion
        #region GetFirmUsernamePassword (Abstract)
        /// <summary>
        /// Produces an Authentication from a key and firm code rather than taking one in.
        /// </summary>
        public abstract Authentication GetFirmUsernamePassword(int key, int firmCode);
        #endregion
        #region GetLastMatterCostRecoveries (Abstract)
        /// <summary>
        /// numberOfRecords limits how many of a matter's cost recoveries come back;
        /// GetLastMatterTimeEntries below has the same shape.
        /// </summary>
        public abstract LaCostRecoveryMultiple GetLastMatterCostRecoveries(Authentication auth, int matterCu, int numberOfRecords);
        #endregion
        #region GetLastMatterTimeEntries (Abstract)
        public abstract LaTimeEntryMultiple GetLastMatterTimeEntries(Authentication auth, int matterCu, int numberOfRecords);
        #endregion
        #region GetLacServerSetting (Abstract)
        public abstract LaServerSetting GetLacServerSetting(Authentication auth);

        #endregion
        #region GetMatters (Abstract)
        public abstract LaMatterMultiple GetMatters(Authentication auth, LaGenericList list);

        #endregion
        #region GetMatterList (Abstract)
        public abstract LaGenericList GetMatterList(Authentication auth, int seqNumber);
        #endregion
        #region GetMatterList (Abstract)
        /// <summary>
        /// Overload with a second sequence number and a distinct LaMatterList return type,
        /// alongside the single-number LaGenericList form above.
        /// </summary>
        public abstract LaMatterList GetMatterList(Authentication auth, int seqNumber, int finSeqNumber);
        #endregion
        #region GetMatterCategories (Abstract)
        public abstract LaMatterCategoryMultiple GetMatterCategories(Authentication auth, LaGenericList list);

        #endregion
        #region GetMatterCategroyList (Abstract)
        public abstract LaGenericList GetMatterCategroyList(Authentication auth, int seqNumber);

        #endregion
        #region GetMatterTypes (Abstract)
        public abstract LaMatterTypeMultiple GetMatterTypes(Authentication auth, LaGenericList list);

        #endregion
        #region GetMatterTypeList (Abstract)
        public abstract LaGenericList GetMatterTypeList(Authentication auth, int seqNumber);

        #endregion
        #region GetPaymentMethods (Abstract)
        public abstract LaPaymentMethodMultiple GetPaymentMethods(Authentication auth, LaGenericList list);

        #endregion
        #region GetPaymentMethodList (Abstract)
        public abstract LaGenericList GetPaymentMethodList(Authentication auth, int seqNumber);

        #endregion
        #region GetSpecialFeeSchedules (Abstract)
        public abstract LaSpecialFeeScheduleMultiple GetSpecialFeeSchedules(Authentication auth, LaGenericList list);

        #endregion
        #region GetSpecialFeeScheduleList (Abstract)
        public abstract LaGenericList GetSpecialFeeScheduleList(Authentication auth, int seqNumber);

        #endregion
        #region GetStaffs (Abstract)
        public abstract LaStaffMultiple GetStaffs(Authentication auth, LaGenericList list);

        #endregion
        #region GetStaffList (Abstract)
        public abstract LaGenericList GetStaffList(Authentication auth, int seqNumber);
        #endregion
        #region GetTasks (Abstract)
        /// <summary>
        /// Partner of GetTaskList, but it returns LaTaskList rather than a Multiple type.
        /// </summary>
        public abstract LaTaskList GetTasks(Authentication auth, LaGenericList list);

        #endregion
        #region GetTaskList (Abstract)
        public abstract LaGenericList GetTaskList(Authentication auth, int seqNumber);

        #endregion
        #region GetTimeEntries (Abstract)
        public abstract LaTimeEntryMultiple GetTimeEntries(Authentication auth, LaGenericList list);
        #endregion
        #region GetTimeEntryList (Abstract)
        public abstract LaTimeEntryList GetTimeEntryList(Authentication auth, int staffBilledByCu, int seqNumber, int invStatusSeqNumber);
        #endregion
        #region GetTimeEntryByUUID (Abstract)
        /// <summary>
        /// Fetches one time entry by a UUID string instead of through a list; GetCostRecoveryByUUID
        /// does the same for cost recoveries.
        /// </summary>
        public abstract LaTimeEntry GetTimeEntryByUUID(Authentication auth, string sUUID);

        #endregion
        #region SaveCostRecoveries (Abstract)
        public abstract ResponseMessage SaveCostRecoveries(Authentication auth, LaCostRecoveryMultiple multi);

        #endregion
        #region SaveTimeEntries (Abstract)
        /// <summary>
        /// Save calls return a ResponseMessage whose ErrorCode and FirmCodeUnique pairs carry the
        /// result.
        /// </summary>
        public abstract ResponseMessage SaveTimeEntries(Authentication auth, LaTimeEntryMultiple multi);

        #endregion
        #region TestConnection (Abstract)
        /// <summary>
        /// Takes only an address string, so it can run before any Authentication exists.
        /// </summary>
        public abstract bool TestConnection(string address);

        #endregion
        #region LogOn (Abstract)
        public abstract LaLogOnResponse LogOn(Authentication auth, string machineName);
        #endregion
        /// <summary>
        /// Overload that takes a user name and password separately, alongside the Authentication.
        /// </summary>
        public abstract LaLogOnResponse LogOn(Authentication auth, string usr, string pwd, string machineName);
        #region Authenticate (Abstract)
        public abstract bool Authenticate(Authentication auth);
        #endregion
        #region FetchLockoutMode (Abstract)
        /// <summary>
        /// Returns the server's lockout mode as a bool; nothing in this class copies it into
        /// _isLockedOut.
        /// </summary>
        public abstract bool FetchLockoutMode(Authentication auth);
        #endregion
        #region FetchFirmDetails (Abstract)
        public abstract Firm FetchFirmDetails(Authentication auth);
        #endregion
        #region GetCostRecoveryByUUID (Abstract)
        public abstract LaCostRecovery GetCostRecoveryByUUID(Authentication auth, string sUUID);
        #endregion
    } 

    #endregion
}

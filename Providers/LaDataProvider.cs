/*
 * Sends each accounting-server request through one ServerClient as a named method with XML
 * arguments, and returns the typed answer. Every request passes through CallAt, which places the
 * firm code and security tag ahead of the method's own arguments. Call picks the target: the
 * address accepted by CreateNewService once there is one, and Address before that. The save
 * methods also raise the base class's saved or save-failed events. Methods that take an address
 * parameter skip the stored target.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The accounting server (LAC) over XML/HTTP: every member is POST {Address}/lac/{member} (see ServerClient),
    /// carrying the firm code and the security tag.
    /// </summary>
    public class LaDataProvider : Leap.Timesheet.ObjectModel.LaDataProvider
    {
        /// <summary>
        /// A single client serves the whole provider, and its ErrorMessage is what this class
        /// reports.
        /// </summary>
        private readonly ServerClient _client = new ServerClient("lac");
        /// <summary>
        /// Stays null until CreateNewService accepts an http or https address.
        /// </summary>
        private string _serviceAddress;

        /// <summary>
        /// The save methods pass this message to the failure event when the server answers null.
        /// </summary>
        public override string ErrorMessage
        {
            get { return _client.ErrorMessage; }
        }

        private T Call<T>(string method, params XElement[] args)
        {
            // Before any address is accepted, FetchMatter(42) goes to Address. After a valid
            // CreateNewService call it goes to the stored address instead.
            return CallAt<T>(_serviceAddress ?? Address, method, args);
        }

        private T CallAt<T>(string address, string method, params XElement[] args)
        {
            // The fixed pair comes first, so FetchMatter(42) passes firmCode, securityTag and id
            // to the client in that order. Members without arguments, such as FetchTasks, pass
            // only the pair.
            XElement[] all = new[] { ServerClient.Arg("firmCode", FirmCode), ServerClient.Arg("securityTag", securityTag) }.Concat(args).ToArray();
            return _client.Call<T>(address, method, all);
        }

        private static XElement Arg(string name, object value)
        {
            return ServerClient.Arg(name, value);
        }

        /// <summary>
        /// Wire names differ from the C# parameter names: sequence numbers go as seq and id arrays
        /// as ids. The server sees only these names.
        /// </summary>
        public override LaClientList FetchClientList(int sequenceNumber) { return Call<LaClientList>("FetchClientList", Arg("seq", sequenceNumber)); }
        public override LaClientMultiple FetchClientMultiple(int[] IdList) { return Call<LaClientMultiple>("FetchClientMultiple", Arg("ids", IdList)); }
        public override LaGenericList FetchClientSpecialFees(int sequenceNumber) { return Call<LaGenericList>("FetchClientSpecialFees", Arg("seq", sequenceNumber)); }
        public override LaClientSpecialFeeMultiple FetchClientSpecialFeesMultiple(int[] idList) { return Call<LaClientSpecialFeeMultiple>("FetchClientSpecialFeesMultiple", Arg("ids", idList)); }
        public override LaGenericList FetchSpecialFees(int sequenceNumber) { return Call<LaGenericList>("FetchSpecialFees", Arg("seq", sequenceNumber)); }
        public override LaSpecialFeeScheduleMultiple FetchSpecialFeesMultiple(int[] idList) { return Call<LaSpecialFeeScheduleMultiple>("FetchSpecialFeesMultiple", Arg("ids", idList)); }

        /// <summary>
        /// A refused logon answers null with ErrorMessage set; a refusal for the licence's user count throws LicenseException.
        /// </summary>
        public override LaLogOnResponse LogOn(string username, string password, string machineName)
        {
            // Credentials and machine name travel as ordinary arguments after the firm code and
            // security tag.
            return Call<LaLogOnResponse>("LogOn", Arg("username", username), Arg("password", password), Arg("machineName", machineName));
        }

        /// <summary>
        /// The external staff id is sent under the name staffId.
        /// </summary>
        public override bool LogOff(int externalStaffId) { return Call<bool>("LogOff", Arg("staffId", externalStaffId)); }
        public override LaPreferences FetchPreferences() { return Call<LaPreferences>("FetchPreferences"); }
        public override LaSequenceNumbers FetchSequenceNumbers(int staffId, int staffEnteredById) { return Call<LaSequenceNumbers>("FetchSequenceNumbers", Arg("staffId", staffId), Arg("staffEnteredById", staffEnteredById)); }
        /// <summary>
        /// Uses the same server method as the two-argument overload, with connectionId appended as
        /// a third argument.
        /// </summary>
        public override LaSequenceNumbers FetchSequenceNumbers(int staffId, int staffEnteredById, int iConnectionId) { return Call<LaSequenceNumbers>("FetchSequenceNumbers", Arg("staffId", staffId), Arg("staffEnteredById", staffEnteredById), Arg("connectionId", iConnectionId)); }
        /// <summary>
        /// Two separate sequence numbers are sent, as seq and finSeq.
        /// </summary>
        public override LaMatterList FetchMatterList(int sequenceNumber, int financialSequenceNumber) { return Call<LaMatterList>("FetchMatterList", Arg("seq", sequenceNumber), Arg("finSeq", financialSequenceNumber)); }
        public override LaMatterMultiple FetchMatterMultiple(int[] idList) { return Call<LaMatterMultiple>("FetchMatterMultiple", Arg("ids", idList)); }
        public override LaMatter FetchMatter(int id) { return Call<LaMatter>("FetchMatter", Arg("id", id)); }
        public override LaGenericList FetchMatterTypes(int sequenceNumber) { return Call<LaGenericList>("FetchMatterTypes", Arg("seq", sequenceNumber)); }
        public override LaMatterType FetchMatterType(int id) { return Call<LaMatterType>("FetchMatterType", Arg("id", id)); }
        public override LaMatterTypeMultiple FetchMatterTypeMultiple(int[] idList) { return Call<LaMatterTypeMultiple>("FetchMatterTypeMultiple", Arg("ids", idList)); }
        public override LaGenericList FetchMatterCategories(int sequenceNumber) { return Call<LaGenericList>("FetchMatterCategories", Arg("seq", sequenceNumber)); }
        public override LaMatterCategoryMultiple FetchMatterCategoryMultiple(int[] idList) { return Call<LaMatterCategoryMultiple>("FetchMatterCategoryMultiple", Arg("ids", idList)); }
        public override LaMatterCategory FetchMatterCategory(int id) { return Call<LaMatterCategory>("FetchMatterCategory", Arg("id", id)); }
        public override LaStaffList FetchStaffList(int sequenceNumber) { return Call<LaStaffList>("FetchStaffList", Arg("seq", sequenceNumber)); }
        public override LaStaffMultiple FetchStaffMultiple(int[] idList) { return Call<LaStaffMultiple>("FetchStaffMultiple", Arg("ids", idList)); }
        public override LaTaskList FetchTasks() { return Call<LaTaskList>("FetchTasks"); }
        public override LaGenericList FetchProfiles(int seqNum) { return Call<LaGenericList>("FetchProfiles", Arg("seq", seqNum)); }
        public override LaProfile FetchProfile(int id) { return Call<LaProfile>("FetchProfile", Arg("id", id)); }
        public override LaTimeEntryMultiple FetchTimeEntryMultiple(int[] idList) { return Call<LaTimeEntryMultiple>("FetchTimeEntryMultiple", Arg("ids", idList)); }
        public override LaMatterTimeEntryList FetchMatterTimeEntryList(int matterId, int numberOfRecords) { return Call<LaMatterTimeEntryList>("FetchMatterTimeEntryList", Arg("matterId", matterId), Arg("count", numberOfRecords)); }
        /// <summary>
        /// The invoice sequence number goes as invSeq and the day limit as limitDays, after staffId
        /// and seq.
        /// </summary>
        public override LaTimeEntryList FetchTimeEntryList(int staffId, int sequenceNumber, int invoiceSequenceNumber, int limitDays) { return Call<LaTimeEntryList>("FetchTimeEntryList", Arg("staffId", staffId), Arg("seq", sequenceNumber), Arg("invSeq", invoiceSequenceNumber), Arg("limitDays", limitDays)); }

        public override FirmCodeUniquePair SaveTimeEntry(LaTimeEntry timeEntry)
        {
            // The entry is sent as a single timeEntry argument. The object is also passed along
            // separately so the events can report it.
            return SaveTimeEntry("SaveTimeEntry", timeEntry, Arg("timeEntry", timeEntry));
        }

        public override FirmCodeUniquePair SaveTimeEntryForBackup(int iConnectionId, LaTimeEntry timeEntry)
        {
            // The backup form uses its own server method and adds connectionId before the entry.
            // Event handling is the same.
            return SaveTimeEntry("SaveTimeEntryForBackup", timeEntry, Arg("connectionId", iConnectionId), Arg("timeEntry", timeEntry));
        }

        /// <summary>
        /// Raises TimeEntrySaved when the server stored the entry, TimeEntrySaveFailed when it refused it or could not be
        /// reached (the WebException then goes on to the caller).
        /// </summary>
        private FirmCodeUniquePair SaveTimeEntry(string method, LaTimeEntry timeEntry, params XElement[] args)
        {
            FirmCodeUniquePair saved;
            try
            {
                // Only WebException is caught below. Any other exception leaves without raising
                // either event.
                saved = Call<FirmCodeUniquePair>(method, args);
            }
            catch (WebException ex)
            {
                // The transport status is reported both as its enum number and as its name, for
                // example Timeout. The exception is then rethrown with its stack kept.
                OnTimeEntrySaveFailed(timeEntry, ex.Message, (int)ex.Status, ex.Status.ToString());
                throw;
            }
            // There are three outcomes. Null gives code -1 with the client's ErrorMessage. A
            // nonzero ErrorCode is passed on as the code. Zero counts as stored.
            if (saved == null)
                OnTimeEntrySaveFailed(timeEntry, ErrorMessage, -1, "Refused");
            else if (saved.ErrorCode != 0)
                OnTimeEntrySaveFailed(timeEntry, "The server did not store the entry.", saved.ErrorCode, "Not saved");
            else
            {
                // The server's CodeUnique becomes the entry's Id before TimeEntrySaved is raised,
                // so handlers already see the stored id.
                timeEntry.Id = saved.CodeUnique;
                OnTimeEntrySaved(timeEntry);
            }
            // The server answer is returned in all three cases, null included, so callers have to
            // check it too.
            return saved;
        }

        /// <summary>
        /// False when nothing answers at the address.
        /// </summary>
        public override bool TestConnection(string address)
        {
            try
            {
                // Goes to the given address rather than the stored target. It returns the server's
                // own answer, which can itself be false.
                return CallAt<bool>(address, "TestConnection");
            }
            catch (WebException ex)
            {
                // Only a WebException turns into false, and it is logged as information rather
                // than as an error.
                LogHelper.LogInfo("LaDataProvider.TestConnection - no answer from " + address + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Like TestConnection, this goes to the given address, still carrying the firm code and
        /// security tag.
        /// </summary>
        public override LaInfo FetchInfo(string address) { return CallAt<LaInfo>(address, "FetchInfo"); }
        /// <summary>
        /// Uses the same arguments and wire names as FetchTimeEntryList.
        /// </summary>
        public override LaCostRecoveryList FetchCostRecoveryList(int staffId, int sequenceNumber, int invoiceSequenceNumber, int limitDays) { return Call<LaCostRecoveryList>("FetchCostRecoveryList", Arg("staffId", staffId), Arg("seq", sequenceNumber), Arg("invSeq", invoiceSequenceNumber), Arg("limitDays", limitDays)); }
        public override LaCostRecoveryMultiple FetchCostRecoveryMultiple(int[] idList) { return Call<LaCostRecoveryMultiple>("FetchCostRecoveryMultiple", Arg("ids", idList)); }

        public override FirmCodeUniquePair SaveCostRecovery(LaCostRecovery costRecovery)
        {
            // Mirrors SaveTimeEntry, but the object goes as a costRecovery argument and the cost
            // recovery events are raised instead.
            return SaveCostRecovery("SaveCostRecovery", costRecovery, Arg("costRecovery", costRecovery));
        }

        public override FirmCodeUniquePair SaveCostRecoveryForBackup(int iConnectionId, LaCostRecovery costRecovery)
        {
            return SaveCostRecovery("SaveCostRecoveryForBackup", costRecovery, Arg("connectionId", iConnectionId), Arg("costRecovery", costRecovery));
        }

        private FirmCodeUniquePair SaveCostRecovery(string method, LaCostRecovery costRecovery, params XElement[] args)
        {
            FirmCodeUniquePair saved;
            try
            {
                // As with time entries, only a WebException raises the failure event here, and it
                // is then rethrown.
                saved = Call<FirmCodeUniquePair>(method, args);
            }
            catch (WebException ex)
            {
                OnCostRecoverySaveFailed(costRecovery, ex.Message, (int)ex.Status, ex.Status.ToString());
                throw;
            }
            // Null gives -1 with ErrorMessage, and a nonzero ErrorCode is passed on. Zero copies
            // CodeUnique into Id before CostRecoverySaved is raised.
            if (saved == null)
                OnCostRecoverySaveFailed(costRecovery, ErrorMessage, -1, "Refused");
            else if (saved.ErrorCode != 0)
                OnCostRecoverySaveFailed(costRecovery, "The server did not store the cost recovery.", saved.ErrorCode, "Not saved");
            else
            {
                costRecovery.Id = saved.CodeUnique;
                OnCostRecoverySaved(costRecovery);
            }
            return saved;
        }

        public override LaAutoTimeMappingList FetchAutoTimeMappingList(int sequenceNumber) { return Call<LaAutoTimeMappingList>("FetchAutoTimeMappingList", Arg("seq", sequenceNumber)); }
        public override LaAutoTimeMappingMultiple FetchAutoTimeMappingMultiple(int[] idArray) { return Call<LaAutoTimeMappingMultiple>("FetchAutoTimeMappingMultiple", Arg("ids", idArray)); }
        /// <summary>
        /// Returns the server's int answer directly and raises no event.
        /// </summary>
        public override int SaveAutoTimeMapping(LaAutoTimeMapping mapping) { return Call<int>("SaveAutoTimeMapping", Arg("mapping", mapping)); }
        public override LaMatterCostRecoveryList FetchMatterCostRecoveryList(int matterId, int numberOfRecords) { return Call<LaMatterCostRecoveryList>("FetchMatterCostRecoveryList", Arg("matterId", matterId), Arg("count", numberOfRecords)); }
        public override LaGenericList FetchPaymentMethodList(int sequenceNumber) { return Call<LaGenericList>("FetchPaymentMethodList", Arg("seq", sequenceNumber)); }
        public override LaPaymentMethodMultiple FetchPaymentMethodMultiple(int[] idList) { return Call<LaPaymentMethodMultiple>("FetchPaymentMethodMultiple", Arg("ids", idList)); }
        public override LaGenericList FetchOfficeLedgerList(int sequenceNumber) { return Call<LaGenericList>("FetchOfficeLedgerList", Arg("seq", sequenceNumber)); }
        public override LaOfficeLedgerMultiple FetchOfficeLedgerMultiple(int[] idList) { return Call<LaOfficeLedgerMultiple>("FetchOfficeLedgerMultiple", Arg("ids", idList)); }
        public override LaGenericList FetchTrustAccountList(int sequenceNumber) { return Call<LaGenericList>("FetchTrustAccountList", Arg("seq", sequenceNumber)); }
        public override LaTrustAccountMultiple FetchTrustAccountMultiple(int[] idList) { return Call<LaTrustAccountMultiple>("FetchTrustAccountMultiple", Arg("ids", idList)); }
        public override LaGenericList FetchTrustLedgerList(int sequenceNumber) { return Call<LaGenericList>("FetchTrustLedgerList", Arg("seq", sequenceNumber)); }
        public override LaTrustLedgerMultiple FetchTrustLedgerMultiple(int[] idList) { return Call<LaTrustLedgerMultiple>("FetchTrustLedgerMultiple", Arg("ids", idList)); }
        /// <summary>
        /// Goes to the given address rather than the stored target, with the terminal as its only
        /// argument of its own.
        /// </summary>
        public override LaNewServerSetting FetchNewServerSetting(LaTerminal terminal, string address) { return CallAt<LaNewServerSetting>(address, "FetchNewServerSetting", Arg("terminal", terminal)); }

        /// <summary>
        /// Later calls go to the given address; a value that is not an http address leaves the target as it is.
        /// </summary>
        public override void CreateNewService(string address)
        {
            Uri uri;
            // The address must be an absolute URI with an http or https scheme. A relative path or
            // an ftp address is logged and the earlier target is kept.
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                _serviceAddress = address;
            else
                LogHelper.LogError("LaDataProvider.CreateNewService - not a service address: " + address);
        }

        /// <summary>
        /// Goes to the stored target like the other Call members, with no arguments of its own.
        /// </summary>
        public override bool FetchLockoutMode() { return Call<bool>("FetchLockoutMode"); }
    }
}

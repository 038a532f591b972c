/*
 * Forwards each timesheet-server operation to ServerClient under the "pts" service. Every member
 * except TestConnection uses the address held in the server settings; TestConnection takes its
 * address as an argument. Each member builds its arguments with Arg and sends them through Call,
 * which puts the Authentication ahead of the method's own arguments. Answers come back as wire
 * types or as plain bool, int or string values, under ServerClient's rules for refusals and
 * unreadable answers. FetchLockoutMode and FetchFirmDetails also store the firm's lockout state in
 * inherited fields, and FetchFirmDetails stores its resync flag as well.
 */
using System.Linq;
using System.Net;
using System.Xml.Linq;

using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The online timesheet server (PTS) over XML/HTTP: every member is POST {TimesheetServer.Address}/pts/{member}
    /// (see ServerClient); the firm's Authentication goes with every call.
    /// </summary>
    public class LtsDataProvider : Leap.Timesheet.ObjectModel.DataObjects.Server.LtsDataProvider
    {
        /// <summary>
        /// One client serves the whole provider, and its service name makes every URL
        /// {address}/pts/{method}.
        /// </summary>
        private readonly ServerClient _client = new ServerClient("pts");

        /// <summary>
        /// The address is read again on every call, so a change to the server settings takes effect
        /// on the next request.
        /// </summary>
        private static string Address
        {
            get { return Application.Instance.ServerSettings.TimesheetServer.Address; }
        }

        /// <summary>
        /// The auth argument is placed before the others, e.g. GetClientList(auth, 7) posts Arg
        /// auth and then Arg seq "7". A refused call returns default(T), so a reference result is
        /// null and a bool false. Refusals for the licence or the connection throw instead.
        /// </summary>
        private T Call<T>(string method, Authentication auth, params XElement[] args)
        {
            return _client.Call<T>(Address, method, new[] { ServerClient.Arg("auth", auth) }.Concat(args).ToArray());
        }

        /// <summary>
        /// Shortens the members below; ServerClient.Arg sends strings and primitives as
        /// invariant-culture text and wire objects as serialized XML.
        /// </summary>
        private static XElement Arg(string name, object value)
        {
            return ServerClient.Arg(name, value);
        }

        public override SequenceNumbers GetMaxSeqNumbers(Authentication auth) { return Call<SequenceNumbers>("GetMaxSeqNumbers", auth); }
        public override string GetLacServerMachineId(Authentication auth) { return Call<string>("GetLacServerMachineId", auth); }
        /// <summary>
        /// The ...List members send a sequence number as "seq" and answer an LaGenericList; the
        /// plural members take such a list and send its List as "ids".
        /// </summary>
        public override LaClientMultiple GetClients(Authentication auth, LaGenericList list) { return Call<LaClientMultiple>("GetClients", auth, Arg("ids", list.List)); }
        public override LaGenericList GetClientList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetClientList", auth, Arg("seq", seqNumber)); }
        public override LaClientSpecialFeeMultiple GetClientSpecialFees(Authentication auth, LaGenericList list) { return Call<LaClientSpecialFeeMultiple>("GetClientSpecialFees", auth, Arg("ids", list.List)); }
        public override LaGenericList GetClientSpecialFeeList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetClientSpecialFeeList", auth, Arg("seq", seqNumber)); }
        public override LaCostRecoveryMultiple GetCostRecoveries(Authentication auth, LaGenericList list) { return Call<LaCostRecoveryMultiple>("GetCostRecoveries", auth, Arg("ids", list.List)); }
        /// <summary>
        /// Sends three numbers: the staff id as staffId, the record sequence as seq and the
        /// invoice-status sequence as invSeq.
        /// </summary>
        public override LaCostRecoveryList GetCostRecoveriesList(Authentication auth, int staffBilledByCu, int seqNumber, int invStatusSeqNumber) { return Call<LaCostRecoveryList>("GetCostRecoveriesList", auth, Arg("staffId", staffBilledByCu), Arg("seq", seqNumber), Arg("invSeq", invStatusSeqNumber)); }
        public override bool GetFirmPortability(Authentication auth) { return Call<bool>("GetFirmPortability", auth); }
        /// <summary>
        /// With only a firm code there is no full Authentication, so one is built holding just
        /// FirmCode; its other fields go to the server at their defaults.
        /// </summary>
        public override bool GetFirmPortability(int firmCode) { return Call<bool>("GetFirmPortability", new Authentication { FirmCode = firmCode }); }
        /// <summary>
        /// The key travels as its own argument next to the firm-code-only Authentication; a refused
        /// call answers null.
        /// </summary>
        public override Authentication GetFirmUsernamePassword(int key, int firmCode) { return Call<Authentication>("GetFirmUsernamePassword", new Authentication { FirmCode = firmCode }, Arg("key", key)); }
        public override LaCostRecoveryMultiple GetLastMatterCostRecoveries(Authentication auth, int matterCu, int numberOfRecords) { return Call<LaCostRecoveryMultiple>("GetLastMatterCostRecoveries", auth, Arg("matterId", matterCu), Arg("count", numberOfRecords)); }
        public override LaTimeEntryMultiple GetLastMatterTimeEntries(Authentication auth, int matterCu, int numberOfRecords) { return Call<LaTimeEntryMultiple>("GetLastMatterTimeEntries", auth, Arg("matterId", matterCu), Arg("count", numberOfRecords)); }
        public override LaServerSetting GetLacServerSetting(Authentication auth) { return Call<LaServerSetting>("GetLacServerSetting", auth); }
        public override LaMatterMultiple GetMatters(Authentication auth, LaGenericList list) { return Call<LaMatterMultiple>("GetMatters", auth, Arg("ids", list.List)); }
        public override LaGenericList GetMatterList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetMatterList", auth, Arg("seq", seqNumber)); }
        /// <summary>
        /// This overload reaches the server method GetMatterFinancialList, not GetMatterList, and
        /// answers an LaMatterList instead of an LaGenericList.
        /// </summary>
        public override LaMatterList GetMatterList(Authentication auth, int seqNumber, int finSeqNumber) { return Call<LaMatterList>("GetMatterFinancialList", auth, Arg("seq", seqNumber), Arg("finSeq", finSeqNumber)); }
        public override LaMatterCategoryMultiple GetMatterCategories(Authentication auth, LaGenericList list) { return Call<LaMatterCategoryMultiple>("GetMatterCategories", auth, Arg("ids", list.List)); }
        public override LaGenericList GetMatterCategroyList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetMatterCategoryList", auth, Arg("seq", seqNumber)); }
        public override LaMatterTypeMultiple GetMatterTypes(Authentication auth, LaGenericList list) { return Call<LaMatterTypeMultiple>("GetMatterTypes", auth, Arg("ids", list.List)); }
        public override LaGenericList GetMatterTypeList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetMatterTypeList", auth, Arg("seq", seqNumber)); }
        public override LaPaymentMethodMultiple GetPaymentMethods(Authentication auth, LaGenericList list) { return Call<LaPaymentMethodMultiple>("GetPaymentMethods", auth, Arg("ids", list.List)); }
        public override LaGenericList GetPaymentMethodList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetPaymentMethodList", auth, Arg("seq", seqNumber)); }
        public override LaSpecialFeeScheduleMultiple GetSpecialFeeSchedules(Authentication auth, LaGenericList list) { return Call<LaSpecialFeeScheduleMultiple>("GetSpecialFeeSchedules", auth, Arg("ids", list.List)); }
        public override LaGenericList GetSpecialFeeScheduleList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetSpecialFeeScheduleList", auth, Arg("seq", seqNumber)); }
        public override LaStaffMultiple GetStaffs(Authentication auth, LaGenericList list) { return Call<LaStaffMultiple>("GetStaffs", auth, Arg("ids", list.List)); }
        public override LaGenericList GetStaffList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetStaffList", auth, Arg("seq", seqNumber)); }
        public override LaTaskList GetTasks(Authentication auth, LaGenericList list) { return Call<LaTaskList>("GetTasks", auth, Arg("ids", list.List)); }
        public override LaGenericList GetTaskList(Authentication auth, int seqNumber) { return Call<LaGenericList>("GetTaskList", auth, Arg("seq", seqNumber)); }
        public override LaTimeEntryMultiple GetTimeEntries(Authentication auth, LaGenericList list) { return Call<LaTimeEntryMultiple>("GetTimeEntries", auth, Arg("ids", list.List)); }
        public override LaTimeEntryList GetTimeEntryList(Authentication auth, int staffBilledByCu, int seqNumber, int invStatusSeqNumber) { return Call<LaTimeEntryList>("GetTimeEntryList", auth, Arg("staffId", staffBilledByCu), Arg("seq", seqNumber), Arg("invSeq", invStatusSeqNumber)); }
        public override LaTimeEntry GetTimeEntryByUUID(Authentication auth, string sUUID) { return Call<LaTimeEntry>("GetTimeEntryByUUID", auth, Arg("uuid", sUUID)); }
        /// <summary>
        /// Both saves answer the server's ResponseMessage. A refusal without a licence or
        /// connection reason answers null instead.
        /// </summary>
        public override ResponseMessage SaveCostRecoveries(Authentication auth, LaCostRecoveryMultiple multi) { return Call<ResponseMessage>("SaveCostRecoveries", auth, Arg("costRecoveries", multi)); }
        public override ResponseMessage SaveTimeEntries(Authentication auth, LaTimeEntryMultiple multi) { return Call<ResponseMessage>("SaveTimeEntries", auth, Arg("timeEntries", multi)); }

        /// <summary>
        /// False when nothing answers at the address.
        /// </summary>
        public override bool TestConnection(string address)
        {
            // Only WebException, the unreachable case, becomes false. An unreadable answer, a
            // licence refusal or a connection refusal still throws, and any other refusal already
            // answers false as default(bool).
            try
            {
                // Goes to the given address, not the one in the settings, and sends no auth
                // argument.
                return _client.Call<bool>(address, "TestConnection");
            }
            catch (WebException ex)
            {
                // The failure is logged as information, not as an error, before false is returned.
                LogHelper.LogInfo("LtsDataProvider.TestConnection - no answer from " + address + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A refused logon answers null; a refusal for the licence's user count throws LicenseException.
        /// </summary>
        public override LaLogOnResponse LogOn(Authentication auth, string machineName) { return Call<LaLogOnResponse>("LogOn", auth, Arg("machineName", machineName)); }
        /// <summary>
        /// This overload adds the user name and password. Both LogOn overloads reach the same
        /// server method and differ only in the arguments sent.
        /// </summary>
        public override LaLogOnResponse LogOn(Authentication auth, string usr, string pwd, string machineName) { return Call<LaLogOnResponse>("LogOn", auth, Arg("username", usr), Arg("password", pwd), Arg("machineName", machineName)); }
        public override bool Authenticate(Authentication auth) { return Call<bool>("Authenticate", auth); }

        public override bool FetchLockoutMode(Authentication auth)
        {
            // The answer is stored in the lockout flag before it is returned; a refused call
            // answers false and so also clears the flag.
            _isLockedOut = Call<bool>("FetchLockoutMode", auth);
            return _isLockedOut;
        }

        /// <summary>
        /// The firm's lockout and resync flags also become the process-wide IsLockedOut.
        /// </summary>
        public override Firm FetchFirmDetails(Authentication auth)
        {
            Firm firm = Call<Firm>("FetchFirmDetails", auth);
            // A refused call answers null, and the flags then keep their earlier values instead of
            // being cleared.
            if (firm != null)
            {
                _isLockedOut = firm.IsLockOut;
                _ptsResync = firm.IsResynch;
            }
            return firm;
        }

        /// <summary>
        /// Follows the same pattern as GetTimeEntryByUUID: the UUID goes as "uuid" and a refusal
        /// answers null.
        /// </summary>
        public override LaCostRecovery GetCostRecoveryByUUID(Authentication auth, string sUUID) { return Call<LaCostRecovery>("GetCostRecoveryByUUID", auth, Arg("uuid", sUUID)); }
    }
}

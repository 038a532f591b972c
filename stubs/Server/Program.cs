// A stand-in for the accounting server (LAC), the online timesheet server (PTS, with its "synchronise now" push
// to SynchroniseListener) and the error-log service, in one program for this machine:
//   mono TimesheetServer.exe --port N [--seed path]
// It listens on http://127.0.0.1:N/ and keeps one firm, loaded from the seed file (seed.xml beside it by default).
// Requests are POST .../{lac|pts|listener|errorlog}/{Method} with the XML bodies that Providers/ServerClient.cs and
// Services/SynchroniseListener.cs describe; answers are the wire classes of the object model, serialized by XmlHelper.
// On start it writes the accounting prefs file in the temp folder pointing at itself, as the accounting program does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

namespace Stubs.Server
{
    /// <summary>
    /// One kind of record: its wire element and the elements that hold its id, sequence numbers, owner and date.
    /// </summary>
    internal class Table
    {
        public string Element, Multi, Id, Seq, FinSeq, InvSeq, TsSeq, Uuid, Staff, Matter, Date, Deleted;
        public readonly List<Row> Rows = new List<Row>();

        public int MaxSeq { get { return Rows.Count == 0 ? 0 : Rows.Max(r => r.Seq); } }
        public int MaxFinSeq { get { return Rows.Count == 0 ? 0 : Rows.Max(r => r.FinSeq); } }
        public int MaxInvSeq { get { return Rows.Count == 0 ? 0 : Rows.Max(r => r.InvSeq); } }

        public Row Find(int id) { return Rows.FirstOrDefault(r => r.Id == id); }
        public int[] Changed(int seq) { return Rows.Where(r => r.Seq > seq).Select(r => r.Id).ToArray(); }
        public XElement Multiple(IEnumerable<int> ids) { return new XElement(Multi, ids.Select(Find).Where(r => r != null).Select(Render)); }

        public XElement Render(Row row)
        {
            XElement data = new XElement(row.Data);
            Set(data, Id, row.Id);
            Set(data, Seq, row.Seq);
            Set(data, FinSeq, row.FinSeq);
            Set(data, InvSeq, row.InvSeq);
            Set(data, TsSeq, row.Seq);
            return data;
        }

        public static void Set(XElement data, string element, object value)
        {
            if (element != null)
                data.SetElementValue(element, value);
        }

        public int Int(Row row, string element) { return element == null ? 0 : (int?)row.Data.Element(element) ?? 0; }
    }

    internal class Row
    {
        public int Id, Seq, FinSeq, InvSeq;
        public XElement Data;
    }

    internal class Registration
    {
        public int FirmCode;
        public DateTime LeaseEnd;
        public bool Pending;
    }

    internal class Refused : Exception
    {
        public readonly string Reason;
        public Refused(string reason, string message) : base(message) { Reason = reason; }
    }

    internal static class Program
    {
        private const int LeaseSeconds = 300;
        private const int PollHoldMs = 20000;
        private const int MasterConnectionId = -666;

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>();
        private static readonly Dictionary<int, string> _connections = new Dictionary<int, string>();
        private static readonly Dictionary<Guid, Registration> _listeners = new Dictionary<Guid, Registration>();
        private static readonly List<XElement> _errors = new List<XElement>();
        private static XElement _firm, _preferences;
        private static int _firmCode, _port, _nextSeq, _nextConnectionId = 100;

        private static int Main(string[] args)
        {
            string seedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") _port = int.Parse(args[i + 1]);
                if (args[i] == "--seed") seedPath = args[i + 1];
            }
            if (_port <= 0)
            {
                Console.Error.WriteLine("usage: TimesheetServer.exe --port N [--seed path]");
                return 2;
            }

            DefineTables();
            LoadSeed(seedPath);
            WritePrefsFile();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + _port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        #region Data

        private static void Define(string name, string element, string multi, string prefix, string seq, string staff = null, string matter = null, bool entry = false)
        {
            _tables[name] = new Table
            {
                Element = element, Multi = multi, Id = prefix + "CodeUnique", Seq = seq, Deleted = prefix + "Deleted", Staff = staff, Matter = matter,
                InvSeq = entry ? prefix + "InvStatus_UpdateSeqNum" : null, TsSeq = entry ? prefix + "TS_UpdateSeqNum" : null,
                Uuid = entry ? prefix + "UUID" : null, Date = entry ? prefix + "Date_UTC" : null,
            };
        }

        private static void DefineTables()
        {
            Define("Staff", "LAC_TimeSheet_StaffDetails", "StaffDetails_Multi", "Staff_", null);
            Define("Client", "Client", "Client_Multi", "Client_", "Client_UpdateSeqNum");
            Define("Matter", "Matter", "Matter_Multi", "Matter_", "Matter_UpdateSeqNum");
            _tables["Matter"].FinSeq = "MatterFin_UpdateSeqNum";
            _tables["Matter"].Deleted = "Matter_Removed";
            Define("MatterType", "MatterType", "MatterType_Multi", "MT_", "MT_UpdateSeqNum");
            Define("MatterCategory", "MatterCategory", "MatterCategory_Multi", "MC_", "MC_UpdateSeqNum");
            Define("Task", "Task", "LAC_TimeSheet_TaskList", "Task_", null);
            Define("Profile", "TaskCode_Profile", null, "TCP_", "TCP_UpdateSeqNum");
            Define("PaymentMethod", "PaymentMethod", "PaymentMethod_Multi", "PM_", "PM_UpdateSeqNum");
            Define("SpecialFee", "SpecialFeeSchedule", "SpecialFeeSchedule_Multi", "SFS_", "SFS_UpdateSeqNum");
            Define("ClientSpecialFee", "Client_SpecialFees", "Client_SpecialFees_Multi", "CSF_", "CSF_UpdateSeqNum");
            Define("TimeEntry", "TimeEntry", "TimeEntry_Multi", "TE_", "TE_UpdateSeqNum", "TE_Staff_BilledBy_CU", "TE_Matter_CU", true);
            Define("CostRecovery", "CostRecovery", "CostRecovery_Multi", "CR_", "CR_UpdateSeqNum", "CR_Staff_BilledBy_CU", "CR_Matter_CU", true);
            Define("OfficeLedger", "OfficeLedger_Item", "OfficeLedger_Multi", "OLI_", "OLI_UpdateSeqNum");
            Define("TrustAccount", "TrustAccount", "TrustAccount_Multi", "TA_", "TA_UpdateSeqNum");
            Define("TrustLedger", "TrustLedger_Item", "TrustLedger_Multi", "TLI_", "TLI_UpdateSeqNum");
            Define("AutoTime", "AutoTime_Code", "ATCodes_Multi", "AT_", "AT_UpdateSeqNum");
        }

        /// <summary>
        /// Every seed record gets the next sequence number in file order; a DaysAgo attribute on a time entry or cost
        /// recovery dates it that many days before today.
        /// </summary>
        private static void LoadSeed(string path)
        {
            XElement seed = XElement.Load(path);
            _firm = seed.Element("Firm");
            _firmCode = (int)_firm.Attribute("Code");
            _preferences = seed.Element("LAC_TimeSheet_Preferences");
            _preferences.SetElementValue("Pref_FirmCode", _firmCode);
            foreach (XElement record in seed.Element("Records").Elements())
            {
                Table table = _tables.Values.First(t => t.Element == record.Name.LocalName);
                XAttribute daysAgo = record.Attribute("DaysAgo");
                if (daysAgo != null)
                {
                    Table.Set(record, table.Date, DateTime.Today.AddDays(-(int)daysAgo).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                    daysAgo.Remove();
                }
                int seq = ++_nextSeq;
                table.Rows.Add(new Row { Id = (int)record.Element(table.Id), Seq = seq, FinSeq = seq, InvSeq = seq, Data = record });
            }
        }

        private static void WritePrefsFile()
        {
            LaLocalSettings prefs = new LaLocalSettings
            {
                FirmCode = _firmCode, IPAddress = "127.0.0.1", PortNumber = _port, PortNumberClient = _port,
                PublishOnServer = 1, PublishOnClient = 0, CurrentUser = string.Empty, Pref_LoginOnStartup = true,
            };
            // The file name the client reads (Application.LaLocalSettingsPath).
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "LeapAccounting_Prefs.xml"), XmlHelper.Serialize(prefs));
        }

        private static bool Flag(string name)
        {
            return (string)_firm.Attribute(name) == "1";
        }

        #endregion

        #region Transport

        private static void Handle(HttpListenerContext context)
        {
            string answer;
            try
            {
                string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                string service = segments.Length >= 2 ? segments[segments.Length - 2] : string.Empty;
                string method = segments[segments.Length - 1];
                XElement call;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    call = XElement.Parse(reader.ReadToEnd());

                switch (service)
                {
                    case "lac": answer = Lac(method, call); break;
                    case "pts": answer = Pts(method, call); break;
                    case "listener": answer = Listener(method, call).ToString(); break;
                    case "errorlog": answer = ErrorLog(method, call); break;
                    default: throw new Refused("Unknown", "No service " + service);
                }
            }
            catch (Refused ex)
            {
                answer = new XElement("Refused", new XAttribute("Reason", ex.Reason), ex.Message).ToString();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
                answer = ex.Message;
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("answer not delivered: " + ex.Message);
            }
        }

        private static XElement ArgElement(XElement call, string name)
        {
            return call.Elements("Arg").FirstOrDefault(a => (string)a.Attribute("Name") == name);
        }

        private static string Text(XElement call, string name)
        {
            XElement arg = ArgElement(call, name);
            return arg == null ? null : arg.Value;
        }

        private static int Int(XElement call, string name)
        {
            string text = Text(call, name);
            return string.IsNullOrEmpty(text) ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static int[] Ids(XElement call)
        {
            return (Text(call, "ids") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        private static XElement Object(XElement call, string name)
        {
            XElement arg = ArgElement(call, name);
            return arg == null ? null : arg.Elements().FirstOrDefault();
        }

        private static string Result(object value)
        {
            return new XElement("Result", value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture)).ToString();
        }

        private static string Xml<T>(T value)
        {
            return XmlHelper.Serialize(value);
        }

        #endregion

        #region Accounting server (LAC)

        private static string Lac(string method, XElement call)
        {
            string firm = Text(call, "firmCode");
            if (!string.IsNullOrEmpty(firm) && firm != _firmCode.ToString())
                throw new Refused("Firm", "This server does not hold firm " + firm + ".");

            lock (_lock)
            {
                switch (method)
                {
                    case "TestConnection": return Result(true);
                    case "FetchInfo":
                        return Xml(new LaInfo
                        {
                            FirmCode = _firmCode.ToString(), FirmName = (string)_firm.Attribute("Name"), VersionDateString = (string)_firm.Attribute("VersionDate"),
                            LogOnRequiredString = (string)_firm.Attribute("LoginRequired"), MinTimesheetVersionString = (string)_firm.Attribute("MinTimesheetVersion"),
                        });
                    case "FetchNewServerSetting":
                        return Xml(new LaNewServerSetting { IPAddress = "127.0.0.1", PortNumber = _port, MachineName = (string)_firm.Attribute("MachineId"), IsRunning = "1", Type = "Terminal" });
                    case "FetchPreferences": return _preferences.ToString();
                    case "FetchLockoutMode": return Result(Flag("LockOut"));
                    case "LogOn": return LogOn(Text(call, "username"), Text(call, "password"), Text(call, "machineName"));
                    case "LogOff":
                        foreach (int id in _connections.Where(c => c.Value.StartsWith(Int(call, "staffId") + "@")).Select(c => c.Key).ToList())
                            _connections.Remove(id);
                        return Result(true);
                    case "FetchSequenceNumbers":
                        return Xml(new LaSequenceNumbers
                        {
                            ProfileSequenceNumber = T("Profile").MaxSeq, TimeEntriesSequenceNumber = T("TimeEntry").MaxSeq, InvoiceTimeEntrySequenceNumber = T("TimeEntry").MaxInvSeq,
                            MatterSequenceNumber = T("Matter").MaxSeq, MatterFinancialsSequenceNumber = T("Matter").MaxFinSeq, StaffSequenceNumber = T("Staff").MaxSeq,
                            TaskSequenceNumber = T("Task").MaxSeq, ClientSequenceNumber = T("Client").MaxSeq, MatterTypeSequenceNumber = T("MatterType").MaxSeq,
                            MatterCategorySequenceNumber = T("MatterCategory").MaxSeq, SpecialFeeSequenceNumber = T("SpecialFee").MaxSeq,
                            ClientSpecialFeeSequenceNumber = T("ClientSpecialFee").MaxSeq, PaymentMethodSequenceNumber = T("PaymentMethod").MaxSeq,
                            OfficeLedgerSequenceNumber = T("OfficeLedger").MaxSeq, TrustAccountSequenceNumber = T("TrustAccount").MaxSeq, TrustLedgerSequenceNumber = T("TrustLedger").MaxSeq,
                            CostRecoveriesSeqNumber = T("CostRecovery").MaxSeq, CostRecoveriesInvSeqNumber = T("CostRecovery").MaxInvSeq,
                        });
                    case "FetchClientList": return Xml(new LaClientList { Version = 1, MaxSequenceNumber = T("Client").MaxSeq, List = T("Client").Changed(Int(call, "seq")) });
                    case "FetchStaffList": return Xml(new LaStaffList { Version = 1, MaxSequenceNumber = T("Staff").MaxSeq, List = T("Staff").Changed(Int(call, "seq")) });
                    case "FetchClientSpecialFees": return GenericList("ClientSpecialFee", call);
                    case "FetchSpecialFees": return GenericList("SpecialFee", call);
                    case "FetchMatterTypes": return GenericList("MatterType", call);
                    case "FetchMatterCategories": return GenericList("MatterCategory", call);
                    case "FetchProfiles": return GenericList("Profile", call);
                    case "FetchPaymentMethodList": return GenericList("PaymentMethod", call);
                    case "FetchOfficeLedgerList": return GenericList("OfficeLedger", call);
                    case "FetchTrustAccountList": return GenericList("TrustAccount", call);
                    case "FetchTrustLedgerList": return GenericList("TrustLedger", call);
                    case "FetchAutoTimeMappingList": return Xml(new LaAutoTimeMappingList { Version = 1, MaxSequenceNumber = T("AutoTime").MaxSeq, List = T("AutoTime").Changed(Int(call, "seq")) });
                    case "FetchMatterList": return MatterList(call);
                    case "FetchClientMultiple": return T("Client").Multiple(Ids(call)).ToString();
                    case "FetchClientSpecialFeesMultiple": return T("ClientSpecialFee").Multiple(Ids(call)).ToString();
                    case "FetchSpecialFeesMultiple": return T("SpecialFee").Multiple(Ids(call)).ToString();
                    case "FetchMatterMultiple": return T("Matter").Multiple(Ids(call)).ToString();
                    case "FetchMatterTypeMultiple": return T("MatterType").Multiple(Ids(call)).ToString();
                    case "FetchMatterCategoryMultiple": return T("MatterCategory").Multiple(Ids(call)).ToString();
                    case "FetchStaffMultiple": return T("Staff").Multiple(Ids(call)).ToString();
                    case "FetchTimeEntryMultiple": return T("TimeEntry").Multiple(Ids(call)).ToString();
                    case "FetchCostRecoveryMultiple": return T("CostRecovery").Multiple(Ids(call)).ToString();
                    case "FetchPaymentMethodMultiple": return T("PaymentMethod").Multiple(Ids(call)).ToString();
                    case "FetchOfficeLedgerMultiple": return T("OfficeLedger").Multiple(Ids(call)).ToString();
                    case "FetchTrustAccountMultiple": return T("TrustAccount").Multiple(Ids(call)).ToString();
                    case "FetchTrustLedgerMultiple": return T("TrustLedger").Multiple(Ids(call)).ToString();
                    case "FetchAutoTimeMappingMultiple": return T("AutoTime").Multiple(Ids(call)).ToString();
                    case "FetchMatter": return One("Matter", call);
                    case "FetchMatterType": return One("MatterType", call);
                    case "FetchMatterCategory": return One("MatterCategory", call);
                    case "FetchProfile": return One("Profile", call);
                    case "FetchTasks": return TaskList(T("Task").Rows.Select(r => r.Id));
                    case "FetchTimeEntryList":
                        return Xml(new LaTimeEntryList { Version = 1, MaxSequenceNumber = T("TimeEntry").MaxSeq, InvoiceMaxSequenceNumber = T("TimeEntry").MaxInvSeq, List = EntryList("TimeEntry", call) });
                    case "FetchCostRecoveryList":
                        return Xml(new LaCostRecoveryList { Version = 1, MaxSequenceNumber = T("CostRecovery").MaxSeq, InvoiceMaxSequenceNumber = T("CostRecovery").MaxInvSeq, List = EntryList("CostRecovery", call) });
                    case "FetchMatterTimeEntryList": return Xml(new LaMatterTimeEntryList { Version = 1, List = Newest("TimeEntry", call) });
                    case "FetchMatterCostRecoveryList": return Xml(new LaMatterCostRecoveryList { Version = 1, List = Newest("CostRecovery", call) });
                    case "SaveTimeEntryForBackup":
                    case "SaveCostRecoveryForBackup":
                        if (!_connections.ContainsKey(Int(call, "connectionId")))
                            throw new Refused("Connection", "The connection id is not logged on.");
                        return Xml(Save(method.StartsWith("SaveTime") ? "TimeEntry" : "CostRecovery", Object(call, method.StartsWith("SaveTime") ? "timeEntry" : "costRecovery")));
                    case "SaveTimeEntry": return Xml(Save("TimeEntry", Object(call, "timeEntry")));
                    case "SaveCostRecovery": return Xml(Save("CostRecovery", Object(call, "costRecovery")));
                    case "SaveAutoTimeMapping": return Result(Save("AutoTime", Object(call, "mapping")).CodeUnique);
                    default: throw new Refused("Unknown", "No method " + method);
                }
            }
        }

        private static Table T(string name)
        {
            return _tables[name];
        }

        private static string GenericList(string table, XElement call)
        {
            return Xml(new LaGenericList { Version = 1, MaxSequenceNumber = T(table).MaxSeq, List = T(table).Changed(Int(call, "seq")) });
        }

        private static string MatterList(XElement call)
        {
            int seq = Int(call, "seq"), finSeq = Int(call, "finSeq");
            Table matters = T("Matter");
            return Xml(new LaMatterList
            {
                Version = 1, MaxSequenceNumber = matters.MaxSeq, MaxFinancialsSequenceNumber = matters.MaxFinSeq,
                List = matters.Rows.Where(r => r.Seq > seq || r.FinSeq > finSeq).Select(r => r.Id).ToArray(),
            });
        }

        private static string One(string table, XElement call)
        {
            Row row = T(table).Find(Int(call, "id"));
            if (row == null)
                throw new Refused("NotFound", "No " + table + " " + Int(call, "id") + ".");
            return T(table).Render(row).ToString();
        }

        private static string TaskList(IEnumerable<int> ids)
        {
            Table tasks = T("Task");
            return new XElement("LAC_TimeSheet_TaskList", new XElement("TaskList_MaxUpdateSeqNum", tasks.MaxSeq), ids.Select(tasks.Find).Where(r => r != null).Select(tasks.Render)).ToString();
        }

        /// <summary>
        /// The staff member's entries changed after either sequence number, within limitDays of today when it is given.
        /// </summary>
        private static int[] EntryList(string name, XElement call)
        {
            Table table = T(name);
            int staffId = Int(call, "staffId"), seq = Int(call, "seq"), invSeq = Int(call, "invSeq"), limitDays = Int(call, "limitDays");
            return table.Rows.Where(r => table.Int(r, table.Staff) == staffId && (r.Seq > seq || r.InvSeq > invSeq)
                                         && (limitDays <= 0 || EntryDate(table, r) >= DateTime.Today.AddDays(-limitDays)))
                .Select(r => r.Id).ToArray();
        }

        private static DateTime EntryDate(Table table, Row row)
        {
            DateTime date;
            return DateTime.TryParseExact((string)row.Data.Element(table.Date), "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MaxValue;
        }

        /// <summary>
        /// The matter's newest entries that are not deleted, newest date first.
        /// </summary>
        private static int[] Newest(string name, XElement call)
        {
            Table table = T(name);
            int matterId = Int(call, "matterId");
            return table.Rows.Where(r => table.Int(r, table.Matter) == matterId && table.Int(r, table.Deleted) == 0)
                .OrderByDescending(r => EntryDate(table, r)).ThenByDescending(r => r.Id).Take(Int(call, "count")).Select(r => r.Id).ToArray();
        }

        /// <summary>
        /// Stores a record: an unknown one (id 0 and a new UUID) gets the next id; a known one is replaced unless the
        /// sender's sequence number is older than the stored one (ErrorCode 1, nothing stored). A stored record gets
        /// the next sequence number, and the firm's listeners are told to synchronise.
        /// </summary>
        private static FirmCodeUniquePair Save(string name, XElement record)
        {
            Table table = T(name);
            int id = (int?)record.Element(table.Id) ?? 0;
            string uuid = table.Uuid == null ? null : (string)record.Element(table.Uuid);
            Row row = id > 0 ? table.Find(id) : table.Rows.FirstOrDefault(r => !string.IsNullOrEmpty(uuid) && (string)r.Data.Element(table.Uuid) == uuid);

            FirmCodeUniquePair pair = new FirmCodeUniquePair { FirmCode = _firmCode, UuidString = uuid };
            if (id > 0 && row == null)
            {
                pair.ErrorCode = 2;
                return pair;
            }
            if (id > 0 && table.Seq != null && ((int?)record.Element(table.Seq) ?? 0) < row.Seq)
            {
                pair.ErrorCode = 1;
                pair.CodeUnique = row.Id;
                return pair;
            }
            if (row == null)
            {
                row = new Row { Id = table.Rows.Count == 0 ? 1 : table.Rows.Max(r => r.Id) + 1 };
                table.Rows.Add(row);
            }
            row.Seq = ++_nextSeq;
            row.InvSeq = row.InvSeq == 0 ? row.Seq : row.InvSeq;
            string history = row.Data == null || table.Uuid == null ? null : (string)row.Data.Element(table.Uuid.Replace("UUID", "RequestHistory"));
            row.Data = new XElement(record);
            Table.Set(row.Data, table.Id, row.Id);
            if (table.Uuid != null)
                RecordRequest(row, table.Uuid.Replace("UUID", string.Empty), history);

            pair.CodeUnique = row.Id;
            pair.LacSeqNumber = row.Seq;
            pair.TsSeqNumber = row.Seq;
            pair.InvStatusSeqNumber = row.InvSeq;
            Notify();
            return pair;
        }

        /// <summary>
        /// Completes the sender's request on the record as the accounting side does: its request UUID joins the
        /// record's request history (the RequestItems XML the client reads to recognise its own saves).
        /// </summary>
        private static void RecordRequest(Row row, string prefix, string history)
        {
            string request = (string)row.Data.Element(prefix + "RequestUUID");
            XElement items = string.IsNullOrEmpty(history) ? new XElement("RequestItems") : XElement.Parse(history);
            if (!string.IsNullOrEmpty(request))
            {
                items.SetAttributeValue("CurrentRequestId", request);
                items.Add(new XElement("RequestItem", new XElement("UUID", request), new XElement("Time", DateTime.UtcNow.ToString("o")),
                    new XElement("Status", "Completed"), new XElement("OrderNumber", items.Elements("RequestItem").Count() + 1), new XElement("AppSource", "Accounting"),
                    new XElement("TsSequenceNumber", row.Seq), new XElement("LacSequenceNumber", row.Seq)));
            }
            row.Data.SetElementValue(prefix + "RequestHistory", items.HasElements ? items.ToString(SaveOptions.DisableFormatting) : string.Empty);
        }

        /// <summary>
        /// The user is Staff_FullName with its Staff_Password. When the firm does not require a login, a logon with no
        /// password is the staff member whose Staff_ComputerName is the machine (the automatic logon). A new
        /// (staff, machine) pair takes one of the licence's users, and past the licence's count the logon is refused.
        /// </summary>
        private static string LogOn(string username, string password, string machineName)
        {
            Table staff = T("Staff");
            Row row;
            if (string.IsNullOrEmpty(password) && !Flag("LoginRequired"))
                row = staff.Rows.FirstOrDefault(r => string.Equals((string)r.Data.Element("Staff_ComputerName"), machineName, StringComparison.OrdinalIgnoreCase)
                                                     && staff.Int(r, "Staff_Deleted") == 0);
            else
            {
                row = staff.Rows.FirstOrDefault(r => string.Equals((string)r.Data.Element("Staff_FullName"), username, StringComparison.OrdinalIgnoreCase)
                                                     && staff.Int(r, "Staff_Deleted") == 0);
                if (row != null && (string)row.Data.Element("Staff_Password") != password)
                    row = null;
            }
            if (row == null)
                throw new Refused("Password", "Unknown username or password.");

            string key = row.Id + "@" + machineName;
            int connectionId = _connections.Where(c => c.Value == key).Select(c => c.Key).FirstOrDefault();
            if (connectionId == 0)
            {
                if (_connections.Count >= (int)_firm.Attribute("Licence"))
                    throw new Refused("Licence", "You have exceeded the maximum user limit for your license.");
                connectionId = ++_nextConnectionId;
                _connections[connectionId] = key;
            }
            return Xml(new LaLogOnResponse(XmlHelper.Deserialize<LaStaff>(staff.Render(row).ToString()), connectionId));
        }

        #endregion

        #region Online timesheet server (PTS)

        private static string Pts(string method, XElement call)
        {
            if (method == "TestConnection")
                return Result(true);
            Authentication auth = XmlHelper.Deserialize<Authentication>(Object(call, "auth").ToString());
            if (auth.FirmCode != _firmCode)
                throw new Refused("Firm", "This server does not hold firm " + auth.FirmCode + ".");
            if (method == "GetFirmPortability")
                return Result(Flag("Portable"));
            if (method == "GetFirmUsernamePassword")
                return Xml(new Authentication { FirmCode = _firmCode, UserName = (string)_preferences.Element("Pref_Support_Username"), Password = (string)_preferences.Element("Pref_Support_Password") });

            bool authenticated = auth.UserName == (string)_preferences.Element("Pref_Support_Username") && auth.Password == (string)_preferences.Element("Pref_Support_Password");
            if (method == "Authenticate")
                return Result(authenticated && Flag("Portable"));
            if (!authenticated)
                throw new Refused("Authentication", "The firm's server credentials are not valid.");
            if (!Flag("Portable"))
                throw new Refused("Portability", "The firm is not portable.");

            lock (_lock)
            {
                switch (method)
                {
                    case "LogOn": return LogOn(Text(call, "username") ?? auth.UserName, Text(call, "password") ?? auth.Password, Text(call, "machineName"));
                    case "FetchLockoutMode": return Result(Flag("LockOut"));
                    case "GetLacServerMachineId": return Result((string)_firm.Attribute("MachineId"));
                    case "FetchFirmDetails":
                        string resync = (string)_firm.Attribute("ResyncDate");
                        return Xml(new Firm
                        {
                            FirmCode = _firmCode, IsPortable = Flag("Portable"), UserName = auth.UserName, Password = auth.Password, LacMacAddress = (string)_firm.Attribute("MachineId"),
                            LacDatabaseGuid = (string)_firm.Attribute("DatabaseGuid"), IsLockOut = Flag("LockOut"), IsResynch = Flag("Resync"),
                            LastResyncDate = string.IsNullOrEmpty(resync) ? DateTime.MaxValue : DateTime.Parse(resync, CultureInfo.InvariantCulture),
                        });
                    case "GetLacServerSetting":
                        return Xml(new LaServerSetting
                        {
                            FirmCode = _firmCode, AllowFirmTimeMatters = (int)_preferences.Element("Pref_FirmTime_AllowMatter") > 0, DefaultUnitLength = (int)_preferences.Element("Pref_UnitLength"),
                            CurrentVersion = (string)_firm.Attribute("VersionDate"), AutoLogon = !Flag("LoginRequired"), TaskRequired = (int)_preferences.Element("TimeEntries_TaskCode_NotCompulsory") == 0,
                            WarnWithinAmount = (decimal)_preferences.Element("Estimates_WarnWithin_Amount"), WarnWithinPercent = (int)_preferences.Element("Estimates_WarnWithin_Percent"),
                            LacAddress = "http://127.0.0.1:" + _port + "/4DSOAP",
                        });
                    case "GetMaxSeqNumbers":
                        return Xml(new SequenceNumbers
                        {
                            TaskProfileSequenceNumber = T("Profile").MaxSeq, LaTimeEntrySequenceNumber = T("TimeEntry").MaxSeq, LaCostRecoverySequenceNumber = T("CostRecovery").MaxSeq,
                            MatterSequenceNumber = T("Matter").MaxSeq, MatterFinancialsSequenceNumber = T("Matter").MaxFinSeq, StaffSequenceNumber = T("Staff").MaxSeq,
                            TaskSequenceNumber = T("Task").MaxSeq, ClientSequenceNumber = T("Client").MaxSeq, MatterTypeSequenceNumber = T("MatterType").MaxSeq,
                            MatterCategorySequenceNumber = T("MatterCategory").MaxSeq, SpecialFeeSequenceNumber = T("SpecialFee").MaxSeq,
                            ClientSpecialFeeSequenceNumber = T("ClientSpecialFee").MaxSeq, PaymentMethodSequenceNumber = T("PaymentMethod").MaxSeq,
                            TsTimeEntrySequenceNumber = T("TimeEntry").MaxSeq, TsCostRecoverySequenceNumber = T("CostRecovery").MaxSeq,
                            TimeEntryInvStatusSeqNumber = T("TimeEntry").MaxInvSeq, CostRecoveryInvStatusSeqNumber = T("CostRecovery").MaxInvSeq,
                        });
                    case "GetClientList": return GenericList("Client", call);
                    case "GetClientSpecialFeeList": return GenericList("ClientSpecialFee", call);
                    case "GetMatterList": return GenericList("Matter", call);
                    case "GetMatterFinancialList": return MatterList(call);
                    case "GetMatterCategoryList": return GenericList("MatterCategory", call);
                    case "GetMatterTypeList": return GenericList("MatterType", call);
                    case "GetPaymentMethodList": return GenericList("PaymentMethod", call);
                    case "GetSpecialFeeScheduleList": return GenericList("SpecialFee", call);
                    case "GetStaffList": return GenericList("Staff", call);
                    case "GetTaskList": return GenericList("Task", call);
                    case "GetClients": return T("Client").Multiple(Ids(call)).ToString();
                    case "GetClientSpecialFees": return T("ClientSpecialFee").Multiple(Ids(call)).ToString();
                    case "GetCostRecoveries": return T("CostRecovery").Multiple(Ids(call)).ToString();
                    case "GetMatters": return T("Matter").Multiple(Ids(call)).ToString();
                    case "GetMatterCategories": return T("MatterCategory").Multiple(Ids(call)).ToString();
                    case "GetMatterTypes": return T("MatterType").Multiple(Ids(call)).ToString();
                    case "GetPaymentMethods": return T("PaymentMethod").Multiple(Ids(call)).ToString();
                    case "GetSpecialFeeSchedules": return T("SpecialFee").Multiple(Ids(call)).ToString();
                    case "GetStaffs": return T("Staff").Multiple(Ids(call)).ToString();
                    case "GetTimeEntries": return T("TimeEntry").Multiple(Ids(call)).ToString();
                    case "GetTasks": return TaskList(Ids(call));
                    case "GetTimeEntryList":
                        return Xml(new LaTimeEntryList { Version = 1, MaxSequenceNumber = T("TimeEntry").MaxSeq, InvoiceMaxSequenceNumber = T("TimeEntry").MaxInvSeq, List = EntryList("TimeEntry", call) });
                    case "GetCostRecoveriesList":
                        return Xml(new LaCostRecoveryList { Version = 1, MaxSequenceNumber = T("CostRecovery").MaxSeq, InvoiceMaxSequenceNumber = T("CostRecovery").MaxInvSeq, List = EntryList("CostRecovery", call) });
                    case "GetTimeEntryByUUID": return ByUuid("TimeEntry", Text(call, "uuid"));
                    case "GetCostRecoveryByUUID": return ByUuid("CostRecovery", Text(call, "uuid"));
                    case "GetLastMatterTimeEntries": return T("TimeEntry").Multiple(Newest("TimeEntry", call)).ToString();
                    case "GetLastMatterCostRecoveries": return T("CostRecovery").Multiple(Newest("CostRecovery", call)).ToString();
                    case "SaveTimeEntries": return SaveMultiple("TimeEntry", Object(call, "timeEntries"));
                    case "SaveCostRecoveries": return SaveMultiple("CostRecovery", Object(call, "costRecoveries"));
                    default: throw new Refused("Unknown", "No method " + method);
                }
            }
        }

        private static string ByUuid(string name, string uuid)
        {
            Table table = T(name);
            Row row = table.Rows.FirstOrDefault(r => (string)r.Data.Element(table.Uuid) == uuid);
            if (row == null)
                throw new Refused("NotFound", "No " + name + " " + uuid + ".");
            return table.Render(row).ToString();
        }

        private static string SaveMultiple(string name, XElement multi)
        {
            FirmCodeUniquePair[] pairs = multi.Elements(T(name).Element).Select(record => Save(name, record)).ToArray();
            return Xml(new ResponseMessage { ErrorCode = pairs.Any(p => p.ErrorCode != 0) ? 1 : 0, FirmCodeUniques = pairs });
        }

        #endregion

        #region Push to SynchroniseListener

        private static XElement Listener(string method, XElement call)
        {
            int firmCode = (int)call.Element("FirmCode");
            Guid guid = (Guid)call.Element("TimesheetGuid");
            lock (_listeners)
            {
                Registration registration;
                _listeners.TryGetValue(guid, out registration);
                if (registration != null && registration.LeaseEnd < DateTime.Now)
                {
                    _listeners.Remove(guid);
                    registration = null;
                }

                switch (method)
                {
                    case "Register":
                    case "Renew":
                        if (firmCode != _firmCode || !Flag("Portable"))
                            return ListenerAnswer(false, false);
                        if (registration == null)
                            _listeners[guid] = registration = new Registration { FirmCode = firmCode };
                        registration.LeaseEnd = DateTime.Now.AddSeconds(LeaseSeconds);
                        return ListenerAnswer(true, false);
                    case "Unregister":
                        _listeners.Remove(guid);
                        return ListenerAnswer(false, false);
                    case "Poll":
                        DateTime holdEnd = DateTime.Now.AddMilliseconds(PollHoldMs);
                        while (registration != null && !registration.Pending && DateTime.Now < holdEnd && _listeners.ContainsKey(guid))
                            Monitor.Wait(_listeners, Math.Max(1, (int)(holdEnd - DateTime.Now).TotalMilliseconds));
                        if (registration == null || !_listeners.ContainsKey(guid))
                            return ListenerAnswer(false, false);
                        bool pending = registration.Pending;
                        registration.Pending = false;
                        return ListenerAnswer(true, pending);
                    default: throw new Refused("Unknown", "No method " + method);
                }
            }
        }

        private static XElement ListenerAnswer(bool registered, bool synchroniseNow)
        {
            return new XElement("ListenerResponse", new XElement("Registered", registered), new XElement("LeaseSeconds", LeaseSeconds), new XElement("SynchroniseNow", synchroniseNow));
        }

        private static void Notify()
        {
            lock (_listeners)
            {
                foreach (Registration registration in _listeners.Values.Where(r => r.FirmCode == _firmCode))
                    registration.Pending = true;
                Monitor.PulseAll(_listeners);
            }
        }

        #endregion

        #region Error-log service

        private static string ErrorLog(string method, XElement call)
        {
            lock (_errors)
            {
                switch (method)
                {
                    case "LogTimesheetError":
                        XElement log = Object(call, "errorLog");
                        if ((string)log.Element("SecurityCode") != (string)_firm.Attribute("ErrorLogSecurityCode"))
                            throw new Refused("SecurityCode", "The security code is not valid.");
                        _errors.Add(log);
                        return Result("ERR-" + _errors.Count);
                    case "ListErrors":
                        return new XElement("Errors", _errors).ToString();
                    default: throw new Refused("Unknown", "No method " + method);
                }
            }
        }

        #endregion
    }
}

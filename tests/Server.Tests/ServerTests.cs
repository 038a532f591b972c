/*
 * Integration tests that drive the one object model singleton, started by the shared ServerSession
 * fixture, against the server replacement. They cover log-on and licences, synchronisation both
 * ways, the change listener, the move to the online server, lockout, the integrity question,
 * recent activity, the legacy database upgrade and the audit trail. xUnit builds the class anew
 * for each test, so the constructor's wait runs before every one and gives it a client connected
 * to the accounting server. The tests that redirect the server or clear IsMainFormShown put them
 * back in finally blocks. Dialogs are answered through Answer, which must be armed before the
 * blocking call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.DataObjects.Server;
using Leap.Timesheet.Synchronisation.Receiver;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;
using Task = Leap.Timesheet.ObjectModel.Task;

namespace Leap.Timesheet.Tests
{
    [Collection("Application")]
    public class ServerTests
    {
        private readonly ServerSession _session;

        public ServerTests(ServerSession session)
        {
            _session = session;
            // Waits up to WaitFor's default 30 seconds, so a test that left the client offline or
            // on the online server hands the next one a client back on the accounting server with
            // a connection id.
            ServerSession.WaitFor(() => App.Instance.ServerDetector.ServerStatus == ServerStatus.LAC && App.Instance.LogOnManager.ConnectionId > 0, "the connection to the accounting server");
        }

        /// <summary>
        /// Shorthand for the singleton; it hides System.Windows.Forms.Application inside this
        /// class, which is why Answer names the Windows Forms class in full.
        /// </summary>
        private static App Application
        {
            get { return App.Instance; }
        }

        /// <summary>
        /// Adds and saves a local half-hour entry (1800 seconds) for the matter with the given
        /// server id and the task with server id 2, with StartOnNew turned off before AddTimeEntry.
        /// Callers watch the returned entry's ExternalId, which stays 0 until the server has taken
        /// the entry.
        /// </summary>
        private static TimeEntry SaveNewEntry(string description, int matterId)
        {
            Application.UserSettings.StartOnNew = false;
            var entry = (TimeEntry)Application.AddTimeEntry(AddRowMethod.Default);
            entry.Matter = Application.Matters.GetByExternalId(matterId);
            entry.Task = Application.Tasks.GetByExternalId(2);
            entry.Description = description;
            entry.SetElapseTime(1800);
            entry.Save(false);
            return entry;
        }

        private static LaTimeEntry OnServer(int id)
        {
            // Single throws unless the server returns exactly one entry for the id.
            return Application.LaDataProvider.FetchTimeEntryMultiple(new[] { id }).TimeEntries.Single();
        }

        /// <summary>
        /// Answers the next message box the calling thread opens, from a timer that ticks inside its message loop.
        /// </summary>
        private static void Answer(string button)
        {
            // The timer belongs to the calling thread, so it ticks only while that thread pumps
            // messages, as it does inside the modal loop of the dialog the next call opens; that
            // call blocks until the button is clicked.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Until a visible modal form is open, each tick returns and the timer keeps
                // polling every 100 ms.
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                // Disposing before the click stops further ticks, so one call answers one dialog.
                timer.Dispose();
                // Mnemonic ampersands are stripped, so "&Yes" matches "Yes"; Single throws if no
                // button, or several, has that text.
                form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text.Replace("&", string.Empty) == button).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void StaffAreLoggedOnByComputerNameAndTheServerChecksPasswords()
        {
            // No log-in panel appears because the session's firm needs no log-in and its first
            // staff record carries this machine's name.
            Assert.Equal(0, _session.StartupUI.LogInPanelsShown);
            Assert.Equal("alice", Application.ActiveUser.Username);

            // A wrong password gives null and leaves the reason in ErrorMessage.
            Assert.Null(Application.LaDataProvider.LogOn("bruno", "alice-pass", "desk-2"));
            Assert.Equal("Unknown username or password.", Application.LaDataProvider.ErrorMessage);

            LaLogOnResponse response = Application.LaDataProvider.LogOn("bruno", "bruno-pass", "desk-2");
            // Logged off before the asserts, so bruno's seat is freed even when one of them fails.
            Application.LaDataProvider.LogOff(response.LaStaff.Id);
            Assert.True(response.ConnectionId > 0);
            Assert.Equal("BB", response.LaStaff.Initials);
        }

        [Fact]
        public void ALogOnPastTheLicenceCountThrowsLicenseException()
        {
            // Together with the session's own connection for alice, this takes the seats the test
            // expects the server to allow, so chen's log-on is past the count.
            LaLogOnResponse second = Application.LaDataProvider.LogOn("bruno", "bruno-pass", "desk-2");
            try
            {
                Assert.Throws<LicenseException>(() => Application.LaDataProvider.LogOn("chen", "chen-pass", "desk-3"));
                Assert.Contains("maximum user limit", Application.LaDataProvider.ErrorMessage);
            }
            finally
            {
                // Frees bruno's seat so that later log-ons are not refused.
                Application.LaDataProvider.LogOff(second.LaStaff.Id);
            }
        }

        [Fact]
        public void ASynchronisationDownloadsTheFirmAndUploadsAnEntrySavedLocally()
        {
            // The session already awaited the first synchronisation; the lists are sorted, so the
            // order in which rows arrive does not matter.
            Assert.Equal(new[] { "2026-0001", "2026-0002", "2026-0003" }, Application.DataProvider.Fetch<Matter>().Select(m => m.FileNumber).OrderBy(f => f));
            Assert.Equal(new[] { "ATT", "DRAFT", "PHOTO" }, Application.DataProvider.Fetch<Task>().Select(t => t.Code).OrderBy(c => c));
            Assert.Equal(new[] { "alice", "bruno", "chen" }, Application.DataProvider.Fetch<Staff>().Select(s => s.Username).OrderBy(u => u));

            TimeEntry entry = SaveNewEntry("Drafted settlement terms", 3);
            Application.Synchronize();
            // ExternalId turns positive once the server has taken the entry.
            ServerSession.WaitFor(() => entry.ExternalId > 0, "the entry to reach the server");

            LaTimeEntry held = OnServer(entry.ExternalId);
            Assert.Equal("Drafted settlement terms", held.Description);
            Assert.Equal(entry.UUIDString, held.UUID);
        }

        [Fact]
        public void AServerReplyHeldForTheEditedRowIsStoredLocallyWhenApplied()
        {
            TimeEntry entry = SaveNewEntry("Reviewed the lease", 2);
            Application.Synchronize();
            // The upload gives the entry its id; the download that follows hands its keys back.
            ServerSession.WaitFor(() => entry.ExternalId > 0 && entry.IsDirty, "the entry's keys from the server");

            // The server has since moved the entry's invoice status on.
            LaTimeEntry reply = OnServer(entry.ExternalId);
            // The reply must differ from what is stored: if the server reports 1, the buffered
            // reply carries 6, and the local record read back through BusinessLogic must then hold
            // 6.
            reply.InvStatusSeqNumber += 5;
            entry.SaveTempEntry(reply);
            // True means the buffered reply was applied; the entry is then no longer dirty.
            Assert.True(entry.UpdateEntryFromBuffer());
            Assert.Equal(reply.InvStatusSeqNumber, BusinessLogic.GetTimeEntry(entry.UUID).InvoiceStatusSeqNumber);
            Assert.False(entry.IsDirty);
        }

        [Fact]
        public void ASaveOnTheServerByAnotherClientMakesTheListenerSynchronise()
        {
            // A separate listener for the session's firm, started with a fresh id; Start returning
            // false fails the test.
            var listener = new SynchroniseListener(Application.ServerSettings.FirmCodeInt);
            var raised = new ManualResetEventSlim();
            listener.SynchroniseNowEvent += (s, e) => raised.Set();
            Assert.True(listener.Start(Guid.NewGuid()));
            try
            {
                // A second provider saves an entry as another client would, using the session's
                // authentication.
                var otherClient = new Leap.Timesheet.Providers.LtsDataProvider();
                var entry = new LaTimeEntry { UUID = Guid.NewGuid().ToString(), StaffBilledById = 2, StaffEnteredById = 2, MatterId = 2, TaskId = 1, Description = "Call with debtor", DateStart = DateTime.Today.ToString("yyyy/MM/dd") };
                ResponseMessage answer = otherClient.SaveTimeEntries(Application.Authentication, new LaTimeEntryMultiple { TimeEntries = new[] { entry } });

                // A positive CodeUnique shows the server stored the entry; the listener then has
                // 30 seconds to raise its event.
                Assert.True(answer.FirmCodeUniques.Single().CodeUnique > 0);
                Assert.True(raised.Wait(TimeSpan.FromSeconds(30)), "SynchroniseNowEvent was not raised");
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void WithTheAccountingServerDownTheClientWorksOnTheOnlineServerAndReturns()
        {
            string address = Application.ServerSettings.Address;
            // Binding port 0 lets the system choose a free loopback port; once the probe stops,
            // nothing listens there, so the accounting server address becomes unreachable.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Application.ServerSettings.Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/4DSOAP";
            probe.Stop();
            try
            {
                ServerSession.WaitFor(() => Application.ServerDetector.ServerStatus == ServerStatus.PTS && Application.LogOnManager.LtsConnectionId > 0, "the move to the online server", 60);
                TimeEntry entry = SaveNewEntry("Drafted while the accounting server was down", 3);
                // No Synchronize is called here; the entry is expected to reach the online server
                // unprompted.
                ServerSession.WaitFor(() => entry.ExternalId > 0, "the entry to reach the online server");
                Assert.Equal(entry.Description, Application.LtsDataProvider.GetTimeEntryByUUID(Application.Authentication, entry.UUIDString).Description);
            }
            finally
            {
                // Restored even if an assert fails; the wait for the return to LAC follows the
                // finally block, so it runs only when the body passed.
                Application.ServerSettings.Address = address;
            }
            ServerSession.WaitFor(() => Application.ServerDetector.ServerStatus == ServerStatus.LAC && Application.LogOnManager.ConnectionId > 0, "the return to the accounting server", 60);
        }

        [Fact]
        public void ALockoutFlagOnTheServerKeepsTheClientFromSynchronising()
        {
            // A second server replacement whose firm is locked out; StartServer returns its port.
            int port = _session.Environment.StartServer(seed => seed.Element("Firm").SetAttributeValue("LockOut", "1"));
            int ownPort = Application.NewServerSettings.PortNumber;
            var statuses = new List<string>();
            // The list is read and written under the same lock.
            EventHandler<DataEventArgs<string>> onStatus = (s, e) => { lock (statuses) statuses.Add(e.Data); };
            Application.StatusChanged += onStatus;
            // Nothing synchronises while this flag is clear, so only the explicit Synchronise
            // below talks to the locked-out server.
            Application.IsMainFormShown = false;
            Application.NewServerSettings.PortNumber = port;
            try
            {
                TimeEntry entry = SaveNewEntry("Entry kept while locked out", 3);
                new LacSynchroniser(Application, Application.Worksheets.ActiveWorksheet).Synchronise();

                // ExternalId 0 shows the entry was not uploaded.
                Assert.Equal(0, entry.ExternalId);
                lock (statuses)
                    Assert.Contains("LAC is in Logout mode", statuses);
            }
            finally
            {
                Application.NewServerSettings.PortNumber = ownPort;
                Application.StatusChanged -= onStatus;
                Application.IsMainFormShown = true;
            }
        }

        [Fact]
        public void AnswerYesToTheIntegrityQuestionEmptiesAndReloadsTheLocalData()
        {
            Application.IsMainFormShown = false;
            try
            {
                // With the client's sync number at 100000, UpdateLocalDataFileForLAC asks the
                // integrity question.
                Application.ServerSettings.SyncNumbers.ClientSyncNumber = 100000;
                // Armed before the call, because UpdateLocalDataFileForLAC blocks on the
                // question's dialog.
                Answer("Yes");
                Assert.True(Application.LogOnManager.UpdateLocalDataFileForLAC());
                Assert.Empty(Application.DataProvider.Fetch<Matter>());

                // Yes emptied the local data; this synchronisation must bring the three matters
                // back and leave lockout mode off.
                new LacSynchroniser(Application, Application.Worksheets.ActiveWorksheet).Synchronise();
                Assert.Equal(3, Application.DataProvider.Fetch<Matter>().Count);
                Assert.False(Application.TimesheetClientLockOutMode);
            }
            finally
            {
                Application.IsMainFormShown = true;
            }
        }

        [Fact]
        public void AnswerNoToTheIntegrityQuestionPutsTheClientInLockoutMode()
        {
            SyncNumbers numbers = Application.ServerSettings.SyncNumbers;
            // Kept so the finally block can restore it.
            int clientSyncNumber = numbers.ClientSyncNumber;
            Application.IsMainFormShown = false;
            try
            {
                numbers.ClientSyncNumber = 100000;
                Answer("No");
                // No gives false, sets lockout mode, takes the client offline and keeps the three
                // local matters.
                Assert.False(Application.LogOnManager.UpdateLocalDataFileForLAC());
                Assert.True(Application.TimesheetClientLockOutMode);
                ServerSession.WaitFor(() => Application.ServerDetector.ServerStatus == ServerStatus.OFFLINE, "the client to go offline");
                Assert.Equal(3, Application.DataProvider.Fetch<Matter>().Count);
            }
            finally
            {
                numbers.ClientSyncNumber = clientSyncNumber;
                // Lockout mode is cleared by hand; the next test's constructor then waits for the
                // accounting server connection.
                Application.TimesheetClientLockOutMode = false;
                Application.IsMainFormShown = true;
            }
        }

        [Fact]
        public void RecentActivityListsTheMattersNewestEntriesFromTheServer()
        {
            // Only the time entry rows are compared, in the order the list returns them.
            List<RecentActivity> recent = new LacSynchroniser(Application, Application.Worksheets.ActiveWorksheet).FetchRecentTimeEntries(1);

            Assert.Equal(new[] { "Draft requisitions on title", "Review contract for sale", "Initial conference with client" },
                         recent.Where(r => r.Type == RecentActivityType.TimeEntry).Select(r => r.Description));
        }

        [Fact]
        public void TheLegacyDatabaseIsUpgradedAfterItsUnsynchronisedEntryReachedTheServer()
        {
            // ServerSession wrote this entry in the legacy layout with local staff 7, matter 4 and
            // task 5, whose server ids are 1, 2 and 1; the server must hold those server ids.
            LaTimeEntry held = Application.LtsDataProvider.GetTimeEntryByUUID(Application.Authentication, ServerSession.LegacyEntryUuid);
            Assert.Equal(ServerSession.LegacyEntryDescription, held.Description);
            Assert.Equal(new[] { 1, 2, 1 }, new[] { held.StaffBilledById, held.MatterId, held.TaskId });

            TimeEntry local = Application.TimeEntries.GetTimeEntryByUUID(ServerSession.LegacyEntryUuid);
            // The local row in the upgraded database must carry the server's id.
            Assert.Equal(held.Id, local.ExternalId);
        }

        [Fact]
        public void WithTheAuditTrailOnASaveToTheServerIsWrittenToTheDaysLog()
        {
            TimeEntry entry = SaveNewEntry("Audited attendance", 3);
            ServerSession.WaitFor(() => entry.ExternalId > 0, "the entry to reach the server");

            // Named by today's date as yyyyMMdd and the active user's initials, AA for alice, as
            // in yyyyMMdd-AA-AuditTrail.log.
            string log = Path.Combine(GeneralUtilities.ApplicationDataDirectory, string.Format("{0:yyyyMMdd}-AA-AuditTrail.log", DateTime.Today));
            ServerSession.WaitFor(() => ReadShared(log).Contains("Time Entry saved to LAC. Id = " + entry.ExternalId), "the audit line");
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file open while another handle still has it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}

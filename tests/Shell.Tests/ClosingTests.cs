using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell;
using Mono.Data.Sqlite;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// Closing ends the process, so it runs in a process of its own: this test assembly started as
    /// a program (Driver.Main), sharing the server replacement of the test process.
    /// </summary>
    [Collection("Application")]
    public class ClosingTests
    {
        private readonly ShellSession _session;

        public ClosingTests(ShellSession session)
        {
            _session = session;
        }

        [Fact]
        public void ClosingTheWindowSavesTheEditedEntryAndLogsOff()
        {
            Assert.Equal("Closing note", RunProgram("closing", "\"Closing note\""));

            // The licence allows two users at once and the test process holds one seat: a third
            // user gets in only if the closed program gave its seat back.
            LaLogOnResponse third = App.Instance.LaDataProvider.LogOn("chen", "chen-pass", Environment.MachineName);
            Assert.NotNull(third);
            App.Instance.LaDataProvider.LogOff(3);
        }

        [Fact]
        public void AGateMetDuringASynchronisationClosesAndEndsTheProgram()
        {
            int port = _session.Environment.StartServer(seed => seed.Element("Firm").SetAttributeValue("MinTimesheetVersion", "11.0.0"));
            Assert.Equal("Gate note", RunProgram("gate", "\"Gate note\" " + port));
        }

        [Fact]
        public void AFailedStartIsReportedAndEndsTheProgram()
        {
            string local = Path.Combine(_session.Environment.Root, "broken", "Timesheet");
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, Path.GetFileName(Client.Data.DOHelper.DatabasePath)), "not a database\n");
            EndsByItself("broken", "/broken");
        }

        [Fact]
        public void ALegacyEntryTheServerRefusesStaysInTheLocalDatabase()
        {
            const string uuid = "7e57a1e0-0019-4000-8000-000000000019";
            string local = Path.Combine(_session.Environment.Root, "legacy", "Timesheet");
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, Path.GetFileName(App.Instance.ServerSettingsPath)), "<ServerSettings><LastTuneUpVersion>2.0.50</LastTuneUpVersion></ServerSettings>");
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(local, Path.GetFileName(Client.Data.DOHelper.DatabasePath)) + ";Version=3"))
            {
                connection.Open();
                // An older client's settings and 26-column time entry table, holding an entry that never reached the
                // server; the upgrade's logon by computer user and no password is refused, so the entry is not accepted.
                new SqliteCommand(TestEnvironment.LegacyTimeEntryTable, connection).ExecuteNonQuery();
                new SqliteCommand("INSERT INTO TimeEntry VALUES (1, 0, 2, 2, 1, 1, 0, 'Unsent legacy note', '', '" + DateTime.Today.ToString("yyyy-MM-dd") +
                    " 00:00:00', '09:00:00', 1800, 6, 250, 125, 0, 1, 0, 0, 0, 2, 1, '" + uuid + "', 0, 0, 0)", connection).ExecuteNonQuery();
            }
            EndsByItself("legacy", "/legacy");
            Assert.Equal("Unsent legacy note", Description("legacy", uuid));
        }

        /// <summary>
        /// Runs the Driver program as bruno, waits for it to end by itself with exit code 0 and
        /// answers the description stored locally for the entry it edited.
        /// </summary>
        private string RunProgram(string folder, string arguments)
        {
            return Description(folder, EndsByItself(folder, arguments));
        }

        private string Description(string folder, string uuid)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(_session.Environment.Root, folder, "Timesheet", Path.GetFileName(Client.Data.DOHelper.DatabasePath)) + ";Version=3"))
            {
                connection.Open();
                var command = new SqliteCommand("SELECT Description FROM TimeEntry WHERE lower(Uuid) = lower(@uuid)", connection);
                command.Parameters.AddWithValue("@uuid", uuid);
                return (string)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs the Driver program, waits for it to end by itself with exit code 0 and answers the
        /// first line it printed.
        /// </summary>
        private string EndsByItself(string folder, string arguments)
        {
            string config = Path.Combine(_session.Environment.Root, folder);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shell.Tests.exe") + "\" bruno bruno-pass " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            start.EnvironmentVariables["TMPDIR"] = _session.Environment.TempDir;
            using (Process program = Process.Start(start))
            {
                bool ended = program.WaitForExit(90000);
                if (!ended)
                    program.Kill();
                Assert.True(ended, "the program ends");
                Assert.Equal(0, program.ExitCode);
                return program.StandardOutput.ReadLine();
            }
        }
    }

    /// <summary>
    /// The closing tests' program: starts the client as Program does, logs on through the startup
    /// form as the given staff member, edits a new entry without leaving it, prints its id and
    /// closes the main window, or, given a port, synchronises with the accounting server there.
    /// Given /broken, it answers the start-up's failure over a local database that is none; given
    /// /legacy, it ends once the start-up has warned of an upgrade that could not send every entry.
    /// </summary>
    public static class Driver
    {
        public static int Main(string[] args)
        {
            var ui = new Thread(() => Program.Run(new string[0])) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (args[2] == "/broken" || args[2] == "/legacy")
            {
                StartupForm startup = null;
                Ui.Until(() => (startup = Program.StartupWindow) != null && startup.IsHandleCreated && ShellSession.On(startup, () => startup.PanelName) == "message", "the message panel", 60);
                startup.Invoke((Action)(() => Ui.Find<System.Windows.Forms.Button>(startup, "okButton").PerformClick()));
                if (args[2] == "/legacy")
                    Environment.Exit(0);
                System.Windows.Forms.Form report = null;
                Ui.Until(() => (report = Ui.OpenForms().FirstOrDefault(f => f.Text == "Error Report")) != null, "the error report");
                report.Invoke((Action)(() => Ui.Find<System.Windows.Forms.Button>(report, "cancelButton").PerformClick()));
                Thread.Sleep(120000);
                return 1;
            }
            ShellSession.LogOn(args[0], args[1]);
            TimeEntry entry = ShellTests.NewEntry();
            Ui.Type(Ui.Main.TimeGrid, entry, "Description", args[2]);
            Console.WriteLine(entry.UUIDString);
            Console.Out.Flush();
            if (args.Length > 3)
            {
                // The accounting server at this port asks for a newer client: its gate quits from the synchroniser's thread.
                App.Instance.NewServerSettings.PortNumber = int.Parse(args[3]);
                App.Instance.ServerSettings.Address = App.Instance.NewServerSettings.Address;
                Ui.Click(Ui.MenuItem("Tools", "Synchronise"));
                Ui.Answer("Installation Error", "OK", 60);
            }
            else
                Ui.Do(() => Ui.Main.Close());
            Thread.Sleep(120000);
            return 1;
        }
    }
}

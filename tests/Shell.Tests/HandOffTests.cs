using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Leap.SvcLib.Timesheet;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// Jobs that end in another program: the accounting program, the browser, and a
    /// program that asks the hosted service for a new slip.
    /// </summary>
    [Collection("Application")]
    public class HandOffTests
    {
        private static App App
        {
            get { return App.Instance; }
        }

        /// <summary>
        /// The name the client looks for the accounting program by, as src/Application.cs gives it.
        /// </summary>
        private static string AccountingProgramName()
        {
            string code = File.ReadAllText(Path.Combine(TestEnvironment.RepoDir, "src", "Application.cs"));
            // Takes the first FindProcessByPartialName("...") argument that ends in "Accounting";
            // First throws if the source holds none.
            return Regex.Matches(code, "FindProcessByPartialName\\(\"([^\"]+)\"\\)").Cast<Match>()
                .Select(m => m.Groups[1].Value).First(name => name.EndsWith("Accounting"));
        }

        private static ToolStripItem AccountingButton()
        {
            // Single throws unless exactly one tool bar item is tagged as the accounting button.
            return Ui.Get(() => Ui.Main.ToolBarStrip.Items.Cast<ToolStripItem>().Single(i => i.Tag is LeapAccountingButton));
        }

        [Fact]
        public void AccountingButtonHandsTheMatterToTheRunningProgramOrAsksToStartIt()
        {
            string request = Path.Combine(Path.GetTempPath(), "AccDoc", "DocToAcc.xml");
            // Deleted first, so that finding it after the click would mean a request was written
            // while no accounting program was running.
            File.Delete(request);
            TimeEntry entry = ShellTests.NewEntry();
            Ui.Type(Ui.Main.TimeGrid, entry, "MatterNumber", "2026-0001");

            Ui.Click(AccountingButton());
            string title = null;
            Ui.Until(() => (title = Ui.OpenForms().Select(f => f.Text).FirstOrDefault(t => t.StartsWith("Communication Error"))) != null, "the warning");
            Assert.Contains("Please start", Ui.Answer(title, "OK"));
            // Gives a late write time to appear before the file is checked.
            System.Threading.Thread.Sleep(1000);
            Assert.False(File.Exists(request));

            var output = new StringBuilder();
            var start = new ProcessStartInfo("sh", "\"" + Path.Combine(TestEnvironment.RepoDir, "stubs", "Desktop", "desktop-program.sh") + "\" \"" + AccountingProgramName() + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
            using (Process program = Process.Start(start))
            {
                // Output lines arrive on another thread, so the buffer is only touched under its
                // lock, as Shown does.
                program.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                program.BeginOutputReadLine();
                try
                {
                    Ui.Until(() => Shown(output).Contains("watching"), "the accounting stand-in");
                    Ui.Click(AccountingButton());
                    Ui.Until(() => Shown(output).Contains("=== end"), "the request");
                    // The request must carry the unique code the seed gives matter 2026-0001 and
                    // the action that opens a time entry.
                    Assert.Contains("<LAC_Code_Unique>1</LAC_Code_Unique>", Shown(output));
                    Assert.Contains("<Action_Type>Open_TA</Action_Type>", Shown(output));

                    // Cleared so that the next wait for "=== end" cannot be met by the first
                    // request's output.
                    lock (output) output.Clear();
                    Ui.Click(Ui.Get(() => Ui.Main.ViewStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Cost Recoveries")));
                    // The cost recovery view counts as shown once its grid is visible and the
                    // Start/Stop Timer tool item is gone.
                    Ui.WaitFor(() => Ui.Main.CostGrid.Visible && Ui.ToolItem("Start/Stop Timer") == null, "the cost recovery view");
                    Ui.Click(Ui.ToolItem("New"));
                    CostRecovery costRecovery = null;
                    // A row whose matter Id is 0 has no matter yet, so it is the newly created
                    // one.
                    Ui.WaitFor(() => (costRecovery = Ui.ActiveRow(Ui.Main.CostGrid) as CostRecovery) != null && costRecovery.Matter.Id == 0, "a new cost recovery");
                    Ui.Type(Ui.Main.CostGrid, costRecovery, "MatterNumber", "2026-0002");
                    Ui.Click(AccountingButton());
                    Ui.Until(() => Shown(output).Contains("=== end"), "the cost recovery request");
                    Assert.Contains("<LAC_Code_Unique>2</LAC_Code_Unique>", Shown(output));
                    Assert.Contains("<Action_Type>Open_CR</Action_Type>", Shown(output));
                }
                finally
                {
                    program.Kill();
                    Ui.Click(Ui.Get(() => Ui.Main.ViewStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Time Entries")));
                    Ui.WaitFor(() => Ui.Main.TimeGrid.Visible && Ui.ToolItem("Start/Stop Timer") != null, "the time entry view");
                }
            }
        }

        private static string Shown(StringBuilder output)
        {
            lock (output)
                return output.ToString();
        }

        [Fact]
        public void WikiHelpHandsTheBrowserALinkCarryingTheFirmsSupportLogon()
        {
            string log = Path.Combine(Path.GetTempPath(), "browser-links.txt");
            File.Delete(log);
            Environment.SetEnvironmentVariable("BROWSER", Path.Combine(TestEnvironment.RepoDir, "stubs", "Browser", "record-link.sh"));
            Environment.SetEnvironmentVariable("BROWSER_LOG", log);
            Ui.Click(Ui.MenuItem(string.Empty, "Wiki Help..."));
            Ui.Until(() => File.Exists(log) && File.ReadAllText(log).Length > 0, "the browser");

            string link = File.ReadAllLines(log).Last();
            const string wiki = "https://www.vendor.example/wiki.aspx?access=";
            Assert.StartsWith(wiki, link);
            // The text after the wiki prefix is base64 of ASCII XML that deserialises to the
            // support logon.
            string access = Encoding.ASCII.GetString(Convert.FromBase64String(link.Substring(wiki.Length)));
            LeapWikiAuthentication logon = XmlHelper.Deserialize<LeapWikiAuthentication>(access);
            Assert.Equal("support", logon.UserName);
            Assert.Equal("support-pass", logon.Password);
        }

        [Fact]
        public void PerformActionSentToTheHostedServiceAddsARowOnThatMatter()
        {
            // Rows are recorded first so that the added row can be told apart from those already
            // there.
            var before = Ui.Get(() => Ui.Main.TimeGrid.ModelRows.ToList());
            var client = new TimesheetServiceClient("BasicHttpBinding_ITimesheetService");
            client.PerformAction("<Timesheet><PerformAction><Matter>2026-0003</Matter><RecordType>TimeEntry</RecordType></PerformAction></Timesheet>");
            client.Close();
            // The service answers on this machine alone: not on its address on the network.
            IPAddress outside = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            // Only checked when the machine has a non-loopback IPv4 address; connecting there on
            // the service's port must fail.
            if (outside != null)
                Assert.Throws<SocketException>(() => { using (var probe = new TcpClient()) probe.Connect(outside, client.Endpoint.Address.Uri.Port); });
            Ui.WaitFor(() => Ui.Main.TimeGrid.ModelRows.OfType<TimeEntry>().Any(e => !before.Contains(e) && e.Matter.FileNumber == "2026-0003"), "the new row");
            // Single also asserts that the action added exactly one row.
            TimeEntry added = Ui.Get(() => Ui.Main.TimeGrid.ModelRows.OfType<TimeEntry>().Single(e => !before.Contains(e)));
            Assert.Same(App.Worksheets.ActiveWorksheet, added.Owner);
            // A timer the new entry started is stopped so that it does not run on into later
            // tests.
            if (added.TimerState == TimeEntryTimerState.Active)
            {
                Ui.Click(Ui.ToolItem("Start/Stop Timer"));
                Ui.WaitFor(() => added.TimerState != TimeEntryTimerState.Active, "the timer to stop");
            }
        }
    }
}

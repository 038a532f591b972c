using System;
using System.IO;
using System.Linq;
using System.Data.SqlServerCe;
using System.Threading;
using System.Xml.Linq;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
    [CollectionDefinition("Application")]
    public class ApplicationCollection : ICollectionFixture<ServerSession>
    {
    }

    /// <summary>
    /// The object model started once for the test process against the server replacement, as the program starts
    /// it: on a machine with a local database of the legacy layout (one entry not yet on the server), for a firm
    /// that logs its staff on by computer name, then the main form's flags set and the first synchronisation awaited.
    /// </summary>
    public sealed class ServerSession : IDisposable
    {
        public const string LegacyEntryUuid = "7e57a1e0-0026-4000-8000-000000000026";
        public const string LegacyEntryDescription = "Legacy letter to debtor";

        public readonly TestEnvironment Environment = TestEnvironment.Start("server", seed =>
        {
            seed.Element("Firm").SetAttributeValue("LoginRequired", "0");
            seed.Element("Records").Elements("LAC_TimeSheet_StaffDetails").First().SetElementValue("Staff_ComputerName", System.Environment.MachineName);
        });

        public readonly ScriptedStartupUI StartupUI = new ScriptedStartupUI();

        public ServerSession()
        {
            App app = App.Instance;
            WriteLegacyInstall(app.DataProvider.DatabasePath);
            app.StartupUI = StartupUI;
            app.Start();
            app.StartUpCompleted = true;
            app.IsMainFormShown = true;
            WaitFor(() => app.FirstSynchronisationCompleted, "the first synchronisation", 120);
        }

        /// <summary>
        /// What an older version of the client leaves behind: its settings (an old tune-up version) and a local
        /// database of the 26-column time entry layout holding an entry that never reached the server.
        /// </summary>
        private static void WriteLegacyInstall(string databasePath)
        {
            File.WriteAllText(App.Instance.ServerSettingsPath, XmlHelper.Serialize(new ServerSettings { LastTuneUpVersion = "2.0.50" }));
            using (var connection = new SqlCeConnection("Data Source=" + databasePath))
            {
                connection.Open();
                string[] commands =
                {
                    "CREATE TABLE Staff (Id INTEGER PRIMARY KEY, ExternalId INT, FirstName NVARCHAR(255), LastName NVARCHAR(255), MiddleName NVARCHAR(255), " +
                    "UserName NVARCHAR(255), Password NVARCHAR(255), Initials NVARCHAR(50), BillRate1 NUMERIC, BillRate2 NUMERIC, BillRate3 NUMERIC, " +
                    "BillRate4 NUMERIC, BillRate5 NUMERIC, BillRate6 NUMERIC, DefaultBillRate INT, MachineName NVARCHAR(255), " +
                    "BudgetDailyBillHours FLOAT, BudgetDailyNonBillHours FLOAT, BudgetDailyRate NUMERIC)",
                    "CREATE TABLE Matter (Id INTEGER PRIMARY KEY, ExternalId INT, FileNumber NVARCHAR(255))",
                    "CREATE TABLE Task (Id INTEGER PRIMARY KEY, ExternalId INT, Code NVARCHAR(50))",
                    TestEnvironment.LegacyTimeEntryTable,
                    "INSERT INTO Staff VALUES (7, 1, 'Alice', 'Archer', '', 'alice', '" + Cryptography.Encrypt("alice-pass") + "', 'AA', 300, 350, 450, 200, 120, 0, 1, '" +
                    System.Environment.MachineName + "', 6, 1.5, 1636)",
                    "INSERT INTO Matter VALUES (4, 2, '2026-0002')",
                    "INSERT INTO Task VALUES (5, 1, 'ATT')",
                    "INSERT INTO TimeEntry VALUES (1, 0, 7, 7, 4, 5, 0, '" + LegacyEntryDescription + "', '', '" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") +
                    " 00:00:00', '09:00:00', 1800, 6, 250, 125, 0, 1, 0, 0, 0, 2, 1, '" + LegacyEntryUuid + "', 0, 0, 0)",
                };
                foreach (string text in commands)
                    using (var command = new SqlCeCommand(text, connection))
                        command.ExecuteNonQuery();
            }
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Environment.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The server replacement on a free port of this machine, with this process's data and temp folders moved to a
    /// fresh folder (TMPDIR, XDG_CONFIG_HOME) and the test config's PtsAddress/LacolsAddress pointed at the server.
    /// Start it before the object model is touched: the local database, settings files and the accounting prefs file
    /// the server writes then all live under Root.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        public readonly string UserName = "alice";
        public readonly string Password = "alice-pass";
        public int Port { get; private set; }
        public string Root { get; private set; }
        /// <summary>
        /// The temp folder the object model uses: Root/tmp, unless this process had already read its temp path
        /// (Mono keeps the first TMPDIR it reads), in which case it stays that folder.
        /// </summary>
        public string TempDir { get; private set; }
        public string ConfigDir { get { return Path.Combine(Root, "config"); } }
        public string Address { get { return "http://127.0.0.1:" + Port; } }
        private readonly List<Process> _servers = new List<Process>();

        /// <summary>
        /// The time entry table of an older client's local database: 26 columns, where the current layout has 28.
        /// </summary>
        public const string LegacyTimeEntryTable =
            "CREATE TABLE TimeEntry (Id INTEGER PRIMARY KEY, ExternalId INT, StaffId INT, StaffEnteredById INT, MatterId INT, TaskId INT, " +
            "InvoiceId INT, Description NVARCHAR(4000), Comments NVARCHAR(4000), DateStart DATETIME, TimeStart NVARCHAR(20), Elapsed INT, " +
            "UnitLength INT, Rate NUMERIC, Total NUMERIC, IncludesTax BIT, IsBillable BIT, IsFirmTime BIT, IsDeleted BIT, IsHeld BIT, " +
            "Version INT, VersionOnServer INT, Uuid UNIQUEIDENTIFIER, TsSeqNumber BIGINT, LacSeqNumber INT, InvoiceStatusSeqNumber INT)";

        public static string RepoDir
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")) || !Directory.Exists(Path.Combine(dir, "src")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        public static string SeedPath
        {
            get { return Path.Combine(RepoDir, "stubs", "Server", "seed.xml"); }
        }

        public static TestEnvironment Start(string name)
        {
            return Start(name, seed => { });
        }

        /// <summary>
        /// As Start(name), with the server on the repository's seed as <paramref name="editSeed"/> changes it.
        /// </summary>
        public static TestEnvironment Start(string name, Action<XElement> editSeed)
        {
            var environment = new TestEnvironment();
            environment.Root = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string tempDir = Path.Combine(environment.Root, "tmp");
            Directory.CreateDirectory(tempDir);
            Directory.CreateDirectory(environment.ConfigDir);
            Environment.SetEnvironmentVariable("TMPDIR", tempDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", environment.ConfigDir);
            environment.TempDir = Path.GetTempPath();
            environment.Port = environment.StartServer(editSeed, environment.TempDir);

            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
            config.AppSettings.Settings["PtsAddress"].Value = environment.Address;
            config.AppSettings.Settings["LacolsAddress"].Value = environment.Address;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            ForgetReadConfiguration();
            return environment;
        }

        /// <summary>
        /// Mono's RefreshSection keeps a configuration it has already read (the test host reads it first), so its
        /// cached copy is dropped and the next read takes the rewritten file.
        /// </summary>
        private static void ForgetReadConfiguration()
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            FieldInfo cached = system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);
            cached?.SetValue(system, null);
        }

        /// <summary>
        /// Another server replacement, on a seed that <paramref name="edit"/> changes, with a temp folder of its own
        /// (so it does not replace this environment's prefs file). Answers its port.
        /// </summary>
        public int StartServer(Action<XElement> edit)
        {
            string dir = Path.Combine(Root, "server-" + _servers.Count);
            Directory.CreateDirectory(dir);
            return StartServer(edit, dir);
        }

        private int StartServer(Action<XElement> edit, string tempDir)
        {
            XElement seed = XElement.Load(SeedPath);
            edit(seed);
            string seedPath = Path.Combine(Root, "seed-" + _servers.Count + ".xml");
            seed.Save(seedPath);

            int port = FreePort();
            string server = Path.Combine(RepoDir, "stubs", "Server", "bin", "Debug", "net48", "TimesheetServer.exe");
            var start = new ProcessStartInfo("mono", "\"" + server + "\" --port " + port + " --seed \"" + seedPath + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["TMPDIR"] = tempDir;
            Process process = Process.Start(start);
            _servers.Add(process);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The server replacement did not start on port " + port);
            return port;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            foreach (Process server in _servers)
            {
                try
                {
                    server.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

using System;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.Common;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Starts the timesheet client. The object model starts on its own thread, because its start
    /// blocks on the startup form's panels; the main window takes over once it has finished.
    /// </summary>
    public static class Program
    {
        public static StartupForm StartupWindow { get; private set; }
        public static MainForm MainWindow { get; private set; }
        private static volatile bool _closing;

        [STAThread]
        public static void Main(string[] args)
        {
            Run(args);
        }

        /// <summary>
        /// Runs the message loop on the calling thread. It never returns normally: the object
        /// model's Quit ends the process.
        /// </summary>
        public static void Run(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (sender, e) => ReportError(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => ReportError(e.ExceptionObject as Exception);

            App app = App.Instance;
            app.Closing += (sender, e) => _closing = true;
            var startup = new StartupForm();
            var main = new MainForm(app);
            // Both must be set before Start: its handlers use them without a null check.
            app.MainForm = main;
            app.StartupUI = startup;
            app.NotifySplashScreenClosed = startup.CloseSafe;
            // The worksheets load from the local database when activated, which Start does only
            // after checking, patching or upgrading it; without this they stay empty on a later
            // start until entries are downloaded again.
            app.IsDatabaseReady = true;
            // A request to create a slip, e.g. <Timesheet><PerformAction>...; sent after the first
            // synchronisation. A switch such as /clearsettings is none.
            if (args.Length > 0 && args[0].TrimStart().StartsWith("<"))
                app.CreateNewRecordCommand = args[0];
            StartupWindow = startup;
            MainWindow = main;

            startup.Show();
            // The handle is made on this thread now, so the start thread and the providers can
            // hand work over to it.
            main.CreateControl();
            IntPtr handle = main.Handle;

            var starter = new Thread(() =>
            {
                try
                {
                    app.Start();
                    main.Ui(() =>
                    {
                        app.StartUpCompleted = true;
                        app.CloseSplashScreen();
                        main.ShowBuilt();
                        // Nothing synchronises before this is set.
                        app.IsMainFormShown = true;
                    });
                }
                catch (Exception ex)
                {
                    // Reported, a failed start ends the program, as the object model's own start-up failures do.
                    ReportError(ex);
                    app.Quit();
                }
            });
            starter.IsBackground = true;
            starter.SetApartmentState(ApartmentState.STA);
            starter.Start();

            System.Windows.Forms.Application.Run(new ApplicationContext());
        }

        /// <summary>
        /// Logs the exception and shows the error report on the main window's thread, whichever thread
        /// raised it; once the program is closing, the exception is only logged.
        /// </summary>
        private static void ReportError(Exception ex)
        {
            LogHelper.LogFatal("Unhandled exception", ex);
            if (_closing || (App.Instance.StartUpCompleted && !App.Instance.IsMainFormShown))
                return;
            Action report = () =>
            {
                try
                {
                    App.Instance.ErrorProvider.SendErrorReport(ex == null ? "Unknown error" : ex.ToString());
                }
                catch (Exception reportFailure)
                {
                    LogHelper.LogError("Unable to send the error report", reportFailure);
                }
            };
            if (MainWindow != null && MainWindow.InvokeRequired)
                MainWindow.Invoke(report);
            else
                report();
        }
    }
}

/*
 * Acts as the single shared object (Instance) that builds every data provider, lookup collection
 * and UI bar once, passes itself to most of them, and then turns menu and toolbar commands into
 * work on the active worksheet's grids: adding, selecting, deleting, printing and editing time
 * entries and cost recoveries. Most commands reach data through
 * _worksheets.ActiveWorksheet.WorksheetGridViews, so they depend on a worksheet being active, and
 * many of them wrap that path in try/catch and fall back to null, false or an empty string. Start
 * must run once to raise Started and mark the object initialised. Quit runs the closing sequence:
 * a progress dialog on the calling thread while a worker thread raises Closing, stops services and
 * logs off, before the process exits. Forms learn about changes through the events (RefreshGrid,
 * MatterChanged, StatusChanged and others) rather than through references back into them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.AuditTrail;
using Leap.Timesheet.ObjectModel.Events;
using Leap.Timesheet.ObjectModel.Interface;
namespace Leap.Timesheet.ObjectModel
{
	public class Application
	{
		/// <summary>
		/// Each readonly service and collection below is created exactly once, in the private
		/// constructor; most receive this instance and reach back through its public properties.
		/// </summary>
		private readonly UserSettingsService _userSettingsService;
		private readonly AutoTextCollection _autoTextCollection;
		private readonly Worksheets _worksheets;
		private readonly DataProvider _dataProvider;
		private readonly LaDataProvider _laDataProvder;
        private readonly DataObjects.Server.LtsDataProvider _ltsDataProvider;
        private readonly DateSelectionProvider _dateSelectionProvider;
		private readonly FindProvider _findProvider;
		private readonly SetupProvider _setupProvider;
		private readonly ShellNotificationProvider _shellNotificationProvider;
		private readonly ConfigurationProvider _configurationProvider;
		private readonly HelpProvider _helpProvider;
		private readonly PrintProvider _printProvider;
		private readonly OptionsProvider _optionsProvider;
		private readonly ErrorProvider _errorProvider;
		private readonly ServerSettingProvider _serverSettingsProvider;
		private readonly DownloadOptionProvider _downloadOptionProvider;
		private readonly AccDocTaskManager _accDocTaskManager;
		private readonly ServerSettings _serverSettings;
		/// <summary>
		/// Set only by Start and never cleared, so Start runs its body at most once.
		/// </summary>
		private bool _initialised;
		private readonly Patch _patch;
		private readonly Columns _columns;
		private readonly CostRecoveryColumns _costRecoveryColumns;
		private readonly StaffMembers _staffMembers;
		private readonly Clients _clients;
		private readonly Matters _matters;
		private readonly MatterTypes _matterTypes;
		private readonly MatterCategories _matterCategories;
		private readonly Tasks _tasks;
		private readonly Profiles _taskProfiles;
		private readonly SpecialFees _specialFees;
		private readonly ClientSpecialFees _clientSpecialFees;
		private readonly PaymentMethods _paymentMethods;
		private readonly BillingRateName _billingRateNames;		
		/// <summary>
		/// OnClosing clears the shown flag; the other three flags are plain values that other code
		/// sets through their properties.
		/// </summary>
		private bool _isMainFormShown;
		private bool _firstSynchronisationCompleted;
		private bool _isDatabaseReady;
		private bool _startUpCompleted;		
		/// <summary>
		/// Created fresh by OnClosing. While it is null, ShowClosingDialog,
		/// UpdateClosingScreenProgressBar and ExecuteClosingProcess all do nothing.
		/// </summary>
		private ClosingProgressDialog _closingProgressDialog  = null;
		/// <summary>
		/// The closing worker sets this to true when it starts and back to false just before it
		/// closes the dialog; OnClosing reads it once the dialog call returns to decide whether the
		/// worker must be aborted.
		/// </summary>
		private bool _isClosingInProgress = false;
		public delegate void DelCloseSplashScreen();
		/// <summary>
		/// This is a plain delegate field, not an event, so assigning it replaces any earlier
		/// handler. CloseSplashScreen and OnClosing both invoke it.
		/// </summary>
		public DelCloseSplashScreen NotifySplashScreenClosed = null;
		private System.Windows.Forms.Form _mainForm = null;
		public Patch Patch
		{
			get { return _patch; }
		}
		private bool _timesheetClientLockOutMode; 

		private delegate void DelChangeSplashScreenTopMost(bool bIsTopMost);
		/// <summary>
		/// Holds the ids of staff whose worksheet has been opened. NotifyStaffWorkSheetOpened keeps
		/// it free of duplicates.
		/// </summary>
		private readonly List<int> _staffVisited = new List<int>();
		/// <summary>
		/// Reads the retry count from app settings. Convert.ToInt32 returns 0 for a missing key
		/// (null), and throws for text such as "abc", for "" or for an out-of-range number; only
		/// those throwing cases fall back to 3.
		/// </summary>
		public static int PTSRetryCount
		{
			get
			{
				try
				{
					return Convert.ToInt32(ConfigurationManager.AppSettings["PTSRetryCount"]);
				}
				catch
				{
					return 3;
				}            
			}
		}
		/// <summary>
		/// Follows the same rules as PTSRetryCount: a missing key gives 0, and unparsable text
		/// gives the 25000 ms (25 s) fallback.
		/// </summary>
		public int PTSRetryDelayInMs
		{
			get
			{
				try
				{
					return Convert.ToInt32(ConfigurationManager.AppSettings["PTSRetryDelayInMs"]);
				}
				catch
				{
					return 25000; 
				}
			}
		}
		/// <summary>
		/// Returns the live list, not a copy, so callers that add to it change what every other
		/// reader sees.
		/// </summary>
		public List<LogItem> ReportStatusList
		{
			get { return _reportStatus; }
		}
		/// <summary>
		/// Keyed by a string name. The dictionary is filled from outside through EditMenuItem, and
		/// ChangeEditMenuStatus toggles every item in it.
		/// </summary>
		private readonly Dictionary<string, ToolStripMenuItem> _editMenuItems = new Dictionary<string, ToolStripMenuItem>();
		public Dictionary<string, ToolStripMenuItem> EditMenuItem
		{
			get { return _editMenuItems; }
		}
		private readonly List<LogItem> _reportStatus = new List<LogItem>();
		/// <summary>
		/// Serves as the default caption. Writing it through Text raises TextChanged.
		/// </summary>
		private string _text = "LEAP Timesheet";	
		/// <summary>
		/// Maps a UUID string to an accumulated diagnostic message. Both duplicate checks share
		/// this map, so a time entry and a cost recovery with the same UUID string are treated as
		/// the same key.
		/// </summary>
		private readonly Dictionary<string, string> _newGuidRegister = new Dictionary<string, string>();
		private readonly LaNewServerSetting _newServerSetting = new LaNewServerSetting();
		
		public bool ForceCloseSplashScreen{ get; set;}

		/// <summary>
		/// Applies the same Enabled value to every registered item. If setting one item throws, the
		/// loop stops there, the remaining items keep their old state, and the error is logged.
		/// </summary>
		public void ChangeEditMenuStatus(bool enabled)
		{
			try
			{
				if (EditMenuItem == null) return;
				foreach (ToolStripMenuItem item in EditMenuItem.Values)
					item.Enabled = enabled;
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Unable to change edit menu status", ex);
			}
		}
		
		public static string LocalHostAlias
		{
			get
			{
				try
				{
					return ConfigurationManager.AppSettings["LocalhostAlias"];	
				}
				catch (Exception ex)
				{
					LogHelper.LogError("Unable to obtain localhost alias", ex);
					return "127.0.0.1";
				}
			}
		}
		
		public bool StartUpCompleted
		{
			get { return _startUpCompleted; }
			set { _startUpCompleted = value; }
		}
		
		public System.Windows.Forms.Form MainForm
		{
			get { return _mainForm; }
			set { _mainForm = value; }
		}
		
		public IStartupUIService StartupUI
		{
			get { return _startupUI; }
			set { _startupUI = value; }
		}
		
		public bool TimesheetClientLockOutMode
		{
			get { return _timesheetClientLockOutMode; }

			// Resets the server connection only on a false-to-true transition. Setting true twice
			// resets once, and going from true to false does nothing extra.
			set
			{
				bool val = _timesheetClientLockOutMode;
				_timesheetClientLockOutMode = value;
				if (val == false && _timesheetClientLockOutMode == true)
					ServerDetector.ResetConnection();
			}
		}
		/// <summary>
		/// Used by GiveWarning before StartUpCompleted is true; it must be assigned through
		/// StartupUI before that path is needed.
		/// </summary>
		private IStartupUIService _startupUI;
		/// <summary>
		/// Stays null unless the EnableAuditTrail setting equals "True", compared
		/// case-insensitively.
		/// </summary>
		private readonly AuditTrailListener _auditTrailListener;
		/// <summary>
		/// Stays null if the TimeSheetWCFService constructor throws; that is why
		/// ExecuteClosingProcess checks it before stopping.
		/// </summary>
		private readonly TimeSheetWCFService _wcfService;
		private readonly LogOnManager _logonManager;
		private readonly ServerDetector _serverDetector;
		private readonly PrerequisiteChecker _prerequisiteChecker;
		private readonly MenuBar _menuBar;
		private readonly StatusBar _statusBar;
		private readonly WorksheetBar _worksheetBar;
		private readonly ViewBar _viewBar;
		private readonly ToolBar _toolBar;
		private readonly DateFilter _dateFilter;
		#region Events
		/// <summary>
		/// Each event is raised through an On... helper that passes this Application as sender,
		/// even when the helper was itself triggered by another object's event.
		/// </summary>
		public event EventHandler MatterChanged;
		public event EventHandler RecentActivitiesChanged;
		public event EventHandler RefreshChart;
		public event EventHandler RefreshDetails;
		public event EventHandler RefreshGrid;
		public event EventHandler TextChanged;
		public event EventHandler Started;
		public event EventHandler Closing;
		public event EventHandler LeavingTimeEntryCell;
		public event EventHandler LeavingCostRecoveryCell;
		/// <summary>
		/// These two events carry their payload (a percentage or a status text) in DataEventArgs;
		/// ReportProgress and ReportStatus raise them on the caller's thread.
		/// </summary>
		public event EventHandler<DataEventArgs<int>> ProgressChanged;
		public event EventHandler<DataEventArgs<string>> StatusChanged;
		public event EventHandler ProcessCompletion;
		#endregion
		#region Constructors

		/// <summary>
		/// The constructor is private and runs once, from the static _instance initializer, so the
		/// first touch of the type builds everything and also starts the web service. Providers
		/// come first because the collections built further down read them through properties.
		/// </summary>
		private Application()
		{
			_dataProvider = DataProvider.CreateInstance();
		    _laDataProvder = LaDataProvider.CreateInstance();
		    _ltsDataProvider = DataObjects.Server.LtsDataProvider.CreateInstance();
		    _dateSelectionProvider = DateSelectionProvider.CreateInstance();
			_findProvider = FindProvider.CreateInstance();	
			_setupProvider = SetupProvider.CreateInstance();
			_shellNotificationProvider = ShellNotificationProvider.CreateInstance();
			_configurationProvider = ConfigurationProvider.CreateInstance();
			_helpProvider = HelpProvider.CreateInstance();
			_printProvider = PrintProvider.CreateInstance();
			_optionsProvider = OptionsProvider.CreateInstance();
			_errorProvider = ErrorProvider.CreateInstance();
            _serverSettingsProvider = ServerSettingProvider.CreateInstance();
			_downloadOptionProvider = DownloadOptionProvider.CreateInstance();
			// From here on, objects receive this while later fields are still unassigned, so any
			// of them that reads a later member during its own construction sees null.
			_accDocTaskManager = new AccDocTaskManager(this); 
			_serverSettings = new ServerSettings(this);
			_prerequisiteChecker = new PrerequisiteChecker(this);
			_staffMembers = new StaffMembers(this);
			_serverDetector = new ServerDetector(this);
			_logonManager = new LogOnManager(this);
			_userSettingsService = new UserSettingsService(this);
			_autoTextCollection = new AutoTextCollection(this);
			_billingRateNames = new BillingRateName(this);
			_columns = new Columns(this);
			_costRecoveryColumns = new CostRecoveryColumns(this);
			// The DataProvider property reads _dataProvider, which is assigned at the top, so
			// these collections get a live provider.
			_clients = new Clients(DataProvider); 
			_matters = new Matters(this);
			_matterTypes = new MatterTypes(DataProvider);
			_matterCategories = new MatterCategories(DataProvider);
			_tasks = new Tasks(DataProvider);
			_taskProfiles = new Profiles(DataProvider);
			_clientSpecialFees = new ClientSpecialFees(DataProvider);
			_paymentMethods = new PaymentMethods(DataProvider);
			_specialFees = new SpecialFees(DataProvider);			
			_worksheets = new Worksheets(this);
			_patch = new Patch(this);
			_menuBar = new MenuBar(this);
			_statusBar = new StatusBar(this);
			_worksheetBar = new WorksheetBar(this);
			_viewBar = new ViewBar(this);
			_toolBar = new ToolBar(this);
			_dateFilter = new DateFilter(this);
			//Create object for Audit Trail here
			if (string.Equals(ConfigurationManager.AppSettings["EnableAuditTrail"], "True", StringComparison.OrdinalIgnoreCase))
			{
				_auditTrailListener = new AuditTrailListener(this);
			}
			// If the web service fails to start, the error is logged and handed to GiveWarning,
			// but construction carries on, and later features that need the service may not work.
			try
			{
				_wcfService = new TimeSheetWCFService(this);
				_wcfService.Start(); 
			}
			catch (Exception ex)
			{
				const string warning = "Unable to start timesheet web services. Some of the feature may not be working properly.";
				LogHelper.LogError(warning, ex);
				GiveWarning(warning, "Timesheet Service Startup");
			}
		}
		private void OnLeavingTimeEntryCell()
		{
			if (LeavingTimeEntryCell != null) LeavingTimeEntryCell(this, new EventArgs());
		}
		private void OnLeavingCostRecoveryCell()
		{
			if (LeavingCostRecoveryCell != null) LeavingCostRecoveryCell(this, new EventArgs());
		}
		/// <summary>
		/// Internal so that collections and worksheets can ask subscribed forms to redraw the time
		/// entry grid.
		/// </summary>
		internal void OnRefreshGrid()
		{
			if (RefreshGrid != null) RefreshGrid(this, new EventArgs());
		}
		private void OnStarted()
		{
			if (Started != null) Started(this, new EventArgs());
		}
		/// <summary>
		/// Shows the licence warning and then calls Quit, which ends the process. The catch only
		/// covers failures that GiveWarning or Quit let escape.
		/// </summary>
		internal void OnLicenseError()
		{
			try
			{
				GiveWarning("You have exceeded the maximum user limit for your license. Now exiting...", "Error");
				Quit();
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Application:OnLicenseError - Failed to display licensing error message.", ex);
			}
		}
		private void OnProcessCompletion()
		{
			if (ProcessCompletion != null) ProcessCompletion(this, new EventArgs());
		}
		/// <summary>
		/// OnClosing reads the closing flag as soon as this call returns.
		/// </summary>
		private void ShowClosingDialog()
		{           		    
			if (_closingProgressDialog != null)
			{
				_closingProgressDialog.OpenForm();				
			}
		}  
		/// <summary>
		/// Public so that Closing subscribers can report their own progress; it does nothing
		/// outside the closing sequence.
		/// </summary>
		public void UpdateClosingScreenProgressBar(int percentage, string message)
		{
			if (_closingProgressDialog != null)
			{
				_closingProgressDialog.UpdateProgressBar(percentage, message);				
			}
		}
		/// <summary>
		/// Runs on the worker thread started by OnClosing. It waits on evReady, when present, so
		/// that progress updates reach an open dialog. It then raises Closing first, so subscribers
		/// save data while communications are still up, before stopping the web service, logging
		/// off, clearing the synchroniser and aborting the task manager. The three sleeps (250 +
		/// 250 + 1500 ms) keep each message visible for at least 2 seconds in total.
		/// </summary>
		private void ExecuteClosingProcess()
		{
			try
			{				
				if (_closingProgressDialog == null)
					return;
				_isClosingInProgress = true;
				if (_closingProgressDialog.evReady != null) {
					_closingProgressDialog.evReady.WaitOne();          
				}
				_closingProgressDialog.UpdateProgressBar(20, "Closing. Saving data.....");                				
				Thread.Sleep(250);    
				if (Closing != null) Closing(this, new EventArgs());
				_closingProgressDialog.UpdateProgressBar(50, "Closing Communications.....");
				Thread.Sleep(250);
				if (_wcfService != null)
					_wcfService.Stop();
				if (LogOnManager != null) LogOnManager.LogOff();
				// A failure here is swallowed so that the remaining shutdown steps still run.
				try
				{
					ServerSynchroniser.Instance.Clear();
				}
				catch { }
				if (AccDocTaskManager != null) AccDocTaskManager.Abort();
				_closingProgressDialog.UpdateProgressBar(90, "Closing Timesheet.....");
				Thread.Sleep(1500);
				// The flag is cleared before CloseForm, so once the dialog returns, OnClosing sees
				// false and does not abort a worker that has already finished.
				_isClosingInProgress = false;
				_closingProgressDialog.CloseForm();
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				LogHelper.LogFatal("Application:ExecuteClosingProcess - Failure occurs when executing the closing loop.", ex);                
            }
		}
        public void CloseSplashScreen()
        {
            if (NotifySplashScreenClosed != null)
            {
                NotifySplashScreenClosed();
            }
        }		
		/// <summary>
		/// Runs the closing steps in order: leave both grids' cells first so pending edits are
		/// ended, mark the main form as no longer shown, close any splash screen, and then run the
		/// closing worker alongside the dialog.
		/// </summary>
		private void OnClosing()
		{
			try
			{                                                		
				LeaveTimeEntryCell();
				LeaveCostRecoveryCell();
				_isMainFormShown = false;
                if (NotifySplashScreenClosed != null)
                {
                    NotifySplashScreenClosed();
                }
                // Must be assigned before the worker starts, because ExecuteClosingProcess returns
                // immediately when the dialog is null.
                _closingProgressDialog = new ClosingProgressDialog();
				Thread thx = new Thread(ExecuteClosingProcess);
				thx.Start();
				ShowClosingDialog();
				// A false flag means the worker reached its end, so there is nothing to stop.
				if (_isClosingInProgress == false)
					return;
				// When the flag is still true, the dialog closed before the worker finished, so
				// any worker that has not stopped is aborted.
				if (thx.ThreadState != System.Threading.ThreadState.Stopped)
				{
					try
					{
						thx.Abort();                        
					}
					catch (ThreadAbortException)
					{ }
					catch (Exception ex)
					{
						LogHelper.LogError("Application:OnClosing() - Failed to terminate the load thread", ex);
					}
				}	
			}
			catch (Exception ex)
			{
				LogHelper.LogFatal("Application:OnClosing - Failure occurs when closing application", ex);				
			}
		}
		private void OnProgressChanged(int percent)
		{
			if (ProgressChanged != null) ProgressChanged(this, new DataEventArgs<int>(percent));
		}
		private void OnStatusChanged(string status)
		{
			if (StatusChanged != null) StatusChanged(this, new DataEventArgs<string>(status));
		}
		/// <summary>
		/// Uses the EventHandler signature so it can be subscribed directly to other objects'
		/// events; the incoming sender and args are ignored and replaced with this and new
		/// EventArgs.
		/// </summary>
		internal void OnMatterChanged(object sernder, EventArgs args)
		{
			if (MatterChanged != null) MatterChanged(this, new EventArgs());
		}
		internal void OnRecentActivitiesChanged(object sender, EventArgs args)
		{
			if (RecentActivitiesChanged != null) RecentActivitiesChanged(this, new EventArgs());
		}
		internal void OnRefreshChart(object sender, EventArgs args)
		{
			if (RefreshChart !=null)RefreshChart(this, new EventArgs());
		}
		internal void OnRefreshDetails(object sender, EventArgs args)
		{
			if (RefreshDetails !=null )RefreshDetails(this, new EventArgs());
		}
		#endregion
		#region Public properties

		/// <summary>
		/// Any break along the active worksheet chain is logged and gives null.
		/// </summary>
		public ViewGrid ViewGrid
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid;
				}
				catch (Exception ex)
				{
					LogHelper.LogError("Unable to get current view grid", ex);
					return null;
				}
			}
		}
		/// <summary>
		/// Stops the timer only when StopOnUnits is on, the active column key is "Units" or
		/// "Elapsed", and the active row is a TimeEntry whose adding is completed; the new timer
		/// state is then pushed through TimeEntrySynchroniser. For example, with StopOnUnits on and
		/// the cursor in the Units cell of a finished entry, the timer stops; with any other column
		/// key, nothing happens.
		/// </summary>
		public void UpdateTimerStatus()
		{
			try
			{
				Column column = _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn;
				if (column == null) return;
				if (UserSettings.StopOnUnits)
				{
					if (column.Key == "Units" || column.Key == "Elapsed")
					{
						TimeEntry te = _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
						if (te != null && te.IsAddingCompleted)
						{
                            te.StopTimer();
							TimeEntrySynchroniser.Instance.SynchroniseTimerState(te);
						}								
					}                    
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Failed to update timer status for time entries.", ex);
			}			    
		}
		/// <summary>
		/// Unlike ViewGrid, this returns null without logging when the chain fails.
		/// </summary>
		public CostRecoveryGridView CostRecoveryGridView
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid;
				}
				catch
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Does nothing when there is no active worksheet or the worksheet has no synchroniser.
		/// Errors from Synchronise are logged, not rethrown.
		/// </summary>
		public void Synchronize()
		{
			try
			{
				Worksheet ws = _worksheets.ActiveWorksheet;
				if (ws == null || ws.Synchroniser == null) return;
				ws.Synchroniser.Synchronise();
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Unable to synchronise", ex);
			}
		}
		/// <summary>
		/// Answers from _staffVisited, which NotifyStaffWorkSheetOpened fills; an id never reported
		/// gives false.
		/// </summary>
		public bool HasStaffSheetOpened(int staffId)
		{
			try
			{
				return _staffVisited.Contains(staffId);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Unable to check that the worksheet has been opened previously", ex);
				return false;
			}
		}
		public void NotifyStaffWorkSheetOpened(int iStaffId)
		{
			try
			{
				if (!_staffVisited.Contains(iStaffId))
					_staffVisited.Add(iStaffId);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Unable to add the worksheet that has been opened previously", ex);
			}
		}
		public void ReportStatus(string status)
		{
			OnStatusChanged(status);
		}
		public void ReportProgress(int percent)
		{
			OnProgressChanged(percent);
		}
		/// <summary>
		/// Exceptions thrown by ProcessCompletion handlers are caught and logged here, so a failing
		/// subscriber does not reach the caller.
		/// </summary>
		public void ReportCompletion()
		{			
			try
			{
				OnProcessCompletion();				
			}
			catch (Exception ex)
			{
				LogHelper.LogError("ReportCompletion: Error occurs when updating the completion", ex);
			}
		}
		/// <summary>
		/// Commits the active time entry's buffered edits through UpdateEntryFromBuffer. It returns
		/// true in every case, including when there is no active row or the update fails.
		/// </summary>
		public bool SaveTempLaTimeEntry()
		{
			try
			{
                TimeEntry laTimeEntry = _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
				if (laTimeEntry != null)
				{
					laTimeEntry.UpdateEntryFromBuffer();
					LogHelper.LogInfo("Application:SaveTempLaTimeEntry - Temp Time Entry saved for UUID:" + laTimeEntry.UUIDString);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Application:SaveTempLaTimeEntry - Error occurs in saving temp time entry", ex);
			}			
			return true;
		}
		/// <summary>
		/// Does the same as SaveTempLaTimeEntry for the active cost recovery row, and also always
		/// returns true.
		/// </summary>
		public bool SaveTempLaCostRecovery()
		{
			try
			{
				CostRecovery laCostRecovery = _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid.ActiveRow
				                                                                          as CostRecovery;
				if (laCostRecovery != null)
				{
					laCostRecovery.UpdateEntryFromBuffer();
					LogHelper.LogInfo("Application:SaveTempLaCostRecovery - Temp Time Entry saved for UUID:" +
					                  laCostRecovery.UUIDString);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Application:SaveTempLaCostRecovery - Error occurs in saving temp cost recovery", ex);
			}			
			return true;
		}
		/// <summary>
		/// Chooses the target by startup state: after StartUpCompleted the shell shows a dialog,
		/// and before it the startup UI shows a message panel.
		/// </summary>
		public void GiveWarning(string warning, string title)
		{
			try
			{
				if (StartUpCompleted)
				{
					ShellNotificationProvider.GiveWarning(warning, title);
				}
				else
				{
					_startupUI.ShowMessagePanel(title, warning);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Application:GiveWarning() - Failed to display warning message", ex);
			}
		}
		/// <summary>
		/// After startup, this shows a plain Yes/No dialog. Before startup, it needs MainForm,
		/// otherwise it answers No; it hides the progress window and makes the main form topmost so
		/// the dialog is not buried, then restores both. Any failure also answers No.
		/// </summary>
		public bool GiveYesNoWarning(string warning, string title)
		{
			try
			{
				if (StartUpCompleted)
					return ShellNotificationProvider.GiveYesNoWarning(warning, title) == DialogResult.Yes;

				if (MainForm == null) return false;
				if (StartupUI != null) StartupUI.SetProgressWindowVisible(false);
				MainForm.TopMost = true;
				bool result = ShellNotificationProvider.GiveYesNoWarning(warning, title) == DialogResult.Yes;
				MainForm.TopMost = false;
				if (StartupUI != null) StartupUI.SetProgressWindowVisible(true);
				return result;
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Application:GiveYesNoWarning() - Failed to display warning message", ex);
				return false;
			}
		}
		/// <summary>
		/// Only MemoStyle prints. All takes every row of the time entry grid. Selected takes the
		/// user's selected rows; when there are none, it takes the active row alone, or prints
		/// nothing when that row is not a TimeEntry. Any other selection value prints nothing. For
		/// example, with no selection and an active time entry, a one-item list is printed.
		/// </summary>
		public void PrintTimeEntries(PrintStyle style, PrintSelection selection, System.Drawing.Printing.PrinterSettings settings)
		{
			if (PrintStyle.MemoStyle != style) return; 
			List<TimeEntry> laTimeEntries;
            if (PrintSelection.All == selection)
                laTimeEntries = GetTimeEntryList(ViewGrid.Rows);
            else if (PrintSelection.Selected == selection)
            {
                List<IRow> selectedRows = ViewGrid.UserSelectedRows;
                if (selectedRows == null || selectedRows.Count == 0)
                {
                    TimeEntry laTimeEntry = _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
                    if (laTimeEntry == null) return;
                    laTimeEntries = new List<TimeEntry>() { laTimeEntry };
                }
                else
                    laTimeEntries = GetTimeEntryList(selectedRows);
            }
            else
                return;
            // Passes the grid's visible columns so the printout follows the on-screen layout.
            _printProvider.PrintMemoStyle(laTimeEntries, settings, Columns.VisibleColumns);
		}

		/// <summary>
		/// The 'as' cast turns a row that is not a TimeEntry into a null list item, so the result
		/// always has the same count as the input.
		/// </summary>
		private static List<TimeEntry> GetTimeEntryList(List<IRow> list)
		{
			var results = new List<TimeEntry>(list.Count);
			foreach (var r in list)
			{
				results.Add(r as TimeEntry);
			}
			return results;
		}

		/// <summary>
		/// Prints memo style to the default printer with no dialog.
		/// </summary>
		internal void PrintTimeEntries(PrintSelection selection)
		{
			System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
			settings.PrinterName = PrintingUtilities.DefaultPrinterName;
			PrintTimeEntries(PrintStyle.MemoStyle, selection, settings);
		}
		public void PrintCostRecovery(PrintStyle style, PrintSelection selection, System.Drawing.Printing.PrinterSettings settings)
		{
			if (PrintStyle.MemoStyle != style) return;
			List<CostRecovery> laTimeEntries;
			if (PrintSelection.All == selection)
                laTimeEntries = GetCostRecoveryList(CostRecoveryGridView.Rows);
			else if (PrintSelection.Selected == selection)
			{
                List<IRow> selectedRows = CostRecoveryGridView.UserSelectedRows;
				if (selectedRows == null || selectedRows.Count == 0)
				{
					CostRecovery laTimeEntry =   _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid.ActiveRow as CostRecovery;
					if (laTimeEntry == null) return;
					laTimeEntries = new List<CostRecovery>() {laTimeEntry};
				}
				else
					laTimeEntries = GetCostRecoveryList(selectedRows);
			}
			else
				return;
			PrintProvider.PrintMemoStyle(laTimeEntries, settings, CostRecoveryColumns.VisibleColumns);
		}

		/// <summary>
		/// Like GetTimeEntryList, a row that is not a CostRecovery becomes a null item.
		/// </summary>
		private static List<CostRecovery> GetCostRecoveryList(List<IRow> list)
		{
			var results = new List<CostRecovery>();
			foreach (var r in list)
			{
				results.Add(r as CostRecovery);
			}
			return results;
		}

		internal void PrintCostRecovery(PrintSelection selection)
		{
			System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
			settings.PrinterName = PrintingUtilities.DefaultPrinterName;
			PrintCostRecovery(PrintStyle.MemoStyle, selection, settings);
		}

		/// <summary>
		/// Started is raised before _initialised is set, so handlers still see Initialised as
		/// false. Calling Start again afterwards returns without doing anything.
		/// </summary>
		public void Start()
		{
			if (Initialised) return;
			OnStarted();
			_initialised = true;
			LogOnManager.OnConnectionChanged();
		}
		public void Quit()
		{
             // Closing aborts the synchroniser threads, so a Quit from another thread (a gate met during
             // a synchronisation) closes on the main window's thread, as a Quit from the window does.
             if (MainForm != null && MainForm.InvokeRequired)
             {
                MainForm.Invoke((Action)Quit);
                return;
             }
             // Exceptions from the closing sequence are swallowed so that the process always
             // exits.
             try
             {
                OnClosing();
             }
             catch
             {
             }
             // Environment.Exit ends the process with code 0, even while other foreground threads
             // are still running.
             Environment.Exit(0);
             
		}
		/// <summary>
		/// Returns the name of the selected view; the edit commands compare it with "Time Entries"
		/// and "Cost Recoveries". The empty string returned on failure matches neither, so those
		/// commands then do nothing.
		/// </summary>
		public string SelectedViewBar
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorksheetGridViews.ViewSelected.Name;
				}
				catch (Exception ex)
				{
					LogHelper.LogError("Error in selecting view bar", ex);
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// Tracks only unsaved entries: those with ExternalId 0 and a non-empty UUID. The first
		/// sighting of a UUID registers a diagnostic message and returns false; later sightings
		/// return true and append to that message and log it. For example, UUID X gives false, then
		/// true, then true, and after RemoveGuidFromRegisteredList(X) it gives false again.
		/// </summary>
		public bool IsTimeEntryUUIDDuplicated(TimeEntry entry)
		{
			bool status = false;
			try
			{
				if (entry == null) return status;
				if (entry.ExternalId != 0) return status;
				if (_newGuidRegister == null) return status;
				if (String.IsNullOrEmpty(entry.UUIDString)) return status;
				if(!_newGuidRegister.ContainsKey(entry.UUIDString))
				{
					// If building the message throws, for instance because Owner or Staff is null,
					// the UUID is not registered, so the next call also reports no duplicate.
					try
					{
						StackTrace t = new StackTrace();
						string message = "TE Item UUID: " + entry.UUIDString + " is first added at " +
						                 System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " and External ID is " +
						                 entry.ExternalId.ToString();
						message = message + " Object ID: " + entry.GetHashCode().ToString();
						message = message + " Owner: " + entry.Owner.GetType().Name;
						if (entry.Owner is WorksheetStaff)
						{
							message = message + " Staff: " + entry.Staff.Id.ToString();
						}
						else
						{
							message += " Incomplete Worksheet ";
						}
						// Frame 1 of the stack trace is the method that called this check; only
						// its name is recorded.
						message = message + " Stack: " + t.GetFrame(1).GetMethod().Name;						
						_newGuidRegister.Add(entry.UUIDString,message);
					}
					catch
					{

					}					
					status = false;
				}
				else
				{
					// The status is set before the message is built, so a failure while building
					// it still reports a duplicate.
					status = true;
					try
					{
						StackTrace t = new StackTrace();
						string message = " TE Item UUID: " + entry.UUIDString + " attempts to be added at " +
									 System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " and External ID is " +
									 entry.ExternalId.ToString();
						message = message + "Object ID: " + entry.GetHashCode().ToString();
						message = message + " Owner: " + entry.Owner.GetType().Name;
						if (entry.Owner is WorksheetStaff)
						{
							message = message + " Staff: " + entry.Staff.Id.ToString();
						}
						else
						{
							message += " Incomplete Worksheet ";
						}


						message = message + " Stack: " + t.GetFrame(1).GetMethod().Name;
						String val = _newGuidRegister[entry.UUIDString];
						val = val + message; 
						LogHelper.LogError(val + message);
						_newGuidRegister[entry.UUIDString] = val; 
					}
					catch
					{

					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("SaveTimeEntry:UUID duplicated - Error", ex); 
			}
			return status;
		}
		/// <summary>
		/// Follows the same rules as IsTimeEntryUUIDDuplicated and shares the same register, so a
		/// UUID already registered by a time entry also counts as a duplicate here.
		/// </summary>
		public bool IsCostRecoveryUUIDDuplicated(CostRecovery entry)
		{
			bool status = false;
			try
			{
				if (entry == null) return status;
				if (entry.ExternalId != 0) return status;
				if (_newGuidRegister == null) return status;
				if (String.IsNullOrEmpty(entry.UUIDString)) return status;

				if (!_newGuidRegister.ContainsKey(entry.UUIDString))
				{
					try
					{
						StackTrace t = new StackTrace();
						string message = "CR Item UUID: " + entry.UUIDString + " is first added at " +
										 System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " and External ID is " +
										 entry.ExternalId.ToString();
						message = message + " Object ID: " + entry.GetHashCode().ToString();
						message = message + " Owner: " + entry.Owner.GetType().Name;
						if (entry.Owner is WorksheetStaff)
						{
							message = message + " Staff: " + entry.Staff.Id.ToString();
						}
						else
						{
							message += " Incomplete Worksheet ";
						}
						message = message + " Stack: " + t.GetFrame(1).GetMethod().Name;
						_newGuidRegister.Add(entry.UUIDString, message);
					}
					catch
					{
						
					}
					return false;
				}
				else
				{
					status = true; 
					try
					{
						StackTrace t = new StackTrace();
						string message = " CR Item UUID: " + entry.UUIDString + " attempts to be added at " +
									 System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " and External ID is " +
									 entry.ExternalId.ToString();
						message = message + "Object ID: " + entry.GetHashCode().ToString();
						message = message + " Owner: " + entry.Owner.GetType().Name;
						if (entry.Owner is WorksheetStaff)
						{
							message = message + " Staff: " + entry.Staff.Id.ToString();
						}
						else
						{
							message += " Incomplete Worksheet ";
						}
						message = message + " Stack: " + t.GetFrame(1).GetMethod().Name;
						String val = _newGuidRegister[entry.UUIDString];
						val = val + message;
						LogHelper.LogError(val + message);
						_newGuidRegister[entry.UUIDString] = val;
					}
					catch
					{

					}
				}                    
 
			}
			catch (Exception ex)
			{
				LogHelper.LogError("SaveCostRecovery:UUID duplicated - Error", ex);
			}
			return status;
		}
		/// <summary>
		/// Removes a UUID so that its next check starts fresh. A null or empty guid is ignored, and
		/// an unknown key is a no-op.
		/// </summary>
		public void RemoveGuidFromRegisteredList(string guid)
		{
			try
			{
				if (string.IsNullOrEmpty(guid)) return;
				_newGuidRegister.Remove(guid);
			}
			catch { }
		}
		#region TimeEntry
		public void NewTimeEntry()
		{			
			AddAndSelectNewTimeEntry(AddRowMethod.Default);				
		}
		public void NewTimeEntryWithLastMatter()
		{
			AddAndSelectNewTimeEntry(AddRowMethod.UseLastMatter);
		}
		public void NewTimeEntryCopy()
		{
			AddAndSelectNewTimeEntry(AddRowMethod.CopyCurrentEntry);
		}
		/// <summary>
		/// When no row could be added, nothing is selected.
		/// </summary>
		private void AddAndSelectNewTimeEntry(AddRowMethod method)
		{
            IRow row = AddTimeEntry(method);
			if (row != null)
			{
				SelectTimeEntry(row);
			}
		}
        /// <summary>
        /// Only a WorksheetStaff accepts new rows; for any other kind of active worksheet, this
        /// returns null.
        /// </summary>
        public IRow AddTimeEntry(AddRowMethod method)
		{
			WorksheetStaff ws = _worksheets.ActiveWorksheet as WorksheetStaff;
			if (ws == null) return null;
			return ws.AddTimeEntry(method);
		}
        /// <summary>
        /// Leaves the current cell first so the edit in progress ends before focus moves, then
        /// focuses the row and the column found at its FirstEmptyColumnIndex.
        /// </summary>
        public void SelectTimeEntry(IRow row)
		{
			LeaveTimeEntryCell();
			row.Focus();
			Columns[row.FirstEmptyColumnIndex].Focus();
		}
		public TimeEntries TimeEntries
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorkSheetData.TimeEntries;
				}
				catch (Exception ex)
				{
					LogHelper.LogError(ex);
					return null;
				}
			}
		}
		private void LeaveTimeEntryCell()
		{
			OnLeavingTimeEntryCell();
		}
		/// <summary>
		/// Invoiced entries, where AllowDelete is false, are refused with a warning. When the entry
		/// was created by someone else and WarnDeletingTimeEntry is on, the confirmation names the
		/// creator's username, or says "another user" if the staff id is unknown. Every other case
		/// gets the generic confirmation.
		/// </summary>
		private void DeleteActiveTimeEntry()
		{
			if (ActiveRow == null || ActiveUser == null) return;
			if (!ActiveRow.AllowDelete)
			{
				GiveWarning(string.Format("The selected time entry is already invoiced and cannot be deleted."), "Delete Time Entry");
				return;
			}
            TimeEntry timeEntry = (TimeEntry)ActiveRow;
			if (ActiveUser.Id != timeEntry.StaffEnteredById && UserSettings.WarnDeletingTimeEntry)
			{
				Staff staff = StaffMembers.GetById(timeEntry.StaffEnteredById);
				string staffName = staff != null ? staff.Username : "another user";
				string confirmation = string.Format("This entry was created by {0}. They may still be working on this slip, are you sure you want to delete it?", staffName);
				if (ShellNotificationProvider.GetConfirmation(confirmation, "Delete Time Entry"))					
					ActiveRow.Delete();
			}
			else if(ShellNotificationProvider.GetConfirmation("Are you sure you want to delete this time entry? ", "Delete Time Entry"))  
				ActiveRow.Delete();
		}
        /// <summary>
        /// Counts invoiced entries and entries created by other users in one pass. Any invoiced
        /// entry blocks the whole deletion. Otherwise the count of other users' entries changes the
        /// wording of the confirmation, whatever WarnDeletingTimeEntry is set to. For example, with
        /// 5 selected and 1 invoiced, a warning with "1" is shown and nothing is deleted; with 0
        /// invoiced and 2 by others, the confirmation mentions 2.
        /// </summary>
        private void DeleteMultipleTimeEntries(List<IRow> timeEntries)
		{
			int staffCounter = 0;
			int invoicedCounter = 0;
			if (ActiveUser == null || timeEntries == null) return;			
			for (int i = 0; i < timeEntries.Count; i++)
			{
				TimeEntry te = timeEntries[i] as TimeEntry;
				if (te == null) continue; 
				if (!te.AllowDelete)
				{
					invoicedCounter++; 
				}
                if (te.StaffEnteredById != ActiveUser.Id)
				{
					staffCounter++;					
				}
			}
			if (invoicedCounter != 0)
			{
				GiveWarning(string.Format("{0} of the selected time entries are already invoiced and cannot be deleted.",invoicedCounter.ToString()), "Delete Time Entry");
			}
			else if (staffCounter > 0)
			{
				string conformation = string.Format("{0} of the selected entries was created by different users. They may still be working on these slip, are you sure you want to delete the time entries?", staffCounter.ToString());
				if (ShellNotificationProvider.GetConfirmation(conformation, "Delete Time Entries"))
				{					
					for (int i = 0; i < timeEntries.Count; i++)
					{
                        TimeEntry te = timeEntries[i] as TimeEntry;
						if (te != null) te.Delete();
					}					
				}				
			}
			else 
			{
				string conformation = @"Are you sure you want to delete the selected time entries?";
				if (ShellNotificationProvider.GetConfirmation(conformation, "Delete Time Entry"))
				{				
					for (int i = 0; i < timeEntries.Count; i++)
					{
                        TimeEntry te = timeEntries[i] as TimeEntry;
						if (te != null) te.Delete();
					}					
				}
			}
		}
		/// <summary>
		/// A single selection that is also the active row, matched by UUIDString, goes to the
		/// single-entry path, which names the creator. Every other selection, including one
		/// selected row that is not active, goes to the multiple-entry path.
		/// </summary>
		public void DeleteSelectedTimeEntries()
		{
			bool isActiveSelected = false;
			if (ActiveUser == null) return;
			List<IRow> selectedEntries = ViewGrid.UserSelectedRows;
			if (selectedEntries == null) return;

			if (selectedEntries.Count == 0)
			{
				GiveWarning("There is no selected time entries to be deleted.", "Delete Time Entry");
				return;					
			}
			if (selectedEntries.Count == 1)
			{
                TimeEntry laSelectedEntry = selectedEntries[0] as TimeEntry;
				TimeEntry laActiveEntry = ViewGrid.ActiveRow as TimeEntry;
				if (laSelectedEntry != null && laActiveEntry != null )
				{
					//entry needs to have an id.
					if (laSelectedEntry.UUIDString == laActiveEntry.UUIDString)
						isActiveSelected = true;
				}
			}
			if (isActiveSelected)
			{
				DeleteActiveTimeEntry();
				return;
			}
			DeleteMultipleTimeEntries(selectedEntries);
		}
		/// <summary>
		/// Does nothing when the active row is not a TimeEntry.
		/// </summary>
		public void StartStopTimeEntryTimer()
		{
            TimeEntry timeEntry = ActiveRow as TimeEntry;
			if (timeEntry != null) timeEntry.StartStopTimer();
		}
		#endregion
		#region CostRecovery
		public void NewCostRecovery()
		{
			AddAndSelectNewCostRecovery(AddRowMethod.Default);
		}
		public void NewCostRecoveryWithLastMatter()
		{
			AddAndSelectNewCostRecovery(AddRowMethod.UseLastMatter);
		}
		public void NewCostRecoveryCopy()
		{
			AddAndSelectNewCostRecovery(AddRowMethod.CopyCurrentEntry);
		}
		private void AddAndSelectNewCostRecovery(AddRowMethod method)
		{
            IRow row = AddCostRecoveryRow(method);
			if (row == null) return;
			SelectCostRecovery(row);
		}
        public void SelectCostRecovery(IRow row)
		{
			LeaveCostRecoveryCell();
			row.Focus();
			CostRecoveryColumns[row.FirstEmptyColumnIndex].Focus();
		}
        /// <summary>
        /// As with time entries, only a WorksheetStaff accepts new cost recovery rows.
        /// </summary>
        public IRow AddCostRecoveryRow(AddRowMethod method)
		{
			WorksheetStaff ws = _worksheets.ActiveWorksheet as WorksheetStaff;
			if (ws == null) return null;
			return ws.AddCostRecoveryRow(method);
		}
		private void LeaveCostRecoveryCell()
		{
			OnLeavingCostRecoveryCell();
		}
		/// <summary>
		/// Follows the same routing as DeleteSelectedTimeEntries, using the cost recovery grid's
		/// selection and active row.
		/// </summary>
		public void DeleteCostRecovery()
		{
			if (ActiveUser == null) return;
            List<IRow> selectedEntries = CostRecoveryGridView.UserSelectedRows;
			if (selectedEntries == null) return;
			if (selectedEntries.Count == 0)
			{
				GiveWarning("There is no selected cost recoveries to be deleted.", "Delete Cost Recovery");
				return;
			}
			bool isActiveSelected = false;
			if (selectedEntries.Count == 1)
			{
				CostRecovery selectedEntry = selectedEntries[0] as CostRecovery;
				CostRecovery activeEntry = this.CostRecoveryGridView.ActiveRow as CostRecovery;
				if (selectedEntry != null && activeEntry != null)
				{
					//the entry needs to have an id.
					if (selectedEntry.UUIDString == activeEntry.UUIDString)
					{
						isActiveSelected = true;
					}
				}
			}
			if (isActiveSelected)
			{
				DeleteActiveCostRecovery();
				return;
			}
			DeleteMultipleCostRecovery(selectedEntries);
		}
		/// <summary>
		/// Applies the same rules as DeleteActiveTimeEntry, including reading the
		/// WarnDeletingTimeEntry setting.
		/// </summary>
		public void DeleteActiveCostRecovery()
		{
			if (CostRecoveryActiveRow == null || ActiveUser == null) return;
			if (!CostRecoveryActiveRow.AllowDelete)
			{
				GiveWarning("The selected cost recovery is already invoiced and cannot be deleted.", "Delete Time Entry");
				return;
			}
			CostRecovery costRecovery = (CostRecovery)(CostRecoveryActiveRow);
			if (ActiveUser.Id != costRecovery.StaffEnteredById && UserSettings.WarnDeletingTimeEntry)
			{
				Staff staff = StaffMembers.GetById(costRecovery.StaffEnteredById);
				string staffName = staff != null ? staff.Username : "another user";
				string confirmation = string.Format("This cost recovery was created by {0}. They may still be working on this slip, are you sure you want to delete it?", staffName);
				if (ShellNotificationProvider.GetConfirmation(confirmation, "Delete Cost Recovery"))
					CostRecoveryActiveRow.Delete();
			}
			else if (ShellNotificationProvider.GetConfirmation("Are you sure you want to delete this cost recovery? ", "Delete Cost Recovery"))
				CostRecoveryActiveRow.Delete();	
		}
        /// <summary>
        /// Applies the same rules as DeleteMultipleTimeEntries: any invoiced row blocks everything,
        /// and rows created by others only change the confirmation text.
        /// </summary>
        public void DeleteMultipleCostRecovery(List<IRow> lstSelectedRows)
		{
			int staffCounter = 0;
			int invoicedCounter = 0;
			if (ActiveUser == null || lstSelectedRows == null) return;
			for ( int i = 0; i < lstSelectedRows.Count; i++)
			{
				CostRecovery costRecovery = lstSelectedRows[i] as CostRecovery;
				if (costRecovery == null) continue;
				if (!costRecovery.AllowDelete)
				{
					invoicedCounter++;
				}
				if (costRecovery.StaffEnteredById != ActiveUser.Id)
				{
					staffCounter++;					
				}
			}
			if(invoicedCounter == 0)
			{
				string confirmation = "Are you sure you want to delete the selected cost recoveries?";
				if (staffCounter > 0)
				{
					confirmation = string.Format("{0} of the selected entries was created by different users. They may still be working on these slip, are you sure you want to delete the cost recoveries?", staffCounter.ToString());
				}
				if (ShellNotificationProvider.GetConfirmation(confirmation, "Delete Cost Recovery"))
				{
					for (int i = 0; i < lstSelectedRows.Count; i++)
					{
						CostRecovery costRecovery = (lstSelectedRows[i] as CostRecovery);
						if (costRecovery != null) costRecovery.Delete();
					}					
				}				
			}
			else 
			{
				GiveWarning(string.Format("{0} of the selected cost recoveries are already invoiced and cannot be deleted.", invoicedCounter.ToString()), "Delete Cost Recovery");
			}
		}
		#endregion
		#region Edit
		/// <summary>
		/// Sends the edit command to whichever grid matches the selected view name, which must
		/// equal "Time Entries" or "Cost Recoveries" exactly, with case counting. Nothing happens
		/// when that grid has no active row or another view is shown. Cut, Copy, Paste and
		/// SelectAllText follow the same pattern.
		/// </summary>
		public void Undo()
		{
			string vb = SelectedViewBar;
			if (vb.Equals("Time Entries"))
			{
				IRow et = this.ViewGrid.ActiveRow;
				if (et == null) return;
				this.ViewGrid.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Undo));
			}
			else if (vb.Equals("Cost Recoveries"))
			{
				IRow pdf = CostRecoveryGridView.ActiveRow;
				if (pdf == null) return;
				CostRecoveryGridView.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Undo));
			}
		}
		public void Cut()
		{
			string vb = SelectedViewBar;
			if (vb.Equals("Time Entries"))
			{
				IRow et = this.ViewGrid.ActiveRow;
				if (et == null) return;
				this.ViewGrid.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Cut));
			}
			else if (vb.Equals("Cost Recoveries"))
			{
				IRow pdf = CostRecoveryGridView.ActiveRow;
				if (pdf == null) return;
				CostRecoveryGridView.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Cut));
			}
		}
		public void Copy()
		{
			string vb = SelectedViewBar;
			if (vb.Equals("Time Entries"))
			{
				IRow et = this.ViewGrid.ActiveRow;
				if (et == null) return;
				this.ViewGrid.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Copy));
			}
			else if (vb.Equals("Cost Recoveries"))
			{
				IRow pdf = CostRecoveryGridView.ActiveRow;
				if (pdf == null) return;
				CostRecoveryGridView.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Copy));
			}
		}
		public void Paste()
		{
			string vb = SelectedViewBar;
			if (vb.Equals("Time Entries"))
			{
				IRow et = this.ViewGrid.ActiveRow;
				if (et == null) return;
				this.ViewGrid.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Paste));
			}
			else if (vb.Equals("Cost Recoveries"))
			{
				IRow pdf = CostRecoveryGridView.ActiveRow;
				if (pdf == null) return;
				CostRecoveryGridView.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.Paste));
			}
		}
		public void SelectAllText()
		{
			string vb = SelectedViewBar;
			if (vb.Equals("Time Entries"))
			{
				IRow et = this.ViewGrid.ActiveRow;
				if (et == null) return;
				this.ViewGrid.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.SelectAll));
			}
			else if (vb.Equals("Cost Recoveries"))
			{
				IRow pdf = CostRecoveryGridView.ActiveRow;
				if (pdf == null) return;
				CostRecoveryGridView.OnEditSelectedCellText(new EditTextArgs(EditTextMethod.SelectAll));
			}
		}
		#endregion
		#region Views
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnTextChanged();
			}
		}
		/// <summary>
		/// Returns the active worksheet's views, or null (logged) when there is no active
		/// worksheet.
		/// </summary>
		public Views Views
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorksheetGridViews;
				}
				catch (Exception ex)
				{
					LogHelper.LogError(ex);
					return null;
				}
			}
		}
		private void OnTextChanged()
		{
			if (TextChanged != null) TextChanged(this, new EventArgs());
		}
		#endregion
		#region Connection & Directories
		/// <summary>
		/// Looks for a running process by two partial names in turn and passes the path found to
		/// AccDocTaskManager. A null result from both lookups means neither is running, and the
		/// user is warned instead.
		/// </summary>
		public void OpenMatterInLeapDocs()
		{
			string livePath = ProcessHelper.FindProcessByPartialName("LEAP Documents");
			if (livePath == null)
			{
				livePath = ProcessHelper.FindProcessByPartialName("LEAP Office Documents");
				if (livePath == null)
				{
					GiveWarning("Unable to open matter in LEAP Documents. Please start LEAP Documents.", "Communication Error (LEAP Documents)");
					return;
				}
			}
			AccDocTaskManager.OpenMatterInLeapDocs(livePath);
		}
		/// <summary>
		/// Follows the same two-name lookup as OpenMatterInLeapDocs, for the accounting process.
		/// </summary>
		public void OpenMatterInLeapAccounting()
		{
			string livePath = ProcessHelper.FindProcessByPartialName("LEAP Accounting");
			if (livePath == null)
			{
				livePath = ProcessHelper.FindProcessByPartialName("LEAP Office Accounting");
				if (livePath == null)
				{
					GiveWarning("Unable to open matter in LEAP Accounting. Please start LEAP Accounting.", "Communication Error (LEAP Accounting)");
					return;
				}
			}
			AccDocTaskManager.OpenMatterInLeapAccounting(livePath);
		}
		public void OpenTimeAndFeesAnalysisInLeapAccounting()
		{
			string livePath = ProcessHelper.FindProcessByPartialName("LEAP Accounting");
			if (livePath == null)
			{
				livePath = ProcessHelper.FindProcessByPartialName("LEAP Office Accounting");
				if (livePath == null)
				{
					GiveWarning("Unable to open time and fees analysis in LEAP Accounting. Please start LEAP Accounting.", "Communication Error (LEAP Accounting)");
					return;
				}
			}
			AccDocTaskManager.OpenTimeAndFeesAnalysisInLeapAccounting(livePath);
		}
		#endregion
		#region Entries Setup
		/// <summary>
		/// These helpers use local DateTime.Now, so "today" follows the machine's clock and time
		/// zone.
		/// </summary>
		public void TodayClick()
		{
			DateFilter.SetDay(DateTime.Now);
		}
		public void ThisWeekClick()
		{
			DateFilter.SetWeek(DateTime.Now);
		}
		public void ThisMonthClick()
		{
			DateFilter.SetMonth(DateTime.Now);
		}
		/// <summary>
		/// DateTime.MinValue from the picker is taken to mean no date was chosen, and the filter is
		/// left as it was.
		/// </summary>
		public void CustomDateClick()
		{
			DateTime selectedDate = DateSelectionProvider.SelectDate();
			if (selectedDate != DateTime.MinValue) DateFilter.SetDay(selectedDate);
		}
		/// <summary>
		/// A null range means nothing was chosen, and the filter is left as it was.
		/// </summary>
		public void CustomDateRangeClick()
		{
			DateTimeRange range = DateSelectionProvider.SelectDateRange();
			if (range != null) DateFilter.SetRange(range.Start, range.End);
		}
		#endregion
		#region File
		/// <summary>
		/// Takes authentication from the server preferences when connected, from ServerSettings
		/// when only the other connection is up, and otherwise throws into the catch, which shows a
		/// generic warning. The Base64 text is appended to a fixed address and opened in the
		/// default browser; an empty encoding gives the "invalid" warning. The browser path is read
		/// outside the try, so a failure there reaches the caller.
		/// </summary>
		public void OpenWikiHelpLink()
		{
			string browserPath = GeneralUtilities.GetDefaultBrowserPath();
			try
			{
				LeapWikiAuthentication authentication;
				string encodedText;
				if (LogOnManager.IsConnected)
				{
					LaPreferences serverPreferences = LaDataProvider.FetchPreferences();
					authentication = LeapWikiAuthentication.FromServerPreferences(serverPreferences);
				}
				else if (LogOnManager.IsLtsConnected)
				{
					authentication = LeapWikiAuthentication.FromServerSettings(this.ServerSettings);
				}
				else
				{
					throw new InvalidOperationException("Could not locate authentication details");
				}
				encodedText = authentication.GetBase64Encoded();
				if (!string.IsNullOrEmpty(encodedText))
				{
					string link = string.Format("{0}{1}", "https://www.vendor.example/wiki.aspx?access=", encodedText);
					Process.Start(browserPath, link);
				}
				else
				{
					GiveWarning("LEAP Wiki Authentication is invalid...", "Unable to open Wiki Help...");
				}
			}
			catch (Exception)
			{
				GiveWarning("Unable to open Wiki Help...", "Unable to open Wiki Help...");
			}
		}
		/// <summary>
		/// Always builds authentication from ServerSettings, whatever the connection state.
		/// </summary>
		public void OpenLogSupportCall()
		{
			string browserPath = GeneralUtilities.GetDefaultBrowserPath();
			try
			{
				string encodedText = CherwellAuthentication.FromServerSettings(this.ServerSettings).GetBase64Encoded();
				if (!string.IsNullOrEmpty(encodedText))
				{
					string link = string.Format("{0}{1}", "https://www.vendor.example/NhdPortal.aspx?access=", encodedText);
					Process.Start(browserPath, link);
				}
				else
				{
					GiveWarning("LEAP Authentication is invalid...", "Unable to log a Support Call...");
				}
			}
			catch (Exception)
			{
				GiveWarning("Unable to log a Support Call...", "Unable to log a Support Call...");
			}
		}
		/// <summary>
		/// Requires CanViewOthers. It remembers whether the time entry grid was selected before
		/// opening, so the new worksheet shows the same kind of view. It also adds the
		/// EnteredByInitials column when it is not visible, passing 83 to GetColumn.
		/// </summary>
		public void NewWorksheet()
		{
			if (!ActiveUser.CanViewOthers)
			{
				GiveWarning("You do not have permission to view other staff members' time activities", "Authorization Error");
				return;
			}
			if (Worksheets == null) return;
			Staff staff = FindProvider.FindStaff(true);
			if (staff == null) return;
			bool isTimeEntryActive = ViewGrid != null && ViewGrid.IsSelected;
			if (!Columns.VisibleColumns.Contains("EnteredByInitials"))
				Columns.Add(ColumnSource.GetColumn(Columns, "EnteredByInitials", 83));
			Worksheets.OpenStaffWorksheet(staff);
			if (WorksheetViewBar != null)
			{
				if (isTimeEntryActive)
					WorksheetViewBar.ChangeToTimeEntryView();
				else
					WorksheetViewBar.ChangeToCostRecoveryView();
			}
		}
		/// <summary>
		/// Only a staff worksheet is deleted; other kinds of active worksheet are left open.
		/// </summary>
		public void CloseWorksheet()
		{
			Worksheet worksheet = Worksheets.ActiveWorksheet as WorksheetStaff;
			if (worksheet != null) worksheet.Delete();
		}
		/// <summary>
		/// The dialog opens with Selection chosen as the range. The range the user confirms picks
		/// Selected or All, and the view name picks cost recoveries, with any other name printing
		/// time entries. The dialog is owned by MainForm when one is set.
		/// </summary>
		public void Print()
		{
			System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
			printDialog.AllowSelection = true;
			printDialog.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.Selection;
			string viewName = Views.ViewSelected != null ? Views.ViewSelected.Name : string.Empty;
			printDialog.UseEXDialog = true;
			try
			{
                DialogResult dr = DialogResult.None;
                if (MainForm != null)
                {
                    dr = printDialog.ShowDialog(MainForm);
                }
                else
                {
                    dr = printDialog.ShowDialog();
                }
				if (dr == DialogResult.OK)
				{
					if (printDialog.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.Selection)
					{
						if (viewName.Equals("Cost Recoveries"))
						{
							PrintCostRecovery(PrintStyle.MemoStyle, PrintSelection.Selected, printDialog.PrinterSettings);
						}
						else
						{
							PrintTimeEntries(PrintStyle.MemoStyle, PrintSelection.Selected, printDialog.PrinterSettings);
						}
					}
					else if (viewName.Equals("Cost Recoveries"))
					{
						PrintCostRecovery(PrintStyle.MemoStyle, PrintSelection.All, printDialog.PrinterSettings);
					}
					else
					{
						PrintTimeEntries(PrintStyle.MemoStyle, PrintSelection.All, printDialog.PrinterSettings);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Failed to print selected slips", ex);
				GiveWarning("Error has been detected while printing the slips......", "Print Error");
			}
		}
		public void PrintTimeEntriesSilent()
		{
			PrintTimeEntries(PrintSelection.Selected);
		}
		public void PrintSilentCostRecovery()
		{
			PrintCostRecovery(PrintSelection.Selected);
		}
		#endregion
		#endregion
		#region Internal properties
		/// <summary>
		/// A new value is generated per process, when the singleton is built.
		/// </summary>
		private readonly Guid _timesheetGuid = Guid.NewGuid();
		public Guid TimesheetGuid
		{
			get { return _timesheetGuid; }
		}
		public bool HasSynchroniseRequestSent { get; set; }
		public string CreateNewRecordCommand { get; set; }
		/// <summary>
		/// Static initialisation creates the singleton on the first use of the type; an exception
		/// thrown by the constructor would surface as a TypeInitializationException.
		/// </summary>
		private static readonly Application _instance = new Application();
		public static Application Instance
		{
			get { return _instance; }
		}
		public string UserAddingTimeEntry { get; set; }
		public string UserAddingCostRecovery { get; set; }
		public LaNewServerSetting NewServerSettings
		{
			get { return _newServerSetting; }
		}
		#endregion
		#region Private properties
		public UserSettingsService UserSettingsService
		{
			get { return _userSettingsService; }
		}
		public AutoTextCollection AutoTextCollection
		{
			get { return _autoTextCollection; }
		}
		public Matters Matters
		{
			get { return _matters; }
		}
		public CostRecoveries CostRecoveries
		{
			get
			{
				try
				{
					return _worksheets.ActiveWorksheet.WorkSheetData.CostRecoveries;
				}
				catch (Exception ex)
				{
					LogHelper.LogError(ex);
					return null;
				}
			}
		}
		internal MatterTypes MatterTypes
		{
			get { return _matterTypes; }
		}
		internal MatterCategories MatterCategories
		{
			get { return _matterCategories; }
		}
		public StaffMembers StaffMembers
		{
			get { return _staffMembers; }
		}
		internal Clients Clients
		{
			get { return _clients; }
		}
		public Tasks Tasks
		{
			get { return _tasks; }
		}
		public Profiles Profiles
		{
			get { return _taskProfiles; }
		}
		public Columns Columns
		{
			get { return _columns; }
		}
		public CostRecoveryColumns CostRecoveryColumns
		{
			get { return _costRecoveryColumns; }
		}
		public Worksheets Worksheets
		{
			get { return _worksheets; }
		}
		internal SpecialFees SpecialFees
		{
			get { return _specialFees; }
		}
		internal ClientSpecialFees ClientSpecialFees
		{
			get { return _clientSpecialFees; }
		}
        public PaymentMethods PaymentMethods
        {
            get { return _paymentMethods; }
        }
        public BillingRateName BillingRateNames
        {
            get { return _billingRateNames; }
        }
		#endregion
		#region Public properties
		public ServerSettings ServerSettings
		{
			get { return _serverSettings; }
		}
		/// <summary>
		/// Builds a new object on every read. Without server settings, it stays empty. FirmCode
		/// goes through int.Parse, so non-numeric text throws to the caller.
		/// </summary>
		public DataObjects.Server.Authentication Authentication
		{
			get
			{
				DataObjects.Server.Authentication authentication = new DataObjects.Server.Authentication();
				ServerSettings serverSetting = _serverSettings;
				if (serverSetting != null && serverSetting.TimesheetServer != null)
				{
					authentication.FirmCode = int.Parse(serverSetting.FirmCode);
					authentication.UserName = serverSetting.TimesheetServer.UserName;
					authentication.Password = serverSetting.TimesheetServer.UnencryptPassword;
				}
				return authentication;
			}
		}      
		/// <summary>
		/// A server connection uses PortNumber and any other connection uses PortNumberClient; a
		/// missing settings file or a value of 0 or less falls back to 8039. For example, a server
		/// connection with PortNumber 0 gives 8039.
		/// </summary>
		public int LacPortNumber
		{
			get
			{
				const int portNumber = 8039; 
				if (LaLocalSettings == null) return portNumber;
				if (LaLocalSettings.IsServerConnection)
				{
					if (LaLocalSettings.PortNumber > 0) return LaLocalSettings.PortNumber;
				}
				else 
					if (LaLocalSettings.PortNumberClient > 0) return LaLocalSettings.PortNumberClient;
				return portNumber;
			}
		}
		/// <summary>
		/// Read through the service on every access rather than cached here.
		/// </summary>
		public UserSettings UserSettings
		{
			get { return _userSettingsService.UserSettings; }
		}
		internal int DefaultUnitLength
		{
			get { return _serverSettings.DefaultUnitLength; }
		}
		/// <summary>
		/// Errors raised by LogOnManager are logged and give null.
		/// </summary>
		public Staff ActiveUser
		{
			get
			{
				try
				{
					return LogOnManager.ActiveUser;
				}
				catch (Exception ex)
				{
					LogHelper.LogError("Application:ActiveUser - Unable to get the active user.", ex);
					return null;
				}
			}
		}
        /// <summary>
        /// Unlike ViewGrid, these four getters have no try/catch, so a missing active worksheet
        /// reaches the caller as an exception.
        /// </summary>
        public IRow CostRecoveryActiveRow
		{
			get
			{
				return _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid.ActiveRow;
			}
		}
		public Column CostRecoveryActiveColumn
		{
			get
			{
				return _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid.ActiveColumn;
			}
		}
        public IRow ActiveRow
		{
			get
			{
				return _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow;
			}
		}
		public Column ActiveColumn
		{
			get
			{
				return _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn;
			}
		}
		public string ServerSettingsPath
		{
			// Kept in the application data directory, while LaLocalSettingsPath points into the
			// user's temp folder.
			get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "serverSettings.xml"); }
		}
		public string LaLocalSettingsPath
		{
			get { return Path.Combine(Path.GetTempPath(), "LeapAccounting_Prefs.xml"); }
		}
		private LaLocalSettings _laLocalSettings; 
		/// <summary>
		/// Loaded lazily and cached after the first successful read, so later edits to the file are
		/// not seen. While the file is absent, it returns null and checks again on the next access.
		/// </summary>
		public LaLocalSettings LaLocalSettings
		{
			get
			{
				if (_laLocalSettings == null)
				{
					if (!File.Exists(LaLocalSettingsPath))
						return null;
					_laLocalSettings = XmlHelper.GetXmlConfiguration<LaLocalSettings>(LaLocalSettingsPath);
				} 
				return _laLocalSettings;
			}
		}
        public DataProvider DataProvider
        {
            get
            {
                return _dataProvider;
            }
        }
        public LaDataProvider LaDataProvider
        {
            get
            {
                return _laDataProvder;
            }
        }
        public DataObjects.Server.LtsDataProvider LtsDataProvider
        {
            get
            {
                return _ltsDataProvider;
            }
        }
		public DateSelectionProvider DateSelectionProvider
		{
			get { return _dateSelectionProvider; }
		}
		public FindProvider FindProvider
		{
			get { return _findProvider; }
		}
		public SetupProvider SetupProvider
		{
			get { return _setupProvider; }
		}
		public ShellNotificationProvider ShellNotificationProvider
		{
			get { return _shellNotificationProvider; }
		}
		public ConfigurationProvider ConfigurationProvider
		{
			get { return _configurationProvider; }
		}
		public HelpProvider HelpProvider
		{
			get { return _helpProvider; }
		}
		public PrintProvider PrintProvider
		{
			get { return _printProvider; }
		}
		public OptionsProvider OptionsProvider
		{
			get { return _optionsProvider; }
		}
		public ErrorProvider ErrorProvider
		{
			get { return _errorProvider; }
		}
        public ServerSettingProvider ServerSettingProvider
		{
            get { return _serverSettingsProvider; }
		}
		public DownloadOptionProvider DownloadOptionProvider
		{
			get { return _downloadOptionProvider; }
		}
		public AccDocTaskManager AccDocTaskManager
		{
			get { return _accDocTaskManager; }
		}
		public LogOnManager LogOnManager
		{
			get { return _logonManager; }
		}
		public ServerDetector ServerDetector
		{
			get { return _serverDetector; }
		}
		public PrerequisiteChecker PrerequisiteChecker
		{
			get { return _prerequisiteChecker; }
		}
		#region File
		public MenuBar MenuBar
		{
			get { return _menuBar; }
		}
		public StatusBar StatusBar
		{
			get { return _statusBar; }
		}
		public WorksheetBar WorksheetBar
		{
			get { return _worksheetBar; }
		}
		public ViewBar WorksheetViewBar
		{
			get { return _viewBar; }
		}
		public ToolBar ToolBar
		{
			get { return _toolBar; }
		}
		#endregion
		#region Entries Setup
		public DateFilter DateFilter
		{
			get { return _dateFilter; }
		}
		#endregion
		public bool IsMainFormShown
		{
			get
			{
				return _isMainFormShown;
			}
			set 
			{ _isMainFormShown = value; }
		}
		#endregion
		#region Data Property
		public bool Initialised
		{
			get { return _initialised; }
		}
		public bool FirstSynchronisationCompleted
		{
			get { return _firstSynchronisationCompleted; }
			set { _firstSynchronisationCompleted = value; }
		}
		public bool IsDatabaseReady
		{
			get { return _isDatabaseReady; }
			set { _isDatabaseReady = value; }
		}
		#endregion
	}
}

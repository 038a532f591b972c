/*
 * Authenticates the timesheet user once the staff list loads, first by auto log on and then
 * through a login panel loop. The loop checks credentials against the LAC server, the PTS server
 * or the local staff records, depending on the detected server status. Setting the active user
 * starts a background thread that retries every two seconds until it gets a positive connection
 * id. That id goes into the LAC or PTS slot, whose setters raise ConnectionChanged and start a
 * synchronisation on the first move from not connected to connected. The IsLoggingIn flag on the
 * shared ServerDetector keeps a second logon from starting while one runs. The UpdateLocalDataFile
 * methods compare server sequence numbers with locally stored sync numbers and, on a mismatch, let
 * the user wipe and resynchronise or switch to lock-out mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Leap.SvcLib.Timesheet;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

namespace Leap.Timesheet.ObjectModel
{
	public class LogOnManager
	{
		/// <summary>
		/// Passed as the connection id when the parameterless UpdateLocalDataFileForLAC fetches
		/// sequence numbers, instead of the current ConnectionId.
		/// </summary>
		private const int _masterConnectionId = -666;

		public event EventHandler Authenticated;
		public event EventHandler ConnectionChanged;
		
		private readonly Application _application;
		
		private Staff _activeUser;
		/// <summary>
		/// For both ids, zero or below counts as not connected, and failed or offline logons store
		/// -1.
		/// </summary>
		private int _connectionId;
		private int _ltsConnectionId;
		
		private Thread _logOnThread;

		/// <summary>
		/// Hooks the staff Loaded event to start authentication and the server detection event to
		/// restart logon, so it must be constructed before the staff list finishes loading.
		/// </summary>
		public LogOnManager(Application application)
		{
			_application = application;
			
			_application.StaffMembers.Loaded += delegate { OnUsersLoaded(); };
			_application.ServerDetector.ServerDetectedChanged += OnServerDetectedChanged;
		}

		public Staff ActiveUser
		{
			get { return _activeUser; }
			// Each assignment raises Authenticated, even when the same user is set again, and may
			// start a background logon.
			private set
			{
				_activeUser = value;
				OnAuthenticated();
			}
		}

		public int ConnectionId
		{
			get { return _connectionId; }
			// ConnectionChanged fires on every assignment, but Synchronize runs only on a move
			// from not connected to connected. For example, -1 to 42 synchronises, while 42 to 43
			// and 42 to -1 do not.
			set
			{
				var previous = _connectionId;
				_connectionId = value;
				OnConnectionChanged();

				if (previous <= 0 && _connectionId > 0)
				{
					_application.Synchronize();
				}
			}
		}

		public bool IsConnected
		{
			get { return ConnectionId > 0; }
		}

		public int LtsConnectionId
		{
			get { return _ltsConnectionId; }
			// Follows the same rule as ConnectionId for the PTS connection and raises the same
			// ConnectionChanged event.
			set
			{
				var previous = _ltsConnectionId;
				_ltsConnectionId = value;
				OnConnectionChanged();

				if (previous <= 0 && _ltsConnectionId > 0)
				{
					_application.Synchronize();
				}
			}
		}

		public bool IsLtsConnected
		{
			get { return LtsConnectionId > 0; }
		}

		
		private ServerDetector ServerDetector
		{
			get { return _application.ServerDetector; }
		}
	
		/// <summary>
		/// While IsLoggingIn is set, new requests are ignored, and LogOn's finally block clears it.
		/// Any earlier logon thread is aborted before the replacement starts.
		/// </summary>
		private void StartLogOn()
		{		
			if (ServerDetector.IsLoggingIn)
			{
				return;
			}

			ServerDetector.IsLoggingIn = true;

			if (_logOnThread != null)
			{
				_logOnThread.Abort();
			}

			_logOnThread = new Thread(ExecuteLogOn);
			_logOnThread.Start();
		}

		/// <summary>
		/// Runs on the background thread. A licence failure warns and quits the application, an
		/// abort ends quietly, and any other error is only logged.
		/// </summary>
		private void ExecuteLogOn()
		{
			try
			{
				if (ServerDetector.ServerStatus!=ServerStatus.OFFLINE)
				{
					LogOn();
				}
			}
			catch (ThreadAbortException)
			{
				// This will happen if the thread is explicitly stopped by calling Thread.Abort() on inprogress thread.
			}
			catch (LicenseException)
			{
				_application.GiveWarning("You have exceeded the maximum user limit for your license. Now exiting...", "Licensing Error");
				_application.Quit();
			}
			catch (Exception ex)
			{
				// All other exceptions will be handled here.
				LogHelper.LogError("Error occurs when logon: ", ex);
			}
		}
		
		private void LogOn()
		{
			try
			{	
			    var userName = string.Empty;
			    var txtpassword = string.Empty;
					// Credentials come from the active user only when auto log on is off.
					// Otherwise LAC attempts start with empty strings and LogOnLAC falls back to
					// the active user's stored credentials.
					if (!_application.ServerSettings.AutoLogOn && ActiveUser!=null)
					{
              userName = ActiveUser.Username;
							txtpassword = Cryptography.Decrypt(ActiveUser.Password);
					}
                    
				// Starting at -1 guarantees at least one attempt while the server is not offline.
				var committedConnectionId = -1;	
				// With a status other than LAC, PTS or OFFLINE, the loop makes no attempt and just
				// waits.
				while (committedConnectionId <= 0 && ServerDetector.ServerStatus != ServerStatus.OFFLINE)
				{
					if (ServerDetector.ServerStatus == ServerStatus.LAC)
					{	
						committedConnectionId = LogOnLAC(userName, txtpassword);
					}
					else if (ServerDetector.ServerStatus == ServerStatus.PTS)
					{
						committedConnectionId = LogOnPTS();
					}
					
					// The pause also runs after a successful attempt, so a new id is stored about
					// two seconds after it arrives.
					Thread.Sleep(2000);
				}			
				// The status is read again here, so the id goes to whichever server is current
				// now. Both ids are set to -1 if the server went offline.
				if (ServerDetector.ServerStatus == ServerStatus.LAC)
				{	
					ConnectionId = committedConnectionId;
				}
				else if (ServerDetector.ServerStatus == ServerStatus.PTS)
				{
					LtsConnectionId = committedConnectionId;
				}
				else
				{
					LtsConnectionId = -1;
					ConnectionId = -1;
				}
			}
			catch (LicenseException)
			{
				_application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
				_application.Quit();
			}
			finally
			{
				ServerDetector.IsLoggingIn = false;
			}
		}

		/// <summary>
		/// Makes two attempts with the active user's decrypted password and the machine name, so
		/// ActiveUser must be set. It returns -1 when both attempts give no response.
		/// </summary>
		private int LogOnPTS()
		{
			_application.ReportStatus("Logging in to PTS Server.");
			var logOnResponse = _application.LtsDataProvider.LogOn(_application.Authentication, ActiveUser.Username, Cryptography.Decrypt(ActiveUser.Password), Environment.MachineName);
			if (logOnResponse==null)
			{
				logOnResponse = _application.LtsDataProvider.LogOn(_application.Authentication, ActiveUser.Username, Cryptography.Decrypt(ActiveUser.Password), Environment.MachineName);
			}
			
			if (logOnResponse == null)
			{
				_application.ReportStatus("Unable to log in to PTS Server.");
				return -1;
			}
			_application.ReportStatus(string.Empty);
			return logOnResponse.ConnectionId;
		}

		/// <summary>
		/// Tries the supplied credentials first, then the active user's stored credentials. The
		/// error reported is the provider's message from the last attempt, or a fixed message when
		/// there is no active user.
		/// </summary>
		private int LogOnLAC(string username, string password)
		{
			_application.ReportStatus("Logging in to LEAP Accounting Server.");
			var logOnResponse = _application.LaDataProvider.LogOn(username, password, Environment.MachineName);

			var errorMessage = _application.LaDataProvider.ErrorMessage;
			if (logOnResponse == null)
			{
				if (ActiveUser != null)
				{
					logOnResponse = _application.LaDataProvider.LogOn(ActiveUser.Username, Cryptography.Decrypt(ActiveUser.Password), Environment.MachineName);
					errorMessage = _application.LaDataProvider.ErrorMessage;
				}
				else
				{
					errorMessage = "The active user is not detected.";
				}
			}

			if (logOnResponse == null)
			{
				_application.ReportStatus(errorMessage);
				return -1;
			}
			_application.ReportStatus(string.Empty);
			return logOnResponse.ConnectionId;
		}

		private void OnUsersLoaded()
		{
			Authenticate();
		}
		
		/// <summary>
		/// Starts a logon only when the server now detected has no positive connection id of its
		/// own.
		/// </summary>
		private void OnServerDetectedChanged(object sender, EventArgs e)
		{
			if (ConnectionId <= 0 && ServerDetector.ServerStatus==ServerStatus.LAC)
			{
				StartLogOn();
			}
			else if (LtsConnectionId <= 0 && ServerDetector.ServerStatus == ServerStatus.PTS)
			{
				StartLogOn();
			}
		}
		
		/// <summary>
		/// Errors are logged, not thrown, and the connection ids are left unchanged.
		/// </summary>
		public void LogOff()
		{
			try
			{
				if (_application.LaDataProvider != null && ActiveUser != null)
				{	
					_application.LaDataProvider.LogOff(ActiveUser.ExternalId);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError(ex);
			}
		}

		private void Authenticate()
		{
			// User stays null unless auto log on succeeds; before the loop it is preset to the
			// default staff member, whose name only pre-fills userName.
			Staff user = null;
			
			if (_application.ServerSettings.AutoLogOn)
			{
				user = AutoLogOn();
			}		
      
			if (user == null)
			{
        var userName = string.Empty;
			  var txtpassword = string.Empty;
				if (_application.StaffMembers.Default != null)
				{
					user = _application.StaffMembers.Default;
					userName = user.Username ;
				}				
				
				// Repeats until a branch succeeds and reaches the break, or the panel returns null
				// and the application quits. Each credential failure warns and continues, which
				// shows the panel again.
				while (true)
				{
					_application.StartupUI.UpdateProgressBar(70, string.Empty);

					var logInCredentials = _application.StartupUI.ShowLogInPanel();

					if (logInCredentials == null)
					{
						_application.Quit();
						return;
					}

					_application.StartupUI.UpdateProgressBar(80, "Loading Staff Profiles...");
					userName = logInCredentials.UserName;
					txtpassword = logInCredentials.Password;

					try
					{
						if (ServerDetector.ServerStatus == ServerStatus.LAC)
						{	
							var logOnResponse = _application.LaDataProvider.LogOn(userName, txtpassword, Environment.MachineName);
							if (logOnResponse != null)
							{
								ConnectionId = logOnResponse.ConnectionId;
								user = EntityTranslatorService.Translate(logOnResponse.LaStaff);
								ServerDetector.ServerStatus = ServerStatus.LAC;
							}
							else
							{
								_application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
								continue;
							}
						}
						else if (ServerDetector.ServerStatus == ServerStatus.PTS)
						{
							bool isPortable = false;
							// On PTS, a portable firm is checked against the server and any other
							// firm against local staff records.
							isPortable = _application.LtsDataProvider.GetFirmPortability(_application.ServerSettings.FirmCodeInt);
							
							if (isPortable)
							{
								LaLogOnResponse logOnResponse = _application.LtsDataProvider.LogOn(_application.Authentication, userName, txtpassword, Environment.MachineName);
								if (logOnResponse != null)
								{
									LtsConnectionId = logOnResponse.ConnectionId;
									user = EntityTranslatorService.Translate(logOnResponse.LaStaff);
									ServerDetector.ServerStatus = ServerStatus.PTS;
								}
								else
								{
									_application.GiveWarning("Unknown username or password.", "Authentication Error");
									continue;
								}
							}
							else
							{
								// Local checks compare the encrypted form of the typed password
								// with the stored value.
								user = _application.StaffMembers.GetByUsernameAndPassword(userName, Cryptography.Encrypt(txtpassword));
								if (user == null)
								{
									_application.GiveWarning("Unknown username or password.", "Authentication Error");
									continue;
								}
							}
						}
						else
						{
							user = _application.StaffMembers.GetByUsernameAndPassword(userName, Cryptography.Encrypt(txtpassword));
							if (user == null)
							{
								_application.GiveWarning("Unknown username or password.", "Authentication Error");
								continue;
							}
						}
					}
					catch (LicenseException)
					{
						_application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
						_application.Quit();
					}
					catch (System.Net.WebException)
					{
						// The server is not available. So, try to find the user in the local database.
						var allusers = _application.StaffMembers.ToList();
						// The username match ignores case, but the encrypted password must match
						// exactly. For example, "Admin" matches a stored "admin" only if the
						// encrypted passwords are equal.
						var localuser = allusers.Find(staff => string.Compare(staff.Username, userName, true) == 0 && string.Compare(staff.Password, Cryptography.Encrypt(txtpassword)) == 0);

						if (localuser != null)
						{
							// The LAC check comes first, so at most one id is marked -1.
							if(_application.ServerDetector.ServerDetected)
							{
								ConnectionId = -1;
							}
							else if(_application.ServerDetector.LtsServerDetected)
							{
								LtsConnectionId = -1;
							}
							user = localuser;
						}
						else
						{
							_application.GiveWarning("Unknown username or password.", "Authentication Error");
							continue;
						}
					}

					
					break;
				}
			}

			// Only reached here with no user if the loop ended without any branch setting one.
			if (user == null)
			{
				_application.GiveWarning("Can not validate user. Please verify that you have LEAP Accounting running.", "LEAP Accounting is not running");
				_application.Quit();
			}

			// Check if the user is known on this machine. This will fail if the user account was added
			// on the server and the staff information are not synchronised for this user's timesheet yet.
			var tsuser = _application.StaffMembers.GetByExternalId(user.ExternalId);
			// A user who signed in through a server but has no local record is added to the local
			// staff list and then used as the active user.
			if (tsuser == null)
			{
				_application.StaffMembers.Add(user);
				tsuser = user;
			}
			
			// ActiveUser is set before the detector starts because LogOnPTS, reached through
			// detector change events, reads it. Setting it also starts a background logon while
			// ConnectionId is not positive.
			ActiveUser = tsuser;
			_application.Text = "LEAP Timesheet v10, " + ActiveUser.Username;

			LogHelper.LogInfo("User Login: " + ActiveUser.Username);
			
			ServerDetector.Start();
		}
		
		
		/// <summary>
		/// A method to log in the user based on computer name.
		/// </summary>
		/// <returns>Returns staff if log in is successful, else returns null.</returns>
		private Staff AutoLogOn()
		{	
			try
			{
				switch (ServerDetector.ServerStatus)
				{
					case ServerStatus.LAC:
						// Sends the Windows user name with an empty password. On success it stores
						// the LAC connection id and returns the staff translated from the
						// response.
						LaLogOnResponse laResponse = _application.LaDataProvider.LogOn(Environment.UserName, "", Environment.MachineName);
						if (laResponse != null)
						{		
							var laUser = EntityTranslatorService.Translate(laResponse.LaStaff);							
							ConnectionId = laResponse.ConnectionId;
							ServerDetector.ServerStatus = ServerStatus.LAC;
							return laUser;
						}
						break;

					case ServerStatus.PTS:
						// PTS has no auto log on, so returning null sends Authenticate to the
						// login panel.
						return null;
					default:
						// With no server, the default local staff member is used and the LAC id is
						// marked -1. If there is no default, the method falls through and returns
						// null.
						if (_application.StaffMembers.Default != null)
						{
							ConnectionId = -1;
							return _application.StaffMembers.Default;
						}
						break;
				}
			}
			catch (LicenseException)
			{
				_application.GiveWarning(_application.LaDataProvider.ErrorMessage, "Authentication Error");
				_application.Quit();
			}
			catch (System.Net.WebException )
			{
				// The server is not available. So, try to find the user in the local database.
				if (_application.StaffMembers.Default != null)
				{
					ConnectionId = -1;
					return _application.StaffMembers.Default;
				}
			}
			return null;
		}
		

		/// <summary>
		/// Only ConnectionId is checked, not LtsConnectionId, before starting the background logon.
		/// </summary>
		private void OnAuthenticated()
		{
			if (Authenticated != null)
			{
				Authenticated(this, new EventArgs());
			}

			if (ConnectionId <= 0)
			{
				StartLogOn();
			}
		}

		/// <summary>
		/// Also raised by both connection id setters on every assignment.
		/// </summary>
		internal void OnConnectionChanged()
		{
			if (ConnectionChanged != null)
			{
				ConnectionChanged(this, new EventArgs());
			}
      
		}
		
		/// <summary>
		/// Checks the current details for FirmId and ResyncDate compared with what has been set in the fetched details
		/// A Return value of true will result in the DataProvider being cleared and synchronised again
		/// </summary>
		/// <returns>Returns a Boolean depending on whether a db wipe and re-sync is necessary</returns>
		public bool UpdateLocalDataFileForPTS()
		{
			bool shouldReload = false;

			try
			{
				// check to make sure we have a local file to work with
				if (!System.IO.File.Exists(GeneralUtilities.ApplicationDataDirectory + "\\LEAP_Timesheet.sdf"))
				{
					return false;
				}

				// Returns false without checking when the server is not PTS.
				if (ServerDetector.ServerStatus == ServerStatus.PTS)
				{
					var ofirm = _application.LtsDataProvider.FetchFirmDetails(_application.Authentication);

					bool hasFirmChanged = false;

					if (ofirm != null)
					{
						var fromapp = DataObjects.Server.Firm.Load();

						// Runs only when a local firm was loaded and the server firm does not
						// compare equal to DateTime.MaxValue. It flags a change when the local
						// firm compares equal to MaxValue or below the server's LastResyncDate.
						if (null != fromapp && ofirm.Compare(System.DateTime.MaxValue) != 0)
						{
							if (fromapp.Compare(System.DateTime.MaxValue) == 0 ||
							    fromapp.Compare(ofirm.LastResyncDate) < 0)
							{
								hasFirmChanged = true;
							}
						}

            			// The fetched firm is saved whether or not a change was found, before the
            			// user is asked anything.
            			ofirm.Save();
					}

					// Sequence numbers are checked only when the firm check found nothing and both
					// the server numbers and the local sync numbers exist.
					if (!hasFirmChanged)
					{
						// Check the sequence numbers	
						DataObjects.Server.SequenceNumbers oSequenceNumber = _application.LtsDataProvider.GetMaxSeqNumbers(_application.Authentication);
						SyncNumbers oSyncNumbers = null;
						if (_application.ServerSettings != null)
						{
							oSyncNumbers = _application.ServerSettings.SyncNumbers;
						}

						if (oSequenceNumber != null && oSyncNumbers != null)
						{
							// Any server number below its local counterpart flags a change. For
							// example, a server client number of 90 against a local 100 triggers
							// the prompt.
							if (oSequenceNumber.ClientSequenceNumber < oSyncNumbers.ClientSyncNumber ||
							    oSequenceNumber.StaffSequenceNumber < oSyncNumbers.StaffSyncNumber ||
							    oSequenceNumber.MatterCategorySequenceNumber < oSyncNumbers.MatterCategorySyncNumber ||
							    oSequenceNumber.MatterTypeSequenceNumber < oSyncNumbers.MatterTypeSyncNumber ||
							    oSequenceNumber.TaskSequenceNumber < oSyncNumbers.TaskSyncNumber ||
							    oSequenceNumber.SpecialFeeSequenceNumber < oSyncNumbers.SpecialFeeSyncNumber ||
							    oSequenceNumber.ClientSpecialFeeSequenceNumber < oSyncNumbers.ClientSpecialFeeSyncNumber ||
							    oSequenceNumber.MatterSequenceNumber < oSyncNumbers.MatterSyncNumber ||
							    oSequenceNumber.PaymentMethodSequenceNumber < oSyncNumbers.PaymentMethodSyncNumber)
							{
								hasFirmChanged = true;
							}

							if (null != oSyncNumbers.TimesheetSyncNumbers)
							{
								// Each per-staff timesheet record is compared against the same
								// server-wide time entry and cost recovery numbers.
								for (var i = 0; i < oSyncNumbers.TimesheetSyncNumbers.Count; ++i)
								{
									TimesheetSyncNumber oTS = oSyncNumbers.TimesheetSyncNumbers[i];
									if (oTS != null)
									{
										if (oSequenceNumber.LaTimeEntrySequenceNumber < oTS.SyncNumber ||
										    oSequenceNumber.TimeEntryInvStatusSeqNumber < oTS.InvoiceSyncNumber ||
										    oSequenceNumber.LaCostRecoverySequenceNumber < oTS.CostRecoveriesSequenceNumber ||
										    oSequenceNumber.CostRecoveryInvStatusSeqNumber < oTS.CostRecoveriesInvoiceSequenceNumber)
										{
											hasFirmChanged = true;
										}
									}
								}
							}
						}
					}

					if (hasFirmChanged)
					{
						// Yes wipes the local data and returns true. No leaves the data, sets
						// lock-out mode and returns false.
						if (_application.GiveYesNoWarning("Data integrity issue has been detected. Would you like to discard your local timesheet data and resynchronise from LAC server? If you opt to keep your local data, Timesheet will operate in disconnected mode and please contact LEAP Help Desk.", "Data Integrity"))
						{
							ResetData();
							shouldReload = true;
							if (ofirm != null)
							{
								ofirm.Save();
							}
						}
						else
						{
							_application.TimesheetClientLockOutMode = true;
						}
					}

				}
			}
			catch (Exception exc)
			{
				// Errors are logged and swallowed, so the result is whatever shouldReload held
				// when the error occurred.
				LogHelper.LogError("LogOnManager:UpdateLocalDataFileForPTS() - Unable to update local file", exc);
			}

			return shouldReload;
		}

		/// <summary>
		/// Fetches the current sequence numbers from the server and checks them against the local ones
		/// </summary>
		/// <returns>Returns a boolean - TRUE if the local data has been wiped out, FALSE if should continue</returns>
		public bool UpdateLocalDataFileForLAC()
		{
			try
			{
				// fetch sequence numbers
				var oSequence = _application.LaDataProvider.FetchSequenceNumbers(0, 0, _masterConnectionId);
				return UpdateLocalDataFileForLAC(oSequence);
			}
			catch (Exception exc)
			{
				LogHelper.LogError("LogOnManager:UpdateLocalDataFileFor LAC() - Unable to update local file", exc);
				return false;
			}
		}
		
		/// <summary>
		/// Checks the supplied sequence numbers against the local ones
		/// </summary>
		/// <param name="sequencenumbers"></param>
		/// <returns>Returns a boolean - TRUE if the local data has been wiped out, FALSE if should continue</returns>
		public bool UpdateLocalDataFileForLAC(LaSequenceNumbers sequencenumbers)
		{
			bool shouldReload = false;

			try
			{
				// check to make sure we have a local file to work with
				if (!System.IO.File.Exists(GeneralUtilities.ApplicationDataDirectory + "\\LEAP_Timesheet.sdf"))
				{
					return false;
				}

				// Only runs under LAC status, and a null argument or missing local sync numbers
				// skip every comparison, so nothing is flagged.
				if (ServerDetector.ServerStatus == ServerStatus.LAC)
				{	
					// Check the sequence numbers	
					SyncNumbers sequence = null;
					if (_application.ServerSettings != null)
					{
						sequence = _application.ServerSettings.SyncNumbers;
					}

					var isOutOfSync = false;
					if (sequencenumbers != null && sequence != null)
					{
						// A server number below its local counterpart marks the data out of sync,
						// and every pair is logged so the mismatch can be traced.
						if (sequencenumbers.ClientSequenceNumber < sequence.ClientSyncNumber ||
						    sequencenumbers.StaffSequenceNumber < sequence.StaffSyncNumber ||
						    sequencenumbers.MatterCategorySequenceNumber < sequence.MatterCategorySyncNumber ||
						    sequencenumbers.MatterTypeSequenceNumber < sequence.MatterTypeSyncNumber ||
						    sequencenumbers.TaskSequenceNumber < sequence.TaskSyncNumber ||
						    sequencenumbers.SpecialFeeSequenceNumber < sequence.SpecialFeeSyncNumber ||
						    sequencenumbers.ClientSpecialFeeSequenceNumber < sequence.ClientSpecialFeeSyncNumber ||
						    sequencenumbers.MatterSequenceNumber < sequence.MatterSyncNumber ||
						    sequencenumbers.PaymentMethodSequenceNumber < sequence.PaymentMethodSyncNumber)
						{
							isOutOfSync = true;
							const string msg = "Sequence Numbers are out of sync...";
							var lacCMsg = string.Format("LAC Client USN: {0} - Local Client USN: {1}", sequencenumbers.ClientSequenceNumber, sequence.ClientSyncNumber);
							var lacSMsg = string.Format("LAC Staff USN: {0} - Local Staff USN: {1}", sequencenumbers.StaffSequenceNumber, sequence.StaffSyncNumber);
							var lacMCMsg = string.Format("LAC Matter Category USN: {0} - Local Matter Category USN: {1}", sequencenumbers.MatterCategorySequenceNumber, sequence.MatterCategorySyncNumber);
							var lacMTMsg = string.Format("LAC Matter Type USN: {0} - Local Matter Type USN: {1}", sequencenumbers.MatterTypeSequenceNumber, sequence.MatterTypeSyncNumber);
							var lacTMsg = string.Format("LAC Task USN: {0} - Local Task USN: {1}", sequencenumbers.TaskSequenceNumber, sequence.TaskSyncNumber);
							var lacSFMsg = string.Format("LAC Special Fee USN: {0} - Local Special Fee USN: {1}", sequencenumbers.SpecialFeeSequenceNumber, sequence.SpecialFeeSyncNumber);
							var lacCSFMsg = string.Format("LAC Client Special Fee USN: {0} - Local Client Special Fee USN: {1}", sequencenumbers.ClientSpecialFeeSequenceNumber, sequence.ClientSpecialFeeSyncNumber);
							var lacMMsg = string.Format("LAC Matter USN: {0} - Local Matter USN: {1}", sequencenumbers.MatterSequenceNumber, sequence.MatterSyncNumber);
							var lacPMsg = string.Format("LAC Payment Method USN: {0} - Local Payment Method USN: {1}", sequencenumbers.PaymentMethodSequenceNumber, sequence.PaymentMethodSyncNumber);
							var logMsg = msg + Environment.NewLine + lacCMsg + Environment.NewLine + lacSMsg + Environment.NewLine + lacMCMsg + Environment.NewLine + lacMTMsg + Environment.NewLine + lacTMsg + Environment.NewLine + lacSFMsg + Environment.NewLine + lacCSFMsg + Environment.NewLine + lacMMsg + Environment.NewLine + lacPMsg;
							LogHelper.LogError(logMsg);
						}

						if (null != sequence.TimesheetSyncNumbers)
						{
							for (var i = 0; i < sequence.TimesheetSyncNumbers.Count; ++i)
							{
								TimesheetSyncNumber oTS = sequence.TimesheetSyncNumbers[i];
								if (oTS != null)
								{
									// if they are out of sync then resynch
									if (sequencenumbers.TimeEntriesSequenceNumber < oTS.SyncNumber ||
									    sequencenumbers.InvoiceTimeEntrySequenceNumber < oTS.InvoiceSyncNumber ||
									    sequencenumbers.CostRecoveriesSeqNumber < oTS.CostRecoveriesSequenceNumber ||
									    sequencenumbers.CostRecoveriesInvSeqNumber < oTS.CostRecoveriesInvoiceSequenceNumber)
									{
										isOutOfSync = true;
										const string msg = "Sequence Numbers are out of sync...";
										var staffid = string.Format("Staff ID {0}", oTS.StaffId);
										var lacTEMsg = string.Format("LAC Time Entry USN: {0} - Local Time Entry USN: {1}", sequencenumbers.TimeEntriesSequenceNumber, oTS.SyncNumber);
										var lacITEMsg = string.Format("LAC Invoice Time Entry USN: {0} - Local Invoice Time Entry USN: {1}", sequencenumbers.InvoiceTimeEntrySequenceNumber, oTS.InvoiceSyncNumber);
										var lacCRMsg = string.Format("LAC Cost Recovery USN: {0} - Local Cost Recovery USN: {1}", sequencenumbers.CostRecoveriesSeqNumber, oTS.CostRecoveriesSequenceNumber);
										var lacICRMsg = string.Format("LAC Invoice Cost Recovery USN: {0} - Local Invoice Cost Recovery USN: {1}", sequencenumbers.CostRecoveriesInvSeqNumber, oTS.CostRecoveriesInvoiceSequenceNumber);
										var logMsg = msg + Environment.NewLine + staffid + Environment.NewLine 
													       + lacTEMsg + Environment.NewLine + lacITEMsg + Environment.NewLine + lacCRMsg + Environment.NewLine + lacICRMsg;
										LogHelper.LogError(logMsg);
									}
								}
							}
						}
					}

					if (isOutOfSync)
					{
						// Uses the same choice as the PTS check: wipe and return true, or keep the
						// data in lock-out mode and return false.
						if (_application.GiveYesNoWarning("Data integrity issue has been detected. Would you like to discard your local timesheet data and resynchronise from LAC server? If you opt to keep your local data, Timesheet will operate in disconnected mode and please contact LEAP Help Desk.", "Data Integrity"))
						{
							ResetData();
							shouldReload = true;
						}
						else
						{
							_application.TimesheetClientLockOutMode = true;
						}
					}
				}
			}
			catch (Exception exc)
			{
				LogHelper.LogError("LogOnManager:UpdateLocalDataFileForLAC(LaSequenceNumbers oSequence) - Unable to update local file", exc);
			}
			
			return shouldReload;
		}
		
		/// <summary>
		/// Resets the entire application as if data were first being imported into it
		/// </summary>
		private void ResetData()
		{
			// Clearing is followed at once by initialisation, so the data provider is left with an
			// empty but usable database.
			_application.DataProvider.ClearDatabase();
			_application.DataProvider.InitialiseDatabase();
			if (_application.ServerSettings != null)
			{
				// reset the settings that count the sequence numbers
				// can't just remove the whole object as we still need to save the client id and need some of the token information
				var ssn = _application.ServerSettings.SyncNumbers;
				var timesheetSNs = new List<TimesheetSyncNumber>();
				if (ssn != null && ssn.TimesheetSyncNumbers != null)
				{
					foreach(TimesheetSyncNumber tsn in ssn.TimesheetSyncNumbers)
					{
						if (tsn != null)
						{
							// keep staff id associations
							timesheetSNs.Add(new TimesheetSyncNumber(tsn.StaffId));
						}
					}
				}
				// Every sync counter goes back to the state of a fresh object, so the next
				// synchronisation starts from scratch; only the staff ids collected above carry
				// over.
				_application.ServerSettings.SyncNumbers = new SyncNumbers();
				// reset the staff id associations
				if (timesheetSNs.Count > 0)
				{
					_application.ServerSettings.SyncNumbers.TimesheetSyncNumbers = timesheetSNs;
				}
			}
			// now clear the worksheets
			if (null != _application.Worksheets)
			{
				// Only each worksheet's data is cleared; the worksheet objects stay in the
				// collection.
				foreach (Worksheet oWorksheet in _application.Worksheets)
				{
					if (oWorksheet != null && oWorksheet.WorkSheetData != null)
					{
						oWorksheet.WorkSheetData.Clear();
					}
				}
			}

			// Settings are saved last so that the reset counters are persisted after the database
			// has been cleared.
			_application.ConfigurationProvider.SaveServerSettings(_application.ServerSettings);
		}

	}
}

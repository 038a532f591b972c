/*
 * Declares the fetch, save, log-on and connection calls a concrete data provider must implement,
 * and supplies shared pieces for them. The concrete provider is found at run time by
 * CreateInstance, which resolves a type by name through reflection and keeps its constructor for
 * later calls. Subclasses read the firm code and server address from the application's settings.
 * They report save results through four events whose handler lists are updated without locks,
 * raising them through the protected On methods.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;

using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.DataObjects.Server;

#endregion

namespace Leap.Timesheet.ObjectModel
{
	public abstract class LaDataProvider
	{
		#region Private Fields

		protected const string securityTag = "12345";
		/// <summary>
		/// Shared by all instances once a lookup succeeds; it stays null if the lookup throws, so
		/// the next call tries again.
		/// </summary>
		private static ConstructorInfo _contructor;

		#endregion

		#region Public Properties

		public abstract string ErrorMessage { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// List calls take a sequence number, Multiple calls take an array of ids, and single-item
		/// calls take one id; what the numbers mean and what the returned types hold is set by the
		/// implementing provider.
		/// </summary>
		public abstract LaClientList FetchClientList(int sequenceNumber);
		public abstract LaClientMultiple FetchClientMultiple(int[] IdList);
		public abstract LaGenericList FetchClientSpecialFees(int sequenceNumber);
		public abstract LaClientSpecialFeeMultiple FetchClientSpecialFeesMultiple(int[] idList);
		public abstract LaGenericList FetchSpecialFees(int sequenceNumber);
		public abstract LaSpecialFeeScheduleMultiple FetchSpecialFeesMultiple(int[] idList);
		/// <summary>
		/// LogOn sends the machine name along with the credentials; LogOff takes the staff member's
		/// external id and reports success as a bool.
		/// </summary>
		public abstract LaLogOnResponse LogOn(string username, string password, string machineName);
		public abstract bool LogOff(int externalStaffId);
		public abstract LaPreferences FetchPreferences();
		/// <summary>
		/// This overload also takes a connection id, like the ForBackup save methods below.
		/// </summary>
		public abstract LaSequenceNumbers FetchSequenceNumbers(int staffId, int staffEnteredById);
		public abstract LaSequenceNumbers FetchSequenceNumbers(int staffId, int staffEnteredById, int iConnectionId);
		public abstract LaMatterList FetchMatterList(int sequenceNumber, int financialSequenceNumber);
		public abstract LaMatterMultiple FetchMatterMultiple(int[] idList);
		public abstract LaMatter FetchMatter(int id);
		public abstract LaGenericList FetchMatterTypes(int sequenceNumber);
		public abstract LaMatterType FetchMatterType(int id);
		public abstract LaMatterTypeMultiple FetchMatterTypeMultiple(int[] idList);
		public abstract LaGenericList FetchMatterCategories(int sequenceNumber);
		public abstract LaMatterCategoryMultiple FetchMatterCategoryMultiple(int[] idList);
		public abstract LaMatterCategory FetchMatterCategory(int id);
		public abstract LaStaffList FetchStaffList(int sequenceNumber);
		public abstract LaStaffMultiple FetchStaffMultiple(int[] idList);
		public abstract LaTaskList FetchTasks();
		public abstract LaGenericList FetchProfiles(int seqNum);
		public abstract LaProfile FetchProfile(int id);
		public abstract LaTimeEntryMultiple FetchTimeEntryMultiple(int[] idList);
		public abstract LaMatterTimeEntryList FetchMatterTimeEntryList(int matterId, int numberOfRecords);
		/// <summary>
		/// Time entry and cost recovery lists take both a sequence number and an invoice sequence
		/// number, plus a day limit.
		/// </summary>
		public abstract LaTimeEntryList FetchTimeEntryList(int staffId, int sequenceNumber, int invoiceSequenceNumber, int limitDays);

		/// <summary>
		/// Saves return a FirmCodeUniquePair; the ForBackup variants take a connection id before
		/// the record.
		/// </summary>
		public abstract FirmCodeUniquePair SaveTimeEntry(LaTimeEntry timeEntry);
		public abstract FirmCodeUniquePair SaveTimeEntryForBackup(int iConnectionId, LaTimeEntry timeEntry);

		/// <summary>
		/// These two take an explicit address instead of using the Address property.
		/// </summary>
		public abstract bool TestConnection(string address);
		public abstract LaInfo FetchInfo(string address);

		public abstract LaCostRecoveryList FetchCostRecoveryList(int staffId, int sequenceNumber, int invoiceSequenceNumber, int limitDays);
		public abstract LaCostRecoveryMultiple FetchCostRecoveryMultiple(int[] idList);
		public abstract FirmCodeUniquePair SaveCostRecovery(LaCostRecovery costRecovery);
		public abstract FirmCodeUniquePair SaveCostRecoveryForBackup(int iConnectionId, LaCostRecovery costRecovery);

		public abstract LaAutoTimeMappingList FetchAutoTimeMappingList(int sequenceNumber);
		public abstract LaAutoTimeMappingMultiple FetchAutoTimeMappingMultiple(int[] idArray);
		public abstract int SaveAutoTimeMapping(LaAutoTimeMapping mapping);

		public abstract LaMatterCostRecoveryList FetchMatterCostRecoveryList(int matterId, int numberOfRecords);

		public abstract LaGenericList FetchPaymentMethodList(int sequenceNumber);
		public abstract LaPaymentMethodMultiple FetchPaymentMethodMultiple(int[] idList);

		public abstract LaGenericList FetchOfficeLedgerList(int sequenceNumber);
		public abstract LaOfficeLedgerMultiple FetchOfficeLedgerMultiple(int[] idList);

		public abstract LaGenericList FetchTrustAccountList(int sequenceNumber);
		public abstract LaTrustAccountMultiple FetchTrustAccountMultiple(int[] idList);

		public abstract LaGenericList FetchTrustLedgerList(int sequenceNumber);
		public abstract LaTrustLedgerMultiple FetchTrustLedgerMultiple(int[] idList);

		public abstract LaNewServerSetting FetchNewServerSetting(LaTerminal terminal, string address);

		public abstract void CreateNewService(string address);
		/// <summary>
		/// Read the Lockout MOde
		/// </summary>
		/// <returns>return true if Loclkout Mode is on</returns>
		public abstract bool FetchLockoutMode();

		#endregion

		#region Protected Properties

		protected float version = 1.0f;

		/// <summary>
		/// Read from the settings on every access, not cached, so a change to ServerSettings
		/// applies to the next call.
		/// </summary>
		protected string FirmCode
		{
			get
			{
				return Application.Instance.ServerSettings.FirmCode;
			}
		}

		protected string Address
		{
			get
			{
				string address = string.Empty;
				// The new server settings win only when they exist, have a non-empty IP address
				// and a port above 0; for example, a port of 0 falls back to
				// ServerSettings.Address even if an IP is set.
				if (Application.Instance.NewServerSettings != null && !string.IsNullOrEmpty(Application.Instance.NewServerSettings.IPAddress) && Application.Instance.NewServerSettings.PortNumber > 0)
				{
					address = Application.Instance.NewServerSettings.Address;
				}
				else
				{
					address = Application.Instance.ServerSettings.Address;
				}
				return address;
			}
		}

		#endregion

		#region Protected constructor

		/// <summary>
		/// Protected so that only subclasses, such as the one CreateInstance loads, can be
		/// constructed.
		/// </summary>
		protected LaDataProvider() { }

		#endregion

		#region Static Methods

		internal static LaDataProvider CreateInstance()
		{
			// The lookup runs only while no constructor is cached; a failure is wrapped with the
			// message Unable to load provider and the original exception as the inner exception.
			if (_contructor == null)
				try
				{
					_contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.LaDataProvider", "Leap.Timesheet.Providers");
				}
				catch (Exception ex)
				{
					throw new Exception("Unable to load provider", ex);
				}

			// A new provider object is built on every call from the cached parameterless
			// constructor.
			object[] arguments = new object[] { };

			// The as cast yields null rather than throwing if the loaded type does not derive from
			// LaDataProvider.
			return _contructor.Invoke(arguments) as LaDataProvider;
		}
		#endregion

		#region Events

		/// <summary>
		/// Backing delegate for TimeEntrySaved; it is null while nobody is subscribed.
		/// </summary>
		private EventHandler<DataEventArgs<LaTimeEntry>> TimeEntrySavedEvent;
		public event EventHandler<DataEventArgs<LaTimeEntry>> TimeEntrySaved
		{
			add
			{
				// Lock-free subscribe: the combined delegate is built from the current value and
				// stored only if the field still holds that value, otherwise the loop retries with
				// the newer value. This keeps two threads subscribing at once from losing a
				// handler.
				EventHandler<DataEventArgs<LaTimeEntry>> original, assumed;

				original = this.TimeEntrySavedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<EventHandler<DataEventArgs<LaTimeEntry>>>(ref this.TimeEntrySavedEvent,
						(EventHandler<DataEventArgs<LaTimeEntry>>)Delegate.Combine(assumed, value), assumed);

				} while (original != assumed);
			}
			remove
			{
				// Same retry loop as add, using Delegate.Remove; removing a handler that is not
				// subscribed leaves the list unchanged.
				EventHandler<DataEventArgs<LaTimeEntry>> original, assumed;

				original = this.TimeEntrySavedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<EventHandler<DataEventArgs<LaTimeEntry>>>(ref this.TimeEntrySavedEvent,
						(EventHandler<DataEventArgs<LaTimeEntry>>)Delegate.Remove(assumed, value), assumed);

				} while (original != assumed);
			}
		}

		/// <summary>
		/// CostRecoverySaved, TimeEntrySaveFailed and CostRecoverySaveFailed below use the same
		/// compare-and-retry pattern for their handler lists.
		/// </summary>
		private EventHandler<DataEventArgs<LaCostRecovery>> CostRecoverySavedEvent;
		public event EventHandler<DataEventArgs<LaCostRecovery>> CostRecoverySaved
		{
			add
			{
				EventHandler<DataEventArgs<LaCostRecovery>> original, assumed;

				original = this.CostRecoverySavedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<EventHandler<DataEventArgs<LaCostRecovery>>>(ref this.CostRecoverySavedEvent,
						(EventHandler<DataEventArgs<LaCostRecovery>>)Delegate.Combine(assumed, value), assumed);

				} while (original != assumed);
			}
			remove
			{
				EventHandler<DataEventArgs<LaCostRecovery>> original, assumed;

				original = this.CostRecoverySavedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<EventHandler<DataEventArgs<LaCostRecovery>>>(ref this.CostRecoverySavedEvent,
						(EventHandler<DataEventArgs<LaCostRecovery>>)Delegate.Remove(assumed, value), assumed);

				} while (original != assumed);
			}
		}

		/// <summary>
		/// The failed-save events use Action with the record, an error description, a status number
		/// and a status description, so handlers receive no sender.
		/// </summary>
		private Action<LaTimeEntry, string, int, string> TimeEntrySaveFailedEvent;
		public event Action<LaTimeEntry, string, int, string> TimeEntrySaveFailed
		{
			add
			{
				Action<LaTimeEntry, string, int, string> original, assumed;

				original = this.TimeEntrySaveFailedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<Action<LaTimeEntry, string, int, string>>(ref this.TimeEntrySaveFailedEvent,
						(Action<LaTimeEntry, string, int, string>)Delegate.Combine(assumed, value), assumed);

				} while (original != assumed);
			}
			remove
			{
				Action<LaTimeEntry, string, int, string> original, assumed;

				original = this.TimeEntrySaveFailedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<Action<LaTimeEntry, string, int, string>>(ref this.TimeEntrySaveFailedEvent,
						(Action<LaTimeEntry, string, int, string>)Delegate.Remove(assumed, value), assumed);

				} while (original != assumed);
			}
		}

		private Action<LaCostRecovery, string, int, string> CostRecoverySaveFailedEvent;
		public event Action<LaCostRecovery, string, int, string> CostRecoverySaveFailed
		{
			add
			{
				Action<LaCostRecovery, string, int, string> original, assumed;

				original = this.CostRecoverySaveFailedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<Action<LaCostRecovery, string, int, string>>(ref this.CostRecoverySaveFailedEvent,
						(Action<LaCostRecovery, string, int, string>)Delegate.Combine(assumed, value), assumed);

				} while (original != assumed);
			}
			remove
			{
				Action<LaCostRecovery, string, int, string> original, assumed;

				original = this.CostRecoverySaveFailedEvent;
				do
				{
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange<Action<LaCostRecovery, string, int, string>>(ref this.CostRecoverySaveFailedEvent,
						(Action<LaCostRecovery, string, int, string>)Delegate.Remove(assumed, value), assumed);

				} while (original != assumed);
			}
		}

		protected void OnTimeEntrySaved(LaTimeEntry entry)
		{
			// Copying to a local first means a handler removed on another thread between the check
			// and the call cannot leave a null to invoke.
			EventHandler<DataEventArgs<LaTimeEntry>> handler = this.TimeEntrySavedEvent;
			if (handler != null)
				handler(this, new DataEventArgs<LaTimeEntry>(entry));
		}

		protected void OnTimeEntrySaveFailed(LaTimeEntry entry, string errorDescription, int statusNumber, string statusDescription)
		{
			// Passes the four values on as given; nothing happens when no handler is subscribed.
			if (this.TimeEntrySaveFailedEvent != null)
				this.TimeEntrySaveFailedEvent(entry, errorDescription, statusNumber, statusDescription);
		}

		protected void OnCostRecoverySaved(LaCostRecovery entry)
		{
			// Same local-copy pattern as OnTimeEntrySaved.
			EventHandler<DataEventArgs<LaCostRecovery>> handler = this.CostRecoverySavedEvent;
			if (handler != null)
				handler(this, new DataEventArgs<LaCostRecovery>(entry));
		}

		protected void OnCostRecoverySaveFailed(LaCostRecovery entry, string errorDescription, int statusNumber, string statusDescription)
		{
			// Mirrors OnTimeEntrySaveFailed for cost recovery records.
			if (this.CostRecoverySaveFailedEvent != null)
				this.CostRecoverySaveFailedEvent(entry, errorDescription, statusNumber, statusDescription);
		}
		#endregion

	}
}

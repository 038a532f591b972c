using System.ServiceModel;
using Leap.Timesheet.Common;

namespace Leap.SvcLib.Timesheet
{
	/// <summary>
	/// The service other programs on this desktop call to have the timesheet open a new record.
	/// The request is XML: &lt;Timesheet&gt;&lt;PerformAction&gt;...&lt;/PerformAction&gt;&lt;/Timesheet&gt;.
	/// </summary>
	[ServiceContract]
	public interface ITimesheetService
	{
		[OperationContract]
		void PerformAction(string request);
	}

	/// <summary>
	/// Hands each request to the callback the client registered.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	public class TimesheetService : ITimesheetService
	{
		public void PerformAction(string request)
		{
			IServiceCallback handler = IServiceCallback.CallbackHandler;
			if (handler != null)
				handler.Callback(request);
		}
	}

	public class TimesheetServiceClient : ClientBase<ITimesheetService>, ITimesheetService
	{
		public TimesheetServiceClient(string endpointConfigurationName)
			: base(endpointConfigurationName)
		{
		}

		public void PerformAction(string request)
		{
			Channel.PerformAction(request);
		}
	}
}

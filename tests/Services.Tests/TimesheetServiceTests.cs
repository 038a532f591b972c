/*
 * Hosts TimesheetService over basic HTTP on a free loopback port, calls it through the client, and
 * checks that the request string reaches the static callback handler unchanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Leap.SvcLib.Timesheet;
using Leap.Timesheet.Common;
using Xunit;

namespace Leap.Timesheet.Tests
{
	public class TimesheetServiceTests
	{
		private class RecordingCallback : IServiceCallback
		{
			public string Request;

			public override void Callback(string request)
			{
				Request = request;
			}
		}

		[Fact]
		public void RequestPostedThroughTheClientReachesTheRegisteredCallback()
		{
			// Port 0 lets the system pick a free port. The listener is stopped again to release
			// that port for the service host.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string address = "http://127.0.0.1:" + port + "/TimesheetService";
			var callback = new RecordingCallback();
			// The handler is static, so it is set before the host opens.
			IServiceCallback.CallbackHandler = callback;
			var host = new ServiceHost(typeof(TimesheetService));
			host.AddServiceEndpoint(typeof(ITimesheetService), new BasicHttpBinding(), address);
			host.Open();
			try
			{
				const string request = "<Timesheet><PerformAction><Matter>M-1001</Matter><RecordType>TimeEntry</RecordType></PerformAction></Timesheet>";
				var client = new TimesheetServiceClient("BasicHttpBinding_ITimesheetService");
				// This replaces the configured endpoint address with the port picked at run time.
				client.Endpoint.Address = new EndpointAddress(address);
				client.PerformAction(request);
				client.Close();
				Assert.Equal(request, callback.Request);
			}
			finally
			{
				// Closing the host in finally frees the port even when the call or the assert
				// fails.
				host.Close();
			}
		}
	}
}

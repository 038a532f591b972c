using System;
using System.Threading;
using Xunit;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Tests
{
	[CollectionDefinition("Application")]
	public class ApplicationCollection : ICollectionFixture<DialogSession>
	{
	}

	/// <summary>
	/// The object model started once for the test process against the server replacement, logged on through the
	/// log-in panel, with the main form's flags set and the first synchronisation awaited.
	/// </summary>
	public sealed class DialogSession : IDisposable
	{
		public readonly TestEnvironment Environment = TestEnvironment.Start("dialogs");

		public DialogSession()
		{
			App app = App.Instance;
			app.StartupUI = new ScriptedStartupUI().LogIn(Environment.UserName, Environment.Password);
			app.Start();
			app.StartUpCompleted = true;
			app.IsMainFormShown = true;
			DateTime end = DateTime.Now.AddSeconds(120);
			while (!app.FirstSynchronisationCompleted && DateTime.Now < end)
				Thread.Sleep(100);
			Assert.True(app.FirstSynchronisationCompleted, "the first synchronisation");
		}

		public void Dispose()
		{
			Environment.Dispose();
		}
	}
}

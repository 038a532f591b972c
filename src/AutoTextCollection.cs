/*
 * Holds auto-text entries that are loaded after logon and written back when the application
 * closes. The constructor subscribes to both events, so the collection must exist before logon
 * fires. IsAutoTextLoaded gates saving: until a load has run, Save does nothing unless forced, so
 * a close before logon does not overwrite stored entries with an empty list.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Leap.Timesheet.Common;

#endregion

namespace Leap.Timesheet.ObjectModel
{
	public class AutoTextCollection : ApplicationObjectCollection<AutoText>
	{
		#region Fields (1)

		private readonly Application _application;

		#endregion

		#region Constructors (1)

		public AutoTextCollection(Application application)
		{
			_application = application;

			_application.LogOnManager.Authenticated += OnAuthenticated;
			_application.Closing += OnClosing;
		}

		#endregion

		#region Properties (1)

		public bool IsAutoTextLoaded { get; private set; }

		#endregion

		#region Methods (4)

		// Private Methods (3)

		private void OnAuthenticated(object sender, EventArgs e)
		{
			_application.StartupUI.UpdateProgressBar(67,"Loading Auto Text...");
			_application.ReportStatus("Loading AutoText...");

			List<AutoText> autoText = _application.ConfigurationProvider.LoadAutoText();

			// A null result from the provider counts as no entries, and the flag is still set, so
			// later saves write whatever has been added since.
			if (autoText != null)
			{
				foreach (AutoText atoText in autoText)
				{
					Add(atoText);
				}
			}
			IsAutoTextLoaded = true;
		}

		private void OnClosing(object sender, EventArgs e)
		{
			try
			{
				_application.UpdateClosingScreenProgressBar(35,"Closing. Saving AutoText.....");
				Save(false);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("AutoTextCollection:OnClosing() - Error", ex);
			}
		}
		#endregion

		public void Save(bool force)
		{
			if (force)
				IsAutoTextLoaded = true;

			if (!IsAutoTextLoaded)
				return;

			_application.ConfigurationProvider.SaveAutoText(ToList());
		}
	}
}

/*
 * Holds the staff list, which fills itself from the application's DataProvider when the
 * prerequisite checker reports that the database is initialised. Each saved or deleted Staff is
 * written back through that provider. Lookups scan in order and return the first match or null,
 * and Default picks the staff member tied to the current machine.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
	public class StaffMembers : ApplicationObjectCollection<Staff>
	{
		private Application _application;

		public StaffMembers(Application application)
		{
			_application = application;
			// Loading waits for this event, so the list stays empty until the database is ready.
			_application.PrerequisiteChecker.DatabaseInitialised += OnDatabaseInitialised;
		}

		private void OnDatabaseInitialised()
		{
			Load();
		}

		private void Load()
		{
			var items = _application.DataProvider.Fetch<Staff>();
			AddRange(items);
			OnLoaded();
		}

		protected override void OnItemDeleted(Staff item)
		{
			base.OnItemDeleted(item);
			_application.DataProvider.Delete(item);
		}

		protected override void OnItemSaved(Staff item)
		{
			base.OnItemSaved(item);
			_application.DataProvider.Save(item);
		}

		public Staff GetById(int id)
		{
			foreach (var item in this)
			{
				if (item.Id == id)
					return item;
			}
			return null;
		}

        public Staff GetByExternalId(int externalId)
        {
            foreach (var item in this)
            {
                if (item.ExternalId == externalId)
                    return item;
            }
            return null;
        }

        public Staff GetByUsernameAndPassword(string username, string password)
        {
            foreach (var item in this)
            {
                // string.Equals here is ordinal and case-sensitive for both the username and the
                // password.
                if(item.Username.Equals(username) && item.Password.Equals(password))
                    return item;
            }
            return null;
        }

		public Staff Default
		{
			get
			{
				foreach (var item in this)
				{
					// Upper-casing both sides makes the machine-name match case-insensitive, and
					// entries with no machine name are skipped.
					if(item.MachineName != null && item.MachineName.ToUpper() == Environment.MachineName.ToUpper())
						return item;
				}
				return null;
			}
		}
	}
}

/*
 * Holds the client records fetched from the data provider and hands saves and deletes back to it.
 * Populate fetches once; a failed fetch is logged and leaves IsDataLoaded false, so a later call
 * tries again.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Leap.Timesheet.Common;

#endregion

namespace Leap.Timesheet.ObjectModel
{
	public class Clients : ApplicationObjectCollection<Client>
	{
		#region Private Fields

		private readonly DataProvider _dataProvider;

		#endregion

		#region Constructors

		public Clients(DataProvider dataProvider)
		{
			_dataProvider = dataProvider;
		}

		#endregion

		#region Public Methods

		public void Populate()
		{
			if (IsDataLoaded)
				return;

			try
			{
				List<Client> clients = _dataProvider.Fetch<Client>();
				AddRange(clients);
				IsDataLoaded = true;
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Unable to populate the client repository", ex);
			}
		}

		#endregion

		#region Public Properties

		public bool IsDataLoaded { get; set; }

		#endregion

		#region Protected Methods

		protected override void OnItemSaved(Client item)
		{
			base.OnItemSaved(item);

			_dataProvider.Save(item);
		}

		protected override void OnItemDeleted(Client item)
		{
			base.OnItemDeleted(item);

			_dataProvider.Delete(item);
		}

		#endregion

		#region Methods

		public Client GetById(int id)
		{
			// Returns null before Populate succeeds, so ClientSpecialFee.Client sees no client
			// rather than an error. GetByExternalId below has no such check and scans whatever is
			// present.
			if (!IsDataLoaded)
				return null;

			foreach (Client client in this)
			{
				if (client.Id == id)
					return client;
			}
			return null;
		}

		public Client GetByExternalId(int externalId)
		{
			foreach (Client client in this)
			{
				if (client.ExternalId == externalId)
					return client;
			}
			return null;
		}

		#endregion
	}
}

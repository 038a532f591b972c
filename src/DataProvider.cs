/*
 * Defines the abstract storage contract that the object model uses to fetch, save and delete keyed
 * entities and to clear, initialise, back up and run scripts against the local database. It
 * creates the concrete provider by reflection from a type named by string, caching the default
 * constructor in a static field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
	public abstract class DataProvider
	{
		public abstract string DatabasePath { get; }
		
		public abstract void ClearDatabase();
		public abstract void InitialiseDatabase();
		public abstract List<T> Fetch<T>() where T : IPrimaryKey;
		public abstract void Save<T>(T obj) where T : IPrimaryKey;
		public abstract void Delete<T>(T obj) where T : IPrimaryKey;
		public abstract void BackupDatabase();
		public abstract string[] GetSqlCommands(string resourceName);
		public abstract void ExecuteSqlCommands(string[] commands);
	
		private static ConstructorInfo _contructor;

		internal static DataProvider CreateInstance()
		{
			if (_contructor == null)
			{
				try
				{
					// The lookup runs only while the cached constructor is null, so a failed
					// lookup is retried on the next call. Its error reaches the caller as the
					// inner exception of the wrapping exception.
					_contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.SqlCeDataProvider", "Leap.Timesheet.Providers");
				}
				catch (Exception ex)
				{
					throw new Exception("Unable to load provider", ex);
				}
			}

			var parameters = new object[] {};
			return (DataProvider) _contructor.Invoke(parameters);
		}
	}
}

/*
 * Exception with an optional message; the parameterless constructor keeps the base default
 * message.
 */
using System;

namespace Leap.Timesheet.ObjectModel {

	#region Exception
	public class PrerequisiteSetupException : Exception {
		public PrerequisiteSetupException(string msg) : base(msg){}
		public PrerequisiteSetupException() {}
	}
	#endregion
}

/*
 * Exception carrying the fixed message "Invalid Connection Id" and no other data.
 */
using System;

namespace Leap.Timesheet.ObjectModel {
	public class InvalidConnectionIdException : Exception {
		public InvalidConnectionIdException() : base("Invalid Connection Id") { }
	}
}

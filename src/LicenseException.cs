/*
 * Exception with the fixed message "License exception." and no other data.
 */
using System;

namespace Leap.Timesheet.ObjectModel {
	public class LicenseException : Exception {
		public LicenseException() : base("License exception.") { }
	}
}

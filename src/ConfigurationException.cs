using System;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The expection when a user input a wrong entry
    /// </summary>
    public class ConfigurationException : System.Exception
	{
		/// <summary>
		/// Used for bad configuration or input, as the summary above states.
		/// </summary>
		public ConfigurationException(string msg) : base(msg){}
		public ConfigurationException(){}
	}
}

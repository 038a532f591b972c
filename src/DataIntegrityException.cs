using System;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The exception when the data loaded into another data class are missing.
    /// </summary>
    public class DataIntegrityException : System.Exception
	{
		/// <summary>
		/// Carries a message about data found missing after loading.
		/// </summary>
		public DataIntegrityException(string msg):base(msg){}
		public DataIntegrityException(){}
	}
}

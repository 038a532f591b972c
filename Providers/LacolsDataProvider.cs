using System;
using System.Configuration;

using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The error-log service over XML/HTTP: POST {address}/errorlog/LogTimesheetError with the LaErrorLog record
    /// (see ServerClient). App setting "LacolsAddress" gives the address; the base class's fixed address is only the
    /// fallback when the setting is missing.
    /// </summary>
    public class LacolsDataProvider : Leap.Timesheet.ObjectModel.LacolsDataProvider
    {
        private readonly ServerClient _client = new ServerClient("errorlog");

        /// <summary>
        /// Answers the reference the service gives the logged error.
        /// </summary>
        public override string LogTimesheetError(string errMsg)
        {
            DateTime now = DateTime.Now;
            LaErrorLog log = new LaErrorLog();
            log.SecurityCode = SecurityCode;
            log.FirmCode = Application.Instance.ServerSettings.FirmCode;
            log.Date = now.ToString("yyyy-MM-dd");
            log.Time = now.ToString("HH:mm:ss");
            log.ApplicationName = "Timesheet";
            log.ApplicationVersion = typeof(Application).Assembly.GetName().Version.ToString();
            log.ErrorCode = "0";
            log.ErrorMessage = errMsg;
            log.MachineName = Environment.MachineName;
            log.MachineOS = Environment.OSVersion.ToString();

            string address = ConfigurationManager.AppSettings["LacolsAddress"] ?? Address;
            return _client.Call<string>(address, "LogTimesheetError", ServerClient.Arg("errorLog", log));
        }
    }
}

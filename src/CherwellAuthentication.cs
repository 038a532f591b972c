/*
 * Builds a credential and environment record and turns it into one Base64 string. Every field
 * starts empty except Windows, which is taken from the running OS. FromServerSettings fills in the
 * user, password and firm code, and also sets a fixed product name and version. GetBase64Encoded
 * joins the fields as pipe-prefixed KEY=value pairs in a fixed order, encodes them as ASCII and
 * converts the bytes to Base64.
 */
using System;
using System.Text;

namespace Leap.Timesheet.ObjectModel
{
   public class CherwellAuthentication
    {
        public string FirmCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        // from lac state
        public string State { get; set; }

        // LAC user info
        public string StaffCode { get; set; }
        public string StaffFullName { get; set; }
        public string StaffEmail { get; set; }
        public string StaffPhoneNumber { get; set; }


        // Info about the installed product
        public string ProductName { get; set; }
        public string Version { get; set; }
        public string Applications { get; set; }
        public string Windows { get; set; }

        public CherwellAuthentication()
        {
            FirmCode = "";
            UserName = "";
            Password = "";
            State = "";
            StaffCode = "";
            StaffEmail = "";
            StaffFullName = "";
            StaffPhoneNumber = "";

            ProductName = "";
            Version = "";
            Applications = "";

            // The only default that is not empty: the OS version string of the current machine.
            Windows = Environment.OSVersion.ToString();
        }

        /// <summary>
        /// State, staff and Applications keep their empty defaults, and the password is taken in
        /// its unencrypted form.
        /// </summary>
        public static CherwellAuthentication FromServerSettings(ServerSettings serverSettings)
        {
            CherwellAuthentication cherwellAuthentication = new CherwellAuthentication()
                                                                {
                                                                    UserName = serverSettings.TimesheetServer.UserName,
                                                                    Password =
                                                                        serverSettings.TimesheetServer.UnencryptPassword
                                                                    ,
                                                                    FirmCode = serverSettings.FirmCode,
                                                                    ProductName = "LA" ,
                                                                    Version = "LEAP Accounting v10"
                                                                };


            return cherwellAuthentication;
        }

        public string GetBase64Encoded()
        {
            // An empty value still writes its key, so a default instance begins
            // "|FRM=|USR=|PWD=|STA=" and ends with the OS string after "|WIN=".
            string cherwellAuth = string.Format("|FRM={0}|USR={1}|PWD={2}|STA={3}|SFC={4}|SFN={5}|SFE={6}|SFP={7}|LEP={8}|VER={9}|APP={10}|WIN={11}",
                FirmCode, UserName, Password, State, StaffCode, StaffFullName, StaffEmail, StaffPhoneNumber, ProductName, Version, Applications, Windows
                );

            // ASCII encoding replaces any character outside ASCII with '?' before the Base64
            // conversion.
            byte[] toEncodeByte = Encoding.ASCII.GetBytes(cherwellAuth);
            string returnValue = System.Convert.ToBase64String(toEncodeByte);

            return returnValue;
        }

    }
}

/*
 * Holds a user name and password as plain settable string properties.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class LoginResult
    {
        #region Properties

        public String UserName { get; set; }
        public String Password { get; set; }

        #endregion
    }
}

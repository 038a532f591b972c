/*
 * Holds server connection settings for XML serialization: Username and Password elements are
 * written, while Address is skipped and read lazily from configuration. The password is kept only
 * in encrypted form, and the read-only UnencryptPassword is skipped by the serializer.
 */
using System.Configuration;

using System.Xml.Serialization;

using Leap.Timesheet.Common;


namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("TimesheetServerSettings")]
    public class TimesheetServerSettings
    {
        private string _address = string.Empty;
        [XmlIgnore]
        public string Address
        {
            get
            {
                // Reread from the PtsAddress app setting on each get while the cached value is
                // null or empty, so assigning an empty string restores the configured address.
                if (string.IsNullOrEmpty(_address))
                {
                    _address = ConfigurationManager.AppSettings["PtsAddress"].ToString();
                }
                return _address;
            }
            set { _address = value; }
        }

        private string _usr = string.Empty;
        [XmlElement("Username")]
        public string UserName
        {
            get { return _usr; }
            set { _usr = value; }
        }

        private string _pwd = string.Empty;
        [XmlElement("Password")]
        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }

        public string UnencryptPassword
        {
            get
            {
                string pwd = string.Empty;
                // An empty stored password returns empty without calling Decrypt.
                if (!string.IsNullOrEmpty(_pwd))
                {
                    pwd = Cryptography.Decrypt(_pwd);
                }
                return pwd;
            }
        }

        public void EncryptPassword(string value)
        {
            _pwd = Cryptography.Encrypt(value);
        }
    }
}

using System.Text;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    //<LEAPWiki UserName="TEST" Password="PASSWORD" Product="Product" Search="Search" />
     [XmlRoot("LEAPWiki")]
    public class LeapWikiAuthentication
    {
        //The userName of the LEAP Wiki Content System.
        [XmlAttribute("UserName")]
        public string UserName { get; set; }

        //The password of the LEAP Wiki Content System.
        [XmlAttribute("Password")]
        public string Password { get; set; }

        //The product to open, i.e. LEAP LAC or LEAP LTU.
        [XmlAttribute("Product")]
        public string Product { get; set; }

        //The help phase to search, i.e "expind"
        [XmlAttribute("Search")]
        public string Search { get; set; }

        /// <summary>
        /// Product is always set; the credentials stay null when no preferences are given, and XML
        /// serialization leaves out null attributes.
        /// </summary>
        public static LeapWikiAuthentication FromServerPreferences(LaPreferences preferences)
        {
            LeapWikiAuthentication authentication = new LeapWikiAuthentication();
            authentication.Product = "LEAP Accounting";

            if (preferences != null)
            {
                authentication.UserName = preferences.SupportUserName;
                authentication.Password = preferences.SupportPassword;
            }

            return authentication;
        }

        /// <summary>
        /// Get the LeapWikiAuthentication information from supplied server settings.
        /// </summary>
        /// <param name="serverSettings"></param>
        /// <returns></returns>
        public static LeapWikiAuthentication FromServerSettings(ServerSettings serverSettings)
        {
            // Uses the timesheet server login as the wiki credentials.
            LeapWikiAuthentication leapWikiAuthentication = new LeapWikiAuthentication()
                                                                {
                                                                    Product = "LEAP Accounting",
                                                                    UserName = serverSettings.TimesheetServer.UserName,
                                                                    Password = serverSettings.TimesheetServer.UnencryptPassword
                                                                };

            return leapWikiAuthentication;
        }
        /// <summary>
        ///  Return the LeapWikiAuthentication as a Base64Encoded String.
        /// </summary>
        /// <returns></returns>
        public string GetBase64Encoded()
        {
            // The whole object is serialized to XML first, so the Base64 output carries the XML
            // tags as well as the values.
            string xmlValue = XmlHelper.Serialize<LeapWikiAuthentication>(this);
            // ASCII replaces any non ASCII character in names or passwords with a question mark.
            byte[] toByte = Encoding.ASCII.GetBytes(xmlValue);

            return System.Convert.ToBase64String(toByte);
        }
    }
}

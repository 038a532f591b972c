/*
 * Wraps several Client elements for XmlSerializer. With XmlElement on the array, each Client
 * element sits directly under the root, and the array starts empty rather than null.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System.Xml.Serialization;

    [XmlRoot("Client_Multi")]
    public class LaClientMultiple
    {
        #region Fields

        LaClient[] clients = new LaClient[0];

        #endregion // Fields

        #region Properties

        [XmlElement(typeof(LaClient), ElementName = "Client")]
        public LaClient[] Clients
        {
            get
            {
                return clients;
            }
            set
            {
                clients = value;
            }
        }

        #endregion // Properties
    }
}

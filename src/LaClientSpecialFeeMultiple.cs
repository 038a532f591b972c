/*
 * Wraps several Client_SpecialFees records for XmlSerializer. Each record is a direct child of the
 * root with no wrapper element, and the array starts empty rather than null.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System.Xml.Serialization;

    [XmlRoot("Client_SpecialFees_Multi")]
    public class LaClientSpecialFeeMultiple
    {
        #region Fields

        LaClientSpecialFee[] _clientSpecialFees = new LaClientSpecialFee[0];

        #endregion // Fields
        #region Properties

        [XmlElement(typeof(LaClientSpecialFee), ElementName = "Client_SpecialFees")]
        public LaClientSpecialFee[] ClientSpecialFees
        {
            get
            {
                return _clientSpecialFees;
            }
            set
            {
                _clientSpecialFees = value;
            }
        }

        #endregion // Properties
    }
}

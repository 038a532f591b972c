/*
 * Maps one Client XML element to and from an object through XmlSerializer, with a read/write
 * property for each child element. It holds the client's code unique, a documents code unique, an
 * update sequence number, short and long names, five phone slots, e-mail and a deleted flag. Three
 * get-only properties build display strings for phone slots 1 to 3 from their area code and
 * number. XmlSerializer writes only public read/write properties, so these display strings never
 * appear in the XML.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System.Xml.Serialization;

    [XmlRoot("Client")]
    public class LaClient
    {
        #region Fields

        /// <summary>
        /// Each field backs one XML-mapped property. The phone and e-mail fields start as
        /// string.Empty, so slots missing from the XML read as empty. The names start as null.
        /// </summary>
        int _codeUnique;
        private int _docsCodeUnique;
        int _maxSeqNum;
        string _shortName;
        string _longName;
        string _phoneType1 = string.Empty;
        string _phoneAreaCode1 = string.Empty;
        string _phoneNumber1 = string.Empty;
        string _phoneType2 = string.Empty;
        string _phoneAreaCode2 = string.Empty;
        string _phoneNumber2 = string.Empty;
        string _phoneType3 = string.Empty;
        string _phoneAreaCode3 = string.Empty;
        string _phoneNumber3 = string.Empty;
        string _phoneType4 = string.Empty;
        string _phoneAreaCode4 = string.Empty;
        string _phoneNumber4 = string.Empty;
        string _phoneType5 = string.Empty;
        string _phoneAreaCode5 = string.Empty;
        string _phoneNumber5 = string.Empty;
        string email = string.Empty;
        int _isDeleted;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Each XmlElement attribute gives the child element name, so CodeUnique reads and writes
        /// Client_CodeUnique.
        /// </summary>
        [XmlElement("Client_CodeUnique")]
        public int CodeUnique
        {
            get
            {
                return this._codeUnique;
            }
            set
            {
                this._codeUnique = value;
            }
        }
        /// <summary>
        /// Mapped to its own element and kept apart from CodeUnique; nothing here links the two
        /// values.
        /// </summary>
        [XmlElement("Client_Documents_CU")]
        public int DocumentsCodeUnique
        {
            get
            {
                return this._docsCodeUnique;
            }
            set
            {
                this._docsCodeUnique = value;
            }
        }
        /// <summary>
        /// The update sequence number for this one client. LaClientList carries a separate
        /// Client_MaxUpdateSeqNum for the whole list.
        /// </summary>
        [XmlElement("Client_UpdateSeqNum")]
        public int MaxSequenceNumber
        {
            get
            {
                return this._maxSeqNum;
            }
            set
            {
                this._maxSeqNum = value;
            }
        }
        [XmlElement("Client_ShortName")]
        public string ShortName
        {
            get
            {
                return this._shortName;
            }
            set
            {
                this._shortName = value;
            }
        }
        [XmlElement("Client_LongName")]
        public string LongName
        {
            get
            {
                return this._longName;
            }
            set
            {
                this._longName = value;
            }
        }
        /// <summary>
        /// Each of the five phone slots is split into type, area code and number elements. These
        /// are independent strings with no checks on format or consistency.
        /// </summary>
        [XmlElement("Client_Phone1_Type")]
        public string PhoneType1
        {
            get
            {
                return this._phoneType1;
            }
            set
            {
                this._phoneType1 = value;
            }
        }
        [XmlElement("Client_Phone2_Type")]
        public string PhoneType2
        {
            get
            {
                return this._phoneType2;
            }
            set
            {
                this._phoneType2 = value;
            }
        }
        [XmlElement("Client_Phone3_Type")]
        public string PhoneType3
        {
            get
            {
                return this._phoneType3;
            }
            set
            {
                this._phoneType3 = value;
            }
        }
        [XmlElement("Client_Phone4_Type")]
        public string PhoneType4
        {
            get
            {
                return this._phoneType4;
            }
            set
            {
                this._phoneType4 = value;
            }
        }
        [XmlElement("Client_Phone5_Type")]
        public string PhoneType5
        {
            get
            {
                return this._phoneType5;
            }
            set
            {
                this._phoneType5 = value;
            }
        }
        /// <summary>
        /// Area codes are stored as text, so leading zeros in the XML survive the round trip.
        /// </summary>
        [XmlElement("Client_Phone1_AreaCode")]
        public string PhoneAreaCode1
        {
            get
            {
                return this._phoneAreaCode1;
            }
            set
            {
                this._phoneAreaCode1 = value;
            }
        }
        [XmlElement("Client_Phone2_AreaCode")]
        public string PhoneAreaCode2
        {
            get
            {
                return this._phoneAreaCode2;
            }
            set
            {
                this._phoneAreaCode2 = value;
            }
        }
        [XmlElement("Client_Phone3_AreaCode")]
        public string PhoneAreaCode3
        {
            get
            {
                return this._phoneAreaCode3;
            }
            set
            {
                this._phoneAreaCode3 = value;
            }
        }
        [XmlElement("Client_Phone4_AreaCode")]
        public string PhoneAreaCode4
        {
            get
            {
                return this._phoneAreaCode4;
            }
            set
            {
                this._phoneAreaCode4 = value;
            }
        }
        [XmlElement("Client_Phone5_AreaCode")]
        public string PhoneAreaCode5
        {
            get
            {
                return this._phoneAreaCode5;
            }
            set
            {
                this._phoneAreaCode5 = value;
            }
        }
        /// <summary>
        /// Numbers are kept as raw text; Phone1 to Phone3 combine them with the area code for
        /// display.
        /// </summary>
        [XmlElement("Client_Phone1_Number")]
        public string PhoneNumber1
        {
            get
            {
                return this._phoneNumber1;
            }
            set
            {
                this._phoneNumber1 = value;
            }
        }
        [XmlElement("Client_Phone2_Number")]
        public string PhoneNumber2
        {
            get
            {
                return this._phoneNumber2;
            }
            set
            {
                this._phoneNumber2 = value;
            }
        }
        [XmlElement("Client_Phone3_Number")]
        public string PhoneNumber3
        {
            get
            {
                return this._phoneNumber3;
            }
            set
            {
                this._phoneNumber3 = value;
            }
        }
        [XmlElement("Client_Phone4_Number")]
        public string PhoneNumber4
        {
            get
            {
                return this._phoneNumber4;
            }
            set
            {
                this._phoneNumber4 = value;
            }
        }
        [XmlElement("Client_Phone5_Number")]
        public string PhoneNumber5
        {
            get
            {
                return this._phoneNumber5;
            }
            set
            {
                this._phoneNumber5 = value;
            }
        }
        /// <summary>
        /// Maps to Client_EMail and defaults to string.Empty.
        /// </summary>
        [XmlElement("Client_EMail")]
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }
        /// <summary>
        /// The deleted flag is kept as the raw int read from the XML, not as a bool.
        /// </summary>
        [XmlElement("Client_Deleted")]
        public int IsDeleted
        {
            get
            {
                return this._isDeleted;
            }
            set
            {
                this._isDeleted = value;
            }
        }

        /// <summary>
        /// Formatted as "(area) number". It is empty only when both parts are null or empty: area
        /// "12" with number "3456" gives "(12) 3456", and an empty area with number "3456" gives
        /// "() 3456".
        /// </summary>
        public string Phone1
        {
            get
            {
                if (string.IsNullOrEmpty(this.PhoneAreaCode1) && string.IsNullOrEmpty(this.PhoneNumber1))
                {
                    return string.Empty;
                }
                return string.Format("({0}) {1}", this.PhoneAreaCode1, this.PhoneNumber1);
            }
        }
        /// <summary>
        /// Same rule as Phone1 for slot 2: with both parts empty it returns string.Empty rather
        /// than "() ".
        /// </summary>
        public string Phone2
        {
            get
            {
                if (string.IsNullOrEmpty(this.PhoneAreaCode2) && string.IsNullOrEmpty(this.PhoneNumber2))
                {
                    return string.Empty;
                }
                return string.Format("({0}) {1}", this.PhoneAreaCode2, this.PhoneNumber2);
            }
        }
        /// <summary>
        /// Same rule for slot 3. It reads through the properties, so a null stored by a setter
        /// counts as empty here too.
        /// </summary>
        public string Phone3
        {
            get
            {
                if (string.IsNullOrEmpty(this.PhoneAreaCode3) && string.IsNullOrEmpty(this.PhoneNumber3))
                {
                    return string.Empty;
                }
                return string.Format("({0}) {1}", this.PhoneAreaCode3, this.PhoneNumber3);
            }
        }
        #endregion // Properties
    }
}

/*
 * Holds staff security IDs as strings read from repeated Security_ID elements. It can check
 * whether an integer ID is present and can rebuild the IDs as an XML fragment.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("LAC_Staff_Security")]
    public class LaStaffSecurity
    {
        private List<string> m_lstSecurityId = new List<string>();

        [XmlElement("Security_ID")]
        public List<string> SecurityId
        {
            get { return m_lstSecurityId; }
            set { m_lstSecurityId = value; }
        }

        public bool IsSecurityIdExists(int iId)
        {
            // Compares against the integer's plain decimal text, so a stored "05" does not match
            // 5.
            return m_lstSecurityId.Contains(iId.ToString());
        }

        public string SecurityXml
        {
            get
            {
                string xmlValues = string.Empty;
                try
                {
                    if (m_lstSecurityId != null)
                    {
                        foreach (string iId in m_lstSecurityId)
                        {
                            if (!string.IsNullOrEmpty(iId))
                            {
                                // For the list "1", "", "7" the result is
                                // "<Security_Id>1</Security_Id><Security_Id>7</Security_Id>";
                                // empty entries are skipped.
                                xmlValues = xmlValues + ("<Security_Id>" + iId + "</Security_Id>");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and whatever text was built so far is
                    // returned.
                    LogHelper.LogError("Unable to translate Staff security XML.", ex);
                }

                return xmlValues;
            }
        }

    }
}

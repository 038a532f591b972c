/*
 * An XML document listing cost recovery ids with a version number. Each id is written as a
 * CostRecCU item inside a CostRecoveriesList element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("LAC_TimeSheet_LastMatterCostRecs")]
    public class LaMatterCostRecoveryList
    {
        #region XML Properties

        private float version;

        [XmlElement("Version")]
        public float Version
        {
            get { return version; }
            set { version = value; }
        }

    	/// <summary>
    	/// There is no initializer, so List is null until it is assigned or deserialized.
    	/// </summary>
    	private int[] list;

        [XmlArray("CostRecoveriesList")]
        [XmlArrayItem("CostRecCU")]
        public int[] List
        {
            get { return list; }
            set { list= value; }
        }

        #endregion
    }
}

using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    ///<DocsSync Type="Terminal"/>
    [XmlRoot("DocsSync")]
    [System.Serializable()]
    public class LaTerminal
    {
        /// <summary>
        /// Presets Type so a new instance serializes as &lt;DocsSync Type="Terminal"/&gt;.
        /// </summary>
        public LaTerminal()
        {
            Type = "Terminal";
        }

        /// <summary>
        /// Gets or sets the Type attriubute of the LaTerminal.
        /// </summary>
        [XmlAttribute("Type")]
        public string Type { get; set; }
    }
}

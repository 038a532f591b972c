/*
 * A key/value pair serialized with XmlSerializer, with both members written as elements. The
 * public parameterless constructor lets the serializer create instances, and ToString returns the
 * key alone.
 */
#region Using Directives

using System.Xml.Serialization;

#endregion

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot]
	public class AutoText : ItemBase
	{
		#region Fields (2)

		private string _key;
		private string _value;

		#endregion Fields

		#region Constructors (2)

		public AutoText()
		{
		}

		public AutoText(string key, string value)
		{
			_key = key;
			_value = value;
		}

		#endregion Constructors

		#region Properties (2)

		[XmlElement]
		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		[XmlElement]
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		#endregion Properties

		#region Methods (1)

		public override string ToString()
		{
			return _key;
		}

		#endregion Methods
	}
}

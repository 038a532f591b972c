/*
 * Lets enum members carry display text through an attribute on their field, read back by looking
 * the field up under the member's name.
 */
using System;
using System.Reflection;

namespace Leap.Timesheet.Common
{
	[AttributeUsage(AttributeTargets.Field)]
	public class StringValueAttribute : Attribute
	{
		private readonly string _value;

		public StringValueAttribute(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
	}

	public static class StringEnum
	{
		/// <summary>
		/// The StringValue text of an enum member, else its name.
		/// </summary>
		public static string GetStringValue(Enum value)
		{
			// A value with no single named member has no such field, so its ToString text is
			// returned.
			FieldInfo field = value.GetType().GetField(value.ToString());
			var attribute = field == null ? null : (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute));
			return attribute == null ? value.ToString() : attribute.Value;
		}
	}
}

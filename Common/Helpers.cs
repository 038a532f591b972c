using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Reflection;

namespace Leap.Timesheet.Common
{
	public static class StackTracer
	{
		/// <summary>
		/// The calling code's stack, for log lines.
		/// </summary>
		public static string StackTrace
		{
			get { return new StackTrace(1, false).ToString(); }
		}
	}

	public static class Null
	{
		/// <summary>
		/// The value a property holds when nothing was entered: the type's static Empty (an empty
		/// string, an empty matter or task), else the default of a value type, else null.
		/// </summary>
		public static object GetNull(PropertyInfo property)
		{
			Type type = property.PropertyType;
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
			FieldInfo field = type.GetField("Empty", flags);
			if (field != null && field.FieldType == type)
				return field.GetValue(null);
			PropertyInfo empty = type.GetProperty("Empty", flags);
			if (empty != null && empty.PropertyType == type)
				return empty.GetValue(null, null);
			return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
		}
	}

	public static class PrintingUtilities
	{
		public static string DefaultPrinterName
		{
			get { return new PrinterSettings().PrinterName; }
		}
	}

	public static class ProcessHelper
	{
		/// <summary>
		/// The name of a running process whose name holds the text (ignoring case), as
		/// Process.GetProcessesByName finds it; null when none runs.
		/// </summary>
		public static string FindProcessByPartialName(string partialName)
		{
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					if (process.ProcessName.IndexOf(partialName, StringComparison.OrdinalIgnoreCase) >= 0)
						return process.ProcessName;
				}
				catch (InvalidOperationException)
				{
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Receives the requests that the hosted timesheet service is sent.
	/// </summary>
	public abstract class IServiceCallback
	{
		public static IServiceCallback CallbackHandler { get; set; }

		public abstract void Callback(string request);
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Leap.Timesheet.Common
{
	public static class GeneralUtilities
	{
		/// <summary>
		/// Number of ids asked for in one ...Multiple call.
		/// </summary>
		public const int SplitArraySize = 100;

		/// <summary>
		/// The client's folder under the user's application data folder; created when missing.
		/// </summary>
		public static string ApplicationDataDirectory
		{
			get
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Timesheet");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// The accounting server's web service address for a host and port.
		/// </summary>
		public static string Get4DAddress(string host, string port)
		{
			return string.Format("http://{0}:{1}/4DSOAP", host, port);
		}

		/// <summary>
		/// The accounting server ends lines with a carriage return alone; this gives CR LF.
		/// </summary>
		public static string Convert4DString(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			return value.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\r", "\r\n");
		}

		/// <summary>
		/// Ends the text with a space so that typing goes on after it.
		/// </summary>
		public static string AddTrailingSpace(string value)
		{
			if (string.IsNullOrEmpty(value) || value.EndsWith(" "))
				return value;
			return value + " ";
		}

		public static string CropText(string text, int start, int maxLength)
		{
			if (text == null || start >= text.Length)
				return text == null ? null : string.Empty;
			return text.Substring(start, Math.Min(maxLength, text.Length - start));
		}

		/// <summary>
		/// Copies every public property that both objects can read and write.
		/// </summary>
		public static void Copy(object source, object target)
		{
			foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
				if (property.CanRead && targetProperty != null && targetProperty.CanWrite && property.GetIndexParameters().Length == 0
					&& targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
					targetProperty.SetValue(target, property.GetValue(source, null), null);
			}
		}

		/// <summary>
		/// The path of a new file for a server reply that could not be read.
		/// </summary>
		public static string GetErrorFilePath()
		{
			return Path.Combine(ApplicationDataDirectory, string.Format("Error_{0:yyyyMMdd_HHmmss_fff}.xml", DateTime.Now));
		}

		public static void SaveXmlToFile(string path, string xml)
		{
			File.WriteAllText(path, xml ?? string.Empty);
		}

		/// <summary>
		/// Splits ids into chunks of at most SplitArraySize, in order.
		/// </summary>
		public static List<int[]> SplitArray(int[] list)
		{
			var result = new List<int[]>();
			if (list == null)
				return result;
			for (int start = 0; start < list.Length; start += SplitArraySize)
			{
				int[] chunk = new int[Math.Min(SplitArraySize, list.Length - start)];
				Array.Copy(list, start, chunk, 0, chunk.Length);
				result.Add(chunk);
			}
			return result;
		}

		public static Guid GetGuidFromString(string value)
		{
			Guid result;
			return Guid.TryParse(value, out result) ? result : Guid.Empty;
		}

		public static bool IsGuidNullorEmpty(Guid value)
		{
			return value == Guid.Empty;
		}

		public static string GetStringFromNullableValue(Guid? value)
		{
			return value == null ? Guid.Empty.ToString() : value.Value.ToString();
		}

		public static string GetUtcDateStringFromNullableValue(DateTime? value)
		{
			return value == null ? string.Empty : string.Format("{0:yyyy/MM/dd}", value);
		}

		public static int ToInt32(bool value)
		{
			return value ? 1 : 0;
		}

		/// <summary>
		/// The BROWSER variable, else the desktop's default browser; null when there is none.
		/// </summary>
		public static string GetDefaultBrowserPath()
		{
			string browser = Environment.GetEnvironmentVariable("BROWSER");
			if (!string.IsNullOrEmpty(browser))
				return browser.Split(':')[0];
			foreach (string candidate in new[] { "/usr/bin/xdg-open", "/usr/bin/x-www-browser" })
			{
				if (File.Exists(candidate))
					return candidate;
			}
			return null;
		}
	}
}

/*
 * Formats each log line with the local time, managed thread id, level, message and any exception,
 * then appends it to the log file under one lock so concurrent writers in this process add whole
 * lines.
 */
using System;
using System.IO;

namespace Leap.Timesheet.Common
{
	/// <summary>
	/// Appends dated lines to Timesheet.log in the application data directory.
	/// </summary>
	public static class LogHelper
	{
		private static readonly object _lock = new object();

		public static void LogInfo(string message)
		{
			Write("INFO", message, null);
		}

		public static void LogWarning(string message, Exception ex)
		{
			Write("WARN", message, ex);
		}

		public static void LogError(string message)
		{
			Write("ERROR", message, null);
		}

		public static void LogError(Exception ex)
		{
			Write("ERROR", null, ex);
		}

		public static void LogError(string message, Exception ex)
		{
			Write("ERROR", message, ex);
		}

		public static void LogFatal(string message, Exception ex)
		{
			Write("FATAL", message, ex);
		}

		private static void Write(string level, string message, Exception ex)
		{
			try
			{
				// A null message leaves an empty slot; an exception's full text, stack included,
				// follows on its own line.
				string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, message, ex == null ? "" : Environment.NewLine + ex);
				lock (_lock)
				{
					// Only IOException is swallowed; other failures reach the caller.
					File.AppendAllText(Path.Combine(GeneralUtilities.ApplicationDataDirectory, "Timesheet.log"), line + Environment.NewLine);
				}
			}
			catch (IOException)
			{
			}
		}
	}
}

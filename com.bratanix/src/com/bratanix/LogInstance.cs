using System;
using System.Diagnostics;
using System.IO;
using com.bratanix.Properties;

namespace com.bratanix {
	/// <summary>
	/// Appends one line per entry (time, type, source, message) to folder/name.extension, and
	/// writes it to the console too when toConsole is set.
	/// </summary>
	public class LogInstance {
		private readonly string Folder;
		private readonly string Source;
		private readonly string FilePath;
		private readonly bool ToConsole;
		private readonly object Lock = new();

		public LogInstance(string folder, string source, string name, string extension, bool toConsole) {
			Folder = folder;
			Source = source;
			FilePath = Path.Combine(folder, name + "." + extension);
			ToConsole = toConsole;
		}

		public void WriteEntry(string message, EventLogEntryType type = EventLogEntryType.Information) {
			string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{Label(type)}\t{Source}\t{message}";
			lock (Lock) {
				Directory.CreateDirectory(Folder);
				File.AppendAllText(FilePath, line + Environment.NewLine);
			}
			if (ToConsole)
				Console.WriteLine(line);
		}

		private static string Label(EventLogEntryType type) => type switch {
			EventLogEntryType.Warning => Strings.EVT_WARNING,
			EventLogEntryType.Error => Strings.EVT_ERROR,
			EventLogEntryType.SuccessAudit => Strings.EVT_SUCCESS_AUDIT,
			EventLogEntryType.FailureAudit => Strings.EVT_FAILURE_AUDIT,
			_ => Strings.EVT_INFO,
		};
	}
}

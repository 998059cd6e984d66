using System.Diagnostics;
using System;
using System.IO;

namespace com.bratanix
{
    /// <summary>
    /// Static front for one shared LogInstance, so callers need no reference of their own.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The log instance, writing to a folder under <see cref="Environment.SpecialFolder.CommonApplicationData"/>
        /// </summary>
        public static LogInstance Instance { get; } = new LogInstance(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Obladex\MyDATA"),   //CommonApplicationData folder
            "com.bratanix.MyData.Log",  //Source field in the log
            "log",     //Log filename
            "txt",     //Extension of the log file
            false);

        /// <summary>
        /// Logs at Information level; both overloads forward to the shared Instance.
        /// </summary>
        public static void WriteEntry(string msg)
        {
            Instance.WriteEntry(msg, EventLogEntryType.Information);
        }
        public static void WriteEntry(string msg, EventLogEntryType evt)
        {
            Instance.WriteEntry(msg, evt);
        }
    }
}

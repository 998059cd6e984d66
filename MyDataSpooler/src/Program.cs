/*
 * Hides the console window, logs the start, parses slash-style arguments into a Logic.Parameters
 * value, and then calls Logic.Init followed by Logic.DbOperationsAsync, but only when an agent ID
 * was given along with either record IDs or both a ready flag and a submission month. When those
 * arguments are missing, it shows the console again and prints the requirement instead. Arguments
 * are matched by case-insensitive prefix, and any argument that matches no prefix is ignored.
 * Exceptions end up as a log entry, and the exit is always logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace com.bratanix
{
    static class Program
    {
        // Command-line argument handling constants
        #region CommandLine interface constants
        const string RECTYPE_PRM = @"/RECTYPE=";
        /// <summary>
        /// Prefixes are uppercase and include the equals sign because ParseArguments checks them
        /// with StartsWith against the upper-cased argument; the value is the text that follows the
        /// prefix.
        /// </summary>
        const string AGENTID_PRM = @"/AGENTID=";
        const string ISREADY_PRM = @"/ISREADY=";
        const string SUBMISSION_PRM = @"/SUBMISSION=";
        const string TIMEOUT_PRM = @"/TIMEOUT=";
        const string RID_PRM = @"/RID=";
        #endregion

        static async Task Main(string[] args)
        {
            // Parse arguments, do logic and exit program in case of error

            try
            {
                // Init parameter data structure
                Logic.Parameters prm = new Logic.Parameters();

                // Make console window invisible
                Native.ShowWindow(Native.GetConsoleWindow(), Native.SW_HIDE);

                // Announce program name and arguments in log file / console
                string elevated = Misc.IsElevated ? "[Elevated]" : string.Empty;
                // Trim removes the trailing space left when the elevated marker is empty.
                Log.WriteEntry(("Starting program: '" + Environment.CommandLine + "' " + elevated).Trim());

                // Parse arguments
                ParseParameters(args, ref prm);

                // Execute logic
                if ((prm.agentid > 0) &&
                     ((prm.isready > 0 && prm.submission > 0) || prm.rids.Count > 0))
                {
                    // Init gets the same parameters before the database work and is called first.
                    // For example, /AGENTID=5678 /ISREADY=1 without a valid /SUBMISSION never
                    // reaches this point, because submission stays 0.
                    Logic.Init(prm);
                    await Logic.DbOperationsAsync(prm);
                }
                else
                {
                    // The window was hidden at startup, so it is shown again to make the message
                    // visible.
                    Native.ShowWindow(Native.GetConsoleWindow(), Native.SW_SHOW);
                    Console.WriteLine("Arguments AGENTID and either RID or " +
                                      "combination of ISREADY and SUBMISSION are mandatory");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and Main then completes normally instead
                // of rethrowing.
                Log.WriteEntry("Unhandled exception: " + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                Log.WriteEntry(@"Exiting program");
            }
        }

        /// <summary>
        /// Builds the displayed program name, shows the console, prints the syntax and examples,
        /// then waits for Enter so the text stays readable.
        /// </summary>
        private static void PrintUsage()
        {
            // Get current executable's program name
            string progName = Path.GetFileName(Environment.GetCommandLineArgs()[0]) ?? "<program>";

            // Uppercase on Windows
            var p = Environment.OSVersion.Platform;
            // Both Unix and MacOSX count as Unix-like.
            bool nixbased = (p == PlatformID.MacOSX || p == PlatformID.Unix);
            // For example, "myapp.exe" is displayed as "MYAPP.EXE" on Windows.
            if (!nixbased) { progName = progName.ToUpper(); }

            // Show console window
            Native.ShowWindow(Native.GetConsoleWindow(), Native.SW_SHOW);

            // Console ouput for console and WinServ
            Console.WriteLine("\r\n" +
                              "Usage: " + progName + " /AGENTID=<value>  (/RID=<value[,value,...]> | (/ISREADY=<value> /SUBMISSION=<YYYYMM>\r\n" +
                              "               [/RECTYPE=<value>])) \r\n\r\n" +
                              "Options:\r\n" +
                              "   /AGENTID=<value>                Specify the Agent ID. Mandatory in all cases. \r\n" +
                              "   /RID=<value[,value,...]>        Specify the Record ID(s) for a one-time run.\r\n" +
                              "   \r\n" +
                              "   ( /ISREADY=<value> /SUBMISSION=<YYYYMM> [/RECTYPE=<value>]) \r\n" +
                              "                                   Specify the ISREADY flag, Submission Month \r\n" +
                              "                                   and optionally Record Type, for a one-time run.\r\n" +
                              "Examples:\r\n" +
                              "  " + progName + " /AGENTID=5678 /RID=12345\r\n" +
                              "  " + progName + " /AGENTID=5678 /ISREADY=1 /SUBMISSION=202311 /RECTYPE=1\r\n" +
                              "  " + progName + " /AGENTID=5678 /ISREADY=1 /SUBMISSION=202311 ");
            Console.ReadLine();
        }

        private static void ParseArguments(string[] args, ref Logic.Parameters prm)
        {
            // Extract single argument values into prm structure

            foreach (string arg in args)
            {
                // Upper-casing makes "/agentid=5" match AGENTID_PRM, and trimming drops
                // surrounding spaces.
                string upperArg = arg.Trim().ToUpperInvariant();

                // The when-guards are tested in order and the first matching prefix wins. If an
                // option is repeated, the later one overwrites scalar fields, while RIDs
                // accumulate.
                switch (upperArg)
                {
                    case var _ when upperArg.StartsWith(RECTYPE_PRM):
                        // TryParse writes 0 on failure, so "/RECTYPE=x" sets rectype to 0.
                        Int32.TryParse(upperArg.Substring(RECTYPE_PRM.Length), out prm.rectype);
                        break;
                    case var _ when upperArg.StartsWith(AGENTID_PRM):
                        Int32.TryParse(upperArg.Substring(AGENTID_PRM.Length), out prm.agentid);
                        break;
                    case var _ when upperArg.StartsWith(ISREADY_PRM):
                        Int32.TryParse(upperArg.Substring(ISREADY_PRM.Length), out prm.isready);
                        break;
                    case var _ when upperArg.StartsWith(SUBMISSION_PRM):
                        // A failed parse leaves submission at 0, and continue moves on to the next
                        // argument.
                        if (!Int32.TryParse(upperArg.Substring(SUBMISSION_PRM.Length), out prm.submission))
                        {
                            continue;
                        }

                        // Accepts YYYYMM from 200001 to 209912 with a month of 1–12. For example,
                        // 202311 passes, while 202313 (month 13) and 199912 are reset to 0, which
                        // makes Main reject the ISREADY/SUBMISSION combination.
                        if ((prm.submission < 200001) || (prm.submission > 209912) ||
                            (prm.submission % 100 < 1) || (prm.submission % 100 > 12))
                        {
                            prm.submission = 0; // Invalid submission YYYYMM
                        }
                        break;
                    case var _ when upperArg.StartsWith(TIMEOUT_PRM):
                        int timeout;
                        // The value is parsed into a local, so a failed parse leaves prm.timeout
                        // unchanged.
                        if (!Int32.TryParse(upperArg.Substring(TIMEOUT_PRM.Length), out timeout))
                        {
                            continue;
                        }

                        // Any negative value is normalized to -1, so "/TIMEOUT=-30" becomes -1.
                        prm.timeout = timeout >= 0 ? timeout : -1;
                        break;
                    case var _ when upperArg.StartsWith(RID_PRM):
                    {
                        string sarg = upperArg.Substring(RID_PRM.Length);

                        // "12,,34" yields "12" and "34" because empty entries are dropped; text
                        // with no comma is kept as a single entry.
                        string[] rids = sarg.Contains(",") ? sarg.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new[] { sarg };

                        foreach (string s in rids)
                        {
                            if (string.IsNullOrWhiteSpace(s)) // eg /RID="  "
                            {
                                continue;
                            }

                            int n;
                            // Each entry is trimmed, so " -1000" parses to -1000 and is added.
                            // Non-numeric entries are skipped, and duplicates are kept.
                            if (int.TryParse(s.Trim(), out n)) // eg. /RID="123456, -1000"
                            {
                                prm.rids.Add(n);
                            }
                        }
                        break;
                    }
                    // These flags must match exactly, so "/MERGE=1" sets nothing.
                    case "/MERGE":
                        prm.merge = true;
                        break;
                    case "/DEMO":
                        prm.demo = true;
                        break;
                }
            }
        }

        private static void ParseParameters(string[] args, ref Logic.Parameters prm)
        {
            // With no arguments, only the usage text is shown; Main still applies its
            // mandatory-argument check to prm afterwards.
            if (args.Length == 0)
            {
                PrintUsage();
                return;
            }

            ParseArguments(args, ref prm);
        }
    }
}

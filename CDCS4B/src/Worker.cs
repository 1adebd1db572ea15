/*
 * Static helpers that control the S4BOCTI.exe helper located beside this executable, limited to
 * the current Windows session: they start it if it is not running, kill it and wait, and read its
 * file version. A base registry path is also cached and read lazily from a machine-wide value.
 * Each public method catches its own exceptions, so callers get false, an empty string or no
 * action instead of an error.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography;
using log4net;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.IO.Compression;

namespace CDCS4B
{
    internal class Worker
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string S4BOCTIname = "S4BOCTI";
        /// <summary>
        /// Cached value, where empty means not yet read; if the registry value is absent, GetValue
        /// returns null and the getter reads it again on every access.
        /// </summary>
        public static string sCDCS4BBaseRegPath = "";

        public static String CDCS4BBaseRegPath
        {
            get {
                if (string.IsNullOrEmpty(sCDCS4BBaseRegPath))
                {
                    Worker.readCDCS4BSettingsFromRegistry();
                }
                return sCDCS4BBaseRegPath;
            }
        }

        /// <summary>
        /// Starts the helper only when no S4BOCTI process exists in this session; a failure to
        /// start is swallowed without logging.
        /// </summary>
        public static void doStartS4BOCTIifNotRunning()
        {
            try
            {
                if (!Worker.isProcessRunningInMySession(S4BOCTIname))
                {
                    Process.Start(Path.Combine(Worker.getCDCS4BPath(), "S4BOCTI.exe"));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Kills at most one matching process and sleeps only if one was found; zero or a negative
        /// waitMS skips the wait. The sleep is needed because Process.Kill returns without waiting
        /// for the process to exit.
        /// </summary>
        public static void doKillS4BOCTIandWait(int waitMS)
        {
            try
            {
                if (Worker.isProcessRunningInMySession(S4BOCTIname))
                {
                    Worker.killProcessInMySession(S4BOCTIname);
                    if (waitMS > 0)
                    {
                        Thread.Sleep(waitMS);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only the session ID is compared, so instances in other sessions are ignored; errors are
        /// logged and reported as not running.
        /// </summary>
        public static bool isProcessRunningInMySession(string processname)
        {
            bool isRunning = false;

            try
            {
                int mySessionId = Process.GetCurrentProcess().SessionId;

                foreach (Process p in Process.GetProcessesByName(processname))
                {
                    if (p.SessionId == mySessionId)
                    {
                        // gotcha! this process instance is running in my current client session
                        isRunning = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error finding process {0}", processname), ex);
            }

            return isRunning;
        }

        /// <summary>
        /// Stops after the first match in this session; if Kill throws, the error is logged and
        /// false is returned.
        /// </summary>
        public static bool killProcessInMySession(string processname)
        {
            bool killed = false;
            try
            {
                int mySessionId = Process.GetCurrentProcess().SessionId;
                foreach (Process p in Process.GetProcessesByName(processname))
                {
                    if (p.SessionId == mySessionId)
                    {
                        // gotcha! this process instance is running in my current client session
                        p.Kill();
                        killed = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error killing process {0}", processname), ex);
            }
            return killed;
        }

        /// <summary>
        /// The folder of this assembly, so S4BOCTI.exe must sit beside it.
        /// </summary>
        private static string getCDCS4BPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static bool readCDCS4BSettingsFromRegistry()
        {
            bool success = false;
            try
            {
                // Returns true even when the value is missing and null is stored; a non-string
                // value makes the cast throw, and that throw is reported as false.
                Worker.sCDCS4BBaseRegPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Mirage\Profiles", "CDCs4b", null);
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        public static string getOCTIVersion()
        {
            String octiVersion = "";

            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(getCDCS4BPath(), "S4BOCTI.exe"));
                octiVersion = String.Format("{0}.{1}.{2}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
            catch (Exception ex)
            {
                log.Error("Error getting OCTI version", ex);
            }

            return octiVersion;
        }
    }
}

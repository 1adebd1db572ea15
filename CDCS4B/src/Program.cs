/*
 * Starts the process. It allows one instance per user through a named global mutex, points
 * log4net's first file appender into the per-user logs folder, creates the shared S4BBaseService
 * and loads its registry settings, then runs the tray context until it exits. If the context ends
 * with restart set, the mutex is released and the same executable is started again, so a restart
 * is a new process. Any exception on this path is shown in a message box and the process ends.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;

using log4net;
using System.Globalization;
using S4BOCTILib.Domain.Services;
using System.Reflection;
using System.Diagnostics;

namespace CDCS4B
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by the tray menu handlers before ExitThread, and read only after Application.Run
        /// returns.
        /// </summary>
        public static bool restart = false;
        /// <summary>
        /// Shared by the tray and its dialogs; it must be created and loaded before
        /// CustomApplicationContext is constructed.
        /// </summary>
        public static S4BBaseService s4bBaseService = null;

        [STAThread]
        static void Main()
        {
            try
            {
                // The name contains domain and user, so each user gets one instance; the Global
                // prefix makes it visible across sessions, so the same user logged on in two
                // sessions also gets just one.
                String octiMutexId = String.Format(CultureInfo.InvariantCulture, "Global\\CDCS4B~{0}~{1}~08F50D73-6A43-464E-BA26-1F48C76DEF9E", Environment.UserDomainName, Environment.UserName);
                bool mutexCreated;
                // mutexCreated is false when the name already exists; a second instance then only
                // writes to the console and returns.
                Mutex mutex = new Mutex(true, octiMutexId, out mutexCreated);
                if (!mutexCreated)
                {
                    Console.WriteLine("CDCS4B is already running");
                }
                else
                {
                    log4net.Config.XmlConfigurator.Configure();

                    // Redirect the first file appender's log file into the logs folder
                    // below the user's documents folder, keeping the configured file name.
                    var rep = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

                    foreach (log4net.Appender.IAppender appender in rep.Root.Appenders)
                    {
                        if (appender is log4net.Appender.FileAppender)
                        {
                            var fap = (log4net.Appender.FileAppender)appender;

                            var pers = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                            System.IO.FileInfo fi = new System.IO.FileInfo(fap.File);

                            // Example: a configured file name app.log becomes Documents\CTI Data
                            // Connector - S4B Link\logs\app.log. ActivateOptions makes the
                            // appender reopen at the new path, and the break means only the first
                            // file appender is moved.
                            fap.File = String.Format(Path.Combine(pers, "CTI Data Connector - S4B Link\\logs") + "\\{0}", fi.Name);
                            fap.ActivateOptions();
                            break;
                        }
                    }
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    string strLongVersion = assembly.GetName().Version.ToString();

                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                    // Major and minor parts are joined without a separator, so file version 2.5
                    // gives "25" and 12.3 gives "123"; this is the version string passed to
                    // S4BBaseService.
                    var strVersion = info.FileMajorPart.ToString() + info.FileMinorPart.ToString();

                    Console.WriteLine("CDCS4BStarter " + strLongVersion + " started...");
                    log.Info("CDCS4BStarter " + strLongVersion + " started...");
                    log.Info("CDCS4BStarter running for user " + Environment.UserDomainName + "\\" + Environment.UserName);

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    if (s4bBaseService == null)
                        s4bBaseService = new S4BBaseService(strVersion, null, null, null);

                    // A false result stops startup through the catch below, which shows this
                    // message.
                    if (!s4bBaseService.readS4BSettingsFromRegistry())
                    {
                        throw new Exception("Can not read necessary registry settings. Please reinstall!");
                    }

                    Application.Run(new CustomApplicationContext());
                    // Keeps the mutex, and so the single-instance check, alive while the tray runs.
                    GC.KeepAlive(mutex);

                    if (restart)
                    {
                        // Starts a fresh copy of this exe after the tray loop has ended. The mutex is
                        // released first, so that the copy does not find it taken.
                        mutex.ReleaseMutex();
                        System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CDCS4B Terminated Unexpectedly", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

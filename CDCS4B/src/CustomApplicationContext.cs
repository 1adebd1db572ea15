/*
 * Runs the tray icon side of the app. It builds a notify icon with a localized context menu, asks
 * for a login when none is stored, and keeps the S4BOCTI helper process running through Worker.
 * Menu handlers either open a modal dialog or end the message loop with ExitThread after setting
 * Program.restart, which Program.Main reads once Application.Run returns to decide whether to
 * launch a new copy. The support item stops the helper, zips its logs, puts the zip path on the
 * clipboard, opens the logs folder and a support page, then starts the helper again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using log4net;
using System.IO;
using System.IO.Compression;

namespace CDCS4B
{
    /// <summary>
    /// Passed to Application.Run by Program.Main; its message loop lasts until one of the handlers
    /// below calls ExitThread.
    /// </summary>
    public class CustomApplicationContext : ApplicationContext
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Owns the notify icon, so disposing it in Dispose also disposes the icon.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIcon;
        static readonly string DefaultTooltip = "CTI Data Connector - Skype for Business Link";

        /// <summary>
        /// InitializeContext runs first because the menu labels read the language from
        /// Program.s4bBaseService, so that service must already be loaded when this constructor
        /// runs.
        /// </summary>
        public CustomApplicationContext()
        {
            this.InitializeContext();
            if (string.IsNullOrEmpty(Program.s4bBaseService.OCTIUser))
            {
                this.ShowConfigForm();
            }
            // The user is checked again rather than using else, so a login entered in the dialog
            // just shown starts the helper at once; if it is still empty, no helper is started and
            // only the tray icon runs.
            if (!string.IsNullOrEmpty(Program.s4bBaseService.OCTIUser))
            {
                Worker.doStartS4BOCTIifNotRunning();
            }
        }

        /// <summary>
        /// Setting Cancel to false lets every opening of the menu go ahead.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // don't do anything
            e.Cancel = false;
        }

        /// <summary>
        /// Reports whether the stored user changed by comparing it with the value read before the
        /// dialog; a cancelled or unchanged dialog returns false. Dispose is called explicitly
        /// because a form shown with ShowDialog is not disposed when it closes.
        /// </summary>
        private bool ShowConfigForm()
        {
            string oldOCTIUser = Program.s4bBaseService.OCTIUser;
            var configForm = new frmLoginData(Program.s4bBaseService);
            configForm.ShowDialog();
            configForm.Dispose();
            return oldOCTIUser != Program.s4bBaseService.OCTIUser;
        }

        /// <summary>
        /// Shows the version dialog modally and always returns true.
        /// </summary>
        private bool ShowVersionInfoForm()
        {
            var versionInfoForm = new frmVersionInfo(Program.s4bBaseService);
            versionInfoForm.ShowDialog();
            versionInfoForm.Dispose();
            return true;
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
        }

        private void notifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Calls NotifyIcon's non-public ShowContextMenu, so a left click opens the same
                // menu as a right click. This depends on that private method name; where it is
                // missing (Mono), a left click does nothing.
                var mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi?.Invoke(notifyIcon, null);
            }
        }

        /// <summary>
        /// Sets the flag that Program.Main checks after Application.Run returns, then ends the
        /// loop; ExitThreadCore stops the helper before Main starts the new copy.
        /// </summary>
        private void doRestart_Click(object sender, EventArgs e)
        {
            Program.restart = true;
            this.ExitThread();
        }

        /// <summary>
        /// Clears the flag, so Main returns without starting a new copy.
        /// </summary>
        private void doExit_Click(object sender, EventArgs e)
        {
            Program.restart = false;
            this.ExitThread();
        }

        /// <summary>
        /// A changed login ends the loop with the restart flag set, so a fresh process starts with
        /// the new user; if the user is unchanged, nothing else happens.
        /// </summary>
        private void showConfig_Click(object sender, EventArgs e)
        {
            if (ShowConfigForm())
            {
                Program.restart = true;
                this.ExitThread();
            }
        }

        private void showVersionInfo_Click(object sender, EventArgs e)
        {
            ShowVersionInfoForm();
        }

        /// <summary>
        /// The inner finally starts the helper again even when zipping fails, and the outer catch
        /// logs any failure, including one from that restart, so no exception leaves the click
        /// handler.
        /// </summary>
        private void doContactSupport_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    log.Debug("Killing S4BOCTI...");
                    // Stops the helper and waits 500 ms before its log files are read.
                    Worker.doKillS4BOCTIandWait(500);

                    // The same folder that Program.Main points the log file appender into.
                    var path2logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CTI Data Connector - S4B Link\\logs");
                    log.Debug(string.Format("Contacting Support - zip logs in {0}", path2logs));

                    // write all logs into S4BOCTI_logs.zip
                    var zipfile = Path.Combine(path2logs, "S4BOCTI_logs.zip");
                    // The archive sits in the logs folder itself, but its name matches neither
                    // search pattern used below, so it is never added to itself.
                    if (File.Exists(zipfile))
                    {
                        log.Debug(string.Format("Archive {0} already exists and will be deleted before zipping logs...", zipfile));
                        File.Delete(zipfile);
                    }
                    else
                    {
                        log.Debug(string.Format("Archive {0} does not exist.", zipfile));
                    }

                    using (var fsDestFile = new FileStream(zipfile, FileMode.Create))
                    {
                        using (var zipfileArchive = new ZipArchive(fsDestFile, ZipArchiveMode.Create))
                        {
                            var pattern = "S4BOCTI.log*";
                            var purepattern = "S4BOCTI.log";

                            // If the helper's main log is missing, every file with .log in its
                            // name is collected, with ".log" as the check string. The starter logs
                            // already match that wider pattern, which is why the second call below
                            // runs only for the narrow one. Example: with S4BOCTI.log present, the
                            // first call adds S4BOCTI.log and S4BOCTI.log.1, and the second adds
                            // CDCS4BStarter.log and CDCS4BStarter.log.2.
                            if (!File.Exists(Path.Combine(path2logs,"S4BOCTI.log")))
                            {
                                // log file does not exist. Include all
                                pattern = "*.log*";
                                purepattern = ".log";
                            }

                            log.Debug(string.Format("Zip all logs in {0} with pattern {1}", path2logs, pattern));
                            addLogsToArchive(path2logs, zipfileArchive, pattern, purepattern);

                            if (pattern == "S4BOCTI.log*")
                            {
                                addLogsToArchive(path2logs, zipfileArchive, "CDCS4BStarter.log*", "CDCS4BStarter.log");
                            }
                        }
                    }

                    // Only when the archive exists is its full path placed on the clipboard, the
                    // logs folder opened in Explorer and the support page opened in the browser.
                    if (File.Exists(zipfile))
                    {
                        Clipboard.Clear();
                        Clipboard.SetText(zipfile, TextDataFormat.Text);
                        log.Debug(string.Format("Archive {0} is set into clipboard", zipfile));

                        log.Debug(string.Format("Directory {0} will be opened in Windows Explorer...", path2logs));
                        Process.Start(path2logs);

                        var contactSupportUrl = "http://www.support-vendor.example/en/supportrequestlog.html";
                        // 1000 is the code that Lang.getString treats as German, so it selects the
                        // German page.
                        if (Program.s4bBaseService.Language == 1000)
                        {
                            contactSupportUrl = "http://www.support-vendor.example/de/supportrequestlog.html";
                        }

                        log.Debug(string.Format("URL {0} will be opened in browser...", contactSupportUrl));
                        System.Diagnostics.Process.Start(contactSupportUrl);
                    }
                    else
                    {
                        log.Error(string.Format("Archive {0} does not exist!", zipfile));
                    }
                }
                finally
                {
                    log.Debug("Restarting S4BOCTI...");
                    Worker.doStartS4BOCTIifNotRunning();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error contacting support", ex);
            }
        }

        /// <summary>
        /// Adds files matching pattern to the archive, keeping only those in which purepattern is
        /// followed by nothing or by a dot. Example with "S4BOCTI.log": S4BOCTI.log and
        /// S4BOCTI.log.1 are added, and S4BOCTI.logold is skipped. Entries are named by file name
        /// only, so the archive is flat. An exception ends this call and is logged, but what was
        /// already added stays in the caller's archive.
        /// </summary>
        private static void addLogsToArchive(string path2logs, ZipArchive arch, string pattern, string purepattern)
        {
            try
            {
                var logs = Directory.GetFiles(path2logs, pattern);
                foreach(var logfile in logs)
                {
                    // Searches the full path returned by GetFiles and takes the first occurrence.
                    int extpos = logfile.IndexOf(purepattern);
                    if (extpos >= 0)
                    {
                        bool include = false;

                        // Text after the match that starts with a dot marks a rotated copy such as
                        // ".1"; a match at the very end is the current log file.
                        if (extpos + purepattern.Length < logfile.Length)
                        {
                            if (logfile.Substring(extpos + purepattern.Length)[0] == '.')
                            {
                                include = true;
                                log.Debug(string.Format("File {0} will be added to archive", logfile));
                            }
                            else
                            {
                                include = false;
                                log.Debug(string.Format("File {0} seems not to be a circular logfile and will be ignored", logfile));
                            }
                        }
                        else
                        {
                            include = true;
                            log.Debug(string.Format("File {0} will be added to archive", logfile));
                        }

                        if (include)
                        {
                            arch.CreateEntryFromFile(logfile, Path.GetFileName(logfile));
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("File {0} does not match pattern {1} and will be ignored.", logfile, purepattern));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error adding Logs with pattern {1} from {0} into archive.", path2logs, pattern), ex);
            }
        }

        /// <summary>
        /// The menu is rebuilt only here, so its labels keep the language that was loaded when the
        /// context was created. Per Lang, the tokens are 103 select login, 101 restart, 109 contact
        /// support, 102 quit and 110 about; each "-" item adds a separator line.
        /// </summary>
        private void InitializeContext()
        {
            components = new System.ComponentModel.Container();

            var icon = CDCS4B.Properties.Resources.cdcs4bstarter;

            notifyIcon = new NotifyIcon(components)
            {
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(),
                Icon = icon,
                Text = CustomApplicationContext.DefaultTooltip,
                Visible = true,
            };

            notifyIcon.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(ContextMenuStrip_Opening);
            notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            notifyIcon.MouseUp += new MouseEventHandler(notifyIcon_MouseUp);

            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Lang.getString(Program.s4bBaseService.Language, 103), null, new EventHandler(showConfig_Click)));
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Lang.getString(Program.s4bBaseService.Language, 101), null, new EventHandler(doRestart_Click)));
            notifyIcon.ContextMenuStrip.Items.Add("-");
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Lang.getString(Program.s4bBaseService.Language, 109), null, new EventHandler(doContactSupport_Click)));
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Lang.getString(Program.s4bBaseService.Language, 102), null, new EventHandler(doExit_Click)));
            notifyIcon.ContextMenuStrip.Items.Add("-");
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Lang.getString(Program.s4bBaseService.Language, 110), null, new EventHandler(showVersionInfo_Click)));
        }

        /// <summary>
        /// Disposing the container also disposes the notify icon it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
        }

        void exitItem_Click(object sender, EventArgs e)
        {
            this.ExitThread();
        }

        /// <summary>
        /// Every ExitThread call here goes through this override, so restart, quit and
        /// changed-login exits all hide the icon and stop the helper, with a 500 ms wait, before
        /// the loop ends.
        /// </summary>
        protected override void ExitThreadCore()
        {
            // before we exit the app, we have to tell the tray to dispose first
            this.notifyIcon.Visible = false;
            Worker.doKillS4BOCTIandWait(500);
            base.ExitThreadCore();
        }
    }

}

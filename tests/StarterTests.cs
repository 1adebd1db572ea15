/*
 * Tests the starter's side: reading the install's registry settings, the login dialog, the
 * language texts, and two tray-icon handlers. Install writes and removes the same keys that the
 * starter and the helper read, and it runs inside the tests, so each test sets up the registry
 * state it needs. The handler tests build CustomApplicationContext without running its constructor
 * and call its private handlers by reflection, so no tray icon is created.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CDCS4B;
using Microsoft.Win32;
using S4BOCTILib.Domain.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What an install writes: HKLM\SOFTWARE\Mirage\Profiles names the settings key, which holds
    /// the language; the user's login is kept below the same key in HKCU.
    /// </summary>
    internal static class Install
    {
        public static void Write(int language, string login)
        {
            // Clears first so that no value from an earlier test remains; a null login leaves the
            // user's key without OCTIUser.
            Remove();
            // The value under PROFILES_REGPATH names the settings key, given as a path relative to
            // the hive.
            Registry.SetValue(S4BBaseService.PROFILES_REGPATH, "CDCs4b", @"SOFTWARE\Mirage\CDCS4B");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Mirage\CDCS4B", "Language", language);
            if (login != null) Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Mirage\CDCS4B", "OCTIUser", login);
        }

        public static void Remove()
        {
            // With false, a missing tree is no error, so Remove can run even when nothing was
            // written.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Mirage", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Mirage", false);
        }
    }

    public class StarterTests
    {
        [Fact]
        public void SettingsAreReadOnlyWhenTheInstallWroteThem()
        {
            // The test expects false without the install's keys, and true once they exist, with
            // Language and OCTIUser filled in.
            var service = new S4BBaseService("10", null, null, null);
            Install.Remove();
            Assert.False(service.readS4BSettingsFromRegistry());

            Install.Write(1000, "jane@example.com");
            Assert.True(service.readS4BSettingsFromRegistry());
            Assert.Equal(1000, service.Language);
            Assert.Equal("jane@example.com", service.OCTIUser);
        }

        [Fact]
        public void LoginDialogRefusesAnEmptyLoginAndStoresAGivenOne()
        {
            Install.Write(0, null);
            var service = new S4BBaseService("10", null, null, null);
            service.readS4BSettingsFromRegistry();
            using (var dialog = new frmLoginData(service))
            {
                dialog.Show();
                int messages = 0;
                // A Windows Forms timer ticks on this thread's message loop, so it fires while the
                // modal message box raised by the empty login runs its loop; each tick closes and
                // counts every form other than the dialog.
                var closer = new Timer { Interval = 200 };
                closer.Tick += (s, e) =>
                {
                    foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList())
                    {
                        messages++;
                        message.Close();
                    }
                };
                closer.Start();
                // Returns only after the timer has closed the message box.
                dialog.AcceptButton.PerformClick();
                closer.Stop();

                // Exactly one message, the dialog still open, and no login taken.
                Assert.Equal(1, messages);
                Assert.True(dialog.Visible);
                Assert.Null(service.OCTIUser);

                // The login goes into the dialog's only text box.
                dialog.Controls.OfType<TextBox>().Single().Text = "jane@example.com";
                dialog.AcceptButton.PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            // A new service reads the registry afresh, which shows that the dialog stored the
            // login where the settings are read.
            var helperSide = new S4BBaseService("10", null, null, null);
            helperSide.readS4BSettingsFromRegistry();
            Assert.Equal("jane@example.com", helperSide.OCTIUser);
        }

        [Fact]
        public void LanguageCode1000GivesGermanTexts()
        {
            // Text 102 for each language code: 1000 gives the German word, while 1033 and 0 both
            // give "Quit".
            Assert.Equal("Beenden", Lang.getString(1000, 102));
            Assert.Equal("Quit", Lang.getString(1033, 102));
            Assert.Equal("Quit", Lang.getString(0, 102));
        }

        [Fact]
        public void LeftClickOnTheIconLeavesTheStarterRunning()
        {
            // GetUninitializedObject builds the context without its constructor, so none of its
            // fields are set; the test passes when the left-click handler returns without
            // throwing.
            var context = (CustomApplicationContext)FormatterServices.GetUninitializedObject(typeof(CustomApplicationContext));
            typeof(CustomApplicationContext).GetMethod("notifyIcon_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        [Fact]
        public void ContactSupportZipsTheLogs()
        {
            string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CTI Data Connector - S4B Link", "logs");
            string kept = logs + ".beforetest";
            // Any existing logs folder is moved aside here and put back in finally.
            if (Directory.Exists(logs)) Directory.Move(logs, kept);
            try
            {
                Directory.CreateDirectory(logs);
                // Files named after the helper's and the starter's logs, with and without a
                // numbered suffix, plus two names that do not match.
                foreach (var name in new[] { "S4BOCTI.log", "S4BOCTI.log.1", "S4BOCTI.logx", "CDCS4BStarter.log", "CDCS4BStarter.log.2", "other.log" })
                {
                    File.WriteAllText(Path.Combine(logs, name), name);
                }
                // While S4BOCTI.log exists, only the matching names are expected in the zip. Once
                // it is deleted, the expected names also include other.log. S4BOCTI.logx stays out
                // in both cases.
                Assert.Equal(new[] { "CDCS4BStarter.log", "CDCS4BStarter.log.2", "S4BOCTI.log", "S4BOCTI.log.1" }, contactSupport(logs));

                File.Delete(Path.Combine(logs, "S4BOCTI.log"));
                Assert.Equal(new[] { "CDCS4BStarter.log", "CDCS4BStarter.log.2", "S4BOCTI.log.1", "other.log" }, contactSupport(logs));
            }
            finally
            {
                Directory.Delete(logs, true);
                if (Directory.Exists(kept)) Directory.Move(kept, logs);
            }
        }

        /// <summary>
        /// The menu item's handler, and the names in the zip it leaves.
        /// </summary>
        private static string[] contactSupport(string logs)
        {
            var context = (CustomApplicationContext)FormatterServices.GetUninitializedObject(typeof(CustomApplicationContext));
            typeof(CustomApplicationContext).GetMethod("doContactSupport_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, new object[] { null, EventArgs.Empty });
            using (var zip = ZipFile.OpenRead(Path.Combine(logs, "S4BOCTI_logs.zip")))
            {
                // Names are sorted ordinally, so upper case comes before lower case and other.log
                // comes last.
                return zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }
    }
}

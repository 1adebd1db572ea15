/*
 * Shows the stored CRM login in an editable box and saves a new one through S4BBaseService. The OK
 * button has no DialogResult of its own, so its click handler decides whether the dialog closes.
 * Cancel closes it without any handler running.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using S4BOCTILib.Domain.Services;

namespace CDCS4B
{
    /// <summary>
    /// Asks for the CRM login. OK with a login sets and stores it for the user; an empty login is
    /// refused and the dialog stays open; Cancel changes nothing.
    /// </summary>
    public class frmLoginData : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly S4BBaseService s4bBaseService;
        private readonly TextBox txtLogin;

        public frmLoginData(S4BBaseService s4bBaseService)
        {
            this.s4bBaseService = s4bBaseService;
            int lang = s4bBaseService.Language;

            this.Text = Lang.getString(lang, 104);
            this.Icon = CDCS4B.Properties.Resources.cdcs4b;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(440, 140);

            var lblLogin = new Label { Text = Lang.getString(lang, 100), Location = new Point(12, 15), Size = new Size(150, 20) };
            // The box starts with the login already held by the service, so pressing OK without
            // editing stores that same value again.
            txtLogin = new TextBox { Text = s4bBaseService.OCTIUser, Location = new Point(170, 12), Size = new Size(258, 20) };
            var lblHint = new Label { Text = Lang.getString(lang, 105), Location = new Point(12, 45), Size = new Size(416, 40) };
            var btnOk = new Button { Text = Lang.getString(lang, 106), Location = new Point(272, 100), Size = new Size(75, 25) };
            // Because this button carries DialogResult.Cancel, clicking it closes the modal dialog
            // on its own. As CancelButton it also answers Esc.
            var btnCancel = new Button { Text = Lang.getString(lang, 107), Location = new Point(353, 100), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            btnOk.Click += new EventHandler(btnOk_Click);

            this.Controls.AddRange(new Control[] { lblLogin, txtLogin, lblHint, btnOk, btnCancel });
            // Enter runs btnOk_Click, so it gets the same empty-login check as a click.
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Trimming makes a login of only spaces count as empty, and a login such as " abc " is
            // stored as "abc".
            string login = txtLogin.Text.Trim();
            if (string.IsNullOrEmpty(login))
            {
                log.Warn("An empty login is refused.");
                MessageBox.Show(Lang.getString(s4bBaseService.Language, 108), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The login is written before DialogResult is set, so the caller sees OK only once the
            // store has returned.
            s4bBaseService.storeOCTIUser(login);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}

/*
 * Shows a fixed about dialog whose texts come from Lang, looked up by the service's language code
 * and a text number. The version line is built once, when the form is created.
 */
using System.Drawing;
using System.Windows.Forms;
using S4BOCTILib.Domain.Services;

namespace CDCS4B
{
    /// <summary>
    /// The about dialog, with the version of the helper S4BOCTI.exe beside this program.
    /// </summary>
    public class frmVersionInfo : Form
    {
        public frmVersionInfo(S4BBaseService s4bBaseService)
        {
            int lang = s4bBaseService.Language;

            this.Text = Lang.getString(lang, 110);
            this.Icon = CDCS4B.Properties.Resources.cdcs4b;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(360, 160);

            var lblProduct = new Label { Text = Lang.getString(lang, 200), Location = new Point(12, 12), Size = new Size(336, 20) };
            // The bold font is derived from the label's current font, so it keeps the face and
            // size the label already has.
            lblProduct.Font = new Font(lblProduct.Font, FontStyle.Bold);
            var lblName = new Label { Text = Lang.getString(lang, 201), Location = new Point(12, 40), Size = new Size(336, 20) };
            // The version text is label text 202, a space, and whatever Worker.getOCTIVersion
            // returns at the time the form is created.
            var lblVersion = new Label { Text = Lang.getString(lang, 202) + " " + Worker.getOCTIVersion(), Location = new Point(12, 65), Size = new Size(336, 20) };
            var lblCopyright = new Label { Text = Lang.getString(lang, 203), Location = new Point(12, 90), Size = new Size(336, 20) };
            var btnOk = new Button { Text = Lang.getString(lang, 106), Location = new Point(273, 122), Size = new Size(75, 25), DialogResult = DialogResult.OK };

            this.Controls.AddRange(new Control[] { lblProduct, lblName, lblVersion, lblCopyright, btnOk });
            this.AcceptButton = btnOk;
            // A single button is both AcceptButton and CancelButton, so Enter, Esc and a click all
            // close the dialog with DialogResult.OK.
            this.CancelButton = btnOk;
        }
    }
}

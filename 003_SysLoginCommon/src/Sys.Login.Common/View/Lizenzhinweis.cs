/*
 * Fixed-size dialog, centered on screen, that shows a license message under a given caption with
 * one OK button. The button returns DialogResult.OK and, as AcceptButton, also answers the Enter
 * key.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    /// <summary>
    /// Hinweis auf das Ablaufen der Lizenz.
    /// </summary>
    public class Lizenzhinweis : Form
    {
        public Lizenzhinweis(string text, string caption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 140);
            // The label has a fixed size and no AutoSize, so longer text wraps inside the 336 by
            // 80 area.
            Controls.Add(new System.Windows.Forms.Label { Name = "_Text", Text = text, Location = new Point(12, 12), Size = new Size(336, 80) });
            Button ok = new Button { Name = "_Ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 105) };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}

/*
 * Collects a new password in two masked boxes with a length hint below them, and judges the
 * confirmation through a ChangePasswordRule created over this control. The login view reads
 * NewPassword and ConfirmationError when OK is pressed with the change section open.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    /// <summary>
    /// Aufklappbarer Teil der Anmeldung: neues Kennwort mit Bestätigung.
    /// </summary>
    public class ChangePassword : UserControl
    {
        internal TextBox _NewPassword = new TextBox { Name = "_NewPassword", PasswordChar = '*', Location = new Point(110, 0), Width = 200 };
        internal TextBox _ConfirmPassword = new TextBox { Name = "_ConfirmPassword", PasswordChar = '*', Location = new Point(110, 28), Width = 200 };
        System.Windows.Forms.Label _Hint = new System.Windows.Forms.Label { Location = new Point(110, 54), AutoSize = true };
        ChangePasswordRule _ChangePasswordRule;

        public ChangePassword()
        {
            // The rule gets a reference to this control, not its values, and is consulted only
            // when ConfirmationError is read.
            _ChangePasswordRule = new ChangePasswordRule(this);
            Controls.Add(new System.Windows.Forms.Label { Text = "Neues Kennwort:", Location = new Point(0, 3), AutoSize = true });
            Controls.Add(_NewPassword);
            Controls.Add(new System.Windows.Forms.Label { Text = "Bestätigung:", Location = new Point(0, 31), AutoSize = true });
            Controls.Add(_ConfirmPassword);
            Controls.Add(_Hint);
            Size = new Size(320, 76);
        }

        /// <summary>
        /// Write-only and display-only: a value of 8 shows "Mindestens 8 Zeichen", but nothing in
        /// this control checks the length.
        /// </summary>
        internal int MinimumPasswordLength
        {
            set { _Hint.Text = string.Format("Mindestens {0} Zeichen", value); }
        }

        internal string NewPassword { get { return _NewPassword.Text; } }

        /// <summary>
        /// null, wenn die Bestätigung zum neuen Kennwort passt, sonst der Hinweis der Regel.
        /// </summary>
        internal string ConfirmationError
        {
            get { return _ChangePasswordRule.Validate(_ConfirmPassword.Text) ? null : _ChangePasswordRule.Description; }
        }
    }
}

/*
 * Login view with user name, password, an optional license warning, a collapsible change-password
 * section and an unlock checkbox, all stacked top to bottom by ArrangeControls. LoginBase sets the
 * mode flags through write-only members, and those that change the layout re-run it; LoginBase
 * also receives the OK, cancel and help clicks, so it must be assigned before any button is
 * clicked. OK checks the password confirmation locally when the change section is open, then
 * passes user name, password and the new password (or null) to LoginBase. The message methods
 * build German texts and show them as message boxes titled after the parent form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Basis.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    /// <summary>
    /// Anmeldung (Benutzer, Kennwort, aufklappbare Kennwortänderung), gesteuert von LoginBase.
    /// </summary>
    public class Login : UserControl
    {
        System.Windows.Forms.Label _Header = new System.Windows.Forms.Label { Name = "_Header", Font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold), Location = new Point(10, 10), Size = new Size(310, 22) };
        System.Windows.Forms.Label _License = new System.Windows.Forms.Label { Name = "_License", ForeColor = Color.DarkRed, AutoSize = true };
        System.Windows.Forms.Label _UserNameLabel = new System.Windows.Forms.Label { Text = "Benutzer:", AutoSize = true };
        TextBox _UserName = new TextBox { Name = "_UserName", Width = 200 };
        System.Windows.Forms.Label _PasswordLabel = new System.Windows.Forms.Label { Text = "Kennwort:", AutoSize = true };
        TextBox _Password = new TextBox { Name = "_Password", PasswordChar = '*', Width = 200 };
        CheckBox _Expand = new CheckBox { Name = "_Expand", Text = "Kennwort ändern", AutoSize = true };
        ChangePassword _ChangePassword = new ChangePassword { Name = "_ChangePassword" };
        CheckBox _Clearing = new CheckBox { Name = "_Clearing", Text = "Benutzer freischalten", AutoSize = true };
        Button _Ok = new Button { Name = "_Ok", Text = "OK" };
        Button _Cancel = new Button { Name = "_Cancel", Text = "Abbrechen" };
        Button _Help = new Button { Name = "_Help", Text = "Hilfe" };
        /// <summary>
        /// Set by LoginBase when a new password is required. It hides the expand checkbox and keeps
        /// the change section open whatever that checkbox's state.
        /// </summary>
        bool _ChangePasswordRequest;
        bool _LicenseVisible;
        /// <summary>
        /// The password box is shown by default; SetPasswordVisibleState can hide it.
        /// </summary>
        bool _PasswordVisible = true;
        bool _ClearingVisible;

        public Login()
        {
            Controls.AddRange(new Control[] { _Header, _License, _UserNameLabel, _UserName, _PasswordLabel, _Password, _Expand, _ChangePassword, _Clearing, _Ok, _Cancel, _Help });
            // Toggling the checkbox re-runs the layout so that the change section appears or
            // disappears.
            _Expand.CheckedChanged += (s, e) => ArrangeControls();
            _Ok.Click += (s, e) => OnOk();
            _Cancel.Click += (s, e) => LoginBase.OnCancelClicked();
            _Help.Click += (s, e) => LoginBase.OnHelpButtonClicked(this);
            // First layout with all flags at their defaults: no license line, password and expand
            // checkbox shown, change section and unlock checkbox hidden.
            ArrangeControls();
        }

        internal LoginBase LoginBase { get; set; }
        internal Button OkButton { get { return _Ok; } }
        internal Button CancelButton { get { return _Cancel; } }

        /// <summary>
        /// The control's Text doubles as the header caption.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _Header.Text = Text;
        }

        internal DateTime ExpireDateForLicense
        {
            set
            {
                // DateTime.MinValue means there is no expiry to warn about and hides the line; the
                // label text is still built from the value.
                _LicenseVisible = value != DateTime.MinValue;
                _License.Text = string.Format("{0} bis {1:d}", WarningRule.Create(ErrorWeightTypes.Weight4).Description, value);
                ArrangeControls();
            }
        }

        internal bool ChangePasswordRequest
        {
            set { _ChangePasswordRequest = value; ArrangeControls(); }
        }

        /// <summary>
        /// Checking the box fires CheckedChanged, which already lays out, but only when the value
        /// actually changes; the explicit call covers the case where it does not.
        /// </summary>
        internal bool ChangePasswordExpanded
        {
            set { _Expand.Checked = value; ArrangeControls(); }
        }

        internal bool ChkClearingVisible
        {
            set { _ClearingVisible = value; ArrangeControls(); }
        }

        internal bool IsChkClearingChecked { get { return _Clearing.Checked; } }

        internal string UserName
        {
            set { _UserName.Text = value; }
        }

        internal bool UserNameEnabled
        {
            set { _UserName.Enabled = value; }
        }

        internal void SetPasswordVisibleState(bool visible)
        {
            _PasswordVisible = visible;
            ArrangeControls();
        }

        internal int MinimumPasswordLength
        {
            set { _ChangePassword.MinimumPasswordLength = value; }
        }

        /// <summary>
        /// The section is open when LoginBase demands a new password or the user has expanded it.
        /// </summary>
        bool ChangePasswordOpen { get { return _ChangePasswordRequest || _Expand.Checked; } }

        /// <summary>
        /// Zeigt die Steuerelemente des Modus und ordnet sie untereinander an.
        /// </summary>
        void ArrangeControls()
        {
            _License.Visible = _LicenseVisible;
            _Password.Visible = _PasswordLabel.Visible = _PasswordVisible;
            _Expand.Visible = !_ChangePasswordRequest;
            _ChangePassword.Visible = ChangePasswordOpen;
            _Clearing.Visible = _ClearingVisible;
            // Rows start below the header. Example with license, password and expand checkbox
            // shown: 40 becomes 64 after the license, 92 after the user, 120 after the password,
            // 146 after the checkbox and 152 after the gap, so the buttons sit at 152 and the
            // control is 187 high.
            int y = 40;
            if (_LicenseVisible) { _License.Location = new Point(10, y); y += 24; }
            _UserNameLabel.Location = new Point(10, y + 3);
            _UserName.Location = new Point(120, y);
            y += 28;
            if (_PasswordVisible)
            {
                _PasswordLabel.Location = new Point(10, y + 3);
                _Password.Location = new Point(120, y);
                y += 28;
            }
            if (!_ChangePasswordRequest) { _Expand.Location = new Point(120, y); y += 26; }
            // ChangePassword sets its own height to 76, so the open section takes 80 pixels.
            if (ChangePasswordOpen) { _ChangePassword.Location = new Point(10, y); y += _ChangePassword.Height + 4; }
            if (_ClearingVisible) { _Clearing.Location = new Point(120, y); y += 26; }
            y += 6;
            _Ok.Location = new Point(85, y);
            _Cancel.Location = new Point(165, y);
            _Help.Location = new Point(245, y);
            // The control resizes to fit its rows plus the button row.
            Size = new Size(330, y + 35);
        }

        void OnOk()
        {
            string newPassword = null;
            // The confirmation is checked only while the section is open; a failure shows the
            // rule's hint and returns before LoginBase is called.
            if (ChangePasswordOpen)
            {
                string error = _ChangePassword.ConfirmationError;
                if (error != null)
                {
                    ShowMessage(error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // With the section closed, newPassword stays null when it reaches LoginBase.
                newPassword = _ChangePassword.NewPassword;
            }
            LoginBase.OnOkButtonClicked(_UserName.Text, _Password.Text, newPassword);
        }

        DialogResult ShowMessage(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The caption is the hosting form's title, or the control's own Text when it is not on
            // a form.
            return MessageBox.Show(this, text, ParentForm != null ? ParentForm.Text : Text, buttons, icon);
        }

        string RulesText(LoginSettings settings)
        {
            if (!settings.IsComplexityActive)
            {
                return new StringLengthRangeRule { MinimumLength = settings.MinimumPasswordLength }.Description + ".";
            }
            PasswordComplexityValidationRule rule = new PasswordComplexityValidationRule { MinimumLength = settings.MinimumPasswordLength, UserName = "" };
            // Validate runs on an empty password before ValidationText is read, and its result is
            // ignored; a fixed line about the employee name is then appended.
            rule.Validate("");
            return rule.ValidationText + Environment.NewLine + "- Es dürfen nicht mehr als zwei zusammenhängende Zeichen des Mitarbeiternamens im Kennwort enthalten sein.";
        }

        internal string WrongPasswordMessage(int invalidLogins, bool changePasswordRequest, int maxInvalidLogins, bool loginDisabled)
        {
            // A disabled login replaces every other text.
            if (loginDisabled)
            {
                return "Der Benutzer ist gesperrt. Bitte wenden Sie sich an Ihren Administrator.";
            }
            string text = changePasswordRequest ? "Das bisherige Kennwort ist falsch." : "Das Kennwort ist falsch.";
            // The remaining count also subtracts the current attempt, so a maximum of 5 with 2
            // invalid logins shows 5 - 2 - 1 = 2, and Math.Max keeps it from going below 0. It is
            // left out when there is no limit (0) or invalidLogins is 0.
            if (maxInvalidLogins > 0 && invalidLogins > 0)
            {
                text += string.Format(" Verbleibende Versuche: {0}", Math.Max(0, maxInvalidLogins - invalidLogins - 1));
            }
            return text;
        }

        internal void ShowWrongPasswordMessage(int invalidLogins, bool changePasswordRequest, int maxInvalidLogins, bool loginDisabled)
        {
            ShowMessage(WrongPasswordMessage(invalidLogins, changePasswordRequest, maxInvalidLogins, loginDisabled), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal string WrongUserMessage()
        {
            return "Der Benutzer ist unbekannt.";
        }

        internal void ShowWrongUserMessage()
        {
            ShowMessage(WrongUserMessage(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal string ForceNewPasswordRequest(LoginSettings settings, bool withRules)
        {
            string text = "Ihr Kennwort entspricht nicht den Kennwortrichtlinien. Bitte vergeben Sie ein neues Kennwort.";
            // The rules text is appended only when withRules is set; ShowForceNewPasswordRequest
            // always sets it.
            return withRules ? text + Environment.NewLine + RulesText(settings) : text;
        }

        internal void ShowForceNewPasswordRequest(LoginSettings settings)
        {
            ShowMessage(ForceNewPasswordRequest(settings, true), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        internal void ShowNewPasswordUnsecure(LoginSettings settings)
        {
            ShowMessage("Das neue Kennwort erfüllt die Kennwortrichtlinien nicht:" + Environment.NewLine + RulesText(settings), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal void ShowPasswordAlreadyInHistory()
        {
            ShowMessage("Dieses Kennwort wurde bereits verwendet. Bitte wählen Sie ein anderes Kennwort.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Returns the user's Yes or No to the caller; the message itself changes nothing.
        /// </summary>
        internal DialogResult ShowChangeToEmptyPasswordMsg()
        {
            return ShowMessage("Soll wirklich ein leeres Kennwort gesetzt werden?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        internal void ShowNewPasswordWithHistEnabled()
        {
            ShowMessage("Ihr Kennwort ist abgelaufen. Bitte vergeben Sie ein neues Kennwort.", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        internal DialogResult ShowNewPasswordRequest()
        {
            return ShowMessage("Ihr Kennwort ist abgelaufen. Möchten Sie jetzt ein neues Kennwort vergeben?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}

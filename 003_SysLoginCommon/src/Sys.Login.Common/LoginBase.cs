/*
 * Runs a modal login and password-change dialog backed by a query object. A subclass supplies
 * default settings and the license text, ReadSettings loads the effective LoginSettings, and then
 * one ShowLoginDialog, ShowChangePasswordDialog or SilentLogin call runs. The Login control gets a
 * back-reference to this object. OnOkButtonClicked sends entered credentials to Login or the
 * private ChangePassword; both write into the shared _LoginDialogResult and close the form through
 * CloseForm. TryLogin and CheckUserPassword combine CheckPassword, the invalid-login counter,
 * CheckExpireDate and ValidatePassword, and afterwards Cleanup disposes and nulls control, form,
 * queries and settings, so an instance serves one top-level call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Interop.srvBS;
using Daltetec.Pelriro.Sys.Common.Resources;
using Daltetec.Pelriro.Sys.Login.Common.Database;
using Daltetec.Pelriro.Sys.Login.Common.View;
using Daltetec.Pelriro.Utils;

namespace Daltetec.Pelriro.Sys.Login.Common
{
    /// <summary>
    /// Basisklasse, welche die allgemeine Anmeldung am Pelriro-System implementiert.
    /// </summary>
    public abstract class LoginBase : ILogin
    {
        /// <summary>
        /// True while a ShowChangePasswordDialog call runs; CloseForm and the private
        /// ChangePassword branch on it, and ShowLoginDialog resets it to false.
        /// </summary>
        internal bool ChangePasswordRequest
        { get { return _ChangePasswordRequest; } set { _ChangePasswordRequest = value; } }
        bool _ChangePasswordRequest;
        /// <summary>
        /// Set only during SilentLogin, so that a fallback ShowLoginDialog keeps an empty user name
        /// empty instead of filling in the last logged-on user.
        /// </summary>
        bool _IsSilentLoginRequest;
        /// <summary>
        /// Used for every database access; OnCancelClicked disposes it, and Cleanup disposes and
        /// nulls it.
        /// </summary>
        protected LoginQueriesBase _DbQueries;
        /// <summary>
        /// Taken from the form's first child in the constructor; it receives the dialog mode and
        /// shows all messages.
        /// </summary>
        protected View.Login _LoginControl;
        /// <summary>
        /// Created at field initialisation, before the constructor body runs, which relies on the
        /// form already holding the Login control as Controls[0].
        /// </summary>
        View.LoginForm _Form = new View.LoginForm();
        /// <summary>
        /// Shared result that Login, ChangePassword, OnCancelClicked and CloseForm replace or
        /// adjust while the modal dialog runs; the Show methods return it afterwards.
        /// </summary>
        protected LoginDialogResult _LoginDialogResult;
        /// <summary>
        /// Every dialog and login flow reads it, so ReadSettings or the Settings setter must run
        /// first; Cleanup sets it back to null.
        /// </summary>
        LoginSettings _Settings;
        internal LoginSettings Settings
        { get { return _Settings; } set { _Settings = value; } }

        /// <summary>
        /// true = Form in der Taskleiste anzeigen.
        /// </summary>
        protected bool ShowInTaskBar
        { get { return _Form.ShowInTaskbar; } set { _Form.ShowInTaskbar = value; } }

        ImageConst _ImageConst;
        /// <summary>
        /// Definiert das Icon für das Anmeldeformular.
        /// </summary>
        protected ImageConst FormIcon
        {
            get { return _ImageConst; }
            set
            {
                _ImageConst = value;
                // The null check matters after Cleanup, which nulls _Form; the new value is stored
                // either way.
                if (_Form != null)
                    _Form.Icon = ResourceManager.GetIcon(_ImageConst, new System.Drawing.Size(16,16));
            }
        }
        /// <summary>
        /// Expects the form's first control to be the Login control, links it back to this object
        /// and starts with an empty result whose DialogResult is None.
        /// </summary>
        public LoginBase()
        {
            _LoginControl = _Form.Controls[0] as View.Login;
            _LoginControl.LoginBase = this;
            _LoginDialogResult = new LoginDialogResult();
        }

        public LoginQueriesBase DbQueries { get { return _DbQueries; } set { _DbQueries = value; } }

        /// <summary>
        /// The control's Text is also passed as the caption of the license notice in
        /// ShowLoginDialog.
        /// </summary>
        public string LoginFormText { get { return _LoginControl.Text; } set { _LoginControl.Text = value; } }

        #region EventHandler

        /// <summary>
        /// wird unmittelbar nachdem der Dialog geschlossen wurde aufgerufen
        /// </summary>
        protected virtual void AfterChangePasswordDialogClosed() { }
        /// <summary>
        /// wird unmittelbar nachdem der Dialog geschlossen wurde aufgerufen
        /// </summary>
        protected virtual void AfterLoginDialogClosed() { }

        /// <summary>
        /// Wird unmittelbar vor dem Schließen des Anmeldedialogs aufgerufen.
        /// </summary>
        /// <param name="cancel"></param>
        protected virtual void BeforeLoginDialogClosed(ref bool cancel) { }
        /// <summary>
        /// Wird unmittelbar vor dem Schließen des Passwortänderungs-Dialogs aufgerufen.
        /// </summary>
        /// <param name="cancel"></param>
        protected virtual void BeforeChangePasswordClosed(ref bool cancel) { }
        #endregion

        /// <summary>
        /// DateTime.MinValue as license date means no license warning is shown.
        /// </summary>
        public LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, string userName)
        {
            return ShowLoginDialog(parentWindow, userName, DateTime.MinValue);
        }

        /// <summary>
        /// Resets result and flag, puts the control into login mode and shows the form modally.
        /// After it closes, this overload may show the license notice, releases queries and
        /// resources, and publishes a successful login. Settings and queries must be set
        /// beforehand.
        /// </summary>
        public LoginDialogResult ShowLoginDialog(System.Windows.Forms.IWin32Window parentWindow, string userName, DateTime expireDateForLicense)
        {
            _LoginDialogResult = new LoginDialogResult();
            _ChangePasswordRequest = false; 

            // An empty name falls back to the last logged-on user, except during SilentLogin,
            // where it stays empty.
            if (string.IsNullOrEmpty(userName))
            {
                if (_IsSilentLoginRequest)
                {
                    userName = "";
                }
                else
                {
                    userName = _Settings.LastLoggedOnUser;
                }
            }

            _ChangePasswordRequest = false;

            // Login mode: editable name, visible password field, hidden clearing checkbox, and no
            // change request.
            _LoginControl.ExpireDateForLicense = expireDateForLicense;
            _LoginControl.ChangePasswordRequest = false;
            _LoginControl.ChkClearingVisible = false;
            _LoginControl.UserName = userName;
            _LoginControl.UserNameEnabled = true;
            _LoginControl.SetPasswordVisibleState(true);
            _LoginControl.MinimumPasswordLength = _Settings.MinimumPasswordLength;
            _Form.Text = "Anmeldung";
            // Blocks until the form closes; while it is open, the OK and Cancel handlers fill
            // _LoginDialogResult.
            _Form.ShowDialog(parentWindow);
            AfterLoginDialogClosed();

            //Lizenzablaufmeldung        
            if (expireDateForLicense != DateTime.MinValue && expireDateForLicense.AddDays(-14) <= DateTime.Now
                && !_LoginDialogResult.IsAspMandant && _LoginDialogResult.MitarbeiterTyp != 2 && _LoginDialogResult.MitarbeiterTyp != 32)
            {
                // Shown when a license date was given and lies at most 14 days ahead or has
                // already passed: a license ending in 10 days triggers it, one ending in 20 days
                // does not. It is skipped when IsAspMandant is set and for MitarbeiterTyp 2 and
                // 32.
                Lizenzhinweis lizenzhinweis = new Lizenzhinweis(GetExpireLicenseText(expireDateForLicense), _LoginControl.Text);
                lizenzhinweis.ShowDialog();
            }


            // Closes the queries; Cleanup then nulls control, form and queries, so this object
            // cannot show another dialog afterwards.
            _DbQueries.Close();
            Cleanup();

            if (_LoginDialogResult.DialogResult == DialogResult.OK)
            {
                // The logged-on user is published only on OK; a canceled dialog does not write
                // these values.
                SrpApplicationInformation.LoggedOnUserId = _LoginDialogResult.UserId;
                SrpApplicationInformation.LoggedOnUsername = _LoginDialogResult.UserName;
            }

            return _LoginDialogResult;
        }

        /// <summary>
        /// If the lookup returns null or an empty name, the called overload falls back to the last
        /// logged-on user.
        /// </summary>
        public LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, int userId, DateTime expireDateForLicense)
        {
            string userName = _DbQueries.GetUserNameByUserId(userId);
            return ShowLoginDialog(parentWindow, userName, expireDateForLicense);
        }

        public LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, int userId)
        {
            return ShowLoginDialog(parentWindow, userId, DateTime.MinValue);
        }

        /// <summary>
        /// Shows the dialog with no owner window and no license date.
        /// </summary>
        public LoginDialogResult ShowLoginDialog(int userId)
        {
            return ShowLoginDialog(null, userId, DateTime.MinValue);
        }

        /// <summary>
        /// Wird die Methode als modaler Dialog angezeigt wird, enthält die Rückgabe des
        /// Methodenaufrufs Auskunft darüber, ob das Kennwort geändert wurde. Wurde die Methode
        /// nicht modal aufgerufen, wird DialogResult.None zurückgeben.
        /// </summary>
        /// <param name="parentWindow"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public DialogResult ShowChangePasswordDialog(IWin32Window parentWindow, string userName)
        {
            // Change mode: CloseForm will call BeforeChangePasswordClosed, and the private
            // ChangePassword takes the user id from a name lookup instead of a login check.
            _ChangePasswordRequest = true;
            if (string.IsNullOrEmpty(userName))
            {
                userName = _Settings.LastLoggedOnUser;
            }

            // The name is locked and the clearing checkbox is shown; if it is ticked,
            // ChangePassword also re-enables the account through EnableUser.
            _LoginControl.ChkClearingVisible = true;
            _LoginControl.ChangePasswordRequest = true;
            _LoginControl.ChangePasswordExpanded = true;
            _LoginControl.UserName = userName;
            _LoginControl.UserNameEnabled = false;
            _LoginControl.SetPasswordVisibleState(false);
            _LoginControl.MinimumPasswordLength = _Settings.MinimumPasswordLength;
            _Form.Text = "Kennwortänderung";
            _Form.ShowDialog(parentWindow);
            AfterChangePasswordDialogClosed();
            _DbQueries.Close();
            Cleanup();
            // _LoginDialogResult is not recreated in this method, so unless a handler replaced or
            // set it, its DialogResult is the value it held before, None for a fresh instance.
            return _LoginDialogResult.DialogResult;
        }

        /// <summary>
        /// idIsUserId selects the lookup: true treats the id as a user id, false as an employee id.
        /// </summary>
        public DialogResult ShowChangePasswordDialog(System.Windows.Forms.IWin32Window parentWindow, int userId, bool idIsUserId)
        {
            string userName = null;

            // soll die Id die UserId sein
            if (idIsUserId)
            {
                userName = _DbQueries.GetUserNameByUserId(userId);
            }
            else // Id ist die MitarbeiterId
            {
                userName = _DbQueries.GetUserNameByEmployeeId(userId);
            }

            return ShowChangePasswordDialog(parentWindow, userName);
        }

        /// <summary>
        /// Logs in without showing the form first and falls back to the interactive dialog with the
        /// same name on failure. Silent mode suppresses only the unknown-user message; other
        /// messages from TryLogin and CheckExpireDate can still appear.
        /// </summary>
        public LoginDialogResult SilentLogin(string userName, string password)
        {
            _IsSilentLoginRequest = true;
            Login(userName, password, true);
            if (_LoginDialogResult.DialogResult == DialogResult.OK)
            {
                // In this class IsAspMandant is filled only here; ShowLoginDialog reads it for the
                // license notice.
                _LoginDialogResult.IsAspMandant = _DbQueries.IsAspMandant(_LoginDialogResult.UserId);
            }

            // A user id of 0 or below counts as failure, for example the -1 that Login stores for
            // a wrong password or a blocked account.
            if (_LoginDialogResult.UserId <= 0)
            { //Falsches Passwort -> Login-Dialog anzeigen, damit der User eines angeben kann.
                // This call runs its own Cleanup; the null checks below and inside Cleanup cope
                // with the fields it has already nulled.
                _LoginDialogResult = ShowLoginDialog(null, userName); 
            }

            _IsSilentLoginRequest = false;
            if (_DbQueries != null)
                _DbQueries.Close();

            Cleanup();
            return _LoginDialogResult;
        }

        /// <summary>
        /// The id is treated as an employee id; an unknown id becomes an empty name, which still
        /// runs the silent login and then the dialog.
        /// </summary>
        public LoginDialogResult SilentLogin(int userId, string password)
        {
            string userName = _DbQueries.GetUserNameByEmployeeId(userId);
            if (userName == null)
                userName = "";

            return SilentLogin(userName, password);
        }

        /// <summary>
        /// Holds the message left by the last failed CheckUserPassword call; it is null until the
        /// first failure and is not reset on success.
        /// </summary>
        String _CheckUserPasswordMeldung;

        /// <summary>
        /// Passwortprüfung ohne Anmelde-Dialog
        /// </summary>
        /// <returns>
        /// true:   Passwort korrekt
        /// false:  Passwort falsch
        /// _CheckUserPasswordMeldung   : vordefinierte Popup - Meldung eines möglichen Fehlers
        /// </returns>
        public Boolean CheckUserPassword(Int32 userId, String password)
        {
            LoginQueryResult loginQueryResult;
            Int32 invalidLogins = 0;
            // Constant false here, so the checks and message texts follow a normal login rather
            // than a password change.
            Boolean changePasswordRequest=false;
            string userName;

            userName = _DbQueries.GetUserNameByUserId(userId);
            
            // CheckPassword may already convert a password matched by VergleichePasswortVor87 and
            // save it with a new expiry date.
            loginQueryResult = CheckPassword(userName, password);

            // The counter is read only when account locking is on or the setup type is EAModul;
            // otherwise it stays 0, and the limit below cannot trigger.
            if (_Settings.LockUserAccount || PelriroApplicationSettings.GetSetupType() == SetupType.EAModul)
            {
                invalidLogins = _DbQueries.GetInvalidLoginCount(loginQueryResult.UserId);
            }

            // Reaching the limit blocks the login, for example MaxInvalidLogins 3 with 3 recorded
            // failures; a limit of 0 or below turns this check off.
            if (_Settings.MaxInvalidLogins > 0 && invalidLogins >= _Settings.MaxInvalidLogins)
            {
                loginQueryResult.LoginDisabled = true;
            }

            if (loginQueryResult.LoginDisabled)
            {
                // Unlike TryLogin, this method builds message text instead of showing it. It
                // neither writes the protocol nor disables the user.
                _CheckUserPasswordMeldung = _LoginControl.WrongPasswordMessage(invalidLogins, changePasswordRequest, _Settings.MaxInvalidLogins, loginQueryResult.LoginDisabled);
                return false;
            }

            if (!loginQueryResult.PasswordValid)
            {
                if (!loginQueryResult.UserExists)
                {
                    _CheckUserPasswordMeldung = _LoginControl.WrongUserMessage();
                    return false;
                }
                else
                {
                    _CheckUserPasswordMeldung = _LoginControl.WrongPasswordMessage(invalidLogins, changePasswordRequest, _Settings.MaxInvalidLogins, loginQueryResult.LoginDisabled);
                    return false;
                }
            }
            else
            {
                if (!changePasswordRequest)
                {
                    // CheckExpireDate can show its prompts here and may re-save the password; a
                    // return of -2 skips the rule check below.
                    if (CheckExpireDate(loginQueryResult, GetCryptedPassword(userName, password), userName) > -1)
                    {
                        if (!ValidatePassword(userName, password))
                        {
                            // A password that matches but no longer meets the current rules fails
                            // this check.
                            _CheckUserPasswordMeldung = _LoginControl.ForceNewPasswordRequest(_Settings, true).ToString();
                            return false;
                        }
                    }
                }
                else if (!loginQueryResult.UserExists)
                {
                    _CheckUserPasswordMeldung = _LoginControl.WrongUserMessage();
                    return false;
                }
            }

            return true;
        }

        public string CheckUserPasswordMeldung { get { return _CheckUserPasswordMeldung; } }

        /// <summary>
        /// Hands the subclass defaults to the query object, keeps the settings it returns and
        /// passes their minimum length to the control; this must happen before any dialog or login
        /// method.
        /// </summary>
        public virtual void ReadSettings()
        {
            LoginSettings settingsDefaults = GetDefaultSettings();
            _Settings = _DbQueries.ReadSettings(settingsDefaults);
            _LoginControl.MinimumPasswordLength = _Settings.MinimumPasswordLength;
        }

        /// <summary>
        /// A null newPassword selects a plain login; any other value, including an empty string,
        /// selects a password change.
        /// </summary>
        protected internal virtual void OnOkButtonClicked(string userName, string password, string newPassword)
        {
            if (newPassword == null)
            {
                Login(userName, password, false);
            }
            else
            {
                ChangePassword(userName, password, newPassword);
            }
        }

        /// <summary>
        /// Replaces the shared result rather than editing it, so no user data from an earlier
        /// attempt stays in the returned Cancel result.
        /// </summary>
        internal void OnCancelClicked()
        {
            _LoginDialogResult = new LoginDialogResult();
            _LoginDialogResult.DialogResult = DialogResult.Cancel;
            _Form.Close();
            _DbQueries.Dispose();
        }

        protected internal virtual void OnHelpButtonClicked(Control parentControl)
        {
        }

        /// <summary>
        /// Native routines with ANSI marshalling; each writes into the textH buffer, whose capacity
        /// the wrappers below set.
        /// </summary>
        [DllImport("srpsystools.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern ulong StringCrossFootRH(
            Int32 key,
            Int32 lengthD,
            StringBuilder testD,
            StringBuilder textH);

        [DllImport("srpsystools.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern ulong StringCrossFootRD(
            Int32 key,
            Int32 lengthD,
            StringBuilder testD,
            StringBuilder textH);

        /// <summary>
        /// Calls StringCrossFootRH with an output buffer sized to twice the input length: 6
        /// characters in give a capacity of 12.
        /// </summary>
        public static String StringCrossFoot(Int32 key, String input)
        {
            StringBuilder testD = new StringBuilder(input);
            StringBuilder textH = new StringBuilder(testD.Length * 2);

            StringCrossFootRH(key, testD.Length, testD, textH);

            return textH.ToString();
        }

        /// <summary>
        /// Sizes the output for half the input length and cuts a longer result to that length: 12
        /// characters in allow at most 6 out, and an odd 13 also gives 6.
        /// </summary>
        public static String StringCrossFootRD(Int32 key, String input)
        {
            StringBuilder testD = new StringBuilder(input);
            Int32 l = testD.Length / 2;
            StringBuilder textH = new StringBuilder(l);

            StringCrossFootRD(key, testD.Length, testD, textH);
            if (textH.Length > l)
            {
                return textH.ToString().Substring(0, l);
            }
            else
            {
                return textH.ToString();
            }
        }

        /// <summary>
        /// Supplies the defaults that ReadSettings hands to the query object.
        /// </summary>
        public abstract LoginSettings GetDefaultSettings();


        //Ist der LoginDialogResult = OK, ist der User !eingeloggt!
        private void Login(string userName, string password, bool silentMode)
        {
            // TryLogin returns the user id on success, -1 for a wrong user or password, and -2
            // when the account is blocked or the password must be changed first.
            int result = TryLogin(userName, password, false, silentMode);

            // Preset failure result, so both -1 and -2 end as Cancel with user id -1.
            _LoginDialogResult = LoginDialogResult.Create(string.Empty, DialogResult.Cancel, -1);

            if (result == -2)
            {
                _LoginDialogResult = LoginDialogResult.Create(string.Empty, DialogResult.Cancel, -1);
                return;
            }

            if (result > -1)
            {
                _LoginDialogResult.DialogResult = DialogResult.OK;
                _LoginDialogResult.UserId = result;
                _LoginDialogResult.UserName = userName;
                _LoginDialogResult.Password = password;

                // On success the user becomes the last logged-on user, and the id is passed to the
                // BSGlobalClass interop object through BS_plMitIdLogin before the form is closed.
                _DbQueries.SetLastLoggedOnUser(result);

                BSGlobalClass bsGlobal = new BSGlobalClass();
                bsGlobal.BS_plMitIdLogin = result;

                CloseForm(result);
            }
        }

        /// <summary>
        /// Calls the before-close hook that matches the current mode. A subclass that sets cancel
        /// keeps the form open and turns the result to Cancel, while the user data stays filled in.
        /// </summary>
        private void CloseForm(int userId)
        {
            bool cancel = false;

            if (_ChangePasswordRequest)
            {
                BeforeChangePasswordClosed(ref cancel);
            }
            else
            {
                BeforeLoginDialogClosed(ref cancel);
            }

            if (!cancel)
            {
                _Form.Close();
            }
            else
            {
                _LoginDialogResult.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Releases control, form and queries and nulls them together with the settings; every step
        /// checks for null, so repeated calls, as in SilentLogin, do not fail here.
        /// </summary>
        private void Cleanup()
        {
            if (_LoginControl != null)
            {
                _LoginControl.Dispose();
            }

            if (_Form != null)
            {
                _Form.Dispose();
            }

            if (_DbQueries != null)
            {
                _DbQueries.Dispose();
            }

            _LoginControl = null;
            _Form = null;
            _DbQueries = null;
            _Settings = null;
        }

        /// <summary>
        /// The id goes to GetUserNameByEmployeeId, and the password is then set directly through
        /// the overload below.
        /// </summary>
        public void ChangePassword(Int32 userId, String password)
        {
            String userName = _DbQueries.GetUserNameByEmployeeId(userId);
            ChangePassword(userName, password);
        }

        /// <summary>
        /// Stores the hashed password with yesterday as expiry date, without rule or history
        /// checks; a later CheckExpireDate that reads this date back sees it as past.
        /// </summary>
        public void ChangePassword(String userName, String password)
        {
            Int32 userId = _DbQueries.GetUserIdByName(userName);
            String cryptedPassword = GetCryptedPassword(userName, password);
            DateTime expireDate = DateTime.Now.Date.AddDays(-1); ;
            _DbQueries.UpdateSysPasswordTable(userId, cryptedPassword, expireDate);
        }

        private void ChangePassword(string userName, string password, string newPassword)
        {
            // Holds the user id once known, or -1 or -2 for failure; only a value above -1 leads
            // to saving.
            int validLogin;

            // Login-dialog mode: TryLogin with changePasswordRequest true checks the current
            // password and writes the protocol, but skips the expiry and rule checks on the old
            // password.
            if (!_ChangePasswordRequest)
            {
                validLogin = TryLogin(userName, password, true, false);

                if (validLogin > -1)
                {
                    // The new password must meet the rules; a rejection sets Cancel and does not
                    // close the form.
                    if (!ValidatePassword(userName, newPassword))
                    {
                        _LoginControl.ShowNewPasswordUnsecure(_Settings);
                        _LoginDialogResult.DialogResult = DialogResult.Cancel;
                        return;
                    }

                    // With history active, a new password is refused if it is already in the
                    // history or equals the current input; the equality test is case-sensitive.
                    if ((_Settings.IsHistoryActive && _DbQueries.IsPasswordInHistory(validLogin, GetCryptedPassword(userName, newPassword))) 
                        || (_Settings.IsHistoryActive && newPassword == password))
                    {
                        _LoginControl.ShowPasswordAlreadyInHistory();
                        _LoginDialogResult.DialogResult = DialogResult.Cancel;
                        return;
                    }

                    // In the EAModul setup an empty new password needs the user's confirmation;
                    // answering No cancels.
                    if (newPassword == String.Empty && PelriroApplicationSettings.GetSetupType() == SetupType.EAModul)
                    {
                        if (_LoginControl.ShowChangeToEmptyPasswordMsg() == DialogResult.No)
                        {
                            _LoginDialogResult.DialogResult = DialogResult.Cancel;
                            return;
                        }
                    }

                    _DbQueries.SetLastLoggedOnUser(validLogin);
                }
            }
            else
            {
                // Change-dialog mode: the id comes from the name lookup rather than from TryLogin,
                // so no invalid-login counting and no protocol entry happen here.
                validLogin = _DbQueries.GetUserIdByName(userName);

                if (validLogin > -1)
                {
                    if (!ValidatePassword(userName, newPassword))
                    {
                        _LoginControl.ShowNewPasswordUnsecure(_Settings);
                        _LoginDialogResult.DialogResult = DialogResult.Cancel;
                        return;
                    }

                    if ((_Settings.IsHistoryActive && _DbQueries.IsPasswordInHistory(validLogin, GetCryptedPassword(userName, newPassword)))
                        || (_Settings.IsHistoryActive && newPassword == password))
                    {
                        _LoginControl.ShowPasswordAlreadyInHistory();
                        _LoginDialogResult.DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
            }

            // Saving also renews the expiry date; a ticked clearing checkbox re-enables the
            // account.
            if (validLogin > -1)
            {
                SavePassword(validLogin, GetCryptedPassword(userName, newPassword));
                if (_LoginControl.IsChkClearingChecked)
                {
                    _DbQueries.EnableUser(validLogin);
                }
                _LoginDialogResult.DialogResult = DialogResult.OK;
                _LoginDialogResult.Password = newPassword;
                _LoginDialogResult.UserId = validLogin;
                _LoginDialogResult.UserName = userName;


                // The result now carries the new password and the user; CloseForm may still veto
                // closing through the mode's before-close hook.
                CloseForm(validLogin);
            }
        }

        /// <summary>
        /// Shared login check for Login and the private ChangePassword. It returns the user id, -1
        /// for an unknown user or wrong password, or -2 when the account is blocked, the password
        /// must be replaced, or the expiry prompt requires a change.
        /// </summary>
        private int TryLogin(string userName, string password, bool changePasswordRequest, bool silentMode)
        {
            LoginQueryResult loginQueryResult = CheckPassword(userName, password);
            int invalidLogins = 0;
            bool wrongUserMessageShown = false;

            // The counter is read under the same condition as in CheckUserPassword.
            if (_Settings.LockUserAccount || PelriroApplicationSettings.GetSetupType() == SetupType.EAModul)
            {
                invalidLogins = _DbQueries.GetInvalidLoginCount(loginQueryResult.UserId);
            }

            if (_Settings.MaxInvalidLogins > 0 && invalidLogins >= _Settings.MaxInvalidLogins)
            {
                loginQueryResult.LoginDisabled = true;
            }

            if (loginQueryResult.LoginDisabled)
            {
                // A blocked account is logged and reported without looking at the password result
                // any further.
                _LoginControl.ShowWrongPasswordMessage(invalidLogins, changePasswordRequest, _Settings.MaxInvalidLogins, loginQueryResult.LoginDisabled);
                SaveProtocol(loginQueryResult, userName);
                return -2;
            }

            if (!loginQueryResult.PasswordValid)
            {
                int loginResult = 0;

                if (!loginQueryResult.UserExists)
                {
                    // Silent mode suppresses only this message; the flag prevents a second one
                    // further down.
                    if (!silentMode)
                    {
                        _LoginControl.ShowWrongUserMessage();
                        wrongUserMessageShown = true;
                    }

                    loginResult = -1;
                }
                else
                {
                    _LoginControl.ShowWrongPasswordMessage(invalidLogins, changePasswordRequest, _Settings.MaxInvalidLogins, loginQueryResult.LoginDisabled);
                    // Disables the account when this failure reaches the limit: with limit 3 and 2
                    // earlier failures, 2 + 1 >= 3.
                    if (_Settings.MaxInvalidLogins > 0 && invalidLogins + 1 >= _Settings.MaxInvalidLogins)
                    {
                        _DbQueries.DisableUser(loginQueryResult.UserId);
                    }

                    loginResult = -1;
                }
                SaveProtocol(loginQueryResult, userName);
                // Overwrites the user id so the caller receives -1.
                loginQueryResult.UserId = loginResult;
            }
            else
            {
                if (!changePasswordRequest)
                {
                    // Expiry is checked only for a normal login; an expired password that the user
                    // chooses to change returns -2.
                    if (CheckExpireDate(loginQueryResult, GetCryptedPassword(userName, password), userName) > -1)
                    {
                        if (!ValidatePassword(userName, password))
                        {
                            // A matching password that breaks the current rules must be replaced:
                            // the change section opens and no protocol entry is written.
                            _LoginControl.ShowForceNewPasswordRequest(_Settings);
                            _LoginControl.ChangePasswordExpanded = true;
                            return -2;
                        }
                        SaveProtocol(loginQueryResult, userName);
                    }
                    else
                    {
                        return -2;
                    }
                }
                else
                {
                    SaveProtocol(loginQueryResult, userName);
                }
                // SetActivation runs only after a valid password.
                _DbQueries.SetActivation(loginQueryResult.UserId);
            }

            // Covers results flagged as unknown user, such as users that CheckPassword marked
            // expired: it shows the message unless one was already shown or silent mode is on, and
            // forces -1.
            if (!loginQueryResult.UserExists)
            {
                if (!wrongUserMessageShown && !silentMode)
                {
                    _LoginControl.ShowWrongUserMessage();
                }
                loginQueryResult.UserId = -1;
            }

            return loginQueryResult.UserId;
        }

        private LoginQueryResult CheckPassword(string userName, string passwordInput)
        {
            // Case-insensitive mode lowercases the input before hashing, so "Secret" and "secret"
            // give the same hash.
            string password = passwordInput;
            if (!_Settings.IsCaseSensitive) { password = password.ToLower(); }
            string cryptedPassword = GetCryptedPassword(userName, password);

            // First compares against the hash built from user name and password by
            // GetCryptedPassword.
            LoginQueryResult loginQueryResult = _DbQueries.VergleichePasswortNach87(userName, cryptedPassword, _Settings.IsCaseSensitive);

            // When CheckVersion fails for the user, an expired user counts as nonexistent and the
            // password is compared by VergleichePasswortVor87. A match clears that stored field
            // and saves the new hash, and its fresh expiry date replaces the one in the result.
            if (!_DbQueries.CheckVersion(userName) && loginQueryResult.UserExists)
            {
                loginQueryResult.UserExists = !_DbQueries.IsUserExpired(loginQueryResult.UserId);
                
                if(loginQueryResult.UserExists && !loginQueryResult.LoginDisabled)
                {
                    int loginResult = _DbQueries.VergleichePasswortVor87(userName, password);

                    loginQueryResult.PasswordValid = loginResult > -1;
                    if (loginQueryResult.PasswordValid)
                    {
                        _DbQueries.ClearPasswordField(loginResult);
                        loginQueryResult.ExpireDate = SavePassword(loginResult, cryptedPassword);
                    }
                }
            }

            return loginQueryResult;
        }

        private void SaveProtocol(LoginQueryResult result, string userName)
        {
            String domenUser = String.Empty;
            String machineName = String.Empty;
            try
            {
                domenUser = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                machineName = Environment.MachineName;
            }
            catch { }

            _DbQueries.SaveLoginResult(result, userName, domenUser, machineName, System.IO.Path.GetFileName(Application.ExecutablePath));
        }

        private int CheckExpireDate(LoginQueryResult result, string cryptedPassword, string userName)
        {
            // Returns the user id when the password is not expired or the user declines a change,
            // and -2 when a change is required. With history active the change is mandatory;
            // without it, any answer but Yes re-saves the current hash, which sets a new expiry
            // date.
            if (result.ExpireDate < DateTime.Now)
            {
                if (_Settings.IsHistoryActive)
                {
                    _LoginControl.ShowNewPasswordWithHistEnabled();
                }
                else
                {
                    if (_LoginControl.ShowNewPasswordRequest() != DialogResult.Yes)
                    {
                        SavePassword(result.UserId, cryptedPassword);
                        return result.UserId;
                    }
                }

                _LoginControl.ChangePasswordExpanded = true;
                return -2;
            }
            return result.UserId;
        }

        /// <summary>
        /// Hashes the upper-cased, trimmed user name followed by the password through
        /// StringCrossFoot with key 5: " admin " and "pw" give the input "ADMINpw". Subclasses may
        /// override this.
        /// </summary>
        protected virtual string GetCryptedPassword(string userName, string password)
        {
            String plainText = String.Format("{0}{1}", userName.ToUpper().Trim(), password);
            return StringCrossFoot(5, plainText);
        }

        /// <summary>
        /// Überprüft, ob ein Kennwort gültig ist oder nicht.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns>true, wenn das Passwort i.O. ist.</returns>
        private bool ValidatePassword(String userName, String password)
        {
            // With complexity active, the rule object checks length and user name; otherwise only
            // the length counts, so a minimum of 8 rejects "abc" and a null password counts as
            // empty.
            bool isValid = false;

            if (Settings.IsComplexityActive)
            {
                PasswordComplexityValidationRule complexityPasswordValidationRule = new PasswordComplexityValidationRule
                {
                    MinimumLength = _Settings.MinimumPasswordLength,
                    UserName = userName
                };

                isValid = complexityPasswordValidationRule.Validate(password);
            }
            else
            {
                if (password == null) { password = ""; }
                isValid = password.Length >= _Settings.MinimumPasswordLength;
            }
            return isValid;
        }

        /// <summary>
        /// Speichert ein neues Passwort für den Benutzer, die History
        /// wird ggf. beachtet und das Passwortverfallsdatum aktualisiert.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="cryptedPassword"></param>
        /// <returns>Das Passwortverfallsdatum</returns>
        private DateTime SavePassword(int userId, string cryptedPassword)
        {
            // Without a positive Auslaufzeitraum the expiry is DateTime.MaxValue's date, which
            // CheckExpireDate never sees as past; otherwise it is that many days from today, for
            // example 90 gives today plus 90 days.
            DateTime expireDate = DateTime.MaxValue.Date;
            if (_Settings.Auslaufzeitraum > 0)
            {
                expireDate = DateTime.Now.Date.AddDays(_Settings.Auslaufzeitraum);
            }

            _DbQueries.SavePassword(userId, cryptedPassword, expireDate, _Settings.IsHistoryActive, _Settings.PasswordHistoryLength);
            return expireDate;
        }

        /// <summary>
        /// Supplies the text of the license notice that ShowLoginDialog shows near expiry.
        /// </summary>
        public abstract string GetExpireLicenseText(DateTime expireDateForLicense);
    }
}

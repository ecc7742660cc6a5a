/*
 * Runs each LoginBase job against the seeded database of a fresh fixture, with a DialogDriver
 * answering the modal dialogs. Each test queues the expected dialog steps before it calls the job,
 * because the job blocks until its dialogs close. The test then compares the recorded message
 * texts with what it expects. Pending of 0 shows that every queued step ran. Direct SQL and
 * SqlServerLoginQueries calls set up state before a job and check the stored rows after it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Daltetec.Pelriro.Sys.Login.Common;
using Daltetec.Pelriro.Sys.Login.Common.Database;
using Daltetec.Pelriro.Utils;
using Daltetec.Pelriro.Utils.Database;
using Interop.srvBS;
using Xunit;

namespace Backend.Tests.Login
{
    /// <summary>
    /// One test per job of LoginBase on the seeded database, then the branches the jobs rest on.
    /// </summary>
    public class LoginJobTests : LoginFixture
    {
        /// <summary>
        /// Shared expected texts. The lock tests build the remaining-attempt messages by appending
        /// to WrongPassword.
        /// </summary>
        const string WrongPassword = "Das Kennwort ist falsch.";
        const string Locked = "Der Benutzer ist gesperrt. Bitte wenden Sie sich an Ihren Administrator.";

        [Fact]
        public void LoginDialog_RefusesUnknownUserAndWrongPassword_ThenLogsOnAndRemembersTheUser()
        {
            LoginDialogResult result;
            // Both logged-on ids are reset to 0 first, so the asserts that they equal 1 show that
            // the login set them.
            SrpApplicationInformation.LoggedOnUserId = 0;
            new BSGlobalClass().BS_plMitIdLogin = 0;
            // Three attempts run in order: an unknown user, then a wrong password with its message
            // box answered each time, then the right password.
            using (DialogDriver driver = new DialogDriver().Ok("niemand", "x").Answer().Ok("admin", "falsch").Answer().Ok("admin", Password))
            {
                result = NewLogin().ShowLoginDialog(null, "admin");
                Assert.Equal(new[] { "Der Benutzer ist unbekannt.", WrongPassword }, driver.Messages);
                Assert.Equal(0, driver.Pending);
            }
            Assert.Equal(DialogResult.OK, result.DialogResult);
            Assert.Equal(1, result.UserId);
            Assert.Equal("admin", result.UserName);
            Assert.Equal(1, SrpApplicationInformation.LoggedOnUserId);
            Assert.Equal(1, new BSGlobalClass().BS_plMitIdLogin);
            using (SqlServerLoginQueries queries = new SqlServerLoginQueries(NewDatabase()))
            {
                Assert.Equal("admin", queries.ReadSettings(Defaults()).LastLoggedOnUser);
            }
            // The test expects 3 protocol rows after the three attempts: two refusals and the
            // logon.
            Assert.Equal(3L, Scalar<long>("SELECT COUNT(*) FROM SYS_LoginProtokoll"));
        }

        [Fact]
        public void LoginDialog_ByUserId_ShowsTheUserName()
        {
            // The Read step records the name box before Ok(null, …) leaves that box untouched. The
            // dialog opened by user id 1 must therefore already show "admin".
            using (DialogDriver driver = new DialogDriver().Read("_UserName").Ok(null, Password))
            {
                LoginDialogResult result = NewLogin().ShowLoginDialog(1);
                Assert.Equal(new[] { "admin" }, driver.Messages);
                Assert.Equal(DialogResult.OK, result.DialogResult);
            }
        }

        [Fact]
        public void LoginDialog_ExpiredPassword_AsksForANewOneAndSavesIt()
        {
            // Changing the password through the API makes it expire yesterday (see the test at
            // 464). The next login therefore meets an expired password.
            NewLogin().ChangePassword("admin", Password);
            // The first OK gets the expiry notice. The second fills in a new password, and Ok uses
            // it as the confirmation too because none is given.
            using (DialogDriver driver = new DialogDriver().Ok("admin", Password).Answer().Ok("admin", Password, NewPassword))
            {
                LoginDialogResult result = NewLogin().ShowLoginDialog(null, "admin");
                Assert.Equal(new[] { "Ihr Kennwort ist abgelaufen. Bitte vergeben Sie ein neues Kennwort." }, driver.Messages);
                Assert.Equal(DialogResult.OK, result.DialogResult);
            }
            Assert.True(NewLogin().CheckUserPassword(1, NewPassword));
            // The new expiry is today plus 90 days, the same figure that Defaults passes to
            // LoginSettings.Create.
            Assert.Equal(DateTime.Today.AddDays(90), Scalar<DateTime>("SELECT Auslaufdatum FROM SYS_Passwort WHERE Ps_Id = 1"));
        }

        [Fact]
        public void PasswordChangeInLoginDialog_AppliesConfirmationRulesAndHistory()
        {
            // Four attempts run in order: a mismatched confirmation, a password the complexity
            // rules refuse, the current password, which the history refuses, and finally a valid
            // new one.
            using (DialogDriver driver = new DialogDriver()
                .Ok("admin", Password, NewPassword, "anders").Answer()
                .Ok("admin", Password, "einfach").Answer()
                .Ok("admin", Password, Password).Answer()
                .Ok("admin", Password, NewPassword))
            {
                LoginDialogResult result = NewLogin().ShowLoginDialog(null, "admin");
                Assert.Equal("Die eingegebenen Passwörter sind unterschiedlich", driver.Messages[0]);
                Assert.StartsWith("Das neue Kennwort erfüllt die Kennwortrichtlinien nicht:", driver.Messages[1]);
                Assert.Equal("Dieses Kennwort wurde bereits verwendet. Bitte wählen Sie ein anderes Kennwort.", driver.Messages[2]);
                Assert.Equal(DialogResult.OK, result.DialogResult);
                Assert.Equal(NewPassword, result.Password);
            }
            // Going back from NewPassword to Password is refused because Password is still within
            // the history length of 5. Cancel then ends the dialog.
            using (DialogDriver driver = new DialogDriver().Ok("admin", NewPassword, Password).Answer().Cancel())
            {
                Assert.Equal(DialogResult.Cancel, NewLogin().ShowLoginDialog(null, "admin").DialogResult);
                Assert.Equal(new[] { "Dieses Kennwort wurde bereits verwendet. Bitte wählen Sie ein anderes Kennwort." }, driver.Messages);
            }
        }

        [Fact]
        public void LockedUser_IsRefusedUntilTheChangePasswordDialogUnlocksHim()
        {
            using (SqlServerLoginQueries queries = new SqlServerLoginQueries(NewDatabase()))
            {
                // Locks user 1, the seeded admin, directly through the queries before any dialog
                // opens.
                queries.DisableUser(1);
            }
            using (DialogDriver driver = new DialogDriver().Ok("admin", Password).Answer().Cancel())
            {
                Assert.Equal(DialogResult.Cancel, NewLogin().ShowLoginDialog(null, "admin").DialogResult);
                Assert.Equal(new[] { Locked }, driver.Messages);
            }
            // The name and password boxes are left as the dialog fills them. unlock: true ticks
            // the "_Clearing" box, and the empty message list shows that no message box appeared.
            using (DialogDriver driver = new DialogDriver().Ok(null, null, NewPassword, unlock: true))
            {
                Assert.Equal(DialogResult.OK, NewLogin().ShowChangePasswordDialog(null, "admin"));
                Assert.Empty(driver.Messages);
            }
            // Gesperrt reads 0 once unlocked. The lock test below expects -1 for a locked account.
            Assert.Equal(0L, Scalar<long>("SELECT Gesperrt FROM SYS_Passwort WHERE Ps_Id = 1"));
            Assert.True(NewLogin().CheckUserPassword(1, NewPassword));
        }

        [Fact]
        public void ThreeWrongPasswords_LockTheAccount_WhenLockingIsSwitchedOn()
        {
            // Sets MaxInvalidlogins to "-1". The settings test at the end shows that this value
            // reads as LockUserAccount true.
            Execute("EXEC [dbo].[S_WAC_TsenitNET_Set_UserSetting] 0, 'Daltetec.Pelriro.Sys.Login.MaxInvalidlogins', 0, 0, '-1'");
            using (DialogDriver driver = new DialogDriver().Ok("admin", "a").Answer().Ok("admin", "b").Answer().Ok("admin", "c").Answer()
                .Ok("admin", Password).Answer().Cancel())
            {
                Assert.Equal(DialogResult.Cancel, NewLogin().ShowLoginDialog(null, "admin").DialogResult);
                // The first wrong attempt shows no count, the second shows 1 left and the third 0
                // left. The right password is then refused as locked.
                Assert.Equal(new[] { WrongPassword, WrongPassword + " Verbleibende Versuche: 1", WrongPassword + " Verbleibende Versuche: 0", Locked }, driver.Messages);
            }
            Assert.Equal(-1L, Scalar<long>("SELECT Gesperrt FROM SYS_Passwort WHERE Ps_Id = 1"));
        }

        [Fact]
        public void WrongPasswords_LockTheAccountOnlyAtTheLimitTheQueriesSet()
        {
            Execute("EXEC [dbo].[S_WAC_TsenitNET_Set_UserSetting] 0, 'Daltetec.Pelriro.Sys.Login.MaxInvalidlogins', 0, 0, '-1'");
            // Same setup as the test above, but with queries that raise the limit to 5. After
            // three wrong attempts the messages show 3 and then 2 left, the test cancels, and the
            // account stays unlocked.
            TestLogin login = new TestLogin { LoginFormText = "Pelriro", DbQueries = new FiveAttemptsQueries(NewDatabase()) };
            login.ReadSettings();
            using (DialogDriver driver = new DialogDriver().Ok("admin", "a").Answer().Ok("admin", "b").Answer().Ok("admin", "c").Answer().Cancel())
            {
                Assert.Equal(DialogResult.Cancel, login.ShowLoginDialog(null, "admin").DialogResult);
                Assert.Equal(new[] { WrongPassword, WrongPassword + " Verbleibende Versuche: 3", WrongPassword + " Verbleibende Versuche: 2" }, driver.Messages);
            }
            Assert.Equal(0L, Scalar<long>("SELECT Gesperrt FROM SYS_Passwort WHERE Ps_Id = 1"));
        }

        /// <summary>
        /// Lets the base class read the settings, then overrides only MaxInvalidLogins, so every
        /// other setting stays as stored.
        /// </summary>
        class FiveAttemptsQueries : SqlServerLoginQueries
        {
            public FiveAttemptsQueries(IDatabase db) : base(db)
            {
            }

            public override LoginSettings ReadSettings(LoginSettings defaultSetting)
            {
                LoginSettings settings = base.ReadSettings(defaultSetting);
                settings.MaxInvalidLogins = 5;
                return settings;
            }
        }

        [Fact]
        public void ChangePasswordDialog_ByEmployeeId_ChangesThatUsersPassword()
        {
            // Adds a second person, id 2 with employee id 20, so that the dialog is opened by
            // employee id rather than by user id.
            Execute("INSERT INTO Person_V4 (ps_id, Ps_Kurzname, Ps_MitarbeiterId) VALUES (2, 'bert', 20)");
            using (DialogDriver driver = new DialogDriver().Read("_UserName").Ok(null, null, NewPassword))
            {
                Assert.Equal(DialogResult.OK, NewLogin().ShowChangePasswordDialog(null, 20, false));
                Assert.Equal(new[] { "bert" }, driver.Messages);
            }
            // Checks the new password against person id 2, which shows that the employee id was
            // resolved to that person.
            Assert.True(NewLogin().CheckUserPassword(2, NewPassword));
        }

        [Fact]
        public void LicenceNotice_FollowsTheDialog_WhenTheLicenceEndsWithinFourteenDays()
        {
            // The licence end is 10 days ahead, within the fourteen days named in the test. The
            // notice must follow the cancelled login dialog.
            DateTime end = DateTime.Today.AddDays(10);
            using (DialogDriver driver = new DialogDriver().Read("_License").Cancel().LicenceNotice())
            {
                Assert.Equal(DialogResult.Cancel, NewLogin().ShowLoginDialog(null, "admin", end).DialogResult);
                // The first text comes from the dialog's "_License" label. The second comes from
                // TestLogin.GetExpireLicenseText.
                Assert.Equal(new[] { string.Format("befristete Lizenz bis {0:d}", end), string.Format("Lizenz endet am {0:d}", end) }, driver.Messages);
                Assert.Equal(0, driver.Pending);
            }
        }

        [Fact]
        public void SilentLogin_LogsOnWithoutDialog_AndFallsBackToTheDialogOnAWrongPassword()
        {
            // Gives admin employee id 10 so that SilentLogin(10, …) below finds him.
            Execute("UPDATE Person_V4 SET Ps_MitarbeiterId = 10 WHERE ps_id = 1");
            // With no steps queued, the driver would close any form that appears and record it as
            // "unexpected". An empty message list therefore shows that no dialog opened.
            using (DialogDriver driver = new DialogDriver())
            {
                LoginDialogResult result = NewLogin().SilentLogin("admin", Password);
                Assert.Equal(DialogResult.OK, result.DialogResult);
                Assert.Equal(1, result.UserId);
                Assert.Empty(driver.Messages);
            }
            // A wrong silent password first shows its message box. The dialog then opens with the
            // name filled in, and only the password is typed.
            using (DialogDriver driver = new DialogDriver().Answer().Ok(null, Password))
            {
                LoginDialogResult result = NewLogin().SilentLogin(10, "falsch");
                Assert.Equal(new[] { WrongPassword }, driver.Messages);
                Assert.Equal(DialogResult.OK, result.DialogResult);
                Assert.Equal("admin", result.UserName);
            }
        }

        [Fact]
        public void CheckUserPassword_ReportsAWrongPasswordAsWrong_NotAsLocked()
        {
            TestLogin login = NewLogin();
            Assert.True(login.CheckUserPassword(1, Password));
            Assert.False(login.CheckUserPassword(1, "falsch"));
            // The message left after a failed check must be the wrong-password text, not the
            // locked text.
            Assert.Equal(WrongPassword, login.CheckUserPasswordMeldung);
        }

        [Fact]
        public void LegacyPassword_IsAcceptedAndMigratedToTheNewFormat()
        {
            // Stores the password and info in the legacy form, each passed through
            // StringCrossFoot. A successful check must rewrite Passwort as StringCrossFoot(5) of
            // the upper-case user name followed by the password.
            Execute(string.Format("UPDATE SYS_Passwort SET Passwort = '{0}', info = '{1}' WHERE Ps_Id = 1", LoginBase.StringCrossFoot(5, "Alt#2000"), LoginBase.StringCrossFoot(3, "admin")));
            Assert.True(NewLogin().CheckUserPassword(1, "Alt#2000"));
            Assert.Equal(LoginBase.StringCrossFoot(5, "ADMINAlt#2000"), Scalar<string>("SELECT Passwort FROM SYS_Passwort WHERE Ps_Id = 1"));
            using (SqlServerLoginQueries queries = new SqlServerLoginQueries(NewDatabase()))
            {
                Assert.True(queries.CheckVersion("admin"));
            }
        }

        [Fact]
        public void ChangePasswordApi_ByEmployeeId_SetsThePasswordExpiredSinceYesterday()
        {
            Execute("UPDATE Person_V4 SET Ps_MitarbeiterId = 10 WHERE ps_id = 1");
            NewLogin().ChangePassword(10, NewPassword);
            // The stored value is StringCrossFoot(5) of the upper-case user name followed by the
            // new password.
            Assert.Equal(LoginBase.StringCrossFoot(5, "ADMIN" + NewPassword), Scalar<string>("SELECT Passwort FROM SYS_Passwort WHERE Ps_Id = 1"));
            Assert.Equal(DateTime.Today.AddDays(-1), Scalar<DateTime>("SELECT Auslaufdatum FROM SYS_Passwort WHERE Ps_Id = 1"));
        }

        [Fact]
        public void ProviderDatabase_OpensAgainAfterAFailedOpen_AndReadsNullableScalars()
        {
            // A plain file at the data-source path makes the first open fail. The same IDatabase
            // must open after the file is deleted.
            string blocked = Path.Combine(_Folder, "blocked");
            File.WriteAllText(blocked, "");
            string provider = ConfigurationManager.ConnectionStrings["Pelriro"].ProviderName;
            using (IDatabase db = new ProviderDatabase(new ConnectionStringSettings("Pelriro", "Data Source=" + blocked + ";Initial Catalog=Pelriro", provider)))
            {
                Assert.ThrowsAny<Exception>(() => db.ExecuteScalar<int?>("SELECT ps_id FROM Person_V4 WHERE Ps_Kurzname = 'admin'"));
                File.Delete(blocked);
                Assert.Equal(1, db.ExecuteScalar<int?>("SELECT ps_id FROM Person_V4 WHERE Ps_Kurzname = 'admin'"));
                // When no row matches, ExecuteScalar<int?> returns null instead of throwing.
                Assert.Null(db.ExecuteScalar<int?>("SELECT ps_id FROM Person_V4 WHERE Ps_Kurzname = 'niemand'"));
            }
        }

        [Fact]
        public void ReadSettings_ReadsTUserSettings()
        {
            // Writes each setting as a text value. The empty expiry period reads as 0, "False" and
            // "0" read as false, and "-1" reads as locking switched on.
            foreach (string[] setting in new[] { new[] { "PasswortLaenge", "8" }, new[] { "Auslaufzeitraum", "" }, new[] { "PasswortHistorieAktiv", "False" },
                new[] { "PasswortKomplexAktiv", "0" }, new[] { "PwHistorienLaenge", "3" }, new[] { "MaxInvalidlogins", "-1" }, new[] { "CaseSensitive", "0" } })
            {
                Execute(string.Format("EXEC [dbo].[S_WAC_TsenitNET_Set_UserSetting] 0, 'Daltetec.Pelriro.Sys.Login.{0}', 0, 0, '{1}'", setting[0], setting[1]));
            }
            using (SqlServerLoginQueries queries = new SqlServerLoginQueries(NewDatabase()))
            {
                // Records user 1 as last logged on, so that ReadSettings must return "admin" as
                // LastLoggedOnUser.
                queries.SetLastLoggedOnUser(1);
                LoginSettings settings = queries.ReadSettings(Defaults());
                // Packing the expected and actual values into object arrays checks all eight
                // settings in one assert.
                Assert.Equal(new object[] { 8, 0, false, false, 3, true, false, "admin" }, new object[] { settings.MinimumPasswordLength, settings.Auslaufzeitraum,
                    settings.IsHistoryActive, settings.IsComplexityActive, settings.PasswordHistoryLength, settings.LockUserAccount, settings.IsCaseSensitive, settings.LastLoggedOnUser });
            }
        }
    }
}

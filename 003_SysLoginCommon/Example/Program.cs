/*
 * Runs the example login. A LoginBase subclass supplies the default settings and the licence
 * expiry text. Main connects it to a SqlServerLoginQueries object over the configured database,
 * reads the settings, shows the dialog and turns the result into the exit code.
 */
using System;
using System.Windows.Forms;
using Daltetec.Pelriro.Sys.Common.Resources;
using Daltetec.Pelriro.Sys.Login.Common;
using Daltetec.Pelriro.Sys.Login.Common.Database;
using Daltetec.Pelriro.Utils.Database;

namespace Daltetec.Pelriro.Sys.Login.Example
{
    /// <summary>
    /// Anmeldung der Beispielanwendung: Voreinstellungen und Lizenztext.
    /// </summary>
    class ExampleLogin : LoginBase
    {
        public ExampleLogin()
        {
            FormIcon = ImageConst.Login;
        }

        public override LoginSettings GetDefaultSettings()
        {
            LoginSettings settings = LoginSettings.Create(6, 90, true, true, true);
            settings.PasswordHistoryLength = 5;
            return settings;
        }

        public override string GetExpireLicenseText(DateTime expireDateForLicense)
        {
            return string.Format("Ihre Lizenz läuft am {0:d} ab. Bitte wenden Sie sich an Ihren Händler.", expireDateForLicense);
        }
    }

    static class Program
    {
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            ExampleLogin login = new ExampleLogin { LoginFormText = "Pelriro" };
            // ProviderDatabase looks up the connectionStrings entry named Pelriro and throws
            // ConfigurationErrorsException if it is missing.
            login.DbQueries = new SqlServerLoginQueries(new ProviderDatabase("Pelriro"));
            login.ReadSettings();
            // The cast gives the second null the type string for overload resolution.
            LoginDialogResult result = login.ShowLoginDialog(null, (string)null);
            if (result.DialogResult != DialogResult.OK)
            {
                Console.WriteLine("Nicht angemeldet.");
                // The exit code is 1 for any dialog result other than OK, and 0 after a successful
                // login.
                return 1;
            }
            Console.WriteLine("Angemeldet: {0} (Id {1})", result.UserName, result.UserId);
            return 0;
        }
    }
}

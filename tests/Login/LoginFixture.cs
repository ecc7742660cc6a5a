/*
 * Gives each login test its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose, and builds the databases and logins that point at it. Every NewDatabase
 * call opens a new IDatabase on that folder. Scalar and Execute each open and dispose their own
 * IDatabase. NewLogin joins a TestLogin to SqlServerLoginQueries and reads its settings, and
 * TestLogin takes its defaults from the same Defaults method the tests use.
 */
using System;
using System.Configuration;
using System.IO;
using Daltetec.Pelriro.Sys.Login.Common;
using Daltetec.Pelriro.Sys.Login.Common.Database;
using Daltetec.Pelriro.Utils.Database;

namespace Backend.Tests.Login
{
    /// <summary>
    /// The login as the example program joins it (a LoginBase subclass with SqlServerLoginQueries over the configured
    /// provider), on a fresh database file in a temporary folder for every test.
    /// </summary>
    public abstract class LoginFixture : IDisposable
    {
        protected const string Password = "Pelriro#1";
        protected const string NewPassword = "Neu#Kennwort2";
        /// <summary>
        /// The Guid in "N" format is 32 hex digits without hyphens, so each fixture instance gets a
        /// separate folder name.
        /// </summary>
        protected readonly string _Folder = Path.Combine(Path.GetTempPath(), "login-" + Guid.NewGuid().ToString("N"));

        protected LoginFixture()
        {
            Directory.CreateDirectory(_Folder);
        }

        protected IDatabase NewDatabase()
        {
            string provider = ConfigurationManager.ConnectionStrings["Pelriro"].ProviderName;
            // Only the provider name comes from the configured "Pelriro" entry. The data source is
            // replaced by the test folder, so no test touches a shared database.
            return new ProviderDatabase(new ConnectionStringSettings("Pelriro", "Data Source=" + _Folder + ";Initial Catalog=Pelriro", provider));
        }

        protected static LoginSettings Defaults()
        {
            // Defaults is also TestLogin's GetDefaultSettings, so tests that pass Defaults() to
            // the queries start from the same values as the login. The history length of 5 is set
            // after Create.
            LoginSettings settings = LoginSettings.Create(6, 90, true, true, true);
            settings.PasswordHistoryLength = 5;
            return settings;
        }

        protected TestLogin NewLogin()
        {
            TestLogin login = new TestLogin { LoginFormText = "Pelriro" };
            login.DbQueries = new SqlServerLoginQueries(NewDatabase());
            login.ReadSettings();
            return login;
        }

        protected T Scalar<T>(string query)
        {
            using (IDatabase db = NewDatabase())
            {
                return db.ExecuteScalar<T>(query);
            }
        }

        protected void Execute(string query)
        {
            using (IDatabase db = NewDatabase())
            {
                db.ExecuteNonQuery(query);
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the database files created in the folder.
            Directory.Delete(_Folder, true);
        }

        protected class TestLogin : LoginBase
        {
            public override LoginSettings GetDefaultSettings()
            {
                return Defaults();
            }

            public override string GetExpireLicenseText(DateTime expireDateForLicense)
            {
                // The short-date format follows the current culture. The licence test builds its
                // expected text with the same format, so the two match on any culture.
                return string.Format("Lizenz endet am {0:d}", expireDateForLicense);
            }
        }
    }
}

/*
 * Runs the server in process and exercises its administration service, both directly through the
 * service locator and as a WCF client that OpenClient connects. The constructor snapshots the
 * .config bytes before the server starts. Dispose aborts any client channel, disposes the server,
 * writes the snapshot back and refreshes the touched sections, so that the next test reads the
 * restored file. Changes applied over WCF finish asynchronously and report back through
 * AdministrationCallback, which the tests wait on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Host;
using Daltetec.Framework.Server.Modules.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using Xunit;

namespace Backend.Tests.Server {

    /// <summary>
    /// The server as its host program joins it (container, module, integrity check, WCF host), on the database and .config of the tests.
    /// Tests that apply changes restore the .config afterwards.
    /// </summary>
    public class AdministrationTests : IDisposable {
        /// <summary>
        /// The path of the .config that the server and ConfigurationManager read, which tests both
        /// edit and compare.
        /// </summary>
        private readonly string _ConfigFile = ConfigurationHelper.GetConfiguration().FilePath;
        private readonly byte[] _ConfigContent;
        /// <summary>
        /// By the time the constructor returns, this server already reports Running on the seeded
        /// database, as the first test checks.
        /// </summary>
        private readonly Daltetec.Framework.Server.Host.Server _Server;
        private readonly AdministrationCallback _Callback = new AdministrationCallback();
        /// <summary>
        /// Set only by OpenClient. It stays null in tests that talk to the service directly, and
        /// Dispose checks for that.
        /// </summary>
        private DuplexChannelFactory<IAdministrationSvc> _ChannelFactory;

        public AdministrationTests() {
            // The file is read before the server is built, so Dispose can restore exactly what
            // existed before the test.
            _ConfigContent = File.ReadAllBytes(_ConfigFile);
            _Server = new Daltetec.Framework.Server.Host.Server();
        }

        public void Dispose() {
            // Abort is used rather than Close because it does not throw when the channel has
            // faulted. The channel is ended before the server that hosts its endpoint is disposed.
            if (_ChannelFactory != null)
                _ChannelFactory.Abort();
            _Server.Dispose();
            // The bytes are written back after the server is gone. Each listed section is then
            // refreshed so that ConfigurationManager drops any cached copy taken from a file a
            // test changed.
            File.WriteAllBytes(_ConfigFile, _ConfigContent);
            new[] { "datastoresConfiguration", "transactionDataConfiguration", "remoteAdminCredentialsConfiguration", "system.serviceModel/services" }
                .ToList().ForEach(ConfigurationManager.RefreshSection);
        }

        private IAdministrationSvc Service {
            // Resolves the in-process service on every access, bypassing WCF, so faults arrive as
            // thrown exceptions.
            get { return _Server.ServiceLocator.GetInstance<IAdministrationSvc>(); }
        }

        private IAdministrationSvc OpenClient() {
            // The services must be opened first so the endpoint named "AdministrationSvc" is
            // listening. The InstanceContext routes server callbacks such as ChangesApplied to
            // _Callback.
            _Server.OpenServices();
            _ChannelFactory = new DuplexChannelFactory<IAdministrationSvc>(new InstanceContext(_Callback), "AdministrationSvc");
            return _ChannelFactory.CreateChannel();
        }

        /// <summary>
        /// The arguments are read in name/value pairs. For example, "UserName", "operator",
        /// "Password", "geheim" yields two properties, and with an odd count the last element is
        /// dropped by the integer division.
        /// </summary>
        private static ConfigurationPoco Change(string section, string subSection, params string[] nameValues) {
            return new ConfigurationPoco {
                ConfigurationSection = section, ConfigurationSubSection = subSection,
                ConfigurationProperties = Enumerable.Range(0, nameValues.Length / 2).Select(i => new ConfigurationPropertyPoco {
                    ConfigurationPropertyName = nameValues[2 * i], ConfigurationPropertyValue = nameValues[2 * i + 1] }).ToList()
            };
        }

        /// <summary>
        /// Searches the properties of all pocos and takes the first exact, case-sensitive name
        /// match. It throws if none matches.
        /// </summary>
        private static string Value(List<ConfigurationPoco> configuration, string name) {
            return configuration.SelectMany(c => c.ConfigurationProperties).First(p => p.ConfigurationPropertyName == name).ConfigurationPropertyValue;
        }

        private static string ErrorKey(Action action) {
            // The thrown exception must be exactly FaultException<ErrorInfo>. The test then
            // compares only the resource key in its detail.
            return Assert.Throws<FaultException<ErrorInfo>>(action).Detail.ErrorMessageResourceKey;
        }

        [Fact]
        public void Start_OnTheSeededDatabase_IsRunning() {
            Assert.Equal(ServerOperationMode.Running, Service.GetServerOperationMode());
            Assert.Null(Service.GetLastError());
        }

        [Fact]
        public void Start_WithACommentOnTheDatabaseVersion_IsDatabaseVersionMissmatch() {
            var connections = _Server.ServiceLocator.GetInstance<IDatabaseConnectionsManager>();
            // Writes the comment into the _dbVersion row of tLookup, and a null comment is stored
            // as DBNull.
            Action<string> setComment = comment => {
                using (var connection = connections.CreateConnection())
                    connection.ExecuteNonQuery("UPDATE [dbo].[tLookup] SET [dcComment] = @c WHERE [dcTable] = '_dbVersion'", System.Data.CommandType.Text,
                        connection.CreateParameter("@c", () => (object)comment ?? DBNull.Value, System.Data.DbType.String, 255));
            };
            setComment("update broken off");
            try {
                // The integrity check is run again so the new comment takes effect on the
                // operation mode. The finally block clears the comment so later tests find the
                // database Running.
                _Server.ServiceLocator.GetInstance<IAdminServices>().IntegrityCheck();
                Assert.Equal(ServerOperationMode.DatabaseVersionMissmatch, Service.GetServerOperationMode());
                var error = Service.GetLastError();
                Assert.Equal("InvalidDatabaseVersion", error.ErrorMessageResourceKey);
                Assert.StartsWith("update broken off", error.ErrorMessageParameter.Single().ErrorMessageConstant);
            } finally {
                setComment(null);
            }
        }

        [Fact]
        public void AdministrativeRound_OverWcf_AppliesTheWrittenChangeToTheConfigFile() {
            var client = OpenClient();
            // The returned legitimation authorizes every later write, task and apply in this
            // administrative round.
            var legitimation = client.RequestAdministrativeMode(false);
            Assert.Equal(ServerOperationMode.AdministrationMode, client.GetServerOperationMode());
            Assert.Equal("admin", Value(client.ReadConfiguration("remoteAdminCredentialsConfiguration"), "UserName"));
            Assert.Equal(".", Value(client.ReadConfiguration("transactionDataConfiguration"), "dataSource"));
            Assert.Equal("18524", Value(client.ReadConfiguration("system.serviceModel/services"), "Port"));
            // The default datastore subsection is read here and later written back unchanged,
            // together with the credentials change.
            var datastore = client.ReadConfiguration("datastoresConfiguration").Single(c => c.ConfigurationSubSection == "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase");
            Assert.NotEmpty(Value(new List<ConfigurationPoco> { datastore }, "database"));
            Assert.Empty(client.GetLoggedOnUsers(false));
            // Queuing a task and clearing the pool are called only to confirm they are accepted
            // during administration mode.
            client.QueueDatabaseTask(legitimation, "UpdateReports", 7, 500, new List<string>());
            client.ClearConnectionPool();

            client.WriteConfiguration(legitimation, new List<ConfigurationPoco> {
                Change("remoteAdminCredentialsConfiguration", "Credentials", "UserName", "operator", "Password", "geheim"),
                datastore });
            // Applying runs asynchronously. The result comes back through ChangesApplied, which is
            // waited for up to 20 seconds, and a null ErrorInfo means success.
            client.StopAdministrativeModeAndApplyChanges(legitimation, 0);

            Tuple<Guid, ErrorInfo> applied;
            Assert.True(_Callback.Applied.TryTake(out applied, TimeSpan.FromSeconds(20)));
            Assert.Equal(legitimation, applied.Item1);
            Assert.Null(applied.Item2);
            Assert.Equal(ServerOperationMode.Running, client.GetServerOperationMode());
            var config = File.ReadAllText(_ConfigFile);
            // The property UserName is written as the attribute userName. The password is stored
            // as the shown hex value, not as the written "geheim".
            Assert.Contains("userName=\"operator\"", config);
            Assert.Contains("password=\"e844731b60d40c766eac2cf7637b5c1b\"", config);
        }

        [Fact]
        public void CancelAdministrativeMode_OverWcf_DropsThePendingChanges() {
            var client = OpenClient();
            var legitimation = client.RequestAdministrativeMode(false);
            client.WriteConfiguration(legitimation, new List<ConfigurationPoco> {
                Change("remoteAdminCredentialsConfiguration", "Credentials", "UserName", "operator", "Password", "geheim") });
            // Cancelling discards the written change, and the file still matches the snapshot byte
            // for byte, so WriteConfiguration alone never touches the file.
            client.CancelAdministrativeMode(legitimation);

            Assert.Equal(ServerOperationMode.Running, client.GetServerOperationMode());
            Assert.Equal("admin", Value(client.ReadConfiguration("remoteAdminCredentialsConfiguration"), "UserName"));
            Assert.Equal(_ConfigContent, File.ReadAllBytes(_ConfigFile));
        }

        [Fact]
        public void AppliedTransactionDataFolderThatDoesNotExist_LeavesTheServerNotConfigured() {
            var client = OpenClient();
            var legitimation = client.RequestAdministrativeMode(false);
            client.WriteConfiguration(legitimation, new List<ConfigurationPoco> {
                Change("transactionDataConfiguration", "Daltetec.Framework.Server.Core.DataAccess.TransactionData", "dataSource", "no-such-folder") });
            // A folder that does not exist leaves the server ServerNotConfigured, with
            // TransactionDataAccessDenied naming the folder as the last error.
            client.StopAdministrativeModeAndApplyChanges(legitimation, 0);
            Tuple<Guid, ErrorInfo> applied;
            Assert.True(_Callback.Applied.TryTake(out applied, TimeSpan.FromSeconds(20)));

            Assert.Equal(ServerOperationMode.ServerNotConfigured, client.GetServerOperationMode());
            var error = client.GetLastError();
            Assert.Equal("TransactionDataAccessDenied", error.ErrorMessageResourceKey);
            Assert.Equal("no-such-folder", error.ErrorMessageParameter.Single().ErrorMessageConstant);
            // Not configured: only a local administrative round may mend it.
            Assert.Equal("ServerNotConfigured", ErrorKey(() => Service.RequestAdministrativeMode(true)));
            // A request with false is accepted and is cancelled straight away, so the test ends
            // outside administration mode.
            Service.CancelAdministrativeMode(Service.RequestAdministrativeMode(false));
        }

        [Fact]
        public void AdministrativeMode_RefusesWrongLegitimationAndWrongOperationMode() {
            // Before any request, WriteConfiguration reports AdministrativeModeNotRequested while
            // QueueDatabaseTask reports InvalidLegitimation, so the two operations check in
            // different orders.
            Assert.Equal("AdministrativeModeNotRequested", ErrorKey(() => Service.WriteConfiguration(Guid.NewGuid(), null)));
            Assert.Equal("InvalidLegitimation", ErrorKey(() => Service.QueueDatabaseTask(Guid.NewGuid(), "UpdateReports", 7, 500, new List<string>())));
            var legitimation = Service.RequestAdministrativeMode(true);
            // A request with true yields AdministratorOnlineMode, whereas a request with false
            // yields AdministrationMode, as the WCF test shows.
            Assert.Equal(ServerOperationMode.AdministratorOnlineMode, Service.GetServerOperationMode());
            // A client that reconnects and asks again gets the legitimation it holds.
            Assert.Equal(legitimation, Service.RequestAdministrativeMode(false));
            Assert.Equal("InvalidLegitimation", ErrorKey(() => Service.QueueDatabaseTask(Guid.NewGuid(), "UpdateReports", 7, 500, new List<string>())));
            Assert.Equal("InvalidLegitimation", ErrorKey(() => Service.WriteConfiguration(Guid.NewGuid(), null)));
            // Even Guid.Empty is refused once a round is open; only the returned legitimation
            // works.
            Assert.Equal("InvalidLegitimation", ErrorKey(() => Service.StopAdministrativeModeAndApplyChanges(Guid.Empty, 0)));
            Assert.Equal("InvalidLegitimation", ErrorKey(() => Service.CancelAdministrativeMode(Guid.NewGuid())));
            Service.CancelAdministrativeMode(legitimation);
            Assert.Equal(ServerOperationMode.Running, Service.GetServerOperationMode());
        }

        [Fact]
        public void TransactionDataConfiguration_MissingFromTheConfigFile_ReadsEmptyAndIsCreatedWhenSaved() {
            // Removes every tag that starts with "<transactionDataConfiguration" or "<section
            // name=\"transactionDataConfiguration", up to its first '>'. The refresh makes the
            // next load read the edited file.
            File.WriteAllText(_ConfigFile, Regex.Replace(File.ReadAllText(_ConfigFile), "<(section name=\"|)transactionDataConfiguration[^>]*>", ""));
            ConfigurationManager.RefreshSection("transactionDataConfiguration");
            var readerWriter = _Server.ServiceLocator.GetInstance<IConfigReaderWriter>("transactionDataConfiguration");
            Assert.Empty(readerWriter.LoadConfiguration());
            // Saving with a null subsection recreates the section, as the reload confirms.
            readerWriter.SaveConfiguration(null, Change("transactionDataConfiguration", null, "dataSource", "daten").ConfigurationProperties);
            Assert.Equal("daten", Value(readerWriter.LoadConfiguration().ToList(), "dataSource"));
        }

        [Fact]
        public void DatastoresConfiguration_IsSavedOnlyWhileChangesAreApplied() {
            var writer = _Server.ServiceLocator.GetInstance<IConfigReaderWriter>("datastoresConfiguration");
            // Outside an apply of administrative changes, this writer throws instead of saving.
            Assert.Throws<InvalidOperationException>(() => writer.SaveConfiguration(null, new List<ConfigurationPropertyPoco>()));
        }

        [Fact]
        public void VersionPoco_OrdersByItsPartsAndNullComesFirst() {
            VersionPoco none = null;
            Assert.True(none == default(VersionPoco));
            // Equality compares the four parts, and null equals default(VersionPoco).
            Assert.True(new VersionPoco(5, 3, 0, 121) == new VersionPoco(5, 3, 0, 121));
            Assert.True(none < new VersionPoco());
            // The parts are compared as numbers, so a minor 10 beats a minor 9 whatever the later
            // parts are. OrderBy relies on the same comparison.
            Assert.True(new VersionPoco(5, 10, 0, 1) > new VersionPoco(5, 9, 9, 999));
            Assert.Equal(new[] { "1.0.0.2", "1.2.0.0" }, new[] { new VersionPoco(1, 2, 0, 0), new VersionPoco(1, 0, 0, 2) }.OrderBy(v => v).Select(v => v.ToString()));
        }

        private class AdministrationCallback : IAdministrationSvcCallback {
            /// <summary>
            /// Lets the test thread block until the WCF callback thread delivers a result.
            /// </summary>
            public readonly BlockingCollection<Tuple<Guid, ErrorInfo>> Applied = new BlockingCollection<Tuple<Guid, ErrorInfo>>();

            public void ChangesApplied(Guid legitimation, ErrorInfo error) {
                Applied.Add(Tuple.Create(legitimation, error));
            }

            public ErrorInfo ExternalDatabaseUpdate(Guid legitimation, string messageResourceKey, int percentComplete, int taskId, List<string> parameter) {
                // Returns no error and reports nothing, because these tests start no external
                // update.
                return null;
            }

            public void DatabaseUpdateStatusChanged(Guid legitimation, string taskMessageResourceBaseKey, string taskMessageResourceKey,
                List<ErrorInfo> taskMessageParameter, int taskPercentComplete, string detailMessageResourceKey, int detailPercentComplete,
                List<ErrorInfo> detailMessageParameter = null) {
            }
        }
    }
}

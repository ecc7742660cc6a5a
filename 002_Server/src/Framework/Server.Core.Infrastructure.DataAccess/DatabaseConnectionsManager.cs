/*
 * Creates connections from configuration on every call. CreateConnection reads the datastores
 * section anew and finds the default datastore by name. It turns the datastore's attributes and
 * keywords into a connection string and wraps a provider connection in a DatabaseConnection.
 * ClearPool expects such a DatabaseConnection.
 */
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// Opens connections to the datastore "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase" of the
    /// datastoresConfiguration section, through the ADO.NET provider that its provider attribute names.
    /// </summary>
    public class DatabaseConnectionsManager : IDatabaseConnectionsManager {
        public const string DefaultDatabase = "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase";

        public IDatabaseConnection CreateConnection() {
            // The as cast yields null when the section is absent or of another type, which ends in
            // the same error as a missing datastore.
            var section = ConfigurationManager.GetSection("datastoresConfiguration") as DatastoresConfigurationSection;
            DatastoreConfiguration datastore = section == null ? null
                : section.DataStoreConfigurations.OfType<DatastoreConfiguration>().FirstOrDefault(d => d.Name == DefaultDatabase);
            if (datastore == null) {
                throw new ConfigurationErrorsException("datastoresConfiguration: datastore " + DefaultDatabase + " missing");
            }
            // Example: dataSource "srv", database "db" and a keyword "application name" = "app"
            // give a string with the keys Data Source, Initial Catalog and application name; a
            // keyword named Data Source overrides the attribute, since it is set later.
            var builder = new DbConnectionStringBuilder { { "Data Source", datastore.DataSource }, { "Initial Catalog", datastore.Database } };
            foreach (DatastoreConfigurationKeyword keyword in datastore) {
                builder[keyword.Name] = keyword.Value;
            }
            return new DatabaseConnection(DbProviderFactories.GetFactory(datastore.Provider), builder.ConnectionString);
        }

        /// <summary>Empties the provider's connection pool, if the provider has one (a static ClearPool(connection) as SqlConnection has).</summary>
        public void ClearPool(IDatabaseConnection connection) {
            // The cast only succeeds for a connection made by CreateConnection.
            DbConnection dbConnection = ((DatabaseConnection)connection).Connection;
            // The method is looked up on the concrete connection type, with that type as its only
            // parameter, so a provider without such a method is skipped without error.
            MethodInfo clearPool = dbConnection.GetType().GetMethod("ClearPool", BindingFlags.Public | BindingFlags.Static, null, new[] { dbConnection.GetType() }, null);
            if (clearPool != null) {
                clearPool.Invoke(null, new object[] { dbConnection });
            }
        }
    }
}

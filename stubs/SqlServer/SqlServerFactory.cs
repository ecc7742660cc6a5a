// Stands in for System.Data.SqlClient.SqlClientFactory (Microsoft SQL Server's ADO.NET provider factory).
// Programs name it in their .config: <system.data><DbProviderFactories><add name="SQL Server stand-in"
// invariant="SqlServerStandIn" description="..." type="SqlServerStandIn.SqlServerFactory, SqlServerStandIn" />
using System.Data.Common;

namespace SqlServerStandIn {
    /// <summary>Stands in for System.Data.SqlClient.SqlClientFactory: the provider that DbProviderFactories loads
    /// by the invariant name SqlServerStandIn.</summary>
    public sealed class SqlServerFactory : DbProviderFactory {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbParameter CreateParameter() { return new SqlServerParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }
}

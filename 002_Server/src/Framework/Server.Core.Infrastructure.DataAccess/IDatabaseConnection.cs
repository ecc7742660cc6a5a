using System;
using System.Data;
using System.Data.Common;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// Creates the connections to the database that the configuration names.
    /// </summary>
    public interface IDatabaseConnectionsManager {
        IDatabaseConnection CreateConnection();
        void ClearPool(IDatabaseConnection connection);
    }

    /// <summary>
    /// An open connection to the database; commands run inside its transaction when one is open.
    /// </summary>
    public interface IDatabaseConnection : IDisposable {
        Version GetDatabaseVersion();

        IDatabaseCommand CreateCommand(string sql, CommandType commandType, params DbParameter[] parameters);

        DbParameter CreateParameter(string name, DbType dbType, int size, byte precision = 0, byte scale = 0);
        DbParameter CreateParameter(string name, DbType dbType, ParameterDirection direction);
        /// <summary>The value is taken from <paramref name="value"/> when the command runs.</summary>
        DbParameter CreateParameter(string name, Func<object> value);
        DbParameter CreateParameter(string name, Func<object> value, DbType dbType, int size = 0, byte precision = 0, byte scale = 0);

        DbDataReader ExecuteReader(string sql, CommandType commandType = CommandType.Text, CommandBehavior commandBehavior = CommandBehavior.Default, params DbParameter[] parameters);
        DbDataReader ExecuteReader(IDatabaseCommand command);
        int ExecuteNonQuery(string sql, CommandType commandType, params DbParameter[] parameters);
        int ExecuteNonQuery(IDatabaseCommand command);
        T ExecuteScalar<T>(string sql, params DbParameter[] parameters);

        void BeginTransaction();
        void CommitTransaction();
        void RollbackAllTransactions();
    }

    /// <summary>
    /// A prepared command: its parameter values are set by name before each execution.
    /// </summary>
    public interface IDatabaseCommand : IDisposable {
        void Prepare();
        object this[string parameterName] { set; }
    }
}

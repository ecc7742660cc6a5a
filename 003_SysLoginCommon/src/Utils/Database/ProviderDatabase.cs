/*
 * Executes SQL through an ADO.NET provider chosen by a ConnectionStringSettings entry, given
 * directly or looked up by name. Every execute method goes through CreateCommand, which creates
 * one connection and shares it with all later commands. Each command is disposed after its call,
 * and readers pass to the caller. GetParameter builds parameters from the same factory, so they
 * fit the provider's commands.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Daltetec.Pelriro.Utils.Database
{
    /// <summary>
    /// IDatabase über einen ADO.NET-Provider: Provider (providerName) und Verbindungszeichenfolge kommen aus dem
    /// Eintrag in connectionStrings der Anwendungskonfiguration (oder aus dem übergebenen Eintrag). Die Verbindung wird beim ersten Zugriff geöffnet
    /// und bleibt bis Dispose offen.
    /// </summary>
    public class ProviderDatabase : IDatabase
    {
        readonly DbProviderFactory _Factory;
        readonly string _ConnectionString;
        DbConnection _Connection;

        /// <summary>
        /// Configured runs before the other constructor, so a missing entry throws before any
        /// provider lookup.
        /// </summary>
        public ProviderDatabase(string connectionStringName)
            : this(Configured(connectionStringName))
        {
        }

        public ProviderDatabase(ConnectionStringSettings settings)
        {
            _Factory = DbProviderFactories.GetFactory(settings.ProviderName);
            _ConnectionString = settings.ConnectionString;
        }

        static ConnectionStringSettings Configured(string connectionStringName)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (settings == null)
            {
                throw new ConfigurationErrorsException(String.Format("Die Verbindungszeichenfolge '{0}' fehlt in der Konfiguration.", connectionStringName));
            }
            return settings;
        }

        DbCommand CreateCommand(string query, DbParameter[] parameters)
        {
            // _Connection is assigned only after Open succeeds, so a failed Open leaves it null
            // and the next call tries again.
            if (_Connection == null)
            {
                DbConnection connection = _Factory.CreateConnection();
                connection.ConnectionString = _ConnectionString;
                connection.Open();
                _Connection = connection;
            }
            DbCommand command = _Connection.CreateCommand();
            command.CommandText = query;
            command.Parameters.AddRange(parameters);
            return command;
        }

        public DbParameter GetParameter(string name, object value)
        {
            DbParameter parameter = _Factory.CreateParameter();
            parameter.ParameterName = name;
            // ADO.NET treats a parameter whose Value is null as not supplied, so null becomes
            // DBNull.Value to send a database NULL.
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        public DataReaderHelper ExecuteReaderHelper(string query, CommandBehavior behavior, params DbParameter[] parameters)
        {
            return new DataReaderHelper(ExecuteReader(query, behavior, parameters));
        }

        public IDataReader ExecuteReader(string query, CommandBehavior behavior, params DbParameter[] parameters)
        {
            // Only the command is disposed here. The returned reader belongs to the caller, who
            // disposes it directly or through DataReaderHelper.
            using (DbCommand command = CreateCommand(query, parameters))
            {
                return command.ExecuteReader(behavior);
            }
        }

        public int ExecuteNonQuery(string query, params DbParameter[] parameters)
        {
            using (DbCommand command = CreateCommand(query, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public T ExecuteScalar<T>(string query, params DbParameter[] parameters)
        {
            using (DbCommand command = CreateCommand(query, parameters))
            {
                object value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                {
                    return default(T);
                }
                // For T = int? and a scalar of 42L, the underlying type int is used: ChangeType
                // gives a boxed int 42, and the cast yields 42.
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose do nothing, and a later command
            // opens a new connection.
            if (_Connection != null)
            {
                _Connection.Dispose();
                _Connection = null;
            }
        }
    }
}

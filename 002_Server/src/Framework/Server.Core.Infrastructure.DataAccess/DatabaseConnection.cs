/*
 * Wraps one ADO.NET connection, which the constructor opens and Dispose closes. Every command runs
 * through Bind, which puts it into the current transaction and calls the parameter value functions
 * just before execution, so a lazy parameter's value is read when the command runs, not when the
 * parameter is created. Transactions are counted: only the first BeginTransaction opens a real
 * one, only the matching last CommitTransaction commits it, and RollbackAllTransactions drops
 * every level at once. Dispose rolls back anything still open before closing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// IDatabaseConnection over any ADO.NET provider: an open DbConnection, an optional transaction (nested Begin/Commit
    /// are counted, the outermost commits) and parameters whose values are taken from a function when the command runs.
    /// </summary>
    public class DatabaseConnection : IDatabaseConnection {
        /// <summary>
        /// Bind finds a parameter here by reference, so only parameters created through this
        /// object's value-function overloads get their value filled in at execution.
        /// </summary>
        private readonly Dictionary<DbParameter, Func<object>> _LazyValues = new Dictionary<DbParameter, Func<object>>();
        private DbTransaction _Transaction;
        /// <summary>
        /// Depth of nested BeginTransaction calls; the count is raised before the real transaction
        /// is started.
        /// </summary>
        private int _TransactionCount;

        public DatabaseConnection(DbProviderFactory factory, string connectionString) {
            Connection = factory.CreateConnection();
            Connection.ConnectionString = connectionString;
            Connection.Open();
        }

        internal DbConnection Connection { get; private set; }

        /// <summary>
        /// Only the leading two to four numeric parts are kept, the most Version accepts; a
        /// ServerVersion with no such prefix gives an empty string, and the Version constructor
        /// throws on it.
        /// </summary>
        public Version GetDatabaseVersion() {
            // e.g. "09.00.1399" or "10.50.1600.1"
            return new Version(Regex.Match(Connection.ServerVersion, @"^\d+(\.\d+){1,3}").Value);
        }

        public IDatabaseCommand CreateCommand(string sql, CommandType commandType, params DbParameter[] parameters) {
            return new DatabaseCommand(this, CreateDbCommand(sql, commandType, parameters));
        }

        public DbParameter CreateParameter(string name, DbType dbType, int size, byte precision = 0, byte scale = 0) {
            DbParameter parameter = CreateParameter(name, dbType, ParameterDirection.Input);
            parameter.Size = size;
            parameter.Precision = precision;
            parameter.Scale = scale;
            return parameter;
        }

        public DbParameter CreateParameter(string name, DbType dbType, ParameterDirection direction) {
            DbParameter parameter = Connection.CreateCommand().CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = direction;
            // DBNull as the starting value means an output parameter, or an input nobody sets, is
            // sent as SQL NULL.
            parameter.Value = DBNull.Value;
            return parameter;
        }

        /// <summary>
        /// No DbType is set, so the provider infers the type from the value that Bind assigns at
        /// execution.
        /// </summary>
        public DbParameter CreateParameter(string name, Func<object> value) {
            DbParameter parameter = Connection.CreateCommand().CreateParameter();
            parameter.ParameterName = name;
            _LazyValues[parameter] = value;
            return parameter;
        }

        public DbParameter CreateParameter(string name, Func<object> value, DbType dbType, int size = 0, byte precision = 0, byte scale = 0) {
            DbParameter parameter = CreateParameter(name, dbType, size, precision, scale);
            _LazyValues[parameter] = value;
            return parameter;
        }

        public DbDataReader ExecuteReader(string sql, CommandType commandType = CommandType.Text, CommandBehavior commandBehavior = CommandBehavior.Default, params DbParameter[] parameters) {
            // The returned reader is left open and is the caller's to dispose; the command is not
            // disposed here.
            return Bind(CreateDbCommand(sql, commandType, parameters)).ExecuteReader(commandBehavior);
        }

        public DbDataReader ExecuteReader(IDatabaseCommand command) {
            // The cast only succeeds for commands made by CreateCommand on this class.
            return Bind(((DatabaseCommand)command).Command).ExecuteReader();
        }

        public int ExecuteNonQuery(string sql, CommandType commandType, params DbParameter[] parameters) {
            using (DbCommand command = CreateDbCommand(sql, commandType, parameters)) {
                return Bind(command).ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery(IDatabaseCommand command) {
            return Bind(((DatabaseCommand)command).Command).ExecuteNonQuery();
        }

        public T ExecuteScalar<T>(string sql, params DbParameter[] parameters) {
            using (DbCommand command = CreateDbCommand(sql, CommandType.Text, parameters)) {
                object value = Bind(command).ExecuteScalar();
                // A NULL result or no row gives default(T), e.g. 0 for int; otherwise the value is
                // converted, so a count returned as int can be read as ExecuteScalar<long>.
                return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public void BeginTransaction() {
            // Post-increment: only the call that takes the count from 0 to 1 opens a transaction.
            // Begin, Begin, Commit, Commit commits once, at the second Commit.
            if (_TransactionCount++ == 0) {
                _Transaction = Connection.BeginTransaction();
            }
        }

        public void CommitTransaction() {
            // Checked before the decrement, so an unmatched Commit throws instead of driving the
            // count negative.
            if (_TransactionCount == 0) {
                throw new InvalidOperationException("No transaction is open.");
            }
            if (--_TransactionCount == 0) {
                _Transaction.Commit();
                _Transaction.Dispose();
                _Transaction = null;
            }
        }

        public void RollbackAllTransactions() {
            if (_Transaction != null) {
                _Transaction.Rollback();
                _Transaction.Dispose();
                _Transaction = null;
            }
            // Reset even when no transaction existed, so the next BeginTransaction opens a fresh
            // one.
            _TransactionCount = 0;
        }

        public void Dispose() {
            try {
                RollbackAllTransactions();
            } finally {
                // The finally closes the connection even if the rollback throws.
                Connection.Dispose();
            }
        }

        private DbCommand CreateDbCommand(string sql, CommandType commandType, DbParameter[] parameters) {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.CommandType = commandType;
            if (parameters != null) {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>Puts the command into the open transaction and takes the values of the lazily bound parameters.</summary>
        private DbCommand Bind(DbCommand command) {
            // Assigned on every run, so a command created before BeginTransaction still joins the
            // transaction opened later, and after the final commit it runs with no transaction.
            command.Transaction = _Transaction;
            foreach (DbParameter parameter in command.Parameters.Cast<DbParameter>().Where(p => _LazyValues.ContainsKey(p))) {
                // A function that returns null is sent as DBNull.
                parameter.Value = _LazyValues[parameter]() ?? DBNull.Value;
            }
            return command;
        }

        /// <summary>
        /// Keeps the connection next to the command so Prepare can take the transaction that is
        /// current at that moment.
        /// </summary>
        private class DatabaseCommand : IDatabaseCommand {
            private readonly DatabaseConnection _Connection;

            public DatabaseCommand(DatabaseConnection connection, DbCommand command) {
                _Connection = connection;
                Command = command;
            }

            public DbCommand Command { get; private set; }

            public object this[string parameterName] {
                // For a lazily bound parameter, a value set here is overwritten by Bind when the
                // command runs.
                set { Command.Parameters[parameterName].Value = value ?? DBNull.Value; }
            }

            public void Prepare() {
                // The command must carry the current transaction before Prepare, because providers
                // such as SqlClient refuse to prepare a command that is not enlisted in the
                // connection's pending transaction.
                Command.Transaction = _Connection._Transaction;
                Command.Prepare();
            }

            public void Dispose() {
                Command.Dispose();
            }
        }
    }
}

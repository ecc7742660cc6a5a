// Stands in for System.Data.SqlClient.SqlCommand, SqlParameter and SqlParameterCollection (Microsoft SQL Server):
// runs T-SQL text or a stored procedure of the database through TSqlBatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn {
    public sealed class SqlServerCommand : DbCommand {
        private SqlServerConnection _Connection;
        private readonly SqlServerParameterCollection _Parameters = new SqlServerParameterCollection();

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection {
            get { return _Connection; }
            set { _Connection = (SqlServerConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _Parameters; } }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Empty in this stub, whereas SqlCommand.Cancel tries to cancel a command that is running.
        /// </summary>
        public override void Cancel() { }

        /// <summary>
        /// Empty in this stub, whereas SqlCommand.Prepare creates a prepared version of the command
        /// on the server.
        /// </summary>
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() {
            return new SqlServerParameter();
        }

        private TSqlBatch Run() {
            if (_Connection == null || _Connection.State != ConnectionState.Open) {
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            }
            // Output and InputOutput parameters never receive values after the call in this stub,
            // unlike SqlCommand, which writes them back once the procedure has run.
            if (CommandType == CommandType.StoredProcedure) {
                var named = _Parameters.Cast<SqlServerParameter>()
                    .Where(p => p.Direction != ParameterDirection.ReturnValue)
                    .ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
                var name = TSqlBatch.Normalize(TSqlBatch.Tokenize(CommandText)).First().Text;
                return TSqlBatch.Call(_Connection, name, new List<object>(), named);
            }
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlServerParameter p in _Parameters) values[p.Name] = p.Value;
            return TSqlBatch.Execute(_Connection, CommandText, values);
        }

        /// <summary>
        /// Only CloseConnection is read from behavior. SqlCommand also honors flags such as
        /// SchemaOnly and SingleRow, which this stub ignores.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
            var batch = Run();
            return new SqlServerDataReader(batch.Results, batch.RecordsAffected,
                (behavior & CommandBehavior.CloseConnection) != 0 ? _Connection : null);
        }

        public override int ExecuteNonQuery() {
            return Run().RecordsAffected;
        }

        public override object ExecuteScalar() {
            var results = Run().Results;
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }
    }

    public sealed class SqlServerParameter : DbParameter {
        private DbType? _DbType;

        public override DbType DbType {
            get { return _DbType ?? Infer(Value); }
            set { _DbType = value; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        internal string Name { get { return ParameterName.StartsWith("@") ? ParameterName : "@" + ParameterName; } }

        public override void ResetDbType() {
            _DbType = null;
        }

        private static DbType Infer(object value) {
            if (value is Guid) return DbType.Guid;
            if (value is int) return DbType.Int32;
            if (value is long) return DbType.Int64;
            if (value is short) return DbType.Int16;
            if (value is bool) return DbType.Boolean;
            if (value is DateTime) return DbType.DateTime;
            if (value is byte[]) return DbType.Binary;
            if (value is decimal) return DbType.Decimal;
            if (value is double) return DbType.Double;
            // Any other type, such as float or byte, is typed as String in this stub, whereas
            // SqlParameter infers Single or Byte.
            return DbType.String;
        }

        /// <summary>The value as SQLite stores it: uniqueidentifier as upper-case text, datetime as
        /// 'yyyy-MM-dd HH:mm:ss.fff' text, bit as 0/1.</summary>
        internal static object ToSqlite(object value) {
            if (value == null || value == DBNull.Value) return DBNull.Value;
            if (value is Guid) return ((Guid)value).ToString("D").ToUpperInvariant();
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Enum || value is char) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }
    }

    public sealed class SqlServerParameterCollection : DbParameterCollection {
        private readonly List<SqlServerParameter> _Items = new List<SqlServerParameter>();

        public override int Count { get { return _Items.Count; } }
        public override object SyncRoot { get { return _Items; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value) {
            _Items.Add((SqlServerParameter)value);
            return _Items.Count - 1;
        }

        public override void AddRange(Array values) {
            foreach (var value in values) Add(value);
        }

        public override void Clear() { _Items.Clear(); }
        public override bool Contains(object value) { return _Items.Contains(value as SqlServerParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _Items.GetEnumerator(); }
        public override int IndexOf(object value) { return _Items.IndexOf(value as SqlServerParameter); }

        public override int IndexOf(string parameterName) {
            string name = parameterName.StartsWith("@") ? parameterName : "@" + parameterName;
            return _Items.FindIndex(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { _Items.Insert(index, (SqlServerParameter)value); }
        public override void Remove(object value) { _Items.Remove(value as SqlServerParameter); }
        public override void RemoveAt(int index) { _Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _Items[index]; }

        protected override DbParameter GetParameter(string parameterName) {
            int index = IndexOf(parameterName);
            if (index < 0) throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
            return _Items[index];
        }

        protected override void SetParameter(int index, DbParameter value) { _Items[index] = (SqlServerParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _Items[IndexOf(parameterName)] = (SqlServerParameter)value; }
    }
}

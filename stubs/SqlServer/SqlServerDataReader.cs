// Stands in for System.Data.SqlClient.SqlDataReader (Microsoft SQL Server): the result sets of a batch,
// read completely, with SQL Server's CLR types (int, smallint, bit, uniqueidentifier, datetime, rowversion).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn {
    public sealed class SqlServerDataReader : DbDataReader {
        private static readonly ResultSet _Empty = new ResultSet { Names = new string[0], DataTypeNames = new string[0], Types = new Type[0] };
        private readonly List<ResultSet> _Results;
        private readonly int _RecordsAffected;
        private readonly SqlServerConnection _CloseConnection;
        private int _Result, _Row = -1;
        private bool _Closed;

        internal SqlServerDataReader(List<ResultSet> results, int recordsAffected, SqlServerConnection closeConnection) {
            _Results = results;
            _RecordsAffected = recordsAffected;
            _CloseConnection = closeConnection;
        }

        private ResultSet Current { get { return _Result < _Results.Count ? _Results[_Result] : _Empty; } }

        private object[] Row {
            get {
                if (_Row < 0 || _Row >= Current.Rows.Count) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return Current.Rows[_Row];
            }
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return Current.Names.Length; } }
        public override bool HasRows { get { return Current.Rows.Count > 0; } }
        public override bool IsClosed { get { return _Closed; } }
        public override int RecordsAffected { get { return _RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override bool Read() {
            if (_Row < Current.Rows.Count) _Row++;
            return _Row < Current.Rows.Count;
        }

        public override bool NextResult() {
            if (_Result >= _Results.Count) return false;
            _Result++;
            _Row = -1;
            return _Result < _Results.Count;
        }

        public override void Close() {
            _Closed = true;
            if (_CloseConnection != null) _CloseConnection.Close();
        }

        public override string GetName(int ordinal) { return Current.Names[ordinal]; }
        public override string GetDataTypeName(int ordinal) { return Current.DataTypeNames[ordinal]; }
        public override Type GetFieldType(int ordinal) { return Current.Types[ordinal]; }

        public override int GetOrdinal(string name) {
            int index = Array.IndexOf(Current.Names, name);
            if (index < 0) index = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new IndexOutOfRangeException(name);
            return index;
        }

        public override object GetValue(int ordinal) { return Row[ordinal]; }
        public override bool IsDBNull(int ordinal) { return Row[ordinal] == DBNull.Value; }

        public override int GetValues(object[] values) {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        private T Get<T>(int ordinal) {
            var value = Row[ordinal];
            if (value == DBNull.Value) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            // Where the stored value is not already T, this stub converts it with
            // Convert.ChangeType, so GetInt32 on a smallint value gives an int; SqlDataReader's
            // typed getters throw InvalidCastException when the column's type does not match
            // instead.
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        public override bool GetBoolean(int ordinal) { return Get<bool>(ordinal); }
        public override byte GetByte(int ordinal) { return Get<byte>(ordinal); }
        public override char GetChar(int ordinal) { return Get<char>(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return Get<DateTime>(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Get<decimal>(ordinal); }
        public override double GetDouble(int ordinal) { return Get<double>(ordinal); }
        public override float GetFloat(int ordinal) { return Get<float>(ordinal); }
        public override short GetInt16(int ordinal) { return Get<short>(ordinal); }
        public override int GetInt32(int ordinal) { return Get<int>(ordinal); }
        public override long GetInt64(int ordinal) { return Get<long>(ordinal); }
        public override string GetString(int ordinal) { return Get<string>(ordinal); }

        public override Guid GetGuid(int ordinal) {
            var value = Row[ordinal];
            // A string value is parsed into a Guid in this stub, unlike SqlDataReader, which
            // throws InvalidCastException unless the column is a uniqueidentifier.
            return value is Guid ? (Guid)value : Guid.Parse(Get<string>(ordinal));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) {
            var bytes = Get<byte[]>(ordinal);
            if (buffer == null) return bytes.Length;
            int n = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
            var chars = Get<string>(ordinal).ToCharArray();
            if (buffer == null) return chars.Length;
            int n = (int)Math.Max(0, Math.Min(length, chars.Length - dataOffset));
            Array.Copy(chars, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }
}

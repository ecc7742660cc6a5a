/*
 * Lets row mappers read columns by name. Each method resolves the name with GetOrdinal and calls
 * the positional getter of the same type, so an unknown name fails in GetOrdinal. The nullable
 * variants, GetString and GetBinary check IsDBNull first; the other getters leave a DBNull to the
 * provider's getter.
 */
using System;
using System.Data.Common;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// The typed getters of DbDataReader by column name; the nullable ones (and GetString, GetBinary) give null for DBNull.
    /// </summary>
    public static class DbDataReaderExtensions {

        public static Guid GetGuid(this DbDataReader reader, string name) {
            // reader.GetGuid(int) binds to DbDataReader's instance method, because instance
            // methods win over extensions, so these calls never recurse into this class.
            return reader.GetGuid(reader.GetOrdinal(name));
        }

        public static Guid? GetNullableGuid(this DbDataReader reader, string name) {
            int i = reader.GetOrdinal(name);
            // Example: a NULL column gives null instead of the exception the positional getter
            // would raise.
            return reader.IsDBNull(i) ? (Guid?)null : reader.GetGuid(i);
        }

        public static int GetInt32(this DbDataReader reader, string name) {
            return reader.GetInt32(reader.GetOrdinal(name));
        }

        public static int? GetNullableInt32(this DbDataReader reader, string name) {
            int i = reader.GetOrdinal(name);
            return reader.IsDBNull(i) ? (int?)null : reader.GetInt32(i);
        }

        public static short GetInt16(this DbDataReader reader, string name) {
            return reader.GetInt16(reader.GetOrdinal(name));
        }

        public static bool GetBoolean(this DbDataReader reader, string name) {
            return reader.GetBoolean(reader.GetOrdinal(name));
        }

        public static DateTime GetDateTime(this DbDataReader reader, string name) {
            return reader.GetDateTime(reader.GetOrdinal(name));
        }

        public static DateTime? GetNullableDateTime(this DbDataReader reader, string name) {
            int i = reader.GetOrdinal(name);
            return reader.IsDBNull(i) ? (DateTime?)null : reader.GetDateTime(i);
        }

        public static string GetString(this DbDataReader reader, string name) {
            int i = reader.GetOrdinal(name);
            return reader.IsDBNull(i) ? null : reader.GetString(i);
        }

        public static byte[] GetBinary(this DbDataReader reader, string name) {
            int i = reader.GetOrdinal(name);
            // GetFieldValue<byte[]> reads the whole value in one call, with no buffer or length to
            // manage.
            return reader.IsDBNull(i) ? null : reader.GetFieldValue<byte[]>(i);
        }
    }
}

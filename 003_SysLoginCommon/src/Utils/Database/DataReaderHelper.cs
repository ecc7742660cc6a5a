/*
 * Wraps an IDataReader and reads a column by name as a nullable value, looking up the ordinal on
 * every call; disposing the helper disposes the wrapped reader.
 */
using System;
using System.Data;

namespace Daltetec.Pelriro.Utils.Database
{
    /// <summary>
    /// Liest Spalten eines DataReaders über ihren Namen; NULL wird zu null.
    /// </summary>
    public class DataReaderHelper : IDisposable
    {
        IDataReader _DataReader;

        public DataReaderHelper(IDataReader dataReader)
        {
            _DataReader = dataReader;
        }

        public IDataReader DataReader { get { return _DataReader; } }

        public DateTime? GetDateTime(string column)
        {
            int i = _DataReader.GetOrdinal(column);
            // IsDBNull comes first because the typed getters do not return null for a database
            // NULL.
            return _DataReader.IsDBNull(i) ? (DateTime?)null : _DataReader.GetDateTime(i);
        }

        public short? GetInt16(string column)
        {
            int i = _DataReader.GetOrdinal(column);
            return _DataReader.IsDBNull(i) ? (short?)null : _DataReader.GetInt16(i);
        }

        public string GetString(string column)
        {
            int i = _DataReader.GetOrdinal(column);
            return _DataReader.IsDBNull(i) ? null : _DataReader.GetString(i);
        }

        /// <summary>
        /// The helper owns the reader it was given, such as the one
        /// ProviderDatabase.ExecuteReaderHelper returns.
        /// </summary>
        public void Dispose()
        {
            _DataReader.Dispose();
        }
    }
}

using System;
using System.Data;
using System.Data.Common;

namespace Daltetec.Pelriro.Utils.Database
{
    /// <summary>
    /// Zugriff auf die Datenbank der Anwendung.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        DbParameter GetParameter(string name, object value);
        DataReaderHelper ExecuteReaderHelper(string query, CommandBehavior behavior, params DbParameter[] parameters);
        IDataReader ExecuteReader(string query, CommandBehavior behavior, params DbParameter[] parameters);
        int ExecuteNonQuery(string query, params DbParameter[] parameters);
        /// <summary>
        /// Liefert den ersten Wert der ersten Zeile; default(T), wenn es keine Zeile gibt oder der Wert NULL ist.
        /// </summary>
        T ExecuteScalar<T>(string query, params DbParameter[] parameters);
    }
}

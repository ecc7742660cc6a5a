/*
 * Reads rows of the SYSt_SettingDropDownValue table, either as fully loaded lists of
 * SettingDropDownValuePoco or as an AsyncSerializePocoStream that runs the query later. Filtered
 * reads turn a template's filter conditions into a SQL WHERE clause and parameters, using the
 * lazily built column map, and then merge in the permission text. Each list method comes in a
 * pair: one opens and disposes its own connection and delegates to the one that takes a caller's
 * connection. The stream variants send a COUNT_BIG statement ahead of the row query in one batch.
 * All of them run their work inside ExceptionManager.Process.
 */
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure.EntityEventProcess;
using Daltetec.Framework.Shared.Core.AccessControl;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.BasicServices.SocketChannel;
using Daltetec.Framework.Shared.Core.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /*************************************************************************
     * Class SettingDataLayerBase
     * This class contains the methods to access the database 
     * for the table: [SYSt_SettingDropDownValue]
     * It is an abstract class; derived layers override the 
     * protected members defined in this class. 
     ***********************************************************************/
    public abstract partial class SettingDataLayerBase
    {
        public IDatabaseTableColumnInformation GetSYSt_SettingDropDownValueDatabaseTableColumnInformation
        {
            get
            {
                // The map is built only on the first read and then reused. Each key is a
                // property-style name and maps to the bracketed SQL column name and its types,
                // which is what DatabaseConditionCreator uses to turn filter conditions into SQL.
                if (_SYSt_SettingDropDownValueDatabaseTableColumnInformation == null)
                {
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.TableName = SYSt_SettingDropDownValueTableName;
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("SYSt_SettingDropDownValue_Id", new DatabaseColumnInformation() { ColumnName = "[SYSt_SettingDropDownValue_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType = SqlDbType.UniqueIdentifier });
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("SYSt_SettingDefinition_Id", new DatabaseColumnInformation() { ColumnName = "[SYSt_SettingDefinition_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType = SqlDbType.UniqueIdentifier });
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("SettingValue", new DatabaseColumnInformation() { ColumnName = "[SettingValue]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.NVarChar });
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("DisplayNameKey", new DatabaseColumnInformation() { ColumnName = "[DisplayNameKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("DisplayNameBaseKey", new DatabaseColumnInformation() { ColumnName = "[DisplayNameBaseKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("SortId", new DatabaseColumnInformation() { ColumnName = "[SortId]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    // RowVersion is mapped as a SQL Server timestamp, so it is read as binary data
                    // and never takes a value from the filter template's data.
                    _SYSt_SettingDropDownValueDatabaseTableColumnInformation.Columns.Add("RowVersion", new DatabaseColumnInformation() { ColumnName = "[RowVersion]", DataType = DbType.Binary, IsNullable = false, SqlDataType = SqlDbType.Timestamp });
                }
                return _SYSt_SettingDropDownValueDatabaseTableColumnInformation;
            }
        }
        /// <summary>
        /// Generates the where clause related to permission defined for the current logged person. 
        /// </summary>
        private string GeneratePermissionSqlSYSt_SettingDropDownValue()
        {
            // Returns an empty string, so in every query built in this file the permission text
            // adds no condition and no separator.
            return string.Empty;
        }
        /// <summary>
        /// Get the filter condition from a SettingDropDownValuePoco template.  
        /// </summary>
        public Daltetec.Framework.Server.Core.Infrastructure.DataAccess.DatabaseConditionResult GetSettingDropDownValueFilterCondition(IDatabaseConnection connection, SettingDropDownValuePoco filterTemplate, bool includePermissions = true)
        {
            //if no conditions then return null condition
            if (filterTemplate == null)
            {
                // A null template means no filtering. Callers test for a null result and then
                // leave out both the WHERE clause and the parameters.
                return null;
            }
            IFilterConditions filterConditions = filterTemplate as IFilterConditions;
            // The template only gives a condition if it carries filter conditions through
            // IFilterConditions; otherwise the read is unfiltered.
            if (filterConditions == null)
            {
                return null;
            }
            // SetCustomConditionParameter is handed over as a callback for custom condition
            // parameters. The connection is passed along so that parameters can be created for
            // that connection.
            var res = DatabaseConditionCreator.CreateDatabaseCondition(filterConditions.FilterConditions, GetSYSt_SettingDropDownValueDatabaseTableColumnInformation, connection, SetCustomConditionParameter);
            if (res == null)
            {
                return null;
            }
            if (res.HasErrors)
            {
                // Errors in building the condition are raised as an exception rather than
                // returned, so no query runs with a broken WHERE clause.
                throw res.Error.CreateFaultException();
            }
            if (includePermissions)
            {
                string newCondition = GeneratePermissionSqlSYSt_SettingDropDownValue();
                if (!string.IsNullOrEmpty(res.Condition))
                {
                    // The permission text goes first and is joined with AND only when it is
                    // non-empty. For example, a permission of "X" and a condition of "A = @p" give
                    // "X AND A = @p", while an empty permission leaves "A = @p" unchanged.
                    res.Condition = string.Format("{0}{1}{2}", newCondition, (string.IsNullOrEmpty(newCondition) ? "" : " AND "), res.Condition);
                }
                else
                {
                    // With no filter condition, the result's Condition holds only the permission
                    // text, or null when that is empty as well, so no WHERE clause is added.
                    res.Condition = (string.IsNullOrEmpty(newCondition) ? null : newCondition);
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the list of [SettingDropDownValuePoco], depending on the filter defined.
        /// </summary>
        /// <param name="template">The filter template.</param>
        public IEnumerable<SettingDropDownValuePoco> GetSettingDropDownValueByTemplate(SettingDropDownValuePoco template)
        {
            return ExceptionManager.Process(
                () =>
                {
                    // The connection lives only for this call and is disposed after the list has
                    // been built. Use the overload that takes a connection to share one connection
                    // across several reads.
                    using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                    {
                        return GetSettingDropDownValueByTemplate(connection, template);
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// Returns the list of [SettingDropDownValuePoco], depending on the filter defined.
        /// </summary>
        /// <param name="template">The filter template.</param>
        public IEnumerable<SettingDropDownValuePoco> GetSettingDropDownValueByTemplate(IDatabaseConnection connection, SettingDropDownValuePoco template)
        {
            return ExceptionManager.Process(
                () =>
                {
                    // includePermissions is true here, so the permission text is always merged
                    // into the template's condition.
                    DatabaseConditionResult dbCondResult = GetSettingDropDownValueFilterCondition(connection, template, true);

                    // A null result or an empty condition gives no WHERE clause. Otherwise the
                    // condition is prefixed with " WHERE ", for example " WHERE [SortId] = @p0".
                    string condition = dbCondResult == null ? "" : string.IsNullOrEmpty(dbCondResult.Condition) ? "" : $" WHERE {dbCondResult.Condition}";
                    // The column list comes from the template, so the template can change which
                    // columns are selected. The join text goes between the table name and the
                    // WHERE clause.
                    string sqlSettingDropDownValueString = string.Format(
                                "SELECT {0} FROM {1}{2}{3}",
                                GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(template),
                                SYSt_SettingDropDownValueTableName,
                                SYSt_SettingDropDownValueJoin,
                                condition);
                    // The parameters come from the condition result, or are null when there is no
                    // condition, which matches the case where no WHERE clause was added.
                    using (DbDataReader rdr = connection.ExecuteReader(sqlSettingDropDownValueString, CommandType.Text, CommandBehavior.Default, dbCondResult == null ? null : dbCondResult.DbParameter))
                    {
                        // ToList reads every row while the reader is still open inside the using
                        // block. A deferred sequence would be enumerated only after the reader had
                        // been disposed.
                        return GetAllByTemplate(rdr, template, CreateNewSYSt_SettingDropDownValuePocoByTemplate).ToList();
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// Returns a stream, not a list. The stream only receives a callback that builds the SQL
        /// and parameters for whatever connection it supplies, so the condition is created against
        /// that connection and not against one opened here. Null is the value given as the second
        /// argument to ExceptionManager.Process.
        /// </summary>
        public Stream GetSettingDropDownValueByTemplateAsStream(SettingDropDownValuePoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(
               () =>
               {
                   AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                   stream.InitializeByTemplate(
                       connection =>
                       {
                           DatabaseConditionResult dbCondResult = GetSettingDropDownValueFilterCondition(connection, template, true);

                           string condition = dbCondResult == null ? "" : string.IsNullOrEmpty(dbCondResult.Condition) ? "" : $" WHERE {dbCondResult.Condition}";
                           // A single batch holds two statements: first the row count from
                           // COUNT_BIG with the same join and WHERE clause, then the row query.
                           // OPTION (FAST 100) is a SQL Server hint that tunes the plan so the
                           // first 100 rows arrive quickly.
                           string sqlSettingDropDownValueString = string.Format(
                                       "SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}",
                                       GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(template),
                                       SYSt_SettingDropDownValueTableName,
                                       SYSt_SettingDropDownValueJoin,
                                       condition,
                                       " OPTION (FAST 100)");
                           // The SQL text and the parameter array are returned together as a pair.
                           // The parameters are null when the template gave no condition.
                           return new Tuple<string, DbParameter[]>(sqlSettingDropDownValueString, dbCondResult == null ? null : dbCondResult.DbParameter);
                       },
                       System.Data.CommandType.Text,
                       System.Data.CommandBehavior.Default,
                       (r, p) => CreateNewSYSt_SettingDropDownValuePocoByTemplate(r, (SettingDropDownValuePoco)p),
                       extendedDataAction,
                       extendedDataContext,
                       template);
                   return stream;
               },
               null);
        }
        /// <summary>
        /// Retrieves the SettingDropDownValuePoco by its [SYSt_SettingDropDownValue_Id]
        /// </summary>
        public IEnumerable<SettingDropDownValuePoco> GetAllSettingDropDownValue(Guid sYSt_SettingDropDownValue_Id)
        {
            // Opens its own connection and disposes it after the list has been filled. The empty
            // sequence is the second argument given to ExceptionManager.Process.
            return ExceptionManager.Process(
                () =>
                {
                    using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                    {
                        return GetAllSettingDropDownValue(connection, sYSt_SettingDropDownValue_Id);
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// Retrieves the SettingDropDownValuePoco by its [SYSt_SettingDropDownValue_Id]
        /// </summary>
        public IEnumerable<SettingDropDownValuePoco> GetAllSettingDropDownValue(IDatabaseConnection connection, Guid sYSt_SettingDropDownValue_Id)
        {
            return ExceptionManager.Process(
                () =>
                {
                    // The permission text is appended right after the Id predicate. Because it is
                    // empty, the WHERE clause holds only the Id match.
                    string permissionSql = GeneratePermissionSqlSYSt_SettingDropDownValue();

                    // An empty order-by string drops the ORDER BY keyword as well, so no dangling
                    // ORDER BY is ever produced.
                    string orderBy = GetSYSt_SettingDropDownValueOrderBy("");
                    // This uses the fixed default column list rather than a template. The WHERE
                    // clause is put together from the literal " WHERE " and the Id predicate on
                    // the fully qualified column.
                    string sqlSettingDropDownValueString = string.Format(
                                "SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                                SYSt_SettingDropDownValueDefaulSqlColums,
                                SYSt_SettingDropDownValueTableName,
                                SYSt_SettingDropDownValueJoin,
                                " WHERE ",
                                "[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = @SYSt_SettingDropDownValue_Id",
                                permissionSql,
                                (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "),
                                orderBy);
                    // The Id is bound as a 16-byte Guid parameter, so the value never becomes part
                    // of the SQL text. The value is given as a lambda that returns the captured
                    // Id.
                    using (DbDataReader rdr = connection.ExecuteReader(
                                    sqlSettingDropDownValueString,
                                    CommandType.Text,
                                    CommandBehavior.Default,
                                    connection.CreateParameter("@SYSt_SettingDropDownValue_Id", () => sYSt_SettingDropDownValue_Id, DbType.Guid, 16, 0, 0)))
                    {
                        // Rows are read through the IsSYSt_SettingDropDownValue predicate and the
                        // CreateNewSYSt_SettingDropDownValuePoco factory, then loaded into a list
                        // before the reader closes.
                        return GetAll(rdr, IsSYSt_SettingDropDownValue, CreateNewSYSt_SettingDropDownValuePoco).ToList();
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// Retrieves the SettingDropDownValuePoco by its [SYSt_SettingDropDownValue_Id]
        /// </summary>
        public Stream GetAllSettingDropDownValueAsStream(Guid sYSt_SettingDropDownValue_Id, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(
                () =>
                {
                    string permissionSql = GeneratePermissionSqlSYSt_SettingDropDownValue();

                    string orderBy = GetSYSt_SettingDropDownValueOrderBy("");
                    // The format slots are placed so that the count statement uses the table,
                    // WHERE, predicate and permission slots ({0},{3},{4},{5}) without ORDER BY.
                    // The row statement adds the columns, join, ordering and the FAST 100 hint.
                    string sqlSettingDropDownValueString = string.Format(
                                "SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                SYSt_SettingDropDownValueTableName,
                                SYSt_SettingDropDownValueDefaulSqlColums,
                                SYSt_SettingDropDownValueJoin,
                                " WHERE ",
                                "[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = @SYSt_SettingDropDownValue_Id",
                                permissionSql,
                                (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "),
                                orderBy,
                                " OPTION (FAST 100)");
                    // The stream comes from the service locator and gets its SQL up front. No
                    // connection is opened in this method.
                    AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                    // Parameters are supplied through a callback that receives the stream's
                    // connection, since a DbParameter is created from a specific connection.
                    stream.Initialize(
                       sqlSettingDropDownValueString,
                       CommandType.Text,
                       CommandBehavior.Default,
                       connection => new[] 
                       {
                            connection.CreateParameter("@SYSt_SettingDropDownValue_Id", () => sYSt_SettingDropDownValue_Id, DbType.Guid, 16, 0, 0)
                       },
                       CreateNewSYSt_SettingDropDownValuePoco,
                       extendedDataAction,
                       extendedDataContext);
                    return stream;
                },
                null);
        }
        /// <summary>
        /// Retrieves the SettingDropDownValuePoco
        /// </summary>
        public IEnumerable<SettingDropDownValuePoco> GetAllSettingDropDownValue()
        {
            // Opens its own connection and disposes it after the list has been built, with an
            // empty sequence as the second argument to ExceptionManager.Process.
            return ExceptionManager.Process(
                () =>
                {
                    using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                    {
                        return GetAllSettingDropDownValue(connection);
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// Retrieves the SettingDropDownValuePoco
        /// </summary>
        public IEnumerable<SettingDropDownValuePoco> GetAllSettingDropDownValue(IDatabaseConnection connection)
        {
            return ExceptionManager.Process(
                () =>
                {
                    string permissionSql = GeneratePermissionSqlSYSt_SettingDropDownValue();

                    string orderBy = GetSYSt_SettingDropDownValueOrderBy("");
                    // Slots {3} and {4} are empty strings, so there is no WHERE keyword and the
                    // statement reads "SELECT cols FROM table join" followed by the permission
                    // text and the optional ORDER BY.
                    string sqlSettingDropDownValueString = string.Format(
                                "SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                                SYSt_SettingDropDownValueDefaulSqlColums,
                                SYSt_SettingDropDownValueTableName,
                                SYSt_SettingDropDownValueJoin,
                            "",
                            "",
                                permissionSql,
                                (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "),
                                orderBy);
                    // No parameters are passed because the statement has no placeholders.
                    using (DbDataReader rdr = connection.ExecuteReader(
                                    sqlSettingDropDownValueString,
                                    CommandType.Text,
                                    CommandBehavior.Default))
                    {
                        // The list is loaded in full before the reader is disposed, so callers get
                        // every row of the table.
                        return GetAll(rdr, IsSYSt_SettingDropDownValue, CreateNewSYSt_SettingDropDownValuePoco).ToList();
                    }
                },
                Enumerable.Empty<SettingDropDownValuePoco>());
        }
        /// <summary>
        /// The unfiltered stream version. It sends a count of all rows followed by the full ordered
        /// row query.
        /// </summary>
        public Stream GetAllSettingDropDownValueAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(
                () =>
                {
                    string permissionSql = GeneratePermissionSqlSYSt_SettingDropDownValue();

                    string orderBy = GetSYSt_SettingDropDownValueOrderBy("");
                    // The same slot layout as the Id-based stream, but with empty WHERE and
                    // predicate slots. The count therefore covers the whole table, and the row
                    // query adds the join, ORDER BY and FAST 100 hint.
                    string sqlSettingDropDownValueString = string.Format(
                                "SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                SYSt_SettingDropDownValueTableName,
                                SYSt_SettingDropDownValueDefaulSqlColums,
                                SYSt_SettingDropDownValueJoin,
                            "",
                            "",
                                permissionSql,
                                (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "),
                                orderBy,
                                " OPTION (FAST 100)");
                    AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                    // The parameter callback returns an empty array rather than null, as the SQL
                    // has no placeholders to bind.
                    stream.Initialize(
                        sqlSettingDropDownValueString,
                        CommandType.Text,
                        CommandBehavior.Default,
                        connection => new DbParameter[] { },
                        CreateNewSYSt_SettingDropDownValuePoco,
                        extendedDataAction,
                        extendedDataContext);
                    // The stream is returned without having run the SQL, which is executed later
                    // by the stream itself.
                    return stream;
                },
                null);
        }
    }
}

/*
 * Builds and runs SQL reads of the SYSt_SettingDefinition table, returning setting-definition
 * records either as lists or as a serialized stream. Every query is assembled from the same
 * pieces: the column list, table name, join text, an optional WHERE, permission text and an ORDER
 * BY. Template reads turn the template's filter conditions into a parameterized WHERE through
 * GetSettingDefinitionFilterCondition, which in turn relies on the cached column metadata. Each
 * read has an overload that opens and disposes its own connection and one that reuses a caller's
 * connection. The stream variants prefix the row query with a COUNT_BIG statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.IO;

using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

using Daltetec.Framework.Server.Core;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Represent a SettingDataLayerBase.
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {
        #region SYSt_SettingDefinition

        #region DatabaseTableColumnInformation

        /// <summary>
        /// The Database Table and Columns Information for table SYSt_SettingDefinition.
        /// </summary>
        public IDatabaseTableColumnInformation GetSYSt_SettingDefinitionDatabaseTableColumnInformation
        {
            // Built on first access and cached in the backing field, so later calls return the
            // same instance. The dictionary keys are bare column names, while ColumnName holds the
            // bracketed SQL form, for example key "SortId" maps to "[SortId]".
            get
            {
                if (_SYSt_SettingDefinitionDatabaseTableColumnInformation == null)
                {
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.TableName = SYSt_SettingDefinitionTableName;
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("SYSt_SettingDefinition_Id", new DatabaseColumnInformation() { ColumnName = "[SYSt_SettingDefinition_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType = SqlDbType.UniqueIdentifier });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("SYSt_SettingCategory_Id", new DatabaseColumnInformation() { ColumnName = "[SYSt_SettingCategory_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType = SqlDbType.UniqueIdentifier });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("DisplayNameKey", new DatabaseColumnInformation() { ColumnName = "[DisplayNameKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("DisplayNameBaseKey", new DatabaseColumnInformation() { ColumnName = "[DisplayNameBaseKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("DescriptionKey", new DatabaseColumnInformation() { ColumnName = "[DescriptionKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("DescriptionBaseKey", new DatabaseColumnInformation() { ColumnName = "[DescriptionBaseKey]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("ControlType", new DatabaseColumnInformation() { ColumnName = "[ControlType]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("ValidScopes", new DatabaseColumnInformation() { ColumnName = "[ValidScopes]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("SortId", new DatabaseColumnInformation() { ColumnName = "[SortId]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("RegExp", new DatabaseColumnInformation() { ColumnName = "[RegExp]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("EditMask", new DatabaseColumnInformation() { ColumnName = "[EditMask]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("CustomDialogAction", new DatabaseColumnInformation() { ColumnName = "[CustomDialogAction]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("CustomValidationFunc", new DatabaseColumnInformation() { ColumnName = "[CustomValidationFunc]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                    // RowVersion is a SQL Server timestamp column, so its value arrives as bytes,
                    // which is why DbType.Binary is used.
                    _SYSt_SettingDefinitionDatabaseTableColumnInformation.Columns.Add("RowVersion", new DatabaseColumnInformation() { ColumnName = "[RowVersion]", DataType = DbType.Binary, IsNullable = false, SqlDataType = SqlDbType.Timestamp });
                }
                return _SYSt_SettingDefinitionDatabaseTableColumnInformation;
            }
        }
		
        /// <summary>
        /// Returns an empty string, so the permission text adds nothing to any query built in this
        /// file.
        /// </summary>
        private string GeneratePermissionSqlSYSt_SettingDefinition()
        {
            return string.Empty;
        }
        #endregion
        #region Filter Condition

		/// <summary>
		/// Get the Condition corresponding to the filterTemplate to be used in sql statement.
		/// </summary>
        public DatabaseConditionResult GetSettingDefinitionFilterCondition(IDatabaseConnection connection, SettingDefinitionPoco filterTemplate, bool includePermissions = true)
        {
            // A null template means no filtering, and callers then build SQL without a WHERE
            // clause.
            if (filterTemplate == null)
                return null;

            // Only templates that carry filter conditions can be turned into SQL, so a template
            // without IFilterConditions yields null rather than an error.
            IFilterConditions filterTemplateWithFilterConditions = filterTemplate as IFilterConditions;
            if (filterTemplateWithFilterConditions == null)
                return null;

            // The column metadata maps filter field names to bracketed SQL columns and types.
            // SetCustomConditionParameter is passed to the creator as a callback.
            var databaseConditionResult = DatabaseConditionCreator.CreateDatabaseCondition<FilterConditionPoco>(filterTemplateWithFilterConditions.FilterConditions, GetSYSt_SettingDefinitionDatabaseTableColumnInformation, connection, SetCustomConditionParameter);

            if (databaseConditionResult == null)
                return null;

            // Condition errors are raised as a fault exception rather than returned, so callers
            // never receive a result whose HasErrors is true.
            if (databaseConditionResult.HasErrors)
                throw databaseConditionResult.Error.CreateFaultException();

            // Merges the permission text with the filter condition. For example, a condition "X"
            // with empty permission text stays "X", while permission text "P" would give "P AND
            // X". An empty condition with empty permission text becomes null, so no WHERE is
            // emitted.
            if (includePermissions)
            {
                string permissionQuerySql = GeneratePermissionSqlSYSt_SettingDefinition();
                if (!String.IsNullOrEmpty(databaseConditionResult.Condition))
                    databaseConditionResult.Condition = string.Format("{0}{1}{2}", permissionQuerySql, String.IsNullOrEmpty(permissionQuerySql) ? "" : " AND ", databaseConditionResult.Condition);
                else
                    databaseConditionResult.Condition = String.IsNullOrEmpty(permissionQuerySql) ? null : permissionQuerySql;
            }

            return databaseConditionResult;
        }
        #endregion
        #region GetSettingDefinitionByTemplate

		/// <summary>
		/// Retrieve SettingDefinition Collection corresponding to the template.
		/// </summary>
		public IEnumerable<SettingDefinitionPoco> GetSettingDefinitionByTemplate(SettingDefinitionPoco template)
        {
            // Opens a connection only for this call and disposes it afterwards. The inner overload
            // materializes the rows before the using block ends.
            return ExceptionManager.Process(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetSettingDefinitionByTemplate(connection, template);
                }
            }, Enumerable.Empty<SettingDefinitionPoco>());
        }

		/// <summary>
		/// Retrieve SettingDefinition Collection corresponding to the template reusing the connection.
		/// </summary>
		public IEnumerable<SettingDefinitionPoco> GetSettingDefinitionByTemplate(IDatabaseConnection connection, SettingDefinitionPoco template)
        {
            // Template query on a caller-owned connection. The caller keeps ownership and must
            // dispose the connection.
            return ExceptionManager.Process(() =>
            {
                DatabaseConditionResult databaseConditionResult = GetSettingDefinitionFilterCondition(connection, template);
                // For example, condition "[SortId] = @p0" gives " WHERE [SortId] = @p0", while a
                // null result or an empty condition gives no WHERE at all.
                string whereClause = databaseConditionResult == null ? "" : (String.IsNullOrEmpty(databaseConditionResult.Condition) ? "" : String.Format(@" WHERE {0}", databaseConditionResult.Condition));

                // Column list comes from the template rather than the fixed default list. Join
                // text sits between the table name and the WHERE clause.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}", 
                                                GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(template),
                                                SYSt_SettingDefinitionTableName,
                                                SYSt_SettingDefinitionJoin,
                                                whereClause);
                    
                // The condition's parameters are handed over with the SQL, so filter values stay
                // out of the SQL text.
                using (DbDataReader reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, databaseConditionResult == null ? null : databaseConditionResult.DbParameter))
                {
                    // ToList reads the whole result while the reader is still open. Returning the
                    // lazy sequence would let the reader be disposed before enumeration.
                    return GetAllByTemplate(reader, template, CreateNewSYSt_SettingDefinitionPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<SettingDefinitionPoco>());
        }

		/// <summary>
		/// Retrieve SettingDefinition data corresponding to the template as stream.
		/// </summary>
		public Stream GetSettingDefinitionByTemplateAsStream(SettingDefinitionPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // Returns a stream object instead of a list. The SQL is built in a callback that
            // receives the connection the stream supplies.
            return ExceptionManager.Process(() =>
            {
                // The stream instance is resolved from the service locator, not constructed here.
                AsyncSerializePocoStream serializeStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                serializeStream.InitializeByTemplate((connection) =>
                    {
                        // The filter condition is built against the stream's connection, because
                        // its parameters must belong to the connection that runs the command.
                        DatabaseConditionResult databaseConditionResult = GetSettingDefinitionFilterCondition(connection, template);
                        string whereClause = databaseConditionResult == null ? "" : (String.IsNullOrEmpty(databaseConditionResult.Condition) ? "" : String.Format(@" WHERE {0}", databaseConditionResult.Condition));

                        // Two statements: the total row count first, then the rows. OPTION (FAST
                        // 100) is a SQL Server hint that favours returning the first 100 rows
                        // quickly, which suits streaming.
                        string sql = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}", 
                                                        GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(template),
                                                        SYSt_SettingDefinitionTableName,
                                                        SYSt_SettingDefinitionJoin,
                                                        whereClause,
                                                        " OPTION (FAST 100)");
                    
                        // The stream receives the SQL and its parameters together as a tuple.
                        // Parameters are null when there is no condition.
                        return new Tuple<string, DbParameter[]>(sql, databaseConditionResult == null ? null : databaseConditionResult.DbParameter);
                    }, 
                    CommandType.Text, 
                    CommandBehavior.Default, 
                    (r, p) => CreateNewSYSt_SettingDefinitionPocoByTemplate(r, (SettingDefinitionPoco)p),
                    extendedDataAction,
                    extendedDataContext,
                    template);

                // On failure the fallback given to Process is null, so callers of the stream
                // variants must handle a null stream.
                return serializeStream;
            }, null);
        }
        #endregion

        #region GetAllSettingDefinition

		/// <summary>
		/// Retrieve all SettingDefinition Collection corresponding to the given parameters.
		/// </summary>
		public IEnumerable<SettingDefinitionPoco> GetAllSettingDefinition(Guid sYSt_SettingDefinition_Id)
        {
            // Connection-owning wrapper; the empty sequence is the fallback value given to
            // Process.
            return ExceptionManager.Process(() =>
                    {
                        using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                        {
                            return GetAllSettingDefinition(connection, sYSt_SettingDefinition_Id);
                        }
                    }, Enumerable.Empty<SettingDefinitionPoco>());
        }
		
		/// <summary>
		/// Retrieve all SettingDefinition Collection corresponding to the given parameters reusing the connection.
		/// </summary>
		public IEnumerable<SettingDefinitionPoco> GetAllSettingDefinition(IDatabaseConnection connection, Guid sYSt_SettingDefinition_Id)
        {
            // Reads rows by SYSt_SettingDefinition_Id with a fixed parameterized condition instead
            // of a template filter.
            return ExceptionManager.Process(() =>
            {               
                string permissionQuerySql = GeneratePermissionSqlSYSt_SettingDefinition();
				
				// An empty order-by result leaves out the ORDER BY keyword entirely.
				string orderByClause = GetSYSt_SettingDefinitionOrderBy("");
                
                // Placeholders trace as: {0} default columns, {1} table, {2} join, {3} " WHERE ",
                // {4} the Id condition, {5} permission text, {6} and {7} the optional ORDER BY.
                // The Id is always bound through @SYSt_SettingDefinition_Id rather than written
                // into the text.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", 
                                                SYSt_SettingDefinitionDefaulSqlColums,
                                                SYSt_SettingDefinitionTableName,
                                                SYSt_SettingDefinitionJoin,
                                                " WHERE ",
																"[dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id",
                                                permissionQuerySql,
                                                String.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ",
                                                orderByClause);

                // The Guid parameter is declared with size 16, the byte length of a Guid.
                using (DbDataReader reader = connection.ExecuteReader(sql, 
						CommandType.Text, 
						CommandBehavior.Default, 
																		connection.CreateParameter("@SYSt_SettingDefinition_Id", () => sYSt_SettingDefinition_Id, DbType.Guid, 16, 0, 0)
                                        ))
                {
                    // Unlike the template read, this uses the fixed column list and
                    // CreateNewSYSt_SettingDefinitionPoco, so every column is read regardless of
                    // any template.
                    return GetAll(reader, IsSYSt_SettingDefinition, CreateNewSYSt_SettingDefinitionPoco).ToList();
                }
            }, Enumerable.Empty<SettingDefinitionPoco>());
        }

		/// <summary>
		/// Retrieve all SettingDefinition data corresponding to the given parameters as a stream.
		/// </summary>		
		public Stream GetAllSettingDefinitionAsStream(Guid sYSt_SettingDefinition_Id, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                string permissionQuerySql = GeneratePermissionSqlSYSt_SettingDefinition();
				
				string orderByClause = GetSYSt_SettingDefinitionOrderBy("");
                
                // Placeholder indexes are reordered here: {0} table, {1} columns, {2} join, {3} "
                // WHERE ", {4} Id condition, {5} permission text, {6} and {7} ORDER BY, {8} the
                // FAST hint. The count statement reuses {0}, {3}, {4} and {5}.
                string sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", 
                                                SYSt_SettingDefinitionTableName,
                                                SYSt_SettingDefinitionDefaulSqlColums,
                                                SYSt_SettingDefinitionJoin,
                                                " WHERE ",
																"[dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id",
                                                permissionQuerySql,
                                                String.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ",
                                                orderByClause,
                                                " OPTION (FAST 100)");

                AsyncSerializePocoStream serializeStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // Parameters are supplied as a factory taking the connection, so they are created
                // on whichever connection the stream uses. The captured Id is read through the
                // lambda when the parameter is created.
                serializeStream.Initialize(sql, CommandType.Text, CommandBehavior.Default, (connection) => new DbParameter[]
                                    {
										connection.CreateParameter("@SYSt_SettingDefinition_Id", () => sYSt_SettingDefinition_Id, DbType.Guid, 16, 0, 0)
										
                                    }, CreateNewSYSt_SettingDefinitionPoco, extendedDataAction, extendedDataContext);
                return serializeStream;
            }, null);
        }
        #endregion
        #region GetAllSettingDefinition


		/// <summary>
		/// Retrieve all SettingDefinition Collection.
		/// </summary>
        public IEnumerable<SettingDefinitionPoco> GetAllSettingDefinition()
        {
            // Connection-owning wrapper around the unfiltered read; the connection is disposed
            // after the rows are listed.
            return ExceptionManager.Process(() =>
                    {
                        using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                        {
                            return GetAllSettingDefinition(connection);
                        }
                    }, Enumerable.Empty<SettingDefinitionPoco>());
        }

		/// <summary>
		/// Retrieve all SettingDefinition Collection reusing the connection.
		/// </summary>		
        public IEnumerable<SettingDefinitionPoco> GetAllSettingDefinition(IDatabaseConnection connection)
        {
            // Unfiltered read of every row on a caller-owned connection.
            return ExceptionManager.Process(() =>
                        {
                            string permissionQuerySql = GeneratePermissionSqlSYSt_SettingDefinition();
                            string orderByClause = GetSYSt_SettingDefinitionOrderBy("");
                            // Placeholders {3} and {4} are empty strings, so no WHERE is produced.
                            // The text is only table, join, permission text and the optional ORDER
                            // BY.
                            string sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingDefinitionDefaulSqlColums, SYSt_SettingDefinitionTableName, SYSt_SettingDefinitionJoin, "", "", permissionQuerySql, String.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ", orderByClause);

                            // No parameters are passed because the statement has none.
                            using (DbDataReader reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default))
                            {
                                return GetAll(reader, IsSYSt_SettingDefinition, CreateNewSYSt_SettingDefinitionPoco).ToList();
                            }
                        }, Enumerable.Empty<SettingDefinitionPoco>());
        }

		/// <summary>
		/// Retrieve all SettingDefinition data.
		/// </summary>
        public Stream GetAllSettingDefinitionAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                string permissionQuerySql = GeneratePermissionSqlSYSt_SettingDefinition();
                string orderByClause = GetSYSt_SettingDefinitionOrderBy("");
                // Same two-statement shape as the Id stream, with empty WHERE pieces, so the count
                // covers the whole table.
                string sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", SYSt_SettingDefinitionTableName, SYSt_SettingDefinitionDefaulSqlColums, SYSt_SettingDefinitionJoin, "", "", permissionQuerySql, String.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ", orderByClause, " OPTION (FAST 100)");

                AsyncSerializePocoStream serializeStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The parameter factory returns an empty array, keeping the same Initialize call
                // shape as the filtered stream.
                serializeStream.Initialize(sql, CommandType.Text, CommandBehavior.Default, (connection) => new DbParameter[]
                                    {
                                        
                                    }, CreateNewSYSt_SettingDefinitionPoco, extendedDataAction, extendedDataContext);
                // The stream is returned to the caller unread. A null fallback from Process
                // applies if setup fails.
                return serializeStream;
            }, null);
        }
        #endregion
        #endregion
    }
}

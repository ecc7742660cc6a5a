/*
 * Reads setting-page rows from the SYSt_SettingPage table and turns them into SettingPagePoco
 * objects, either as a materialized list or as a serialized stream. A template's set of valid
 * properties drives both which columns go into the SELECT list and which fields are read back from
 * each row, so the column builder and the row factory must stay in step. Filter conditions on the
 * template go through the cached column metadata to build a WHERE clause with parameters. Each
 * list-returning method has a variant that opens its own connection and a variant that reuses a
 * caller's connection. The stream variants hand their SQL and row factory to an
 * AsyncSerializePocoStream.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.DataLayerInterfaces;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Abstract class to SettingDataLayer
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {

        #region Methods

        #region protected SettingPagePoco CreateNewSYSt_SettingPagePocoByTemplate(DbDataReader dbDataReader, SettingPagePoco template)

        /// <summary>
        /// Create SYSt_SettingPagePoco
        /// </summary>
        /// <param name="dbDataReader">open dbDataReader</param>
        /// <param name="template">filters prefilled with template</param>
        /// <returns>new created SettingPagePoco</returns>
        protected SettingPagePoco CreateNewSYSt_SettingPagePocoByTemplate(DbDataReader dbDataReader, SettingPagePoco template)
        {
            // A template with a valid-property set asks for a partial row. Each field is read only
            // if that property is flagged, so the reader must contain exactly the columns chosen
            // by GetSYSt_SettingPageDefaulSqlColumsFromTemplate for the same template. Fields that
            // are not flagged keep their default values.
            if (template != null && template.ValidProperties != null)
            {
                // A fresh POCO is filled field by field, so any column not selected stays at the
                // type's default value; for example, a Guid stays Guid.Empty and SortId stays 0.
                var returnValue = new SettingPagePoco();
                if (template.GetIsValidFast("SYSt_SettingPage_Id")) returnValue.SYSt_SettingPage_Id = dbDataReader.GetGuid("SYSt_SettingPage_Id");
                if (template.GetIsValidFast("DisplayNameKey")) returnValue.DisplayNameKey = dbDataReader.GetString("DisplayNameKey");
                if (template.GetIsValidFast("DisplayNameBaseKey")) returnValue.DisplayNameBaseKey = dbDataReader.GetString("DisplayNameBaseKey");
                if (template.GetIsValidFast("SortId")) returnValue.SortId = dbDataReader.GetInt32("SortId");
                if (template.GetIsValidFast("RowVersion")) returnValue.RowVersion = dbDataReader.GetBinary("RowVersion");
                // SYSt_HelpTopic_Id is the only nullable column (see the column metadata below),
                // so it is read as a nullable Guid rather than a Guid.
                if (template.GetIsValidFast("SYSt_HelpTopic_Id")) returnValue.SYSt_HelpTopic_Id = dbDataReader.GetNullableGuid("SYSt_HelpTopic_Id");
                return returnValue;
            }

            // With no template, or no valid-property set, the whole row is mapped by the full
            // factory, which matches the default column list.
            return CreateNewSYSt_SettingPagePoco(dbDataReader);
        }

        #endregion
        #region protected static string GetSYSt_SettingPageDefaulSqlColumsFromTemplate(SettingPagePoco template)

        /// <summary>
        /// Generates the sql columns string.
        /// </summary>
        protected static string GetSYSt_SettingPageDefaulSqlColumsFromTemplate(SettingPagePoco template)
        {
            // Mirrors the checks in CreateNewSYSt_SettingPagePocoByTemplate in the same order, so
            // the selected columns and the fields read back agree.
            if (template != null && template.ValidProperties != null)
            {
                var sb = new StringBuilder();
                var tableName = SYSt_SettingPageTableName;
                // Each flagged property appends "table.[column]," so that every entry ends in a
                // comma; the last comma is stripped below.
                if (template.GetIsValidFast("SYSt_SettingPage_Id")) sb.AppendFormat("{0}.[{1}],", tableName, "SYSt_SettingPage_Id");
                if (template.GetIsValidFast("DisplayNameKey")) sb.AppendFormat("{0}.[{1}],", tableName, "DisplayNameKey");
                if (template.GetIsValidFast("DisplayNameBaseKey")) sb.AppendFormat("{0}.[{1}],", tableName, "DisplayNameBaseKey");
                if (template.GetIsValidFast("SortId")) sb.AppendFormat("{0}.[{1}],", tableName, "SortId");
                if (template.GetIsValidFast("RowVersion")) sb.AppendFormat("{0}.[{1}],", tableName, "RowVersion");
                if (template.GetIsValidFast("SYSt_HelpTopic_Id")) sb.AppendFormat("{0}.[{1}],", tableName, "SYSt_HelpTopic_Id");

                // Example: if only DisplayNameKey and SortId are flagged, the builder holds
                // "T.[DisplayNameKey],T.[SortId]," and the result is
                // "T.[DisplayNameKey],T.[SortId]", where T is SYSt_SettingPageTableName.
                var returnValue = sb.ToString().Trim();
                // Only one trailing comma is removed; the length check keeps Remove from being
                // called on an empty string when no property is flagged.
                if (returnValue.Length > 0 && returnValue.EndsWith(",")) returnValue = returnValue.Remove(returnValue.Length - 1);

                return returnValue;
            }

            // Without a usable template, the fixed full column list is used, in the order that
            // IsSYSt_SettingPage expects.
            return SYSt_SettingPageDefaulSqlColums;
        }

        #endregion

        #region  protected static bool IsSYSt_SettingPage(DbDataReader dbDataReader)

        /// <summary>
        /// Determines whether [is SYSt_SettingPage] [the specified db data reader].
        /// </summary>
        protected static bool IsSYSt_SettingPage(DbDataReader dbDataReader)
        {
            // The reader must have at least six columns (FieldCount greater than 5), and the first
            // six must carry these exact names in this exact order. Extra columns after index 5
            // are allowed, but a reordered SELECT list fails the check. GetAll receives this check
            // together with the full-row factory.
            return dbDataReader.FieldCount > 5
                && dbDataReader.GetName(0) == "SYSt_SettingPage_Id"
                && dbDataReader.GetName(1) == "DisplayNameKey"
                && dbDataReader.GetName(2) == "DisplayNameBaseKey"
                && dbDataReader.GetName(3) == "SortId"
                && dbDataReader.GetName(4) == "RowVersion"
                && dbDataReader.GetName(5) == "SYSt_HelpTopic_Id";
        }


        #endregion

        #region SettingPage

        #region public WatcherBase<SettingPagePoco> CreateSettingPageWatcher()

        /// <summary>
        /// Creates SettingPage watcher
        /// </summary>
        public WatcherBase<SettingPagePoco> CreateSettingPageWatcher()
        {
            // The watcher gets the service locator and the full-row factory, so the POCOs it
            // produces are mapped the same way as in GetAllSettingPage.
            return new SettingPageWatcher(ServiceLocator, CreateNewSYSt_SettingPagePoco);
        }

        #endregion

        #region public IDatabaseTableColumnInformation GetSYSt_SettingPageDatabaseTableColumnInformation

        /// <summary>
        /// Metadata used by DatabaseConditionCreator to turn filter conditions into SQL. Dictionary
        /// keys are bare property names, while ColumnName holds the bracketed SQL identifier.
        /// </summary>
        public IDatabaseTableColumnInformation GetSYSt_SettingPageDatabaseTableColumnInformation
        {
            get
            {
                // Built on first access and then cached in the backing field, so later calls
                // return the same instance.
                if (_SYSt_SettingPageDatabaseTableColumnInformation == null)
                {
                    _SYSt_SettingPageDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _SYSt_SettingPageDatabaseTableColumnInformation.TableName = SYSt_SettingPageTableName;
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("SYSt_SettingPage_Id", new DatabaseColumnInformation { ColumnName = "[SYSt_SettingPage_Id]", DataType = DbType.Guid, IsNullable = false  , SqlDataType = SqlDbType.UniqueIdentifier});
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("DisplayNameKey", new DatabaseColumnInformation { ColumnName = "[DisplayNameKey]", DataType = DbType.String, IsNullable = false  , SqlDataType = SqlDbType.VarChar});
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("DisplayNameBaseKey", new DatabaseColumnInformation { ColumnName = "[DisplayNameBaseKey]", DataType = DbType.String, IsNullable = false  , SqlDataType = SqlDbType.VarChar});
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("SortId", new DatabaseColumnInformation { ColumnName = "[SortId]", DataType = DbType.Int32, IsNullable = false  , SqlDataType = SqlDbType.Int});
                    // RowVersion is mapped as Timestamp and read as binary, which matches the
                    // GetBinary call in the row factory.
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("RowVersion", new DatabaseColumnInformation { ColumnName = "[RowVersion]", DataType = DbType.Binary, IsNullable = false  , SqlDataType = SqlDbType.Timestamp});
                    // This is the only column marked nullable, which agrees with the
                    // GetNullableGuid read.
                    _SYSt_SettingPageDatabaseTableColumnInformation.Columns.Add("SYSt_HelpTopic_Id", new DatabaseColumnInformation { ColumnName = "[SYSt_HelpTopic_Id]", DataType = DbType.Guid, IsNullable = true  , SqlDataType = SqlDbType.UniqueIdentifier});
                }

                return _SYSt_SettingPageDatabaseTableColumnInformation;
            }
        }
        #endregion

        #region SEL (cached)

        #region private string GeneratePermissionSqlSYSt_SettingPage()

        private string GeneratePermissionSqlSYSt_SettingPage()
        {
 
            // Returns an empty string, so the permission text that callers combine or append adds
            // nothing to the query.
            return string.Empty;
        }

        #endregion

        #region public DatabaseConditionResult GetSettingPageFilterCondition(IDatabaseConnection connection, SettingPagePoco filterTemplate, bool includePermissions = true)

        /// <summary>
        /// creates additional condition for SettingPage query
        /// </summary>
        public DatabaseConditionResult GetSettingPageFilterCondition(IDatabaseConnection connection, SettingPagePoco filterTemplate, bool includePermissions = true)
        {
            // Returns null when there is no template or the template does not carry filter
            // conditions; callers then build a query with no WHERE clause and no parameters.
            if (filterTemplate == null) return null;

            var filterCondition = filterTemplate as IFilterConditions;
            if (filterCondition == null) return null;

            // Conditions are resolved against the column metadata above, and
            // SetCustomConditionParameter is passed as the callback for custom parameters. The
            // result holds both the condition text and its DbParameter values.
            var result = DatabaseConditionCreator.CreateDatabaseCondition(filterCondition.FilterConditions, GetSYSt_SettingPageDatabaseTableColumnInformation, connection, SetCustomConditionParameter);
            if (result == null) return null;
            // A condition with errors is rethrown as a fault exception instead of running a
            // partial query.
            if (result.HasErrors) throw result.Error.CreateFaultException();

            if (includePermissions)
            {
                var additionalCondition = GeneratePermissionSqlSYSt_SettingPage();

                // Combining example: with a permission text "P" and condition "C", the result is
                // "P AND C". With an empty permission text it stays "C". If both are empty,
                // Condition becomes null, which the callers treat the same as an empty string.
                if (!string.IsNullOrEmpty(result.Condition))
                    result.Condition = string.Format("{0}{1}{2}", additionalCondition, string.IsNullOrEmpty(additionalCondition) ? "" : " AND ", result.Condition);
                else
                    result.Condition = string.IsNullOrEmpty(additionalCondition) ? null : additionalCondition;
            }

            return result;
        }

        #endregion

        #region public IEnumerable<SettingPagePoco> GetSettingPageByTemplate(SettingPagePoco template) 

        /// <summary>
        /// Gets all SettingPagePoco by template from the database.
        /// </summary>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetSettingPageByTemplate(SettingPagePoco template)
        {
            // Opens a connection for this one call and disposes it after the reusing overload
            // returns its list. An empty sequence is given to ExceptionManager.Process as the
            // default value.
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetSettingPageByTemplate(connection, template);
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco by template from the database.
        /// </summary>
        /// <param name="connection">database connection to reuse</param>
        /// <param name="template">filters prefilled with template</param>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetSettingPageByTemplate(IDatabaseConnection connection, SettingPagePoco template)
        {
            return ExceptionManager.Process(() =>
            {
                // Filtering, permission combination and the projection all depend on the same
                // template that is later passed to the row factory.
                var queryCondition = GetSettingPageFilterCondition(connection, template);

                // A WHERE keyword is added only when there is a non-empty condition, so a null
                // result or an empty condition yields an unfiltered query.
                var conditionWhere = queryCondition == null ? "" : string.IsNullOrEmpty(queryCondition.Condition) ? "" : string.Format(" WHERE {0}", queryCondition.Condition);

                // Produces "SELECT cols FROM table join WHERE cond"; no ORDER BY is added, so the
                // row order is not fixed by this query.
                var sqlQuery = string.Format("SELECT {0} FROM {1}{2}{3}",
                                                GetSYSt_SettingPageDefaulSqlColumsFromTemplate(template)
                                                , SYSt_SettingPageTableName
                                                , SYSt_SettingPageJoin
                                                , conditionWhere);

                // The parameters that belong to the generated condition are bound here; without a
                // condition no parameters are passed.
                using (var dbDataReader = connection.ExecuteReader(sqlQuery, CommandType.Text, CommandBehavior.Default, queryCondition == null ? null : queryCondition.DbParameter))
                {
                    // ToList reads every row while the reader is still open, so the returned list
                    // does not depend on the reader after the using block disposes it.
                    return GetAllByTemplate<SettingPagePoco>(dbDataReader, template, CreateNewSYSt_SettingPagePocoByTemplate).ToList();
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco by template from the database as a stream.
        /// </summary>
        /// <param name="template">filters prefilled with template</param>
        /// <param name="extendedDataAction">Action to resolve extended data for the passed POCO</param>
        /// <param name="extendedDataContext">Context for extended data resolution action </param>
        /// <returns>SettingPagePoco in a stream containig one POCO after another serialized with the used serializer</returns>
        public Stream GetSettingPageByTemplateAsStream(SettingPagePoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                // The stream object is resolved from the service locator and configured below; it
                // is returned without being read here.
                var returnValue = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The query is built inside a callback that receives the connection from the
                // stream, so the condition parameters are created for that connection.
                returnValue.InitializeByTemplate(connection =>
                {
                    var queryCondition = GetSettingPageFilterCondition(connection, template);

                    var conditionWhere = queryCondition == null ? "" : string.IsNullOrEmpty(queryCondition.Condition) ? "" : string.Format(" WHERE {0}", queryCondition.Condition);

                    // Two statements are sent. The first counts the matching rows with COUNT_BIG,
                    // and the second returns them. Both reuse the same join and WHERE text, and
                    // the second ends with the SQL Server hint OPTION (FAST 100), which favors
                    // returning the first 100 rows quickly.
                    var sqlQuery = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}",
                                                                    GetSYSt_SettingPageDefaulSqlColumsFromTemplate(template)
                                                                    , SYSt_SettingPageTableName
                                                                    , SYSt_SettingPageJoin
                                                                    , conditionWhere
                                                                    , " OPTION (FAST 100)");
                    // The filter parameters are returned together with the SQL so that both
                    // statements can bind the same named parameters.
                    return Tuple.Create(sqlQuery, queryCondition == null ? null : queryCondition.DbParameter);
                }, CommandType.Text, CommandBehavior.Default, (r, p) => CreateNewSYSt_SettingPagePocoByTemplate(r, (SettingPagePoco)p), extendedDataAction: extendedDataAction, extendedDataContext: extendedDataContext, filterTemplate: template);


                return returnValue;


            }, null);
        }




        #endregion

        #region public IEnumerable<SettingPagePoco> GetAllSettingPage( Guid SYSt_SettingPage_Id )

        /// <summary>
        /// Gets all SettingPagePoco from the database.
        /// </summary>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetAllSettingPage(Guid sYSt_SettingPage_Id)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllSettingPage(connection, sYSt_SettingPage_Id);
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco from the database.
        /// </summary>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetAllSettingPage(IDatabaseConnection connection, Guid sYSt_SettingPage_Id)
        {
            // Unlike the template overloads, this always selects the full default column list and
            // maps rows with the full factory after checking the reader shape.
            return ExceptionManager.Process(() =>
            {
                var permissionCheckSql = GeneratePermissionSqlSYSt_SettingPage();

                // Called with an empty string; when it returns empty, the ORDER BY keyword is left
                // out as well.
                var sorting = GetSYSt_SettingPageOrderBy("");

                string sqlQuery;

                // Example result: "SELECT cols FROM table join WHERE
                // [dbo].[SYSt_SettingPage].[SYSt_SettingPage_Id] = @SYSt_SettingPage_Id", followed
                // by the permission text and an optional ORDER BY.
                sqlQuery = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingPageDefaulSqlColums, SYSt_SettingPageTableName
                    , SYSt_SettingPageJoin
                    , " WHERE "
                    , "[dbo].[SYSt_SettingPage].[SYSt_SettingPage_Id] = @SYSt_SettingPage_Id"
                    , permissionCheckSql, string.IsNullOrEmpty(sorting) ? "" : " ORDER BY ", sorting);

                // The id is bound as a Guid parameter of size 16. Its value comes through a lambda
                // that returns the captured argument.
                using (var dataReader = connection.ExecuteReader(sqlQuery, CommandType.Text, CommandBehavior.Default, connection.CreateParameter("@SYSt_SettingPage_Id", () => sYSt_SettingPage_Id, DbType.Guid, 16, 0, 0)))
                {
                    // The rows are checked with IsSYSt_SettingPage, and ToList materializes them
                    // before the reader is disposed.
                    return GetAll(dataReader, IsSYSt_SettingPage, CreateNewSYSt_SettingPagePoco).ToList();
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco from the database as a stream.
        /// </summary>
        /// <param name="extendedDataAction">Action to resolve extended data for the passed POCO</param>
        /// <param name="extendedDataContext">Context for extended data resolution action </param>
        /// <returns>SettingPagePoco in a stream containig one POCO after another serialized with the used serializer</returns>
        public Stream GetAllSettingPageAsStream(Guid sYSt_SettingPage_Id, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCheckSql = GeneratePermissionSqlSYSt_SettingPage();

                var sorting = GetSYSt_SettingPageOrderBy("");

                string sqlQuery;

                // Format slots 0 to 5 are the table, column list, join, " WHERE ", the id
                // condition and the permission text. The count statement uses only slots 0, 3, 4
                // and 5, so it has no join and no ordering. The row statement uses every slot plus
                // the FAST 100 hint in slot 8.
                sqlQuery = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", SYSt_SettingPageTableName, SYSt_SettingPageDefaulSqlColums
                                                    , SYSt_SettingPageJoin
                                                    , " WHERE "
                                                    , "[dbo].[SYSt_SettingPage].[SYSt_SettingPage_Id] = @SYSt_SettingPage_Id"
                                                    , permissionCheckSql, string.IsNullOrEmpty(sorting) ? "" : " ORDER BY ", sorting
                                                    , " OPTION (FAST 100)");


                var returnValue = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // Parameters come from a factory that receives the stream's connection, rather
                // than being created here, so they belong to the connection that runs the query.
                returnValue.Initialize(sqlQuery, CommandType.Text, CommandBehavior.Default,
                                 connection => new[] { connection.CreateParameter("@SYSt_SettingPage_Id", () => sYSt_SettingPage_Id, DbType.Guid, 16, 0, 0) }, CreateNewSYSt_SettingPagePoco, extendedDataAction: extendedDataAction, extendedDataContext: extendedDataContext);


                return returnValue;


            }, null);
        }

        #endregion

        #region public IEnumerable<SettingPagePoco> GetAllSettingPage()

        /// <summary>
        /// Gets all SettingPagePoco from the database.
        /// </summary>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetAllSettingPage()
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllSettingPage(connection);
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco from the database.
        /// </summary>
        /// <returns>SettingPagePoco</returns>
        public IEnumerable<SettingPagePoco> GetAllSettingPage(IDatabaseConnection connection)
        {
            return ExceptionManager.Process(() =>
            {
                // Same flow as the id overload, but without any WHERE clause.
                var permissionCheckSql = GeneratePermissionSqlSYSt_SettingPage();

                var sorting = GetSYSt_SettingPageOrderBy("");

                string sqlQuery;

                // Slots 3 and 4 are empty strings here, so the text reads "SELECT cols FROM table
                // join" plus the permission text and an optional ORDER BY, and every row in the
                // table is returned.
                sqlQuery = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingPageDefaulSqlColums, SYSt_SettingPageTableName
                                , SYSt_SettingPageJoin
                                , ""
                                , ""
                                , permissionCheckSql, string.IsNullOrEmpty(sorting) ? "" : " ORDER BY ", sorting);



                // Because the query has no placeholders, an empty parameter array is passed.
                using (var dataReader = connection.ExecuteReader(sqlQuery, CommandType.Text, CommandBehavior.Default, new DbParameter[] { }))
                {
                    return GetAll(dataReader, IsSYSt_SettingPage, CreateNewSYSt_SettingPagePoco).ToList();
                }

            }, Enumerable.Empty<SettingPagePoco>());
        }

        /// <summary>
        /// Gets all SettingPagePoco from the database as a stream.
        /// </summary>
        /// <param name="extendedDataAction">Action to resolve extended data for the passed POCO</param>
        /// <param name="extendedDataContext">Context for extended data resolution action </param>
        /// <returns>SettingPagePoco in a stream containig one POCO after another serialized with the used serializer</returns>
        public Stream GetAllSettingPageAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCheckSql = GeneratePermissionSqlSYSt_SettingPage();

                var sorting = GetSYSt_SettingPageOrderBy("");

                string sqlQuery;

                // Uses the same slot layout as the id stream variant, with slots 3 and 4 empty.
                // The count statement therefore counts the whole table, and the row statement
                // returns all rows with the FAST 100 hint.
                sqlQuery = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", SYSt_SettingPageTableName, SYSt_SettingPageDefaulSqlColums
                                                    , SYSt_SettingPageJoin
                                                    , ""
                                                    , ""
                                                    , permissionCheckSql, string.IsNullOrEmpty(sorting) ? "" : " ORDER BY ", sorting
                                                    , " OPTION (FAST 100)");


                var returnValue = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The parameter factory ignores the connection and returns an empty array, because
                // neither statement uses parameters.
                returnValue.Initialize(sqlQuery, CommandType.Text, CommandBehavior.Default,
                                 connection => new DbParameter[] { }, CreateNewSYSt_SettingPagePoco, extendedDataAction: extendedDataAction, extendedDataContext: extendedDataContext);


                return returnValue;

            }, null);
        }

        #endregion

        #endregion

        #endregion

        #endregion

    }
}

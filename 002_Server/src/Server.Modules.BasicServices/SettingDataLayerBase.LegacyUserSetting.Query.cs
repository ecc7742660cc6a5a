/*
 * Reads rows of the tUserSettings table into LegacyUserSettingPoco objects, either as a fully read
 * list or as a stream. Each filter (by template, by IDUserSettings, unfiltered, and by key, sub
 * key and principal) comes as a list method and an AsStream method. The list method runs a single
 * SELECT on a connection and maps each row. The AsStream method builds a COUNT_BIG(*) query
 * followed by that SELECT and hands it to an AsyncSerializePocoStream together with a parameter
 * factory and a row mapper. Overloads without a connection parameter open one and call the
 * connection overload, and every method runs its body through ExceptionManager.Process.
 */
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region Abrufen Methoden

        #region tUserSettings

        /// <summary>
        /// Builds the SELECT from the template on the given connection, which stays owned by the
        /// caller and is not disposed here. Unlike the other queries in this class, it adds no
        /// permission SQL and no ORDER BY.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetLegacyUserSettingByTemplate(IDatabaseConnection connection, LegacyUserSettingPoco template)
        {
            // An empty sequence is passed to Process as its second argument. Callers should handle
            // an empty result as well as the lambda's list.
            return ExceptionManager.Process(() =>
            {
                // The connection is passed in because the condition and its DbParameter array are
                // created against it. The same connection must then run the query.
                var condition = GetLegacyUserSettingFilterCondition(connection, template, true);
                // A WHERE clause is emitted only when a condition object exists and its text is
                // non-empty. Both a null condition and an empty Condition give an unfiltered
                // SELECT. The string.Format("{0}", …) call only copies the text.
                var whereCondition = condition == null ? "" :
                                    string.IsNullOrEmpty(condition.Condition) ? "" : " WHERE " + string.Format("{0}", condition.Condition);
                // The template goes both to the column-list builder and, below, to the row mapper.
                // For example, a condition "X = @p" gives "SELECT <cols> FROM <table><join> WHERE
                // X = @p".
                var query = string.Format(@"SELECT {0} FROM {1}{2}{3}", GettUserSettingsDefaulSqlColumsFromTemplate(template),
                                                                                       tUserSettingsTableName,
                                                                                       tUserSettingsJoin,
                                                                                       whereCondition);
                // When there is no condition, null is passed as the parameter list. The parameters
                // are used only when a condition object supplied them.
                using (var reader = connection.ExecuteReader(query, commandType: CommandType.Text, parameters: condition == null ? null : condition.DbParameter))
                {
                    // ToList reads every row while the reader is still open. A lazily enumerated
                    // result would otherwise be read after the using block has disposed the
                    // reader.
                    return GetAllByTemplate<LegacyUserSettingPoco>(reader, template, CreateNewtUserSettingsPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }


        /// <summary>
        /// Stream counterpart of the template query. The query text and its parameters are built
        /// inside a callback that receives a connection, not here, because the filter condition
        /// needs a connection to create its parameters.
        /// </summary>
        public System.IO.Stream GetLegacyUserSettingByTemplateAsStream(LegacyUserSettingPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // Null is the second argument to Process here, so a caller can get a null Stream and
            // must check for it.
            return ExceptionManager.Process(() =>
            {
                // The stream object is resolved from the service locator, not constructed, and it
                // is the Stream returned to the caller.
                var result = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The lambda returns both the SQL text and the parameter array as a tuple, so the
                // query and its parameters are created on the same connection.
                result.InitializeByTemplate(connection =>
                    {
                        // The filter condition is rebuilt on the connection the stream supplies.
                        // It follows the same null or empty rules as the list variant: no WHERE
                        // when there is no condition text.
                        var condition = GetLegacyUserSettingFilterCondition(connection, template, true);
                        var whereCondition = condition == null ? "" :
                                            string.IsNullOrEmpty(condition.Condition) ? "" : " WHERE " + string.Format("{0}", condition.Condition);
                        // Two statements are sent: a row count with the same FROM, join and WHERE,
                        // then the row SELECT. The SELECT ends with the SQL Server hint OPTION
                        // (FAST 100), which asks the optimizer to favour returning the first 100
                        // rows quickly. The count comes first, so its result set precedes the
                        // rows.
                        var query = string.Format(@"SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}", GettUserSettingsDefaulSqlColumsFromTemplate(template),
                                                                                               tUserSettingsTableName,
                                                                                               tUserSettingsJoin,
                                                                                               whereCondition,
                                                                                               " OPTION (FAST 100)");

                        // A null parameter array is returned when there is no condition object,
                        // matching the list variant.
                        return new Tuple<string, DbParameter[]>(query, condition == null ? null : condition.DbParameter);

                    }
                    , CommandType.Text
                    , CommandBehavior.Default
                    , (r, p) =>
                        {
                            // The template is passed as the last argument to InitializeByTemplate.
                            // The mapper receives a second argument as object and casts it back to
                            // LegacyUserSettingPoco, so that argument must be the template type.
                            return CreateNewtUserSettingsPocoByTemplate(r, (LegacyUserSettingPoco)p);
                        }
                    , extendedDataAction
                    , extendedDataContext
                    , template);

                // The stream is returned after initialization. This method never opens a
                // connection itself; the stream provides the connection that reaches the query
                // lambda.
                return result;
            }, null);
        }

        #endregion //tUserSettings

        #region tUserSettings

        /// <summary>
        /// Opens its own connection, runs the connection overload and disposes the connection when
        /// done. The list that comes back is already fully read, so disposing the connection
        /// afterwards does not affect it.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSetting(int iDUserSettings)
        {
            return ExceptionManager.Process(() =>
            {
                // The using block owns this connection. It is closed even when the inner call
                // fails.
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllLegacyUserSetting(connection,
                                                    iDUserSettings);
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }

        /// <summary>
        /// Selects the rows whose IDUserSettings equals the argument, narrowed by the permission
        /// SQL and sorted by the configured order. The caller's connection is not disposed.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSetting(IDatabaseConnection connection,
                                                                          int iDUserSettings)
        {
            return ExceptionManager.Process(() =>
            {

                // The permission SQL is placed right after the ID condition, so it has to continue
                // an existing WHERE clause.
                var filterSecurity = GeneratePermissionSqltUserSettings();

                // The ORDER BY keyword is added only when this returns a non-empty string. An
                // empty result gives an unsorted query.
                var orderBy = GettUserSettingsOrderBy("");
                // Placeholders {0}..{7} are: columns, table, join, " WHERE ", the ID condition,
                // permission SQL, the ORDER BY keyword and the order list. For example: "SELECT
                // <cols> FROM <table><join> WHERE [dbo].[tUserSettings].[IDUserSettings] =
                // @IDUserSettings<perm> ORDER BY <order>".
                var query = string.Format(@"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", tUserSettingsDefaulSqlColums,
                                                                                   tUserSettingsTableName,
                                                                                   tUserSettingsJoin,
                                                                                   @" WHERE ",
                                                                                   @"[dbo].[tUserSettings].[IDUserSettings] = @IDUserSettings",
                                                                                   filterSecurity,
                                                                                   string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                   orderBy);
                // The ID is supplied as an Int32 parameter whose value comes from a lambda over
                // the argument, so the value never goes into the SQL text.
                using (var reader = connection.ExecuteReader(query,
                                                             commandType: CommandType.Text,
                                                             parameters: new[]{
                                                                               connection.CreateParameter("@IDUserSettings", ()=>{ return iDUserSettings; }, System.Data.DbType.Int32, 4, 10, 0)
                                                                             }))
                {
                    // ToList reads all rows before the reader is disposed at the end of the using
                    // block.
                    return GetAll<LegacyUserSettingPoco>(reader, IstUserSettings, CreateNewtUserSettingsPoco).ToList();
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());

        }

        /// <summary>
        /// Stream counterpart of the ID query. The parameters are created by a factory that runs
        /// once the stream supplies a connection, since CreateParameter is a method of the
        /// connection.
        /// </summary>
        public System.IO.Stream GetAllLegacyUserSettingAsStream(int iDUserSettings, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {

                var filterSecurity = GeneratePermissionSqltUserSettings();

                var orderBy = GettUserSettingsOrderBy("");
                // Placeholders: {0} table, {1} columns, {2} join, {3} " WHERE ", {4} ID condition,
                // {5} permission SQL, {6} ORDER BY keyword, {7} order, {8} FAST hint. The count
                // statement uses only {0}{3}{4}{5}, that is the table, WHERE clause and permission
                // SQL. The row statement uses every slot.
                var query = string.Format(@"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", tUserSettingsTableName,
                                                                                   tUserSettingsDefaulSqlColums,
                                                                                   tUserSettingsJoin,
                                                                                   @" WHERE ",
                                                                                   @"[dbo].[tUserSettings].[IDUserSettings] = @IDUserSettings",
                                                                                   filterSecurity,
                                                                                   string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                   orderBy,
                                                                                   " OPTION (FAST 100)");

                // A new stream instance is resolved for each call and handed back as the result.
                var result = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // Unlike the template variant, the SQL text is fixed here and only the parameter
                // array is built per connection. The row mapper takes just the reader.
                result.Initialize(query
                                , CommandType.Text
                                , CommandBehavior.Default
                                , connection =>
                                {
                                    // This builds the same @IDUserSettings parameter as the list
                                    // variant. The name must match the placeholder in the query
                                    // text.
                                    return new[] {
                                                   connection.CreateParameter("@IDUserSettings", ()=>{ return iDUserSettings; }, System.Data.DbType.Int32, 4, 10, 0)
                                                };
                                }
                                , r => CreateNewtUserSettingsPoco(r)
                                , extendedDataAction
                                , extendedDataContext);

                // The stream returned here is the resolved instance, now configured with the
                // query, the parameter factory and the mapper.
                return result;
            }, null);
        }

        #region IEntityDataLayer


        /// <summary>
        /// Opens and disposes its own connection around the unfiltered list query.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSetting()
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllLegacyUserSetting(connection);
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }

        /// <summary>
        /// Reads every row that the permission SQL allows, sorted by the configured order when
        /// there is one.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSetting(IDatabaseConnection connection)
        {
            return ExceptionManager.Process(() =>
            {

                var filterSecurity = GeneratePermissionSqltUserSettings();

                var orderBy = GettUserSettingsOrderBy("");
                // Empty strings fill the WHERE and condition slots so that the eight-slot format
                // stays the same as in the filtered queries. The permission SQL then follows the
                // join directly.
                var query = string.Format(@"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", tUserSettingsDefaulSqlColums,
                                                                                   tUserSettingsTableName,
                                                                                   tUserSettingsJoin,
                                                                                   "",
                                                                                   "",
                                                                                   filterSecurity,
                                                                                   string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                   orderBy);
                // An empty DbParameter array is passed because this query has no parameters.
                using (var reader = connection.ExecuteReader(query, commandType: CommandType.Text, parameters: new DbParameter[0]))
                {
                    return GetAll<LegacyUserSettingPoco>(reader, IstUserSettings, CreateNewtUserSettingsPoco).ToList();
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }

        /// <summary>
        /// Stream counterpart of the unfiltered query. It returns a count of the permitted rows
        /// followed by the rows themselves.
        /// </summary>
        public System.IO.Stream GetAllLegacyUserSettingAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {

                var filterSecurity = GeneratePermissionSqltUserSettings();

                var orderBy = GettUserSettingsOrderBy("");
                // This has the same slot layout as the ID stream query, with empty WHERE and
                // condition slots. The count statement reduces to the table plus the permission
                // SQL.
                var query = string.Format(@"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", tUserSettingsTableName,
                                                                                   tUserSettingsDefaulSqlColums,
                                                                                   tUserSettingsJoin,
                                                                                   "",
                                                                                   "",
                                                                                   filterSecurity,
                                                                                   string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                   orderBy,
                                                                                   " OPTION (FAST 100)");

                var result = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                result.Initialize(query
                                , CommandType.Text
                                , CommandBehavior.Default
                                , connection =>
                                {
                                    // The factory still has to return an array, and it is empty
                                    // because no parameters are used.
                                    return new DbParameter[0];
                                }
                                , r => CreateNewtUserSettingsPoco(r)
                                , extendedDataAction
                                , extendedDataContext);

                return result;
            }, null);
        }

        #endregion //IEntityDataLayer
        #endregion //tUserSettings

        #region GetAllLegacyUserSettingByKeyAndPrincipal

        /// <summary>
        /// Opens and disposes its own connection, then calls the connection overload with the key,
        /// sub key and principal unchanged.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSettingByKeyAndPrincipal(int dlKey, string dcSubKey, int? flMitarbeiter)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllLegacyUserSettingByKeyAndPrincipal(connection,
                                                                    dlKey,
                                                                    dcSubKey,
                                                                    flMitarbeiter);
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }

        /// <summary>
        /// Matches dlKey exactly. dcSubKey and flMitarbeiter are null-aware: a null argument
        /// matches only rows where that column IS NULL, and a non-null argument matches only equal
        /// values.
        /// </summary>
        public IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSettingByKeyAndPrincipal(IDatabaseConnection connection,
                                                                                               int dlKey,
                                                                                               string dcSubKey,
                                                                                               int? flMitarbeiter)
        {
            return ExceptionManager.Process(() =>
            {

                var filterSecurity = GeneratePermissionSqltUserSettings();

                var orderBy = GettUserSettingsOrderBy("");
                // Each nullable column has a pair of tests. When @IsNull_x is 1, the IS NULL
                // branch applies and "= NULL" is never true. When it is 0, only the equality
                // branch can match. For example, dcSubKey = null and flMitarbeiter = 7 select rows
                // with a NULL dcSubKey and flMitarbeiter 7.
                var query = string.Format(@"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", tUserSettingsDefaulSqlColums,
                                                                                             tUserSettingsTableName,
                                                                                             tUserSettingsJoin,
                                                                                             @" WHERE ",
                                                                                             @"[dbo].[tUserSettings].[dlKey] = @dlKey AND ((@IsNull_dcSubKey = 1 AND [dbo].[tUserSettings].[dcSubKey] IS NULL) OR ([dbo].[tUserSettings].[dcSubKey] = @dcSubKey)) AND ((@IsNull_flMitarbeiter = 1 AND [dbo].[tUserSettings].[flMitarbeiter] IS NULL) OR ([dbo].[tUserSettings].[flMitarbeiter] = @flMitarbeiter))",
                                                                                             filterSecurity,
                                                                                             string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                             orderBy);
                // Null arguments are sent as DBNull.Value. The two IsNull flags are computed from
                // the same arguments, so each flag always agrees with whether its value parameter
                // is null.
                using (var reader = connection.ExecuteReader(query,
                                                             commandType: CommandType.Text,
                                                             parameters: new[]{
                                                                               connection.CreateParameter("@dlKey", ()=>{ return dlKey; }, System.Data.DbType.Int32, 4, 10, 0),
                                                                               connection.CreateParameter("@dcSubKey", ()=>{ return (dcSubKey as Object) ?? DBNull.Value; }, System.Data.DbType.String, 100, 0, 0),
                                                                               connection.CreateParameter("@flMitarbeiter", ()=>{ return (flMitarbeiter as Object) ?? DBNull.Value; }, System.Data.DbType.Int32, 4, 10, 0),
                                                                               connection.CreateParameter("@IsNull_dcSubKey", ()=>{ return dcSubKey == null ? 1 : 0; }, System.Data.DbType.Boolean, 1, 1, 0),
                                                                               connection.CreateParameter("@IsNull_flMitarbeiter", ()=>{ return flMitarbeiter == null ? 1 : 0; }, System.Data.DbType.Boolean, 1, 1, 0)
                                                                             }))
                {
                    return GetAll<LegacyUserSettingPoco>(reader, IstUserSettings, CreateNewtUserSettingsPoco).ToList();
                }
            }, Enumerable.Empty<LegacyUserSettingPoco>());

        }

        /// <summary>
        /// Stream counterpart of the key and principal query. It uses the same null-aware
        /// conditions, with a preceding count over the same filter.
        /// </summary>
        public System.IO.Stream GetAllLegacyUserSettingByKeyAndPrincipalAsStream(int dlKey, string dcSubKey, int? flMitarbeiter, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {

                var filterSecurity = GeneratePermissionSqltUserSettings();

                var orderBy = GettUserSettingsOrderBy("");
                // The slot layout is the same as in the other stream queries. Both the count and
                // the row statement carry the key and principal condition and the permission SQL,
                // so they are filtered the same way.
                var query = string.Format(@"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", tUserSettingsTableName,
                                                                                             tUserSettingsDefaulSqlColums,
                                                                                             tUserSettingsJoin,
                                                                                             @" WHERE ",
                                                                                             @"[dbo].[tUserSettings].[dlKey] = @dlKey AND ((@IsNull_dcSubKey = 1 AND [dbo].[tUserSettings].[dcSubKey] IS NULL) OR ([dbo].[tUserSettings].[dcSubKey] = @dcSubKey)) AND ((@IsNull_flMitarbeiter = 1 AND [dbo].[tUserSettings].[flMitarbeiter] IS NULL) OR ([dbo].[tUserSettings].[flMitarbeiter] = @flMitarbeiter))",
                                                                                             filterSecurity,
                                                                                             string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ",
                                                                                             orderBy,
                                                                                             " OPTION (FAST 100)");

                var result = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                result.Initialize(query
                                , CommandType.Text
                                , CommandBehavior.Default
                                , connection =>
                                {
                                    // All five parameters from the list variant are rebuilt on the
                                    // stream's connection. Their names must match the @
                                    // placeholders in the query text, or the statements will fail.
                                    return new[]{
                                                   connection.CreateParameter("@dlKey", ()=>{ return dlKey; }, System.Data.DbType.Int32, 4, 10, 0),
                                                   connection.CreateParameter("@dcSubKey", ()=>{ return (dcSubKey as Object) ?? DBNull.Value; }, System.Data.DbType.String, 100, 0, 0),
                                                   connection.CreateParameter("@flMitarbeiter", ()=>{ return (flMitarbeiter as Object) ?? DBNull.Value; }, System.Data.DbType.Int32, 4, 10, 0),
                                                   connection.CreateParameter("@IsNull_dcSubKey", ()=>{ return dcSubKey == null ? 1 : 0; }, System.Data.DbType.Boolean, 1, 1, 0),
                                                   connection.CreateParameter("@IsNull_flMitarbeiter", ()=>{ return flMitarbeiter == null ? 1 : 0; }, System.Data.DbType.Boolean, 1, 1, 0)
                                                };
                                }
                                , r => CreateNewtUserSettingsPoco(r)
                                , extendedDataAction
                                , extendedDataContext);

                return result;
            }, null);
        }

        #endregion //GetAllLegacyUserSettingByKeyAndPrincipal

        #endregion //Abrufen Methoden
    }
}

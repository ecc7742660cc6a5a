/*
 * Reads rows of the option tree table, each turned into a LegacyOptionTreePoco, either as a ready
 * list or as a stream produced by AsyncSerializePocoStream. Every public method hands its work as
 * a lambda to ExceptionManager.Process, together with a default value: an empty sequence for lists
 * and null for streams. List methods build one SELECT with the permission restriction and ORDER BY
 * text and read it inside a using block. Stream methods build a row count statement followed by
 * the row query, then pass SQL and parameter factories to a stream taken from the service locator.
 * The template overload derives its whole WHERE clause from the template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Shared.Core.AccessControl;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Comments;
using Daltetec.Framework.Shared.Core.BasicServices.Filter;
using Daltetec.Framework.Shared.Core.BasicServices.MetaDescription;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.Infrastructure;
using Daltetec.Framework.Shared.Core.Infrastructure.Logger;
using Daltetec.Framework.Shared.Core.BasicServices.Caching;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess.Definition;
using Daltetec.Framework.Shared.Modules.BasicServices.BasicConstant;
using Daltetec.Framework.Server.Core.BasicServices.Caching;
using Daltetec.Framework.Shared.Core.Infrastructure.Security;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region tOptionTree

        /// <summary>
        /// این اسکریپت استخراج می شود
        /// |**|idOptionTree |**|dcName |**|dlPosition |**|dlKey |**|dlColumnWidth |**|dlDescriptionHeight |**|dlShowRestriction |**|dlHelpContextID |**|ResxKeyTitle |**|ResxNameTitle |**|ResxKeyImage |**|ResxNameImage |**|timestamp |**|
        /// </summary>
        public Stream GetLegacyOptionTreeByTemplateAsStream(LegacyOptionTreePoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // The stream is returned to the caller without being disposed here, so whoever reads
            // it owns it.
            return ExceptionManager.Process<Stream>(() =>
            {
                // A fresh stream instance is resolved from the service locator for each call, so
                // no query state is shared between calls.
                var res = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The SQL and its parameters are not built now but inside this lambda, which
                // receives a connection, so the filter condition is produced against whichever
                // connection the stream supplies.
                res.InitializeByTemplate(
                                  (connection) =>
                                  {
                                      // The template's set values become a condition and its
                                      // parameters, and both may be missing.
                                      var tmpDatabaseConditionResult = GetLegacyOptionTreeFilterCondition(connection, template, true);

                                      // A null result or an empty condition gives no WHERE clause
                                      // at all. A condition such as "a = @p" becomes " WHERE a =
                                      // @p".
                                      var strWhere = tmpDatabaseConditionResult == null
                                                        ? ""
                                                        : String.IsNullOrEmpty(tmpDatabaseConditionResult.Condition)
                                                            ? ""
                                                            : String.Format(" WHERE {0}", tmpDatabaseConditionResult.Condition);

                                      // The batch first counts matching rows and then selects the
                                      // columns chosen for this template. Both statements use the
                                      // same join and WHERE text. No permission restriction or
                                      // ORDER BY is added on this path. OPTION (FAST 100) is a SQL
                                      // Server hint that favours returning the first 100 rows
                                      // quickly.
                                      var tmpSql = string.Format(@"SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}",
                                                                 GettOptionTreeDefaulSqlColumsFromTemplate(template),
                                                                 tOptionTreeTableName,
                                                                 tOptionTreeJoin,
                                                                 strWhere,
                                                                 " OPTION (FAST 100)");

                                      // Parameters are only available when a condition result
                                      // exists, so a null result yields a null parameter set
                                      // alongside the SQL.
                                      return Tuple.Create(tmpSql, tmpDatabaseConditionResult == null ? null : tmpDatabaseConditionResult.DbParameter);
                                  }, CommandType.Text, CommandBehavior.Default,
                                   (r, p) =>
                                   {
                                       // Each row is read with the template passed back in as an
                                       // object, so only the columns that the template selected
                                       // are mapped.
                                       return CreateNewtOptionTreePocoByTemplate(r, (LegacyOptionTreePoco)p);
                                   }, extendedDataAction, extendedDataContext, template);

                return res;
            }, null);
        }

        /// <summary>
        /// Opens its own connection and disposes it once the connection overload returns. That
        /// overload has already put the rows into a list, so disposing does not affect the result.
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> GetAllLegacyOptionTree(int idOptionTree)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                    return GetAllLegacyOptionTree(connection, idOptionTree);
            }, Enumerable.Empty<LegacyOptionTreePoco>());
        }

        /// <summary>
        /// این اسکریپت استخراج می شود
        /// |**|idOptionTree |**|dcName |**|dlPosition |**|dlKey |**|dlColumnWidth |**|dlDescriptionHeight |**|dlShowRestriction |**|dlHelpContextID |**|ResxKeyTitle |**|ResxNameTitle |**|ResxKeyImage |**|ResxNameImage |**|timestamp |**|
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> GetAllLegacyOptionTree(IDatabaseConnection connection, int idOptionTree)
        {
            // Returns only the rows whose idOptionTree equals the argument, further narrowed by
            // the permission restriction text and ordered when an ORDER BY text exists.
            return ExceptionManager.Process(() =>
            {
                // The restriction text is appended directly after the id condition, with nothing
                // placed between them.
                var restrictionSql = GeneratePermissionSqltOptionTree();
                // An empty order text leaves out the ORDER BY keyword entirely, so the query then
                // has no defined order.
                var orderBySql = GettOptionTreeOrderBy("");

                // With "id = 5", for example, the statement ends in "WHERE
                // [dbo].[tOptionTree].[idOptionTree] = @idOptionTree" followed by the restriction
                // and ORDER BY. The 5 travels as a parameter rather than as SQL text.
                var strSql = string.Format(@"SELECT {0} 
                                            FROM {1}{2}{3}{4}{5}{6}{7}",
                                            tOptionTreeDefaulSqlColums,
                                            tOptionTreeTableName,
                                            tOptionTreeJoin,
                                            " WHERE ",
                                            "[dbo].[tOptionTree].[idOptionTree] = @idOptionTree",
                                            restrictionSql,
                                            String.IsNullOrEmpty(orderBySql) ? "" : " ORDER BY ",
                                            orderBySql);

                // The id is supplied through a lambda and typed as Int32.
                using (var reader = connection.ExecuteReader(strSql, CommandType.Text, CommandBehavior.Default,
                                                   connection.CreateParameter("@idOptionTree", () => idOptionTree, DbType.Int32, 4, 10, 0)))
                {
                    // ToList reads every row while the reader is still open. A lazily enumerated
                    // sequence returned past the using block would be read after disposal.
                    return GetAll(reader, IstOptionTree, CreateNewtOptionTreePoco).ToList();
                }
            }, Enumerable.Empty<LegacyOptionTreePoco>());
        }

        /// <summary>
        /// این اسکریپت استخراج می شود
        /// |**|idOptionTree |**|dcName |**|dlPosition |**|dlKey |**|dlColumnWidth |**|dlDescriptionHeight |**|dlShowRestriction |**|dlHelpContextID |**|ResxKeyTitle |**|ResxNameTitle |**|ResxKeyImage |**|ResxNameImage |**|timestamp |**|
        /// </summary>
        public Stream GetAllLegacyOptionTreeAsStream(int idOptionTree, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // The same id query as the list overload, but served as a stream whose caller owns its
            // disposal.
            return ExceptionManager.Process<Stream>(() =>
            {
                var restrictionSql = GeneratePermissionSqltOptionTree();
                var orderBySql = GettOptionTreeOrderBy("");

                // Indexes are mixed here: the count statement uses {0}{3}{4}{5}, so it counts from
                // the table itself with the same WHERE and restriction text. The second statement
                // adds the join {2} and the ordering and hint.
                var strSql = string.Format(@"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; 
                                            SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                            tOptionTreeTableName,
                                            tOptionTreeDefaulSqlColums,
                                            tOptionTreeJoin,
                                            " WHERE ",
                                            "[dbo].[tOptionTree].[idOptionTree] = @idOptionTree",
                                            restrictionSql,
                                            String.IsNullOrEmpty(orderBySql) ? "" : " ORDER BY ",
                                            orderBySql,
                                            " OPTION (FAST 100)");

                // A new stream per call, so the SQL and parameter factory belong to this request
                // only.
                var res = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The parameter array is built by a factory for the connection the stream later
                // uses, not for any connection opened here.
                res.Initialize(strSql, CommandType.Text, CommandBehavior.Default,
                                  (connection) => new[] { connection.CreateParameter("@idOptionTree", () => idOptionTree, DbType.Int32, 4, 10, 0) }, CreateNewtOptionTreePoco,
                                  extendedDataAction, extendedDataContext);

                return res;
            }, null);
        }

        /// <summary>
        /// این متود تمام ایتم های درخت را به صورت لیست ساخته شده بر می گرداند
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> GetAllLegacyOptionTree()
        {
            // The same connection lifetime pattern as the id overload, with no filter on id.
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                    return GetAllLegacyOptionTree(connection);
            }, Enumerable.Empty<LegacyOptionTreePoco>());
        }

        /// <summary>
        /// این اسکریپت استخراج می شود
        /// |**|idOptionTree |**|dcName |**|dlPosition |**|dlKey |**|dlColumnWidth |**|dlDescriptionHeight |**|dlShowRestriction |**|dlHelpContextID |**|ResxKeyTitle |**|ResxNameTitle |**|ResxKeyImage |**|ResxNameImage |**|timestamp |**|
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> GetAllLegacyOptionTree(IDatabaseConnection connection)
        {
            // Reads every row the permission restriction allows, with no id condition.
            return ExceptionManager.Process(() =>
            {
                var restrictionSql = GeneratePermissionSqltOptionTree();
                var orderBySql = GettOptionTreeOrderBy("");

                // The two empty arguments take the place of the WHERE keyword and condition. As a
                // result, the restriction text follows the table and join directly.
                var strSql = string.Format(@"SELECT {0} 
                                            FROM {1}{2}{3}{4}{5}{6}{7}",
                                            tOptionTreeDefaulSqlColums,
                                            tOptionTreeTableName,
                                            tOptionTreeJoin,
                                            "",
                                            "",
                                            restrictionSql,
                                            String.IsNullOrEmpty(orderBySql) ? "" : " ORDER BY ",
                                            orderBySql);

                // No parameters are passed because this text contains no placeholders.
                using (var reader = connection.ExecuteReader(strSql, CommandType.Text, CommandBehavior.Default))
                {
                    return GetAll(reader, IstOptionTree, CreateNewtOptionTreePoco).ToList();
                }
            }, Enumerable.Empty<LegacyOptionTreePoco>());
        }

        /// <summary>
        /// این اسکریپت استخراج می شود
        /// |**|idOptionTree |**|dcName |**|dlPosition |**|dlKey |**|dlColumnWidth |**|dlDescriptionHeight |**|dlShowRestriction |**|dlHelpContextID |**|ResxKeyTitle |**|ResxNameTitle |**|ResxKeyImage |**|ResxNameImage |**|timestamp |**|
        /// </summary>
        public Stream GetAllLegacyOptionTreeAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // The unfiltered counterpart of the id stream method, using the same count-then-select
            // batch.
            return ExceptionManager.Process<Stream>(() =>
            {
                var restrictionSql = GeneratePermissionSqltOptionTree();
                var orderBySql = GettOptionTreeOrderBy("");

                // As in the id version, the count statement omits the join while the row statement
                // includes it. The WHERE slots are empty strings.
                var strSql = string.Format(@"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; 
                                            SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                            tOptionTreeTableName,
                                            tOptionTreeDefaulSqlColums,
                                            tOptionTreeJoin,
                                            "",
                                            "",
                                            restrictionSql,
                                            String.IsNullOrEmpty(orderBySql) ? "" : " ORDER BY ",
                                            orderBySql,
                                            " OPTION (FAST 100)");

                var res = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The parameter factory returns an empty array, since the SQL has no placeholders.
                res.Initialize(strSql, CommandType.Text, CommandBehavior.Default,
                                  (connection) => new DbParameter[] { }, CreateNewtOptionTreePoco,
                                  extendedDataAction, extendedDataContext);

                return res;
            }, null);
        }

        #endregion tOptionTree
    }
}

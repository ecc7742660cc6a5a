/*
 * Deletes help-topic rows by id and reads legacy option-category rows, either as lists or as
 * streams filled by AsyncSerializePocoStream. A template poco controls both the SELECT column list
 * and the row mapping: only the properties it marks valid are selected and copied, and with no
 * template the default column list and full mapper are used. The template's filter conditions
 * become a parameterized WHERE clause, built against cached column metadata, with a permission
 * fragment placed in front of it. Overloads without a connection create one, pass it to the
 * connection overload and dispose it, and every read runs inside ExceptionManager.Process with an
 * empty sequence or a null stream as its default.
 */
namespace Daltetec.Framework.Server.Modules.BasicServices
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Data;
    using global::System.Data.Common;
    using global::System.IO;
    using global::System.Linq;
    using global::System.ServiceModel;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Linq.Expressions;
    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Composite.Logging;
    using Daltetec.Framework.Server.Core.Infrastructure;
    using Daltetec.Framework.Server.Core.Infrastructure.Event;
    using Daltetec.Framework.Server.Core.Infrastructure.Event.DataBase;
    using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
    using Daltetec.Framework.Shared.Core.BasicServices;
    using Daltetec.Framework.Shared.Core.BasicServices.Settings;
        
    public abstract partial class SettingDataLayerBase
    {
        public void DeletePreparedHelpTopic(IDatabaseConnection connection, IEnumerable<HelpTopicPoco> pocos)
        {
            const string sql = @"DELETE FROM [dbo].[SYSt_HelpTopic]  
                           WHERE [dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = @SYSt_HelpTopic_Id
                            ";
            // The id parameter is declared once as a 16-byte Guid and bound to the command. Each
            // poco then only overwrites its value, so one command object serves every row.
            using (var preparedCommand = connection.CreateCommand(sql, CommandType.Text, connection.CreateParameter("@SYSt_HelpTopic_Id", DbType.Guid, 16, 0, 0)))
            {
                // Preparing before the loop lets the same statement run once per poco passed to
                // AllExecute. Each run is a separate ExecuteNonQuery, so deleting N pocos makes N
                // round trips.
                preparedCommand.Prepare();
                pocos.AllExecute(p =>
                {
                    preparedCommand["@SYSt_HelpTopic_Id"] = p.SYSt_HelpTopic_Id;
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }
        
        /// <summary>
        /// This text is concatenated straight after the table name in every SELECT in this file. An
        /// override must therefore start with its own leading space, for example " INNER JOIN ...".
        /// </summary>
        protected virtual string tOptionCategoriesJoin
        {
            get { return ""; }
        }

        /// <summary>
        /// Every caller here passes "", so by default no ORDER BY is emitted. An override that
        /// returns non-empty text makes the callers add " ORDER BY " followed by that text.
        /// </summary>
        protected virtual string GettOptionCategoriesOrderBy(string orderBy)
        {
            return orderBy;
        }

        /// <summary>
        /// Full mapper that reads all four columns by name. It is used by the watcher, the GetAll
        /// queries and the template mapper when the template carries no valid-property set.
        /// </summary>
        protected LegacyOptionCategoryPoco CreateNewtOptionCategoriesPoco(DbDataReader dbDataReader)
        {            
            return new LegacyOptionCategoryPoco()
            {
                idOptionCategories = dbDataReader.GetInt32("idOptionCategories"),
                dcName = dbDataReader.GetString("dcName"),
                dcDescription = dbDataReader.GetString("dcDescription"),
                dbIsCollapsed = dbDataReader.GetInt16("dbIsCollapsed"),
            };
        }

        /// <summary>
        /// The same GetIsValidFast checks decide which columns
        /// GettOptionCategoriesDefaulSqlColumsFromTemplate selects. Reader and column list
        /// therefore stay in step, and unselected properties keep their default values on the new
        /// poco.
        /// </summary>
        protected LegacyOptionCategoryPoco CreateNewtOptionCategoriesPocoByTemplate(DbDataReader dbDataReader, LegacyOptionCategoryPoco template)
        {
            if(template != null && template.ValidProperties != null)
            {
                var poco = new LegacyOptionCategoryPoco();
                if(template.GetIsValidFast("idOptionCategories"))
                poco.idOptionCategories = dbDataReader.GetInt32("idOptionCategories");
                if(template.GetIsValidFast("dcName"))
                poco.dcName = dbDataReader.GetString("dcName");
                if(template.GetIsValidFast("dcDescription"))
                poco.dcDescription = dbDataReader.GetString("dcDescription");
                if(template.GetIsValidFast("dbIsCollapsed"))
                poco.dbIsCollapsed = dbDataReader.GetInt16("dbIsCollapsed");
                return poco;
            }
            // A null template or one without ValidProperties falls back to mapping every column.
            // This matches the default column list selected in that case.
            return CreateNewtOptionCategoriesPoco(dbDataReader);
        }

        /// <summary>
        /// Builds a comma-separated list of table-qualified columns. For example, if only dcName
        /// and dbIsCollapsed are valid, the builder yields "T.[dcName],T.[dbIsCollapsed]," (T being
        /// the table name), and the trailing comma is then removed.
        /// </summary>
        static protected string GettOptionCategoriesDefaulSqlColumsFromTemplate(LegacyOptionCategoryPoco template)
        {
            if(template != null && template.ValidProperties != null)
            {
                var tableName = tOptionCategoriesTableName;
                var sb = new StringBuilder();

                if(template.GetIsValidFast("idOptionCategories"))
                    sb.AppendFormat("{0}.[{1}],", tableName, "idOptionCategories");
                if(template.GetIsValidFast("dcName"))
                    sb.AppendFormat("{0}.[{1}],", tableName, "dcName");
                if(template.GetIsValidFast("dcDescription"))
                    sb.AppendFormat("{0}.[{1}],", tableName, "dcDescription");
                if(template.GetIsValidFast("dbIsCollapsed"))
                    sb.AppendFormat("{0}.[{1}],", tableName, "dbIsCollapsed");

                var result = sb.ToString().Trim();
                if(result.Length > 0 && result.EndsWith(","))
                {
                    result = result.Remove(result.Length - 1);
                }
                return result;
            }

            // With no usable template, the fixed default column list is returned instead.
            return tOptionCategoriesDefaulSqlColums;
        }

        /// <summary>
        /// Recognizes a reader whose first four columns are, in order, the option-category columns.
        /// FieldCount greater than 3 guards GetName(3). GetAll receives this as the row-shape
        /// check.
        /// </summary>
        static protected bool IstOptionCategories(DbDataReader dbDataReader)
        {
            return
                3 < dbDataReader.FieldCount &&
                (dbDataReader.GetName(0) == "idOptionCategories") &&
                (dbDataReader.GetName(1) == "dcName") &&
                (dbDataReader.GetName(2) == "dcDescription") &&
                (dbDataReader.GetName(3) == "dbIsCollapsed")
            ;
        }

        public WatcherBase<LegacyOptionCategoryPoco> CreateLegacyOptionCategoryWatcher()
        {
            // The watcher is given the full mapper, so watched rows are always mapped with all
            // four columns.
            return new LegacyOptionCategoryWatcher(this.ServiceLocator, CreateNewtOptionCategoriesPoco);
        }

        /// <summary>
        /// Gets the information about the model table.
        /// </summary>
        public IDatabaseTableColumnInformation GettOptionCategoriesDatabaseTableColumnInformation
        {
            get
            {
                // Built on first access and stored in the field, so later reads return the same
                // instance. Dictionary keys are bare column names, while ColumnName holds the
                // bracketed form used in SQL.
                if (this._tOptionCategoriesDatabaseTableColumnInformation == null)
                {
                    this._tOptionCategoriesDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    this._tOptionCategoriesDatabaseTableColumnInformation.TableName = tOptionCategoriesTableName;

                    this._tOptionCategoriesDatabaseTableColumnInformation.Columns.Add("idOptionCategories", new DatabaseColumnInformation()
                    {
                        ColumnName = "[idOptionCategories]",
                        DataType = DbType.Int32,
                        IsNullable = false,
                        SqlDataType = SqlDbType.Int,
                    });

                    this._tOptionCategoriesDatabaseTableColumnInformation.Columns.Add("dcName", new DatabaseColumnInformation()
                    {
                        ColumnName = "[dcName]",
                        DataType = DbType.String,
                        IsNullable = false,
                        SqlDataType = SqlDbType.VarChar,
                    });

                    // The only column described as nullable.
                    this._tOptionCategoriesDatabaseTableColumnInformation.Columns.Add("dcDescription", new DatabaseColumnInformation()
                    {
                        ColumnName = "[dcDescription]",
                        DataType = DbType.String,
                        IsNullable = true,
                        SqlDataType = SqlDbType.VarChar,
                    });

                    this._tOptionCategoriesDatabaseTableColumnInformation.Columns.Add("dbIsCollapsed", new DatabaseColumnInformation()
                    {
                        ColumnName = "[dbIsCollapsed]",
                        DataType = DbType.Int16,
                        IsNullable = false,
                        SqlDataType = SqlDbType.SmallInt,
                    });
                }

                return this._tOptionCategoriesDatabaseTableColumnInformation;
            }
        }

        /// <summary>
        /// Metodo che genera la parte di codice sql che implementa le restrizioni di sicurezza per 'LegacyOptionCategory'.
        /// </summary>
        string GeneratePermissionSqltOptionCategories()
        {
            // Returns an empty string, so every query gets no permission restriction. In the
            // GetAll queries the result is appended directly after the WHERE predicate or join,
            // with no separator.
            return string.Empty;
        }

        /// <summary>
        /// Gets the filter condition for LegacyOptionCategory using the FilterConditions in the template specified.
        /// </summary>
        public DatabaseConditionResult GetLegacyOptionCategoryFilterCondition(IDatabaseConnection connection, LegacyOptionCategoryPoco filterTemplate, bool includePermissions = true)
        {
            // A null template means "no filter": callers see null and emit no WHERE clause.
            if(filterTemplate == null)
            {
                return null;
            }

            // Templates that do not implement IFilterConditions are likewise treated as
            // unfiltered.
            var filterPoco = filterTemplate as IFilterConditions;

            if(filterPoco == null)
            {
                return null;
            }

            // Conditions are resolved against the cached column metadata.
            // SetCustomConditionParameter is handed over as the callback for custom parameters.
            var result = DatabaseConditionCreator.CreateDatabaseCondition(filterPoco.FilterConditions, GettOptionCategoriesDatabaseTableColumnInformation, connection, this.SetCustomConditionParameter);

            if(result == null)
            {
                return null;
            }

            // Condition errors are not returned to the caller. They are thrown as the exception
            // built by CreateFaultException.
            if(result.HasErrors)
            {
                throw result.Error.CreateFaultException();
            }
            else
            {
                if(includePermissions)
                {
                    var permissionCondition = GeneratePermissionSqltOptionCategories();

                    if(!string.IsNullOrEmpty(result.Condition))
                    {
                        // The permission fragment goes first and is joined with " AND " only when
                        // it is non-empty. With an empty permission and condition "X = @p" the
                        // result stays "X = @p". With permission "P" it becomes "P AND X = @p".
                        result.Condition = $"{permissionCondition}{((string.IsNullOrEmpty(permissionCondition) ? "" : " AND "))}{result.Condition}";
                    }
                    else
                    {
                        // An empty filter becomes null unless there is a permission fragment.
                        // Callers test for null or empty, so no WHERE is emitted.
                        result.Condition = string.IsNullOrEmpty(permissionCondition) ? null : permissionCondition;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all LegacyOptionCategory filtered for the template specified.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetLegacyOptionCategoryByTemplate(LegacyOptionCategoryPoco template)
        {
            return ExceptionManager.Process(() =>
            {
                using(var connection = this.DatabaseConnectionsManager.CreateConnection())
                {
                    // The connection is disposed when the using block ends. By then the delegated
                    // overload has already returned a materialized list.
                    return this.GetLegacyOptionCategoryByTemplate(connection, template);
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets all LegacyOptionCategory filtered for the template specified.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetLegacyOptionCategoryByTemplate(IDatabaseConnection connection, LegacyOptionCategoryPoco template)
        {
            return ExceptionManager.Process(() =>
            {
                var condition = GetLegacyOptionCategoryFilterCondition(connection, template, true);
                // The leading space in " WHERE " is needed because the clause is appended directly
                // after the table name and join.
                var where = condition == null ? "" : string.IsNullOrEmpty(condition.Condition) ? "" : string.Format(" WHERE {0}", condition.Condition);
                // Unlike the GetAll queries, no ORDER BY hook is applied here. Rows come back in
                // whatever order the database returns them.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}", GettOptionCategoriesDefaulSqlColumsFromTemplate(template), tOptionCategoriesTableName, tOptionCategoriesJoin, where);

                // The parameters come from the same condition object that produced the WHERE text,
                // so placeholders and values match.
                using(var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, condition == null ? null : condition.DbParameter))
                {
                    // ToList reads every row before the using block disposes the reader.
                    return GetAllByTemplate(dbDataReader, template, CreateNewtOptionCategoriesPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets the stream of all LegacyOptionCategory filtered for the template specified.
        /// </summary>
        public Stream GetLegacyOptionCategoryByTemplateAsStream(LegacyOptionCategoryPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var stream = this.ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // The SQL is built inside a callback that receives the stream's connection, so the
                // filter condition and its parameters are created against that connection. Two
                // statements are sent: a COUNT_BIG over the same FROM/WHERE, then the SELECT
                // itself.
                stream.InitializeByTemplate((connection) =>
                {
                    var condition = GetLegacyOptionCategoryFilterCondition(connection, template, true);
                    var where = condition == null ? "" : string.IsNullOrEmpty(condition.Condition) ? "" : string.Format(" WHERE {0}", condition.Condition);
                    // OPTION (FAST 100) is a SQL Server query hint that asks the optimizer to
                    // favor returning the first 100 rows quickly. It is added only to the second
                    // statement.
                    var sql = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}", GettOptionCategoriesDefaulSqlColumsFromTemplate(template), tOptionCategoriesTableName, tOptionCategoriesJoin, where, " OPTION (FAST 100)");
                    return Tuple.Create(sql, condition == null ? null : condition.DbParameter);
                }, CommandType.Text, CommandBehavior.Default, (r, p) =>
                {
                    // The template passed as the last argument comes back here as an object and is
                    // cast to the poco type for the template mapper.
                    return CreateNewtOptionCategoriesPocoByTemplate(r, (LegacyOptionCategoryPoco)p);
                }, extendedDataAction, extendedDataContext, template);

                return stream;
            }, default(Stream));
        }

        /// <summary>
        /// Gets all LegacyOptionCategory filtered for idOptionCategories.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetAllLegacyOptionCategory(int idOptionCategories)
        {
            return ExceptionManager.Process(() =>
            {
                using(var connection = this.DatabaseConnectionsManager.CreateConnection())
                {
                    return this.GetAllLegacyOptionCategory(connection, idOptionCategories);
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets all LegacyOptionCategory filtered for idOptionCategories.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetAllLegacyOptionCategory(IDatabaseConnection connection, int idOptionCategories)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCondition = GeneratePermissionSqltOptionCategories();
                var orderBy = GettOptionCategoriesOrderBy("");
                // Format slots: {3} is " WHERE ", {4} is the id predicate (written with the fixed
                // name [dbo].[tOptionCategories]), {5} is the permission fragment, and {6}{7} form
                // the optional ORDER BY. Only the default column list is used here.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", tOptionCategoriesDefaulSqlColums, tOptionCategoriesTableName, tOptionCategoriesJoin, " WHERE ", "[dbo].[tOptionCategories].[idOptionCategories] = @idOptionCategories", permissionCondition, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy);

                // Int32 parameter with size 4, precision 10 and scale 0. Its value is supplied
                // through a lambda that returns the method argument.
                using(var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, connection.CreateParameter("@idOptionCategories", () => idOptionCategories, DbType.Int32, 4, 10, 0)))
                {
                    // Rows are checked with IstOptionCategories and mapped with the full mapper.
                    // ToList finishes reading before the reader is disposed.
                    return GetAll(dbDataReader, IstOptionCategories, CreateNewtOptionCategoriesPoco).ToList();
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets the stream of all LegacyOptionCategory filtered for idOptionCategories.
        /// </summary>
        public Stream GetAllLegacyOptionCategoryAsStream(int idOptionCategories, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCondition = GeneratePermissionSqltOptionCategories();
                var orderBy = GettOptionCategoriesOrderBy("");
                // The count statement uses slots {0}{3}{4}{5}: table, WHERE, predicate and
                // permission. It omits the join and ORDER BY, which appear only in the SELECT that
                // follows it.
                var sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", tOptionCategoriesTableName, tOptionCategoriesDefaulSqlColums, tOptionCategoriesJoin, " WHERE ", "[dbo].[tOptionCategories].[idOptionCategories] = @idOptionCategories", permissionCondition, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy, " OPTION (FAST 100)");
                var stream = this.ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                // Unlike the template variant, the SQL is fixed up front. Parameters come from a
                // factory that builds a new id parameter for the connection the stream supplies.
                stream.Initialize(sql, CommandType.Text, CommandBehavior.Default, (connection) =>
                {
                    return new DbParameter[] { connection.CreateParameter("@idOptionCategories", () => idOptionCategories, DbType.Int32, 4, 10, 0) };
                }, CreateNewtOptionCategoriesPoco, extendedDataAction, extendedDataContext);

                return stream;
            }, default(Stream));
        }

        /// <summary>
        /// Gets all LegacyOptionCategory
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetAllLegacyOptionCategory()
        {
            return ExceptionManager.Process(() =>
            {
                using(var connection = this.DatabaseConnectionsManager.CreateConnection())
                {
                    // Delegates to the connection overload, which reads every row of the table.
                    return this.GetAllLegacyOptionCategory(connection);
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets all LegacyOptionCategory
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> GetAllLegacyOptionCategory(IDatabaseConnection connection)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCondition = GeneratePermissionSqltOptionCategories();
                var orderBy = GettOptionCategoriesOrderBy("");
                // Slots {3} and {4} are empty, so the query has no WHERE. The permission fragment
                // follows the table name and join directly.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", tOptionCategoriesDefaulSqlColums, tOptionCategoriesTableName, tOptionCategoriesJoin, "", "", permissionCondition, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy);

                using(var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default))
                {
                    return GetAll(dbDataReader, IstOptionCategories, CreateNewtOptionCategoriesPoco).ToList();
                }
            }, Enumerable.Empty<LegacyOptionCategoryPoco>());
        }

        /// <summary>
        /// Gets the stream of all LegacyOptionCategory
        /// </summary>
        public Stream GetAllLegacyOptionCategoryAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCondition = GeneratePermissionSqltOptionCategories();
                var orderBy = GettOptionCategoriesOrderBy("");
                // Same two-statement shape as the filtered stream, with the WHERE slots left
                // empty. The count therefore covers the whole table.
                var sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", tOptionCategoriesTableName, tOptionCategoriesDefaulSqlColums, tOptionCategoriesJoin, "", "", permissionCondition, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy, " OPTION (FAST 100)");
                var stream = this.ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                stream.Initialize(sql, CommandType.Text, CommandBehavior.Default, (connection) =>
                {
                    // The query has no placeholders, so the factory returns an empty parameter
                    // array.
                    return new DbParameter[0];
                }, CreateNewtOptionCategoriesPoco, extendedDataAction, extendedDataContext);

                return stream;
            }, default(Stream));
        }
    }
}

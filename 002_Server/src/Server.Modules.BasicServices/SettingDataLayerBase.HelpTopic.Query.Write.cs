/*
 * Reads rows of the [dbo].[SYSt_HelpTopic] table into HelpTopicPoco objects and writes pocos back
 * through an insert-or-update command. Most reads come in pairs: one overload opens and disposes
 * its own connection, and the other runs on a connection the caller passes in. A Stream variant
 * hands SQL text and a parameter factory to an AsyncSerializePocoStream rather than executing the
 * query itself. Template reads get their WHERE clause from GetHelpTopicFilterCondition, which
 * combines the template's filter conditions with the permission SQL. Writes go through
 * CreateInsertOrUpdateCommand, which shapes the SQL to the poco's valid properties, and
 * InsertOrUpdatePreparedHelpTopic, which reuses one prepared command across consecutive pocos of
 * the same shape.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Text;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.SharedFunctions;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Zugriffslogik auf das Datenbankschema der Tabelle Setting
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {
        public DatabaseConditionResult GetHelpTopicFilterCondition(IDatabaseConnection connection, HelpTopicPoco filterTemplate, bool includePermissions = true)
        {
            // A missing template means no filter, and callers treat a null result as no WHERE
            // clause and no parameters.
            if (filterTemplate == null)
            {
                return null;
            }

            // The cast exposes the template's filter list; the column-information lookup maps
            // those conditions onto SYSt_HelpTopic columns, and SetCustomConditionParameter is
            // handed in for custom parameters.
            IFilterConditions filterConditions = filterTemplate;
            DatabaseConditionResult conditionResult = DatabaseConditionCreator.CreateDatabaseCondition(
                filterConditions.FilterConditions,
                GetSYSt_HelpTopicDatabaseTableColumnInformation,
                connection,
                SetCustomConditionParameter);
            // A null result from the creator is returned unchanged, and no permission SQL is added
            // in that case.
            if (conditionResult == null)
            {
                return null;
            }

            // Condition errors are raised as an exception instead of being returned, so the query
            // is never built from a faulty condition.
            if (conditionResult.HasErrors)
            {
                throw conditionResult.Error.CreateFaultException();
            }

            if (includePermissions)
            {
                string permissionSql = GeneratePermissionSqlSYSt_HelpTopic();
                if (!string.IsNullOrEmpty(conditionResult.Condition))
                {
                    // Permission SQL goes in front and is joined with AND only when it is
                    // non-empty. For example, permission "P" and condition "C" give "P AND C",
                    // while an empty permission leaves "C" as it is.
                    conditionResult.Condition = string.Format("{0}{1}{2}", permissionSql, string.IsNullOrEmpty(permissionSql) ? "" : " AND ", conditionResult.Condition);
                }
                else
                {
                    // With no filter condition, the permission SQL alone becomes the condition,
                    // and an empty one becomes null so callers add no WHERE.
                    conditionResult.Condition = string.IsNullOrEmpty(permissionSql) ? null : permissionSql;
                }
            }

            return conditionResult;
        }

        /// <summary>
        /// Opens a connection just for this read and disposes it after the connection overload has
        /// built its list.
        /// </summary>
        public IEnumerable<HelpTopicPoco> GetHelpTopicByTemplate(HelpTopicPoco template)
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetHelpTopicByTemplate(connection, template);
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public IEnumerable<HelpTopicPoco> GetHelpTopicByTemplate(IDatabaseConnection connection, HelpTopicPoco template)
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                DatabaseConditionResult condition = GetHelpTopicFilterCondition(connection, template, true);
                // WHERE is added only for a non-empty condition: condition "X" gives " WHERE X",
                // and a null or empty condition gives "".
                string whereClause = condition == null || string.IsNullOrEmpty(condition.Condition)
                    ? ""
                    : string.Format(" WHERE {0}", condition.Condition);
                // The column list is derived from the template, unlike the fixed default column
                // list that GetAllHelpTopic uses; the join text follows the table name and comes
                // before the WHERE.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}",
                    GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(template), SYSt_HelpTopicTableName, SYSt_HelpTopicJoin, whereClause);

                // The condition's DbParameter collection is passed only when a condition exists;
                // otherwise null is passed.
                using (DbDataReader reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, condition == null ? null : condition.DbParameter))
                {
                    // ToList drains the reader before the using block disposes it.
                    return GetAllByTemplate<HelpTopicPoco>(reader, template, CreateNewSYSt_HelpTopicPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public Stream GetHelpTopicByTemplateAsStream(HelpTopicPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<Stream>(() =>
            {
                // The stream is resolved from the ServiceLocator and only initialised here. The
                // SQL-building lambda receives a connection from the stream, so the filter
                // condition is built on that connection, and the row factory casts the stored
                // template back from object to HelpTopicPoco.
                AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                stream.InitializeByTemplate(
                    connection =>
                    {
                        DatabaseConditionResult condition = GetHelpTopicFilterCondition(connection, template, true);
                        string whereClause = condition == null || string.IsNullOrEmpty(condition.Condition)
                            ? ""
                            : string.Format(" WHERE {0}", condition.Condition);
                        // The batch holds two statements: a COUNT_BIG row count over the same
                        // table, join and WHERE, then the row query. OPTION (FAST 100) is the SQL
                        // Server hint to optimise for returning the first 100 rows quickly.
                        string sql = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}",
                            GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(template), SYSt_HelpTopicTableName, SYSt_HelpTopicJoin, whereClause, " OPTION (FAST 100)");
                        // The SQL and the condition's parameters (null without a condition) are
                        // returned as a pair for the stream to execute.
                        return Tuple.Create(sql, condition == null ? null : condition.DbParameter);
                    },
                    CommandType.Text,
                    CommandBehavior.Default,
                    (reader, pocoTemplate) => CreateNewSYSt_HelpTopicPocoByTemplate(reader, (HelpTopicPoco)pocoTemplate),
                    extendedDataAction,
                    extendedDataContext,
                    template);
                return stream;
            }, null);
        }

        /// <summary>
        /// Opens its own connection for the id read and disposes it after the connection overload
        /// has built its list.
        /// </summary>
        public IEnumerable<HelpTopicPoco> GetAllHelpTopic(Guid sYSt_HelpTopic_Id)
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllHelpTopic(connection, sYSt_HelpTopic_Id);
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public IEnumerable<HelpTopicPoco> GetAllHelpTopic(IDatabaseConnection connection, Guid sYSt_HelpTopic_Id)
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                // The permission SQL is placed directly after the id condition and before ORDER
                // BY; no connector is added here.
                string permissionSql = GeneratePermissionSqlSYSt_HelpTopic();
                string orderBy = GetSYSt_HelpTopicOrderBy("");
                // The format traces to: SELECT columns FROM table join WHERE [SYSt_HelpTopic_Id] =
                // @SYSt_HelpTopic_Id, then the permission SQL, then " ORDER BY " and the order
                // text only when GetSYSt_HelpTopicOrderBy returned something.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                    SYSt_HelpTopicDefaulSqlColums, SYSt_HelpTopicTableName, SYSt_HelpTopicJoin,
                    " WHERE ", "[dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = @SYSt_HelpTopic_Id",
                    permissionSql, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy);

                // 16 is the byte size of a Guid, and the value is supplied as a lambda over
                // sYSt_HelpTopic_Id.
                using (DbDataReader reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                    connection.CreateParameter("@SYSt_HelpTopic_Id", () => sYSt_HelpTopic_Id, DbType.Guid, 16, 0, 0)))
                {
                    // Each row passes through IsSYSt_HelpTopic and CreateNewSYSt_HelpTopicPoco,
                    // and ToList drains the reader before it is disposed.
                    return GetAll<HelpTopicPoco>(reader, IsSYSt_HelpTopic, CreateNewSYSt_HelpTopicPoco).ToList();
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public Stream GetAllHelpTopicAsStream(Guid sYSt_HelpTopic_Id, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<Stream>(() =>
            {
                string permissionSql = GeneratePermissionSqlSYSt_HelpTopic();
                string orderBy = GetSYSt_HelpTopicOrderBy("");
                // Format indices are shared between the two statements. The count takes the table
                // {0}, WHERE {3}, id condition {4} and permission {5} without the join {2}, and
                // the row query adds the join, ORDER BY and the FAST 100 hint.
                string sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                    SYSt_HelpTopicTableName, SYSt_HelpTopicDefaulSqlColums, SYSt_HelpTopicJoin,
                    " WHERE ", "[dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = @SYSt_HelpTopic_Id",
                    permissionSql, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy, " OPTION (FAST 100)");

                AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // Parameters come from a factory because they must be created on whichever
                // connection the stream supplies, not on one opened here.
                stream.Initialize(sql, CommandType.Text, CommandBehavior.Default,
                    connection => new DbParameter[]
                    {
                        connection.CreateParameter("@SYSt_HelpTopic_Id", () => sYSt_HelpTopic_Id, DbType.Guid, 16, 0, 0)
                    },
                    CreateNewSYSt_HelpTopicPoco, extendedDataAction, extendedDataContext);
                return stream;
            }, null);
        }

        public IEnumerable<HelpTopicPoco> GetAllHelpTopic()
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllHelpTopic(connection);
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public IEnumerable<HelpTopicPoco> GetAllHelpTopic(IDatabaseConnection connection)
        {
            return ExceptionManager.Process<IEnumerable<HelpTopicPoco>>(() =>
            {
                string permissionSql = GeneratePermissionSqlSYSt_HelpTopic();
                string orderBy = GetSYSt_HelpTopicOrderBy("");
                // Passing "" in the WHERE and id-condition slots keeps the same format shape as
                // the id read, so the query covers the whole table apart from what the permission
                // SQL adds.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                    SYSt_HelpTopicDefaulSqlColums, SYSt_HelpTopicTableName, SYSt_HelpTopicJoin,
                    "", "", permissionSql, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy);

                using (DbDataReader reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default))
                {
                    return GetAll<HelpTopicPoco>(reader, IsSYSt_HelpTopic, CreateNewSYSt_HelpTopicPoco).ToList();
                }
            }, Enumerable.Empty<HelpTopicPoco>());
        }

        public Stream GetAllHelpTopicAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<Stream>(() =>
            {
                string permissionSql = GeneratePermissionSqlSYSt_HelpTopic();
                string orderBy = GetSYSt_HelpTopicOrderBy("");
                // The batch is the same two-statement count-and-rows pair as the id stream, with
                // the WHERE and id slots left empty.
                string sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                    SYSt_HelpTopicTableName, SYSt_HelpTopicDefaulSqlColums, SYSt_HelpTopicJoin,
                    "", "", permissionSql, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ", orderBy, " OPTION (FAST 100)");

                AsyncSerializePocoStream stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                stream.Initialize(sql, CommandType.Text, CommandBehavior.Default,
                    connection => new DbParameter[0],
                    CreateNewSYSt_HelpTopicPoco, extendedDataAction, extendedDataContext);
                return stream;
            }, null);
        }

        /// <summary>
        /// Builds comma-separated lists: the first included fragment is written bare and each later
        /// one gets ", " in front. Excluded fragments change neither the text nor the flag, so
        /// flags true, false, true over "a", "b", "c" give "a, c".
        /// </summary>
        private static void AppendHelpTopicFragment(StringBuilder sql, ref bool separatorNeeded, bool include, string fragment)
        {
            if (!include)
            {
                return;
            }

            sql.Append(separatorNeeded ? ", " : "");
            sql.Append(fragment);
            separatorNeeded = true;
        }

        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, HelpTopicPoco poco)
        {
            // Output list for the UPDATE/INSERT branch, where each statement can report only from
            // the Inserted pseudo-table.
            const string insertedColumns =
                "Inserted.[SYSt_HelpTopic_Id] AS [SYSt_HelpTopic_Id]" +
                ",Inserted.[HelpUri] AS [HelpUri]" +
                ",Inserted.[HelpTopicName] AS [HelpTopicName]" +
                ",Inserted.[RowVersion] AS [RowVersion]";

            bool hasId = poco.GetIsValidFast("SYSt_HelpTopic_Id");
            bool hasHelpUri = poco.GetIsValidFast("HelpUri");
            bool hasHelpTopicName = poco.GetIsValidFast("HelpTopicName");

            StringBuilder sql = new StringBuilder();
            bool separatorNeeded = false;

            // The table-variable column types match the parameter sizes created below:
            // nvarchar(2000), nvarchar(255) and binary(8).
            sql.Append("DECLARE @tmpTab table(");
            sql.Append("[SYSt_HelpTopic_Id] uniqueidentifier");
            sql.Append(",[HelpUri] nvarchar(2000)");
            sql.Append(",[HelpTopicName] nvarchar(255)");
            sql.Append(",[RowVersion] binary(8)");
            sql.Append("); ");

            // A database with major version 10 or higher gets a single MERGE; lower versions get
            // an UPDATE followed by a conditional INSERT.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                sql.Append("MERGE [dbo].[SYSt_HelpTopic] ");
                sql.Append("USING (SELECT ");
                // The source row holds only the valid properties. @RowVersion is always included
                // because the match condition compares it.
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasId, "@SYSt_HelpTopic_Id AS [SYSt_HelpTopic_Id]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "@HelpUri AS [HelpUri]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "@HelpTopicName AS [HelpTopicName]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, true, "@RowVersion AS [RowVersion]");
                sql.Append(") [source] ");
                sql.Append(" ON [dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = [source].[SYSt_HelpTopic_Id]");
                // This is an optimistic-concurrency check: an existing row is updated only if its
                // stored RowVersion is not newer than the poco's. Otherwise MERGE takes no action,
                // OUTPUT writes nothing, and the batch returns no row.
                sql.Append(" WHEN MATCHED AND [dbo].[SYSt_HelpTopic].[RowVersion] <= source.[RowVersion]");
                sql.Append(" THEN UPDATE SET ");

                // The flag is reset before each list so that its first entry gets no leading
                // comma.
                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "[HelpUri] = source.[HelpUri]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "[HelpTopicName] = source.[HelpTopicName]");
                sql.Append(" WHEN NOT MATCHED THEN INSERT(");

                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasId, "[SYSt_HelpTopic_Id]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "[HelpUri]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "[HelpTopicName]");
                sql.Append(") VALUES (");

                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasId, "@SYSt_HelpTopic_Id");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "@HelpUri");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "@HelpTopicName");
                sql.Append(") OUTPUT ");
                // COALESCE takes the Inserted values and falls back to Deleted, so the row is
                // reported with a single set of columns whichever MERGE action ran.
                sql.Append("COALESCE(Inserted.[SYSt_HelpTopic_Id], Deleted.[SYSt_HelpTopic_Id]) AS [SYSt_HelpTopic_Id]");
                sql.Append(",COALESCE(Inserted.[HelpUri], Deleted.[HelpUri]) AS [HelpUri]");
                sql.Append(",COALESCE(Inserted.[HelpTopicName], Deleted.[HelpTopicName]) AS [HelpTopicName]");
                sql.Append(",COALESCE(Inserted.[RowVersion], Deleted.[RowVersion]) AS [RowVersion]");
                sql.Append(" INTO @tmpTab; ");
                sql.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // Without MERGE, the guarded UPDATE runs first and captures the updated row in
                // @tmpTab.
                sql.Append(" UPDATE [dbo].[SYSt_HelpTopic] SET ");
                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "[dbo].[SYSt_HelpTopic].[HelpUri] = @HelpUri");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "[dbo].[SYSt_HelpTopic].[HelpTopicName] = @HelpTopicName");
                sql.Append(" OUTPUT ");
                sql.Append(insertedColumns);
                sql.Append(" INTO @tmpTab ");
                sql.Append(" WHERE [dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = @SYSt_HelpTopic_Id");
                sql.Append(" AND [dbo].[SYSt_HelpTopic].[RowVersion] <= @RowVersion");
                sql.Append("; ");
                // The INSERT runs only when the UPDATE wrote nothing and no row with this id
                // exists. A row skipped for having a newer RowVersion is therefore not inserted
                // again, and the batch returns an empty result.
                sql.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                sql.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[SYSt_HelpTopic] ");
                sql.Append(" WHERE [dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id] = @SYSt_HelpTopic_Id");
                sql.Append(")");
                sql.Append("INSERT INTO [dbo].[SYSt_HelpTopic](");

                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasId, "[dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "[dbo].[SYSt_HelpTopic].[HelpUri]");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "[dbo].[SYSt_HelpTopic].[HelpTopicName]");
                sql.Append(") OUTPUT ");
                sql.Append(insertedColumns);
                sql.Append(" INTO @tmpTab ");
                sql.Append("VALUES (");

                separatorNeeded = false;
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasId, "@SYSt_HelpTopic_Id");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpUri, "@HelpUri");
                AppendHelpTopicFragment(sql, ref separatorNeeded, hasHelpTopicName, "@HelpTopicName");
                sql.Append("); ");
                sql.Append("SELECT * FROM @tmpTab;");
            }

            // Parameters follow the same flags as the SQL text, so each placeholder used has a
            // matching parameter. @RowVersion is added unconditionally, as both branches reference
            // it.
            List<DbParameter> parameters = new List<DbParameter>();
            if (hasId)
            {
                // Parameters are created without values; InsertOrUpdatePreparedHelpTopic assigns
                // the values for each poco.
                parameters.Add(connection.CreateParameter("@SYSt_HelpTopic_Id", DbType.Guid, 16, 0, 0));
            }
            if (hasHelpUri)
            {
                parameters.Add(connection.CreateParameter("@HelpUri", DbType.String, 2000, 0, 0));
            }
            if (hasHelpTopicName)
            {
                parameters.Add(connection.CreateParameter("@HelpTopicName", DbType.String, 255, 0, 0));
            }
            parameters.Add(connection.CreateParameter("@RowVersion", DbType.Binary, 8, 0, 0));

            return connection.CreateCommand(sql.ToString(), CommandType.Text, parameters.ToArray());
        }

        public HelpTopicPoco InsertOrUpdateHelpTopic(HelpTopicPoco poco)
        {
            // Writes a one-element sequence built by AsEnumerable. FirstOrDefault yields null when
            // the batch returned no row, for example when the stored RowVersion was newer.
            return InsertOrUpdatePreparedHelpTopic(poco.AsEnumerable()).FirstOrDefault();
        }

        public HelpTopicPoco InsertOrUpdateHelpTopic(IDatabaseConnection connection, HelpTopicPoco poco)
        {
            // On the caller's connection the sequence is lazy, so FirstOrDefault is what runs the
            // write. Ending after the first result disposes the iterator, and with it the command.
            return InsertOrUpdatePreparedHelpTopic(connection, poco.AsEnumerable()).FirstOrDefault();
        }

        public IEnumerable<HelpTopicPoco> InsertOrUpdatePreparedHelpTopic(IEnumerable<HelpTopicPoco> pocos)
        {
            using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
            {
                // ToList runs the whole lazy write while the connection is still open.
                return InsertOrUpdatePreparedHelpTopic(connection, pocos).ToList();
            }
        }

        /// <summary>
        /// Nothing executes until the result is enumerated. The finally block disposes the last
        /// command when enumeration ends or the enumerator is disposed early.
        /// </summary>
        public IEnumerable<HelpTopicPoco> InsertOrUpdatePreparedHelpTopic(IDatabaseConnection connection, IEnumerable<HelpTopicPoco> pocos)
        {
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                foreach (HelpTopicPoco poco in pocos)
                {
                    // A command is rebuilt and prepared only for the first poco or when
                    // HasSameValidProperties reports a difference from the poco it was built for.
                    // For example, pocos valid in {Id, HelpUri}, {Id, HelpUri} and {Id,
                    // HelpTopicName} lead to build, reuse, rebuild.
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        // The previous command is disposed before it is replaced, so only one
                        // command is held at a time.
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }

                    if (poco.GetIsValidFast("SYSt_HelpTopic_Id"))
                    {
                        // An empty Guid is replaced with a new one. The caller's poco still holds
                        // Guid.Empty, so the generated id appears only in the returned poco.
                        preparedCommand["@SYSt_HelpTopic_Id"] = poco.SYSt_HelpTopic_Id == Guid.Empty ? Guid.NewGuid() : poco.SYSt_HelpTopic_Id;
                    }
                    if (poco.GetIsValidFast("HelpUri"))
                    {
                        preparedCommand["@HelpUri"] = poco.HelpUri;
                    }
                    if (poco.GetIsValidFast("HelpTopicName"))
                    {
                        preparedCommand["@HelpTopicName"] = poco.HelpTopicName;
                    }
                    if (poco.GetIsValidFast("RowVersion"))
                    {
                        preparedCommand["@RowVersion"] = poco.RowVersion;
                    }

                    using (DbDataReader dbDataReader = connection.ExecuteReader(preparedCommand))
                    {
                        // ToList drains each reader before results are yielded and before the
                        // reader is disposed.
                        foreach (HelpTopicPoco result in GetAll<HelpTopicPoco>(dbDataReader, IsSYSt_HelpTopic, CreateNewSYSt_HelpTopicPoco).ToList())
                        {
                            yield return result;
                        }
                    }
                }
            }
            finally
            {
                if (preparedCommand != null)
                {
                    preparedCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a connection for the delete and disposes it once the connection overload returns.
        /// </summary>
        public void DeletePreparedHelpTopic(IEnumerable<HelpTopicPoco> pocos)
        {
            using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
            {
                DeletePreparedHelpTopic(connection, pocos);
            }
        }
    }
}

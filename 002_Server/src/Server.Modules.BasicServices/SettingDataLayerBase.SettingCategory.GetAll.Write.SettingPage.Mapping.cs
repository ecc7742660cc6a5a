/*
 * Reads, writes and deletes rows of the [dbo].[SYSt_SettingCategory] table, and maps rows of the
 * SettingPage shape from a reader. Each read builds a SELECT from the class's column list, join
 * text, permission SQL and ordering hook, then either turns the rows into a list through GetAll or
 * hands the SQL to an AsyncSerializePocoStream, which is returned as a Stream. Writes use a
 * generated insert-or-update batch whose columns follow the poco's valid properties. That command
 * is prepared once and reused while consecutive pocos have the same valid properties. Deletes
 * reuse one prepared command and swap only the id.
 */
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        /// <summary>
        /// Returns the category rows whose id equals the argument, run on a connection the caller
        /// owns. The work runs inside ExceptionManager.Process, with an empty sequence as its
        /// second argument.
        /// </summary>
        public IEnumerable<SettingCategoryPoco> GetAllSettingCategory(IDatabaseConnection connection, Guid sYSt_SettingCategory_Id)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionSql = GeneratePermissionSqlSYSt_SettingCategory();
                var orderBy = GetSYSt_SettingCategoryOrderBy("");
                // The permission SQL is appended verbatim right after the id condition. " ORDER BY
                // " is added only when the ordering hook returns text, so a hook that returns ""
                // yields a query with no ORDER BY clause.
                var sql = $"SELECT {SYSt_SettingCategoryDefaulSqlColums} FROM {SYSt_SettingCategoryTableName}{SYSt_SettingCategoryJoin} WHERE {"[dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id"}{permissionSql}{(string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy}";
                // The parameter is given a lambda rather than a value, so the id is read through
                // it when the command uses it. ToList reads every row while the reader is still
                // open, because the using block disposes the reader as the method returns.
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                        connection.CreateParameter("@SYSt_SettingCategory_Id", () => sYSt_SettingCategory_Id, DbType.Guid, 16, 0, 0)))
                    return GetAll<SettingCategoryPoco>(dbDataReader, IsSYSt_SettingCategory, CreateNewSYSt_SettingCategoryPoco).ToList();
            }, Enumerable.Empty<SettingCategoryPoco>());
        }

        /// <summary>
        /// Builds a two-statement batch and returns a Stream that serializes the result, instead of
        /// a list. No connection is passed in. Initialize receives a function that creates the
        /// parameter for whatever connection the stream operation uses later.
        /// </summary>
        public Stream GetAllSettingCategoryAsStream(Guid sYSt_SettingCategory_Id, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionSql = GeneratePermissionSqlSYSt_SettingCategory();
                var orderBy = GetSYSt_SettingCategoryOrderBy("");
                // The first statement counts the matching rows and leaves out
                // SYSt_SettingCategoryJoin; the second selects them with the join. OPTION (FAST
                // 100) is a SQL Server hint that optimizes the plan for returning the first 100
                // rows quickly.
                var sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingCategoryTableName} WHERE {"[dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id"}{permissionSql}; SELECT {SYSt_SettingCategoryDefaulSqlColums} FROM {SYSt_SettingCategoryTableName}{SYSt_SettingCategoryJoin} WHERE {"[dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id"}{permissionSql}{(string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy}{" OPTION (FAST 100)"}";

                // The stream operation is resolved from the ServiceLocator, and the method returns
                // it only after Initialize has given it the SQL, the parameter factory and the row
                // mapper.
                var serializeAsyncOperation = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                serializeAsyncOperation.Initialize(sql, CommandType.Text, CommandBehavior.Default, connection => new[] { connection.CreateParameter("@SYSt_SettingCategory_Id", () => sYSt_SettingCategory_Id, DbType.Guid, 16, 0, 0) }, CreateNewSYSt_SettingCategoryPoco, extendedDataAction, extendedDataContext);
                return serializeAsyncOperation;
            }, null);
        }


        /// <summary>
        /// Opens its own connection and disposes it once the overload below has returned its fully
        /// built list.
        /// </summary>
        public IEnumerable<SettingCategoryPoco> GetAllSettingCategory()
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                    return GetAllSettingCategory(connection);
            }, Enumerable.Empty<SettingCategoryPoco>());
        }

        public IEnumerable<SettingCategoryPoco> GetAllSettingCategory(IDatabaseConnection connection)
        {
            return ExceptionManager.Process(() =>
            {
                // This is the same pipeline as the id-filtered overload but with no WHERE
                // condition. The empty placeholders stand where that overload puts its filter, so
                // the permission SQL follows the join text directly.
                var permissionSql = GeneratePermissionSqlSYSt_SettingCategory();
                var orderBy = GetSYSt_SettingCategoryOrderBy("");
                var sql = $"SELECT {SYSt_SettingCategoryDefaulSqlColums} FROM {SYSt_SettingCategoryTableName}{SYSt_SettingCategoryJoin}{""}{""}{permissionSql}{(string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy}";
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default))
                    return GetAll<SettingCategoryPoco>(dbDataReader, IsSYSt_SettingCategory, CreateNewSYSt_SettingCategoryPoco).ToList();
            }, Enumerable.Empty<SettingCategoryPoco>());
        }

        /// <summary>
        /// This is the unfiltered stream variant. Neither statement has a parameter, so the factory
        /// returns an empty array for any connection.
        /// </summary>
        public Stream GetAllSettingCategoryAsStream(Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionSql = GeneratePermissionSqlSYSt_SettingCategory();
                var orderBy = GetSYSt_SettingCategoryOrderBy("");
                var sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingCategoryTableName}{""}{""}{permissionSql}; SELECT {SYSt_SettingCategoryDefaulSqlColums} FROM {SYSt_SettingCategoryTableName}{SYSt_SettingCategoryJoin}{""}{""}{permissionSql}{(string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy}{" OPTION (FAST 100)"}";

                var serializeAsyncOperation = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                serializeAsyncOperation.Initialize(sql, CommandType.Text, CommandBehavior.Default, connection => new DbParameter[] { }, CreateNewSYSt_SettingCategoryPoco, extendedDataAction, extendedDataContext);
                return serializeAsyncOperation;
            }, null);
        }




        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, SettingCategoryPoco poco)
        {
            var sqlSb = new System.Text.StringBuilder();
            // dirtyFlag tells whether a comma is needed before the next item. It is reset to false
            // before each column or value list begins.
            bool dirtyFlag = false;
            sqlSb.Append("DECLARE @tmpTab table(");
            sqlSb.Append("[SYSt_SettingCategory_Id] uniqueidentifier");
            sqlSb.Append(",[DisplayNameKey] varchar(255)");
            sqlSb.Append(",[DisplayNameBaseKey] varchar(255)");
            sqlSb.Append(",[SortId] int");
            sqlSb.Append(",[RowVersion] binary(8)");
            sqlSb.Append(",[SYSt_SettingPage_Id] uniqueidentifier");
            sqlSb.Append("); ");
            // A major version of 10 or above takes the MERGE path. Older servers get an UPDATE
            // followed by a conditional INSERT that gives the same result.
            if (connection.GetDatabaseVersion().Major >= 10) // >= MS SQL 2008
            {
                sqlSb.Append("MERGE [dbo].[SYSt_SettingCategory] ");
                sqlSb.Append("USING (SELECT ");
                if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingCategory_Id AS [SYSt_SettingCategory_Id]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameKey AS [DisplayNameKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameBaseKey AS [DisplayNameBaseKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SortId AS [SortId]"); dirtyFlag = true; }
                // @RowVersion is always part of the source row, whether or not the poco's
                // RowVersion is valid, because the match condition below compares against it.
                sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@RowVersion AS [RowVersion]"); dirtyFlag = true;
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingPage_Id AS [SYSt_SettingPage_Id]"); dirtyFlag = true; }
                sqlSb.Append(") [source] ");
                sqlSb.Append(" ON [dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = [source].[SYSt_SettingCategory_Id]");
                // Optimistic concurrency: a matched row is updated only when its stored RowVersion
                // is not greater than the supplied one. If the stored value is greater, the MERGE
                // neither updates nor inserts, OUTPUT writes nothing, and the caller gets no row
                // back for that poco.
                sqlSb.Append(" WHEN MATCHED AND [dbo].[SYSt_SettingCategory].[RowVersion] <= source.[RowVersion]");
                // RowVersion is never in the SET list or the INSERT list; only its stored value
                // comes back through OUTPUT.
                sqlSb.Append(" THEN UPDATE SET ");
                dirtyFlag = false;
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[DisplayNameKey] = source.[DisplayNameKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[DisplayNameBaseKey] = source.[DisplayNameBaseKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[SortId] = source.[SortId]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[SYSt_SettingPage_Id] = source.[SYSt_SettingPage_Id]"); dirtyFlag = true; }
                sqlSb.Append(" WHEN NOT MATCHED THEN INSERT(");
                dirtyFlag = false;
                // The insert list is rebuilt from the same validity checks as the VALUES list
                // below, so each column lines up with its parameter in the same order.
                if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[SYSt_SettingCategory_Id]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[DisplayNameKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[DisplayNameBaseKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[SortId]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[SYSt_SettingPage_Id]"); dirtyFlag = true; }
                sqlSb.Append(") VALUES (");
                dirtyFlag = false;
                if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingCategory_Id"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameBaseKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SortId"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingPage_Id"); dirtyFlag = true; }
                sqlSb.Append(") OUTPUT ");
                // After an insert only Inserted has values; after an update Inserted holds the new
                // values. So COALESCE returns the row as it now stands in either case.
                sqlSb.Append("COALESCE(Inserted.[SYSt_SettingCategory_Id], Deleted.[SYSt_SettingCategory_Id]) AS [SYSt_SettingCategory_Id]");
                sqlSb.Append(",COALESCE(Inserted.[DisplayNameKey], Deleted.[DisplayNameKey]) AS [DisplayNameKey]");
                sqlSb.Append(",COALESCE(Inserted.[DisplayNameBaseKey], Deleted.[DisplayNameBaseKey]) AS [DisplayNameBaseKey]");
                sqlSb.Append(",COALESCE(Inserted.[SortId], Deleted.[SortId]) AS [SortId]");
                sqlSb.Append(",COALESCE(Inserted.[RowVersion], Deleted.[RowVersion]) AS [RowVersion]");
                sqlSb.Append(",COALESCE(Inserted.[SYSt_SettingPage_Id], Deleted.[SYSt_SettingPage_Id]) AS [SYSt_SettingPage_Id]");
                sqlSb.Append(" INTO @tmpTab; ");
                sqlSb.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // The pre-MERGE path first tries an UPDATE, limited by the same id and RowVersion
                // rule as the MERGE match.
                sqlSb.Append(" UPDATE [dbo].[SYSt_SettingCategory] SET ");
                dirtyFlag = false;
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[DisplayNameKey] = @DisplayNameKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[DisplayNameBaseKey] = @DisplayNameBaseKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[SortId] = @SortId"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[SYSt_SettingPage_Id] = @SYSt_SettingPage_Id"); dirtyFlag = true; }
                sqlSb.Append(" OUTPUT ");
                sqlSb.Append("Inserted.[SYSt_SettingCategory_Id] AS [SYSt_SettingCategory_Id]");
                sqlSb.Append(",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
                sqlSb.Append(",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
                sqlSb.Append(",Inserted.[SortId] AS [SortId]");
                sqlSb.Append(",Inserted.[RowVersion] AS [RowVersion]");
                sqlSb.Append(",Inserted.[SYSt_SettingPage_Id] AS [SYSt_SettingPage_Id]");
                sqlSb.Append(" INTO @tmpTab ");
                sqlSb.Append(" WHERE [dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id");
                sqlSb.Append(" AND [dbo].[SYSt_SettingCategory].[RowVersion] <= @RowVersion");
                sqlSb.Append("; ");
                // The INSERT runs only when the UPDATE produced no row and no row with this id
                // exists. A row whose stored RowVersion is newer is therefore left as it is, and
                // @tmpTab stays empty, as on the MERGE path.
                sqlSb.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                sqlSb.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[SYSt_SettingCategory] ");
                sqlSb.Append(" WHERE [dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id");
                sqlSb.Append(")");
                sqlSb.Append("INSERT INTO [dbo].[SYSt_SettingCategory](");
                dirtyFlag = false;
                if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[DisplayNameKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[DisplayNameBaseKey]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[SortId]"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("[dbo].[SYSt_SettingCategory].[SYSt_SettingPage_Id]"); dirtyFlag = true; }
                sqlSb.Append(") OUTPUT ");
                sqlSb.Append("Inserted.[SYSt_SettingCategory_Id] AS [SYSt_SettingCategory_Id]");
                sqlSb.Append(",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
                sqlSb.Append(",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
                sqlSb.Append(",Inserted.[SortId] AS [SortId]");
                sqlSb.Append(",Inserted.[RowVersion] AS [RowVersion]");
                sqlSb.Append(",Inserted.[SYSt_SettingPage_Id] AS [SYSt_SettingPage_Id]");
                sqlSb.Append(" INTO @tmpTab ");
                sqlSb.Append("VALUES (");
                dirtyFlag = false;
                if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingCategory_Id"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("DisplayNameBaseKey")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@DisplayNameBaseKey"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SortId")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SortId"); dirtyFlag = true; }
                if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { sqlSb.Append(dirtyFlag ? ", " : ""); sqlSb.Append("@SYSt_SettingPage_Id"); dirtyFlag = true; }
                sqlSb.Append("); ");
                sqlSb.Append("SELECT * FROM @tmpTab;");
            }
            // Parameters are added under the same validity checks as the SQL, so every @name the
            // text uses has a matching parameter. Values are not set here; the caller assigns them
            // for each poco after preparing the command.
            var parameters = new List<DbParameter>();
            if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { parameters.Add(connection.CreateParameter("@SYSt_SettingCategory_Id", DbType.Guid, 16, 0, 0)); }
            if (poco.GetIsValidFast("DisplayNameKey")) { parameters.Add(connection.CreateParameter("@DisplayNameKey", DbType.String, 255, 0, 0)); }
            if (poco.GetIsValidFast("DisplayNameBaseKey")) { parameters.Add(connection.CreateParameter("@DisplayNameBaseKey", DbType.String, 255, 0, 0)); }
            if (poco.GetIsValidFast("SortId")) { parameters.Add(connection.CreateParameter("@SortId", DbType.Int32, 4, 10, 0)); }
            // @RowVersion is added unconditionally because both SQL variants reference it. Its
            // value is assigned later only when the poco's RowVersion is valid.
            parameters.Add(connection.CreateParameter("@RowVersion", DbType.Binary, 8, 0, 0));
            if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { parameters.Add(connection.CreateParameter("@SYSt_SettingPage_Id", DbType.Guid, 16, 0, 0)); }

            return connection.CreateCommand(sqlSb.ToString(), CommandType.Text, parameters.ToArray());
        }

        /// <summary>
        /// Inserts, or updates if the row already exists, the specified <see cref="SettingCategoryPoco"/> into the database, 
        /// and returns the resulting <see cref="SettingCategoryPoco"/>
        /// </summary>
        public SettingCategoryPoco InsertOrUpdateSettingCategory(SettingCategoryPoco poco)
        {
            // Writes one poco on a new connection. FirstOrDefault returns null when the write
            // produced no output row, for example when the stored RowVersion was newer.
            return InsertOrUpdatePreparedSettingCategory(poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Inserts, or updates if the row already exists, the specified <see cref="SettingCategoryPoco"/> into the database, 
        /// and returns the resulting <see cref="SettingCategoryPoco"/>
        /// </summary>
        public SettingCategoryPoco InsertOrUpdateSettingCategory(IDatabaseConnection connection, SettingCategoryPoco poco)
        {
            // Same as above on the caller's connection; it yields null under the same RowVersion
            // condition.
            return InsertOrUpdatePreparedSettingCategory(connection, poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Inserts, or updates if the row already exists, the list of specified <see cref="SettingCategoryPoco"/> into the database
        /// </summary>
        public IEnumerable<SettingCategoryPoco> InsertOrUpdatePreparedSettingCategory(IEnumerable<SettingCategoryPoco> pocos)
        {
            // The overload it calls is a lazy iterator, so ToList forces every write to run while
            // this connection is still open, before the using block disposes it.
            using (var connection = DatabaseConnectionsManager.CreateConnection())
                return InsertOrUpdatePreparedSettingCategory(connection, pocos).ToList();
        }

        /// <summary>
        /// Inserts, or updates if the row already exists, the list of specified <see cref="SettingCategoryPoco"/> into the database
        /// </summary>
        public IEnumerable<SettingCategoryPoco> InsertOrUpdatePreparedSettingCategory(IDatabaseConnection connection, IEnumerable<SettingCategoryPoco> pocos)
        {
            // This is an iterator: nothing runs until the caller enumerates it, and each poco is
            // written only as enumeration reaches it. The finally block disposes the last prepared
            // command when enumeration finishes or the enumerator is disposed.
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                foreach (var poco in pocos)
                {
                    // The command is rebuilt only when this poco's set of valid properties differs
                    // from the one the current command was built for, because the SQL text and
                    // parameters depend on that set. Example: for pocos A and B with all
                    // properties valid, then C without SortId, commands are built for A and C, and
                    // B reuses A's.
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }
                    // An empty Guid is replaced by a fresh one, so a poco without an id is
                    // inserted as a new row. The poco itself keeps Guid.Empty; the generated id
                    // appears only in the returned row.
                    if (poco.GetIsValidFast("SYSt_SettingCategory_Id")) { preparedCommand["@SYSt_SettingCategory_Id"] = poco.SYSt_SettingCategory_Id == System.Guid.Empty ? System.Guid.NewGuid() : poco.SYSt_SettingCategory_Id; }
                    if (poco.GetIsValidFast("DisplayNameKey")) { preparedCommand["@DisplayNameKey"] = poco.DisplayNameKey; }
                    if (poco.GetIsValidFast("DisplayNameBaseKey")) { preparedCommand["@DisplayNameBaseKey"] = poco.DisplayNameBaseKey; }
                    if (poco.GetIsValidFast("SortId")) { preparedCommand["@SortId"] = poco.SortId; }
                    if (poco.GetIsValidFast("RowVersion")) { preparedCommand["@RowVersion"] = poco.RowVersion; }
                    if (poco.GetIsValidFast("SYSt_SettingPage_Id")) { preparedCommand["@SYSt_SettingPage_Id"] = poco.SYSt_SettingPage_Id; }

                    // Yields the rows the batch's final SELECT returns for this poco: normally
                    // one, or none when the RowVersion check blocked the write.
                    using (var dbDataReader = connection.ExecuteReader(preparedCommand))
                        foreach (var p in GetAll<SettingCategoryPoco>(dbDataReader, IsSYSt_SettingCategory, CreateNewSYSt_SettingCategoryPoco).ToList())
                            yield return p;
                }
            }
            finally
            {
                preparedCommand?.Dispose();
            }

        }

        /// <summary>
        /// Opens a connection for the deletes and disposes it when they finish.
        /// </summary>
        public void DeletePreparedSettingCategory(IEnumerable<SettingCategoryPoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
                DeletePreparedSettingCategory(connection, pocos);
        }

        /// <summary>
        /// Deletes by id alone, with no RowVersion check. One prepared command is reused, and only
        /// its id value changes between pocos.
        /// </summary>
        public void DeletePreparedSettingCategory(IDatabaseConnection connection, IEnumerable<SettingCategoryPoco> pocos)
        {
            var sql = "DELETE FROM [dbo].[SYSt_SettingCategory] " +
                           "WHERE [dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id" +
                           "";
            using (var preparedCommand = connection.CreateCommand(sql, CommandType.Text,
                    new[] { connection.CreateParameter("@SYSt_SettingCategory_Id", DbType.Guid, 16, 0, 0) }))
            {
                preparedCommand.Prepare();
                // The lambda passed to AllExecute sets the id and runs the DELETE. An id with no
                // matching row deletes nothing, and no error arises from the shown code.
                pocos.AllExecute(p =>
                {
                    preparedCommand["@SYSt_SettingCategory_Id"] = p.SYSt_SettingCategory_Id;
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }

        /// <summary>
        /// This is an overridable join hook. The default adds no join text, so queries read the
        /// page table alone.
        /// </summary>
        protected virtual string SYSt_SettingPageJoin
        {
            get { return ""; }
        }

        /// <summary>
        /// This is an overridable ordering hook. The default returns its input unchanged, so an
        /// empty argument means no ORDER BY.
        /// </summary>
        protected virtual string GetSYSt_SettingPageOrderBy(string orderBy)
        {
            return orderBy;
        }

        /// <summary>
        /// Maps the reader's current row to a SettingPagePoco by column name. SYSt_HelpTopic_Id is
        /// read as a nullable Guid; every other column is read as non-nullable.
        /// </summary>
        protected SettingPagePoco CreateNewSYSt_SettingPagePoco(DbDataReader dbDataReader)
        {
            return new SettingPagePoco
            {
                SYSt_SettingPage_Id = dbDataReader.GetGuid("SYSt_SettingPage_Id"),
                DisplayNameKey = dbDataReader.GetString("DisplayNameKey"),
                DisplayNameBaseKey = dbDataReader.GetString("DisplayNameBaseKey"),
                SortId = dbDataReader.GetInt32("SortId"),
                RowVersion = dbDataReader.GetBinary("RowVersion"),
                SYSt_HelpTopic_Id = dbDataReader.GetNullableGuid("SYSt_HelpTopic_Id"),
            };
        }
    }
}

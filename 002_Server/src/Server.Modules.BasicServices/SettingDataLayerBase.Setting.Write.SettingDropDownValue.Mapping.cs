/*
 * Builds and runs the SQL that upserts and deletes rows of [dbo].[SYSt_Setting], and maps
 * [SYSt_SettingDropDownValue] reader rows into pocos. CreateInsertOrUpdateCommand writes a
 * statement whose column lists follow the poco's valid properties. It uses MERGE on servers of
 * major version 10 or later and an UPDATE followed by a conditional INSERT otherwise; both apply a
 * row-version check and return the written row through the @tmpTab table variable.
 * InsertOrUpdatePreparedSetting prepares that command once for each run of pocos with the same
 * valid properties, binds each poco's values, executes it on the shared connection and yields the
 * pocos read back. The drop-down part pairs a template-driven column-list builder with a
 * template-driven reader mapper, and adds a column-order check and a watcher factory that use the
 * full mapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using System.Data.Common;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region Insert or udpate an existing SYSt_Setting

        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, SettingPoco poco)
        {
            var sqlBuilder = new StringBuilder();
            // Tracks whether a comma is needed before the next item, and is reset to false at the
            // start of each list so that no list begins with a comma. Example: with only
            // SettingKey and SettingValue valid, the update list becomes "[SettingKey] =
            // source.[SettingKey], [SettingValue] = source.[SettingValue]".
            bool needDelimiterInside = false;

            // @tmpTab receives the OUTPUT row of the write, so the caller reads back the full
            // stored row, including RowVersion, through one final SELECT. Its column order sets
            // the column order of the result set the reader sees.
            sqlBuilder.Append("DECLARE @tmpTab table(");
            sqlBuilder.Append("[SYSt_Setting_Id] uniqueidentifier");
            sqlBuilder.Append(",[SYSt_SettingDefinition_Id] uniqueidentifier");
            sqlBuilder.Append(",[IsDefault] bit");
            sqlBuilder.Append(",[SettingKey] varchar(100)");
            sqlBuilder.Append(",[SettingValue] nvarchar(MAX)");
            sqlBuilder.Append(",[SYSt_Principal_Id] uniqueidentifier");
            sqlBuilder.Append(",[Company_Id] uniqueidentifier");
            sqlBuilder.Append(",[RowVersion] binary(8)");
            sqlBuilder.Append("); ");
            // MERGE is used only when the server reports major version 10 or higher; older servers
            // take the else branch, which reaches the same outcome with separate UPDATE and INSERT
            // statements.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                sqlBuilder.Append("MERGE [dbo].[SYSt_Setting] ");
                sqlBuilder.Append("USING (SELECT ");
                // The source row carries parameters only for valid properties, and the update and
                // insert lists below test the same flags, so they only reference columns that
                // exist in the source.
                if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Setting_Id AS [SYSt_Setting_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_SettingDefinition_Id AS [SYSt_SettingDefinition_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@IsDefault AS [IsDefault]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingKey AS [SettingKey]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingValue AS [SettingValue]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Principal_Id AS [SYSt_Principal_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@Company_Id AS [Company_Id]");
                    needDelimiterInside = true;
                }
                // RowVersion is added to the source row whatever the valid properties are, because
                // the WHEN MATCHED condition below compares against source.[RowVersion]. Its
                // parameter is likewise created unconditionally at the end of this method.
                sqlBuilder.Append(needDelimiterInside ? ", " : "");
                sqlBuilder.Append("@RowVersion AS [RowVersion]");
                needDelimiterInside = true;
                sqlBuilder.Append(") [source] ");
                // Rows are matched by SYSt_Setting_Id alone, so a poco whose id is not yet in the
                // table falls through to the insert branch.
                sqlBuilder.Append(" ON [dbo].[SYSt_Setting].[SYSt_Setting_Id] = [source].[SYSt_Setting_Id]");
                // Optimistic concurrency check: an existing row is overwritten only when its
                // stored RowVersion is not newer than the one sent. Example: stored
                // 0x000000000000000A and sent 0x0000000000000009 means no branch applies, nothing
                // is written, no OUTPUT row is produced and the caller gets no poco back for that
                // input.
                sqlBuilder.Append(" WHEN MATCHED AND [dbo].[SYSt_Setting].[RowVersion] <= source.[RowVersion]");
                sqlBuilder.Append(" THEN UPDATE SET ");
                // The update list starts fresh. SYSt_Setting_Id is left out because it is the
                // match key. RowVersion is never written by this statement; its current value is
                // read back through OUTPUT.
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SYSt_SettingDefinition_Id] = source.[SYSt_SettingDefinition_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[IsDefault] = source.[IsDefault]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SettingKey] = source.[SettingKey]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SettingValue] = source.[SettingValue]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SYSt_Principal_Id] = source.[SYSt_Principal_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[Company_Id] = source.[Company_Id]");
                    needDelimiterInside = true;
                }
                // A row with no matching id is inserted with the valid columns only; any column
                // left out takes whatever the table supplies for it.
                sqlBuilder.Append(" WHEN NOT MATCHED THEN INSERT(");
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SYSt_Setting_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SYSt_SettingDefinition_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[IsDefault]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SettingKey]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SettingValue]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[SYSt_Principal_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[Company_Id]");
                    needDelimiterInside = true;
                }
                // VALUES must list the parameters in the same order as the column list just
                // written. That holds because both loops test the properties in the same sequence.
                sqlBuilder.Append(") VALUES (");
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Setting_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_SettingDefinition_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@IsDefault");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingKey");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingValue");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Principal_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@Company_Id");
                    needDelimiterInside = true;
                }
                sqlBuilder.Append(") OUTPUT ");
                // OUTPUT takes each value from Inserted and falls back to Deleted. It writes one
                // row into @tmpTab for the update or insert that ran, and nothing when the
                // row-version check blocks the update.
                sqlBuilder.Append("COALESCE(Inserted.[SYSt_Setting_Id], Deleted.[SYSt_Setting_Id]) AS [SYSt_Setting_Id]");
                sqlBuilder.Append(",COALESCE(Inserted.[SYSt_SettingDefinition_Id], Deleted.[SYSt_SettingDefinition_Id]) AS [SYSt_SettingDefinition_Id]");
                sqlBuilder.Append(",COALESCE(Inserted.[IsDefault], Deleted.[IsDefault]) AS [IsDefault]");
                sqlBuilder.Append(",COALESCE(Inserted.[SettingKey], Deleted.[SettingKey]) AS [SettingKey]");
                sqlBuilder.Append(",COALESCE(Inserted.[SettingValue], Deleted.[SettingValue]) AS [SettingValue]");
                sqlBuilder.Append(",COALESCE(Inserted.[SYSt_Principal_Id], Deleted.[SYSt_Principal_Id]) AS [SYSt_Principal_Id]");
                sqlBuilder.Append(",COALESCE(Inserted.[Company_Id], Deleted.[Company_Id]) AS [Company_Id]");
                sqlBuilder.Append(",COALESCE(Inserted.[RowVersion], Deleted.[RowVersion]) AS [RowVersion]");
                sqlBuilder.Append(" INTO @tmpTab; ");
                // The final SELECT returns @tmpTab as the command's only result set, which
                // InsertOrUpdatePreparedSetting reads back as pocos.
                sqlBuilder.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // Branch for servers below major version 10. The update is tried first, filtered
                // by id and row version just like the MERGE match condition above.
                sqlBuilder.Append(" UPDATE [dbo].[SYSt_Setting] SET ");
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[IsDefault] = @IsDefault");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SettingKey] = @SettingKey");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SettingValue] = @SettingValue");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SYSt_Principal_Id] = @SYSt_Principal_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[Company_Id] = @Company_Id");
                    needDelimiterInside = true;
                }
                // In an UPDATE the OUTPUT clause comes before WHERE. Inserted holds the row values
                // after the update, including its RowVersion.
                sqlBuilder.Append(" OUTPUT ");
                sqlBuilder.Append("Inserted.[SYSt_Setting_Id] AS [SYSt_Setting_Id]");
                sqlBuilder.Append(",Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
                sqlBuilder.Append(",Inserted.[IsDefault] AS [IsDefault]");
                sqlBuilder.Append(",Inserted.[SettingKey] AS [SettingKey]");
                sqlBuilder.Append(",Inserted.[SettingValue] AS [SettingValue]");
                sqlBuilder.Append(",Inserted.[SYSt_Principal_Id] AS [SYSt_Principal_Id]");
                sqlBuilder.Append(",Inserted.[Company_Id] AS [Company_Id]");
                sqlBuilder.Append(",Inserted.[RowVersion] AS [RowVersion]");
                sqlBuilder.Append(" INTO @tmpTab ");
                // Only the row with this id is updated, and only if its stored RowVersion is not
                // newer than @RowVersion. A stale caller updates zero rows and @tmpTab stays
                // empty.
                sqlBuilder.Append(" WHERE [dbo].[SYSt_Setting].[SYSt_Setting_Id] = @SYSt_Setting_Id");
                sqlBuilder.Append(" AND [dbo].[SYSt_Setting].[RowVersion] <= @RowVersion");
                sqlBuilder.Append("; ");
                // The insert runs only when the update wrote nothing and no row with this id
                // exists at all. Example: the stored row has a newer RowVersion, so the update
                // writes nothing, but the COUNT_BIG over the table gives 1, so no insert happens
                // and the result is empty, just as in the MERGE branch.
                sqlBuilder.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                sqlBuilder.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[SYSt_Setting] ");
                sqlBuilder.Append(" WHERE [dbo].[SYSt_Setting].[SYSt_Setting_Id] = @SYSt_Setting_Id");
                sqlBuilder.Append(")");
                // The insert columns and the VALUES list below follow the same property order, so
                // each parameter lands in its own column.
                sqlBuilder.Append("INSERT INTO [dbo].[SYSt_Setting](");
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SYSt_Setting_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[IsDefault]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SettingKey]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SettingValue]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[SYSt_Principal_Id]");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("[dbo].[SYSt_Setting].[Company_Id]");
                    needDelimiterInside = true;
                }
                // The inserted row goes into the same @tmpTab as an update would, so either path
                // returns its row through the one SELECT at the end.
                sqlBuilder.Append(") OUTPUT ");
                sqlBuilder.Append("Inserted.[SYSt_Setting_Id] AS [SYSt_Setting_Id]");
                sqlBuilder.Append(",Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
                sqlBuilder.Append(",Inserted.[IsDefault] AS [IsDefault]");
                sqlBuilder.Append(",Inserted.[SettingKey] AS [SettingKey]");
                sqlBuilder.Append(",Inserted.[SettingValue] AS [SettingValue]");
                sqlBuilder.Append(",Inserted.[SYSt_Principal_Id] AS [SYSt_Principal_Id]");
                sqlBuilder.Append(",Inserted.[Company_Id] AS [Company_Id]");
                sqlBuilder.Append(",Inserted.[RowVersion] AS [RowVersion]");
                sqlBuilder.Append(" INTO @tmpTab ");
                sqlBuilder.Append("VALUES (");
                needDelimiterInside = false;
                if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Setting_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_SettingDefinition_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@IsDefault");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingKey");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SettingValue");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@SYSt_Principal_Id");
                    needDelimiterInside = true;
                }
                if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                {
                    sqlBuilder.Append(needDelimiterInside ? ", " : "");
                    sqlBuilder.Append("@Company_Id");
                    needDelimiterInside = true;
                }
                sqlBuilder.Append("); ");
                sqlBuilder.Append("SELECT * FROM @tmpTab;");
            }
            // Parameters are created only for the properties whose placeholders were written
            // above, plus @RowVersion. Their values are set later, for each poco, by
            // InsertOrUpdatePreparedSetting.
            List<DbParameter> parameters = new List<DbParameter>();
            if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
            {
                parameters.Add(connection.CreateParameter("@SYSt_Setting_Id", System.Data.DbType.Guid, 16, 0, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
            {
                parameters.Add(connection.CreateParameter("@SYSt_SettingDefinition_Id", System.Data.DbType.Guid, 16, 0, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
            {
                parameters.Add(connection.CreateParameter("@IsDefault", System.Data.DbType.Boolean, 1, 1, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
            {
                // Size 100 matches the varchar(100) SettingKey column declared in @tmpTab.
                parameters.Add(connection.CreateParameter("@SettingKey", System.Data.DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
            {
                // Size -1 is the ADO.NET way of declaring a MAX-length string, matching
                // nvarchar(MAX).
                parameters.Add(connection.CreateParameter("@SettingValue", System.Data.DbType.String, -1, 0, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
            {
                parameters.Add(connection.CreateParameter("@SYSt_Principal_Id", System.Data.DbType.Guid, 16, 0, 0));
            }
            if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
            {
                parameters.Add(connection.CreateParameter("@Company_Id", System.Data.DbType.Guid, 16, 0, 0));
            }
            // @RowVersion is always created because both SQL branches reference it in their
            // row-version check, whatever the poco's valid properties are.
            parameters.Add(connection.CreateParameter("@RowVersion", System.Data.DbType.Binary, 8, 0, 0));
            // The command is returned unprepared and without values; the caller prepares it, binds
            // each poco and disposes it.
            return connection.CreateCommand(sqlBuilder.ToString(), System.Data.CommandType.Text, parameters.ToArray());
        }

        /// <summary>
        /// Single-poco convenience that opens its own connection through the list-returning
        /// overload. It returns null when no row comes back, for example when the stored RowVersion
        /// is newer than the poco's.
        /// </summary>
        public SettingPoco InsertOrUpdateSetting(SettingPoco poco)
        {
            return InsertOrUpdatePreparedSetting(poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Same as above, on a caller-supplied connection. FirstOrDefault stops after the first
        /// yielded row, which disposes the iterator and with it the prepared command.
        /// </summary>
        public SettingPoco InsertOrUpdateSetting(IDatabaseConnection connection, SettingPoco poco)
        {
            return InsertOrUpdatePreparedSetting(connection, poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Opens one connection for the whole batch and disposes it once every poco has been
        /// written.
        /// </summary>
        public IEnumerable<SettingPoco> InsertOrUpdatePreparedSetting(IEnumerable<SettingPoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                // ToList is required here. The overload below is a lazy iterator, so without it
                // enumeration would only start after the using block had disposed the connection.
                return InsertOrUpdatePreparedSetting(connection, pocos).ToList();
            }
        }
        /// <summary>
        /// Inserts or updates the setting
        /// </summary>
        public IEnumerable<SettingPoco> InsertOrUpdatePreparedSetting(IDatabaseConnection connection, IEnumerable<SettingPoco> pocos)
        {
            // The current prepared command and the poco whose valid-property set it was built for.
            // They are always replaced together.
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;

            try
            {
                // Because this is an iterator, nothing runs until the result is enumerated, and
                // each poco is written only when the enumerator reaches it.
                foreach (var poco in pocos)
                {
                    // A new command is built for the first poco and whenever a poco's valid
                    // properties differ from those the current command was built for, because both
                    // the SQL text and the parameter list depend on them. Example: pocos A and B
                    // with the same valid set share one prepared command; a following poco C with
                    // an extra valid property forces a rebuild.
                    if( null == preparedCommand || !poco.HasSameValidProperties(preparedPoco))
                    {
                        // The previous command is disposed before its replacement is created, so
                        // at most one command is held at a time.
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        // Prepare is called once per build; the per-poco steps below only change
                        // parameter values.
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }

                    // Only parameters that exist in the current command are set; the same flags
                    // decided which parameters were created.
                    if (poco.GetIsValidFast(SettingPoco.SYSt_Setting_IdPropertyName))
                    {
                        // An empty id is replaced with a fresh Guid, so the row gets a key and,
                        // being unknown to the table, goes down the insert branch. The generated
                        // id is not stored back into the input poco; the caller sees it only on
                        // the poco read back from the result.
                        preparedCommand["@SYSt_Setting_Id"] = poco.SYSt_Setting_Id != Guid.Empty ? poco.SYSt_Setting_Id : Guid.NewGuid();
                    }
                    if (poco.GetIsValidFast(SettingPoco.SYSt_SettingDefinition_IdPropertyName))
                    {
                        preparedCommand["@SYSt_SettingDefinition_Id"] = poco.SYSt_SettingDefinition_Id;
                    }
                    if (poco.GetIsValidFast(SettingPoco.IsDefaultPropertyName))
                    {
                        preparedCommand["@IsDefault"] = poco.IsDefault;
                    }
                    if (poco.GetIsValidFast(SettingPoco.SettingKeyPropertyName))
                    {
                        preparedCommand["@SettingKey"] = poco.SettingKey;
                    }
                    if (poco.GetIsValidFast(SettingPoco.SettingValuePropertyName))
                    {
                        preparedCommand["@SettingValue"] = poco.SettingValue;
                    }
                    if (poco.GetIsValidFast(SettingPoco.SYSt_Principal_IdPropertyName))
                    {
                        preparedCommand["@SYSt_Principal_Id"] = poco.SYSt_Principal_Id;
                    }
                    if (poco.GetIsValidFast(SettingPoco.Company_IdPropertyName))
                    {
                        preparedCommand["@Company_Id"] = poco.Company_Id;
                    }
                    // The value bound here is what both SQL branches compare against the stored
                    // RowVersion before updating.
                    if (poco.GetIsValidFast(SettingPoco.RowVersionPropertyName))
                    {
                        preparedCommand["@RowVersion"] = poco.RowVersion;
                    }

                    // Each poco runs the command separately, and its result set is read and closed
                    // before the next poco is bound.
                    using (var r = connection.ExecuteReader(preparedCommand))
                    {
                        // GetAll is given IsSYSt_Setting and CreateNewSYSt_SettingPoco to turn the
                        // @tmpTab rows into pocos. ToList reads the whole result set before the
                        // first item is yielded. A poco whose write was blocked by the row-version
                        // check yields nothing.
                        foreach (var item in GetAll(r, IsSYSt_Setting, CreateNewSYSt_SettingPoco).ToList())
                        {
                            yield return item;
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs when the enumerator is disposed, including after an early
                // stop such as FirstOrDefault or after an exception, so the last prepared command
                // is released then.
                if (null != preparedCommand)
                {
                    preparedCommand.Dispose();
                }
            }
        }
        #endregion
        #region Delete Prepared Setting

        public void DeletePreparedSetting(IEnumerable<SettingPoco> pocos)
        {
            // Opens one connection that is used for all the deletes and disposed afterwards.
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                DeletePreparedSetting(connection, pocos);
            }
        }
        /// <summary>
        /// Deletes multiple SYSt_Setting rows.
        /// </summary>
        public void DeletePreparedSetting(IDatabaseConnection connection, IEnumerable<SettingPoco> pocos)
        {
            // Rows are deleted by SYSt_Setting_Id only. Unlike the write path there is no
            // row-version check, so a delete removes the row whatever its current RowVersion is.
            string deleteCommandSql = @"DELETE FROM [dbo].[SYSt_Setting]  
                           WHERE [dbo].[SYSt_Setting].[SYSt_Setting_Id] = @SYSt_Setting_Id
                            ";

            // One command with a single id parameter serves the whole batch.
            using (var preparedCommand = connection.CreateCommand(deleteCommandSql, System.Data.CommandType.Text, new[] {
                    connection.CreateParameter("@SYSt_Setting_Id", DbType.Guid, 16, 0, 0)
                }))
            {
                // Prepared once; only the id value changes from one poco to the next.
                preparedCommand.Prepare();

                // The delegate binds each poco's id and executes the command. The affected-row
                // count is not inspected, so an id that is no longer in the table passes without
                // notice.
                pocos.AllExecute(p =>
                {
                    preparedCommand["@SYSt_Setting_Id"] = p.SYSt_Setting_Id;
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }
        #endregion
        #region SYSt_SettingDropDownValue

        /// <summary>
        /// Extension point for subclasses to return join SQL for drop-down queries; the default
        /// adds nothing.
        /// </summary>
        protected virtual string SYSt_SettingDropDownValueJoin
        {
            get { return ""; }
        }

        /// <summary>
        /// Hook for subclasses to rewrite the ORDER BY text of drop-down queries; the default
        /// returns it unchanged.
        /// </summary>
        protected virtual string GetSYSt_SettingDropDownValueOrderBy(string orderBy)
        {
            return orderBy;
        }

        /// <summary>
        /// Full mapper: reads all seven columns by name, so the reader must contain every one of
        /// them, in any position.
        /// </summary>
        protected SettingDropDownValuePoco CreateNewSYSt_SettingDropDownValuePoco(DbDataReader dbDataReader)
        {
            return new SettingDropDownValuePoco()
            {
            	SYSt_SettingDropDownValue_Id = dbDataReader.GetGuid(SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName),
            	SYSt_SettingDefinition_Id = dbDataReader.GetGuid(SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName),
            	SettingValue = dbDataReader.GetString(SettingDropDownValuePoco.SettingValuePropertyName),
            	DisplayNameKey = dbDataReader.GetString(SettingDropDownValuePoco.DisplayNameKeyPropertyName),
                DisplayNameBaseKey = dbDataReader.GetString(SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName),
                SortId = dbDataReader.GetInt32(SettingDropDownValuePoco.SortIdPropertyName),
                RowVersion = dbDataReader.GetBinary(SettingDropDownValuePoco.RowVersionPropertyName)
            };
        }

        /// <summary>
        /// Partial mapper: reads only the columns the template marks valid and leaves the other
        /// properties at their defaults. It pairs with
        /// GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate, which builds the select list
        /// from the same template, so the reader only has to carry those columns.
        /// </summary>
        protected SettingDropDownValuePoco CreateNewSYSt_SettingDropDownValuePocoByTemplate(DbDataReader dbDataReader, SettingDropDownValuePoco template)
        {
            // Without a template or its valid-property set there is nothing to narrow by, so the
            // full mapper is used at the end.
            if (null != template && null != template.ValidProperties)
            {
                SettingDropDownValuePoco poco = new SettingDropDownValuePoco();

            	if (template.GetIsValidFast(SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName))
            	{
            		poco.SYSt_SettingDropDownValue_Id = dbDataReader.GetGuid(SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName))
            	{
            		poco.SYSt_SettingDefinition_Id = dbDataReader.GetGuid(SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.SettingValuePropertyName))
            	{
            		poco.SettingValue = dbDataReader.GetString(SettingDropDownValuePoco.SettingValuePropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.DisplayNameKeyPropertyName))
            	{
            		poco.DisplayNameKey = dbDataReader.GetString(SettingDropDownValuePoco.DisplayNameKeyPropertyName);
            	}
                if (template.GetIsValidFast(SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName))
                {
                    poco.DisplayNameBaseKey = dbDataReader.GetString(SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName);
                }
                if (template.GetIsValidFast(SettingDropDownValuePoco.SortIdPropertyName))
                {
                    poco.SortId = dbDataReader.GetInt32(SettingDropDownValuePoco.SortIdPropertyName);
                }
            	if (template.GetIsValidFast(SettingDropDownValuePoco.RowVersionPropertyName))
            	{
            		poco.RowVersion = dbDataReader.GetBinary(SettingDropDownValuePoco.RowVersionPropertyName);
            	}
                
                return poco;
            }

            return CreateNewSYSt_SettingDropDownValuePoco(dbDataReader);
        }

        /// <summary>
        /// Builds the comma-separated select list for the template's valid properties, each
        /// qualified with SYSt_SettingDropDownValueTableName. It falls back to
        /// SYSt_SettingDropDownValueDefaulSqlColums when no template or valid-property set is
        /// given.
        /// </summary>
        protected static string GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(SettingDropDownValuePoco template)
        {
            if (null != template && null != template.ValidProperties)
            {
                StringBuilder sb = new StringBuilder();
                string tableName = SYSt_SettingDropDownValueTableName;
				
            	// Each valid property appends "table.[column]," in the fixed property order; the
            	// trailing comma of the last entry is removed after the checks.
            	if (template.GetIsValidFast(SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName))
            	{
					sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName))
            	{
					sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.SettingValuePropertyName))
            	{
					sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.SettingValuePropertyName);
            	}
            	if (template.GetIsValidFast(SettingDropDownValuePoco.DisplayNameKeyPropertyName))
            	{
					sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.DisplayNameKeyPropertyName);
            	}
                if (template.GetIsValidFast(SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName))
                {
                    sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName);
                }
                if (template.GetIsValidFast(SettingDropDownValuePoco.SortIdPropertyName))
                {
                    sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.SortIdPropertyName);
                }
            	if (template.GetIsValidFast(SettingDropDownValuePoco.RowVersionPropertyName))
            	{
					sb.AppendFormat("{0}.[{1}],", tableName, SettingDropDownValuePoco.RowVersionPropertyName);
            	}

                // Example: with only the id and SortId valid, two entries are appended, each
                // ending in a comma, and the last comma is removed below. When none of the seven
                // properties is valid the result is an empty string, not the default column list.
                var result = sb.ToString().Trim();
                if (result.Length > 0 && result.EndsWith(","))
                {
                    result = result.Remove(result.Length - 1);
                }

                return result;
            }

            return SYSt_SettingDropDownValueDefaulSqlColums;
        }

        /// <summary>
        /// Recognises a drop-down result set by position. It needs at least seven columns (6 &lt;
        /// FieldCount), and the first seven names must match the property names in exactly this
        /// order; extra columns after them are allowed. A result set with a template-narrowed or
        /// reordered column list does not pass.
        /// </summary>
        protected static bool IsSYSt_SettingDropDownValue(DbDataReader dbDataReader)
        {
            return 6 < dbDataReader.FieldCount
                && dbDataReader.GetName(0) == SettingDropDownValuePoco.SYSt_SettingDropDownValue_IdPropertyName
                && dbDataReader.GetName(1) == SettingDropDownValuePoco.SYSt_SettingDefinition_IdPropertyName
                && dbDataReader.GetName(2) == SettingDropDownValuePoco.SettingValuePropertyName
                && dbDataReader.GetName(3) == SettingDropDownValuePoco.DisplayNameKeyPropertyName
                && dbDataReader.GetName(4) == SettingDropDownValuePoco.DisplayNameBaseKeyPropertyName
                && dbDataReader.GetName(5) == SettingDropDownValuePoco.SortIdPropertyName
                && dbDataReader.GetName(6) == SettingDropDownValuePoco.RowVersionPropertyName;
        }

        /// <summary>
        /// The watcher receives the service locator and the full mapper as its row factory, so
        /// watched rows are mapped with all seven columns.
        /// </summary>
        public WatcherBase<SettingDropDownValuePoco> CreateSettingDropDownValueWatcher()
        {
            return new SettingDropDownValueWatcher(ServiceLocator, CreateNewSYSt_SettingDropDownValuePoco);
        }
        #endregion
    }
}

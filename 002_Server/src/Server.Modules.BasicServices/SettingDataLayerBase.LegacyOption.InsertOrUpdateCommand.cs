/*
 * Builds one parameterized SQL Server batch that writes a LegacyOptionPoco into [dbo].[tOptions]
 * and returns the resulting row. The batch updates the row with the given idOptions, or inserts a
 * new row when none exists. Only columns for which poco.GetIsValidFast reports true appear in the
 * statement text and in the parameter list; idOptions and Timestamp are always bound. Servers
 * reporting major version 10 or higher get a single MERGE, and older ones get an UPDATE followed
 * by a guarded INSERT. Either way the written row is captured by OUTPUT into a table variable and
 * read back by a final SELECT, which returns no row when the stored Timestamp is newer than the
 * supplied one.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, LegacyOptionPoco poco)
        {
            // The whole batch accumulates here: the table variable declaration, the write
            // statement or statements, and the final SELECT. Fragments are joined without
            // newlines, so each fragment carries its own leading or trailing space wherever a
            // separator is needed.
            var sbSqlSelect = new StringBuilder();
            // Comma flag for the list currently being built: false means the next item is the
            // first one and gets no leading comma. It is reset to false before each new list (SET,
            // insert columns, VALUES) and set to true after every appended item.
            bool isInit = false;
            // @tmpTab receives the OUTPUT rows. OUTPUT ... INTO is used without a column list, so
            // this table must have exactly as many columns as every OUTPUT list below, in the same
            // order and with compatible types. Adding a tOptions column therefore means adding it
            // here and to both OUTPUT lists in the same position, as well as to each optional
            // block and to the parameter list.
            sbSqlSelect.Append("DECLARE @tmpTab table(");
            sbSqlSelect.Append("[idOptions] int");
            sbSqlSelect.Append(",[flOptionTree] int");
            sbSqlSelect.Append(",[flCategory] int");
            sbSqlSelect.Append(",[dcKey] varchar(100)");
            sbSqlSelect.Append(",[dcNameGUI] varchar(100)");
            sbSqlSelect.Append(",[dlGueltigkeit] smallint");
            sbSqlSelect.Append(",[dcDescription] varchar(500)");
            sbSqlSelect.Append(",[dlDatatype] smallint");
            sbSqlSelect.Append(",[dcDefaultValue] varchar(100)");
            sbSqlSelect.Append(",[dlAktentyp] int");
            sbSqlSelect.Append(",[dcEditMask] varchar(100)");
            sbSqlSelect.Append(",[dcRegExp] varchar(100)");
            sbSqlSelect.Append(",[dlEditRestriction] int");
            sbSqlSelect.Append(",[dcServer] varchar(255)");
            // Timestamp is held as binary(8); this command only compares and returns it and never
            // assigns it.
            sbSqlSelect.Append(",[Timestamp] binary(8)");
            sbSqlSelect.Append(",[CellTemplate] int");
            sbSqlSelect.Append(",[Obsolete] bit");
            sbSqlSelect.Append(",[dlSetuptyp] int");
            sbSqlSelect.Append("); ");
            // Chooses between the MERGE form and the UPDATE-then-INSERT form from the server's
            // reported major version. Both forms fill @tmpTab and end with the same SELECT, so
            // callers get the same result shape either way.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                // The MERGE source is a one-row derived table built from the parameters; the
                // target row is matched against it below.
                sbSqlSelect.Append("MERGE [dbo].[tOptions] ");
                sbSqlSelect.Append("USING (SELECT ");
                // isInit is still false here, so @idOptions is emitted without a leading comma and
                // is always the first source column.
                sbSqlSelect.Append(isInit ? ", " : "");
                sbSqlSelect.Append("@idOptions AS [idOptions]");
                isInit = true;
                // Each optional column enters the source row only when the poco marks it valid.
                // The same check gates its SET entry, insert column, VALUES placeholder and
                // parameter further down, which keeps all of them consistent.
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flOptionTree AS [flOptionTree]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flCategory AS [flCategory]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcKey AS [dcKey]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcNameGUI AS [dcNameGUI]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlGueltigkeit AS [dlGueltigkeit]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDescription AS [dcDescription]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlDatatype AS [dlDatatype]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDefaultValue AS [dcDefaultValue]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlAktentyp AS [dlAktentyp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcEditMask AS [dcEditMask]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcRegExp AS [dcRegExp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlEditRestriction AS [dlEditRestriction]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcServer AS [dcServer]");
                    isInit = true;
                }
                // @Timestamp is in the source unconditionally because the WHEN MATCHED condition
                // below reads source.[Timestamp]; its parameter is likewise added unconditionally.
                sbSqlSelect.Append(isInit ? ", " : "");
                sbSqlSelect.Append("@Timestamp AS [Timestamp]");
                isInit = true;
                // CellTemplate and the columns after it follow Timestamp here, matching the table
                // variable's order. The order of source columns does not affect the MERGE itself,
                // since they are referenced by name.
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@CellTemplate AS [CellTemplate]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@Obsolete AS [Obsolete]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlSetuptyp AS [dlSetuptyp]");
                    isInit = true;
                }
                // The source row is aliased [source], and both the ON condition and the UPDATE SET
                // list refer to its columns by that alias.
                sbSqlSelect.Append(") [source] ");
                // Matching uses idOptions alone. The Timestamp test belongs to the WHEN MATCHED
                // clause, so a row that has the id but a newer Timestamp still counts as matched
                // and cannot fall through to the insert.
                sbSqlSelect.Append(" ON [dbo].[tOptions].[idOptions] = [source].[idOptions]");
                // Optimistic concurrency check: the update runs only when the stored Timestamp is
                // not newer than the supplied one. Binary values compare byte by byte, so a stored
                // 0x0000000000000010 against a supplied 0x000000000000000F fails the test. The row
                // then matches but no action runs, nothing is output, and the final SELECT returns
                // no rows.
                sbSqlSelect.Append(" WHEN MATCHED AND [dbo].[tOptions].[Timestamp] <= source.[Timestamp]");
                sbSqlSelect.Append(" THEN UPDATE SET ");
                // Reset so that the first SET assignment has no leading comma. Only columns the
                // poco marks valid are assigned, so columns the caller did not set keep their
                // stored values.
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[flOptionTree] = source.[flOptionTree]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[flCategory] = source.[flCategory]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcKey] = source.[dcKey]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcNameGUI] = source.[dcNameGUI]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlGueltigkeit] = source.[dlGueltigkeit]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcDescription] = source.[dcDescription]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlDatatype] = source.[dlDatatype]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcDefaultValue] = source.[dcDefaultValue]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlAktentyp] = source.[dlAktentyp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcEditMask] = source.[dcEditMask]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcRegExp] = source.[dcRegExp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlEditRestriction] = source.[dlEditRestriction]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcServer] = source.[dcServer]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[CellTemplate] = source.[CellTemplate]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[Obsolete] = source.[Obsolete]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlSetuptyp] = source.[dlSetuptyp]");
                    isInit = true;
                }
                // Reached when no row has the given idOptions. The insert column list omits
                // idOptions and Timestamp, so those two take whatever the table itself supplies.
                // As a result, the idOptions in the returned row may differ from the bound
                // @idOptions.
                sbSqlSelect.Append(" WHEN NOT MATCHED THEN INSERT(");
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[flOptionTree]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[flCategory]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcKey]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcNameGUI]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlGueltigkeit]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcDescription]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlDatatype]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcDefaultValue]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlAktentyp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcEditMask]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcRegExp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlEditRestriction]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dcServer]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[CellTemplate]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[Obsolete]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dlSetuptyp]");
                    isInit = true;
                }
                // The VALUES placeholders must line up by position with the insert column list
                // just built. Both lists use the same column order and the same validity checks,
                // so any reordering must be made in both.
                sbSqlSelect.Append(") VALUES (");
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flOptionTree");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flCategory");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcKey");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcNameGUI");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlGueltigkeit");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDescription");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlDatatype");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDefaultValue");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlAktentyp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcEditMask");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcRegExp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlEditRestriction");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcServer");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@CellTemplate");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@Obsolete");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlSetuptyp");
                    isInit = true;
                }
                // OUTPUT always lists every column, regardless of which were written. The result
                // row is therefore the full stored row after the update or insert, including the
                // Timestamp the table now holds.
                sbSqlSelect.Append(") OUTPUT ");
                // Inserted holds the post-write values for both the update and the insert action,
                // while Deleted is empty on insert, so COALESCE returns the new value. Deleted
                // supplies a value only where the Inserted value is NULL.
                sbSqlSelect.Append("COALESCE(Inserted.[idOptions], Deleted.[idOptions]) AS [idOptions]");
                sbSqlSelect.Append(",COALESCE(Inserted.[flOptionTree], Deleted.[flOptionTree]) AS [flOptionTree]");
                sbSqlSelect.Append(",COALESCE(Inserted.[flCategory], Deleted.[flCategory]) AS [flCategory]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcKey], Deleted.[dcKey]) AS [dcKey]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcNameGUI], Deleted.[dcNameGUI]) AS [dcNameGUI]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dlGueltigkeit], Deleted.[dlGueltigkeit]) AS [dlGueltigkeit]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcDescription], Deleted.[dcDescription]) AS [dcDescription]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dlDatatype], Deleted.[dlDatatype]) AS [dlDatatype]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcDefaultValue], Deleted.[dcDefaultValue]) AS [dcDefaultValue]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dlAktentyp], Deleted.[dlAktentyp]) AS [dlAktentyp]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcEditMask], Deleted.[dcEditMask]) AS [dcEditMask]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcRegExp], Deleted.[dcRegExp]) AS [dcRegExp]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dlEditRestriction], Deleted.[dlEditRestriction]) AS [dlEditRestriction]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dcServer], Deleted.[dcServer]) AS [dcServer]");
                sbSqlSelect.Append(",COALESCE(Inserted.[Timestamp], Deleted.[Timestamp]) AS [Timestamp]");
                sbSqlSelect.Append(",COALESCE(Inserted.[CellTemplate], Deleted.[CellTemplate]) AS [CellTemplate]");
                sbSqlSelect.Append(",COALESCE(Inserted.[Obsolete], Deleted.[Obsolete]) AS [Obsolete]");
                sbSqlSelect.Append(",COALESCE(Inserted.[dlSetuptyp], Deleted.[dlSetuptyp]) AS [dlSetuptyp]");
                // The semicolon ends the MERGE, which SQL Server requires for MERGE statements.
                // The output rows reach the client only through the SELECT that follows.
                sbSqlSelect.Append(" INTO @tmpTab; ");
                // Returns zero rows when the concurrency check blocked the update; otherwise it
                // returns one row with the stored values.
                sbSqlSelect.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // Two-statement form for servers below major version 10. An UPDATE guarded by id
                // and Timestamp runs first, then an INSERT runs only if nothing was updated and no
                // row with that id exists. Each statement writes its OUTPUT into @tmpTab, and at
                // most one of them contributes a row.
                sbSqlSelect.Append(" UPDATE [dbo].[tOptions] SET ");
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[flOptionTree] = @flOptionTree");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[flCategory] = @flCategory");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcKey] = @dcKey");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcNameGUI] = @dcNameGUI");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlGueltigkeit] = @dlGueltigkeit");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcDescription] = @dcDescription");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlDatatype] = @dlDatatype");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcDefaultValue] = @dcDefaultValue");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlAktentyp] = @dlAktentyp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcEditMask] = @dcEditMask");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcRegExp] = @dcRegExp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlEditRestriction] = @dlEditRestriction");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcServer] = @dcServer");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[CellTemplate] = @CellTemplate");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[Obsolete] = @Obsolete");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlSetuptyp] = @dlSetuptyp");
                    isInit = true;
                }
                // T-SQL places the OUTPUT clause between SET and WHERE; Inserted here holds the
                // values after the update.
                sbSqlSelect.Append(" OUTPUT ");
                sbSqlSelect.Append("Inserted.[idOptions] AS [idOptions]");
                sbSqlSelect.Append(",Inserted.[flOptionTree] AS [flOptionTree]");
                sbSqlSelect.Append(",Inserted.[flCategory] AS [flCategory]");
                sbSqlSelect.Append(",Inserted.[dcKey] AS [dcKey]");
                sbSqlSelect.Append(",Inserted.[dcNameGUI] AS [dcNameGUI]");
                sbSqlSelect.Append(",Inserted.[dlGueltigkeit] AS [dlGueltigkeit]");
                sbSqlSelect.Append(",Inserted.[dcDescription] AS [dcDescription]");
                sbSqlSelect.Append(",Inserted.[dlDatatype] AS [dlDatatype]");
                sbSqlSelect.Append(",Inserted.[dcDefaultValue] AS [dcDefaultValue]");
                sbSqlSelect.Append(",Inserted.[dlAktentyp] AS [dlAktentyp]");
                sbSqlSelect.Append(",Inserted.[dcEditMask] AS [dcEditMask]");
                sbSqlSelect.Append(",Inserted.[dcRegExp] AS [dcRegExp]");
                sbSqlSelect.Append(",Inserted.[dlEditRestriction] AS [dlEditRestriction]");
                sbSqlSelect.Append(",Inserted.[dcServer] AS [dcServer]");
                sbSqlSelect.Append(",Inserted.[Timestamp] AS [Timestamp]");
                sbSqlSelect.Append(",Inserted.[CellTemplate] AS [CellTemplate]");
                sbSqlSelect.Append(",Inserted.[Obsolete] AS [Obsolete]");
                sbSqlSelect.Append(",Inserted.[dlSetuptyp] AS [dlSetuptyp]");
                sbSqlSelect.Append(" INTO @tmpTab ");
                sbSqlSelect.Append(" WHERE [dbo].[tOptions].[idOptions] = @idOptions");
                // Same concurrency rule as the MERGE form: a stored Timestamp newer than
                // @Timestamp leaves the row untouched and @tmpTab empty.
                sbSqlSelect.Append(" AND [dbo].[tOptions].[Timestamp] <= @Timestamp");
                sbSqlSelect.Append("; ");
                // Insert guard: an empty @tmpTab means the UPDATE changed nothing, and the second
                // count tells a missing row apart from one rejected by the Timestamp check. Trace:
                // if the id exists with a newer Timestamp, the counts are 0 and 1, so no insert
                // runs and the result is empty. If the id is absent, the counts are 0 and 0, so
                // the insert runs.
                sbSqlSelect.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                sbSqlSelect.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[tOptions] ");
                sbSqlSelect.Append(" WHERE [dbo].[tOptions].[idOptions] = @idOptions");
                sbSqlSelect.Append(")");
                // The closing parenthesis of the IF condition is followed directly by INSERT, and
                // T-SQL needs no separator there. As in the MERGE form, idOptions and Timestamp
                // are not part of the column list.
                sbSqlSelect.Append("INSERT INTO [dbo].[tOptions](");
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[flOptionTree]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[flCategory]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcKey]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcNameGUI]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlGueltigkeit]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcDescription]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlDatatype]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcDefaultValue]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlAktentyp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcEditMask]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcRegExp]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlEditRestriction]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dcServer]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[CellTemplate]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[Obsolete]");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("[dbo].[tOptions].[dlSetuptyp]");
                    isInit = true;
                }
                // In an INSERT ... VALUES statement the OUTPUT clause must come between the column
                // list and VALUES, which is why it is emitted before the placeholders.
                sbSqlSelect.Append(") OUTPUT ");
                sbSqlSelect.Append("Inserted.[idOptions] AS [idOptions]");
                sbSqlSelect.Append(",Inserted.[flOptionTree] AS [flOptionTree]");
                sbSqlSelect.Append(",Inserted.[flCategory] AS [flCategory]");
                sbSqlSelect.Append(",Inserted.[dcKey] AS [dcKey]");
                sbSqlSelect.Append(",Inserted.[dcNameGUI] AS [dcNameGUI]");
                sbSqlSelect.Append(",Inserted.[dlGueltigkeit] AS [dlGueltigkeit]");
                sbSqlSelect.Append(",Inserted.[dcDescription] AS [dcDescription]");
                sbSqlSelect.Append(",Inserted.[dlDatatype] AS [dlDatatype]");
                sbSqlSelect.Append(",Inserted.[dcDefaultValue] AS [dcDefaultValue]");
                sbSqlSelect.Append(",Inserted.[dlAktentyp] AS [dlAktentyp]");
                sbSqlSelect.Append(",Inserted.[dcEditMask] AS [dcEditMask]");
                sbSqlSelect.Append(",Inserted.[dcRegExp] AS [dcRegExp]");
                sbSqlSelect.Append(",Inserted.[dlEditRestriction] AS [dlEditRestriction]");
                sbSqlSelect.Append(",Inserted.[dcServer] AS [dcServer]");
                sbSqlSelect.Append(",Inserted.[Timestamp] AS [Timestamp]");
                sbSqlSelect.Append(",Inserted.[CellTemplate] AS [CellTemplate]");
                sbSqlSelect.Append(",Inserted.[Obsolete] AS [Obsolete]");
                sbSqlSelect.Append(",Inserted.[dlSetuptyp] AS [dlSetuptyp]");
                sbSqlSelect.Append(" INTO @tmpTab ");
                // Placeholders follow the same order and validity checks as the column list above,
                // so each value lands in its own column.
                sbSqlSelect.Append("VALUES (");
                isInit = false;
                if (poco.GetIsValidFast("flOptionTree"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flOptionTree");
                    isInit = true;
                }
                if (poco.GetIsValidFast("flCategory"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@flCategory");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcKey"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcKey");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcNameGUI"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcNameGUI");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlGueltigkeit"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlGueltigkeit");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDescription"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDescription");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlDatatype"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlDatatype");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcDefaultValue"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcDefaultValue");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlAktentyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlAktentyp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcEditMask"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcEditMask");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcRegExp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcRegExp");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlEditRestriction"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlEditRestriction");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dcServer"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dcServer");
                    isInit = true;
                }
                if (poco.GetIsValidFast("CellTemplate"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@CellTemplate");
                    isInit = true;
                }
                if (poco.GetIsValidFast("Obsolete"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@Obsolete");
                    isInit = true;
                }
                if (poco.GetIsValidFast("dlSetuptyp"))
                {
                    sbSqlSelect.Append(isInit ? ", " : "");
                    sbSqlSelect.Append("@dlSetuptyp");
                    isInit = true;
                }
                sbSqlSelect.Append("); ");
                // One result set covers both statements: it is empty if the Timestamp check
                // rejected the write, and otherwise holds the row output by whichever of UPDATE or
                // INSERT ran.
                sbSqlSelect.Append("SELECT * FROM @tmpTab;");
            }
            // Parameters are collected in the same column order and gated by the same checks as
            // the SQL text. Every placeholder emitted above therefore has a matching parameter,
            // and none is left over.
            List<System.Data.Common.DbParameter> pars = new List<System.Data.Common.DbParameter>();
            // @idOptions is always bound because both forms use it to find the row, even when the
            // outcome is an insert that does not store it.
            pars.Add(connection.CreateParameter("@idOptions", DbType.Int32, 4, 10, 0));
            if (poco.GetIsValidFast("flOptionTree"))
            {
                pars.Add(connection.CreateParameter("@flOptionTree", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("flCategory"))
            {
                pars.Add(connection.CreateParameter("@flCategory", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("dcKey"))
            {
                // String sizes mirror the @tmpTab column lengths: 100 here for varchar(100), and
                // 500 for the varchar(500) dcDescription column. Keep them in step if a column is
                // widened.
                pars.Add(connection.CreateParameter("@dcKey", DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast("dcNameGUI"))
            {
                pars.Add(connection.CreateParameter("@dcNameGUI", DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast("dlGueltigkeit"))
            {
                // Int16 parameters pair with the smallint columns (dlGueltigkeit, dlDatatype), and
                // Int32 parameters with the int columns.
                pars.Add(connection.CreateParameter("@dlGueltigkeit", DbType.Int16, 2, 5, 0));
            }
            if (poco.GetIsValidFast("dcDescription"))
            {
                pars.Add(connection.CreateParameter("@dcDescription", DbType.String, 500, 0, 0));
            }
            if (poco.GetIsValidFast("dlDatatype"))
            {
                pars.Add(connection.CreateParameter("@dlDatatype", DbType.Int16, 2, 5, 0));
            }
            if (poco.GetIsValidFast("dcDefaultValue"))
            {
                pars.Add(connection.CreateParameter("@dcDefaultValue", DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast("dlAktentyp"))
            {
                pars.Add(connection.CreateParameter("@dlAktentyp", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("dcEditMask"))
            {
                pars.Add(connection.CreateParameter("@dcEditMask", DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast("dcRegExp"))
            {
                pars.Add(connection.CreateParameter("@dcRegExp", DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast("dlEditRestriction"))
            {
                pars.Add(connection.CreateParameter("@dlEditRestriction", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("dcServer"))
            {
                pars.Add(connection.CreateParameter("@dcServer", DbType.String, 255, 0, 0));
            }
            // @Timestamp is bound unconditionally, matching its unconditional use in the MERGE
            // source and in the WHERE check of the UPDATE. Its size of 8 matches binary(8).
            pars.Add(connection.CreateParameter("@Timestamp", DbType.Binary, 8, 0, 0));
            if (poco.GetIsValidFast("CellTemplate"))
            {
                pars.Add(connection.CreateParameter("@CellTemplate", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("Obsolete"))
            {
                // Obsolete is bound as DbType.Boolean for the bit column.
                pars.Add(connection.CreateParameter("@Obsolete", DbType.Boolean, 1, 1, 0));
            }
            if (poco.GetIsValidFast("dlSetuptyp"))
            {
                pars.Add(connection.CreateParameter("@dlSetuptyp", DbType.Int32, 4, 10, 0));
            }
            // The command is created as plain text with the collected parameters. The caller
            // receives it unexecuted, and its result set has the @tmpTab column layout.
            return connection.CreateCommand(sbSqlSelect.ToString(), CommandType.Text, pars.ToArray());
        }
    }
}

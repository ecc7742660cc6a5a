/*
 * Writes option tree rows to the tOptionTree table, inserting a row or updating it under a
 * timestamp check, and returns the rows as they stand after the write. CreateInsertOrUpdateCommand
 * builds one SQL batch per set of valid poco properties: a MERGE when the server's major version
 * is 10 or higher, otherwise an UPDATE followed by a conditional INSERT. Both forms send their
 * output rows into a table variable and end by selecting from it.
 * InsertOrUpdatePreparedLegacyOptionTree prepares one command and reuses it for each poco with the
 * same valid properties, then fills the parameters and yields the mapped result rows. The
 * single-poco and connection-less overloads wrap that iterator, and the delete overload only
 * supplies a connection.
 */
using Daltetec.Framework.Server.Core.DataLayerInterfaces;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.DataLayerInterfaces;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        /// <summary>
        /// Builds the parameterised batch for one shape of poco. Only properties reported valid by
        /// GetIsValidFast become columns and parameters, so a property that was never set is
        /// neither written nor bound. The id and the timestamp are always included. The text and
        /// the parameter list depend only on which properties are valid, not on their values, and
        /// that is what lets the caller reuse one prepared command for many pocos.
        /// </summary>
        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, LegacyOptionTreePoco poco)
        {
            // The batch is assembled piece by piece because its column lists change with the
            // poco's valid properties.
            StringBuilder commandText = new StringBuilder();
            // Comma flag shared by every list in the batch. Each list resets it to false so that
            // only items after the first get a leading ", ". For example, if only dcName and dlKey
            // are valid, the UPDATE SET list becomes "[dcName] = source.[dcName], [dlKey] =
            // source.[dlKey]".
            var addComma = false;

            // The table variable has one column for every column of tOptionTree. Both branches
            // send their OUTPUT rows into it, so the batch always ends with a single result set of
            // the same shape, whichever statement actually wrote the row.
            commandText.Append("DECLARE @tmpTab table(");
            commandText.Append("[idOptionTree] int");
            commandText.Append(",[dcName] varchar(50)");
            commandText.Append(",[dlPosition] int");
            commandText.Append(",[dlKey] int");
            commandText.Append(",[dlColumnWidth] int");
            commandText.Append(",[dlDescriptionHeight] int");
            commandText.Append(",[dlShowRestriction] int");
            commandText.Append(",[dlHelpContextID] int");
            commandText.Append(",[ResxKeyTitle] varchar(255)");
            commandText.Append(",[ResxNameTitle] varchar(255)");
            commandText.Append(",[ResxKeyImage] varchar(255)");
            commandText.Append(",[ResxNameImage] varchar(255)");
            // binary(8) matches the 8-byte @timestamp parameter added at the end of the method.
            commandText.Append(",[timestamp] binary(8)");
            commandText.Append("); ");

            // MERGE needs SQL Server 2008 (major version 10) or later. Older servers take the else
            // branch, which gets the same effect with separate UPDATE and INSERT statements.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                commandText.Append("MERGE [dbo].[tOptionTree] ");
                commandText.Append("USING (SELECT ");

                // The id is the first source column, so the flag is still false here and no comma
                // comes before it. The id is always present because the ON clause matches rows on
                // it.
                commandText.Append(addComma ? ", " : "");
                commandText.Append("@idOptionTree AS [idOptionTree]");
                addComma = true;
                // Each optional column is checked with the same GetIsValidFast test in the source
                // list, the SET list, the INSERT column list, the VALUES list and the parameter
                // list. If a column is added or removed in one place, it must change in all of
                // them, or the SQL will name a parameter that was never created.
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dcName AS [dcName]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlPosition AS [dlPosition]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlKey AS [dlKey]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlColumnWidth AS [dlColumnWidth]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlDescriptionHeight AS [dlDescriptionHeight]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlShowRestriction AS [dlShowRestriction]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlHelpContextID AS [dlHelpContextID]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyTitle AS [ResxKeyTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameTitle AS [ResxNameTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyImage AS [ResxKeyImage]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameImage AS [ResxNameImage]");
                    addComma = true;
                }
                // The timestamp always goes into the source row, because the WHEN MATCHED
                // condition below compares against it.
                commandText.Append(addComma ? ", " : "");
                commandText.Append("@timestamp AS [timestamp]");
                addComma = true;
                commandText.Append(") [source] ");
                // One source row is matched against the existing row that has the same
                // idOptionTree.
                commandText.Append(" ON [dbo].[tOptionTree].[idOptionTree] = [source].[idOptionTree]");

                // Concurrency check: an existing row is updated only when its stored timestamp is
                // not newer than the one supplied. If the stored value is newer, the matched row
                // takes no action, so MERGE outputs no row and the final SELECT returns nothing
                // for this poco.
                commandText.Append(" WHEN MATCHED AND [dbo].[tOptionTree].[timestamp] <= source.[timestamp]");
                commandText.Append(" THEN UPDATE SET ");
                // The SET list starts a new comma-separated list, so the flag is reset. The
                // timestamp is never assigned here.
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dcName] = source.[dcName]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlPosition] = source.[dlPosition]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlKey] = source.[dlKey]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlColumnWidth] = source.[dlColumnWidth]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlDescriptionHeight] = source.[dlDescriptionHeight]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlShowRestriction] = source.[dlShowRestriction]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlHelpContextID] = source.[dlHelpContextID]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxKeyTitle] = source.[ResxKeyTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxNameTitle] = source.[ResxNameTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxKeyImage] = source.[ResxKeyImage]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxNameImage] = source.[ResxNameImage]");
                    addComma = true;
                }

                // The INSERT column list has only the valid optional columns. idOptionTree is not
                // listed, so the new row's id is whatever the table supplies, and the output
                // clause below reports it.
                commandText.Append(" WHEN NOT MATCHED THEN INSERT(");
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dcName]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlPosition]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlKey]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlColumnWidth]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlDescriptionHeight]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlShowRestriction]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dlHelpContextID]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxKeyTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxNameTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxKeyImage]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[ResxNameImage]");
                    addComma = true;
                }

                // The VALUES items are added in the same order and under the same tests as the
                // column list just above, so each value lines up with its column.
                commandText.Append(") VALUES (");
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dcName");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlPosition");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlKey");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlColumnWidth");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlDescriptionHeight");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlShowRestriction");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlHelpContextID");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyImage");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameImage");
                    addComma = true;
                }

                // For an inserted row, the Deleted columns are NULL, so COALESCE takes the
                // Inserted value. For an updated row, Inserted holds the new values, and the
                // Inserted side is also read first. Every table column is output, so the caller
                // gets the full stored row, not just the columns it sent.
                commandText.Append(") OUTPUT ");
                commandText.Append("COALESCE(Inserted.[idOptionTree], Deleted.[idOptionTree]) AS [idOptionTree]");
                commandText.Append(",COALESCE(Inserted.[dcName], Deleted.[dcName]) AS [dcName]");
                commandText.Append(",COALESCE(Inserted.[dlPosition], Deleted.[dlPosition]) AS [dlPosition]");
                commandText.Append(",COALESCE(Inserted.[dlKey], Deleted.[dlKey]) AS [dlKey]");
                commandText.Append(",COALESCE(Inserted.[dlColumnWidth], Deleted.[dlColumnWidth]) AS [dlColumnWidth]");
                commandText.Append(",COALESCE(Inserted.[dlDescriptionHeight], Deleted.[dlDescriptionHeight]) AS [dlDescriptionHeight]");
                commandText.Append(",COALESCE(Inserted.[dlShowRestriction], Deleted.[dlShowRestriction]) AS [dlShowRestriction]");
                commandText.Append(",COALESCE(Inserted.[dlHelpContextID], Deleted.[dlHelpContextID]) AS [dlHelpContextID]");
                commandText.Append(",COALESCE(Inserted.[ResxKeyTitle], Deleted.[ResxKeyTitle]) AS [ResxKeyTitle]");
                commandText.Append(",COALESCE(Inserted.[ResxNameTitle], Deleted.[ResxNameTitle]) AS [ResxNameTitle]");
                commandText.Append(",COALESCE(Inserted.[ResxKeyImage], Deleted.[ResxKeyImage]) AS [ResxKeyImage]");
                commandText.Append(",COALESCE(Inserted.[ResxNameImage], Deleted.[ResxNameImage]) AS [ResxNameImage]");
                commandText.Append(",COALESCE(Inserted.[timestamp], Deleted.[timestamp]) AS [timestamp]");
                // The output goes into the table variable instead of straight to the client, so
                // both branches end the same way.
                commandText.Append(" INTO @tmpTab; ");

                // Returns at most one row: the inserted or updated row. It returns none when the
                // timestamp check stopped the update.
                commandText.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // Update
                commandText.Append(" UPDATE [dbo].[tOptionTree] SET ");
                // Pre-MERGE path, step one: update the existing row under the same timestamp
                // condition the MERGE uses. The SET list is built under the same validity tests as
                // in the MERGE branch.
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dcName] = @dcName");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlPosition] = @dlPosition");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlKey] = @dlKey");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlColumnWidth] = @dlColumnWidth");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlDescriptionHeight] = @dlDescriptionHeight");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlShowRestriction] = @dlShowRestriction");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlHelpContextID] = @dlHelpContextID");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxKeyTitle] = @ResxKeyTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxNameTitle] = @ResxNameTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxKeyImage] = @ResxKeyImage");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxNameImage] = @ResxNameImage");
                    addComma = true;
                }

                // In an UPDATE, the Inserted pseudo-table holds the values after the update.
                // Capturing them in @tmpTab also tells the following IF whether any row was
                // changed.
                commandText.Append(" OUTPUT ");
                commandText.Append("Inserted.[idOptionTree] AS [idOptionTree]");
                commandText.Append(",Inserted.[dcName] AS [dcName]");
                commandText.Append(",Inserted.[dlPosition] AS [dlPosition]");
                commandText.Append(",Inserted.[dlKey] AS [dlKey]");
                commandText.Append(",Inserted.[dlColumnWidth] AS [dlColumnWidth]");
                commandText.Append(",Inserted.[dlDescriptionHeight] AS [dlDescriptionHeight]");
                commandText.Append(",Inserted.[dlShowRestriction] AS [dlShowRestriction]");
                commandText.Append(",Inserted.[dlHelpContextID] AS [dlHelpContextID]");
                commandText.Append(",Inserted.[ResxKeyTitle] AS [ResxKeyTitle]");
                commandText.Append(",Inserted.[ResxNameTitle] AS [ResxNameTitle]");
                commandText.Append(",Inserted.[ResxKeyImage] AS [ResxKeyImage]");
                commandText.Append(",Inserted.[ResxNameImage] AS [ResxNameImage]");
                commandText.Append(",Inserted.[timestamp] AS [timestamp]");
                commandText.Append(" INTO @tmpTab ");
                // Both the id and the timestamp must fit. A row whose stored timestamp is newer
                // than @timestamp is left alone and nothing is output.
                commandText.Append(" WHERE [dbo].[tOptionTree].[idOptionTree] = @idOptionTree");
                commandText.Append(" AND [dbo].[tOptionTree].[timestamp] <= @timestamp");
                commandText.Append("; ");
                // Insert if not exists
                commandText.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                // Step two: insert only if the UPDATE output nothing AND no row with this id
                // exists. This keeps a stale write from turning into an insert. For example, if id
                // 7 exists with a newer timestamp, the update skips it, the count for id 7 is 1,
                // and neither statement writes.
                commandText.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[tOptionTree] ");
                commandText.Append(" WHERE [dbo].[tOptionTree].[idOptionTree] = @idOptionTree");
                commandText.Append(")");

                // The INSERT uses the same set of optional columns as the MERGE insert, under the
                // same validity tests.
                commandText.Append("INSERT INTO [dbo].[tOptionTree](");
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dcName]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlPosition]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlKey]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlColumnWidth]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlDescriptionHeight]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlShowRestriction]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[dlHelpContextID]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxKeyTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxNameTitle]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxKeyImage]");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("[dbo].[tOptionTree].[ResxNameImage]");
                    addComma = true;
                }

                // In an INSERT ... VALUES statement, the OUTPUT ... INTO clause comes between the
                // column list and VALUES, so it is appended before the values.
                commandText.Append(") OUTPUT ");
                commandText.Append("Inserted.[idOptionTree] AS [idOptionTree]");
                commandText.Append(",Inserted.[dcName] AS [dcName]");
                commandText.Append(",Inserted.[dlPosition] AS [dlPosition]");
                commandText.Append(",Inserted.[dlKey] AS [dlKey]");
                commandText.Append(",Inserted.[dlColumnWidth] AS [dlColumnWidth]");
                commandText.Append(",Inserted.[dlDescriptionHeight] AS [dlDescriptionHeight]");
                commandText.Append(",Inserted.[dlShowRestriction] AS [dlShowRestriction]");
                commandText.Append(",Inserted.[dlHelpContextID] AS [dlHelpContextID]");
                commandText.Append(",Inserted.[ResxKeyTitle] AS [ResxKeyTitle]");
                commandText.Append(",Inserted.[ResxNameTitle] AS [ResxNameTitle]");
                commandText.Append(",Inserted.[ResxKeyImage] AS [ResxKeyImage]");
                commandText.Append(",Inserted.[ResxNameImage] AS [ResxNameImage]");
                commandText.Append(",Inserted.[timestamp] AS [timestamp]");
                commandText.Append(" INTO @tmpTab ");

                // The values are added in the same order and under the same tests as the INSERT
                // column list above.
                commandText.Append("VALUES (");
                addComma = false;
                if (poco.GetIsValidFast(nameof(poco.dcName)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dcName");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlPosition");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlKey)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlKey");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlColumnWidth");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlDescriptionHeight");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlShowRestriction");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@dlHelpContextID");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameTitle");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxKeyImage");
                    addComma = true;
                }
                if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                {
                    commandText.Append(addComma ? ", " : "");
                    commandText.Append("@ResxNameImage");
                    addComma = true;
                }

                // The final SELECT returns the updated row, the inserted row, or no row when the
                // timestamp check blocked both statements.
                commandText.Append("); ");
                commandText.Append("SELECT * FROM @tmpTab;");
            }

            // The parameters are created in step with the SQL text. A parameter is added only
            // where the text references it.
            List<DbParameter> paramsList = new List<DbParameter>();
            // The id parameter is always created, because every form of the batch compares against
            // @idOptionTree.
            paramsList.Add(connection.CreateParameter("@idOptionTree", DbType.Int32, 4, 10, 0));
            // Each test here mirrors the one that put the matching @name into the SQL text. A
            // mismatch leaves either an undeclared variable in the batch or an unused parameter.
            if (poco.GetIsValidFast(nameof(poco.dcName)))
            {
                // The size 50 matches the varchar(50) declared for dcName in the table variable.
                paramsList.Add(connection.CreateParameter("@dcName", DbType.String, 50, 0, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlPosition)))
            {
                paramsList.Add(connection.CreateParameter("@dlPosition", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlKey)))
            {
                paramsList.Add(connection.CreateParameter("@dlKey", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
            {
                paramsList.Add(connection.CreateParameter("@dlColumnWidth", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
            {
                paramsList.Add(connection.CreateParameter("@dlDescriptionHeight", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
            {
                paramsList.Add(connection.CreateParameter("@dlShowRestriction", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
            {
                paramsList.Add(connection.CreateParameter("@dlHelpContextID", DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
            {
                // The size 255 matches the varchar(255) resource columns in the table variable,
                // and the same holds for the three parameters below.
                paramsList.Add(connection.CreateParameter("@ResxKeyTitle", DbType.String, 255, 0, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
            {
                paramsList.Add(connection.CreateParameter("@ResxNameTitle", DbType.String, 255, 0, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
            {
                paramsList.Add(connection.CreateParameter("@ResxKeyImage", DbType.String, 255, 0, 0));
            }
            if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
            {
                paramsList.Add(connection.CreateParameter("@ResxNameImage", DbType.String, 255, 0, 0));
            }
            // The timestamp parameter is always created, because both branches compare the stored
            // timestamp against it. Its size of 8 matches binary(8).
            paramsList.Add(connection.CreateParameter("@timestamp", DbType.Binary, 8, 0, 0));

            // The returned command has no values bound yet. The caller fills them in before each
            // execution.
            return connection.CreateCommand(commandText.ToString(), CommandType.Text, paramsList.ToArray());
        }

        /// <summary>
        /// Single-poco form that opens its own connection. The poco goes through the batch path as
        /// a one-item sequence.
        /// </summary>
        public LegacyOptionTreePoco InsertOrUpdateLegacyOptionTree(LegacyOptionTreePoco poco)
        {
            // Returns null when the batch returned no row, which is the case when the stored
            // timestamp is newer than the poco's.
            return InsertOrUpdatePreparedLegacyOptionTree(poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Single-poco form on a connection the caller supplies. FirstOrDefault stops the iterator
        /// after the first row, which still runs its finally block and disposes the prepared
        /// command.
        /// </summary>
        public LegacyOptionTreePoco InsertOrUpdateLegacyOptionTree(IDatabaseConnection connection, LegacyOptionTreePoco poco)
        {
            return InsertOrUpdatePreparedLegacyOptionTree(connection, poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
        /// Batch form that owns its connection for the length of the call.
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> InsertOrUpdatePreparedLegacyOptionTree(IEnumerable<LegacyOptionTreePoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                // ToList is needed here. The called method is a lazy iterator, so without ToList
                // no SQL would run until after the using block had already disposed the
                // connection.
                return InsertOrUpdatePreparedLegacyOptionTree(connection, pocos).ToList();
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated, and the connection must stay
        /// open until enumeration ends. For each poco it reuses or rebuilds the prepared command,
        /// binds the values, executes, and yields the rows the batch returned.
        /// </summary>
        public IEnumerable<LegacyOptionTreePoco> InsertOrUpdatePreparedLegacyOptionTree(IDatabaseConnection connection, IEnumerable<LegacyOptionTreePoco> pocos)
        {
            // The command currently prepared, and the poco whose valid-property set it was built
            // for. Together they decide when the next poco can reuse the command.
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                foreach (var poco in pocos)
                {
                    // A new command is built for the first poco and whenever a poco's valid
                    // properties differ from those of the poco the command was built from. For
                    // example, pocos A(dcName), B(dcName) and C(dcName, dlKey) build two commands:
                    // one used for A and B, and another for C.
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        // The command for the previous property shape is no longer needed once it
                        // is replaced.
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        // The command is prepared once per shape, so the following pocos of the
                        // same shape only rebind values.
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }

                    // Values are bound only for valid properties, the same set the command was
                    // built with. Because the command is reused, a parameter not bound here still
                    // holds the value from the previous poco.
                    if (poco.GetIsValidFast(nameof(poco.idOptionTree)))
                    {
                        preparedCommand["@idOptionTree"] = poco.idOptionTree;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dcName)))
                    {
                        preparedCommand["@dcName"] = poco.dcName;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlPosition)))
                    {
                        preparedCommand["@dlPosition"] = poco.dlPosition;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlKey)))
                    {
                        preparedCommand["@dlKey"] = poco.dlKey;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlColumnWidth)))
                    {
                        preparedCommand["@dlColumnWidth"] = poco.dlColumnWidth;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlDescriptionHeight)))
                    {
                        preparedCommand["@dlDescriptionHeight"] = poco.dlDescriptionHeight;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlShowRestriction)))
                    {
                        preparedCommand["@dlShowRestriction"] = poco.dlShowRestriction;
                    }
                    if (poco.GetIsValidFast(nameof(poco.dlHelpContextID)))
                    {
                        preparedCommand["@dlHelpContextID"] = poco.dlHelpContextID;
                    }
                    if (poco.GetIsValidFast(nameof(poco.ResxKeyTitle)))
                    {
                        preparedCommand["@ResxKeyTitle"] = poco.ResxKeyTitle;
                    }
                    if (poco.GetIsValidFast(nameof(poco.ResxNameTitle)))
                    {
                        preparedCommand["@ResxNameTitle"] = poco.ResxNameTitle;
                    }
                    if (poco.GetIsValidFast(nameof(poco.ResxKeyImage)))
                    {
                        preparedCommand["@ResxKeyImage"] = poco.ResxKeyImage;
                    }
                    if (poco.GetIsValidFast(nameof(poco.ResxNameImage)))
                    {
                        preparedCommand["@ResxNameImage"] = poco.ResxNameImage;
                    }
                    if (poco.GetIsValidFast(nameof(poco.timestamp)))
                    {
                        preparedCommand["@timestamp"] = poco.timestamp;
                    }

                    // Each poco runs as its own execution of the prepared batch, so one poco's
                    // write result never depends on the next.
                    using (var dataReader = connection.ExecuteReader(preparedCommand))
                    {
                        // GetAll maps the table-variable rows into new pocos. ToList reads all of
                        // them before the first yield. Each yielded poco carries the values the
                        // database now holds, including an id and timestamp the database may have
                        // assigned.
                        foreach (var newPoco in GetAll<LegacyOptionTreePoco>(dataReader, IstOptionTree, CreateNewtOptionTreePoco).ToList())
                        {
                            yield return newPoco;
                        }
                    }
                }
            }
            finally
            {
                // Runs when enumeration finishes, when the consumer stops early and disposes the
                // enumerator, or when an exception is thrown. This releases whichever prepared
                // command is still held.
                if (preparedCommand != null)
                {
                    preparedCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a connection, hands the pocos to the overload that takes a connection, and
        /// disposes the connection when that call returns.
        /// </summary>
        public void DeletePreparedLegacyOptionTree(IEnumerable<LegacyOptionTreePoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                // The connection is disposed as soon as this call returns, so the called overload
                // has to finish its work before then.
                DeletePreparedLegacyOptionTree(connection, pocos);
            }
        }
    }
}

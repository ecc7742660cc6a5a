/*
 * Builds one T-SQL batch that inserts or updates a single SYSt_SettingDefinition row from a
 * SettingDefinitionPoco and returns the row as stored. It also provides public overloads that
 * route single pocos and connection-less calls to InsertOrUpdatePreparedSettingDefinition. The
 * builder writes only the columns the poco reports as set through GetIsValidFast, and uses the
 * same checks to decide which parameters to create. Every update is guarded by a RowVersion
 * comparison, so a row whose stored version is greater than the supplied one is left untouched.
 * Depending on the server's major version, the batch is either a MERGE or an UPDATE followed by a
 * conditional INSERT, and both end by writing the affected row into the table variable @tmpTab and
 * selecting it. The single-poco overloads wrap the poco with AsEnumerable and take FirstOrDefault
 * of the result, while the connection-less overload opens its own connection and materializes the
 * results before disposing it.
 */
namespace Daltetec.Framework.Server.Modules.BasicServices
{
	using Daltetec.Framework.Shared.Core.BasicServices.Settings;
	using Daltetec.Framework.Server.Core.DataLayerInterfaces;
	using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Data;
	using System.Text;
	using Daltetec.Framework.Shared.Core.SharedFunctions;
	
	/// <summary>
	/// Data access functions for the <see cref="SettingDefinitionPoco"/> objects.
	/// </summary>
	public abstract partial class SettingDataLayerBase
	{
		#region Commands
		/// <summary>
		/// The poco is consulted only through GetIsValidFast, so the returned command carries the
		/// statement's shape and parameter definitions but none of the poco's field values. The
		/// shape differs from poco to poco: two pocos with different valid fields produce different
		/// SQL text and different parameter lists.
		/// </summary>
		private static IDatabaseCommand CreateInsertOrUpdateCommand(
			IDatabaseConnection connection, 
			SettingDefinitionPoco poco)
		{
			// sb accumulates the whole batch. required is a separator flag: false means the next
			// item is the first in its comma list and gets no leading ", ". It is set true after
			// each item and reset to false before each new list. For example, with only
			// DisplayNameKey and SortId valid, the MERGE source becomes "@DisplayNameKey AS
			// [DisplayNameKey], @SortId AS [SortId], @RowVersion AS [RowVersion]".
			var sb = new StringBuilder();
			bool required = false;
			// @tmpTab receives the OUTPUT rows of both branches and is filled by position. Its
			// column order must therefore match every OUTPUT list exactly, so adding a table
			// column means extending this declaration and all three OUTPUT lists at the same
			// position. Declaring it before either branch lets one final SELECT return the stored
			// row whether it came from an update or an insert.
			sb.Append($"DECLARE @tmpTab table(");
			sb.Append($"[SYSt_SettingDefinition_Id] uniqueidentifier");
			sb.Append($",[SYSt_SettingCategory_Id] uniqueidentifier");
			sb.Append($",[DisplayNameKey] varchar(255)");
			sb.Append($",[DisplayNameBaseKey] varchar(255)");
			sb.Append($",[DescriptionKey] varchar(255)");
			sb.Append($",[DescriptionBaseKey] varchar(255)");
			sb.Append($",[ControlType] varchar(128)");
			sb.Append($",[ValidScopes] int");
			sb.Append($",[SortId] int");
			sb.Append($",[RegExp] varchar(MAX)");
			sb.Append($",[EditMask] varchar(128)");
			sb.Append($",[CustomDialogAction] varchar(128)");
			sb.Append($",[CustomValidationFunc] varchar(128)");
			// RowVersion is read back through OUTPUT but is never assigned by any SET, INSERT or
			// VALUES list in either branch, so the value returned is whatever the table holds
			// after the statement.
			sb.Append($",[RowVersion] binary(8)");
			sb.Append($"); ");
			// GetDatabaseVersion is asked once per command build. A major version of 10 or above
			// gets a single MERGE statement; any lower version takes the else branch, which
			// reaches the same @tmpTab result with a separate UPDATE and INSERT.
			if (connection.GetDatabaseVersion().Major >= 10)
			{
	            // The MERGE source is a one-row derived table built from the parameters and
	            // aliased [source], so the ON, SET and INSERT clauses can refer to its columns by
	            // the table's own column names.
	            sb.Append($"MERGE [dbo].[SYSt_SettingDefinition] ");
	            sb.Append("USING (SELECT ");
	            // This path needs the poco's id marked valid, because the ON clause below always
	            // reads [source].[SYSt_SettingDefinition_Id] and that column exists only when this
	            // check adds it.
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                // Each parameter is aliased to its column name, which is what lets the SET
	                // clause below write source.[ColumnName] for every field.
	                sb.Append($"@SYSt_SettingDefinition_Id AS [SYSt_SettingDefinition_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SYSt_SettingCategory_Id AS [SYSt_SettingCategory_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameKey AS [DisplayNameKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameBaseKey AS [DisplayNameBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionKey AS [DescriptionKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionBaseKey AS [DescriptionBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ControlType)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ControlType AS [ControlType]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ValidScopes AS [ValidScopes]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SortId)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SortId AS [SortId]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.RegExp)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@RegExp AS [RegExp]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.EditMask)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@EditMask AS [EditMask]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomDialogAction AS [CustomDialogAction]");
	                required = true;
	            }
	            // CustomValidationFunc is the last optional field. Every source, INSERT and VALUES
	            // list in both branches checks the same thirteen fields in this order, and the SET
	            // lists check the same fields minus the id.
	            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomValidationFunc AS [CustomValidationFunc]");
	                required = true;
	            }
	            // @RowVersion is appended unconditionally because the WHEN MATCHED condition
	            // always compares against source.[RowVersion]. The separator check still applies,
	            // so with no optional field valid, the source is just "@RowVersion AS
	            // [RowVersion]".
	            sb.Append(required ? ", " : "");
	            sb.Append($"@RowVersion AS [RowVersion]");
	            required = true;
	            sb.Append($") [source] ");
	            // Rows are matched by id only; the version check sits in WHEN MATCHED rather than
	            // ON. A row with the same id but a newer stored version therefore still counts as
	            // matched, which means it is neither updated nor inserted as a duplicate.
	            sb.Append($" ON [dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = [source].[SYSt_SettingDefinition_Id]");
	            // binary(8) values compare byte by byte, so the update runs when the stored
	            // version is equal to or older than the supplied one. For example, stored
	            // 0x00000000000007D1 against supplied 0x00000000000007D0 skips the update, OUTPUT
	            // produces no row and the final SELECT returns nothing.
	            sb.Append($" WHEN MATCHED AND [dbo].[SYSt_SettingDefinition].[RowVersion] <= source.[RowVersion]");
	            sb.Append($" THEN UPDATE SET ");
	            // The separator flag is reset for the SET list. This list skips the id because it
	            // is the match key, and any field the poco does not mark valid keeps its stored
	            // value.
	            required = false;
	 			if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	 			{
					sb.Append(required ? ", " : "");
	                // Each assignment reads from [source], so the new value is the matching
	                // parameter carried through the derived table.
	                sb.Append($"[SYSt_SettingCategory_Id] = source.[SYSt_SettingCategory_Id]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[DisplayNameKey] = source.[DisplayNameKey]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[DisplayNameBaseKey] = source.[DisplayNameBaseKey]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[DescriptionKey] = source.[DescriptionKey]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[DescriptionBaseKey] = source.[DescriptionBaseKey]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.ControlType)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[ControlType] = source.[ControlType]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[ValidScopes] = source.[ValidScopes]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.SortId)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[SortId] = source.[SortId]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.RegExp)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[RegExp] = source.[RegExp]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.EditMask)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[EditMask] = source.[EditMask]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[CustomDialogAction] = source.[CustomDialogAction]");
	            	required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	 			{
					sb.Append(required ? ", " : "");
	                sb.Append($"[CustomValidationFunc] = source.[CustomValidationFunc]");
	            	required = true;
	            }
	            // Only valid fields are named in the INSERT list, so any omitted column receives
	            // whatever the table supplies for a column left out of an INSERT.
	            sb.Append($" WHEN NOT MATCHED THEN INSERT(");
	            required = false;
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[SYSt_SettingDefinition_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[SYSt_SettingCategory_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[DisplayNameKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[DisplayNameBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[DescriptionKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[DescriptionBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ControlType)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[ControlType]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[ValidScopes]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SortId)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[SortId]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.RegExp)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[RegExp]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.EditMask)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[EditMask]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[CustomDialogAction]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"[CustomValidationFunc]");
	                required = true;
	            }
	            // The VALUES list repeats the same checks in the same order as the column list
	            // above, so the nth value lands in the nth column. Reordering one list without the
	            // other would shift values into the wrong columns.
	            sb.Append($") VALUES (");
	            required = false;
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SYSt_SettingDefinition_Id");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SYSt_SettingCategory_Id");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameBaseKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionBaseKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ControlType)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ControlType");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ValidScopes");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SortId)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SortId");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.RegExp)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@RegExp");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.EditMask)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@EditMask");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomDialogAction");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomValidationFunc");
	                required = true;
	            }
	            // In a MERGE, Inserted holds the new row image and Deleted the old one. COALESCE
	            // takes the inserted value and falls back to the deleted one, so one OUTPUT list
	            // covers both the update case and the insert case, where every Deleted column is
	            // NULL.
	            sb.Append($") OUTPUT ");
				sb.Append($"COALESCE(Inserted.[SYSt_SettingDefinition_Id], Deleted.[SYSt_SettingDefinition_Id]) AS [SYSt_SettingDefinition_Id]");
				sb.Append($",COALESCE(Inserted.[SYSt_SettingCategory_Id], Deleted.[SYSt_SettingCategory_Id]) AS [SYSt_SettingCategory_Id]");
				sb.Append($",COALESCE(Inserted.[DisplayNameKey], Deleted.[DisplayNameKey]) AS [DisplayNameKey]");
				sb.Append($",COALESCE(Inserted.[DisplayNameBaseKey], Deleted.[DisplayNameBaseKey]) AS [DisplayNameBaseKey]");
				sb.Append($",COALESCE(Inserted.[DescriptionKey], Deleted.[DescriptionKey]) AS [DescriptionKey]");
				sb.Append($",COALESCE(Inserted.[DescriptionBaseKey], Deleted.[DescriptionBaseKey]) AS [DescriptionBaseKey]");
				sb.Append($",COALESCE(Inserted.[ControlType], Deleted.[ControlType]) AS [ControlType]");
				sb.Append($",COALESCE(Inserted.[ValidScopes], Deleted.[ValidScopes]) AS [ValidScopes]");
				sb.Append($",COALESCE(Inserted.[SortId], Deleted.[SortId]) AS [SortId]");
				sb.Append($",COALESCE(Inserted.[RegExp], Deleted.[RegExp]) AS [RegExp]");
				sb.Append($",COALESCE(Inserted.[EditMask], Deleted.[EditMask]) AS [EditMask]");
				sb.Append($",COALESCE(Inserted.[CustomDialogAction], Deleted.[CustomDialogAction]) AS [CustomDialogAction]");
				sb.Append($",COALESCE(Inserted.[CustomValidationFunc], Deleted.[CustomValidationFunc]) AS [CustomValidationFunc]");
				sb.Append($",COALESCE(Inserted.[RowVersion], Deleted.[RowVersion]) AS [RowVersion]");
	            // OUTPUT INTO fills @tmpTab in its declared column order. The SELECT then returns
	            // one row after an insert or update, and none when the version check skipped the
	            // update.
	            sb.Append($" INTO @tmpTab; ");
	            sb.Append($"SELECT * FROM @tmpTab; ");
	        }
	        else
	        {
	            // This is the fallback for older servers. It first tries an update guarded by id
	            // and version, then inserts only if nothing was updated and no row with that id
	            // exists.
	            sb.Append($" UPDATE [dbo].[SYSt_SettingDefinition] SET ");
	            required = false;
	 			// As in the MERGE branch, only valid fields are assigned and the id is never
	 			// changed; it is used only to find the row in the WHERE clause below.
	 			if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[SYSt_SettingCategory_Id] = @SYSt_SettingCategory_Id");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[DisplayNameKey] = @DisplayNameKey");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[DisplayNameBaseKey] = @DisplayNameBaseKey");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[DescriptionKey] = @DescriptionKey");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[DescriptionBaseKey] = @DescriptionBaseKey");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.ControlType)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[ControlType] = @ControlType");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[ValidScopes] = @ValidScopes");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.SortId)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[SortId] = @SortId");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.RegExp)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[RegExp] = @RegExp");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.EditMask)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[EditMask] = @EditMask");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[CustomDialogAction] = @CustomDialogAction");
					required = true;
	            }
	 			if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	 			{
					sb.Append(required ? ", " : "");
					sb.Append($"[dbo].[SYSt_SettingDefinition].[CustomValidationFunc] = @CustomValidationFunc");
					required = true;
	            }
	            // In an UPDATE, Inserted exposes the values after the change, so @tmpTab receives
	            // the row as stored, including its current RowVersion.
	            sb.Append($" OUTPUT ");
				sb.Append($"Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
				sb.Append($",Inserted.[SYSt_SettingCategory_Id] AS [SYSt_SettingCategory_Id]");
				sb.Append($",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
				sb.Append($",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
				sb.Append($",Inserted.[DescriptionKey] AS [DescriptionKey]");
				sb.Append($",Inserted.[DescriptionBaseKey] AS [DescriptionBaseKey]");
				sb.Append($",Inserted.[ControlType] AS [ControlType]");
				sb.Append($",Inserted.[ValidScopes] AS [ValidScopes]");
				sb.Append($",Inserted.[SortId] AS [SortId]");
				sb.Append($",Inserted.[RegExp] AS [RegExp]");
				sb.Append($",Inserted.[EditMask] AS [EditMask]");
				sb.Append($",Inserted.[CustomDialogAction] AS [CustomDialogAction]");
				sb.Append($",Inserted.[CustomValidationFunc] AS [CustomValidationFunc]");
				sb.Append($",Inserted.[RowVersion] AS [RowVersion]");
	            // The OUTPUT INTO clause sits between SET and WHERE, as UPDATE syntax requires,
	            // and writes one @tmpTab row per updated row.
	            sb.Append($" INTO @tmpTab ");
				// Unlike the column lists, this WHERE clause names @SYSt_SettingDefinition_Id and
				// @RowVersion without a validity check. With the version condition, a row whose
				// stored version is newer than @RowVersion is not updated and adds nothing to
				// @tmpTab.
				sb.Append($" WHERE [dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id");
				sb.Append($" AND [dbo].[SYSt_SettingDefinition].[RowVersion] <= @RowVersion");
				sb.Append("; ");
				// The insert runs only when the update output no row and no row with this id
				// exists. Both checks are needed because an empty @tmpTab also results from an
				// existing row with a newer version, and that row must not be inserted again. For
				// example, if the stored version is newer, the update matches nothing, the second
				// count is 1, the insert is skipped and the SELECT returns zero rows.
				sb.Append($" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
				sb.Append($" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[SYSt_SettingDefinition] ");
				sb.Append($" WHERE [dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id");
				// This parenthesis closes the second count subquery. Without BEGIN and END, the IF
				// governs only the single INSERT statement that follows.
				sb.Append($")");
				// The INSERT column list is built from the same checks as the VALUES list further
				// down, field by field and in the same order.
				sb.Append($"INSERT INTO [dbo].[SYSt_SettingDefinition](");
	            required = false;
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[SYSt_SettingCategory_Id]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[DisplayNameKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[DisplayNameBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[DescriptionKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[DescriptionBaseKey]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ControlType)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[ControlType]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[ValidScopes]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SortId)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[SortId]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.RegExp)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[RegExp]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.EditMask)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[EditMask]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[CustomDialogAction]");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append("[dbo].[SYSt_SettingDefinition].[CustomValidationFunc]");
	                required = true;
	            }
	            // The OUTPUT clause of an INSERT must come between the column list and VALUES,
	            // which is why it is emitted here rather than after the values.
	            sb.Append($") OUTPUT ");
				sb.Append($"Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
				sb.Append($",Inserted.[SYSt_SettingCategory_Id] AS [SYSt_SettingCategory_Id]");
				sb.Append($",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
				sb.Append($",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
				sb.Append($",Inserted.[DescriptionKey] AS [DescriptionKey]");
				sb.Append($",Inserted.[DescriptionBaseKey] AS [DescriptionBaseKey]");
				sb.Append($",Inserted.[ControlType] AS [ControlType]");
				sb.Append($",Inserted.[ValidScopes] AS [ValidScopes]");
				sb.Append($",Inserted.[SortId] AS [SortId]");
				sb.Append($",Inserted.[RegExp] AS [RegExp]");
				sb.Append($",Inserted.[EditMask] AS [EditMask]");
				sb.Append($",Inserted.[CustomDialogAction] AS [CustomDialogAction]");
				sb.Append($",Inserted.[CustomValidationFunc] AS [CustomValidationFunc]");
				sb.Append($",Inserted.[RowVersion] AS [RowVersion]");
	            sb.Append($" INTO @tmpTab ");
	            // The values repeat the column-list checks in the same order so that positions
	            // line up.
	            sb.Append($"VALUES (");
	            required = false;
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SYSt_SettingDefinition_Id");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SYSt_SettingCategory_Id");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DisplayNameBaseKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@DescriptionBaseKey");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ControlType)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ControlType");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@ValidScopes");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.SortId)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@SortId");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.RegExp)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@RegExp");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.EditMask)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@EditMask");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomDialogAction");
	                required = true;
	            }
	            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
	            {
	                sb.Append(required ? ", " : "");
	                sb.Append($"@CustomValidationFunc");
	                required = true;
	            }
	            sb.Append($"); ");
	            // Returns whichever row the update or insert wrote to @tmpTab, or no row when both
	            // were skipped.
	            sb.Append($"SELECT * FROM @tmpTab;");
	        }
	        // Parameters are created under the same GetIsValidFast checks as the SQL text, so a
	        // field left invalid appears neither in the text's column and value lists nor in this
	        // list.
	        var parameters = new List<DbParameter>();
            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingDefinition_Id)))
            {
                // 16 matches the byte width of the uniqueidentifier column declared in @tmpTab;
                // the category id below uses the same width.
                parameters.Add(connection.CreateParameter(
                	"@SYSt_SettingDefinition_Id",
                	DbType.Guid,
                	16,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.SYSt_SettingCategory_Id)))
            {
                parameters.Add(connection.CreateParameter(
                	"@SYSt_SettingCategory_Id",
                	DbType.Guid,
                	16,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.DisplayNameKey)))
            {
                // 255 mirrors the varchar(255) width declared for this column in @tmpTab.
                // DisplayNameKey, DisplayNameBaseKey, DescriptionKey and DescriptionBaseKey all
                // share that width.
                parameters.Add(connection.CreateParameter(
                	"@DisplayNameKey",
                	DbType.String,
                	255,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.DisplayNameBaseKey)))
            {
                parameters.Add(connection.CreateParameter(
                	"@DisplayNameBaseKey",
                	DbType.String,
                	255,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.DescriptionKey)))
            {
                parameters.Add(connection.CreateParameter(
                	"@DescriptionKey",
                	DbType.String,
                	255,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.DescriptionBaseKey)))
            {
                parameters.Add(connection.CreateParameter(
                	"@DescriptionBaseKey",
                	DbType.String,
                	255,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.ControlType)))
            {
                // 128 mirrors varchar(128), the width declared for ControlType, EditMask,
                // CustomDialogAction and CustomValidationFunc.
                parameters.Add(connection.CreateParameter(
                	"@ControlType",
                	DbType.String,
                	128,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.ValidScopes)))
            {
                // 4 is the byte width of an Int32, and 10 is the number of digits in its largest
                // value, 2147483647. SortId below uses the same pair.
                parameters.Add(connection.CreateParameter(
                	"@ValidScopes",
                	DbType.Int32,
                	4,
                	10,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.SortId)))
            {
                parameters.Add(connection.CreateParameter(
                	"@SortId",
                	DbType.Int32,
                	4,
                	10,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.RegExp)))
            {
                // -1 pairs with the varchar(MAX) column declared for RegExp, rather than a fixed
                // width like the other strings.
                parameters.Add(connection.CreateParameter(
                	"@RegExp",
                	DbType.String,
                	-1,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.EditMask)))
            {
                parameters.Add(connection.CreateParameter(
                	"@EditMask",
                	DbType.String,
                	128,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.CustomDialogAction)))
            {
                parameters.Add(connection.CreateParameter(
                	"@CustomDialogAction",
                	DbType.String,
                	128,
                	0,
                	0));
            }
            if(poco.GetIsValidFast(nameof(poco.CustomValidationFunc)))
            {
                parameters.Add(connection.CreateParameter(
                	"@CustomValidationFunc",
                	DbType.String,
                	128,
                	0,
                	0));
            }
            // This parameter is added unconditionally because both branches reference @RowVersion
            // without a validity check.
            parameters.Add(connection.CreateParameter(
            	"@RowVersion",
            	DbType.Binary,
            	8,
            	0,
            	0));
            // The command is returned unexecuted, as plain text with the collected parameters,
            // bound to the connection that created it.
            return connection.CreateCommand(sb.ToString(),
            	CommandType.Text,
                parameters.ToArray());
        }
		#endregion
		#region InsertOrUpdateSettingDefinition functions
		/// <summary>
		/// Inserts or updates an instance of the <see cref="SettingDefinitionPoco"/> class.
		/// </summary>
		/// <param name="poco">The poco to insert or update.</param>
		/// <returns>The saved poco.</returns>
		public SettingDefinitionPoco InsertOrUpdateSettingDefinition(SettingDefinitionPoco poco)
		{
			// Wraps the single poco in a one-element sequence and delegates to the batch overload.
			// FirstOrDefault yields null if that overload returns no pocos.
			return InsertOrUpdatePreparedSettingDefinition(poco.AsEnumerable()).FirstOrDefault();
		}
	
		/// <summary>
		/// Inserts or updates an instance of the <see cref="SettingDefinitionPoco"/> class.
		/// </summary>
		/// <param name="connection">The connection to the database.</param>
		/// <param name="poco">The poco to insert or update.</param>				
		/// <returns>The saved poco.</returns>
		public SettingDefinitionPoco InsertOrUpdateSettingDefinition(IDatabaseConnection connection, SettingDefinitionPoco poco)
		{
			// Same as the overload above but on a caller-supplied connection, which this method
			// neither opens nor disposes.
			return InsertOrUpdatePreparedSettingDefinition(connection, poco.AsEnumerable()).FirstOrDefault();
		}
		
		/// <summary>
		/// Inserts or updates multiple instances of the <see cref="SettingDefinitionPoco"/> class.
		/// </summary>
		/// <param name="pocos">The list of poco objects to update in the database.</param>
		/// <returns>The updated pocos.</returns>
		public IEnumerable<SettingDefinitionPoco> InsertOrUpdatePreparedSettingDefinition(IEnumerable<SettingDefinitionPoco> pocos)
		{
			// The connection lives only for this call and is disposed when the using block ends.
			using(var connection = DatabaseConnectionsManager.CreateConnection())
			{
				// ToList forces every result to be produced before the using block disposes the
				// connection. Returning a lazily evaluated sequence directly would let enumeration
				// run after disposal.
				return InsertOrUpdatePreparedSettingDefinition(connection, pocos).ToList();
			}
		}
		#endregion
	}
}

/*
 * Writes and deletes rows of the SYSt_SettingDropDownValue table and maps rows of the
 * SYSt_HelpTopic table. For writes, CreateInsertOrUpdateCommand builds upsert SQL from only the
 * poco properties marked valid. InsertOrUpdatePreparedSettingDropDownValue reuses one prepared
 * command for consecutive pocos that share the same valid-property set, fills its parameters and
 * yields the rows the database reports back. The HelpTopic members turn reader rows into
 * HelpTopicPoco objects, optionally limited to a template's valid properties, and build the
 * matching column lists and cached column metadata.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using System.Data.Common;
using System.ServiceModel;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using SharedF = Daltetec.Framework.Shared.Core;
using DaltetecServerInfra = Daltetec.Framework.Server.Core.Infrastructure;
using DaltetecServerInfraDataAccess = Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using DaltetecServerInfraBlInterface = Daltetec.Framework.Server.Core.Infrastructure.BusinessLogic.Interfaces;
using DaltetecServerInfraDataLayerInterface = Daltetec.Framework.Server.Core.Infrastructure.BusinessLogic.Interfaces.DataLayer;
using DaltetecServerInfraBlBase = Daltetec.Framework.Server.Core.Infrastructure.BusinessLogic;
using DaltetecServerInfraBlBaseHelper = Daltetec.Framework.Server.Core.Infrastructure.BusinessLogic.BusinessLayerBaseHelper;
using DaltetecServerInfraPl = Daltetec.Framework.Server.Core.Infrastructure.ProcessLogger;
using DataLayerInterfaces = Daltetec.Framework.Server.Core.DataLayerInterfaces;
using DaltetecFramework = Daltetec.Framework.Server.Core;
using DaltetecFrameworkBl = Daltetec.Framework.Server.Core.BusinessLogic;
using DaltetecFrameworkAc = Daltetec.Framework.Shared.Core.AccessControl;
using DaltetecFwLinqExtensions = Daltetec.Framework.Shared.Core.SharedFunctions.DaltetecFwLinqExtensions;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
	
	public abstract partial class SettingDataLayerBase
	{
		#region SettingDropDownValue
		
		static DaltetecServerInfraDataAccess.IDatabaseCommand CreateInsertOrUpdateCommand(DaltetecServerInfraDataAccess.IDatabaseConnection connection, SharedF.BasicServices.Settings.SettingDropDownValuePoco poco)
		{
			// Shared separator flag: each column list resets it, so the first entry gets no
			// leading comma and later entries get ", ".
			var sb = new StringBuilder();
			var validPropertyFound = false;
			
			// The table variable always holds all seven columns, because both branches OUTPUT
			// every column regardless of which properties are valid.
			sb.Append("DECLARE @tmpTab table(");
			
			sb.Append("[SYSt_SettingDropDownValue_Id] uniqueidentifier");
			
			sb.Append(",[SYSt_SettingDefinition_Id] uniqueidentifier");
			
			sb.Append(",[SettingValue] nvarchar(MAX)");
			
			sb.Append(",[DisplayNameKey] varchar(255)");
			
			sb.Append(",[DisplayNameBaseKey] varchar(255)");
			
			sb.Append(",[SortId] int");
			
			sb.Append(",[RowVersion] binary(8)");
			
			sb.Append("); ");
			
			// MERGE is used when the server reports major version 10 or higher; older servers take
			// the UPDATE-then-INSERT branch below.
			if (connection.GetDatabaseVersion().Major >= 10)
			{
				sb.Append("MERGE [dbo].[SYSt_SettingDropDownValue] ");
				sb.Append("USING (SELECT ");
			
				// The source row exposes each valid parameter under its column name, so the UPDATE
				// SET and ON clauses can refer to source.[Column].
				if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDropDownValue_Id AS [SYSt_SettingDropDownValue_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDefinition_Id AS [SYSt_SettingDefinition_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SettingValue AS [SettingValue]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameKey AS [DisplayNameKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameBaseKey AS [DisplayNameBaseKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SortId AS [SortId]");
					validPropertyFound = true;
				}
			
				// RowVersion is always part of the source row because the WHEN MATCHED condition
				// compares it, even when no other property follows.
				sb.Append(validPropertyFound ? ", " : "");
				sb.Append("@RowVersion AS [RowVersion]");
				validPropertyFound = true;
			
				sb.Append(") [source] ");
				sb.Append(" ON [dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = [source].[SYSt_SettingDropDownValue_Id]");
				// Optimistic concurrency: an existing row is only updated when its stored
				// RowVersion is less than or equal to the supplied one. If the stored version is
				// newer, the MERGE neither updates nor inserts, so OUTPUT writes nothing and the
				// caller gets no row for this poco.
				sb.Append(" WHEN MATCHED AND [dbo].[SYSt_SettingDropDownValue].[RowVersion] <= source.[RowVersion]");
				sb.Append(" THEN UPDATE SET ");
				
				validPropertyFound = false;
			
				// The id is left out of SET because it is the match key. Only the other valid
				// properties are overwritten.
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SYSt_SettingDefinition_Id] = source.[SYSt_SettingDefinition_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SettingValue] = source.[SettingValue]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[DisplayNameKey] = source.[DisplayNameKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[DisplayNameBaseKey] = source.[DisplayNameBaseKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SortId] = source.[SortId]");
					validPropertyFound = true;
				}
				
				// RowVersion is not in the INSERT list, so the new row's RowVersion comes from the
				// table rather than from @RowVersion.
				sb.Append(" WHEN NOT MATCHED THEN INSERT(");
				
				validPropertyFound = false;
			
				if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SYSt_SettingDropDownValue_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SYSt_SettingDefinition_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SettingValue]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[DisplayNameKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[DisplayNameBaseKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[SortId]");
					validPropertyFound = true;
				}
			
				sb.Append(") VALUES (");
				
				validPropertyFound = false;
			
				if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDropDownValue_Id");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDefinition_Id");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SettingValue");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameBaseKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SortId");
					validPropertyFound = true;
				}
			
				// OUTPUT reports the row after the write. Inserted carries the new values for both
				// insert and update, and COALESCE only falls back to the Deleted (pre-update)
				// value where the Inserted value is NULL.
				sb.Append(") OUTPUT ");
				
				sb.Append("COALESCE(Inserted.[SYSt_SettingDropDownValue_Id], Deleted.[SYSt_SettingDropDownValue_Id]) AS [SYSt_SettingDropDownValue_Id]");
				
				sb.Append(",COALESCE(Inserted.[SYSt_SettingDefinition_Id], Deleted.[SYSt_SettingDefinition_Id]) AS [SYSt_SettingDefinition_Id]");
				
				sb.Append(",COALESCE(Inserted.[SettingValue], Deleted.[SettingValue]) AS [SettingValue]");
				
				sb.Append(",COALESCE(Inserted.[DisplayNameKey], Deleted.[DisplayNameKey]) AS [DisplayNameKey]");
				
				sb.Append(",COALESCE(Inserted.[DisplayNameBaseKey], Deleted.[DisplayNameBaseKey]) AS [DisplayNameBaseKey]");
				
				sb.Append(",COALESCE(Inserted.[SortId], Deleted.[SortId]) AS [SortId]");
				
				sb.Append(",COALESCE(Inserted.[RowVersion], Deleted.[RowVersion]) AS [RowVersion]");
				
				// Capturing OUTPUT into @tmpTab and then selecting from it returns the written row
				// as an ordinary result set for the reader.
				sb.Append(" INTO @tmpTab; ");
				sb.Append("SELECT * FROM @tmpTab; ");
			}
			else
			{
				// Fallback without MERGE: first try an UPDATE guarded by the same id and
				// RowVersion conditions, recording any updated row in @tmpTab.
				sb.Append(" UPDATE [dbo].[SYSt_SettingDropDownValue] SET ");
				
				validPropertyFound = false;
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SettingValue] = @SettingValue");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[DisplayNameKey] = @DisplayNameKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[DisplayNameBaseKey] = @DisplayNameBaseKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SortId] = @SortId");
					validPropertyFound = true;
				}
			
				sb.Append(" OUTPUT ");
			
				sb.Append("Inserted.[SYSt_SettingDropDownValue_Id] AS [SYSt_SettingDropDownValue_Id]");
			
				sb.Append(",Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
			
				sb.Append(",Inserted.[SettingValue] AS [SettingValue]");
			
				sb.Append(",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
			
				sb.Append(",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
			
				sb.Append(",Inserted.[SortId] AS [SortId]");
			
				sb.Append(",Inserted.[RowVersion] AS [RowVersion]");
			
				sb.Append(" INTO @tmpTab ");
				sb.Append(" WHERE [dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = @SYSt_SettingDropDownValue_Id");
				// Same concurrency rule as the MERGE path: a stored RowVersion newer than
				// @RowVersion makes the UPDATE affect no rows.
				sb.Append(" AND [dbo].[SYSt_SettingDropDownValue].[RowVersion] <= @RowVersion");
				sb.Append("; ");

				// Insert only when the UPDATE wrote nothing and no row with this id exists. A row
				// that exists but failed the version check is therefore neither updated nor
				// re-inserted, and @tmpTab stays empty.
				sb.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
				sb.Append(" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[SYSt_SettingDropDownValue] ");
				sb.Append(" WHERE [dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = @SYSt_SettingDropDownValue_Id");
				sb.Append(")");
				// Column names in this INSERT list are written table-qualified, unlike the
				// unqualified list in the MERGE branch.
				sb.Append("INSERT INTO [dbo].[SYSt_SettingDropDownValue](");
				
				validPropertyFound = false;
			
				if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDefinition_Id]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SettingValue]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[DisplayNameKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[DisplayNameBaseKey]");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("[dbo].[SYSt_SettingDropDownValue].[SortId]");
					validPropertyFound = true;
				}
				
				sb.Append(") OUTPUT ");
			
				sb.Append("Inserted.[SYSt_SettingDropDownValue_Id] AS [SYSt_SettingDropDownValue_Id]");
			
				sb.Append(",Inserted.[SYSt_SettingDefinition_Id] AS [SYSt_SettingDefinition_Id]");
			
				sb.Append(",Inserted.[SettingValue] AS [SettingValue]");
			
				sb.Append(",Inserted.[DisplayNameKey] AS [DisplayNameKey]");
			
				sb.Append(",Inserted.[DisplayNameBaseKey] AS [DisplayNameBaseKey]");
			
				sb.Append(",Inserted.[SortId] AS [SortId]");
			
				sb.Append(",Inserted.[RowVersion] AS [RowVersion]");
			
				// The new row is written into @tmpTab, so the final SELECT returns it exactly as
				// the UPDATE path would have.
				sb.Append(" INTO @tmpTab ");
				sb.Append("VALUES (");
				
				validPropertyFound = false;
			
				if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDropDownValue_Id");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SYSt_SettingDefinition_Id");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SettingValue")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SettingValue");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@DisplayNameBaseKey");
					validPropertyFound = true;
				}
			
				if (poco.GetIsValidFast("SortId")) 
				{
					sb.Append(validPropertyFound ? ", " : "");
					sb.Append("@SortId");
					validPropertyFound = true;
				}
				
				sb.Append("); ");
				sb.Append("SELECT * FROM @tmpTab;");
			}
			
			// Parameters are added under exactly the validity checks used for the SQL text, so
			// every @name referenced in the statement for a valid property has a parameter.
			var parameters = new List<System.Data.Common.DbParameter>();
			
			if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
				parameters.Add(connection.CreateParameter("@SYSt_SettingDropDownValue_Id", System.Data.DbType.Guid, 16, 0, 0));
							
			if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
				parameters.Add(connection.CreateParameter("@SYSt_SettingDefinition_Id", System.Data.DbType.Guid, 16, 0, 0));
							
			// A size of -1 gives an unlimited-length string parameter, matching the nvarchar(MAX)
			// column in @tmpTab.
			if (poco.GetIsValidFast("SettingValue")) 
				parameters.Add(connection.CreateParameter("@SettingValue", System.Data.DbType.String, -1, 0, 0));
							
			// A size of 255 matches the varchar(255) width declared for this column in @tmpTab.
			if (poco.GetIsValidFast("DisplayNameKey")) 
				parameters.Add(connection.CreateParameter("@DisplayNameKey", System.Data.DbType.String, 255, 0, 0));
							
			if (poco.GetIsValidFast("DisplayNameBaseKey")) 
				parameters.Add(connection.CreateParameter("@DisplayNameBaseKey", System.Data.DbType.String, 255, 0, 0));
							
			// Int32 with size 4 and precision 10 covers the full range of the int SortId column.
			if (poco.GetIsValidFast("SortId")) 
				parameters.Add(connection.CreateParameter("@SortId", System.Data.DbType.Int32, 4, 10, 0));
							
			// RowVersion is always added, because both branches compare against @RowVersion
			// whichever other properties are valid.
			parameters.Add(connection.CreateParameter("@RowVersion", System.Data.DbType.Binary, 8, 0, 0));
			
			return connection.CreateCommand(sb.ToString(), System.Data.CommandType.Text, parameters.ToArray());
		}
		
		
		/// <summary>
		/// Writes a single poco on a new connection. FirstOrDefault returns null when the database
		/// reported no row, for example when the concurrency check rejected the update.
		/// </summary>
		public SharedF.BasicServices.Settings.SettingDropDownValuePoco InsertOrUpdateSettingDropDownValue(SharedF.BasicServices.Settings.SettingDropDownValuePoco poco)
		{
			return InsertOrUpdatePreparedSettingDropDownValue(poco.AsEnumerable()).FirstOrDefault();
		}

		/// <summary>
		/// Same as the single-poco overload, but on the caller's connection. FirstOrDefault stops
		/// the lazy iterator after its first item, and its finally block then disposes the prepared
		/// command.
		/// </summary>
		public SharedF.BasicServices.Settings.SettingDropDownValuePoco InsertOrUpdateSettingDropDownValue(DaltetecServerInfraDataAccess.IDatabaseConnection connection, SharedF.BasicServices.Settings.SettingDropDownValuePoco poco)
		{
			return InsertOrUpdatePreparedSettingDropDownValue(connection, poco.AsEnumerable()).FirstOrDefault();
		}

		/// <summary>
		/// ToList forces the lazy iterator to run completely while the connection is still open.
		/// Returning the iterator directly would run it only after the using block had disposed the
		/// connection.
		/// </summary>
		public IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> InsertOrUpdatePreparedSettingDropDownValue(IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> pocos)
		{
			using (var connection = DatabaseConnectionsManager.CreateConnection())
			{
				return InsertOrUpdatePreparedSettingDropDownValue(connection, pocos).ToList();
			}
		}

		/// <summary>
		/// An iterator: nothing runs until the caller enumerates, and the connection must stay open
		/// for the whole enumeration. Each poco produces zero or one output row. Example: pocos A
		/// and B with all properties valid, then C with only id and SortId valid, builds and
		/// prepares a command for A, reuses it for B, and rebuilds it for C.
		/// </summary>
		public IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> InsertOrUpdatePreparedSettingDropDownValue(DaltetecServerInfraDataAccess.IDatabaseConnection connection, IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> pocos)
		{
			DaltetecServerInfraDataAccess.IDatabaseCommand preparedCommand = null;
			PocoBase preparedPoco = null;
			
			try
			{
				foreach (var poco in pocos)
				{
					// A new command is built and prepared only for the first poco or when the
					// valid-property set changes. Otherwise the already prepared SQL and parameter
					// list fit this poco as well.
					if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
					{
						// The previous command is disposed before being replaced, so at most one
						// prepared command is alive at a time.
						preparedCommand?.Dispose();
						preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
						preparedCommand.Prepare();
						preparedPoco = poco;
					}
	
					// An empty id is replaced by a new Guid for this write only. The poco itself
					// keeps Guid.Empty, and the generated id reaches the caller through the
					// returned row.
					if (poco.GetIsValidFast("SYSt_SettingDropDownValue_Id")) 
						 preparedCommand["@SYSt_SettingDropDownValue_Id"] = (poco.SYSt_SettingDropDownValue_Id == Guid.Empty) ? Guid.NewGuid() : poco.SYSt_SettingDropDownValue_Id;
						
					if (poco.GetIsValidFast("SYSt_SettingDefinition_Id")) 
						 preparedCommand["@SYSt_SettingDefinition_Id"] = poco.SYSt_SettingDefinition_Id;
						
					if (poco.GetIsValidFast("SettingValue")) 
						 preparedCommand["@SettingValue"] = poco.SettingValue;
						
					if (poco.GetIsValidFast("DisplayNameKey")) 
						 preparedCommand["@DisplayNameKey"] = poco.DisplayNameKey;
						
					if (poco.GetIsValidFast("DisplayNameBaseKey")) 
						 preparedCommand["@DisplayNameBaseKey"] = poco.DisplayNameBaseKey;
						
					if (poco.GetIsValidFast("SortId")) 
						 preparedCommand["@SortId"] = poco.SortId;
						
					if (poco.GetIsValidFast("RowVersion")) 
						 preparedCommand["@RowVersion"] = poco.RowVersion;
	
					// Every row is read into a list before anything is yielded, so the reader is
					// closed before the caller's code runs between items.
					using (var dbDataReader = connection.ExecuteReader(preparedCommand))
					{
						foreach (var item in GetAll(dbDataReader, dbr => IsSYSt_SettingDropDownValue(dbr), dbr => CreateNewSYSt_SettingDropDownValuePoco(dbr)).ToList())
						{
							yield return item;
						}
					}
				}
			}
			finally
			{
				// Because this is an iterator, the finally block also runs when the caller stops
				// enumerating early and disposes the enumerator, so the prepared command is not
				// left open.
				if (preparedCommand != null)
					preparedCommand.Dispose();
			}
		}
		
		
		/// <summary>
		/// Opens its own connection for the delete batch and disposes it once every poco has been
		/// processed.
		/// </summary>
		public void DeletePreparedSettingDropDownValue(IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> pocos)
		{
			using (var connection = DatabaseConnectionsManager.CreateConnection())
			{
				DeletePreparedSettingDropDownValue(connection, pocos);
			}
		}

		
		/// <summary>
		/// Deletes by id only. RowVersion is not checked, so a row is removed whatever its current
		/// version.
		/// </summary>
		public void DeletePreparedSettingDropDownValue(DaltetecServerInfraDataAccess.IDatabaseConnection connection, IEnumerable<SharedF.BasicServices.Settings.SettingDropDownValuePoco> pocos)
		{
			var deleteCommandSql = @"DELETE FROM [dbo].[SYSt_SettingDropDownValue]  
                           WHERE [dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id] = @SYSt_SettingDropDownValue_Id
                            ";
			// One prepared command serves the whole batch. Only the id parameter is reassigned
			// before each execution.
			using (var preparedCommand = connection.CreateCommand(deleteCommandSql, System.Data.CommandType.Text,
				connection.CreateParameter("@SYSt_SettingDropDownValue_Id", System.Data.DbType.Guid, 16, 0, 0)))
			{
				preparedCommand.Prepare();
				// Each poco is deleted with its own ExecuteNonQuery call. An id with no matching
				// row simply deletes nothing.
				pocos.AllExecute(p =>
				{
					preparedCommand["@SYSt_SettingDropDownValue_Id"] = p.SYSt_SettingDropDownValue_Id;
					connection.ExecuteNonQuery(preparedCommand);
				});
			}
		}
		
		#endregion
		
		/// <summary>
		/// Hook for derived classes to add join text for HelpTopic queries. The base contributes
		/// none.
		/// </summary>
		protected virtual string SYSt_HelpTopicJoin
		{
			get { return ""; }
		}

		/// <summary>
		/// Hook for derived classes to rewrite the ORDER BY text. The base returns it unchanged.
		/// </summary>
		protected virtual string GetSYSt_HelpTopicOrderBy(string orderBy)
		{
			return orderBy;
		}
		
		/// <summary>
		/// Reads all four HelpTopic columns by name, so the reader must contain every one of them.
		/// </summary>
		protected SharedF.BasicServices.Settings.HelpTopicPoco CreateNewSYSt_HelpTopicPoco(System.Data.Common.DbDataReader dbDataReader)
		{
			return new SharedF.BasicServices.Settings.HelpTopicPoco
			{
				SYSt_HelpTopic_Id = dbDataReader.GetGuid("SYSt_HelpTopic_Id"),
				HelpUri = dbDataReader.GetString("HelpUri"),
				HelpTopicName = dbDataReader.GetString("HelpTopicName"),
				RowVersion = dbDataReader.GetBinary("RowVersion"),
			};
		}
		
		/// <summary>
		/// When the template carries valid properties, only those columns are read and the others
		/// keep their defaults. This lets a reader built from
		/// GetSYSt_HelpTopicDefaulSqlColumsFromTemplate's narrowed column list be mapped without
		/// touching absent columns.
		/// </summary>
		protected SharedF.BasicServices.Settings.HelpTopicPoco CreateNewSYSt_HelpTopicPocoByTemplate(System.Data.Common.DbDataReader dbDataReader, SharedF.BasicServices.Settings.HelpTopicPoco template)
		{
			
			if (template != null && template.ValidProperties != null)
			{
				var returnValue = new SharedF.BasicServices.Settings.HelpTopicPoco();
				
				if (template.GetIsValidFast("SYSt_HelpTopic_Id")) 
				{
					returnValue.SYSt_HelpTopic_Id = dbDataReader.GetGuid("SYSt_HelpTopic_Id");
				}
				
				if (template.GetIsValidFast("HelpUri")) 
				{
					returnValue.HelpUri = dbDataReader.GetString("HelpUri");
				}
				
				if (template.GetIsValidFast("HelpTopicName")) 
				{
					returnValue.HelpTopicName = dbDataReader.GetString("HelpTopicName");
				}
				
				if (template.GetIsValidFast("RowVersion")) 
				{
					returnValue.RowVersion = dbDataReader.GetBinary("RowVersion");
				}
				return returnValue;
			}
			
			// With no template, or a template without ValidProperties, this falls back to the full
			// four-column mapping.
			return CreateNewSYSt_HelpTopicPoco(dbDataReader);
		}
		
		
		/// <summary>
		/// Produces a comma-separated, table-qualified column list for the template's valid
		/// properties. Example: with only HelpUri and RowVersion valid, the result is
		/// "&lt;table&gt;.[HelpUri],&lt;table&gt;.[RowVersion]" once the trailing comma is removed.
		/// A template with no valid flags set yields an empty string.
		/// </summary>
		protected static string GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(SharedF.BasicServices.Settings.HelpTopicPoco template)
		{
			
			if (template != null && template.ValidProperties != null)
			{
				var listOfFields = new StringBuilder();
				var tableName = SYSt_HelpTopicTableName;
				
				if (template.GetIsValidFast("SYSt_HelpTopic_Id")) 
					listOfFields.AppendFormat("{0}.[{1}],", tableName, "SYSt_HelpTopic_Id");
				
				if (template.GetIsValidFast("HelpUri")) 
					listOfFields.AppendFormat("{0}.[{1}],", tableName, "HelpUri");
				
				if (template.GetIsValidFast("HelpTopicName")) 
					listOfFields.AppendFormat("{0}.[{1}],", tableName, "HelpTopicName");
				
				if (template.GetIsValidFast("RowVersion")) 
					listOfFields.AppendFormat("{0}.[{1}],", tableName, "RowVersion");
				
				var returnValue = listOfFields.ToString().Trim();

				// Every appended entry ends with a comma, so the last one is stripped. The length
				// check avoids calling Remove on an empty string.
				if (returnValue.Length > 0 && returnValue.EndsWith(","))
				{
					returnValue = returnValue.Remove(returnValue.Length - 1);
				}
				return returnValue;
			}
			
			// A null template, or one without ValidProperties, gets the default column list for
			// the table.
			return SYSt_HelpTopicDefaulSqlColums;
		}
		
		/// <summary>
		/// Recognizes a HelpTopic result set by the names of its first four columns in fixed order.
		/// FieldCount &gt; 3 makes sure column index 3 exists before GetName(3) is called, and
		/// extra columns after the fourth are allowed.
		/// </summary>
		protected static bool IsSYSt_HelpTopic(System.Data.Common.DbDataReader dbDataReader)
		{
			return dbDataReader.FieldCount > 3 &&  
dbDataReader.GetName(0) ==  "SYSt_HelpTopic_Id" && 
dbDataReader.GetName(1) ==  "HelpUri" && 
dbDataReader.GetName(2) ==  "HelpTopicName" && 
dbDataReader.GetName(3) ==  "RowVersion";
		}
		
		#region Watcher HelpTopicWatcher
		
		/// <summary>
		/// The watcher receives CreateNewSYSt_HelpTopicPoco as its row factory, so it maps rows
		/// using the full four-column layout.
		/// </summary>
		public DaltetecServerInfraDataAccess.WatcherBase<SharedF.BasicServices.Settings.HelpTopicPoco> CreateHelpTopicWatcher()
		{
			return new HelpTopicWatcher(ServiceLocator, CreateNewSYSt_HelpTopicPoco);
		}
		#endregion
		#region GetDatabaseTableColumnInformation
		/// <summary>
		/// Built on first access and then cached in the backing field, so later calls return the
		/// same instance. Keys are the bare column names, while each ColumnName is the bracketed
		/// SQL form.
		/// </summary>
		public DaltetecServerInfraDataAccess.IDatabaseTableColumnInformation GetSYSt_HelpTopicDatabaseTableColumnInformation
		{
			get {
				if (_SYSt_HelpTopicDatabaseTableColumnInformation == null)
				{
					_SYSt_HelpTopicDatabaseTableColumnInformation = new DaltetecServerInfraDataAccess.DatabaseTableColumnInformation();
					_SYSt_HelpTopicDatabaseTableColumnInformation.TableName = SYSt_HelpTopicTableName;
					_SYSt_HelpTopicDatabaseTableColumnInformation.Columns.Add("SYSt_HelpTopic_Id", new DaltetecServerInfraDataAccess.DatabaseColumnInformation { ColumnName = "[SYSt_HelpTopic_Id]", DataType = System.Data.DbType.Guid, IsNullable = false, SqlDataType = System.Data.SqlDbType.UniqueIdentifier });
					_SYSt_HelpTopicDatabaseTableColumnInformation.Columns.Add("HelpUri", new DaltetecServerInfraDataAccess.DatabaseColumnInformation { ColumnName = "[HelpUri]", DataType = System.Data.DbType.String, IsNullable = false, SqlDataType = System.Data.SqlDbType.NVarChar });
					_SYSt_HelpTopicDatabaseTableColumnInformation.Columns.Add("HelpTopicName", new DaltetecServerInfraDataAccess.DatabaseColumnInformation { ColumnName = "[HelpTopicName]", DataType = System.Data.DbType.String, IsNullable = false, SqlDataType = System.Data.SqlDbType.NVarChar });
					_SYSt_HelpTopicDatabaseTableColumnInformation.Columns.Add("RowVersion", new DaltetecServerInfraDataAccess.DatabaseColumnInformation { ColumnName = "[RowVersion]", DataType = System.Data.DbType.Binary, IsNullable = false, SqlDataType = System.Data.SqlDbType.Timestamp });
				}
				return _SYSt_HelpTopicDatabaseTableColumnInformation;
			}
		}
		#endregion		
		#region GeneratePermissionSql
		
		/// <summary>
		/// Contributes no permission condition for the HelpTopic table.
		/// </summary>
		private string GeneratePermissionSqlSYSt_HelpTopic()
		{
			return string.Empty;
		}
		#endregion
	}
}

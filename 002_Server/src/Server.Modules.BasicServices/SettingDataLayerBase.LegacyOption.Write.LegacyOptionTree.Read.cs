/*
 * Reads and writes rows of two option tables: it inserts, updates and deletes tOptions rows
 * through prepared commands, and reads tOptionTree rows, either in full or limited to the
 * properties a template marks as valid. The write path walks the input pocos and reuses one
 * prepared command while each poco has the same valid properties as the poco it was built for,
 * then yields the rows the command returns. The read path first turns the template's filter
 * conditions into a WHERE clause. It then builds a column list from the same template and maps
 * each reader row back with a factory that reads only those columns. Column metadata for
 * tOptionTree is built on first use and cached for later condition building.
 */
namespace Daltetec.Framework.Server.Modules.BasicServices
{
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure.Security;
using Daltetec.Framework.Shared.Core.AccessControl;
using Daltetec.Framework.Shared.Core.AccessControl.Authorisation;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Modules.BasicServices;
using Daltetec.Framework.Shared.Modules.BasicServices.Settings;
using System.Diagnostics;
using System.Data.SqlClient;

public abstract partial class SettingDataLayerBase
{

    public LegacyOptionPoco InsertOrUpdateLegacyOption(LegacyOptionPoco poco)
    {
		// Wraps the single poco in a sequence and keeps only the first returned row, so the result
		// is null when the command yields no rows.
		return InsertOrUpdatePreparedLegacyOption(poco.AsEnumerable()).FirstOrDefault();
    }

    public LegacyOptionPoco InsertOrUpdateLegacyOption(IDatabaseConnection connection, LegacyOptionPoco poco)
    {
		// FirstOrDefault pulls one item from the lazy iterator and then disposes it, which runs
		// the iterator's finally block and releases the prepared command.
		return InsertOrUpdatePreparedLegacyOption(connection, poco.AsEnumerable()).FirstOrDefault();
    }

    public IEnumerable<LegacyOptionPoco> InsertOrUpdatePreparedLegacyOption(IEnumerable<LegacyOptionPoco> pocos)
    {
		using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
		{
			// ToList is required because the overload it calls is an iterator; returning it lazily
			// would run the queries only after the using block had already disposed the
			// connection.
			return InsertOrUpdatePreparedLegacyOption(connection, pocos).ToList();
		}
    }

	/// <summary>
	/// Runs lazily through yield return, so nothing reaches the database until the caller
	/// enumerates, and the connection must stay open until enumeration ends.
	/// </summary>
	public IEnumerable<LegacyOptionPoco> InsertOrUpdatePreparedLegacyOption(IDatabaseConnection connection, IEnumerable<LegacyOptionPoco> pocos)
	{
		// command and preparedPoco persist across loop iterations so that consecutive pocos with
		// the same valid-property set share one prepared statement.
		IDatabaseCommand command = null;
		PocoBase preparedPoco = null;

		try
		{
			foreach (LegacyOptionPoco poco in pocos)
			{
				// A new command is built for the first poco and whenever the valid-property set
				// changes. For example, pocos A, B and C where only B sets dcServer give three
				// preparations, while A, C, B would give two.
				if (command == null || !poco.HasSameValidProperties(preparedPoco))
				{
					// The previous command is disposed before it is replaced, so at most one
					// prepared command is alive at a time.
					command?.Dispose();
					command = CreateInsertOrUpdateCommand(connection, poco);
					command.Prepare();
					// Remembered as the reference for HasSameValidProperties; later pocos are
					// compared against this poco, not against the one just before them.
					preparedPoco = poco;
				}

				// Only properties marked valid get a value assigned, so a property the caller
				// never set is not written from its default value.
				if (poco.GetIsValidFast("idOptions"))
				{
				   command["@idOptions"] = poco.idOptions;
				}

				if (poco.GetIsValidFast("flOptionTree"))
				{
				   command["@flOptionTree"] = poco.flOptionTree;
				}

				if (poco.GetIsValidFast("flCategory"))
				{
				   command["@flCategory"] = poco.flCategory;
				}

				if (poco.GetIsValidFast("dcKey"))
				{
				   command["@dcKey"] = poco.dcKey;
				}

				if (poco.GetIsValidFast("dcNameGUI"))
				{
				   command["@dcNameGUI"] = poco.dcNameGUI;
				}

				if (poco.GetIsValidFast("dlGueltigkeit"))
				{
				   command["@dlGueltigkeit"] = poco.dlGueltigkeit;
				}

				if (poco.GetIsValidFast("dcDescription"))
				{
				   command["@dcDescription"] = poco.dcDescription;
				}

				if (poco.GetIsValidFast("dlDatatype"))
				{
				   command["@dlDatatype"] = poco.dlDatatype;
				}

				if (poco.GetIsValidFast("dcDefaultValue"))
				{
				   command["@dcDefaultValue"] = poco.dcDefaultValue;
				}

				if (poco.GetIsValidFast("dlAktentyp"))
				{
				   command["@dlAktentyp"] = poco.dlAktentyp;
				}

				if (poco.GetIsValidFast("dcEditMask"))
				{
				   command["@dcEditMask"] = poco.dcEditMask;
				}

				if (poco.GetIsValidFast("dcRegExp"))
				{
				   command["@dcRegExp"] = poco.dcRegExp;
				}

				if (poco.GetIsValidFast("dlEditRestriction"))
				{
				   command["@dlEditRestriction"] = poco.dlEditRestriction;
				}

				if (poco.GetIsValidFast("dcServer"))
				{
				   command["@dcServer"] = poco.dcServer;
				}

				if (poco.GetIsValidFast("Timestamp"))
				{
				   command["@Timestamp"] = poco.Timestamp;
				}

				if (poco.GetIsValidFast("CellTemplate"))
				{
				   command["@CellTemplate"] = poco.CellTemplate;
				}

				if (poco.GetIsValidFast("Obsolete"))
				{
				   command["@Obsolete"] = poco.Obsolete;
				}

				if (poco.GetIsValidFast("dlSetuptyp"))
				{
				   command["@dlSetuptyp"] = poco.dlSetuptyp;
				}


				// The command's result rows are read back through GetAll, and every row is
				// collected by ToList before the first one is yielded.
				using (DbDataReader dbDataReader = connection.ExecuteReader(command))
				{
					foreach (LegacyOptionPoco item in GetAll(dbDataReader, IstOptions, CreateNewtOptionsPoco).ToList())
					{
						yield return item;
					}
				}
			}
		}
		finally
		{
			// Runs when enumeration finishes, when it throws, or when the caller disposes the
			// enumerator early, so the last prepared command is always released.
			if (command != null)
			{
				command.Dispose();
			}
		}
	}

    public void DeletePreparedLegacyOption(IEnumerable<LegacyOptionPoco> pocos)
    {
		using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
		{
			DeletePreparedLegacyOption(connection, pocos);
		}
    }

	public void DeletePreparedLegacyOption(IDatabaseConnection connection, IEnumerable<LegacyOptionPoco> pocos)
	{
		// Each poco is removed by its idOptions alone; none of its other properties take part in
		// the delete.
		string commandText = @"DELETE FROM [dbo].[tOptions]  
                           WHERE [dbo].[tOptions].[idOptions] = @idOptions
                            ";

		using (IDatabaseCommand command = connection.CreateCommand(commandText,
			CommandType.Text,
			connection.CreateParameter("@idOptions", DbType.Int32, 4, 10, 0)))
		{
			command.Prepare();

			// For each poco the lambda overwrites the same parameter value and executes the delete
			// on the shared prepared command.
			pocos.AllExecute(p => 
			{
				command["@idOptions"] = p.idOptions;
				connection.ExecuteNonQuery(command);
			});
		}
	}

	/// <summary>
	/// Override hook: the text is placed directly after the table name and before any WHERE clause
	/// in the template SELECT, so an override must supply its own leading space and join syntax.
	/// </summary>
	protected virtual string tOptionTreeJoin { get { return ""; } }

	/// <summary>
	/// Override hook that returns the given ORDER BY text unchanged by default.
	/// </summary>
	protected virtual string GettOptionTreeOrderBy(string orderBy)
	{
		return orderBy;
	}

     /// <summary>
     /// Reads all thirteen tOptionTree columns by name. The four optional integer columns use
     /// GetNullableInt32 so that a database NULL becomes a null int rather than an error.
     /// </summary>
     protected LegacyOptionTreePoco CreateNewtOptionTreePoco(DbDataReader dbDataReader)
    {
        return new LegacyOptionTreePoco
        {
			idOptionTree = dbDataReader.GetInt32("idOptionTree")
			,dcName = dbDataReader.GetString("dcName")
			,dlPosition = dbDataReader.GetInt32("dlPosition")
			,dlKey = dbDataReader.GetInt32("dlKey")
			,dlColumnWidth = dbDataReader.GetNullableInt32("dlColumnWidth")
			,dlDescriptionHeight = dbDataReader.GetNullableInt32("dlDescriptionHeight")
			,dlShowRestriction = dbDataReader.GetNullableInt32("dlShowRestriction")
			,dlHelpContextID = dbDataReader.GetNullableInt32("dlHelpContextID")
			,ResxKeyTitle = dbDataReader.GetString("ResxKeyTitle")
			,ResxNameTitle = dbDataReader.GetString("ResxNameTitle")
			,ResxKeyImage = dbDataReader.GetString("ResxKeyImage")
			,ResxNameImage = dbDataReader.GetString("ResxNameImage")
			,timestamp = dbDataReader.GetBinary("timestamp")
        };
    }

	/// <summary>
	/// Must stay in step with GettOptionTreeDefaulSqlColumsFromTemplate: the reader holds only the
	/// columns the template selected, so reading any column outside that set would fail. Properties
	/// the template leaves invalid keep their default values.
	/// </summary>
	protected LegacyOptionTreePoco CreateNewtOptionTreePocoByTemplate(DbDataReader dbDataReader, LegacyOptionTreePoco template)
	{
		if (template != null && template.ValidProperties != null)
		{
			LegacyOptionTreePoco poco = new LegacyOptionTreePoco();

			if (template.GetIsValidFast("idOptionTree"))
			{
				poco.idOptionTree = dbDataReader.GetInt32("idOptionTree");
			}

			if (template.GetIsValidFast("dcName"))
			{
				poco.dcName = dbDataReader.GetString("dcName");
			}

			if (template.GetIsValidFast("dlPosition"))
			{
				poco.dlPosition = dbDataReader.GetInt32("dlPosition");
			}

			if (template.GetIsValidFast("dlKey"))
			{
				poco.dlKey = dbDataReader.GetInt32("dlKey");
			}

			if (template.GetIsValidFast("dlColumnWidth"))
			{
				poco.dlColumnWidth = dbDataReader.GetNullableInt32("dlColumnWidth");
			}

			if (template.GetIsValidFast("dlDescriptionHeight"))
			{
				poco.dlDescriptionHeight = dbDataReader.GetNullableInt32("dlDescriptionHeight");
			}

			if (template.GetIsValidFast("dlShowRestriction"))
			{
				poco.dlShowRestriction = dbDataReader.GetNullableInt32("dlShowRestriction");
			}

			if (template.GetIsValidFast("dlHelpContextID"))
			{
				poco.dlHelpContextID = dbDataReader.GetNullableInt32("dlHelpContextID");
			}

			if (template.GetIsValidFast("ResxKeyTitle"))
			{
				poco.ResxKeyTitle = dbDataReader.GetString("ResxKeyTitle");
			}

			if (template.GetIsValidFast("ResxNameTitle"))
			{
				poco.ResxNameTitle = dbDataReader.GetString("ResxNameTitle");
			}

			if (template.GetIsValidFast("ResxKeyImage"))
			{
				poco.ResxKeyImage = dbDataReader.GetString("ResxKeyImage");
			}

			if (template.GetIsValidFast("ResxNameImage"))
			{
				poco.ResxNameImage = dbDataReader.GetString("ResxNameImage");
			}

			if (template.GetIsValidFast("timestamp"))
			{
				poco.timestamp = dbDataReader.GetBinary("timestamp");
			}

			return poco;
		}
		else
		{
			// Without a template or without valid-property information, the full SELECT column
			// list is used, so the full mapping matches it.
			return CreateNewtOptionTreePoco(dbDataReader);
		}

	}

	/// <summary>
	/// Builds a comma-separated column list of the form table.[column] in a fixed column order. For
	/// example, a template whose only valid properties are dcName and dlKey gives
	/// "T.[dcName],T.[dlKey]", where T is tOptionTreeTableName.
	/// </summary>
	protected static string GettOptionTreeDefaulSqlColumsFromTemplate(LegacyOptionTreePoco template)
	{
		if (template != null && template.ValidProperties != null)
		{
			StringBuilder sb = new StringBuilder();

			string tableName = tOptionTreeTableName;


			if (template.GetIsValidFast("idOptionTree"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"idOptionTree");
			}

			if (template.GetIsValidFast("dcName"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dcName");
			}

			if (template.GetIsValidFast("dlPosition"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlPosition");
			}

			if (template.GetIsValidFast("dlKey"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlKey");
			}

			if (template.GetIsValidFast("dlColumnWidth"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlColumnWidth");
			}

			if (template.GetIsValidFast("dlDescriptionHeight"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlDescriptionHeight");
			}

			if (template.GetIsValidFast("dlShowRestriction"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlShowRestriction");
			}

			if (template.GetIsValidFast("dlHelpContextID"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"dlHelpContextID");
			}

			if (template.GetIsValidFast("ResxKeyTitle"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"ResxKeyTitle");
			}

			if (template.GetIsValidFast("ResxNameTitle"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"ResxNameTitle");
			}

			if (template.GetIsValidFast("ResxKeyImage"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"ResxKeyImage");
			}

			if (template.GetIsValidFast("ResxNameImage"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"ResxNameImage");
			}

			if (template.GetIsValidFast("timestamp"))
			{
				sb.AppendFormat("{0}.[{1}],",tableName,"timestamp");
			}

			string result = sb.ToString().Trim();

			// Every appended entry ends in a comma, so only the final comma is removed; when no
			// property is valid the result is an empty string.
			if(result.Length > 0 && result.EndsWith(",")) 
			{
				result = result.Remove(result.Length-1);
			}

			return result;
		}
		else
		{
			// A missing template or missing valid-property information selects the complete
			// default column list.
			return tOptionTreeDefaulSqlColums;
		}

	}


    /// <summary>
    /// Accepts a reader only when it has at least thirteen columns and the first thirteen carry
    /// exactly these names in this order. Extra columns after position 12 are allowed, and the
    /// names are compared case-sensitively.
    /// </summary>
    protected static bool IstOptionTree(DbDataReader dbDataReader)
    {
        return dbDataReader.FieldCount > 12 &&
                  dbDataReader.GetName(0) == "idOptionTree" &&
                  dbDataReader.GetName(1) == "dcName" &&
                  dbDataReader.GetName(2) == "dlPosition" &&
                  dbDataReader.GetName(3) == "dlKey" &&
                  dbDataReader.GetName(4) == "dlColumnWidth" &&
                  dbDataReader.GetName(5) == "dlDescriptionHeight" &&
                  dbDataReader.GetName(6) == "dlShowRestriction" &&
                  dbDataReader.GetName(7) == "dlHelpContextID" &&
                  dbDataReader.GetName(8) == "ResxKeyTitle" &&
                  dbDataReader.GetName(9) == "ResxNameTitle" &&
                  dbDataReader.GetName(10) == "ResxKeyImage" &&
                  dbDataReader.GetName(11) == "ResxNameImage" &&
                  dbDataReader.GetName(12) == "timestamp";
    }

    public WatcherBase<LegacyOptionTreePoco> CreateLegacyOptionTreeWatcher()
    {
        // The watcher receives the full-row factory, not the template-based one, so the rows it
        // reads must contain every tOptionTree column.
        return new LegacyOptionTreeWatcher(ServiceLocator, CreateNewtOptionTreePoco);
    }

    /// <summary>
    /// Built on first access and kept in _tOptionTreeDatabaseTableColumnInformation. Each entry is
    /// keyed by the unbracketed property name and stores the bracketed SQL column name, which
    /// condition building uses to map filter properties to columns.
    /// </summary>
    public IDatabaseTableColumnInformation GettOptionTreeDatabaseTableColumnInformation
    {
        get
        {
            if (_tOptionTreeDatabaseTableColumnInformation == null)
            {
                _tOptionTreeDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                _tOptionTreeDatabaseTableColumnInformation.TableName = tOptionTreeTableName;

                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("idOptionTree", new DatabaseColumnInformation { ColumnName = "[idOptionTree]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dcName", new DatabaseColumnInformation { ColumnName = "[dcName]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.VarChar });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlPosition", new DatabaseColumnInformation { ColumnName = "[dlPosition]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlKey", new DatabaseColumnInformation { ColumnName = "[dlKey]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlColumnWidth", new DatabaseColumnInformation { ColumnName = "[dlColumnWidth]", DataType = DbType.Int32, IsNullable = true, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlDescriptionHeight", new DatabaseColumnInformation { ColumnName = "[dlDescriptionHeight]", DataType = DbType.Int32, IsNullable = true, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlShowRestriction", new DatabaseColumnInformation { ColumnName = "[dlShowRestriction]", DataType = DbType.Int32, IsNullable = true, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("dlHelpContextID", new DatabaseColumnInformation { ColumnName = "[dlHelpContextID]", DataType = DbType.Int32, IsNullable = true, SqlDataType = SqlDbType.Int });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("ResxKeyTitle", new DatabaseColumnInformation { ColumnName = "[ResxKeyTitle]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("ResxNameTitle", new DatabaseColumnInformation { ColumnName = "[ResxNameTitle]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("ResxKeyImage", new DatabaseColumnInformation { ColumnName = "[ResxKeyImage]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("ResxNameImage", new DatabaseColumnInformation { ColumnName = "[ResxNameImage]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.VarChar });
                // The rowversion column is declared non-nullable and binary, matching the
                // GetBinary read in both factories.
                _tOptionTreeDatabaseTableColumnInformation.Columns.Add("timestamp", new DatabaseColumnInformation { ColumnName = "[timestamp]", DataType = DbType.Binary, IsNullable = false, SqlDataType = SqlDbType.Timestamp });

            }

            return _tOptionTreeDatabaseTableColumnInformation;
        }
    }

	private string GeneratePermissionSqltOptionTree()
	{
		// Returns no permission clause, so the permission merge in
		// GetLegacyOptionTreeFilterCondition leaves the filter condition as it is.
		return string.Empty;
	}
	
	public DatabaseConditionResult GetLegacyOptionTreeFilterCondition(IDatabaseConnection connection, LegacyOptionTreePoco filterTemplate, bool includePermissions = true)
	{
		// A null template means no filter, and callers treat the null result as "no WHERE clause
		// and no parameters".
		if (filterTemplate == null) return null;

		IFilterConditions conditions = filterTemplate;

		if (conditions == null) return null; 
		
		// Filter conditions are translated against the cached column metadata;
		// SetCustomConditionParameter is passed along for conditions that need custom parameter
		// handling.
		DatabaseConditionResult dbResult = DatabaseConditionCreator.CreateDatabaseCondition(conditions.FilterConditions, GettOptionTreeDatabaseTableColumnInformation, connection, SetCustomConditionParameter);


		if (dbResult == null) return null;

		if (dbResult.HasErrors)
		{
			// A failed condition translation is raised as a fault exception and not returned to
			// the caller.
			throw dbResult.Error.CreateFaultException();
		}

		if (includePermissions)
		{
			string condPermission = GeneratePermissionSqltOptionTree();
		
			if (!string.IsNullOrEmpty(dbResult.Condition))
			{
				// Joins a non-empty permission clause with AND in front of the filter. With the
				// current empty permission text, "" + "" + "dlKey = @p0" leaves "dlKey = @p0"
				// unchanged.
				dbResult.Condition = string.Format("{0}{1}{2}", condPermission, string.IsNullOrEmpty(condPermission) ? "" : " AND ", dbResult.Condition);
			}
			else
			{
				// With no filter condition, the result holds only the permission clause, or null
				// when that clause is empty too, so no WHERE clause is emitted.
				dbResult.Condition = string.IsNullOrEmpty(condPermission) ? null : condPermission;
			}
		}

		return dbResult;
	}


	public IEnumerable<LegacyOptionTreePoco> GetLegacyOptionTreeByTemplate(LegacyOptionTreePoco template)
	{
		// Opens a connection for one call. The lambda's result is built with ToList in the inner
		// overload, so the data is already materialized before the connection is disposed.
		return ExceptionManager.Process(() =>
		{
			using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
			{
				return GetLegacyOptionTreeByTemplate(connection, template);
			}
		}, Enumerable.Empty<LegacyOptionTreePoco>());
	}

	public IEnumerable<LegacyOptionTreePoco> GetLegacyOptionTreeByTemplate(IDatabaseConnection connection, LegacyOptionTreePoco template)
	{
		return ExceptionManager.Process(() =>
		{
			// Permissions are always included here, so the template path goes through the same
			// permission merge as any other filter.
			DatabaseConditionResult dbResult = GetLegacyOptionTreeFilterCondition(connection, template, true);

			// A null result or an empty condition produces no WHERE clause; otherwise the
			// condition is prefixed with " WHERE ".
			string cond = dbResult == null ? "" : (string.IsNullOrEmpty(dbResult.Condition) ? "" : string.Format(" WHERE {0}", dbResult.Condition));
			// The same template drives both the column list and the row factory below. For
			// example, a template with only dcName valid and no filter gives "SELECT T.[dcName]
			// FROM T" followed by the join text.
			string commandText = string.Format("SELECT {0} FROM {1}{2}{3}", GettOptionTreeDefaulSqlColumsFromTemplate(template), tOptionTreeTableName, tOptionTreeJoin, cond);

			using (DbDataReader dbDataReader = connection.ExecuteReader(commandText, CommandType.Text, CommandBehavior.Default, dbResult == null ? null : dbResult.DbParameter))
			{
				// ToList reads every row while the reader is still open; returning the lazy
				// sequence would try to read after the using block had closed it.
				return GetAllByTemplate(dbDataReader, template, CreateNewtOptionTreePocoByTemplate).ToList();
			}
		}, Enumerable.Empty<LegacyOptionTreePoco>());
	}


}
}

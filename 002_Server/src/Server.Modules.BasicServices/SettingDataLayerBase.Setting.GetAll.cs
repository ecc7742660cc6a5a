/*
 * Reads rows of the SYSt_Setting table into SettingPoco objects, either all at once as a list or
 * through an AsyncSerializePocoStream, with no filter or with one of three fixed filters. Each
 * filter has up to three methods: an overload that opens and disposes its own connection and hands
 * off to the overload taking a caller's connection, which builds the SQL, runs it and returns a
 * list, plus an AsStream variant that builds a count query and a select and hands them to the
 * stream. Every variant builds its SQL from the same pieces (column list, table, join, optional
 * WHERE filter, permission condition, optional ORDER BY) and wraps its work in
 * ExceptionManager.Process with a fallback value.
 */
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess.Sql;
using Daltetec.Framework.Shared.Core.AccessControl.Principals;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Modules.BasicServices.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.IO;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
	#region SettingDataLayerBase

	public abstract partial class SettingDataLayerBase
	{

		#region Generated Loads DataLayer

		#region Load All

		/// <summary>
		/// The caller owns the connection: it is used here but not disposed.
		/// ExceptionManager.Process is given an empty sequence as its second argument, the
		/// alternative result for this call.
		/// </summary>
		public IEnumerable<SettingPoco> GetAllSetting(IDatabaseConnection connection)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{

				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Slots {3} and {4} hold the WHERE keyword and the filter in the filtered
				// variants; here both are empty, so the permission condition follows the join
				// directly. Slot {6} adds ORDER BY only when orderBy is non-empty, so an empty
				// orderBy produces no ORDER BY clause rather than a dangling keyword.
				string sql = String.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", 
                    SYSt_SettingDefaulSqlColums, 
                    SYSt_SettingTableName, 
                    SYSt_SettingJoin, 
                    "", 
                    "", 
                    permissionSqlCondition, 
                    (String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "), 
                    orderBy);

				// ToList copies the rows into a list before the using block disposes the reader,
				// so the returned result no longer depends on the reader. IsSYSt_Setting and
				// CreateNewSYSt_SettingPoco are handed to GetAll as delegates.
				using (var reader = connection.ExecuteReader(sql))
					return GetAll<SettingPoco>(reader, IsSYSt_Setting, CreateNewSYSt_SettingPoco).ToList();

			}, Enumerable.Empty<SettingPoco>());
		}
        /// <summary>
        /// Unlike GetAllSetting, this takes no connection: the stream receives a parameter factory
        /// that is given whatever connection the stream uses. extendedDataAction and
        /// extendedDataContext are passed through unchanged. On the fallback path the result is
        /// null, so callers must handle a null stream.
        /// </summary>
        public System.IO.Stream GetAllSettingAsStream(Action<object,object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<System.IO.Stream>(()=>
			{

				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Two statements in one batch: first COUNT_BIG(*) over the table with the same
				// filter and permission condition but without the join or ORDER BY, then the full
				// select. OPTION (FAST 100) is a SQL Server hint asking the optimiser to favour
				// returning the first 100 rows quickly. The empty interpolated slot keeps the same
				// shape as the filtered variants.
				string sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingTableName}{""}{permissionSqlCondition}; SELECT {SYSt_SettingDefaulSqlColums} FROM {SYSt_SettingTableName}{SYSt_SettingJoin}{""}{permissionSqlCondition}{(String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy} OPTION (FAST 100)";

				// Resolved through the service locator and then configured; this method runs no
				// SQL itself and returns the object as the Stream.
				var asyncStreamResult = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The unfiltered query has no placeholders, so the parameter factory returns an
                // empty array.
                asyncStreamResult.Initialize(
                    sql: sql, 
                    commandType: CommandType.Text, 
                    commandBehavior: CommandBehavior.Default, 
                    parametersIn: connection => new DbParameter[] { }, 
                    pocoCreator: CreateNewSYSt_SettingPoco, 
                    extendedDataAction: extendedDataAction, 
                    extendedDataContext: extendedDataContext
                );
				return asyncStreamResult;
			}, null);

        }

		#endregion
		#region LoadBy Default

		/// <summary>
		/// Opens a connection from DatabaseConnectionsManager, disposes it when the inner call
		/// returns, and delegates to the connection overload. The inner overload has already built
		/// its list, so no reader outlives the connection.
		/// </summary>
		public IEnumerable<SettingPoco> GetAllSettingByDefault(bool isDefault)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				using(var connection = DatabaseConnectionsManager.CreateConnection())
				{
                    return GetAllSettingByDefault(connection, isDefault);
				}
			}, Enumerable.Empty<SettingPoco>());
		}
		public IEnumerable<SettingPoco> GetAllSettingByDefault(IDatabaseConnection connection, bool isDefault)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Here slot {3} is WHERE and slot {4} the IsDefault test, so for isDefault true
				// only rows whose IsDefault column equals true are selected. The permission
				// condition is appended straight after the filter with no separator added here.
				string sql = String.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingDefaulSqlColums, SYSt_SettingTableName, SYSt_SettingJoin, " WHERE ", "[dbo].[SYSt_Setting].[IsDefault] = @IsDefault", permissionSqlCondition, (String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "), orderBy);

				// @IsDefault is the only placeholder in the filter, so this parameter's name must
				// stay in step with the SQL text.
				using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                    connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0)
				))
					return GetAll<SettingPoco>(reader, IsSYSt_Setting, CreateNewSYSt_SettingPoco).ToList();

			}, Enumerable.Empty<SettingPoco>());
		}
        public System.IO.Stream GetAllSettingByDefaultAsStream(bool isDefault, Action<object,object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<System.IO.Stream>(()=>
			{

				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// The filter text appears twice, once for the count and once for the select, so
				// any change to the WHERE condition has to be made in both places or the count
				// will no longer describe the same rows as the select.
				string sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingTableName}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault"}{permissionSqlCondition}; SELECT {SYSt_SettingDefaulSqlColums} FROM {SYSt_SettingTableName}{SYSt_SettingJoin}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault"}{permissionSqlCondition}{(String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy} OPTION (FAST 100)";

				var asyncStreamResult = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The parameter array is built by the factory for whichever connection it is
                // given, and the single @IsDefault parameter serves both statements in the batch.
                asyncStreamResult.Initialize(
                    sql: sql, 
                    commandType: CommandType.Text, 
                    commandBehavior: CommandBehavior.Default, 
                    parametersIn: connection => new DbParameter[] {
                        	connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0)
 }, 
                    pocoCreator: CreateNewSYSt_SettingPoco, 
                    extendedDataAction: extendedDataAction, 
                    extendedDataContext: extendedDataContext
                );
				return asyncStreamResult;
			}, null);

        }

		#endregion
		#region LoadBy Definition

		public IEnumerable<SettingPoco> GetAllSettingByDefinition(bool isDefault, Guid? sYSt_SettingDefinition_Id)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				using(var connection = DatabaseConnectionsManager.CreateConnection())
				{
                    return GetAllSettingByDefinition(connection, isDefault, sYSt_SettingDefinition_Id);
				}
			}, Enumerable.Empty<SettingPoco>());
		}
		public IEnumerable<SettingPoco> GetAllSettingByDefinition(IDatabaseConnection connection, bool isDefault, Guid? sYSt_SettingDefinition_Id)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Null-aware matching: when the id is null, the flag is 1 and the id parameter is
				// DBNull, so the equality branch is unknown and only rows whose column IS NULL
				// match. When the id is a Guid g, the flag is 0, the first branch is false, and
				// only rows with the column equal to g match; NULL rows are then excluded.
				string sql = String.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingDefaulSqlColums, SYSt_SettingTableName, SYSt_SettingJoin, " WHERE ", 
                    "[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + 
                    "((@IsNull_SYSt_SettingDefinition_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id))", permissionSqlCondition, (String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "), orderBy);

				// The null flag is computed from the same nullable argument as the id parameter,
				// so the two always agree; a null id is converted to DBNull.Value before it is
				// passed.
				using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                    connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0), 
                    connection.CreateParameter("@SYSt_SettingDefinition_Id", () => (object)sYSt_SettingDefinition_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                    connection.CreateParameter("@IsNull_SYSt_SettingDefinition_Id", () => sYSt_SettingDefinition_Id==null?1:0, DbType.Boolean, 1, 1, 0)
				))
					return GetAll<SettingPoco>(reader, IsSYSt_Setting, CreateNewSYSt_SettingPoco).ToList();

			}, Enumerable.Empty<SettingPoco>());
		}
        public System.IO.Stream GetAllSettingByDefinitionAsStream(bool isDefault, Guid? sYSt_SettingDefinition_Id, Action<object,object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<System.IO.Stream>(()=>
			{

				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Same two-statement batch as the other stream methods, with the null-aware
				// definition filter repeated in both the count and the select.
				string sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingTableName}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + "((@IsNull_SYSt_SettingDefinition_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id))"}{permissionSqlCondition}; SELECT {SYSt_SettingDefaulSqlColums} FROM {SYSt_SettingTableName}{SYSt_SettingJoin}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + "((@IsNull_SYSt_SettingDefinition_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id))"}{permissionSqlCondition}{(String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy} OPTION (FAST 100)";

				var asyncStreamResult = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // Three parameters cover @IsDefault, the id and its null flag; they are shared by
                // both statements in the batch.
                asyncStreamResult.Initialize(
                    sql: sql, 
                    commandType: CommandType.Text, 
                    commandBehavior: CommandBehavior.Default, 
                    parametersIn: connection => new DbParameter[] {
                        	connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0), 
                        	connection.CreateParameter("@SYSt_SettingDefinition_Id", () => (object)sYSt_SettingDefinition_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                        	connection.CreateParameter("@IsNull_SYSt_SettingDefinition_Id", () => sYSt_SettingDefinition_Id==null?1:0, DbType.Boolean, 1, 1, 0)
 }, 
                    pocoCreator: CreateNewSYSt_SettingPoco, 
                    extendedDataAction: extendedDataAction, 
                    extendedDataContext: extendedDataContext
                );
				return asyncStreamResult;
			}, null);

        }

		#endregion
		#region LoadBy Principal And Company

		public IEnumerable<SettingPoco> GetAllSettingByPrincipalAndCompany(bool isDefault, Guid? sYSt_Principal_Id, Guid? company_Id)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				using(var connection = DatabaseConnectionsManager.CreateConnection())
				{
                    return GetAllSettingByPrincipalAndCompany(connection, isDefault, sYSt_Principal_Id, company_Id);
				}
			}, Enumerable.Empty<SettingPoco>());
		}
		public IEnumerable<SettingPoco> GetAllSettingByPrincipalAndCompany(IDatabaseConnection connection, bool isDefault, Guid? sYSt_Principal_Id, Guid? company_Id)
		{
			return ExceptionManager.Process<IEnumerable<SettingPoco>>(()=>
			{
				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Each nullable key gets its own null-aware pair, all joined with AND. For
				// example, a null principal and company c select rows matching IsDefault whose
				// SYSt_Principal_Id is NULL and whose Company_Id equals c; a row tied to a
				// specific principal for company c does not match.
				string sql = String.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingDefaulSqlColums, SYSt_SettingTableName, SYSt_SettingJoin, " WHERE ", 
                    "[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + 
                    "((@IsNull_SYSt_Principal_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_Principal_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_Principal_Id] = @SYSt_Principal_Id)) AND " + 
                    "((@IsNull_Company_Id = 1 AND [dbo].[SYSt_Setting].[Company_Id] IS NULL) OR ([dbo].[SYSt_Setting].[Company_Id] = @Company_Id))", permissionSqlCondition, (String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY "), orderBy);

				// Five parameters: IsDefault, both ids converted to DBNull.Value when null, and
				// one 1/0 null flag per id computed from the same argument.
				using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                    connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0), 
                    connection.CreateParameter("@SYSt_Principal_Id", () => (object)sYSt_Principal_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                    connection.CreateParameter("@Company_Id", () => (object)company_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                    connection.CreateParameter("@IsNull_SYSt_Principal_Id", () => sYSt_Principal_Id==null?1:0, DbType.Boolean, 1, 1, 0), 
                    connection.CreateParameter("@IsNull_Company_Id", () => company_Id==null?1:0, DbType.Boolean, 1, 1, 0)
				))
					return GetAll<SettingPoco>(reader, IsSYSt_Setting, CreateNewSYSt_SettingPoco).ToList();

			}, Enumerable.Empty<SettingPoco>());
		}
        /// <summary>
        /// Stream counterpart of the principal-and-company query; as with the other AsStream
        /// methods, callers get null instead of a stream on the fallback path.
        /// </summary>
        public System.IO.Stream GetAllSettingByPrincipalAndCompanyAsStream(bool isDefault, Guid? sYSt_Principal_Id, Guid? company_Id, Action<object,object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process<System.IO.Stream>(()=>
			{

				string permissionSqlCondition = GeneratePermissionSqlSYSt_Setting();
				string orderBy = GetSYSt_SettingOrderBy("");
				// Both statements carry the full three-part filter and the permission condition,
				// but the count is computed without the join; only the select adds the join, the
				// ORDER BY and the FAST hint.
				string sql = $"SELECT COUNT_BIG(*) FROM {SYSt_SettingTableName}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + "((@IsNull_SYSt_Principal_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_Principal_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_Principal_Id] = @SYSt_Principal_Id)) AND " + "((@IsNull_Company_Id = 1 AND [dbo].[SYSt_Setting].[Company_Id] IS NULL) OR ([dbo].[SYSt_Setting].[Company_Id] = @Company_Id))"}{permissionSqlCondition}; SELECT {SYSt_SettingDefaulSqlColums} FROM {SYSt_SettingTableName}{SYSt_SettingJoin}{" WHERE "}{"[dbo].[SYSt_Setting].[IsDefault] = @IsDefault AND " + "((@IsNull_SYSt_Principal_Id = 1 AND [dbo].[SYSt_Setting].[SYSt_Principal_Id] IS NULL) OR ([dbo].[SYSt_Setting].[SYSt_Principal_Id] = @SYSt_Principal_Id)) AND " + "((@IsNull_Company_Id = 1 AND [dbo].[SYSt_Setting].[Company_Id] IS NULL) OR ([dbo].[SYSt_Setting].[Company_Id] = @Company_Id))"}{permissionSqlCondition}{(String.IsNullOrEmpty(orderBy) ? "" : " ORDER BY ")}{orderBy} OPTION (FAST 100)";

				var asyncStreamResult = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                asyncStreamResult.Initialize(
                    sql: sql, 
                    commandType: CommandType.Text, 
                    commandBehavior: CommandBehavior.Default, 
                    parametersIn: connection => new DbParameter[] {
                        	connection.CreateParameter("@IsDefault", () => isDefault, DbType.Boolean, 1, 1, 0), 
                        	connection.CreateParameter("@SYSt_Principal_Id", () => (object)sYSt_Principal_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                        	connection.CreateParameter("@Company_Id", () => (object)company_Id ?? DBNull.Value, DbType.Guid, 16, 0, 0), 
                        	connection.CreateParameter("@IsNull_SYSt_Principal_Id", () => sYSt_Principal_Id==null?1:0, DbType.Boolean, 1, 1, 0), 
                        	connection.CreateParameter("@IsNull_Company_Id", () => company_Id==null?1:0, DbType.Boolean, 1, 1, 0)
 }, 
                    pocoCreator: CreateNewSYSt_SettingPoco, 
                    extendedDataAction: extendedDataAction, 
                    extendedDataContext: extendedDataContext
                );
				// Returned without any rows having been read here; the caller receives the
				// configured stream.
				return asyncStreamResult;
			}, null);

        }

		#endregion
		#endregion

	}
	#endregion

}

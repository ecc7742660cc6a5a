/*
 * Writes and deletes setting-definition rows through prepared commands, and reads setting rows
 * either fully mapped or shaped by a template poco. For template reads, the template's
 * valid-property set decides both which columns GetSYSt_SettingDefaulSqlColumsFromTemplate selects
 * and which fields CreateNewSYSt_SettingPocoByTemplate reads back, so the two must stay in step.
 * Filter conditions come from the template's IFilterConditions through DatabaseConditionCreator
 * and the cached column metadata, and are then merged with a permission fragment. Stream variants
 * hand SQL holding a row count followed by the select to an AsyncSerializePocoStream resolved from
 * the service locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.Common;
using System.Data;

using Daltetec.Framework.Shared.Core.Exceptions;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.DataLayerInterfaces;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure.CodeServices;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region Object Creation
        #region SettingDefinition
        /// <summary>
        /// Iterator method: no command is created or run until the caller enumerates the result,
        /// and the finally block runs when enumeration finishes or the enumerator is disposed. Each
        /// poco is written in input order, and the rows its command returns are yielded before the
        /// next poco is processed.
        /// </summary>
        public IEnumerable<SettingDefinitionPoco> InsertOrUpdatePreparedSettingDefinition(IDatabaseConnection connection, IEnumerable<SettingDefinitionPoco> pocos)
        {
            // preparedCommand and preparedPoco together record which valid-property set the
            // current prepared command was built for.
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                foreach (var poco in pocos)
                {
                    //create prepared command for the first poco and again when the valid properties change
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        // The old command is disposed before it is replaced, so only one prepared
                        // command is alive at a time; the null-conditional skips this for the
                        // first poco. Example: pocos A and B with equal valid properties, then C
                        // with a different set, build two commands, one shared by A and B and one
                        // for C.
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        preparedCommand.Prepare();
                        // The poco that shaped the command becomes the reference that
                        // HasSameValidProperties compares later pocos against.
                        preparedPoco = poco;
                    }
                    //only set the values in the command that are valid properties of the supplied poco
                    if (poco.GetIsValidFast("SYSt_SettingDefinition_Id"))
                    {
                        // An empty Guid id is replaced by a fresh Guid only in the command
                        // parameter; the poco's own property is not changed.
                        preparedCommand["@SYSt_SettingDefinition_Id"] = (poco.SYSt_SettingDefinition_Id == System.Guid.Empty) ? System.Guid.NewGuid() : poco.SYSt_SettingDefinition_Id;
                    }
                    if (poco.GetIsValidFast("SYSt_SettingCategory_Id"))
                    {
                        // Each parameter is set only when its property is valid. Because a command
                        // is reused only for pocos with the same valid set, the same parameters
                        // are assigned for every poco that shares it.
                        preparedCommand["@SYSt_SettingCategory_Id"] = poco.SYSt_SettingCategory_Id;
                    }
                    if (poco.GetIsValidFast("DisplayNameKey"))
                    {
                        preparedCommand["@DisplayNameKey"] = poco.DisplayNameKey;
                    }
                    if (poco.GetIsValidFast("DisplayNameBaseKey"))
                    {
                        preparedCommand["@DisplayNameBaseKey"] = poco.DisplayNameBaseKey;
                    }
                    if (poco.GetIsValidFast("DescriptionKey"))
                    {
                        preparedCommand["@DescriptionKey"] = poco.DescriptionKey;
                    }
                    if (poco.GetIsValidFast("DescriptionBaseKey"))
                    {
                        preparedCommand["@DescriptionBaseKey"] = poco.DescriptionBaseKey;
                    }
                    if (poco.GetIsValidFast("ControlType"))
                    {
                        preparedCommand["@ControlType"] = poco.ControlType;
                    }
                    if (poco.GetIsValidFast("ValidScopes"))
                    {
                        preparedCommand["@ValidScopes"] = poco.ValidScopes;
                    }
                    if (poco.GetIsValidFast("SortId"))
                    {
                        preparedCommand["@SortId"] = poco.SortId;
                    }
                    if (poco.GetIsValidFast("RegExp"))
                    {
                        preparedCommand["@RegExp"] = poco.RegExp;
                    }
                    if (poco.GetIsValidFast("EditMask"))
                    {
                        preparedCommand["@EditMask"] = poco.EditMask;
                    }
                    if (poco.GetIsValidFast("CustomDialogAction"))
                    {
                        preparedCommand["@CustomDialogAction"] = poco.CustomDialogAction;
                    }
                    if (poco.GetIsValidFast("CustomValidationFunc"))
                    {
                        preparedCommand["@CustomValidationFunc"] = poco.CustomValidationFunc;
                    }
                    if (poco.GetIsValidFast("RowVersion"))
                    {
                        preparedCommand["@RowVersion"] = poco.RowVersion;
                    }

                    // A reader is opened for each poco and closed before the next poco's command
                    // runs.
                    using (var dbDataReader = connection.ExecuteReader(preparedCommand))
                    {
                        // ToList reads the whole result set before anything is yielded, so the
                        // caller's work on yielded items starts after reading ends. The reader
                        // still stays open until the using block exits after the last yield.
                        foreach (var tableEntry in GetAll(dbDataReader,
                                                            IsSYSt_SettingDefinition,
                                                            CreateNewSYSt_SettingDefinitionPoco).ToList())
                        {
                            yield return tableEntry;
                        }
                    }
                }
            }
            finally
            {
                // Disposes the last command built; earlier ones were disposed when they were
                // replaced. This also runs if the caller stops enumerating early.
                if (preparedCommand != null)
                {
                    preparedCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Convenience overload: opens a connection from DatabaseConnectionsManager, runs the
        /// deletes on it and disposes it afterwards.
        /// </summary>
        public void DeletePreparedSettingDefinition(IEnumerable<SettingDefinitionPoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                DeletePreparedSettingDefinition(connection, pocos);
            }
        }
        /// <summary>
        /// Deletes by primary key only, so every other property of each poco is ignored. One
        /// command with a single Guid parameter is prepared once and executed again for each poco.
        /// </summary>
        public void DeletePreparedSettingDefinition(IDatabaseConnection connection, IEnumerable<SettingDefinitionPoco> pocos)
        {
            var deleteString =
                 "DELETE FROM [dbo].[SYSt_SettingDefinition]  \r\n                           WHERE [dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id] = @SYSt_SettingDefinition_Id\r\n                            ";
            // The parameter is declared as DbType.Guid with size 16, the byte length of a Guid.
            using (var  preparedCommand = connection.CreateCommand(deleteString, CommandType.Text, 
                                                    connection.CreateParameter("@SYSt_SettingDefinition_Id", DbType.Guid, 16, 0, 0)))
            {
                preparedCommand.Prepare();
                pocos.AllExecute(p =>
                                  {
                                      // Only the parameter value changes between executions on the
                                      // shared prepared command.
                                      preparedCommand["@SYSt_SettingDefinition_Id"] = p.SYSt_SettingDefinition_Id;
                                      connection.ExecuteNonQuery(preparedCommand);
                                  });
            }
        }
        #endregion

        #region Setting
        /// <summary>
        /// Hook for derived classes: the returned text is placed directly after the table name in
        /// every select built here, with no separator, so it must bring its own leading space and
        /// JOIN keyword. The default empty string adds no join.
        /// </summary>
        protected virtual string SYSt_SettingJoin {get{return "";}}
        /// <summary>
        /// Returns the given ordering unchanged. Callers here pass an empty string, so no ORDER BY
        /// is emitted unless an override returns text.
        /// </summary>
        protected virtual string GetSYSt_SettingOrderBy(string orderBy)
        {
            return orderBy;
        }
        /// <summary>
        /// Maps all eight columns by name, so the reader must contain each of them. The three
        /// nullable Guid columns use GetNullableGuid and the rest use non-nullable readers.
        /// </summary>
        protected SettingPoco CreateNewSYSt_SettingPoco(DbDataReader dbDataReader)
        {
            return new SettingPoco()
                       {
                           SYSt_Setting_Id = dbDataReader.GetGuid("SYSt_Setting_Id"),
                           SYSt_SettingDefinition_Id = dbDataReader.GetNullableGuid("SYSt_SettingDefinition_Id"),
                           IsDefault = dbDataReader.GetBoolean("IsDefault"),
                           SettingKey = dbDataReader.GetString("SettingKey"),
                           SettingValue = dbDataReader.GetString("SettingValue"),
                           SYSt_Principal_Id = dbDataReader.GetNullableGuid("SYSt_Principal_Id"),
                           Company_Id = dbDataReader.GetNullableGuid("Company_Id"),
                           RowVersion = dbDataReader.GetBinary("RowVersion"),
                       };
        }
        /// <summary>
        /// When the template carries a valid-property set, only those columns are read, matching
        /// the select list from GetSYSt_SettingDefaulSqlColumsFromTemplate, so columns left out of
        /// the select are never requested. With no template or no property set, it falls back to
        /// the full mapping.
        /// </summary>
        protected SettingPoco CreateNewSYSt_SettingPocoByTemplate(DbDataReader dbDataReader, SettingPoco template)
        {
            //if Joins exist, the columns represented by the join's classes may
            //also be needed when checking the template. Basically, checking "plain"
            //class fields alone does not suffice.

            if(template != null && template.ValidProperties != null)
            {
                // Properties that are not read keep their default values in the new poco.
                var poco = new SettingPoco();
                if(template.GetIsValidFast("SYSt_Setting_Id"))
                {
                    poco.SYSt_Setting_Id = dbDataReader.GetGuid("SYSt_Setting_Id");
                }
                if(template.GetIsValidFast("SYSt_SettingDefinition_Id"))
                {
                    poco.SYSt_SettingDefinition_Id = dbDataReader.GetNullableGuid("SYSt_SettingDefinition_Id");
                }
                if(template.GetIsValidFast("IsDefault"))
                {
                    poco.IsDefault = dbDataReader.GetBoolean("IsDefault");
                }
                if(template.GetIsValidFast("SettingKey"))
                {
                    poco.SettingKey = dbDataReader.GetString("SettingKey");
                }
                if(template.GetIsValidFast("SettingValue"))
                {
                    poco.SettingValue = dbDataReader.GetString("SettingValue");
                }
                if(template.GetIsValidFast("SYSt_Principal_Id"))
                {
                    poco.SYSt_Principal_Id = dbDataReader.GetNullableGuid("SYSt_Principal_Id");
                }
                if(template.GetIsValidFast("Company_Id"))
                {
                    poco.Company_Id = dbDataReader.GetNullableGuid("Company_Id");
                }
                if(template.GetIsValidFast("RowVersion"))
                {
                    poco.RowVersion = dbDataReader.GetBinary("RowVersion");
                }
                return poco;
            }
            return CreateNewSYSt_SettingPoco(dbDataReader);
        }
        /// <summary>
        /// Builds the comma-separated select list for a template in the same fixed column order as
        /// the full mapping. Example: with SettingKey and SettingValue valid, the appends give
        /// '&lt;table&gt;.[SettingKey],&lt;table&gt;.[SettingValue],' and the trailing comma is
        /// then removed.
        /// </summary>
        protected static string GetSYSt_SettingDefaulSqlColumsFromTemplate(SettingPoco template)
        {
            //if Joins exist, the columns represented by the join's classes may
            //also be needed when checking the template. Basically, checking "plain"
            //class fields alone does not suffice.
            if (template != null && template.ValidProperties != null)
            {
                var columns = new System.Text.StringBuilder();
                // const is allowed because SYSt_SettingTableName is itself a constant. Prefixing
                // each column with the table name keeps it unambiguous when a join adds tables
                // with the same column names.
                const string tableName = SYSt_SettingTableName;
                if (template.GetIsValidFast("SYSt_Setting_Id")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_Setting_Id");
                }
                if (template.GetIsValidFast("SYSt_SettingDefinition_Id")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_SettingDefinition_Id");
                }
                if (template.GetIsValidFast("IsDefault")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "IsDefault");
                }
                if (template.GetIsValidFast("SettingKey")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SettingKey");
                }
                if (template.GetIsValidFast("SettingValue")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SettingValue");
                }
                if (template.GetIsValidFast("SYSt_Principal_Id")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_Principal_Id");
                }
                if (template.GetIsValidFast("Company_Id")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "Company_Id");
                }
                if (template.GetIsValidFast("RowVersion")) 
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "RowVersion");
                }
                var result = columns.ToString().Trim();
                // Removes the one trailing comma left by the last appended column. When no
                // property is valid, the builder is empty and an empty string is returned.
                if (result.Length > 0 && result.EndsWith(","))
                {
                    result = result.Remove(result.Length - 1);
                }
                return result;
            }
            // With no template or property set, the predefined full column list is used.
            return SYSt_SettingDefaulSqlColums;
        }
        /// <summary>
        /// Recognizes a Setting result set by position: it needs at least eight fields (7 &lt;
        /// FieldCount) and the eight expected names at ordinals 0 to 7 in this exact order. Extra
        /// columns after ordinal 7, such as ones a join adds, still pass, but a reordered select
        /// list does not.
        /// </summary>
        protected static bool IsSYSt_Setting(DbDataReader dbDataReader)
        {
            return 7 < dbDataReader.FieldCount &&
                       dbDataReader.GetName(0) == "SYSt_Setting_Id" &&
                       dbDataReader.GetName(1) == "SYSt_SettingDefinition_Id" &&
                       dbDataReader.GetName(2) == "IsDefault" &&
                       dbDataReader.GetName(3) == "SettingKey" &&
                       dbDataReader.GetName(4) == "SettingValue" &&
                       dbDataReader.GetName(5) == "SYSt_Principal_Id" &&
                       dbDataReader.GetName(6) == "Company_Id" &&
                       dbDataReader.GetName(7) == "RowVersion";
        }
        /// <summary>
        /// The watcher gets the full-mapping factory, so the rows it materializes are complete
        /// pocos rather than template-shaped ones.
        /// </summary>
        public WatcherBase<SettingPoco> CreateSettingWatcher()
        {
            return new SettingWatcher(ServiceLocator, CreateNewSYSt_SettingPoco);
        }
        #endregion
        #endregion

        #region IDatabaseTableColumnInformation
        public IDatabaseTableColumnInformation GetSYSt_SettingDatabaseTableColumnInformation
        {
            get
            {

                // Built on first access and cached in the backing field, so later calls return the
                // same instance. Dictionary keys are the bare column names, while ColumnName holds
                // the bracketed SQL identifier.
                if (_SYSt_SettingDatabaseTableColumnInformation == null)
                {
                    _SYSt_SettingDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _SYSt_SettingDatabaseTableColumnInformation.TableName = SYSt_SettingTableName;
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("SYSt_Setting_Id", new DatabaseColumnInformation()
                    {
                        ColumnName = "[SYSt_Setting_Id]",
                        DataType = DbType.Guid,
                        IsNullable = false,
                        SqlDataType = System.Data.SqlDbType.UniqueIdentifier,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("SYSt_SettingDefinition_Id", new DatabaseColumnInformation()
                    {
                        ColumnName = "[SYSt_SettingDefinition_Id]",
                        DataType = DbType.Guid,
                        IsNullable = true,
                        SqlDataType = System.Data.SqlDbType.UniqueIdentifier,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("IsDefault", new DatabaseColumnInformation()
                    {
                        ColumnName = "[IsDefault]",
                        DataType = DbType.Boolean,
                        IsNullable = false,
                        SqlDataType = System.Data.SqlDbType.Bit,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("SettingKey", new DatabaseColumnInformation()
                    {
                        ColumnName = "[SettingKey]",
                        DataType = DbType.String,
                        IsNullable = false,
                        SqlDataType = System.Data.SqlDbType.VarChar,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("SettingValue", new DatabaseColumnInformation()
                    {
                        ColumnName = "[SettingValue]",
                        DataType = DbType.String,
                        IsNullable = true,
                        SqlDataType = System.Data.SqlDbType.NVarChar,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("SYSt_Principal_Id", new DatabaseColumnInformation()
                    {
                        ColumnName = "[SYSt_Principal_Id]",
                        DataType = DbType.Guid,
                        IsNullable = true,
                        SqlDataType = System.Data.SqlDbType.UniqueIdentifier,
                    });
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("Company_Id", new DatabaseColumnInformation()
                    {
                        ColumnName = "[Company_Id]",
                        DataType = DbType.Guid,
                        IsNullable = true,
                        SqlDataType = System.Data.SqlDbType.UniqueIdentifier,
                    });
                    // RowVersion is a non-nullable Timestamp column handled as binary data.
                    _SYSt_SettingDatabaseTableColumnInformation.Columns.Add("RowVersion", new DatabaseColumnInformation()
                    {
                        ColumnName = "[RowVersion]",
                        DataType = DbType.Binary,
                        IsNullable = false,
                        SqlDataType = System.Data.SqlDbType.Timestamp,
                    });
                }
                return _SYSt_SettingDatabaseTableColumnInformation;
            }
        }
        #endregion

        #region PermissionSql
        /// <summary>
        /// Generates the permission sql.
        /// </summary>
        private string GeneratePermissionSqlSYSt_Setting()
        {
            // An empty fragment means GetSettingFilterCondition leaves the filter condition as it
            // is, and the GetAllSetting queries append nothing after their id predicate.
            return string.Empty;
        }
        #endregion

        #region FilterConditionAndQuery
        /// <summary>
        /// Returns null when there is no template or the template does not implement
        /// IFilterConditions, and callers then build a select with no WHERE clause. Condition
        /// errors are raised as a fault exception rather than returned.
        /// </summary>
        public DatabaseConditionResult GetSettingFilterCondition(IDatabaseConnection connection, SettingPoco filterTemplate, bool includePermissions = true)
        {
            if (filterTemplate == null) return null;
            var filterConditons = filterTemplate as IFilterConditions;
            if (filterConditons == null) return null;
            // The template's conditions are handed to DatabaseConditionCreator together with the
            // cached column metadata and SetCustomConditionParameter as the custom-parameter
            // callback.
            var result = DatabaseConditionCreator.CreateDatabaseCondition(filterConditons.FilterConditions, GetSYSt_SettingDatabaseTableColumnInformation, connection, SetCustomConditionParameter);
            if (result == null) return null;
            if (result.HasErrors) throw result.Error.CreateFaultException();
            if (includePermissions)
            {
                var permissionCondition = GeneratePermissionSqlSYSt_Setting();
                if (!string.IsNullOrEmpty(result.Condition))
                {
                    // Example: permission 'P' and condition 'X' give 'P AND X', while an empty
                    // permission gives just 'X'. With no filter condition, the permission stands
                    // alone, or the result is null when the permission is empty too.
                    result.Condition = string.Format("{0}{1}{2}", permissionCondition, string.IsNullOrEmpty(permissionCondition) ? "" : " AND ", result.Condition);
                }
                else
                {
                    result.Condition = string.IsNullOrEmpty(permissionCondition) ? null : permissionCondition;
                }
            }
            return result;
        }
        #endregion
        #region Setting
        /// <summary>
        /// Opens and disposes its own connection. Enumerable.Empty is handed to
        /// ExceptionManager.Process as the fallback value.
        /// </summary>
        public IEnumerable<SettingPoco> GetSettingByTemplate(SettingPoco template)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetSettingByTemplate(connection, template);
                }
            }, Enumerable.Empty<SettingPoco>());
        }
        public IEnumerable<SettingPoco> GetSettingByTemplate(IDatabaseConnection connection, SettingPoco template)
        {
            return ExceptionManager.Process(() =>
            {
                var filterCondition = GetSettingFilterCondition(connection, template);
                // A null result and an empty condition both lead to no WHERE clause, which selects
                // every row.
                var whereClause = filterCondition == null ? "" : (string.IsNullOrEmpty(filterCondition.Condition) ? "" : string.Format(" WHERE {0}", filterCondition.Condition));
                // Example with no join and no filter: 'SELECT <template columns> FROM <table>'.
                // The select list and the poco factory below follow the same template.
                var sqlString = string.Format("SELECT {0} FROM {1}{2}{3}", GetSYSt_SettingDefaulSqlColumsFromTemplate(template), SYSt_SettingTableName, SYSt_SettingJoin, whereClause);
                // Parameters come only from the filter condition; when there is none, no
                // parameters are passed.
                using (var dbDataReader = connection.ExecuteReader(sqlString, CommandType.Text, CommandBehavior.Default, filterCondition == null ? null : filterCondition.DbParameter))
                {
                    // ToList reads all rows while the reader is still open, before the using block
                    // disposes it.
                    return GetAllByTemplate(dbDataReader, template, CreateNewSYSt_SettingPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<SettingPoco>());
        }
        /// <summary>
        /// Returns a stream instead of a list.
        /// </summary>
        public System.IO.Stream GetSettingByTemplateAsStream(SettingPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var asyncSerializeStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The SQL is built inside this callback, which receives its connection from the
                // stream, so the filter condition is created against that connection and not one
                // opened here. The template passed as the last argument comes back as p and is
                // cast to SettingPoco, so rows are shaped the same way as in GetSettingByTemplate.
                asyncSerializeStream.InitializeByTemplate(connection =>
                    {
                        var filterCondition = GetSettingFilterCondition(connection, template);
                        var whereClause = filterCondition == null ? "" : (string.IsNullOrEmpty(filterCondition.Condition) ? "" : string.Format(" WHERE {0}", filterCondition.Condition));
                        // Two statements share the same FROM, join and WHERE: first a COUNT_BIG
                        // row count, then the select with the SQL Server hint OPTION (FAST 100),
                        // which favours returning the first 100 rows quickly.
                        var sqlString = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}", GetSYSt_SettingDefaulSqlColumsFromTemplate(template), SYSt_SettingTableName, SYSt_SettingJoin, whereClause, " OPTION (FAST 100)");
                        return Tuple.Create(sqlString, filterCondition == null ? null : filterCondition.DbParameter);
                    }, CommandType.Text, CommandBehavior.Default,
                    (r, p) => this.CreateNewSYSt_SettingPocoByTemplate(r, (SettingPoco)p),
                    extendedDataAction, extendedDataContext, template);
                return asyncSerializeStream;
            }, null);

        }
        #endregion
        #region AllSetting
        /// <summary>
        /// Selects the Setting rows whose primary key equals the given id, and opens and disposes
        /// its own connection.
        /// </summary>
        public IEnumerable<SettingPoco> GetAllSetting(Guid sYSt_Setting_Id)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllSetting(connection, sYSt_Setting_Id);
                }
            }, Enumerable.Empty<SettingPoco>());
        }
        public IEnumerable<SettingPoco> GetAllSetting(IDatabaseConnection connection, Guid sYSt_Setting_Id)
        {
            return ExceptionManager.Process(() =>
            {
                // Both fragments are empty by default, so the statement ends with the id
                // predicate.
                var permissionCondition = GeneratePermissionSqlSYSt_Setting();
                var orderByClause = GetSYSt_SettingOrderBy("");
                // Example: with an empty join, permission and ordering, the text becomes 'SELECT
                // <default columns> FROM <table> WHERE [dbo].[SYSt_Setting].[SYSt_Setting_Id] =
                // @SYSt_Setting_Id'.
                var sqlString = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}", SYSt_SettingDefaulSqlColums,
                            SYSt_SettingTableName,
                            SYSt_SettingJoin,
                            " WHERE ",
                            "[dbo].[SYSt_Setting].[SYSt_Setting_Id] = @SYSt_Setting_Id",
                            permissionCondition,
                            string.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ",
                            orderByClause);
                // The id is bound as a parameter whose value is supplied through a lambda, rather
                // than formatted into the SQL text.
                using (var dbDataReader = connection.ExecuteReader(sqlString, CommandType.Text, CommandBehavior.Default,
                                                                    connection.CreateParameter("@SYSt_Setting_Id", () => sYSt_Setting_Id, DbType.Guid, 16, 0, 0)))
                {
                    // GetAll receives IsSYSt_Setting to check the result shape, plus the full
                    // mapping. ToList finishes reading before the reader is disposed.
                    return GetAll(dbDataReader, 
                                    IsSYSt_Setting,
                                    CreateNewSYSt_SettingPoco).ToList();
                }
            }, Enumerable.Empty<SettingPoco>());
        }
        /// <summary>
        /// Stream form of the id lookup. Format slots: {0} table, {1} columns, {2} join, {3} to {5}
        /// the WHERE keyword, id predicate and permission, {6} and {7} the ORDER BY, and {8} the
        /// FAST hint.
        /// </summary>
        public System.IO.Stream GetAllSettingAsStream(Guid sYSt_Setting_Id, Action<object, object>  extendedDataAction = null, object extendedDataContext = null)
        {
            return ExceptionManager.Process(() =>
            {
                var permissionCondition = GeneratePermissionSqlSYSt_Setting();
                var orderByClause = GetSYSt_SettingOrderBy("");
                // The COUNT_BIG statement skips slot {2}, so it counts without the join, and it
                // has no ORDER BY or hint; the select includes all of them.
                var sqlString = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}", SYSt_SettingTableName, SYSt_SettingDefaulSqlColums,
                            SYSt_SettingJoin,
                            " WHERE ",
                            "[dbo].[SYSt_Setting].[SYSt_Setting_Id] = @SYSt_Setting_Id",
                            permissionCondition,
                            string.IsNullOrEmpty(orderByClause) ? "" : " ORDER BY ",
                            orderByClause, " OPTION (FAST 100)");
                var asyncSerializeStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // Parameters are created by a callback that takes a connection, because the
                // connection comes from the stream rather than from this method. Both statements
                // reference the same @SYSt_Setting_Id.
                asyncSerializeStream.Initialize(sqlString, CommandType.Text, CommandBehavior.Default,
                                                                        connection => new[] {
                    connection.CreateParameter("@SYSt_Setting_Id", () => sYSt_Setting_Id, DbType.Guid, 16, 0, 0)
                             },
                                    r => CreateNewSYSt_SettingPoco(r),
                                    extendedDataAction, extendedDataContext);
                return asyncSerializeStream;
            }, null);
        }
        #endregion
        #region Setting
        /// <summary>
        /// Wraps the connection-taking GetAllSetting overload in a connection that it opens and
        /// disposes, with Enumerable.Empty as the fallback value for ExceptionManager.Process.
        /// </summary>
        public IEnumerable<SettingPoco> GetAllSetting()
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllSetting(connection);
                }
            }, Enumerable.Empty<SettingPoco>());
        }
        #endregion
    }
}

/*
 * Reads setting-category rows from a SQL Server database and maps them to SettingCategoryPoco
 * objects, and holds column lists, table names and cached column-metadata slots for the other
 * setting and option tables. A caller passes a template: GetSettingCategoryFilterCondition turns
 * its filter conditions into a parameterised WHERE clause,
 * GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate picks the SELECT columns from its valid
 * properties, and CreateNewSYSt_SettingCategoryPocoByTemplate reads back exactly those columns for
 * each row. The column choice and the row mapping test the same template flags, so they must be
 * changed together. The query methods run their work inside the exception manager's Process call
 * on connections from the injected connections manager.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.BusinessObjects;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Infrastructure.Exceptions;
using Daltetec.Framework.Server.Core.Infrastructure.Permissions;
using Daltetec.Framework.Server.Modules.BasicServices.Properties;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Access;
using Daltetec.Framework.Shared.Core.BasicServices.Logging;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.SharedFunctions;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region Constructor

        /// <summary>
        /// Stores the three injected services; the properties below have private setters, so this
        /// constructor is the only place they are assigned.
        /// </summary>
        protected SettingDataLayerBase(IServiceLocator serviceLocator, IDatabaseConnectionsManager databaseConnectionsManager, IExceptionManager exceptionManager)
        {
            ServiceLocator = serviceLocator;
            DatabaseConnectionsManager = databaseConnectionsManager;
            ExceptionManager = exceptionManager;
        }

        /// <summary>
        /// Source of the connections opened by the overloads that take no connection argument.
        /// </summary>
        protected IDatabaseConnectionsManager DatabaseConnectionsManager { get; private set; }

        /// <summary>
        /// Wraps each query in Process, which is given a fallback result (an empty sequence or
        /// null) along with the work.
        /// </summary>
        protected IExceptionManager ExceptionManager { get; private set; }


        protected IServiceLocator ServiceLocator { get; private set; }


        #endregion

        #region GetAllDefined

        /// <summary>
        /// Lazily walks every result set of the reader and maps rows only from the sets for which
        /// isResult returns true, so a batch can mix result shapes. Because this is an iterator,
        /// the reader must stay open until enumeration finishes.
        /// </summary>
        protected static IEnumerable<T> GetAll<T>(DbDataReader dbDataReader, Predicate<DbDataReader> isResult, Func<DbDataReader, T> func)
        {
            // A do-while is used so the current result set is checked before NextResult moves past
            // it.
            do
            {
                // The predicate runs on the result set's column layout before any row is read, as
                // IsSYSt_SettingCategory does.
                if (isResult(dbDataReader))
                {
                    while (dbDataReader.Read())
                    {
                        yield return func(dbDataReader);
                    }
                }
            } while (dbDataReader.NextResult());
        }

        /// <summary>
        /// Lazily maps every row of the current and all following result sets through func, passing
        /// the same template to each call, with no check of the result shape.
        /// </summary>
        protected static IEnumerable<T> GetAllByTemplate<T>(DbDataReader dbDataReader, T template, Func<DbDataReader, T, T> func)
        {
            while (dbDataReader.Read())
            {
                yield return func(dbDataReader, template);
            }
            // NextResult is called only after the first set is drained, so the first set is never
            // skipped.
            while (dbDataReader.NextResult())
            {
                while (dbDataReader.Read())
                {
                    yield return func(dbDataReader, template);
                }
            }
        }

        #endregion

        #region SYSt_SettingCategory

        /// <summary>
        /// Full column list in a fixed order; IsSYSt_SettingCategory relies on the same order,
        /// checking positions 0 to 5.
        /// </summary>
        protected const string SYSt_SettingCategoryDefaulSqlColums =
            @" 
                            [dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id]
                            ,[dbo].[SYSt_SettingCategory].[DisplayNameKey]
                            ,[dbo].[SYSt_SettingCategory].[DisplayNameBaseKey]
                            ,[dbo].[SYSt_SettingCategory].[SortId]
                            ,[dbo].[SYSt_SettingCategory].[RowVersion]
                            ,[dbo].[SYSt_SettingCategory].[SYSt_SettingPage_Id]
                      ";


        /// <summary>
        /// Used both in the FROM clause and as the prefix of each column built from a template, so
        /// changing it changes both places.
        /// </summary>
        protected const string SYSt_SettingCategoryTableName = @"[dbo].[SYSt_SettingCategory]";
        
        /// <summary>
        /// Text placed right after the table name and before the WHERE clause in the generated
        /// SELECT; it is empty here and derived classes can override it, in which case it needs its
        /// own leading space.
        /// </summary>
        protected virtual string SYSt_SettingCategoryJoin => @"";


        /// <summary>
        /// Returns the given order-by text unchanged; derived classes can override it to rewrite
        /// the text.
        /// </summary>
        protected virtual string GetSYSt_SettingCategoryOrderBy(string orderBy)
        {
            return orderBy;
        }


        /// <summary>
        /// Reads all six columns by name, so the reader must contain each of them; it pairs with
        /// the full column list used when a template carries no valid-property flags.
        /// </summary>
        protected SettingCategoryPoco CreateNewSYSt_SettingCategoryPoco(DbDataReader dbDataReader)
        {
            return new SettingCategoryPoco
            {
                SYSt_SettingCategory_Id = dbDataReader.GetGuid("SYSt_SettingCategory_Id"),
                DisplayNameKey = dbDataReader.GetString("DisplayNameKey"),
                DisplayNameBaseKey = dbDataReader.GetString("DisplayNameBaseKey"),
                SortId = dbDataReader.GetInt32("SortId"),
                RowVersion = dbDataReader.GetBinary("RowVersion"),
                SYSt_SettingPage_Id = dbDataReader.GetGuid("SYSt_SettingPage_Id"),
            };
        }

        /// <summary>
        /// Fills only the properties the template flags as valid, leaving the rest at their
        /// defaults, so a row needs only the columns selected for that same template.
        /// </summary>
        protected SettingCategoryPoco CreateNewSYSt_SettingCategoryPocoByTemplate(DbDataReader dbDataReader, SettingCategoryPoco template)
        {
            // The null checks match those in GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate,
            // so the full mapper is used exactly when the full column list was selected.
            if (template != null && template.ValidProperties != null)
            {
                var result = new SettingCategoryPoco();
                if (template.GetIsValidFast("SYSt_SettingCategory_Id"))
                {
                    result.SYSt_SettingCategory_Id = dbDataReader.GetGuid("SYSt_SettingCategory_Id");
                }
                if (template.GetIsValidFast("DisplayNameKey"))
                {
                    result.DisplayNameKey = dbDataReader.GetString("DisplayNameKey");
                }
                if (template.GetIsValidFast("DisplayNameBaseKey"))
                {
                    result.DisplayNameBaseKey = dbDataReader.GetString("DisplayNameBaseKey");
                }
                if (template.GetIsValidFast("SortId"))
                {
                    result.SortId = dbDataReader.GetInt32("SortId");
                }
                if (template.GetIsValidFast("RowVersion"))
                {
                    result.RowVersion = dbDataReader.GetBinary("RowVersion");
                }
                if (template.GetIsValidFast("SYSt_SettingPage_Id"))
                {
                    result.SYSt_SettingPage_Id = dbDataReader.GetGuid("SYSt_SettingPage_Id");
                }
                return result;
            }
            // A null template or one without ValidProperties falls back to reading every column.
            return CreateNewSYSt_SettingCategoryPoco(dbDataReader);
        }

        /// <summary>
        /// Builds a comma-separated list of qualified columns for the template's valid properties.
        /// Example: with only SYSt_SettingCategory_Id and SortId valid, the result is
        /// "[dbo].[SYSt_SettingCategory].[SYSt_SettingCategory_Id],[dbo].[SYSt_SettingCategory].[SortId]".
        /// When no listed property is valid, the result is an empty string.
        /// </summary>
        protected static string GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(SettingCategoryPoco template)
        {
            if (template != null && template.ValidProperties != null)
            {
                var columns = new StringBuilder();
                // Each column is written as the table name followed by the bracketed column name
                // and a trailing comma.
                string tableName = SYSt_SettingCategoryTableName;
                if (template.GetIsValidFast("SYSt_SettingCategory_Id"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_SettingCategory_Id");
                }
                if (template.GetIsValidFast("DisplayNameKey"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "DisplayNameKey");
                }
                if (template.GetIsValidFast("DisplayNameBaseKey"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "DisplayNameBaseKey");
                }
                if (template.GetIsValidFast("SortId"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SortId");
                }
                if (template.GetIsValidFast("RowVersion"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "RowVersion");
                }
                if (template.GetIsValidFast("SYSt_SettingPage_Id"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_SettingPage_Id");
                }
                // Only the last comma is removed; every earlier comma separates two columns.
                string result = columns.ToString().Trim();
                if (result.Length > 0 && result.EndsWith(","))
                {
                    result = result.Remove(result.Length - 1);
                }
                return result;
            }
            // Without usable template flags, the full default column list is selected.
            return SYSt_SettingCategoryDefaulSqlColums;
        }

        protected static bool IsSYSt_SettingCategory(DbDataReader dbDataReader)
        {
            // "5 < FieldCount" requires at least six columns, and the first six names must match
            // in this exact order; extra columns after position 5 do not cause a mismatch.
            return 5 < dbDataReader.FieldCount
                   && dbDataReader.GetName(0) == "SYSt_SettingCategory_Id"
                   && dbDataReader.GetName(1) == "DisplayNameKey"
                   && dbDataReader.GetName(2) == "DisplayNameBaseKey"
                   && dbDataReader.GetName(3) == "SortId"
                   && dbDataReader.GetName(4) == "RowVersion"
                   && dbDataReader.GetName(5) == "SYSt_SettingPage_Id";
        }


        /// <summary>
        /// Hands the watcher the full-row mapper, which reads all six columns, together with the
        /// service locator.
        /// </summary>
        public WatcherBase<SettingCategoryPoco> CreateSettingCategoryWatcher()
        {
            return new SettingCategoryWatcher(ServiceLocator, CreateNewSYSt_SettingCategoryPoco);
        }

        #region Database records

        /// <summary>
        /// Cache for the column metadata below; it stays null until the property is first read.
        /// </summary>
        private IDatabaseTableColumnInformation _SYSt_SettingCategoryDatabaseTableColumnInformation;


        /// <summary>
        /// Built on first access and reused afterwards by this instance. Keys are the plain
        /// property names, which are the same names the filter conditions use, while ColumnName
        /// holds the bracketed SQL name.
        /// </summary>
        public IDatabaseTableColumnInformation GetSYSt_SettingCategoryDatabaseTableColumnInformation
        {
            get
            {
                // The null-coalescing assignment builds the object once, and later reads return
                // the cached instance.
                return _SYSt_SettingCategoryDatabaseTableColumnInformation ?? (_SYSt_SettingCategoryDatabaseTableColumnInformation =
                    new DatabaseTableColumnInformation
                    {
                        TableName = SYSt_SettingCategoryTableName,
                        Columns =
                            {
                                {"SYSt_SettingCategory_Id", new DatabaseColumnInformation {ColumnName = "[SYSt_SettingCategory_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType=SqlDbType.UniqueIdentifier}},
                                {"DisplayNameKey", new DatabaseColumnInformation {ColumnName = "[DisplayNameKey]", DataType = DbType.String, IsNullable = false, SqlDataType=SqlDbType.VarChar}},
                                {"DisplayNameBaseKey", new DatabaseColumnInformation {ColumnName = "[DisplayNameBaseKey]", DataType = DbType.String, IsNullable = false, SqlDataType=SqlDbType.VarChar}},
                                {"SortId", new DatabaseColumnInformation {ColumnName = "[SortId]", DataType = DbType.Int32, IsNullable = false, SqlDataType=SqlDbType.Int}},
                                {"RowVersion", new DatabaseColumnInformation {ColumnName = "[RowVersion]", DataType = DbType.Binary, IsNullable = false, SqlDataType=SqlDbType.Timestamp}},
                                {"SYSt_SettingPage_Id", new DatabaseColumnInformation {ColumnName = "[SYSt_SettingPage_Id]", DataType = DbType.Guid, IsNullable = false, SqlDataType=SqlDbType.UniqueIdentifier}},
                            }
                    });
            }
        }

        #endregion // Database records

    #region Manage permissions

        /// <summary>
        /// Returns an empty string, which makes the permission step in
        /// GetSettingCategoryFilterCondition leave a non-empty condition unchanged and turn an
        /// empty one into null.
        /// </summary>
        private string GeneratePermissionSqlSYSt_SettingCategory()
        {
            return string.Empty;
        }

        #endregion // #region Manage permissions

        #region Filter select for one generated class
        /// <summary>
        /// Returns null when there is no template or no condition could be built; otherwise returns
        /// the condition text and its parameters, with permission SQL optionally placed in front.
        /// </summary>
        public DatabaseConditionResult GetSettingCategoryFilterCondition(IDatabaseConnection connection, SettingCategoryPoco filterTemplate, bool includePermissions = true)
        {
            if (filterTemplate == null)
            {
                return null;
            }
            IFilterConditions filterConditions = filterTemplate;
            if (filterConditions == null)
            {
                return null;
            }
            // Translates the template's filter conditions into SQL using the table's column
            // metadata, the given connection and the custom-parameter callback of this class.
            DatabaseConditionResult condition = DatabaseConditionCreator.CreateDatabaseCondition(
                filterConditions.FilterConditions
                , GetSYSt_SettingCategoryDatabaseTableColumnInformation
                , connection
                , this.SetCustomConditionParameter
                );
            if (condition == null)
            {
                return null;
            }
            // Errors in the filter definition are raised as a fault exception rather than returned
            // to the caller.
            if (condition.HasErrors)
            {
                throw condition.Error.CreateFaultException();
            }
            // With includePermissions false, the condition is returned exactly as the creator
            // built it.
            if (includePermissions)
            {
                string permissionsSql = GeneratePermissionSqlSYSt_SettingCategory();
                if (!string.IsNullOrEmpty(condition.Condition))
                {
                    // Example: permission text "P" and condition "C" give "P AND C"; an empty
                    // permission text gives "C" unchanged.
                    condition.Condition = string.Format("{0}{1}{2}", permissionsSql, string.IsNullOrEmpty(permissionsSql) ? "" : " AND ", condition.Condition);
                }
                else
                {
                    // Empty permission text with an empty condition yields null, so callers add no
                    // WHERE clause.
                    condition.Condition = string.IsNullOrEmpty(permissionsSql) ? null : permissionsSql;
                }
            }
            return condition;
        }
        #endregion // Filter select for one generated class

        #region GetByTemplate functions

        /// <summary>
        /// Opens a connection for this one call and disposes it after the list is built; Process is
        /// given an empty sequence as its fallback.
        /// </summary>
        public IEnumerable<SettingCategoryPoco> GetSettingCategoryByTemplate(SettingCategoryPoco template)
        {
            return this.ExceptionManager.Process(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetSettingCategoryByTemplate(connection, template);
                }
            }, Enumerable.Empty<SettingCategoryPoco>());
        }

        /// <summary>
        /// Runs on the caller's connection and does not dispose it.
        /// </summary>
        public IEnumerable<SettingCategoryPoco> GetSettingCategoryByTemplate(IDatabaseConnection connection, SettingCategoryPoco template)
        {
            return ExceptionManager.Process(() =>
            {
                DatabaseConditionResult condition = GetSettingCategoryFilterCondition(connection, template);
                // A null condition or empty condition text produces no WHERE clause; otherwise "
                // WHERE " is added with its leading space.
                string conditionWhere = condition == null ? "" : string.IsNullOrEmpty(condition.Condition) ? "" : string.Format(" WHERE {0}", condition.Condition);
                // Example with no template and no filter: "SELECT <all six columns> FROM
                // [dbo].[SYSt_SettingCategory]" with nothing appended.
                string sql = string.Format("SELECT {0} FROM {1}{2}{3}", GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(template), SYSt_SettingCategoryTableName, SYSt_SettingCategoryJoin, conditionWhere);
                // The condition's parameters go with the command so the values stay outside the
                // SQL text; without a condition, null is passed.
                using (DbDataReader dbDataReader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, condition == null ? null : condition.DbParameter))
                {
                    // ToList runs the lazy iterator to its end while the reader is still open
                    // inside this using block; returning the iterator alone would read from a
                    // disposed reader.
                    return GetAllByTemplate(dbDataReader, template, CreateNewSYSt_SettingCategoryPocoByTemplate).ToList();
                }
            }, Enumerable.Empty<SettingCategoryPoco>());
        }

        /// <summary>
        /// Returns a stream object from the service locator instead of a list, or null as Process's
        /// fallback. The SQL is built by a callback that receives a connection, so filter
        /// parameters are created for that connection.
        /// </summary>
        public Stream GetSettingCategoryByTemplateAsStream(SettingCategoryPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            return this.ExceptionManager.Process(() =>
            {
                // A new stream instance comes from the service locator on each call and is
                // initialised here before it is returned.
                var asyncSerializePocoStream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                asyncSerializePocoStream.InitializeByTemplate(
                    connection =>
                    {
                        DatabaseConditionResult condition = GetSettingCategoryFilterCondition(connection, template);
                        string conditionWhere = condition == null ? "" : string.IsNullOrEmpty(condition.Condition) ? "" : string.Format(" WHERE {0}", condition.Condition);
                        // One batch with two statements: the first result set holds the total row
                        // count via COUNT_BIG, the second holds the rows. The same FROM, join and
                        // WHERE text fills both so the count matches the rows, and the SQL Server
                        // hint OPTION (FAST 100) is added only to the row query.
                        string sql = string.Format(
                            "SELECT COUNT_BIG(*) FROM {1}{2}{3}; SELECT {0} FROM {1}{2}{3}{4}",
                            GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(template),
                            SYSt_SettingCategoryTableName,
                            SYSt_SettingCategoryJoin,
                            conditionWhere,
                            " OPTION (FAST 100)");
                        // The condition's parameters are returned with the SQL so both statements
                        // of the batch share them.
                        return Tuple.Create(sql, condition == null ? null : condition.DbParameter);
                    },
                    CommandType.Text,
                    CommandBehavior.Default,
                    (r, p) => CreateNewSYSt_SettingCategoryPocoByTemplate(r, (SettingCategoryPoco)p), extendedDataAction, extendedDataContext, template
                    );
                // The row mapper casts its object argument back to SettingCategoryPoco; the
                // template passed last in the call above is that argument.
                return asyncSerializePocoStream;
            }, null);
        }
        #endregion // GetByTemplate functions

        /// <summary>
        /// Opens and disposes its own connection and delegates to the overload that takes a
        /// connection, with an empty sequence as the fallback.
        /// </summary>
        public IEnumerable<SettingCategoryPoco> GetAllSettingCategory(Guid sYSt_SettingCategory_Id)
        {
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllSettingCategory(connection, sYSt_SettingCategory_Id);
                }
            }, Enumerable.Empty<SettingCategoryPoco>());
        }


        #endregion

        #region SYSt_SettingPage

        /// <summary>
        /// Same shape as the category list, but the sixth column is SYSt_HelpTopic_Id; the category
        /// table instead holds SYSt_SettingPage_Id.
        /// </summary>
        protected const string SYSt_SettingPageDefaulSqlColums =
            @" 
                            [dbo].[SYSt_SettingPage].[SYSt_SettingPage_Id]
                            ,[dbo].[SYSt_SettingPage].[DisplayNameKey]
                            ,[dbo].[SYSt_SettingPage].[DisplayNameBaseKey]
                            ,[dbo].[SYSt_SettingPage].[SortId]
                            ,[dbo].[SYSt_SettingPage].[RowVersion]
                            ,[dbo].[SYSt_SettingPage].[SYSt_HelpTopic_Id]
                      ";

        /// <summary>
        /// Bracketed, schema-qualified name; any column prefix built from it must use the same
        /// form.
        /// </summary>
        protected const string SYSt_SettingPageTableName = @"[dbo].[SYSt_SettingPage]";

        /// <summary>
        /// Cache slot for this table's column metadata, null until set.
        /// </summary>
        private IDatabaseTableColumnInformation _SYSt_SettingPageDatabaseTableColumnInformation;

        #endregion

        #region SYSt_SettingDefinition

        /// <summary>
        /// Fourteen columns, with SYSt_SettingCategory_Id second and RowVersion last; a shape check
        /// on this table would have to follow this order.
        /// </summary>
        protected const string SYSt_SettingDefinitionDefaulSqlColums =
            @" 
                            [dbo].[SYSt_SettingDefinition].[SYSt_SettingDefinition_Id]
                            ,[dbo].[SYSt_SettingDefinition].[SYSt_SettingCategory_Id]
                            ,[dbo].[SYSt_SettingDefinition].[DisplayNameKey]
                            ,[dbo].[SYSt_SettingDefinition].[DisplayNameBaseKey]
                            ,[dbo].[SYSt_SettingDefinition].[DescriptionKey]
                            ,[dbo].[SYSt_SettingDefinition].[DescriptionBaseKey]
                            ,[dbo].[SYSt_SettingDefinition].[ControlType]
                            ,[dbo].[SYSt_SettingDefinition].[ValidScopes]
                            ,[dbo].[SYSt_SettingDefinition].[SortId]
                            ,[dbo].[SYSt_SettingDefinition].[RegExp]
                            ,[dbo].[SYSt_SettingDefinition].[EditMask]
                            ,[dbo].[SYSt_SettingDefinition].[CustomDialogAction]
                            ,[dbo].[SYSt_SettingDefinition].[CustomValidationFunc]
                            ,[dbo].[SYSt_SettingDefinition].[RowVersion]
                      ";

        /// <summary>
        /// Table name for the setting definitions, in the same bracketed dbo form as the other
        /// tables.
        /// </summary>
        protected const string SYSt_SettingDefinitionTableName = @"[dbo].[SYSt_SettingDefinition]";

        /// <summary>
        /// Cache slot for this table's column metadata, null until set.
        /// </summary>
        private IDatabaseTableColumnInformation _SYSt_SettingDefinitionDatabaseTableColumnInformation;

        #endregion

        #region SYSt_Setting

        /// <summary>
        /// The value row carries SYSt_SettingDefinition_Id together with SYSt_Principal_Id and
        /// Company_Id columns; RowVersion is last, as in the other SYSt_ lists.
        /// </summary>
        protected const string SYSt_SettingDefaulSqlColums =
            @" 
                            [dbo].[SYSt_Setting].[SYSt_Setting_Id]
                            ,[dbo].[SYSt_Setting].[SYSt_SettingDefinition_Id]
                            ,[dbo].[SYSt_Setting].[IsDefault]
                            ,[dbo].[SYSt_Setting].[SettingKey]
                            ,[dbo].[SYSt_Setting].[SettingValue]
                            ,[dbo].[SYSt_Setting].[SYSt_Principal_Id]
                            ,[dbo].[SYSt_Setting].[Company_Id]
                            ,[dbo].[SYSt_Setting].[RowVersion]
                      ";

        /// <summary>
        /// Table name for the setting values, in the same bracketed dbo form.
        /// </summary>
        protected const string SYSt_SettingTableName = @"[dbo].[SYSt_Setting]";

        /// <summary>
        /// Cache slot for the column metadata of the setting values table.
        /// </summary>
        private IDatabaseTableColumnInformation _SYSt_SettingDatabaseTableColumnInformation;

        #endregion

        #region SYSt_SettingDropDownValue

        /// <summary>
        /// Each drop-down row holds SYSt_SettingDefinition_Id and its own SettingValue, display
        /// keys and SortId.
        /// </summary>
        protected const string SYSt_SettingDropDownValueDefaulSqlColums =
            @" 
                            [dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDropDownValue_Id]
                            ,[dbo].[SYSt_SettingDropDownValue].[SYSt_SettingDefinition_Id]
                            ,[dbo].[SYSt_SettingDropDownValue].[SettingValue]
                            ,[dbo].[SYSt_SettingDropDownValue].[DisplayNameKey]
                            ,[dbo].[SYSt_SettingDropDownValue].[DisplayNameBaseKey]
                            ,[dbo].[SYSt_SettingDropDownValue].[SortId]
                            ,[dbo].[SYSt_SettingDropDownValue].[RowVersion]
                      ";

        /// <summary>
        /// Table name for the drop-down values, in the same bracketed dbo form.
        /// </summary>
        protected const string SYSt_SettingDropDownValueTableName = @"[dbo].[SYSt_SettingDropDownValue]";

        private IDatabaseTableColumnInformation _SYSt_SettingDropDownValueDatabaseTableColumnInformation;

        #endregion

        #region SYSt_HelpTopic

        /// <summary>
        /// Four columns, the shortest list here; SYSt_HelpTopic_Id is the column the page list also
        /// holds.
        /// </summary>
        protected const string SYSt_HelpTopicDefaulSqlColums =
            @" 
                            [dbo].[SYSt_HelpTopic].[SYSt_HelpTopic_Id]
                            ,[dbo].[SYSt_HelpTopic].[HelpUri]
                            ,[dbo].[SYSt_HelpTopic].[HelpTopicName]
                            ,[dbo].[SYSt_HelpTopic].[RowVersion]
                      ";

        /// <summary>
        /// Table name for the help topics, in the same bracketed dbo form.
        /// </summary>
        protected const string SYSt_HelpTopicTableName = @"[dbo].[SYSt_HelpTopic]";

        private IDatabaseTableColumnInformation _SYSt_HelpTopicDatabaseTableColumnInformation;

        #endregion

        #region tOptionCategories

        /// <summary>
        /// The t-prefixed tables use a different naming scheme from the SYSt_ ones, and this list
        /// has no row-version column.
        /// </summary>
        protected const string tOptionCategoriesDefaulSqlColums =
            @" 
                            [dbo].[tOptionCategories].[idOptionCategories]
                            ,[dbo].[tOptionCategories].[dcName]
                            ,[dbo].[tOptionCategories].[dcDescription]
                            ,[dbo].[tOptionCategories].[dbIsCollapsed]
                      ";

        protected const string tOptionCategoriesTableName = @"[dbo].[tOptionCategories]";

        private IDatabaseTableColumnInformation _tOptionCategoriesDatabaseTableColumnInformation;

        #endregion

        #region tOptions

        /// <summary>
        /// Eighteen columns, with the timestamp column in the middle rather than last, so any
        /// positional shape check must follow this order and not the SYSt_ pattern.
        /// </summary>
        protected const string tOptionsDefaulSqlColums =
            @" 
                            [dbo].[tOptions].[idOptions]
                            ,[dbo].[tOptions].[flOptionTree]
                            ,[dbo].[tOptions].[flCategory]
                            ,[dbo].[tOptions].[dcKey]
                            ,[dbo].[tOptions].[dcNameGUI]
                            ,[dbo].[tOptions].[dlGueltigkeit]
                            ,[dbo].[tOptions].[dcDescription]
                            ,[dbo].[tOptions].[dlDatatype]
                            ,[dbo].[tOptions].[dcDefaultValue]
                            ,[dbo].[tOptions].[dlAktentyp]
                            ,[dbo].[tOptions].[dcEditMask]
                            ,[dbo].[tOptions].[dcRegExp]
                            ,[dbo].[tOptions].[dlEditRestriction]
                            ,[dbo].[tOptions].[dcServer]
                            ,[dbo].[tOptions].[Timestamp]
                            ,[dbo].[tOptions].[CellTemplate]
                            ,[dbo].[tOptions].[Obsolete]
                            ,[dbo].[tOptions].[dlSetuptyp]
                      ";

        protected const string tOptionsTableName = @"[dbo].[tOptions]";

        private IDatabaseTableColumnInformation _tOptionsDatabaseTableColumnInformation;

        #endregion

        #region tOptionTree

        /// <summary>
        /// Thirteen columns; the row-version column here is spelled "timestamp" in lower case,
        /// unlike the one in tOptions.
        /// </summary>
        protected const string tOptionTreeDefaulSqlColums =
            @" 
                            [dbo].[tOptionTree].[idOptionTree]
                            ,[dbo].[tOptionTree].[dcName]
                            ,[dbo].[tOptionTree].[dlPosition]
                            ,[dbo].[tOptionTree].[dlKey]
                            ,[dbo].[tOptionTree].[dlColumnWidth]
                            ,[dbo].[tOptionTree].[dlDescriptionHeight]
                            ,[dbo].[tOptionTree].[dlShowRestriction]
                            ,[dbo].[tOptionTree].[dlHelpContextID]
                            ,[dbo].[tOptionTree].[ResxKeyTitle]
                            ,[dbo].[tOptionTree].[ResxNameTitle]
                            ,[dbo].[tOptionTree].[ResxKeyImage]
                            ,[dbo].[tOptionTree].[ResxNameImage]
                            ,[dbo].[tOptionTree].[timestamp]
                      ";

        protected const string tOptionTreeTableName = @"[dbo].[tOptionTree]";

        private IDatabaseTableColumnInformation _tOptionTreeDatabaseTableColumnInformation;

        #endregion

        #region tOptionLookups

        /// <summary>
        /// Five columns, with no row-version column; flOption is the second column.
        /// </summary>
        protected const string tOptionLookupsDefaulSqlColums =
            @" 
                            [dbo].[tOptionLookups].[idOptionLookups]
                            ,[dbo].[tOptionLookups].[flOption]
                            ,[dbo].[tOptionLookups].[dcName]
                            ,[dbo].[tOptionLookups].[dlKey]
                            ,[dbo].[tOptionLookups].[dlPosition]
                      ";

        protected const string tOptionLookupsTableName = @"[dbo].[tOptionLookups]";

        private IDatabaseTableColumnInformation _tOptionLookupsDatabaseTableColumnInformation;

        #endregion

        #region tUserSettings

        /// <summary>
        /// Nine columns, ending with Timestamp; the key is formed from flMitarbeiter, dlKey and
        /// dcSubKey, as listed.
        /// </summary>
        protected const string tUserSettingsDefaulSqlColums =
            @" 
                            [dbo].[tUserSettings].[IDUserSettings]
                            ,[dbo].[tUserSettings].[flMitarbeiter]
                            ,[dbo].[tUserSettings].[dlKey]
                            ,[dbo].[tUserSettings].[dcSubKey]
                            ,[dbo].[tUserSettings].[dmValue]
                            ,[dbo].[tUserSettings].[ddErstellt]
                            ,[dbo].[tUserSettings].[ddGeaendert]
                            ,[dbo].[tUserSettings].[dlTyp]
                            ,[dbo].[tUserSettings].[Timestamp]
                      ";

        /// <summary>
        /// Table name for the user settings, in the same bracketed dbo form.
        /// </summary>
        protected const string tUserSettingsTableName = @"[dbo].[tUserSettings]";

        /// <summary>
        /// Cache slot for the user settings column metadata, null until set.
        /// </summary>
        private IDatabaseTableColumnInformation _tUserSettingsDatabaseTableColumnInformation;

        #endregion

    }
}

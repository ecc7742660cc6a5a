/*
 * Maps rows of SYSt_SettingDefinition to SettingDefinitionPoco objects and builds the matching
 * select column lists. A template poco narrows both sides: the properties set on it pick the
 * columns that GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate lists and the fields that
 * CreateNewSYSt_SettingDefinitionPocoByTemplate reads back by column name, so a reader passed to
 * the latter should come from a select built with the same template. Without a template, or with
 * one that has no property set, the full mapping and the default column string are used.
 * IsSYSt_SettingDefinition tests a reader for the full fourteen-column layout, and the watcher is
 * built on the full mapping.
 */
using System;
using System.Data.Common;
using System.Text;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// The read helpers of SYSt_SettingDefinition, in the pattern generated for the other tables.
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {
        #region SYSt_SettingDefinition

        /// <summary>
        /// Extra join text for the select; empty in this base and open to override by a derived
        /// data layer.
        /// </summary>
        protected virtual string SYSt_SettingDefinitionJoin => @"";

        /// <summary>
        /// Hook to adjust the ORDER BY text; the base returns whatever the caller passed, including
        /// null or empty text.
        /// </summary>
        protected virtual string GetSYSt_SettingDefinitionOrderBy(string orderBy)
        {
            return orderBy;
        }

        /// <summary>
        /// Reads all fourteen columns by name into a new poco. This is the mapping used when no
        /// template narrows the fields, and the one handed to the watcher.
        /// </summary>
        protected SettingDefinitionPoco CreateNewSYSt_SettingDefinitionPoco(DbDataReader dbDataReader)
        {
            return new SettingDefinitionPoco
            {
                SYSt_SettingDefinition_Id = dbDataReader.GetGuid("SYSt_SettingDefinition_Id"),
                SYSt_SettingCategory_Id = dbDataReader.GetGuid("SYSt_SettingCategory_Id"),
                DisplayNameKey = dbDataReader.GetString("DisplayNameKey"),
                DisplayNameBaseKey = dbDataReader.GetString("DisplayNameBaseKey"),
                DescriptionKey = dbDataReader.GetString("DescriptionKey"),
                DescriptionBaseKey = dbDataReader.GetString("DescriptionBaseKey"),
                ControlType = dbDataReader.GetString("ControlType"),
                ValidScopes = dbDataReader.GetInt32("ValidScopes"),
                SortId = dbDataReader.GetInt32("SortId"),
                RegExp = dbDataReader.GetString("RegExp"),
                EditMask = dbDataReader.GetString("EditMask"),
                CustomDialogAction = dbDataReader.GetString("CustomDialogAction"),
                CustomValidationFunc = dbDataReader.GetString("CustomValidationFunc"),
                RowVersion = dbDataReader.GetBinary("RowVersion"),
            };
        }

        protected SettingDefinitionPoco CreateNewSYSt_SettingDefinitionPocoByTemplate(DbDataReader dbDataReader, SettingDefinitionPoco template)
        {
            // ValidProperties stays null until some property has been set on the template, so an
            // untouched template counts as no template and falls through to the full mapping.
            // Otherwise only the marked fields are read, and the rest keep the values a new poco
            // has.
            if (template != null && template.ValidProperties != null)
            {
                var result = new SettingDefinitionPoco();
                // Each test uses the property name, which is also the column name; a column is
                // read only when the template marks it, so the reader need not contain the others.
                if (template.GetIsValidFast("SYSt_SettingDefinition_Id"))
                {
                    result.SYSt_SettingDefinition_Id = dbDataReader.GetGuid("SYSt_SettingDefinition_Id");
                }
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
                if (template.GetIsValidFast("DescriptionKey"))
                {
                    result.DescriptionKey = dbDataReader.GetString("DescriptionKey");
                }
                if (template.GetIsValidFast("DescriptionBaseKey"))
                {
                    result.DescriptionBaseKey = dbDataReader.GetString("DescriptionBaseKey");
                }
                if (template.GetIsValidFast("ControlType"))
                {
                    result.ControlType = dbDataReader.GetString("ControlType");
                }
                if (template.GetIsValidFast("ValidScopes"))
                {
                    result.ValidScopes = dbDataReader.GetInt32("ValidScopes");
                }
                if (template.GetIsValidFast("SortId"))
                {
                    result.SortId = dbDataReader.GetInt32("SortId");
                }
                if (template.GetIsValidFast("RegExp"))
                {
                    result.RegExp = dbDataReader.GetString("RegExp");
                }
                if (template.GetIsValidFast("EditMask"))
                {
                    result.EditMask = dbDataReader.GetString("EditMask");
                }
                if (template.GetIsValidFast("CustomDialogAction"))
                {
                    result.CustomDialogAction = dbDataReader.GetString("CustomDialogAction");
                }
                if (template.GetIsValidFast("CustomValidationFunc"))
                {
                    result.CustomValidationFunc = dbDataReader.GetString("CustomValidationFunc");
                }
                if (template.GetIsValidFast("RowVersion"))
                {
                    // RowVersion, like every other field, is read only when the template marks it,
                    // so a narrowed result lacks it unless it was asked for.
                    result.RowVersion = dbDataReader.GetBinary("RowVersion");
                }
                return result;
            }
            // No template, or nothing set on it: read every column.
            return CreateNewSYSt_SettingDefinitionPoco(dbDataReader);
        }

        /// <summary>
        /// Builds the select list for a template: each marked property becomes table-qualified,
        /// bracketed column text followed by a comma, in the table's fixed column order. For
        /// example, with only DisplayNameKey and SortId set and a table name T, the result is
        /// T.[DisplayNameKey],T.[SortId].
        /// </summary>
        protected static string GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(SettingDefinitionPoco template)
        {
            if (template != null && template.ValidProperties != null)
            {
                var columns = new StringBuilder();
                // Every column is prefixed with the table name, which keeps the names unambiguous
                // when SYSt_SettingDefinitionJoin adds other tables.
                string tableName = SYSt_SettingDefinitionTableName;
                if (template.GetIsValidFast("SYSt_SettingDefinition_Id"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SYSt_SettingDefinition_Id");
                }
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
                if (template.GetIsValidFast("DescriptionKey"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "DescriptionKey");
                }
                if (template.GetIsValidFast("DescriptionBaseKey"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "DescriptionBaseKey");
                }
                if (template.GetIsValidFast("ControlType"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "ControlType");
                }
                if (template.GetIsValidFast("ValidScopes"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "ValidScopes");
                }
                if (template.GetIsValidFast("SortId"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "SortId");
                }
                if (template.GetIsValidFast("RegExp"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "RegExp");
                }
                if (template.GetIsValidFast("EditMask"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "EditMask");
                }
                if (template.GetIsValidFast("CustomDialogAction"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "CustomDialogAction");
                }
                if (template.GetIsValidFast("CustomValidationFunc"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "CustomValidationFunc");
                }
                if (template.GetIsValidFast("RowVersion"))
                {
                    columns.AppendFormat("{0}.[{1}],", tableName, "RowVersion");
                }
                // Each entry ends with a comma, so the last one is removed. A template whose set
                // properties all lie outside this table yields an empty string here, not the
                // default list, because its ValidProperties is non-null.
                string result = columns.ToString().Trim();
                if (result.Length > 0 && result.EndsWith(","))
                {
                    result = result.Remove(result.Length - 1);
                }
                return result;
            }
            // No usable template: fall back to the default column string.
            return SYSt_SettingDefinitionDefaulSqlColums;
        }

        /// <summary>
        /// True only when the reader's first fourteen columns carry exactly these names in exactly
        /// this order. The FieldCount test (more than 13, so at least 14) comes first, so
        /// GetName(13) is never asked of a shorter reader. Columns after RowVersion are allowed,
        /// while a select narrowed by a template, or one in another order, fails.
        /// </summary>
        protected static bool IsSYSt_SettingDefinition(DbDataReader dbDataReader)
        {
            return 13 < dbDataReader.FieldCount
                   && dbDataReader.GetName(0) == "SYSt_SettingDefinition_Id"
                   && dbDataReader.GetName(1) == "SYSt_SettingCategory_Id"
                   && dbDataReader.GetName(2) == "DisplayNameKey"
                   && dbDataReader.GetName(3) == "DisplayNameBaseKey"
                   && dbDataReader.GetName(4) == "DescriptionKey"
                   && dbDataReader.GetName(5) == "DescriptionBaseKey"
                   && dbDataReader.GetName(6) == "ControlType"
                   && dbDataReader.GetName(7) == "ValidScopes"
                   && dbDataReader.GetName(8) == "SortId"
                   && dbDataReader.GetName(9) == "RegExp"
                   && dbDataReader.GetName(10) == "EditMask"
                   && dbDataReader.GetName(11) == "CustomDialogAction"
                   && dbDataReader.GetName(12) == "CustomValidationFunc"
                   && dbDataReader.GetName(13) == "RowVersion";
        }

        /// <summary>
        /// The watcher receives the data layer's ServiceLocator and the full mapping rather than
        /// the template one, so each row it maps is read in all of its columns.
        /// </summary>
        public WatcherBase<SettingDefinitionPoco> CreateSettingDefinitionWatcher()
        {
            return new SettingDefinitionWatcher(ServiceLocator, CreateNewSYSt_SettingDefinitionPoco);
        }

        #endregion
    }
}

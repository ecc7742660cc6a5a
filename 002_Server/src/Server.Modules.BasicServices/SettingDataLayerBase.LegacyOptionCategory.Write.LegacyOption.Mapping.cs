/*
 * Inserts, updates and deletes rows of [dbo].[tOptionCategories], and turns data-reader rows into
 * option pocos. Upserts build SQL text whose column lists depend on which properties a poco marks
 * valid. That text is prepared once and reused for consecutive pocos with the same valid set, and
 * each execution yields the rows the statement reports back. Deletes reuse one prepared statement
 * keyed by id. For option rows, a reader row is mapped either in full or limited to a template's
 * valid properties, with a matching column-list builder and a check that a reader's column layout
 * fits before mapping.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.AccessControl;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.BasicServices.Settings.ParentChildSetting;
using Daltetec.Framework.Shared.Core.StructuredTables;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        /// <summary>
        /// Builds the upsert command for one poco, with only parameters and SQL text; values are
        /// assigned later by the caller. Only dcName, dcDescription and dbIsCollapsed are included
        /// when the poco marks them valid, so two pocos with different valid sets get different SQL
        /// text. Every variant ends by selecting the affected row back from a table variable.
        /// </summary>
        private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, LegacyOptionCategoryPoco poco)
        {
            List<DbParameter> mergeCommandParameters = new List<DbParameter>();
            System.Text.StringBuilder mergeCommandText = new System.Text.StringBuilder();
            // Tracks whether a list item has already been written, so the next one gets a leading
            // ", ". It is reset to false before each new list (source, SET, INSERT columns,
            // VALUES).
            bool needsComma = false;
            // Both branches route their OUTPUT into this table variable, and the final SELECT
            // reads it. Its column widths match the parameter sizes declared further down (50 and
            // 100 for the strings).
            mergeCommandText.Append($@"DECLARE @tmpTab table([idOptionCategories] int,[dcName] varchar(50),[dcDescription] varchar(100),[dbIsCollapsed] smallint); ");
            // MERGE is used from SQL Server major version 10 onward. Older servers take the
            // UPDATE-then-INSERT path in the else branch, which yields the same result shape.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                    mergeCommandText.Append(@"MERGE [dbo].[tOptionCategories] ");
                // The source row always carries the key. Example: with only dcName valid this
                // becomes "USING (SELECT @idOptionCategories AS [idOptionCategories], @dcName AS
                // [dcName]) [source]".
                mergeCommandText.Append(@"USING (SELECT ");
                mergeCommandText.Append(needsComma ? ", " : @"");
                mergeCommandText.Append(@"@idOptionCategories AS [idOptionCategories]");
                needsComma = true;
                if (poco.GetIsValidFast(@"dcName"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dcName AS [dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dcDescription"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dcDescription AS [dcDescription]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dbIsCollapsed"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dbIsCollapsed AS [dbIsCollapsed]");
                    needsComma = true;
                }
                mergeCommandText.Append(@") [source] ");
                // A row matches on the key alone, so a key with no existing row falls to the
                // insert branch.
                mergeCommandText.Append(@" ON [dbo].[tOptionCategories].[idOptionCategories] = [source].[idOptionCategories]");
                mergeCommandText.Append(@" WHEN MATCHED");
                mergeCommandText.Append(@" THEN UPDATE SET ");
                // Only valid columns are overwritten on update, so properties the poco does not
                // mark valid keep their stored values.
                needsComma = false;
                if (poco.GetIsValidFast(@"dcName"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dcName] = source.[dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dcDescription"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dcDescription] = source.[dcDescription]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dbIsCollapsed"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dbIsCollapsed] = source.[dbIsCollapsed]");
                    needsComma = true;
                }
                // The key column is not in the insert list, so a newly inserted row gets its key
                // from the table side rather than from @idOptionCategories.
                mergeCommandText.Append(" WHEN NOT MATCHED THEN INSERT(");
                needsComma = false;
                if (poco.GetIsValidFast(@"dcName"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dcDescription"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dcDescription]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dbIsCollapsed"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"[dbIsCollapsed]");
                    needsComma = true;
                }
                mergeCommandText.Append(") VALUES (");
                needsComma = false;
                if (poco.GetIsValidFast(@"dcName"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dcName");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dcDescription"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dcDescription");
                    needsComma = true;
                }
                if (poco.GetIsValidFast(@"dbIsCollapsed"))
                {
                    mergeCommandText.Append(needsComma ? ", " : @"");
                    mergeCommandText.Append(@"@dbIsCollapsed");
                    needsComma = true;
                }
                // All four columns are output regardless of which were written, so the caller
                // always receives the full stored row.
                mergeCommandText.Append(@") OUTPUT ");
                // For inserted or updated rows the new value is taken. Deleted supplies the
                // pre-update value only where the new one is NULL.
                mergeCommandText.Append(@"COALESCE(Inserted.[idOptionCategories], Deleted.[idOptionCategories]) AS [idOptionCategories]");
                mergeCommandText.Append(@",COALESCE(Inserted.[dcName], Deleted.[dcName]) AS [dcName]");
                    mergeCommandText.Append(@",COALESCE(Inserted.[dcDescription], Deleted.[dcDescription]) AS [dcDescription]");
                    mergeCommandText.Append(@",COALESCE(Inserted.[dbIsCollapsed], Deleted.[dbIsCollapsed]) AS [dbIsCollapsed]");
                mergeCommandText.Append(@" INTO @tmpTab; ");
                    // The row count of this SELECT is what the caller reads back: one row per
                    // upserted category.
                    mergeCommandText.Append(@"SELECT * FROM @tmpTab; ");
            }
            else
            {
                    // Fallback path: try an UPDATE first and capture the touched row into @tmpTab.
                    mergeCommandText.Append(@" UPDATE [dbo].[tOptionCategories] SET ");
                    needsComma = false;
                    if (poco.GetIsValidFast(@"dcName"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dcName] = @dcName");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dcDescription"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dcDescription] = @dcDescription");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dbIsCollapsed"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dbIsCollapsed] = @dbIsCollapsed");
                        needsComma = true;
                    }
                mergeCommandText.Append(@" OUTPUT ");
                    mergeCommandText.Append(@"Inserted.[idOptionCategories] AS [idOptionCategories]");
                    mergeCommandText.Append(@",Inserted.[dcName] AS [dcName]");
                    mergeCommandText.Append(@",Inserted.[dcDescription] AS [dcDescription]");
                    mergeCommandText.Append(@",Inserted.[dbIsCollapsed] AS [dbIsCollapsed]");
                mergeCommandText.Append(@" INTO @tmpTab ");
                    // The WHERE clause follows the OUTPUT INTO clause, as T-SQL requires for
                    // UPDATE ... OUTPUT.
                    mergeCommandText.Append(@" WHERE [dbo].[tOptionCategories].[idOptionCategories] = @idOptionCategories");
                mergeCommandText.Append(@"; ");
                // An empty @tmpTab means the UPDATE found no row with that key, and only then is
                // the INSERT run. When the UPDATE hit a row, the INSERT is skipped and @tmpTab
                // already holds the result.
                mergeCommandText.Append(@" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                    // As in the MERGE branch, the key is left out of the insert column list.
                    mergeCommandText.Append(@"INSERT INTO [dbo].[tOptionCategories](");
                    needsComma = false;
                    if (poco.GetIsValidFast(@"dcName"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dcName]");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dcDescription"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dcDescription]");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dbIsCollapsed"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"[dbo].[tOptionCategories].[dbIsCollapsed]");
                        needsComma = true;
                    }
                    mergeCommandText.Append(@") OUTPUT ");
                    mergeCommandText.Append(@"Inserted.[idOptionCategories] AS [idOptionCategories]");
                    mergeCommandText.Append(@",Inserted.[dcName] AS [dcName]");
                    mergeCommandText.Append(@",Inserted.[dcDescription] AS [dcDescription]");
                    mergeCommandText.Append(@",Inserted.[dbIsCollapsed] AS [dbIsCollapsed]");
                mergeCommandText.Append(@" INTO @tmpTab ");
                    mergeCommandText.Append(@"VALUES (");
                    needsComma = false;
                    if (poco.GetIsValidFast(@"dcName"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"@dcName");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dcDescription"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"@dcDescription");
                        needsComma = true;
                    }
                    if (poco.GetIsValidFast(@"dbIsCollapsed"))
                    {
                        mergeCommandText.Append(needsComma ? ", " : @"");
                        mergeCommandText.Append(@"@dbIsCollapsed");
                        needsComma = true;
                    }
                mergeCommandText.Append(@"); ");
                // Returns either the updated row or the inserted row, whichever statement filled
                // @tmpTab.
                mergeCommandText.Append(@"SELECT * FROM @tmpTab;");
            }
            
            // The key parameter is declared unconditionally because the MERGE source, the UPDATE's
            // WHERE clause and the ON clause all reference it.
            mergeCommandParameters.Add(connection.CreateParameter(@"@idOptionCategories", @System.Data.DbType.Int32, 4, 10, 0));
            // Optional parameters are added under the same validity checks used for the SQL text,
            // so every @name in the text has a declared parameter.
            if (poco.GetIsValidFast(@"dcName"))
            {
                mergeCommandParameters.Add(connection.CreateParameter(@"@dcName", @System.Data.DbType.String, 50, 0, 0));
            }
            if (poco.GetIsValidFast(@"dcDescription"))
            {
                mergeCommandParameters.Add(connection.CreateParameter(@"@dcDescription", @System.Data.DbType.String, 100, 0, 0));
            }
            if (poco.GetIsValidFast(@"dbIsCollapsed"))
            {
                mergeCommandParameters.Add(connection.CreateParameter(@"@dbIsCollapsed", @System.Data.DbType.Int16, 2, 5, 0));
            }
            // The parameter order here does not need to match the text, since parameters are bound
            // by name.
            return connection.CreateCommand(mergeCommandText.ToString(), System.Data.CommandType.Text, mergeCommandParameters.ToArray());
        }

        /// <summary>
        /// Single-poco convenience overload. FirstOrDefault stops the lazy sequence after the first
        /// row, and it yields null if the statement returned nothing.
        /// </summary>
        public LegacyOptionCategoryPoco InsertOrUpdateLegacyOptionCategory(LegacyOptionCategoryPoco poco)
            => this.InsertOrUpdatePreparedLegacyOptionCategory(poco.AsEnumerable()).FirstOrDefault();

        public LegacyOptionCategoryPoco InsertOrUpdateLegacyOptionCategory(IDatabaseConnection connection, LegacyOptionCategoryPoco poco)
            => this.InsertOrUpdatePreparedLegacyOptionCategory(connection, poco.AsEnumerable()).FirstOrDefault();

        /// <summary>
        /// Opens its own connection. ToList forces the whole lazy upsert to run before the using
        /// block disposes the connection; returning the lazy sequence directly would execute
        /// against a disposed connection.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> InsertOrUpdatePreparedLegacyOptionCategory(IEnumerable<LegacyOptionCategoryPoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                return this.InsertOrUpdatePreparedLegacyOptionCategory(connection, pocos).ToList();
            }
        }
        
        /// <summary>
        /// Iterator method, so nothing executes until the result is enumerated, and the connection
        /// must stay open for that whole time. One command is kept prepared and rebuilt only when a
        /// poco's set of valid properties differs from the poco the command was built for.
        /// </summary>
        public IEnumerable<LegacyOptionCategoryPoco> InsertOrUpdatePreparedLegacyOptionCategory(IDatabaseConnection connection, IEnumerable<LegacyOptionCategoryPoco> pocos)
        {
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                foreach (LegacyOptionCategoryPoco poco in pocos)
                {
                    // Example: three pocos where the first two mark only dcName valid and the
                    // third marks dcName and dcDescription gives two command builds, the second
                    // replacing the first.
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        // The previous command is disposed before being replaced, so at most one
                        // prepared command is alive at a time.
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }

                    // Values are copied only for valid properties, which are exactly the
                    // parameters the current command declares.
                    if (poco.GetIsValidFast(@"idOptionCategories"))
                    {
                        preparedCommand["@idOptionCategories"] = poco.idOptionCategories;
                    }
                    if (poco.GetIsValidFast(@"dcName"))
                    {
                        preparedCommand["@dcName"] = poco.dcName;
                    }
                    if (poco.GetIsValidFast(@"dcDescription"))
                    {
                        preparedCommand["@dcDescription"] = poco.dcDescription;
                    }
                    if (poco.GetIsValidFast(@"dbIsCollapsed"))
                    {
                        preparedCommand["@dbIsCollapsed"] = poco.dbIsCollapsed;
                    }
                    // Each poco is executed separately and yields its own result rows before the
                    // next poco is processed.
                    using (var dbDataReader = connection.ExecuteReader(preparedCommand))
                    {
                        // ToList reads every row of the reader before the first yield, so the
                        // consumer's work between items does not interleave with an open read.
                        foreach (LegacyOptionCategoryPoco p in GetAll(dbDataReader, IstOptionCategories, this.CreateNewtOptionCategoriesPoco).ToList())
                        {
                            yield return p;
                        }
                    }
                }
            }
            finally
            {
                // Runs when enumeration completes, or when the consumer stops early (as
                // FirstOrDefault does), so the last prepared command is disposed in both cases.
                preparedCommand?.Dispose();
            }
        }
        
        /// <summary>
        /// Opens its own connection and deletes eagerly; unlike the upsert, this method is not
        /// lazy.
        /// </summary>
        public void DeletePreparedLegacyOptionCategory(IEnumerable<LegacyOptionCategoryPoco> pocos)
        {
            using (var connection = DatabaseConnectionsManager.CreateConnection())
            {
                this.DeletePreparedLegacyOptionCategory(connection, pocos);
            }
        }
        
        public void DeletePreparedLegacyOptionCategory(IDatabaseConnection connection, IEnumerable<LegacyOptionCategoryPoco> pocos)
        {
            // Deletion is by key only; no other poco property is consulted.
            string deleteCommandText = $@"DELETE FROM [dbo].[tOptionCategories]  
                           WHERE [dbo].[tOptionCategories].[idOptionCategories] = @idOptionCategories
                            ";
            
            // The statement and its single key parameter are fixed, so one prepared command serves
            // every poco.
            using (var preparedCommand = connection.CreateCommand(deleteCommandText, System.Data.CommandType.Text, new System.Data.Common.DbParameter [] {
                        connection.CreateParameter(@"@idOptionCategories", System.Data.DbType.Int32, 4, 10, 0)
                    }))
            {
                // Prepared even when the sequence is empty, in which case no DELETE is executed.
                preparedCommand.Prepare();
                pocos.AllExecute(p =>
                {
                    // Each poco's key is rebound before its own execution, so one DELETE runs per
                    // poco. A key with no row simply affects nothing.
                    preparedCommand["@idOptionCategories"] = p.idOptionCategories;
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }
        
        /// <summary>
        /// Extra join text for option queries. The base returns an empty string, and a derived
        /// layer can override it.
        /// </summary>
        protected virtual string tOptionsJoin
        {
            get { return ""; }
        }
        
        /// <summary>
        /// Hook for adjusting an option query's ORDER BY; the base passes the given text through
        /// unchanged.
        /// </summary>
        protected virtual string GettOptionsOrderBy(string orderBy)
        {
            return orderBy;
        }
        
        /// <summary>
        /// Maps the current reader row into an option poco by column name, so column order does not
        /// matter here. flCategory, dlAktentyp and dlEditRestriction are read as nullable ints.
        /// </summary>
        protected LegacyOptionPoco CreateNewtOptionsPoco(DbDataReader dbDataReader)
        {
            return  new LegacyOptionPoco
            {
                idOptions = dbDataReader.GetInt32("idOptions"),
                flOptionTree = dbDataReader.GetInt32("flOptionTree"),
                flCategory = dbDataReader.GetNullableInt32("flCategory"),
                dcKey = dbDataReader.GetString("dcKey"),
                dcNameGUI = dbDataReader.GetString("dcNameGUI"),
                dlGueltigkeit = dbDataReader.GetInt16("dlGueltigkeit"),
                dcDescription = dbDataReader.GetString("dcDescription"),
                dlDatatype = dbDataReader.GetInt16("dlDatatype"),
                dcDefaultValue = dbDataReader.GetString("dcDefaultValue"),
                dlAktentyp = dbDataReader.GetNullableInt32("dlAktentyp"),
                dcEditMask = dbDataReader.GetString("dcEditMask"),
                dcRegExp = dbDataReader.GetString("dcRegExp"),
                dlEditRestriction = dbDataReader.GetNullableInt32("dlEditRestriction"),
                dcServer = dbDataReader.GetString("dcServer"),
                Timestamp = dbDataReader.GetBinary("Timestamp"),
                CellTemplate = dbDataReader.GetInt32("CellTemplate"),
				Obsolete = dbDataReader.GetBoolean("Obsolete"),
                dlSetuptyp = dbDataReader.GetInt32("dlSetuptyp"),
                
            };
        }
        
        /// <summary>
        /// Reads only the columns the template marks valid and leaves the other properties at their
        /// defaults. This pairs with the column list built from the same template, where unselected
        /// columns are absent from the reader.
        /// </summary>
        protected LegacyOptionPoco CreateNewtOptionsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionPoco template)
        {
            // With no template, or one with no valid-property set, every column is read through
            // the full mapper below.
            if (template != null && template.ValidProperties != null)
            {
                // Starts empty, so each property is set only by the matching validity check that
                // follows.
                var poco =  new LegacyOptionPoco
                {
                    
                };


                if (template.GetIsValidFast("idOptions"))
                {
                    poco.idOptions = dbDataReader.GetInt32("idOptions");
                }
                if (template.GetIsValidFast("flOptionTree"))
                {
                    poco.flOptionTree = dbDataReader.GetInt32("flOptionTree");
                }
                if (template.GetIsValidFast("flCategory"))
                {
                    poco.flCategory = dbDataReader.GetNullableInt32("flCategory");
                }
                if (template.GetIsValidFast("dcKey"))
                {
                    poco.dcKey = dbDataReader.GetString("dcKey");
                }
                if (template.GetIsValidFast("dcNameGUI"))
                {
                    poco.dcNameGUI = dbDataReader.GetString("dcNameGUI");
                }
                if (template.GetIsValidFast("dlGueltigkeit"))
                {
                    poco.dlGueltigkeit = dbDataReader.GetInt16("dlGueltigkeit");
                }
                if (template.GetIsValidFast("dcDescription"))
                {
                    poco.dcDescription = dbDataReader.GetString("dcDescription");
                }
                if (template.GetIsValidFast("dlDatatype"))
                {
                    poco.dlDatatype = dbDataReader.GetInt16("dlDatatype");
                }
                if (template.GetIsValidFast("dcDefaultValue"))
                {
                    poco.dcDefaultValue = dbDataReader.GetString("dcDefaultValue");
                }
                if (template.GetIsValidFast("dlAktentyp"))
                {
                    poco.dlAktentyp = dbDataReader.GetNullableInt32("dlAktentyp");
                }
                if (template.GetIsValidFast("dcEditMask"))
                {
                    poco.dcEditMask = dbDataReader.GetString("dcEditMask");
                }
                if (template.GetIsValidFast("dcRegExp"))
                {
                    poco.dcRegExp = dbDataReader.GetString("dcRegExp");
                }
                if (template.GetIsValidFast("dlEditRestriction"))
                {
                    poco.dlEditRestriction = dbDataReader.GetNullableInt32("dlEditRestriction");
                }
                if (template.GetIsValidFast("dcServer"))
                {
                    poco.dcServer = dbDataReader.GetString("dcServer");
                }
                if (template.GetIsValidFast("Timestamp"))
                {
                    poco.Timestamp = dbDataReader.GetBinary("Timestamp");
                }
                if (template.GetIsValidFast("CellTemplate"))
                {
                    poco.CellTemplate = dbDataReader.GetInt32("CellTemplate");
                }
                if (template.GetIsValidFast("Obsolete"))
                {
                    poco.Obsolete = dbDataReader.GetBoolean("Obsolete");
                }
                if (template.GetIsValidFast("dlSetuptyp"))
                {
                    poco.dlSetuptyp = dbDataReader.GetInt32("dlSetuptyp");
                }
                return poco;
            }
            // Fallback: requires the reader to contain every option column.
            return this.CreateNewtOptionsPoco(dbDataReader);
        }

        /// <summary>
        /// Builds the SELECT column list for a template: each valid property becomes
        /// "&lt;table&gt;.[column]," and the trailing comma is removed. Example: a template marking
        /// idOptions and dcKey valid gives "&lt;table&gt;.[idOptions],&lt;table&gt;.[dcKey]".
        /// </summary>
        protected static string GettOptionsDefaulSqlColumsFromTemplate(LegacyOptionPoco template)
        {
            if (template != null && template.ValidProperties != null)
            {
                System.Text.StringBuilder columns = new System.Text.StringBuilder();
                // The table name is the same for every column, so it is fetched once.
                string sqlTableName = tOptionsTableName;
                if (template.GetIsValidFast("idOptions"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "idOptions");
                }
                if (template.GetIsValidFast("flOptionTree"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "flOptionTree");
                }
                if (template.GetIsValidFast("flCategory"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "flCategory");
                }
                if (template.GetIsValidFast("dcKey"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcKey");
                }
                if (template.GetIsValidFast("dcNameGUI"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcNameGUI");
                }
                if (template.GetIsValidFast("dlGueltigkeit"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dlGueltigkeit");
                }
                if (template.GetIsValidFast("dcDescription"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcDescription");
                }
                if (template.GetIsValidFast("dlDatatype"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dlDatatype");
                }
                if (template.GetIsValidFast("dcDefaultValue"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcDefaultValue");
                }
                if (template.GetIsValidFast("dlAktentyp"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dlAktentyp");
                }
                if (template.GetIsValidFast("dcEditMask"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcEditMask");
                }
                if (template.GetIsValidFast("dcRegExp"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcRegExp");
                }
                if (template.GetIsValidFast("dlEditRestriction"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dlEditRestriction");
                }
                if (template.GetIsValidFast("dcServer"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dcServer");
                }
                if (template.GetIsValidFast("Timestamp"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "Timestamp");
                }
                if (template.GetIsValidFast("CellTemplate"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "CellTemplate");
                }
                if (template.GetIsValidFast("Obsolete"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "Obsolete");
                }
                if (template.GetIsValidFast("dlSetuptyp"))
                {
                    columns.AppendFormat("{0}.[{1}],", sqlTableName, "dlSetuptyp");
                }
                // Trim only removes surrounding whitespace; the trailing comma is handled next.
                string columnsString = columns.ToString().Trim();
                // When no property is valid, the string is empty and is returned as is, giving an
                // empty column list.
                if (columnsString.Length > 0 && columnsString.EndsWith(","))
                {
                    columnsString = columnsString.Remove(columnsString.Length - 1);
                }
                return columnsString;
            }
            // Without a usable template, the full default column list is used.
            return tOptionsDefaulSqlColums;
        }
        
        /// <summary>
        /// Checks that a reader's layout is an option result before mapping it. The first 18
        /// columns must have exactly these names in this order, and extra trailing columns are
        /// allowed.
        /// </summary>
        protected static bool IstOptions(DbDataReader dbDataReader)
        {
            // The count test comes first, so the && short-circuit stops GetName from being called
            // on an index the reader does not have; 17 < FieldCount means at least 18 columns.
            return
            17 < dbDataReader.FieldCount &&
            dbDataReader.GetName(0) == "idOptions" &&
            dbDataReader.GetName(1) == "flOptionTree" &&
            dbDataReader.GetName(2) == "flCategory" &&
            dbDataReader.GetName(3) == "dcKey" &&
            dbDataReader.GetName(4) == "dcNameGUI" &&
            dbDataReader.GetName(5) == "dlGueltigkeit" &&
            dbDataReader.GetName(6) == "dcDescription" &&
            dbDataReader.GetName(7) == "dlDatatype" &&
            dbDataReader.GetName(8) == "dcDefaultValue" &&
            dbDataReader.GetName(9) == "dlAktentyp" &&
            dbDataReader.GetName(10) == "dcEditMask" &&
            dbDataReader.GetName(11) == "dcRegExp" &&
            dbDataReader.GetName(12) == "dlEditRestriction" &&
            dbDataReader.GetName(13) == "dcServer" &&
            dbDataReader.GetName(14) == "Timestamp" &&
            dbDataReader.GetName(15) == "CellTemplate" &&
            dbDataReader.GetName(16) == "Obsolete" &&
            dbDataReader.GetName(17) == "dlSetuptyp";
        }

        /// <summary>
        /// Creates a watcher for option pocos that maps rows with the full mapper, so the rows it
        /// reads need all the option columns.
        /// </summary>
        public WatcherBase<LegacyOptionPoco> CreateLegacyOptionWatcher()
        {
            return new LegacyOptionWatcher(ServiceLocator, this.CreateNewtOptionsPoco);
        }
    }
}

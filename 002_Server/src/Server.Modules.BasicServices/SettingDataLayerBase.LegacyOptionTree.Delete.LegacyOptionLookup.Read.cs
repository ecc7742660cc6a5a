/*
 * Reads rows of the option-lookup table and deletes option-tree rows by key for the settings data
 * layer. All SELECT text is assembled by string formatting from the table name, a column list, the
 * overridable join and ORDER BY hooks, the permission text and a WHERE clause. Template-based
 * reads take their column list, WHERE clause and row mapping from the fields the template marks
 * valid. Its filter conditions go through GetLegacyOptionLookupFilterCondition. List variants read
 * every row through the reader before it is disposed. Stream variants hand a COUNT_BIG statement
 * plus the data query to an AsyncSerializePocoStream, which is returned as the Stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using Microsoft.Practices.ServiceLocation;

using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.AccessControl;

using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
    
namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase 
    {
        #region public Delete Methods
        #region PreparedLegacyOptionTreeDelete
        /// <summary>
        /// Deletes one tOptionTree row per poco, matched on idOptionTree, through the caller's
        /// connection. The connection is used as given and not disposed here; only the command is
        /// disposed when the using block ends.
        /// </summary>
        public void DeletePreparedLegacyOptionTree(IDatabaseConnection connection, IEnumerable<LegacyOptionTreePoco> pocos)
        {
            // The single @idOptionTree parameter is declared as Int32 with size 4, precision 10
            // and scale 0, and its value is set on each loop pass.
            const string sql = @"DELETE FROM [dbo].[tOptionTree]  
                           WHERE [dbo].[tOptionTree].[idOptionTree] = @idOptionTree
                            ";
            //Create prepared SQL-Command
            using (IDatabaseCommand preparedCommand = connection.CreateCommand(sql,
                       CommandType.Text,
                       connection.CreateParameter("@idOptionTree",
                           DbType.Int32, 4,
                           10, 0)                          
                   ))
            {
                // The command is prepared once, and the loop below reuses it for every poco,
                // changing only the parameter value. An empty sequence prepares the command but
                // runs no DELETE.
                preparedCommand.Prepare();
                // Each poco triggers its own ExecuteNonQuery call. Pocos with the same
                // idOptionTree produce repeated deletes of the same key.
                pocos.AllExecute((p) =>
                {
                    // The value has to be assigned before the execution below, because the
                    // prepared command keeps whatever value the previous poco left in it.
                    preparedCommand["@idOptionTree"] = p.idOptionTree;

                    //Prepared Command Execution
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }

        #endregion
        #endregion




        #region Private Properties tOptionLookups


        /// <summary>
        /// Extra text placed directly after the table name in every SELECT and in the COUNT
        /// statements that include it. An override must supply its own leading space, since nothing
        /// is inserted between the table name and this value.
        /// </summary>
        protected virtual string tOptionLookupsJoin
        {
            get
            {
                // The empty default means the SELECTs read only the table itself.
                return "";
            }
        }

        /// <summary>
        /// Hook that maps an ORDER BY expression. The callers pass "" and add " ORDER BY " only
        /// when the result is non-empty, so with this default no ordering clause is produced.
        /// </summary>
        protected virtual string GettOptionLookupsOrderBy(string orderBy)
        {
            return orderBy;
        }
        #endregion
        #region Public Methods

        #region tOptionLookups

        /// <summary>
        /// Maps the current reader row to a poco by reading all five columns by name. The query
        /// must therefore return every one of them, as tOptionLookupsDefaulSqlColums is used for.
        /// </summary>
        protected LegacyOptionLookupPoco CreateNewtOptionLookupsPoco(DbDataReader dbDataReader)
        {
            return new LegacyOptionLookupPoco
            {
                idOptionLookups = dbDataReader.GetInt32("idOptionLookups"),
                flOption = dbDataReader.GetInt32("flOption"),
                dcName = dbDataReader.GetString("dcName"),
                dlKey = dbDataReader.GetInt32("dlKey"),
                dlPosition = dbDataReader.GetInt32("dlPosition")
            };
        }
        /// <summary>
        /// Per Template verwendete Spalten mit CreateNewtOptionLookupsPoco verarbeiten  
        /// ACHTUNG Neue Felder, die Nicht in CreateNewtOptionLookupsPoco verarbeitet werden im CreateNewtOptionLookupsPocoByTemplatek bearbeiten !!!
        /// </summary>
        /// <param name="dbDataReader">Datensatz</param>
        /// <param name="template">Filter Template</param>
        /// <returns>LegacyOptionLookupPoco</returns>
        protected LegacyOptionLookupPoco CreateNewtOptionLookupsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionLookupPoco template)
        {
            // A missing template, or one with no ValidProperties, falls back to the full mapping,
            // matching the full column list chosen by GettOptionLookupsDefaulSqlColumsFromTemplate
            // in the same case.
            if (!(template != null && template.ValidProperties != null))
                return CreateNewtOptionLookupsPoco(dbDataReader);

            // Fields the template does not mark valid keep their default values, because those
            // columns are not in the SELECT list and cannot be read.
            var result = new LegacyOptionLookupPoco();

            // Each check here must match the column check of the same name in
            // GettOptionLookupsDefaulSqlColumsFromTemplate. Reading a column the query did not
            // select would fail.
            if (template.GetIsValidFast("idOptionLookups"))
            {
                result.idOptionLookups = dbDataReader.GetInt32("idOptionLookups");
            }

            if (template.GetIsValidFast("flOption"))
            {
                result.flOption = dbDataReader.GetInt32("flOption");
            }

            if (template.GetIsValidFast("dcName"))
            {
                result.dcName = dbDataReader.GetString("dcName");
            }

            if (template.GetIsValidFast("dlKey"))
            {
                result.dlKey = dbDataReader.GetInt32("dlKey");
            }

            if (template.GetIsValidFast("dlPosition"))
            {
                result.dlPosition = dbDataReader.GetInt32("dlPosition");
            }

            return result;

        }
        /// <summary>
        /// Builds the SELECT column list from the template's valid fields. For example, with only
        /// idOptionLookups and dcName valid, the result is "T.[idOptionLookups],T.[dcName]", where
        /// T is the value of tOptionLookupsTableName.
        /// </summary>
        protected static string GettOptionLookupsDefaulSqlColumsFromTemplate(LegacyOptionLookupPoco template)
        {
            // Without usable ValidProperties, the full default column list is returned, which
            // CreateNewtOptionLookupsPoco expects.
            if (!(template != null && template.ValidProperties != null))
                return tOptionLookupsDefaulSqlColums;

            var sb = new StringBuilder();

            var tablename = tOptionLookupsTableName;
            if (template.GetIsValidFast("idOptionLookups"))
            {
                // Each entry ends in a comma so the entries can be appended in a row. The last
                // comma is removed after the loop.
                sb.AppendFormat("{0}.[{1}],", tablename, "idOptionLookups");
            }
            if (template.GetIsValidFast("flOption"))
            {
                sb.AppendFormat("{0}.[{1}],", tablename, "flOption");
            }
            if (template.GetIsValidFast("dcName"))
            {
                sb.AppendFormat("{0}.[{1}],", tablename, "dcName");
            }
            if (template.GetIsValidFast("dlKey"))
            {
                sb.AppendFormat("{0}.[{1}],", tablename, "dlKey");
            }
            if (template.GetIsValidFast("dlPosition"))
            {
                sb.AppendFormat("{0}.[{1}],", tablename, "dlPosition");
            }

            // Trim strips only surrounding whitespace. The one trailing comma left by the last
            // entry is removed just below.
            var result = sb.ToString().Trim();


            // The length check covers a template that marks none of these five fields valid, in
            // which case the result stays an empty string.
            if (result.Length > 0 && result.EndsWith(","))
            {
                result = result.Remove(result.Length - 1);
            }


            return result;

        }
        /// <summary>
        /// Shape check handed to GetAll. It accepts a reader only when it has at least five fields
        /// and the first five are named exactly idOptionLookups, flOption, dcName, dlKey and
        /// dlPosition, in that order.
        /// </summary>
        protected static bool IstOptionLookups(DbDataReader dbDataReader)
        {
            return (dbDataReader.FieldCount > 4 &&
                    dbDataReader.GetName(0) == "idOptionLookups" &&
                    dbDataReader.GetName(1) == "flOption" &&
                    dbDataReader.GetName(2) == "dcName" &&
                    dbDataReader.GetName(3) == "dlKey" &&
                    dbDataReader.GetName(4) == "dlPosition");
        }

        public WatcherBase<LegacyOptionLookupPoco> CreateLegacyOptionLookupWatcher()
        {
            // The watcher receives the full-row mapper, so any rows it maps get all five fields
            // filled.
            return new LegacyOptionLookupWatcher(ServiceLocator, CreateNewtOptionLookupsPoco);
        }                    
        /// <summary>
        /// Builds the column metadata lazily on the first get and caches it in the backing field,
        /// so later gets return the same instance. DatabaseConditionCreator uses it to turn filter
        /// conditions into SQL.
        /// </summary>
        public IDatabaseTableColumnInformation GettOptionLookupsDatabaseTableColumnInformation
        {
            get
            {
                if (_tOptionLookupsDatabaseTableColumnInformation == null)
                {
                    _tOptionLookupsDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _tOptionLookupsDatabaseTableColumnInformation.TableName = tOptionLookupsTableName;
                    // Dictionary keys are the bare field names that templates use, while
                    // ColumnName holds the bracketed SQL identifier. Adding a column means adding
                    // an entry here under its field name.
                    _tOptionLookupsDatabaseTableColumnInformation.Columns.Add("idOptionLookups", new DatabaseColumnInformation
                    {
                        ColumnName    = "[idOptionLookups]",
                        DataType      = DbType.Int32,
                        IsNullable    = false,
                        SqlDataType = SqlDbType.Int
                    });  
                    _tOptionLookupsDatabaseTableColumnInformation.Columns.Add("flOption", new DatabaseColumnInformation
                    {
                        ColumnName    = "[flOption]",
                        DataType      = DbType.Int32,
                        IsNullable    = false,
                        SqlDataType = SqlDbType.Int
                    });  
                    // dcName is the only text column here and is described as a non-null VarChar.
                    // The other four columns are non-null Int.
                    _tOptionLookupsDatabaseTableColumnInformation.Columns.Add("dcName", new DatabaseColumnInformation
                    {
                        ColumnName    = "[dcName]",
                        DataType      = DbType.String,
                        IsNullable    = false,
                        SqlDataType = SqlDbType.VarChar
                    });  
                    _tOptionLookupsDatabaseTableColumnInformation.Columns.Add("dlKey", new DatabaseColumnInformation
                    {
                        ColumnName    = "[dlKey]",
                        DataType      = DbType.Int32,
                        IsNullable    = false,
                        SqlDataType = SqlDbType.Int
                    });  
                    _tOptionLookupsDatabaseTableColumnInformation.Columns.Add("dlPosition", new DatabaseColumnInformation
                    {
                        ColumnName    = "[dlPosition]",
                        DataType      = DbType.Int32,
                        IsNullable    = false,
                        SqlDataType = SqlDbType.Int
                    });  
                                   
                }
                return _tOptionLookupsDatabaseTableColumnInformation;
            }
        }
        #region Permissions
        /// <summary>
        /// Liefert das zusätzliche SQL für die Rechtabfrage
        /// </summary>
        /// <returns></returns>
        private string GeneratePermissionSqltOptionLookups()
        {
            // The empty result means the callers add no permission restriction. In
            // GetLegacyOptionLookupFilterCondition this leaves the filter condition unchanged.
            return string.Empty;
        }

        #endregion
        #region Filter
        /// <summary>
        /// Returns null when there is nothing to filter: a null template, a template that does not
        /// implement IFilterConditions, or no condition created from its FilterConditions. A
        /// condition with errors is turned into a thrown fault exception instead of being returned.
        /// </summary>
        public DatabaseConditionResult GetLegacyOptionLookupFilterCondition(
            IDatabaseConnection connection,
            LegacyOptionLookupPoco filterTemplate, bool includePermissions = true)
        {
            //wenn filtertemplate null ist => neues einfügen also nicht zu filtern
            if (filterTemplate == null)
                return null;

            // FilterConditions is only reachable through IFilterConditions, so a template without
            // that interface cannot add any filter.
            var filter = filterTemplate as IFilterConditions;
            //das filtertemplate implementiert nicht IFilterConditions geht auch nicht zu filtern
            if (filter == null)
                return null;

            //wurden überhaupt Condig per template gesetzt?
            var result = DatabaseConditionCreator.CreateDatabaseCondition(
                                                    filter.FilterConditions,
                                                    GettOptionLookupsDatabaseTableColumnInformation,
                                                    connection,
                                                    SetCustomConditionParameter);

            // Callers treat null as "no WHERE clause and no parameters".
            if (result == null)
                return null;

            if (result.HasErrors)
                throw result.Error.CreateFaultException();

            // Merging with the permission text: with permission text P and condition C, the result
            // is "P AND C". With an empty P it stays C. When C is empty, P becomes the whole
            // condition, or null if P is empty too.
            if (includePermissions)
            {
                string permissionCond = GeneratePermissionSqltOptionLookups();
                //Filterbedingung und Rechtebedingung verknüpfen
                if (!string.IsNullOrEmpty(result.Condition))
                {
                    // With the current empty permission text, a condition such as "[dcName] = @p"
                    // comes out unchanged, because the middle argument is "" when permissionCond
                    // is empty.
                    result.Condition = string.Format("{0}{1}{2}",
                                                            permissionCond,
                                                            string.IsNullOrEmpty(permissionCond) ? "" : " AND ",
                                                            result.Condition);
                }
                else
                {
                    result.Condition = string.IsNullOrEmpty(permissionCond) ? null : permissionCond;
                }
            }
            return result;
        }
        #endregion

        #region Selekt



        /// <summary>
        /// Holt die Daten entsprechende zum Templete der Poco in Abwendigkeit von IsValid 
        /// </summary>
        /// <param name="template">gibt vor welche Felder Selekiert werden und Filter für die selekt</param>
        /// <returns></returns>
        public IEnumerable<LegacyOptionLookupPoco> GetLegacyOptionLookupByTemplate(
           LegacyOptionLookupPoco template)
        {
            // Opens its own connection for the read and disposes it when the call ends. The empty
            // sequence is the second argument passed to ExceptionManager.Process.
            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetLegacyOptionLookupByTemplate(connection, template);
                }
            },
            Enumerable.Empty<LegacyOptionLookupPoco>());
        }
        /// <summary>
        /// Holt die Daten entsprechende zum Templete der Poco in Abwendigkeit von IsValid 
        /// </summary>
        /// <param name="connection">vorhandes Connection</param>
        /// <param name="template">gibt vor welche Felder Selekiert werden und Filter für die selekt</param>
        /// <returns></returns>
        public IEnumerable<LegacyOptionLookupPoco> GetLegacyOptionLookupByTemplate(
           IDatabaseConnection connection, LegacyOptionLookupPoco template)
        {
            // The same template drives both the WHERE clause, through its filter conditions, and
            // the column list and mapping, through its valid properties.
            return ExceptionManager.Process(() =>
            {


                // Passing true means the permission text is merged into the condition before it
                // becomes the WHERE clause.
                var condition = GetLegacyOptionLookupFilterCondition(connection, template, true);

                //Filter String
                var cond = string.Empty;
                if (condition != null && !string.IsNullOrEmpty(condition.Condition))
                {
                    cond = string.Format(" WHERE {0}", condition.Condition);
                }

                // Result layout: "SELECT <columns> FROM <table><join> WHERE <condition>". The
                // WHERE part is left out when there is no condition.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}",
                                              GettOptionLookupsDefaulSqlColumsFromTemplate(template),
                                              tOptionLookupsTableName,
                                              tOptionLookupsJoin,
                                              cond);

                // The condition's parameters go with the SQL text, and no parameters are passed
                // when there is no condition.
                using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default, condition == null ? null : condition.DbParameter))
                {
                    // ToList reads all rows while the reader is still open. A lazily enumerated
                    // result would otherwise try to read after the using block disposed the
                    // reader.
                    return GetAllByTemplate(reader, template, CreateNewtOptionLookupsPocoByTemplate).ToList();
                }
            },
               Enumerable.Empty<LegacyOptionLookupPoco>());
        }

        /// <summary>
        /// Holt die Daten entsprechende zum Templete der Poco in Abwendigkeit von IsValid 
        /// </summary>
        /// <param name="template">gibt vor welche Felder Selekiert werden und Filter für die selekt</param>
        /// <param name="extendedDataAction">kann zusätzlich Daten liefern, wird vor dem Senden der Daten ausgeführt, nachher ist das Ergebnis verfügbar</param>
        /// <param name="extendedDataContext">Kontexgout für extendedDataAction</param>
        /// <returns></returns>
        public Stream GetLegacyOptionLookupByTemplateAsStream(
            LegacyOptionLookupPoco template, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // Returns the serializer itself as the Stream. The query is not run here: the
            // serializer gets a callback that builds the SQL and parameters for the connection it
            // passes in.
            return ExceptionManager.Process(() =>
            {
                var serializer = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                serializer.InitializeByTemplate(connection =>
                {

                    var condition = GetLegacyOptionLookupFilterCondition(connection, template, true);
                    //Filter String
                    var filter = string.Empty;
                    if (condition != null && !string.IsNullOrEmpty(condition.Condition))
                    {
                        filter = string.Format(" WHERE {0}", condition.Condition);
                    }

                    // Two statements in one batch. The first counts the matching rows with the
                    // same join and filter. The second selects the template's columns, with
                    // "OPTION (FAST 100)" at its end.
                    var sql = string.Format("SELECT COUNT_BIG(*) FROM {1}{2}{3}; " +
                    "SELECT {0} FROM {1}{2}{3}{4}",
                                                  GettOptionLookupsDefaulSqlColumsFromTemplate(template),
                                                  tOptionLookupsTableName,
                                                  tOptionLookupsJoin,
                                                  filter,
                                                  " OPTION (FAST 100)");



                    // The SQL and the condition's parameters are returned together, so the
                    // serializer runs the statement with the parameters built on the same
                    // connection.
                    return Tuple.Create(sql, condition == null ? null : condition.DbParameter);

                },
                CommandType.Text, CommandBehavior.Default,
                (reader, parameter) =>
                {
                    // The serializer hands back the template given as the last argument below as
                    // the object parameter, so the cast restores it for the column-selective
                    // mapping.
                    return CreateNewtOptionLookupsPocoByTemplate(reader, (LegacyOptionLookupPoco)parameter);
                }, extendedDataAction, extendedDataContext, template);
                return serializer;
            },
            null);
        }
        #endregion
        /// <summary>
        /// Opens and disposes its own connection and delegates to the overload that takes a
        /// connection.
        /// </summary>
        public IEnumerable<LegacyOptionLookupPoco> GetAllLegacyOptionLookup(
            int idOptionLookups)
        {

            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllLegacyOptionLookup(connection, idOptionLookups);
                }

            },
            Enumerable.Empty<LegacyOptionLookupPoco>());
        }

        /// <summary>
        /// Reads the rows whose idOptionLookups equals the given value, mapping every column. Rows
        /// are read into a list before the reader is disposed.
        /// </summary>
        public IEnumerable<LegacyOptionLookupPoco> GetAllLegacyOptionLookup(
            IDatabaseConnection connection, int idOptionLookups)
        {

            return ExceptionManager.Process(() =>
            {

                // The permission text is appended right after the id predicate with no AND. The
                // empty result of GeneratePermissionSqltOptionLookups keeps the WHERE clause as
                // just the id comparison.
                var cond = GeneratePermissionSqltOptionLookups();
                // Format slots: 0 columns, 1 table, 2 join, 3 " WHERE ", 4 id predicate, 5
                // permission text, 6 and 7 the optional ORDER BY keyword and expression.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                                              tOptionLookupsDefaulSqlColums,
                                              tOptionLookupsTableName,
                                              tOptionLookupsJoin,
                                              " WHERE ",
                                              "[dbo].[tOptionLookups].[idOptionLookups] = @idOptionLookups",
                                              cond,
                                              String.IsNullOrEmpty(GettOptionLookupsOrderBy(""))
                                                     ? "" : " ORDER BY ",
                                              GettOptionLookupsOrderBy(""));

                // The parameter value comes from a lambda that returns the captured
                // idOptionLookups, declared as Int32 with size 4, precision 10 and scale 0.
                using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                                                             connection.CreateParameter("@idOptionLookups",
                                                                 () => { return idOptionLookups; },
                                                                 DbType.Int32, 4,
                                                                 10, 0)))
                {
                    // IstOptionLookups checks the reader's columns before mapping. The full
                    // default column list selected above puts the five names in the order it
                    // expects.
                    return GetAll(reader,
                                    IstOptionLookups,
                                    CreateNewtOptionLookupsPoco).ToList();
                }
            },
            Enumerable.Empty<LegacyOptionLookupPoco>());
        }
        /// <summary>
        /// Holt die Daten entsprechende zum Templete der Poco in Abwendigkeit von IsValid 
        /// </summary>
        /// <param name="idOptionLookups"></param>
        /// <param name="extendedDataAction">kann zusätzlich Daten liefern, wird vor dem Senden der Daten ausgeführt, nachher ist das Ergebnis verfügbar</param>
        /// <param name="extendedDataContext">Kontexgout für extendedDataAction</param>
        /// <returns></returns>
        public Stream GetAllLegacyOptionLookupAsStream(
            int idOptionLookups, Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // Builds the batch up front and returns the serializer as the Stream. The
            // @idOptionLookups parameter is created by a callback on whatever connection the
            // serializer supplies.
            return ExceptionManager.Process(() =>
            {

                var cond = GeneratePermissionSqltOptionLookups();
                // The COUNT statement uses slots 0, 3, 4 and 5: table, WHERE and id predicate,
                // with no column list, join or ORDER BY. The data statement adds the columns,
                // join, optional ORDER BY and "OPTION (FAST 100)".
                var sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; " +
                "SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                              tOptionLookupsTableName,
                                              tOptionLookupsDefaulSqlColums,
                                              tOptionLookupsJoin,
                                              " WHERE ",
                                                      "[dbo].[tOptionLookups].[idOptionLookups] = @idOptionLookups",
                                              cond,
                                              String.IsNullOrEmpty(GettOptionLookupsOrderBy(""))
                                                     ? "" : " ORDER BY ",
                                              GettOptionLookupsOrderBy(""),
                                              " OPTION (FAST 100)");
                var serializer = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The rows are mapped by the full-row mapper, so every column is filled regardless
                // of any template.
                serializer.Initialize(sql, CommandType.Text, CommandBehavior.Default,
                                                connection => new DbParameter[]{
                                                                connection.CreateParameter("@idOptionLookups",
                                                                    () => { return idOptionLookups; },
                                                                    DbType.Int32, 4,
                                                                    10, 0)
                                                                  },

                                                  CreateNewtOptionLookupsPoco, extendedDataAction, extendedDataContext);
                return serializer;
            },
            null);


        }
        /// <summary>
        /// Opens and disposes its own connection and delegates to the overload that takes a
        /// connection.
        /// </summary>
        public IEnumerable<LegacyOptionLookupPoco> GetAllLegacyOptionLookup()
        {


            return ExceptionManager.Process(() =>
            {
                using (var connection = DatabaseConnectionsManager.CreateConnection())
                {
                    return GetAllLegacyOptionLookup(connection);
                }

            },
            Enumerable.Empty<LegacyOptionLookupPoco>());


        }
        /// <summary>
        /// Reads every row of the table without a WHERE clause, and adds a permission clause and
        /// ORDER BY only when those hooks return text.
        /// </summary>
        public IEnumerable<LegacyOptionLookupPoco> GetAllLegacyOptionLookup(
            IDatabaseConnection connection)
        {


            return ExceptionManager.Process(() =>
            {
                var cond = GeneratePermissionSqltOptionLookups();
                // Slots 3 and 4 hold empty strings so the format keeps the same layout as the id
                // overload with no WHERE clause. The permission text would follow the join
                // directly.
                var sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
                                              tOptionLookupsDefaulSqlColums,
                                              tOptionLookupsTableName,
                                              tOptionLookupsJoin,
                                              "",
                                              "",
                                              cond,
                                              String.IsNullOrEmpty(GettOptionLookupsOrderBy(""))
                                                     ? "" : " ORDER BY ",
                                              GettOptionLookupsOrderBy(""));

                // No parameters are passed, because the statement has no placeholder.
                using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default))
                {
                    return GetAll(reader, IstOptionLookups, CreateNewtOptionLookupsPoco).ToList();
                }
            },
            Enumerable.Empty<LegacyOptionLookupPoco>());

        }
        /// <summary>
        /// Holt die Daten entsprechende zum Templete der Poco in Abwendigkeit von IsValid 
        /// </summary>
        /// <param name="extendedDataAction">kann zusätzlich Daten liefern, wird vor dem Senden der Daten ausgeführt, nachher ist das Ergebnis verfügbar</param>
        /// <param name="extendedDataContext">Kontexgout für extendedDataAction</param>
        /// <returns></returns>
        public Stream GetAllLegacyOptionLookupAsStream(
            Action<object, object> extendedDataAction = null, object extendedDataContext = null)
        {
            // Stream counterpart of the unfiltered read: a COUNT_BIG over the whole table followed
            // by the full-column SELECT, built before the serializer runs it.
            return ExceptionManager.Process(() =>
            {
                var cond = GeneratePermissionSqltOptionLookups();
                var sql = string.Format("SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; " +
                "SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
                                              tOptionLookupsTableName,
                                              tOptionLookupsDefaulSqlColums,
                                              tOptionLookupsJoin,
                                              "",
                                              "",
                                              cond,
                                              String.IsNullOrEmpty(GettOptionLookupsOrderBy(""))
                                                     ? "" : " ORDER BY ",
                                              GettOptionLookupsOrderBy(""),
                                              " OPTION (FAST 100)");
                var serializer = ServiceLocator.GetInstance<AsyncSerializePocoStream>();
                // The parameter callback returns an empty array, matching a batch with no
                // placeholders.
                serializer.Initialize(sql, CommandType.Text, CommandBehavior.Default,
                                                connection => new DbParameter[0],
                                                  CreateNewtOptionLookupsPoco, extendedDataAction, extendedDataContext);
                return serializer;
            },
            null);
        }

        #endregion                

        #endregion
    }
}

/*
 * Provides the write operations for tOptionLookups and the read helpers for tUserSettings on the
 * shared SettingDataLayerBase class. For option lookups, the single-poco overloads wrap the poco
 * and pass it to the batch overloads. Those overloads use CreateInsertOrUpdateCommand to build an
 * upsert statement from the poco's valid fields, prepare it, and reuse it across pocos. Each
 * statement reads the affected row back, and the row is mapped through GetAll. For user settings,
 * the methods map reader rows to pocos, either fully or limited to a template's valid fields, and
 * build matching column lists. They also check a reader's column shape, expose lazily cached
 * column metadata, and turn a filter template into a SQL condition. The lazily built
 * column-information field is the only state kept across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.AccessControl;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public abstract partial class SettingDataLayerBase
    {
        #region csDBDataLayerObject

        #region tOptionLookups
        /// <summary>
		/// Erzeugt ein Datenbankcommand zum Einfügen oder Replace eines Datensatz.<br />
		/// Gibt immer die Pk-Felder
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="poco"></param>
		/// <returns></returns>
		private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, LegacyOptionLookupPoco poco)
        {
            // Builds one SQL batch whose text depends on which of the poco's fields are marked
            // valid. An optional field appears in the column lists, the SET list and the parameter
            // list only when GetIsValidFast reports it valid, so two pocos with different valid
            // sets need different commands. The batch always ends by selecting every column of the
            // affected row from a table variable, which is how the caller receives values assigned
            // by the database.
            StringBuilder sqlBuilder = new StringBuilder();
            // needsComma is reset before each comma-separated list so that the first item gets no
            // leading separator. For example, with only dcName and dlKey valid, the SET list reads
            // "[dcName] = source.[dcName], [dlKey] = source.[dlKey]".
            bool needsComma = false;
            // The table variable mirrors all five columns, and dcName's varchar(50) matches the
            // length given to the @dcName parameter below. Both branches write the affected row
            // into it through OUTPUT ... INTO and then select it back.
            sqlBuilder.Append("DECLARE @tmpTab table(");
            sqlBuilder.Append("[idOptionLookups] int");
            sqlBuilder.Append(",[flOption] int");
            sqlBuilder.Append(",[dcName] varchar(50)");
            sqlBuilder.Append(",[dlKey] int");
            sqlBuilder.Append(",[dlPosition] int");
            sqlBuilder.Append("); ");
            // MERGE is used only when the connection reports a database major version of 10 or
            // higher. Otherwise the UPDATE-then-conditional-INSERT form in the else branch
            // produces the same result set.
            if (connection.GetDatabaseVersion().Major >= 10)
            {
                sqlBuilder.Append("MERGE [dbo].[tOptionLookups] ");
                sqlBuilder.Append("USING (SELECT ");
                // needsComma is still false here, so nothing is appended. The key column is always
                // part of the source row because the ON clause matches on it.
                sqlBuilder.Append(needsComma ? ", " : "");
                sqlBuilder.Append("@idOptionLookups AS [idOptionLookups]");
                needsComma = true;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@flOption AS [flOption]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dcName AS [dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlKey AS [dlKey]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlPosition AS [dlPosition]");
                    needsComma = true;
                }
                // The source is a single-row derived table built from the parameters, so the MERGE
                // touches at most the rows whose idOptionLookups equals @idOptionLookups.
                sqlBuilder.Append(") [source] ");
                sqlBuilder.Append(" ON [dbo].[tOptionLookups].[idOptionLookups] = [source].[idOptionLookups]");
                sqlBuilder.Append(" WHEN MATCHED");
                sqlBuilder.Append(" THEN UPDATE SET ");
                // The update list assigns only fields that are valid in the poco, so columns the
                // caller did not load keep their stored values.
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[flOption] = source.[flOption]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dcName] = source.[dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dlKey] = source.[dlKey]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dlPosition] = source.[dlPosition]");
                    needsComma = true;
                }
                // The INSERT column list leaves out idOptionLookups, so a new row's key comes from
                // the table itself rather than from @idOptionLookups, and the OUTPUT clause
                // reports it back.
                sqlBuilder.Append(" WHEN NOT MATCHED THEN INSERT(");
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[flOption]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dlKey]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dlPosition]");
                    needsComma = true;
                }
                sqlBuilder.Append(") VALUES (");
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@flOption");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dcName");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlKey");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlPosition");
                    needsComma = true;
                }
                sqlBuilder.Append(") OUTPUT ");
                // After an update both pseudo-tables hold the row, and COALESCE takes the non-NULL
                // Inserted value. After an insert the Deleted side is all NULL, so the Inserted
                // value is returned, including the key assigned by the table.
                sqlBuilder.Append("COALESCE(Inserted.[idOptionLookups], Deleted.[idOptionLookups]) AS [idOptionLookups]");
                sqlBuilder.Append(",COALESCE(Inserted.[flOption], Deleted.[flOption]) AS [flOption]");
                sqlBuilder.Append(",COALESCE(Inserted.[dcName], Deleted.[dcName]) AS [dcName]");
                sqlBuilder.Append(",COALESCE(Inserted.[dlKey], Deleted.[dlKey]) AS [dlKey]");
                sqlBuilder.Append(",COALESCE(Inserted.[dlPosition], Deleted.[dlPosition]) AS [dlPosition]");
                // The semicolon after INTO @tmpTab terminates the MERGE, which T-SQL requires,
                // before the SELECT returns the captured row to the reader.
                sqlBuilder.Append(" INTO @tmpTab; ");
                sqlBuilder.Append("SELECT * FROM @tmpTab; ");
            }
            else
            {
                // Fallback path: the UPDATE runs first and records any updated row in @tmpTab. The
                // INSERT runs only when that table is still empty, meaning no row had the given
                // key.
                sqlBuilder.Append(" UPDATE [dbo].[tOptionLookups] SET ");
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[flOption] = @flOption");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dcName] = @dcName");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dlKey] = @dlKey");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dlPosition] = @dlPosition");
                    needsComma = true;
                }
                // In UPDATE syntax the OUTPUT clause sits between the SET list and WHERE. Inserted
                // holds the values after the update.
                sqlBuilder.Append(" OUTPUT ");
                sqlBuilder.Append("Inserted.[idOptionLookups] AS [idOptionLookups]");
                sqlBuilder.Append(",Inserted.[flOption] AS [flOption]");
                sqlBuilder.Append(",Inserted.[dcName] AS [dcName]");
                sqlBuilder.Append(",Inserted.[dlKey] AS [dlKey]");
                sqlBuilder.Append(",Inserted.[dlPosition] AS [dlPosition]");
                sqlBuilder.Append(" INTO @tmpTab ");
                sqlBuilder.Append(" WHERE [dbo].[tOptionLookups].[idOptionLookups] = @idOptionLookups");
                sqlBuilder.Append("; ");
                // A COUNT_BIG(*) of zero means the UPDATE matched nothing. For example,
                // @idOptionLookups = 42 with no such row leaves @tmpTab empty, so the INSERT below
                // creates a row. The IF governs only the single INSERT statement that follows.
                sqlBuilder.Append(" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
                // As in the MERGE branch, the key column is not listed, so the inserted row's key
                // is produced by the table.
                sqlBuilder.Append("INSERT INTO [dbo].[tOptionLookups](");
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[flOption]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dcName]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dlKey]");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("[dbo].[tOptionLookups].[dlPosition]");
                    needsComma = true;
                }
                // In INSERT syntax the OUTPUT clause comes after the column list and before
                // VALUES, so the new row, including its generated key, lands in @tmpTab for the
                // final SELECT.
                sqlBuilder.Append(") OUTPUT ");
                sqlBuilder.Append("Inserted.[idOptionLookups] AS [idOptionLookups]");
                sqlBuilder.Append(",Inserted.[flOption] AS [flOption]");
                sqlBuilder.Append(",Inserted.[dcName] AS [dcName]");
                sqlBuilder.Append(",Inserted.[dlKey] AS [dlKey]");
                sqlBuilder.Append(",Inserted.[dlPosition] AS [dlPosition]");
                sqlBuilder.Append(" INTO @tmpTab ");
                sqlBuilder.Append("VALUES (");
                needsComma = false;
                if (poco.GetIsValidFast("flOption"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@flOption");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dcName"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dcName");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlKey");
                    needsComma = true;
                }
                if (poco.GetIsValidFast("dlPosition"))
                {
                    sqlBuilder.Append(needsComma ? ", " : "");
                    sqlBuilder.Append("@dlPosition");
                    needsComma = true;
                }
                sqlBuilder.Append("); ");
                sqlBuilder.Append("SELECT * FROM @tmpTab;");
            }
            // @idOptionLookups is always added because both branches reference it in the ON or
            // WHERE clause. The optional parameters are added under the same validity checks as
            // the SQL text, so every placeholder has a matching parameter. Int32 parameters use
            // size 4 and precision 10, and @dcName uses length 50.
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(connection.CreateParameter("@idOptionLookups", System.Data.DbType.Int32, 4, 10, 0));
            if (poco.GetIsValidFast("flOption"))
            {
                parameters.Add(connection.CreateParameter("@flOption", System.Data.DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("dcName"))
            {
                parameters.Add(connection.CreateParameter("@dcName", System.Data.DbType.String, 50, 0, 0));
            }
            if (poco.GetIsValidFast("dlKey"))
            {
                parameters.Add(connection.CreateParameter("@dlKey", System.Data.DbType.Int32, 4, 10, 0));
            }
            if (poco.GetIsValidFast("dlPosition"))
            {
                parameters.Add(connection.CreateParameter("@dlPosition", System.Data.DbType.Int32, 4, 10, 0));
            }
            // No parameter values are set here. InsertOrUpdatePreparedLegacyOptionLookup assigns
            // them per poco before each execution of the prepared command.
            return connection.CreateCommand(sqlBuilder.ToString(), System.Data.CommandType.Text, parameters.ToArray());
        }
        /// <summary>
		/// Fügt ein bestehendes Poco ein oder ändert es.<br />
		/// Änderung erfolgt nach dem Objekt mit der geladenen tOptionLookups.idOptionLookups
		/// </summary>
		/// <param name="poco">Die zu Ändernden Daten</param>
		public LegacyOptionLookupPoco InsertOrUpdateLegacyOptionLookup(LegacyOptionLookupPoco poco)
        {
            // Wraps the poco with AsEnumerable and passes it to the batch overload that opens its
            // own connection and materializes its results. FirstOrDefault then returns the row
            // read back from the database, or null if no row came back.
            return InsertOrUpdatePreparedLegacyOptionLookup(poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
		/// Fügt ein bestehendes Poco ein oder ändert es.<br />
		/// Änderung erfolgt nach dem Objekt mit der geladenen tOptionLookups.idOptionLookups
		/// </summary>
		/// <param name="connection">Bestehende Datenverbindung</param>
		/// <param name="poco">Die zu Ändernden Daten</param>
		public LegacyOptionLookupPoco InsertOrUpdateLegacyOptionLookup(IDatabaseConnection connection, LegacyOptionLookupPoco poco)
        {
            // The connection overload is a lazy iterator. FirstOrDefault pulls only the first row
            // and then disposes the enumerator, which runs the iterator's finally block and
            // disposes the prepared command.
            return InsertOrUpdatePreparedLegacyOptionLookup(connection, poco.AsEnumerable()).FirstOrDefault();
        }

        /// <summary>
		/// Fügt Pocos gegebene Poco ein oder ändert sie geschachtelt.<br />
		/// Änderung erfolgt nach dem Objekt mit der geladenen tOptionLookups.idOptionLookups
		/// </summary>
		/// <param name="pocos">Zu Ändernden Daten</param>
		public IEnumerable<LegacyOptionLookupPoco> InsertOrUpdatePreparedLegacyOptionLookup(IEnumerable<LegacyOptionLookupPoco> pocos)
        {
            // The connection lives only inside this using block, so the lazy overload must be
            // enumerated completely with ToList before the block ends. Returning the iterator
            // directly would let it run after the connection had been disposed.
            using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
            {
                return InsertOrUpdatePreparedLegacyOptionLookup(connection, pocos).ToList();
            }
        }

        /// <summary>
		/// Fügt Pocos gegebene Poco ein oder ändert sie geschachtelt.<br />
		/// Änderung erfolgt nach dem Objekt mit der geladenen tOptionLookups.idOptionLookups
		/// </summary>
		/// <param name="connection">Datenverbindung</param>
		/// <param name="pocos">Zu Ändernden Daten</param>
		public IEnumerable<LegacyOptionLookupPoco> InsertOrUpdatePreparedLegacyOptionLookup(IDatabaseConnection connection, IEnumerable<LegacyOptionLookupPoco> pocos)
        {
            // preparedCommand and preparedPoco form a one-entry cache. The command is reused for
            // as long as consecutive pocos share the same set of valid properties, because that
            // set alone decides the SQL text and the parameter list.
            IDatabaseCommand preparedCommand = null;
            PocoBase preparedPoco = null;
            try
            {
                // Nothing executes until the caller enumerates. Each poco is sent as its own
                // statement in enumeration order, and its output rows are yielded before the next
                // poco is processed.
                foreach (LegacyOptionLookupPoco poco in pocos)
                {
                    // Example: pocos valid on {flOption, dcName}, {flOption, dcName} and {dlKey}
                    // prepare a command for the first, reuse it for the second and rebuild it for
                    // the third. The old command is disposed before its replacement is created.
                    if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
                    {
                        preparedCommand?.Dispose();
                        preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
                        preparedCommand.Prepare();
                        preparedPoco = poco;
                    }
                    // Fields are bound under the same validity checks used to build the command,
                    // so only parameters that exist in it are assigned for this poco.
                    if (poco.GetIsValidFast("idOptionLookups"))
                    {
                        preparedCommand["@idOptionLookups"] = poco.idOptionLookups;
                    }
                    if (poco.GetIsValidFast("flOption"))
                    {
                        preparedCommand["@flOption"] = poco.flOption;
                    }
                    if (poco.GetIsValidFast("dcName"))
                    {
                        preparedCommand["@dcName"] = poco.dcName;
                    }
                    if (poco.GetIsValidFast("dlKey"))
                    {
                        preparedCommand["@dlKey"] = poco.dlKey;
                    }
                    if (poco.GetIsValidFast("dlPosition"))
                    {
                        preparedCommand["@dlPosition"] = poco.dlPosition;
                    }
                    // GetAll maps the rows selected from @tmpTab using IstOptionLookups and
                    // CreateNewtOptionLookupsPoco. ToList reads all of them before the first one
                    // is yielded to the consumer.
                    using (var dbDataReader = connection.ExecuteReader(preparedCommand))
                    {
                        foreach (var subPoco in GetAll(dbDataReader, IstOptionLookups, CreateNewtOptionLookupsPoco).ToList())
                        {
                            yield return subPoco;
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs when the enumerator finishes, throws, or is disposed
                // early, as FirstOrDefault does. It disposes whichever prepared command is current
                // at that point.
                if (preparedCommand != null)
                {
                    preparedCommand.Dispose();
                }
            }
        }
        /// <summary>
		/// Löscht in die per tOptionLookups.idOptionLookups gegebenen Poco
		/// </summary>
		/// <param name="pocos">Zu Löschenden Daten</param>
		public void DeletePreparedLegacyOptionLookup(IEnumerable<LegacyOptionLookupPoco> pocos)
        {
            // Opens a connection for the whole batch and disposes it after the call returns.
            // Unlike the upsert path, the delete overload returns void and needs no
            // materialization here.
            using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
            {
                DeletePreparedLegacyOptionLookup(connection, pocos);
            }
        }

        /// <summary>
		/// Löscht in die per tOptionLookups.idOptionLookups gegebenen Poco
		/// </summary>
		/// <param name="connection">Datenverbindung</param>
		/// <param name="pocos">Zu Löschenden Daten</param>
		public void DeletePreparedLegacyOptionLookup(IDatabaseConnection connection, IEnumerable<LegacyOptionLookupPoco> pocos)
        {
            // Deletes by key alone, so the poco's other fields play no part. A key with no
            // matching row simply affects zero rows.
            string sql = @"DELETE FROM [dbo].[tOptionLookups]  
                           WHERE [dbo].[tOptionLookups].[idOptionLookups] = @idOptionLookups
                            ";
            // One command with one parameter is created and prepared once, then reused by
            // rebinding @idOptionLookups. The using block disposes it after the last execution.
            using (var preparedCommand = connection.CreateCommand(sql, System.Data.CommandType.Text, connection.CreateParameter("@idOptionLookups", System.Data.DbType.Int32, 4, 10, 0)))
            {
                preparedCommand.Prepare();
                pocos.AllExecute(p =>
                {
                    // For every poco AllExecute hands to the lambda, its key is bound and the
                    // delete executes immediately on the shared connection.
                    preparedCommand["@idOptionLookups"] = p.idOptionLookups;
                    connection.ExecuteNonQuery(preparedCommand);
                });
            }
        }
        #endregion tOptionLookups.idOptionLookups

        #region tUserSettings
        /// <summary>
		/// Der Join für die Tabelle tUserSettings
		/// </summary>
		protected virtual string tUserSettingsJoin { get { return ""; } }

        /// <summary>
		/// Anpassung der OrderBy Bedingung nach der tUserSettings
		/// </summary>
		/// <param name="orderBy">OrderBy ohne das schlüsselwort OrderBy</param>
		protected virtual string GettUserSettingsOrderBy(string orderBy) { return orderBy; }

        /// <summary>
		/// Erzeugt ein LegacyUserSettingPoco Objekt aus der tUserSettings zum Lesen des gültigen Datensatzes
		/// </summary>
		protected LegacyUserSettingPoco CreateNewtUserSettingsPoco(DbDataReader dbDataReader)
        {
            // Reads all nine columns by name, so their position in the reader does not matter.
            // flMitarbeiter and ddGeaendert use the nullable readers, matching the nullable flags
            // in the column information below, and Timestamp is read as a byte array.
            return new LegacyUserSettingPoco()
            {
                IDUserSettings = dbDataReader.GetInt32("IDUserSettings")
                ,
                flMitarbeiter = dbDataReader.GetNullableInt32("flMitarbeiter")
                ,
                dlKey = dbDataReader.GetInt32("dlKey")
                ,
                dcSubKey = dbDataReader.GetString("dcSubKey")
                ,
                dmValue = dbDataReader.GetString("dmValue")
                ,
                ddErstellt = dbDataReader.GetDateTime("ddErstellt")
                ,
                ddGeaendert = dbDataReader.GetNullableDateTime("ddGeaendert")
                ,
                dlTyp = dbDataReader.GetInt32("dlTyp")
                ,
                Timestamp = dbDataReader.GetBinary("Timestamp")
            };
        }


        /// <summary>
		/// Erzeugt ein LegacyUserSettingPoco-Objekt aus der tUserSettings
		/// </summary>
		/// <param name="dbDataReader"></param>
		/// <param name="template"></param>
		/// <returns>Beim Lesen wird der durch den Reader gegebene Datensatz verwendet, es werden immer alle datenbankfelder geladen, wodurch es zu teilgefüllten Pocos kommen kann</returns>
		protected LegacyUserSettingPoco CreateNewtUserSettingsPocoByTemplate(DbDataReader dbDataReader, LegacyUserSettingPoco template)
        {
            // A template whose ValidProperties is null is treated like no template and yields a
            // fully populated poco through CreateNewtUserSettingsPoco.
            if (template != null && template.ValidProperties != null)
            {
                // Only fields valid in the template are read. For example, a template valid on
                // IDUserSettings and dmValue gives a poco with just those two set, so the reader
                // needs only the columns the template marks valid.
                LegacyUserSettingPoco poco = new LegacyUserSettingPoco();
                if (template.GetIsValidFast("IDUserSettings"))
                {
                    poco.IDUserSettings = dbDataReader.GetInt32("IDUserSettings");
                }
                if (template.GetIsValidFast("flMitarbeiter"))
                {
                    poco.flMitarbeiter = dbDataReader.GetNullableInt32("flMitarbeiter");
                }
                if (template.GetIsValidFast("dlKey"))
                {
                    poco.dlKey = dbDataReader.GetInt32("dlKey");
                }
                if (template.GetIsValidFast("dcSubKey"))
                {
                    poco.dcSubKey = dbDataReader.GetString("dcSubKey");
                }
                if (template.GetIsValidFast("dmValue"))
                {
                    poco.dmValue = dbDataReader.GetString("dmValue");
                }
                if (template.GetIsValidFast("ddErstellt"))
                {
                    poco.ddErstellt = dbDataReader.GetDateTime("ddErstellt");
                }
                if (template.GetIsValidFast("ddGeaendert"))
                {
                    poco.ddGeaendert = dbDataReader.GetNullableDateTime("ddGeaendert");
                }
                if (template.GetIsValidFast("dlTyp"))
                {
                    poco.dlTyp = dbDataReader.GetInt32("dlTyp");
                }
                if (template.GetIsValidFast("Timestamp"))
                {
                    poco.Timestamp = dbDataReader.GetBinary("Timestamp");
                }
                return poco;
            }
            else
            {
                return CreateNewtUserSettingsPoco(dbDataReader);
            }
        }
        /// <summary>
		/// Erzeugt die SQL Spalten der Tabelle tUserSettings
		/// </summary>
		/// <param name="template">Die nur zu ladenden Felder</param>
		protected static string GettUserSettingsDefaulSqlColumsFromTemplate(LegacyUserSettingPoco template)
        {
            // A null template, or one with null ValidProperties, returns the full default list
            // tUserSettingsDefaulSqlColums instead of building one.
            if (template != null && template.ValidProperties != null)
            {
                StringBuilder sqlBuilder = new StringBuilder();
                // Each valid field becomes "<table>.[column]," with tUserSettingsTableName as the
                // prefix, in the table's column order, which matches the order checked by
                // IstUserSettings.
                string tableName = tUserSettingsTableName;
                if (template.GetIsValidFast("IDUserSettings"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "IDUserSettings");
                }
                if (template.GetIsValidFast("flMitarbeiter"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "flMitarbeiter");
                }
                if (template.GetIsValidFast("dlKey"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "dlKey");
                }
                if (template.GetIsValidFast("dcSubKey"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "dcSubKey");
                }
                if (template.GetIsValidFast("dmValue"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "dmValue");
                }
                if (template.GetIsValidFast("ddErstellt"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "ddErstellt");
                }
                if (template.GetIsValidFast("ddGeaendert"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "ddGeaendert");
                }
                if (template.GetIsValidFast("dlTyp"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "dlTyp");
                }
                if (template.GetIsValidFast("Timestamp"))
                {
                    sqlBuilder.AppendFormat("{0}.[{1}],", tableName, "Timestamp");
                }
                // The trailing comma is stripped. For example, with IDUserSettings and dlKey valid
                // and T as the table name, the result is "T.[IDUserSettings],T.[dlKey]". If no
                // field is valid, an empty string is returned rather than the default list.
                string sql = sqlBuilder.ToString().Trim();
                if (sql.Length > 0 && sql.EndsWith(","))
                {
                    sql = sql.Remove(sql.Length - 1);
                }
                return sql;
            }
            else
            {
                return tUserSettingsDefaulSqlColums;
            }
        }
        /// <summary>
		/// Prüft der übergebene Datenbankreader einen Datensatz der Tabelle tUserSettings enthält und gibt true, bei einem validen Datensatz zurück.<br />
		/// Bei einem Join muss manuel gtUserSettingsDefaulSqlColums ein neues true bauen.
		/// </summary>
		/// <param name="dbDataReader">Die zu prüfenden Daten</param>
		protected static bool IstUserSettings(DbDataReader dbDataReader)
        {
            // FieldCount > 8 means at least nine columns, and their names are checked by position
            // from 0 to 8 in exactly this order. Extra columns after Timestamp still pass. A
            // result set with columns placed before IDUserSettings, or a partial list from the
            // template column builder, fails.
            return dbDataReader.FieldCount > 8
                                          && dbDataReader.GetName(0) == "IDUserSettings"
                                          && dbDataReader.GetName(1) == "flMitarbeiter"
                                          && dbDataReader.GetName(2) == "dlKey"
                                          && dbDataReader.GetName(3) == "dcSubKey"
                                          && dbDataReader.GetName(4) == "dmValue"
                                          && dbDataReader.GetName(5) == "ddErstellt"
                                          && dbDataReader.GetName(6) == "ddGeaendert"
                                          && dbDataReader.GetName(7) == "dlTyp"
                                          && dbDataReader.GetName(8) == "Timestamp"
                                          ;
        }
        /// <summary>
		/// Erzeugt einen DatabaseTableWatcher für die Tabelle tUserSettings
		/// </summary>
		public WatcherBase<LegacyUserSettingPoco> CreateLegacyUserSettingWatcher()
        {
            // The watcher receives CreateNewtUserSettingsPoco as its factory, so the pocos it
            // builds come from the full nine-column mapping rather than from a template.
            return new LegacyUserSettingWatcher(ServiceLocator, CreateNewtUserSettingsPoco);
        }

        /// <summary>
		/// Gibt die DatabaseTableInformation für die Benutzt SaveKlasse zurück
		/// </summary>
		public IDatabaseTableColumnInformation GettUserSettingsDatabaseTableColumnInformation
        {
            get
            {
                // Built on the first get and stored in
                // _tUserSettingsDatabaseTableColumnInformation, so later gets return the same
                // instance. Dictionary keys are bare column names, while ColumnName holds the
                // bracketed form. Nullability and SQL types are recorded per column for
                // DatabaseConditionCreator.
                if (_tUserSettingsDatabaseTableColumnInformation == null)
                {
                    _tUserSettingsDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
                    _tUserSettingsDatabaseTableColumnInformation.TableName = tUserSettingsTableName;
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("IDUserSettings", new DatabaseColumnInformation() { ColumnName = "[IDUserSettings]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("flMitarbeiter", new DatabaseColumnInformation() { ColumnName = "[flMitarbeiter]", DataType = DbType.Int32, IsNullable = true, SqlDataType = SqlDbType.Int });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("dlKey", new DatabaseColumnInformation() { ColumnName = "[dlKey]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("dcSubKey", new DatabaseColumnInformation() { ColumnName = "[dcSubKey]", DataType = DbType.String, IsNullable = true, SqlDataType = SqlDbType.NVarChar });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("dmValue", new DatabaseColumnInformation() { ColumnName = "[dmValue]", DataType = DbType.String, IsNullable = false, SqlDataType = SqlDbType.NText });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("ddErstellt", new DatabaseColumnInformation() { ColumnName = "[ddErstellt]", DataType = DbType.DateTime, IsNullable = false, SqlDataType = SqlDbType.DateTime });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("ddGeaendert", new DatabaseColumnInformation() { ColumnName = "[ddGeaendert]", DataType = DbType.DateTime, IsNullable = true, SqlDataType = SqlDbType.DateTime });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("dlTyp", new DatabaseColumnInformation() { ColumnName = "[dlTyp]", DataType = DbType.Int32, IsNullable = false, SqlDataType = SqlDbType.Int });
                    _tUserSettingsDatabaseTableColumnInformation.Columns.Add("Timestamp", new DatabaseColumnInformation() { ColumnName = "[Timestamp]", DataType = DbType.Binary, IsNullable = false, SqlDataType = SqlDbType.Timestamp });
                }
                return _tUserSettingsDatabaseTableColumnInformation;
            }
        }

        /// <summary>
		/// Generiert die SQL-Bedingungen für die rechtebasierenden Dateninhalte
		/// </summary>
		private string GeneratePermissionSqltUserSettings()
        {
            // Returns an empty string, so GetLegacyUserSettingFilterCondition adds no permission
            // clause in front of the filter condition.
            return string.Empty;
        }
        public DatabaseConditionResult GetLegacyUserSettingFilterCondition(IDatabaseConnection connection, LegacyUserSettingPoco filterTemplate, bool includePermissions = true)
        {
            // Null is returned in three cases: a null template, a template that does not implement
            // IFilterConditions, or a null result from the condition creator. Callers must treat
            // null as "no condition".
            if (filterTemplate == null) return null;
            var filterTemplateAsFilterConditions = filterTemplate as IFilterConditions;
            if (filterTemplateAsFilterConditions == null) return null;
            // The template's FilterConditions are translated against the tUserSettings column
            // information, which supplies the column names and types the condition refers to.
            var conditionResult = DatabaseConditionCreator.CreateDatabaseCondition(filterTemplateAsFilterConditions.FilterConditions, GettUserSettingsDatabaseTableColumnInformation, connection, SetCustomConditionParameter);
            if (conditionResult == null) return null;
            // A condition built with errors is not returned. Its error is turned into an exception
            // through CreateFaultException and thrown.
            if (conditionResult.HasErrors)
            {
                throw conditionResult.Error.CreateFaultException();
            }
            if (includePermissions)
            {
                var permissionCondition = GeneratePermissionSqltUserSettings();
                // Combination rules: permission P and condition C give "P AND C", an empty
                // permission with C gives "C", and an empty condition gives P or null. With the
                // current empty permission string, an empty condition therefore becomes null.
                if (!String.IsNullOrEmpty(conditionResult.Condition))
                {
                    conditionResult.Condition = String.Format("{0}{1}{2}", permissionCondition, String.IsNullOrEmpty(permissionCondition) ? "" : " AND ", conditionResult.Condition);
                }
                else conditionResult.Condition = String.IsNullOrEmpty(permissionCondition) ? null : permissionCondition;
            }
            return conditionResult;

        }
        /// <summary>
		/// Gibt Settings anhand eines Templates zurück
		/// </summary>
		/// <param name="template">Das zur Suche zu benutzende Objekt</param>
		public IEnumerable<LegacyUserSettingPoco> GetLegacyUserSettingByTemplate(LegacyUserSettingPoco template)
        {
            // Opens a connection for the call and delegates to the connection-taking overload.
            // ExceptionManager.Process receives an empty sequence as its second argument.
            return ExceptionManager.Process(() =>
            {
                using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
                    return GetLegacyUserSettingByTemplate(connection, template);
            }, Enumerable.Empty<LegacyUserSettingPoco>());
        }
        #endregion tUserSettings
        #endregion csDBDataLayerObject
    }
}

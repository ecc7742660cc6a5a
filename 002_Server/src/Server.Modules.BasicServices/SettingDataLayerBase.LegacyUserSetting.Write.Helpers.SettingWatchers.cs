/*
 * Writes and deletes rows of [dbo].[tUserSettings] for LegacyUserSettingPoco objects, and declares
 * nested watcher classes that read the settings category, page, definition, setting and drop-down
 * tables. Both InsertOrUpdateLegacyUserSetting overloads feed into the prepared InsertOrUpdate
 * iterator. That iterator asks CreateInsertOrUpdateCommand for a SQL batch shaped by the poco's
 * valid properties, binds the values, runs the batch and yields the rows it reads back. A row is
 * written only when the stored Timestamp is not newer than the supplied one, so a stale poco
 * produces no result rather than an error. Each watcher supplies a SELECT statement and a mapping
 * from reader rows to pocos.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Server.Modules.BasicServices;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
  public abstract partial class SettingDataLayerBase
  {

    private static IDatabaseCommand CreateInsertOrUpdateCommand(IDatabaseConnection connection, LegacyUserSettingPoco poco)
    {
      StringBuilder stringBuilder = new StringBuilder();
      // Tracks whether a separator must precede the next item. It is reset to false at the start
      // of each column or value list, so the first item in a list never gets a leading comma.
      bool needsComma = false;
      //declare a temptable for our merge "OUTPUT ... INTO statement
      stringBuilder.Append(@"DECLARE @tmpTab table(");
      // The table variable always declares all nine columns, whatever is valid on the poco, so
      // both OUTPUT clauses can list every column and the result always has the same shape.
      stringBuilder.Append(@"[IDUserSettings] int");
      stringBuilder.Append(@",[flMitarbeiter] int");
      stringBuilder.Append(@",[dlKey] int");
      stringBuilder.Append(@",[dcSubKey] nvarchar(100)");
      stringBuilder.Append(@",[dmValue] ntext");
      stringBuilder.Append(@",[ddErstellt] datetime");
      stringBuilder.Append(@",[ddGeaendert] datetime");
      stringBuilder.Append(@",[dlTyp] int");
      stringBuilder.Append(@",[Timestamp] binary(8)");
      stringBuilder.Append(@"); ");

      #region MSSQL 2008 (and above) which support MERGE
      // Version 9.x or lower (for example 9.0) takes the else branch, which avoids MERGE and uses
      // UPDATE plus INSERT instead.
      if ((connection.GetDatabaseVersion().Major >= 10))
      {
        stringBuilder.Append(@"MERGE [dbo].[tUserSettings] ");
        stringBuilder.Append(@"USING (SELECT "); //"SELECT @PK1 as PK1, @PK2 as PK2, ..., @Timestamp" AS Source
        stringBuilder.Append(needsComma ? ", " : "");
        // The ID is always part of the source row because the ON clause joins on it. Setting
        // needsComma here makes each later column get a leading comma.
        stringBuilder.Append(@"@IDUserSettings AS [IDUserSettings]");
        needsComma = true;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@flMitarbeiter AS [flMitarbeiter]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlKey AS [dlKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dcSubKey AS [dcSubKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dmValue AS [dmValue]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddErstellt AS [ddErstellt]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddGeaendert AS [ddGeaendert]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlTyp AS [dlTyp]");
          needsComma = true;
        }
        // Timestamp is always added to the source row because the WHEN MATCHED condition below
        // compares against it.
        stringBuilder.Append(needsComma ? ", " : "");
        stringBuilder.Append(@"@Timestamp AS [Timestamp]");
        needsComma = true;
        stringBuilder.Append(@") [source] "); //"(SELECT PK1, PK2, ..., @Timestamp)"

        stringBuilder.Append(" ON [dbo].[tUserSettings].[IDUserSettings] = [source].[IDUserSettings]");

        // If the stored Timestamp is greater than source.[Timestamp], the row still counts as
        // matched, but no clause applies. Nothing is changed, OUTPUT emits no row and the caller
        // gets an empty result.
        stringBuilder.Append(" WHEN MATCHED AND [dbo].[tUserSettings].[Timestamp] <= source.[Timestamp]"); //optimistic concurrency
        stringBuilder.Append(" THEN UPDATE SET "); //update
        // Resets the separator so the SET list starts without a comma. This list names the same
        // valid properties as the source row above.
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[flMitarbeiter] = source.[flMitarbeiter]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dlKey] = source.[dlKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dcSubKey] = source.[dcSubKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dmValue] = source.[dmValue]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[ddErstellt] = source.[ddErstellt]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[ddGeaendert] = source.[ddGeaendert]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dlTyp] = source.[dlTyp]");
          needsComma = true;
        }

        // IDUserSettings is left out of the insert list. A new row therefore gets its ID from the
        // table's own definition, and the caller learns that ID only through the OUTPUT row.
        stringBuilder.Append(@" WHEN NOT MATCHED THEN INSERT("); //insert
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[flMitarbeiter]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dlKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dcSubKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dmValue]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[ddErstellt]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[ddGeaendert]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dlTyp]");
          needsComma = true;
        }
        // The VALUES list reads the parameters directly and must name them in the same order as
        // the column list just built. Both lists follow the same fixed property order.
        stringBuilder.Append(@") VALUES ("); //ins values
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@flMitarbeiter");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dcSubKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dmValue");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddErstellt");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddGeaendert");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlTyp");
          needsComma = true;
        }
        stringBuilder.Append(@") OUTPUT "); //OUTPUT
        // Each output column takes the Inserted value and falls back to the Deleted value only
        // where the Inserted value is NULL.
        stringBuilder.Append(@"COALESCE(Inserted.[IDUserSettings], Deleted.[IDUserSettings]) AS [IDUserSettings]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[flMitarbeiter], Deleted.[flMitarbeiter]) AS [flMitarbeiter]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[dlKey], Deleted.[dlKey]) AS [dlKey]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[dcSubKey], Deleted.[dcSubKey]) AS [dcSubKey]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[dmValue], Deleted.[dmValue]) AS [dmValue]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[ddErstellt], Deleted.[ddErstellt]) AS [ddErstellt]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[ddGeaendert], Deleted.[ddGeaendert]) AS [ddGeaendert]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[dlTyp], Deleted.[dlTyp]) AS [dlTyp]"); 
        stringBuilder.Append(@",COALESCE(Inserted.[Timestamp], Deleted.[Timestamp]) AS [Timestamp]"); 
        stringBuilder.Append(@" INTO @tmpTab; "); //into temp table

        // Both branches finish with this same SELECT, so the reader always sees the nine-column
        // shape of @tmpTab whichever statement did the write.
        stringBuilder.Append(@"SELECT * FROM @tmpTab; "); 
      }
      #endregion

      #region MSSQL v7, v2000 and v2005
      else
      {
        //update
        stringBuilder.Append(@" UPDATE [dbo].[tUserSettings] SET "); //update
        // On older servers an UPDATE filtered by ID and Timestamp replaces the MATCHED branch, and
        // its OUTPUT clause fills @tmpTab in the same way.
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[flMitarbeiter] = @flMitarbeiter");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dlKey] = @dlKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dcSubKey] = @dcSubKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dmValue] = @dmValue");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[ddErstellt] = @ddErstellt");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[ddGeaendert] = @ddGeaendert");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dlTyp] = @dlTyp");
          needsComma = true;
        }
        stringBuilder.Append(@" OUTPUT ");
        stringBuilder.Append(@"Inserted.[IDUserSettings] AS [IDUserSettings]");
        stringBuilder.Append(@",Inserted.[flMitarbeiter] AS [flMitarbeiter]");
        stringBuilder.Append(@",Inserted.[dlKey] AS [dlKey]");
        stringBuilder.Append(@",Inserted.[dcSubKey] AS [dcSubKey]");
        stringBuilder.Append(@",Inserted.[dmValue] AS [dmValue]");
        stringBuilder.Append(@",Inserted.[ddErstellt] AS [ddErstellt]");
        stringBuilder.Append(@",Inserted.[ddGeaendert] AS [ddGeaendert]");
        stringBuilder.Append(@",Inserted.[dlTyp] AS [dlTyp]");
        stringBuilder.Append(@",Inserted.[Timestamp] AS [Timestamp]");
        stringBuilder.Append(@" INTO @tmpTab ");
        stringBuilder.Append(@" WHERE [dbo].[tUserSettings].[IDUserSettings] = @IDUserSettings");
        // This is the same concurrency rule as the MERGE path. An update is applied only when the
        // stored Timestamp is less than or equal to @Timestamp.
        stringBuilder.Append(@" AND [dbo].[tUserSettings].[Timestamp] <= @Timestamp");
        stringBuilder.Append(@"; ");

        //insert if row for update didn't exists
        stringBuilder.Append(@" IF 0 = (SELECT COUNT_BIG(*) FROM @tmpTab) ");
        // The second count separates two cases. Either no row has this ID, so insert, or a row
        // exists but its Timestamp is newer, so do nothing. For example, if ID 5 exists with a
        // newer Timestamp, @tmpTab stays empty, this count is 1 and no insert runs.
        stringBuilder.Append(@" AND 0 = (SELECT COUNT_BIG(*) FROM [dbo].[tUserSettings] ");
        stringBuilder.Append(@" WHERE [dbo].[tUserSettings].[IDUserSettings] = @IDUserSettings");
        stringBuilder.Append(@")");

        // The column list uses table-qualified names, but as on the MERGE path it holds only the
        // valid properties, in the same order as VALUES below.
        stringBuilder.Append(@"INSERT INTO [dbo].[tUserSettings](");
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[flMitarbeiter]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dlKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dcSubKey]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dmValue]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[ddErstellt]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[ddGeaendert]");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"[dbo].[tUserSettings].[dlTyp]");
          needsComma = true;
        }
        // For an INSERT, T-SQL requires the OUTPUT ... INTO clause to sit between the column list
        // and VALUES.
        stringBuilder.Append(@") OUTPUT ");
        stringBuilder.Append(@"Inserted.[IDUserSettings] AS [IDUserSettings]");
        stringBuilder.Append(@",Inserted.[flMitarbeiter] AS [flMitarbeiter]");
        stringBuilder.Append(@",Inserted.[dlKey] AS [dlKey]");
        stringBuilder.Append(@",Inserted.[dcSubKey] AS [dcSubKey]");
        stringBuilder.Append(@",Inserted.[dmValue] AS [dmValue]");
        stringBuilder.Append(@",Inserted.[ddErstellt] AS [ddErstellt]");
        stringBuilder.Append(@",Inserted.[ddGeaendert] AS [ddGeaendert]");
        stringBuilder.Append(@",Inserted.[dlTyp] AS [dlTyp]");
        stringBuilder.Append(@",Inserted.[Timestamp] AS [Timestamp]");
        stringBuilder.Append(@" INTO @tmpTab ");
        stringBuilder.Append(@"VALUES (");
        needsComma = false;
        if (poco.GetIsValidFast("flMitarbeiter"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@flMitarbeiter");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dcSubKey"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dcSubKey");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dmValue"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dmValue");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddErstellt"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddErstellt");
          needsComma = true;
        }
        if (poco.GetIsValidFast("ddGeaendert"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@ddGeaendert");
          needsComma = true;
        }
        if (poco.GetIsValidFast("dlTyp"))
        {
          stringBuilder.Append(needsComma ? ", " : "");
          stringBuilder.Append(@"@dlTyp");
          needsComma = true;
        }
        stringBuilder.Append(@"); ");
        // Returns whatever the UPDATE or the INSERT put into @tmpTab. The result is empty when
        // neither ran.
        stringBuilder.Append(@"SELECT * FROM @tmpTab;");
      }
      #endregion

      // Parameters are created under the same conditions as the placeholders above, so each
      // placeholder in the SQL has exactly one matching parameter.
      List<DbParameter> parameterList = new List<DbParameter>();
      // @IDUserSettings is always created because both paths filter or join on it.
      parameterList.Add(connection.CreateParameter("@IDUserSettings", DbType.Int32, 4, 10, 0));
      if (poco.GetIsValidFast("flMitarbeiter"))
      {
        parameterList.Add(connection.CreateParameter("@flMitarbeiter", DbType.Int32, 4, 10, 0));
      }
      if (poco.GetIsValidFast("dlKey"))
      {
        parameterList.Add(connection.CreateParameter("@dlKey", DbType.Int32, 4, 10, 0));
      }
      if (poco.GetIsValidFast("dcSubKey"))
      {
        // A size of 100 matches the nvarchar(100) column declared for dcSubKey in the table
        // variable.
        parameterList.Add(connection.CreateParameter("@dcSubKey", DbType.String, 100, 0, 0));
      }
      if (poco.GetIsValidFast("dmValue"))
      {
        // dmValue gets size -1, unlike dcSubKey, and is declared ntext in the table variable.
        parameterList.Add(connection.CreateParameter("@dmValue", DbType.String, -1, 0, 0));
      }
      if (poco.GetIsValidFast("ddErstellt"))
      {
        // Both datetime parameters use size 8, precision 23 and scale 3.
        parameterList.Add(connection.CreateParameter("@ddErstellt", DbType.DateTime, 8, 23, 3));
      }
      if (poco.GetIsValidFast("ddGeaendert"))
      {
        parameterList.Add(connection.CreateParameter("@ddGeaendert", DbType.DateTime, 8, 23, 3));
      }
      if (poco.GetIsValidFast("dlTyp"))
      {
        parameterList.Add(connection.CreateParameter("@dlTyp", DbType.Int32, 4, 10, 0));
      }
      // @Timestamp is always created with size 8, matching the binary(8) column, because both
      // concurrency checks read it.
      parameterList.Add(connection.CreateParameter("@Timestamp", DbType.Binary, 8, 0, 0));
      // The parameters are created without values. The caller assigns values later through the
      // command's name indexer, before each execution.
      return connection.CreateCommand(stringBuilder.ToString(), CommandType.Text, parameterList.ToArray());
    }

    /// <summary>
    /// Opens its own connection through the sequence overload. Because that overload materializes
    /// the results before the connection is disposed, FirstOrDefault returns null when the
    /// Timestamp check skipped the write.
    /// </summary>
    public LegacyUserSettingPoco InsertOrUpdateLegacyUserSetting(LegacyUserSettingPoco poco)
    {
      return InsertOrUpdatePreparedLegacyUserSetting(poco.AsEnumerable()).FirstOrDefault();
    }

    /// <summary>
    /// FirstOrDefault pulls only the first yielded row. Disposing the enumerator afterwards runs
    /// the iterator's finally block, which disposes the prepared command.
    /// </summary>
    public LegacyUserSettingPoco InsertOrUpdateLegacyUserSetting(IDatabaseConnection connection, LegacyUserSettingPoco poco)
    {
      return InsertOrUpdatePreparedLegacyUserSetting(connection, poco.AsEnumerable()).FirstOrDefault();
    }

    /// <summary>
    /// Concurrency optimistic(transactionless) insert or update
    /// </summary>
    public IEnumerable<LegacyUserSettingPoco> InsertOrUpdatePreparedLegacyUserSetting(IEnumerable<LegacyUserSettingPoco> pocos)
    {
      using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
      {
        // The overload it calls is a lazy iterator. ToList forces every write to happen while the
        // connection is still open; without it, enumeration would start only after the using block
        // had disposed the connection.
        return InsertOrUpdatePreparedLegacyUserSetting(connection, pocos).ToList();
      }
    }

    /// <summary>
    /// Concurrency optimistic(transactionless) insert or update
    /// </summary>
    public IEnumerable<LegacyUserSettingPoco> InsertOrUpdatePreparedLegacyUserSetting(IDatabaseConnection connection, IEnumerable<LegacyUserSettingPoco> pocos)
    {
      // These hold the current prepared command and the poco whose set of valid properties that
      // command was built for.
      IDatabaseCommand preparedCommand = null;
      PocoBase preparedPoco = null;
      try
      {
        foreach (LegacyUserSettingPoco poco in pocos)
        {
          // A command is rebuilt only when the set of valid properties changes. For example, with
          // pocos A and B both valid on dlKey and dmValue, and C valid only on dmValue, one
          // command serves A and B and a new one is built for C.
          if (preparedCommand == null || !poco.HasSameValidProperties(preparedPoco))
          {
            // Disposes the command being replaced before its reference is overwritten, so no
            // command built in this loop is left undisposed.
            preparedCommand?.Dispose();
            preparedCommand = CreateInsertOrUpdateCommand(connection, poco);
            // The command is prepared once and then reused for every poco with the same shape.
            // Only the parameter values change between executions.
            preparedCommand.Prepare();
            preparedPoco = poco;
          }
          // Values are bound only for valid properties. Parameters for invalid properties were
          // never added, so assigning them would address parameters that do not exist on the
          // command.
          if (poco.GetIsValidFast("IDUserSettings"))
          {
            preparedCommand["@IDUserSettings"] = poco.IDUserSettings;
          }
          if (poco.GetIsValidFast("flMitarbeiter"))
          {
            preparedCommand["@flMitarbeiter"] = poco.flMitarbeiter;
          }
          if (poco.GetIsValidFast("dlKey"))
          {
            preparedCommand["@dlKey"] = poco.dlKey;
          }
          if (poco.GetIsValidFast("dcSubKey"))
          {
            preparedCommand["@dcSubKey"] = poco.dcSubKey;
          }
          if (poco.GetIsValidFast("dmValue"))
          {
            preparedCommand["@dmValue"] = poco.dmValue;
          }
          if (poco.GetIsValidFast("ddErstellt"))
          {
            preparedCommand["@ddErstellt"] = poco.ddErstellt;
          }
          if (poco.GetIsValidFast("ddGeaendert"))
          {
            preparedCommand["@ddGeaendert"] = poco.ddGeaendert;
          }
          if (poco.GetIsValidFast("dlTyp"))
          {
            preparedCommand["@dlTyp"] = poco.dlTyp;
          }
          if (poco.GetIsValidFast("Timestamp"))
          {
            preparedCommand["@Timestamp"] = poco.Timestamp;
          }
          // Each poco runs its own batch. The reader returns zero rows or the rows that @tmpTab
          // held for that write.
          using (DbDataReader reader = connection.ExecuteReader(preparedCommand))
          {
            // ToList reads every mapped row from the reader, using IstUserSettings and
            // CreateNewtUserSettingsPoco, before any row is yielded.
            foreach (var returnValue in GetAll<LegacyUserSettingPoco>(reader, IstUserSettings, CreateNewtUserSettingsPoco).ToList())
            {
              yield return returnValue;
            }
          }
        }
      }
      finally
      {
        // Runs when the enumeration completes, when an exception is thrown, or when the caller
        // stops early and disposes the enumerator.
        if (preparedCommand != null) preparedCommand.Dispose();
      }
    }

    /// <summary>
    /// DELETE on PrimaryKeys
    /// </summary>
    public void DeletePreparedLegacyUserSetting(IEnumerable<LegacyUserSettingPoco> pocos)
    {
      // Opens a connection only for this delete and disposes it when all pocos are processed. This
      // method is not an iterator, so the delete runs at once.
      using (IDatabaseConnection connection = DatabaseConnectionsManager.CreateConnection())
      {
        DeletePreparedLegacyUserSetting(connection, pocos);
      }
    }

    /// <summary>
    /// DELETE on PrimaryKeys
    /// </summary>
    public void DeletePreparedLegacyUserSetting(IDatabaseConnection connection, IEnumerable<LegacyUserSettingPoco> pocos)
    {
      // Deletes by IDUserSettings alone. Unlike insert or update, it does not compare Timestamp,
      // and it does not check the result of each delete.
      string sql = @"DELETE FROM [dbo].[tUserSettings]  
                           WHERE [dbo].[tUserSettings].[IDUserSettings] = @IDUserSettings
                            ";
      using (IDatabaseCommand preparedCommand = connection.CreateCommand(sql, System.Data.CommandType.Text,
        connection.CreateParameter("@IDUserSettings", System.Data.DbType.Int32, 4, 10, 0)))
      {
        // The SQL is fixed, so one prepared command serves every poco. Only @IDUserSettings is
        // rebound before each ExecuteNonQuery.
        preparedCommand.Prepare();
        pocos.AllExecute(
          p =>
          {
            preparedCommand["@IDUserSettings"] = p.IDUserSettings;
            connection.ExecuteNonQuery(preparedCommand);
          });
      }
    }

    /// <summary>
    /// An overridable hook. This base version handles no property and returns false, so a derived
    /// class must override it to return true for properties it handles.
    /// </summary>
    protected virtual bool SetCustomConditionParameter(string propertyName, ConditionParameter conditionParameter, IDatabaseConnection connection)
    {
      return false;
    }

    /// <summary>
    /// Counts triggers whose parent table has the given name. The name is compared without a
    /// schema, so tables with the same name in different schemas all count.
    /// </summary>
    private bool TriggerExists(IDatabaseConnection connection, string tableName)
    {
      string sql = @"SELECT COUNT_BIG(*) FROM sys.triggers tr INNER JOIN sys.tables t ON tr.parent_id = t.object_id
                           Where t.name = @tableName";
      // Convert.ToBoolean on the long count is true for any nonzero value, for example 2 triggers
      // gives true and 0 gives false.
      return Convert.ToBoolean(connection.ExecuteScalar<long>(sql,
        connection.CreateParameter("@tableName", new Func<object>(() => tableName))));
    }

    /// <summary>
    /// Calls the stored procedure with the table name and transaction flag, and reads the new ID
    /// from its output parameter.
    /// </summary>
    private int? GetLookupId(IDatabaseConnection connection, string tableName, bool startTransaction)
    {
      string procedureName = "sp10it_get_id";
      DbParameter[] parameters = new DbParameter[]
      {
        connection.CreateParameter("@tableName", new Func<object>(() => tableName)),
        connection.CreateParameter("@newId", DbType.Int32, ParameterDirection.Output),
        connection.CreateParameter("@bStartTrans", new Func<object>(() => startTransaction))
      };
      connection.ExecuteNonQuery(procedureName, CommandType.StoredProcedure, parameters);
      // parameters[1] is @newId, so this index depends on the order of the array above. The value
      // can be read only after the procedure has run.
      int newId = Convert.ToInt32(parameters[1].Value);
      // The value -1 from the procedure is turned into null, so callers see "no ID" instead of a
      // negative number.
      if (newId == -1)
      {
        return null;
      }
      return newId;
    }

    #region UserSettingsWatcher

    #region SettingCategoryPoco

    /// <summary>
    /// Overrides Sql and Fill from WatcherBase. Sql selects the default column list from the
    /// setting category table, and Fill maps reader rows through GetAll with IsSYSt_SettingCategory
    /// and the factory passed to the constructor.
    /// </summary>
    private class SettingCategoryWatcher : WatcherBase<SettingCategoryPoco>
    {


      /// <summary>
      /// Row factory supplied by the constructor and passed to GetAll to build each
      /// SettingCategoryPoco.
      /// </summary>
      private Func<DbDataReader, SettingCategoryPoco> _CreateNew;

      public SettingCategoryWatcher(IServiceLocator serviceLocator, Func<DbDataReader, SettingCategoryPoco> createNew)
        : base(serviceLocator)
      {
        this._CreateNew = createNew;
      }

      protected override string Sql
      {
        get
        {
          // Both the column list and the table name come from the static members of the enclosing
          // class. The query has no WHERE clause, so it reads every row.
          return String.Format("SELECT {0} FROM {1}",
            SYSt_SettingCategoryDefaulSqlColums, SYSt_SettingCategoryTableName);
        }
      }

      protected override IEnumerable<SettingCategoryPoco> Fill(DbDataReader dbDataReader)
      {
        // GetAll receives IsSYSt_SettingCategory and the stored factory. The reader itself comes
        // from the caller of Fill.
        return GetAll<SettingCategoryPoco>(dbDataReader, IsSYSt_SettingCategory, this._CreateNew);
      }
    }
    #endregion

    #region SettingPagePoco

    /// <summary>
    /// Follows the same Sql and Fill pattern as SettingCategoryWatcher, for the setting page table
    /// and SettingPagePoco.
    /// </summary>
    private class SettingPageWatcher : WatcherBase<SettingPagePoco>
    {


      /// <summary>
      /// Row factory handed to GetAll for each SettingPagePoco.
      /// </summary>
      private Func<DbDataReader, SettingPagePoco> _CreateNew;

      public SettingPageWatcher(IServiceLocator serviceLocator, Func<DbDataReader, SettingPagePoco> createNew)
        : base(serviceLocator)
      {
        this._CreateNew = createNew;
      }

      protected override string Sql
      {
        get
        {
          // Selects every row using the page table's default column list and table name.
          return String.Format("SELECT {0} FROM {1}",
            SYSt_SettingPageDefaulSqlColums, SYSt_SettingPageTableName);
        }
      }

      protected override IEnumerable<SettingPagePoco> Fill(DbDataReader dbDataReader)
      {
        return GetAll<SettingPagePoco>(dbDataReader, IsSYSt_SettingPage, this._CreateNew);
      }
    }
    #endregion

    #region SettingDefinitionPoco

    /// <summary>
    /// Follows the same pattern as the other watchers, for the setting definition table and
    /// SettingDefinitionPoco.
    /// </summary>
    private class SettingDefinitionWatcher : WatcherBase<SettingDefinitionPoco>
    {


      /// <summary>
      /// Row factory handed to GetAll for each SettingDefinitionPoco.
      /// </summary>
      private Func<DbDataReader, SettingDefinitionPoco> _CreateNew;

      public SettingDefinitionWatcher(IServiceLocator serviceLocator, Func<DbDataReader, SettingDefinitionPoco> createNew)
        : base(serviceLocator)
      {
        this._CreateNew = createNew;
      }

      protected override string Sql
      {
        get
        {
          // Selects every row using the definition table's default column list and table name.
          return String.Format("SELECT {0} FROM {1}",
            SYSt_SettingDefinitionDefaulSqlColums, SYSt_SettingDefinitionTableName);
        }
      }

      protected override IEnumerable<SettingDefinitionPoco> Fill(DbDataReader dbDataReader)
      {
        return GetAll<SettingDefinitionPoco>(dbDataReader, IsSYSt_SettingDefinition, this._CreateNew);
      }
    }
    #endregion

    #region SettingPoco

    /// <summary>
    /// Follows the same pattern as the other watchers, for the setting table and SettingPoco.
    /// </summary>
    private class SettingWatcher : WatcherBase<SettingPoco>
    {


      /// <summary>
      /// Row factory handed to GetAll for each SettingPoco.
      /// </summary>
      private Func<DbDataReader, SettingPoco> _CreateNew;

      public SettingWatcher(IServiceLocator serviceLocator, Func<DbDataReader, SettingPoco> createNew)
        : base(serviceLocator)
      {
        this._CreateNew = createNew;
      }

      protected override string Sql
      {
        get
        {
          // Selects every row using the setting table's default column list and table name.
          return String.Format("SELECT {0} FROM {1}",
            SYSt_SettingDefaulSqlColums, SYSt_SettingTableName);
        }
      }

      protected override IEnumerable<SettingPoco> Fill(DbDataReader dbDataReader)
      {
        return GetAll<SettingPoco>(dbDataReader, IsSYSt_Setting, this._CreateNew);
      }
    }
    #endregion

    #region SettingDropDownValuePoco

    private partial class SettingDropDownValueWatcher : WatcherBase<SettingDropDownValuePoco>
    {


      /// <summary>
      /// Row factory for SettingDropDownValuePoco, stored by the constructor in the same way as in
      /// the other watchers.
      /// </summary>
      private Func<DbDataReader, SettingDropDownValuePoco> _CreateNew;

      /// <summary>
      /// Passes the service locator to WatcherBase and keeps the factory in the field above.
      /// </summary>
      public SettingDropDownValueWatcher(IServiceLocator serviceLocator, Func<DbDataReader, SettingDropDownValuePoco> createNew)
        : base(serviceLocator)
      {
        this._CreateNew = createNew;
      }
    }
    #endregion

    #endregion
  }
}

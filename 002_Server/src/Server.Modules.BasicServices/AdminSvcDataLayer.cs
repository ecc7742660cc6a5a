/*
 * Reads and writes the tLookup table and lists SQL Server sessions. Each public method opens its
 * own connection from the IDatabaseConnectionsManager found through the service locator, and runs
 * inside the exception manager's Process. Queries pass a data reader to GetAll, whose row lambda
 * maps the current row to a poco, and the result becomes a list before the reader and connection
 * are disposed. The three write methods prepare one parameterized command and execute it once per
 * poco, so a batch shares one connection and one prepared statement. Between calls the class keeps
 * only the locator and the exception manager set in the constructor.
 */
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
namespace Daltetec.Framework.Server.Modules.BasicServices
{
    internal class AdminSvcDataLayer
    {
        /// <summary>
        /// Kept so that each call can resolve a fresh IDatabaseConnectionsManager; only the
        /// constructor sets it.
        /// </summary>
        protected IServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// Resolved once at construction; every public method routes its work through its Process
        /// method.
        /// </summary>
        private IExceptionManager _ExceptionManager { get; set; }

        /// <summary>
        /// Lazy iterator: each step advances the reader one row and calls func, which reads the
        /// reader's current row, so func must close over this same reader. Nothing runs until the
        /// sequence is enumerated, which is why callers turn it into a list inside their using
        /// blocks; enumerating after the reader is disposed would fail. A reader with no rows
        /// yields an empty sequence.
        /// </summary>
        private static IEnumerable<T> GetAll<T>(DbDataReader dbDataReader, Func<T> func)
        {
            while (dbDataReader.Read())
            {
                yield return func();
            }
        }

        /// <summary>
        /// The exception manager is taken from the locator here, once, while the connections
        /// manager is looked up again on every call.
        /// </summary>
        public AdminSvcDataLayer(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            _ExceptionManager = serviceLocator.GetInstance<IExceptionManager>();
        }

        /// <summary>
        /// Returns the tLookup rows whose dcTable equals the given name, mapped to TLookUpPoco; an
        /// empty sequence of the same type is handed to Process alongside the query.
        /// </summary>
        public IEnumerable<TLookUpPoco> GetAllTLookup(string dcTable)
        {
            return _ExceptionManager.Process(
            () =>
            {
                var sql = @"SELECT 
                                               [dcBuild]
                                               ,[dcComment]
                                               ,[dcIDField]
                                               ,[dcTable]
                                               ,[dcVersionHaupt]
                                               ,[dcVersionNeben]
                                               ,[dcVersionRevision]
                                               ,[ID]
                                       FROM [dbo].[tLookup] WHERE [dcTable] = @dcTable";
                // The using blocks dispose the reader first and then the connection when the block
                // exits, also on an exception. The dcTable value goes in as a string parameter of
                // size 80, the same size the write methods declare for @dcTable, and is supplied
                // through a delegate rather than as a plain value.
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, parameters: connection.CreateParameter("@dcTable",
                                                                                                                         () => dcTable, DbType.String, 80)))
                {
                    // ToList forces GetAll to read every row while the reader is still open;
                    // returning the lazy sequence would leave it to be enumerated after the using
                    // blocks had disposed the reader. Build and version columns go through
                    // GetNullableInt32, while ID is read with GetInt32.
                    return GetAll(dbDataReader,
                        () => new TLookUpPoco
                        {
                            dcBuild = dbDataReader.GetNullableInt32("dcBuild"),
                            dcComment = dbDataReader.GetString("dcComment"),
                            dcIDField = dbDataReader.GetString("dcIDField"),
                            dcTable = dbDataReader.GetString("dcTable"),
                            dcVersionHaupt = dbDataReader.GetNullableInt32("dcVersionHaupt"),
                            dcVersionNeben = dbDataReader.GetNullableInt32("dcVersionNeben"),
                            dcVersionRevision = dbDataReader.GetNullableInt32("dcVersionRevision"),
                            ID = dbDataReader.GetInt32("ID")
                        }).ToList();
                }
            }, Enumerable.Empty<TLookUpPoco>());
        }

        /// <summary>
        /// Same mapping as the filtered overload but over the whole table; an empty parameter array
        /// is passed because the statement has no placeholders.
        /// </summary>
        public IEnumerable<TLookUpPoco> GetAllTLookup()
        {
            return _ExceptionManager.Process(
            () =>
            {
                var sql = @"SELECT 
                                               [dcBuild]
                                               ,[dcComment]
                                               ,[dcIDField]
                                               ,[dcTable]
                                               ,[dcVersionHaupt]
                                               ,[dcVersionNeben]
                                               ,[dcVersionRevision]
                                               ,[ID]
                                       FROM [dbo].[tLookup]";
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, parameters: new DbParameter[] { }))
                {
                    return GetAll(dbDataReader,
                        () => new TLookUpPoco
                        {
                            dcBuild = dbDataReader.GetNullableInt32("dcBuild"),
                            dcComment = dbDataReader.GetString("dcComment"),
                            dcIDField = dbDataReader.GetString("dcIDField"),
                            dcTable = dbDataReader.GetString("dcTable"),
                            dcVersionHaupt = dbDataReader.GetNullableInt32("dcVersionHaupt"),
                            dcVersionNeben = dbDataReader.GetNullableInt32("dcVersionNeben"),
                            dcVersionRevision = dbDataReader.GetNullableInt32("dcVersionRevision"),
                            ID = dbDataReader.GetInt32("ID")
                        }).ToList();
                }
            }, Enumerable.Empty<TLookUpPoco>());
        }

        /// <summary>
        /// Lists sessions by joining sys.dm_exec_sessions to sys.sysprocesses on the session id,
        /// keeps only session ids above 50, and names each session's database with db_name of the
        /// process's dbid.
        /// </summary>
        public IEnumerable<SysProcessPoco> GetAllUserSysProcesses()
        {
            return _ExceptionManager.Process(
            () =>
            {
                var sql = @"select s.[host_name], s.[program_name], s.[host_process_id], db_name(sp.dbid) AS database_name, s.[login_name]
                                from [sys].[dm_exec_sessions] s inner join [sys].[sysprocesses] sp on s.session_id = sp.spid
                               where s.[session_id] > 50";
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, parameters: new DbParameter[] { }))
                {
                    // A null host_process_id becomes 0, so callers see 0 rather than null for
                    // sessions that report no client process id.
                    return GetAll(dbDataReader,
                        () => new SysProcessPoco
                        {
                            HostProcessId = dbDataReader.GetNullableInt32("host_process_id") ?? 0,
                            HostName = dbDataReader.GetString("host_name"),
                            ProgramName = dbDataReader.GetString("program_name"),
                            DatabaseName = dbDataReader.GetString("database_name"),
                            LoginName = dbDataReader.GetString("login_name")
                        }).ToList();
                }
            }, Enumerable.Empty<SysProcessPoco>());
        }

        /// <summary>
        /// Narrows the session list to one program name and one database name, both passed as
        /// parameters. The rows are grouped by host, program, process id and database, so several
        /// sessions from one client process collapse into one entry: two connections from process
        /// 4120 on the same host to the same database give a single row. login_name is not
        /// selected, so LoginName is set to null.
        /// </summary>
        public IEnumerable<SysProcessPoco> GetAllUserSysProcesses(string programName, string databaseName)
        {
            return _ExceptionManager.Process(
            () =>
            {
                var sql = @"select s.[host_name], s.[program_name], s.[host_process_id], db_name(sp.dbid) AS database_name
                                from [sys].[dm_exec_sessions] s inner join [sys].[sysprocesses] sp on s.session_id = sp.spid
                                where ([session_id] > 50) 
                                  AND (s.[program_name] = @programName)
                                  AND (db_name(sp.dbid) = @databaseName)
                                Group By [host_name], s.[program_name], [host_process_id], db_name(sp.dbid)";
                // These two parameters are created with no explicit type or size, unlike @dcTable
                // in GetAllTLookup.
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                using (var dbDataReader = connection.ExecuteReader(sql, CommandType.Text, parameters: new DbParameter[]
                {
                    connection.CreateParameter("@programName", () =>programName),
                    connection.CreateParameter("@databaseName", () => databaseName),
                }))
                {
                    return GetAll(dbDataReader,
                        () => new SysProcessPoco
                        {
                            HostProcessId = dbDataReader.GetNullableInt32("host_process_id") ?? 0,
                            HostName = dbDataReader.GetString("host_name"),
                            ProgramName = dbDataReader.GetString("program_name"),
                            DatabaseName = dbDataReader.GetString("database_name"),
                            LoginName = null
                        }).ToList();
                }
            }, Enumerable.Empty<SysProcessPoco>());
        }

        /// <summary>
        /// Inserts one tLookup row per poco, ID included, through one command prepared before the
        /// loop. An empty sequence still opens a connection and prepares the command, but executes
        /// nothing.
        /// </summary>
        public void InsertPreparedTLookup(IEnumerable<TLookUpPoco> pocos)
        {
            _ExceptionManager.Process(
            () =>
            {
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                {
                    var sql = @"INSERT INTO [dbo].[tLookup](
                                                      [dcBuild]
                                                      ,[dcComment]
                                                      ,[dcIDField]
                                                      ,[dcTable]
                                                      ,[dcVersionHaupt]
                                                      ,[dcVersionNeben]
                                                      ,[dcVersionRevision]
                                                      ,[ID]
                                ) VALUES (                  
                                                      @dcBuild
                                                      ,@dcComment
                                                      ,@dcIDField
                                                      ,@dcTable
                                                      ,@dcVersionHaupt
                                                      ,@dcVersionNeben
                                                      ,@dcVersionRevision
                                                      ,@ID
                                               )";
                    // Every parameter is declared up front with its type and size so that the
                    // command can be prepared once; the string sizes 255, 50 and 80 bound
                    // dcComment, dcIDField and dcTable.
                    using (var preparedCommand = connection.CreateCommand(sql, CommandType.Text, parameters: new DbParameter[] { 
                                                                          connection.CreateParameter("@dcBuild",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcComment",DbType.String, 255), 
                                                                          connection.CreateParameter("@dcIDField",DbType.String, 50), 
                                                                          connection.CreateParameter("@dcTable",DbType.String, 80), 
                                                                          connection.CreateParameter("@dcVersionHaupt",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionNeben",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionRevision",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@ID", DbType.Int32, 4, 10) }))
                    {
                        // Prepare has to come after the parameters are declared and before the
                        // loop; each iteration then only swaps parameter values.
                        preparedCommand.Prepare();
                        // Each poco overwrites all eight parameter values before the execute, so
                        // no value carries over from the previous row.
                        pocos.AllExecute(
                            p =>
                            {
                                preparedCommand["@dcBuild"] = p.dcBuild;
                                preparedCommand["@dcComment"] = p.dcComment;
                                preparedCommand["@dcIDField"] = p.dcIDField;
                                preparedCommand["@dcTable"] = p.dcTable;
                                preparedCommand["@dcVersionHaupt"] = p.dcVersionHaupt;
                                preparedCommand["@dcVersionNeben"] = p.dcVersionNeben;
                                preparedCommand["@dcVersionRevision"] = p.dcVersionRevision;
                                preparedCommand["@ID"] = p.ID;
                                // One execution per poco, each on the same connection.
                                connection.ExecuteNonQuery(preparedCommand);
                            });
                    }
                }
            });
        }

        /// <summary>
        /// Writes each poco's values over every tLookup row whose dcTable matches the poco's
        /// dcTable. dcTable is only the match key and is not in the SET list, while ID is
        /// overwritten like the other columns. A poco whose dcTable matches no row changes nothing.
        /// </summary>
        public void UpdatePreparedTLookup(IEnumerable<TLookUpPoco> pocos)
        {
            _ExceptionManager.Process(
            () =>
            {
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                {
                    var sql = @"UPDATE [dbo].[tLookup] SET 
                                                      [dcBuild] = @dcBuild
                                                      ,[dcComment] = @dcComment
                                                      ,[dcIDField] = @dcIDField
                                                      ,[dcVersionHaupt] = @dcVersionHaupt
                                                      ,[dcVersionNeben] = @dcVersionNeben
                                                      ,[dcVersionRevision] = @dcVersionRevision
                                                      ,[ID] = @ID
                                                      WHERE [dcTable] = @dcTable
                                                      ";
                    using (var preparedCommand = connection.CreateCommand(sql, CommandType.Text, parameters: new DbParameter[] { 
                                                                          connection.CreateParameter("@dcBuild",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcComment",DbType.String, 255), 
                                                                          connection.CreateParameter("@dcIDField",DbType.String, 50), 
                                                                          connection.CreateParameter("@dcTable",DbType.String, 80), 
                                                                          connection.CreateParameter("@dcVersionHaupt",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionNeben",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionRevision",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@ID", DbType.Int32, 4, 10) }))
                    {
                        // Prepared once here, then reused for every poco with new values.
                        preparedCommand.Prepare();
                        pocos.AllExecute(
                            p =>
                            {
                                preparedCommand["@dcBuild"] = p.dcBuild;
                                preparedCommand["@dcComment"] = p.dcComment;
                                preparedCommand["@dcIDField"] = p.dcIDField;
                                preparedCommand["@dcTable"] = p.dcTable;
                                preparedCommand["@dcVersionHaupt"] = p.dcVersionHaupt;
                                preparedCommand["@dcVersionNeben"] = p.dcVersionNeben;
                                preparedCommand["@dcVersionRevision"] = p.dcVersionRevision;
                                preparedCommand["@ID"] = p.ID;
                                connection.ExecuteNonQuery(preparedCommand);
                            });
                    }
                }
            });
        }

        public void DeletePreparedTLookup(IEnumerable<TLookUpPoco> pocos)
        {
            _ExceptionManager.Process(
            () =>
            {
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                {
                    var sql = @"DELETE FROM [dbo].[tLookup]  
                                                       WHERE [dcTable] = @dcTable
                                                      ";
                    using (var preparedCommand = connection.CreateCommand(sql, CommandType.Text, parameters: new DbParameter[] { 
                                                                          connection.CreateParameter("@dcBuild",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcComment",DbType.String, 255), 
                                                                          connection.CreateParameter("@dcIDField",DbType.String, 50), 
                                                                          connection.CreateParameter("@dcTable",DbType.String, 80), 
                                                                          connection.CreateParameter("@dcVersionHaupt",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionNeben",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@dcVersionRevision",DbType.Int32, 4, 10), 
                                                                          connection.CreateParameter("@ID", DbType.Int32, 4, 10) }))
                    {
                        preparedCommand.Prepare();
                        pocos.AllExecute(
                            p =>
                            {
                                preparedCommand["@dcBuild"] = p.dcBuild;
                                preparedCommand["@dcComment"] = p.dcComment;
                                preparedCommand["@dcIDField"] = p.dcIDField;
                                // This is the value the DELETE's WHERE clause compares against.
                                preparedCommand["@dcTable"] = p.dcTable;
                                preparedCommand["@dcVersionHaupt"] = p.dcVersionHaupt;
                                preparedCommand["@dcVersionNeben"] = p.dcVersionNeben;
                                preparedCommand["@dcVersionRevision"] = p.dcVersionRevision;
                                preparedCommand["@ID"] = p.ID;
                                connection.ExecuteNonQuery(preparedCommand);
                            });
                    }
                }
            });
        }
    }
}

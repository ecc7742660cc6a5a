/*
 * Reads rows of the tOptions table, plus the join in tOptionsJoin, as LegacyOptionPoco objects,
 * either as lists or as an AsyncSerializePocoStream. A column map built on first use describes
 * each table column to DatabaseConditionCreator. That map lets a template's filter conditions
 * become a WHERE clause with parameters. Each lookup has up to three forms: one opens and disposes
 * its own connection and delegates to one taking a connection, and one hands SQL and a parameter
 * factory to a stream. Each query method runs inside ExceptionManager.Process with an empty
 * sequence or null as its fallback result, and the permission fragment here is always empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using MoDataTypes = Daltetec.Framework.Shared.Modules.BasicServices.Settings.MoDataTypes;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.AccessControl;
using System.IO;
using System.Data;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Description of SettingDataLayer.
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {
		/// <summary>
		/// Gets tOptions.
		/// </summary>
		/// <value>
		/// tOptions.
		/// </value>
		public IDatabaseTableColumnInformation GettOptionsDatabaseTableColumnInformation
		{
			// Built once on first read and cached in the field, so later reads return the same
			// object. Keys are bare column names and ColumnName holds the bracketed form used in
			// SQL. This map is what GetLegacyOptionFilterCondition hands to
			// DatabaseConditionCreator alongside the template's filter conditions.
			get
			{
				if (this._tOptionsDatabaseTableColumnInformation == null)
				{
					this._tOptionsDatabaseTableColumnInformation = new DatabaseTableColumnInformation();
					this._tOptionsDatabaseTableColumnInformation.TableName = SettingDataLayerBase.tOptionsTableName;
					
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"idOptions",
						new DatabaseColumnInformation
						{
							ColumnName = "[idOptions]",
							DataType = DbType.Int32,
							IsNullable = false,
							SqlDataType = SqlDbType.Int,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"flOptionTree",
						new DatabaseColumnInformation
						{
							ColumnName = "[flOptionTree]",
							DataType = DbType.Int32,
							IsNullable = false,
							SqlDataType = SqlDbType.Int,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"flCategory",
						new DatabaseColumnInformation
						{
							ColumnName = "[flCategory]",
							DataType = DbType.Int32,
							IsNullable = true,
							SqlDataType = SqlDbType.Int,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcKey",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcKey]",
							DataType = DbType.String,
							IsNullable = false,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcNameGUI",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcNameGUI]",
							DataType = DbType.String,
							IsNullable = false,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dlGueltigkeit",
						new DatabaseColumnInformation
						{
							ColumnName = "[dlGueltigkeit]",
							DataType = DbType.Int16,
							IsNullable = false,
							SqlDataType = SqlDbType.SmallInt,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcDescription",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcDescription]",
							DataType = DbType.String,
							IsNullable = true,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dlDatatype",
						new DatabaseColumnInformation
						{
							ColumnName = "[dlDatatype]",
							DataType = DbType.Int16,
							IsNullable = false,
							SqlDataType = SqlDbType.SmallInt,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcDefaultValue",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcDefaultValue]",
							DataType = DbType.String,
							IsNullable = false,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dlAktentyp",
						new DatabaseColumnInformation
						{
							ColumnName = "[dlAktentyp]",
							DataType = DbType.Int32,
							IsNullable = true,
							SqlDataType = SqlDbType.Int,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcEditMask",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcEditMask]",
							DataType = DbType.String,
							IsNullable = true,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcRegExp",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcRegExp]",
							DataType = DbType.String,
							IsNullable = true,
							SqlDataType = SqlDbType.VarChar,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dlEditRestriction",
						new DatabaseColumnInformation
						{
							ColumnName = "[dlEditRestriction]",
							DataType = DbType.Int32,
							IsNullable = true,
							SqlDataType = SqlDbType.Int,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dcServer",
						new DatabaseColumnInformation
						{
							ColumnName = "[dcServer]",
							DataType = DbType.String,
							IsNullable = true,
							SqlDataType = SqlDbType.VarChar,
						});
					// A SQL Server timestamp (rowversion) column, carried as DbType.Binary and
					// never null.
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"Timestamp",
						new DatabaseColumnInformation
						{
							ColumnName = "[Timestamp]",
							DataType = DbType.Binary,
							IsNullable = false,
							SqlDataType = SqlDbType.Timestamp,
						});
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"CellTemplate",
						new DatabaseColumnInformation
						{
							ColumnName = "[CellTemplate]",
							DataType = DbType.Int32,
							IsNullable = false,
							SqlDataType = SqlDbType.Int,
						});
					// A bit column, read as a Boolean.
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"Obsolete",
						new DatabaseColumnInformation
						{
							ColumnName = "[Obsolete]",
							DataType = DbType.Boolean,
							IsNullable = false,
							SqlDataType = SqlDbType.Bit,
						});					
					this._tOptionsDatabaseTableColumnInformation.Columns.Add(
						"dlSetuptyp",
						new DatabaseColumnInformation
						{
							ColumnName = "[dlSetuptyp]",
							DataType = DbType.Int32,
							IsNullable = false,
							SqlDataType = SqlDbType.Int,
						});
				}
				return this._tOptionsDatabaseTableColumnInformation;
			}
		}

        /// <summary>
        /// Returns an empty string, so every caller's emptiness check takes the branch that adds no
        /// restriction and the SQL gains no extra condition.
        /// </summary>
        private string GeneratePermissionSqltOptions()
        {
            return String.Empty;
        }

        public DatabaseConditionResult GetLegacyOptionFilterCondition(
            IDatabaseConnection connection,
            LegacyOptionPoco filterTemplate,
            bool includePermissions = true)
        {
            // A null template yields null, which the callers turn into a query with no WHERE
            // clause and no parameters.
            if (filterTemplate == null)
            {
                return null;
            }

            // Only templates implementing IFilterConditions contribute a filter; any other
            // template yields null, just like a null template.
            var FilterConditions = filterTemplate as IFilterConditions;
            if (FilterConditions == null)
            {
                return null;
            }

            // Bedingung generieren
            var result = DatabaseConditionCreator.CreateDatabaseCondition(
                FilterConditions.FilterConditions,
                GettOptionsDatabaseTableColumnInformation,
                connection,
                SetCustomConditionParameter);

            // A null result from the condition builder is passed through unchanged.
            if (result == null)
            {
                return null;
            }

            // Fehler?
            if (result.HasErrors)
            {
                // Errors gathered while building the condition are raised as a fault exception, so
                // no partial condition is ever returned.
                throw result.Error.CreateFaultException();
            }

            // With includePermissions false, the builder's condition is returned as it is.
            if (includePermissions)
            {
                // Zugriffsberechtigung
                var PermissionCondition = GeneratePermissionSqltOptions();

                // Bedingungen kombinieren
                if (!String.IsNullOrEmpty(result.Condition))
                {
                    // The permission fragment is joined to the condition with AND only when it is
                    // non-empty. With the empty fragment, the format is "" + "" + condition, so
                    // the condition stays unchanged.
                    result.Condition = String.Format(
                        "{0}{1}{2}",
                        PermissionCondition,
                        String.IsNullOrEmpty(PermissionCondition)
                            ? ""
                            : " AND ",
                        result.Condition);
                }
                else
                {
                    // With no filter condition, the result holds the permission fragment alone, or
                    // null when that is empty too; callers then emit no WHERE.
                    result.Condition = String.IsNullOrEmpty(PermissionCondition) ? null : PermissionCondition;
                }
            }

            return result;
        }


        /// <summary>
        /// Opens a connection for this one query and disposes it once the overload below has read
        /// all rows.
        /// </summary>
        public IEnumerable<LegacyOptionPoco> GetLegacyOptionByTemplate(LegacyOptionPoco template)
        {
            return ExceptionManager.Process(
                () =>
                {
                    using (var connection = DatabaseConnectionsManager.CreateConnection())
                    {
                        return GetLegacyOptionByTemplate(connection, template);
                    }
                },
                Enumerable.Empty<LegacyOptionPoco>()
                );
        }


        public IEnumerable<LegacyOptionPoco> GetLegacyOptionByTemplate(IDatabaseConnection connection, LegacyOptionPoco template)
        {
            return ExceptionManager.Process(
                () =>
                {
                    var condition = GetLegacyOptionFilterCondition(connection, template);
                    // A null condition and an empty condition text both leave the WHERE clause
                    // out. Otherwise it gets a leading space so it follows the table name and
                    // join.
                    var where = condition == null
                        ? ""
                        : String.IsNullOrEmpty(condition.Condition)
                            ? ""
                            : $" WHERE {condition.Condition}";
                    // The column list is derived from the template, and the same template reaches
                    // GetAllByTemplate and CreateNewtOptionsPocoByTemplate, so the selected
                    // columns and the POCO filled from each row come from one source.
                    var sql = $"SELECT {GettOptionsDefaulSqlColumsFromTemplate(template)} FROM {tOptionsTableName}{tOptionsJoin}{where}";

                    // Parameters are passed only when a condition exists; a null condition gives a
                    // null parameter argument.
                    using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                        condition == null ? null : condition.DbParameter))
                    {
                        // ToList forces every row to be read before the using block disposes the
                        // reader.
                        return GetAllByTemplate(reader,
                                                template,
                                                CreateNewtOptionsPocoByTemplate)
                               .ToList();
                    }
                },
                Enumerable.Empty<LegacyOptionPoco>()
                );
        }


        /// <summary>
        /// The SQL is built later, inside the callback given to InitializeByTemplate, which
        /// receives the connection the stream uses. The filter condition and its parameters are
        /// therefore created against that connection. The template goes in as the last argument and
        /// comes back as p in the row factory, which casts it back to LegacyOptionPoco.
        /// </summary>
        public Stream GetLegacyOptionByTemplateAsStream(
            LegacyOptionPoco template,
            Action<object, object> extendedDataAction = null,
            object extendedDataContext = null)
        {
            return ExceptionManager.Process(
                () =>
                {
                    var stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

                    stream.InitializeByTemplate(connection =>
                        {
                            var condition = GetLegacyOptionFilterCondition(connection, template);
                            var where = condition == null
                                ? ""
                                : String.IsNullOrEmpty(condition.Condition)
                                    ? ""
                                    : $" WHERE {condition.Condition}";
                            // A two-statement batch with the same FROM, join and WHERE: first a
                            // COUNT_BIG(*) row count, then the rows with the FAST 100 hint, which
                            // asks SQL Server to favour returning the first 100 rows quickly. Both
                            // statements share the single parameter array returned below.
                            var sql = $"SELECT COUNT_BIG(*) FROM {tOptionsTableName}{tOptionsJoin}{where}; " +
                                      $"SELECT {GettOptionsDefaulSqlColumsFromTemplate(template)} FROM {tOptionsTableName}{tOptionsJoin}{where}{" OPTION (FAST 100)"}";

                            return new Tuple<string, DbParameter[]>(
                                sql,
                                condition == null ? null : condition.DbParameter);
                        },
                        CommandType.Text,
                        CommandBehavior.Default,
                        (r, p) => CreateNewtOptionsPocoByTemplate(r, (LegacyOptionPoco)p),
                        extendedDataAction,
                        extendedDataContext,
                        template);

                    return stream;
                },
                null);
        }

    /// <summary>
    /// Despite its name, this overload filters on idOptions; it opens its own connection and
    /// delegates to the overload that takes one.
    /// </summary>
    public IEnumerable<LegacyOptionPoco> GetAllLegacyOption(
			int idOptions)
		{
			return ExceptionManager.Process(
				() =>
				{
					using (var connection = DatabaseConnectionsManager.CreateConnection())
					{
						return GetAllLegacyOption(
							connection,
							idOptions);
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		public IEnumerable<LegacyOptionPoco> GetAllLegacyOption(
			IDatabaseConnection connection,
			int idOptions)
		{
			return ExceptionManager.Process(
				() =>
				{
					// GeneratePermissionSqltOptions returns an empty string, so slot {5} adds
					// nothing to the statement.
					var PermissionCondition = GeneratePermissionSqltOptions();
					// When GettOptionsOrderBy yields an empty string, the ORDER BY keyword is
					// dropped as well.
					var OrderByCondition = GettOptionsOrderBy("");
					// With the empty permission fragment and an order-by text O, this yields
					// SELECT columns FROM table join WHERE [dbo].[tOptions].[idOptions] =
					// @idOptions ORDER BY O.
					var sql = String.Format(
						"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
						tOptionsDefaulSqlColums,
						tOptionsTableName,
                        this.tOptionsJoin,
                        " WHERE ",
						"[dbo].[tOptions].[idOptions] = @idOptions",
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition);

					// The id is bound through the @idOptions parameter as Int32 instead of being
					// formatted into the SQL text.
					using (var reader = connection.ExecuteReader(
						sql,
						CommandType.Text,
						CommandBehavior.Default,
						connection.CreateParameter(
							"@idOptions",
							() => idOptions,
							DbType.Int32,
							4,
							10,
							0)))
					{
						// Rows become POCOs through CreateNewtOptionsPoco, and ToList reads them
						// all before the reader is disposed.
						return GetAll(
							reader,
							IstOptions,
							CreateNewtOptionsPoco)
                            .ToList();
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		/// <summary>
		/// Same filter as the id overload, returned as a stream whose batch runs a count statement
		/// before the row statement.
		/// </summary>
		public Stream GetAllLegacyOptionAsStream(
			int idOptions,
			Action<object, object> extendedDataAction = null,
			object extendedDataContext = null)
		{
			return ExceptionManager.Process(() =>
				{
					var PermissionCondition = GeneratePermissionSqltOptions();
					var OrderByCondition = GettOptionsOrderBy("");
					// The count statement uses slots {0}{3}{4}{5}, so it has neither the join nor
					// the ORDER BY. The row statement uses every slot and ends with the FAST 100
					// hint.
					var sql = String.Format(
						"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
						tOptionsTableName,
						tOptionsDefaulSqlColums,
                        this.tOptionsJoin,
						" WHERE ", 
						"[dbo].[tOptions].[idOptions] = @idOptions",						
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition,
						" OPTION (FAST 100)");
					var stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

					// Parameters come from a factory that receives a connection, so they are
					// created for whichever connection the stream executes on.
					stream.Initialize(
						sql,
						CommandType.Text,
						CommandBehavior.Default,
						connection => new DbParameter[]
						{
							connection.CreateParameter(
								"@idOptions",
								() => idOptions,
								DbType.Int32,
								4,
								10,
								0)
						},
						CreateNewtOptionsPoco,
						extendedDataAction,
						extendedDataContext);

					return stream;
				}, null);
		}

		/// <summary>
		/// Opens its own connection and returns every row through the connection overload.
		/// </summary>
		public IEnumerable<LegacyOptionPoco> GetAllLegacyOption()
		{
			return ExceptionManager.Process(
				() =>
				{
					using (var connection = DatabaseConnectionsManager.CreateConnection())
					{
						return GetAllLegacyOption(connection);
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		public IEnumerable<LegacyOptionPoco> GetAllLegacyOption(
			IDatabaseConnection connection)
		{
			return ExceptionManager.Process(
				() =>
				{
					var PermissionCondition = GeneratePermissionSqltOptions();
					var OrderByCondition = GettOptionsOrderBy("");
					// Slots {3} and {4} are empty strings, so no WHERE is emitted. The query
					// covers the whole table plus join, ordered only when an order-by text exists.
					var sql = String.Format(
						"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
						tOptionsDefaulSqlColums,
						tOptionsTableName,
                        this.tOptionsJoin,
						"",
						"",
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition);
					// No filter, so the reader is opened without parameters.
					using (var reader = connection.ExecuteReader(
						sql,
						CommandType.Text,
						CommandBehavior.Default))
					{
						return GetAll(
							reader,
							IstOptions,
							CreateNewtOptionsPoco)
                            .ToList();
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		public Stream GetAllLegacyOptionAsStream(
			Action<object, object> extendedDataAction = null,
			object extendedDataContext = null)
		{
			return ExceptionManager.Process(() =>
				{
					var PermissionCondition = GeneratePermissionSqltOptions();
					var OrderByCondition = GettOptionsOrderBy("");
					// Like the id stream, but with empty WHERE slots, so the count statement
					// covers the whole table without the join.
					var sql = String.Format(
						"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
						tOptionsTableName,
						tOptionsDefaulSqlColums,
                        this.tOptionsJoin,
						"", 
						"",						
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition,
						" OPTION (FAST 100)");
					var stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

					stream.Initialize(
						sql,
						CommandType.Text,
						CommandBehavior.Default,
						connection => new DbParameter[0],
						CreateNewtOptionsPoco,
						extendedDataAction,
						extendedDataContext);

					return stream;
				}, null);
		}

		/// <summary>
		/// Opens its own connection and delegates to the overload that filters on dcKey.
		/// </summary>
		public IEnumerable<LegacyOptionPoco> GetAllLegacyOptionByKey(string dcKey)
		{
			return ExceptionManager.Process(
				() =>
				{
					using (var connection = DatabaseConnectionsManager.CreateConnection())
					{
						return GetAllLegacyOptionByKey(
							connection,
							dcKey);
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		public IEnumerable<LegacyOptionPoco> GetAllLegacyOptionByKey(
			IDatabaseConnection connection,
			string dcKey)
		{
			return ExceptionManager.Process(
				() =>
				{
					var PermissionCondition = GeneratePermissionSqltOptions();
					var OrderByCondition = GettOptionsOrderBy("");
					// The match is exact equality on dcKey, so every row sharing that key is
					// returned, ordered when GettOptionsOrderBy yields text.
					var sql = String.Format(
						"SELECT {0} FROM {1}{2}{3}{4}{5}{6}{7}",
						tOptionsDefaulSqlColums,
						tOptionsTableName,
                        this.tOptionsJoin,
                        " WHERE ",
						"[dbo].[tOptions].[dcKey] = @dcKey",
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition);

					// The key is bound as a String parameter with size 100 instead of being
					// embedded in the SQL text.
					using (var reader = connection.ExecuteReader(
						sql,
						CommandType.Text,
						CommandBehavior.Default,
						connection.CreateParameter(
							"@dcKey",
							() => dcKey,
							DbType.String,
							100,
							0,
							0)))
					{
						return GetAll(
							reader,
							IstOptions,
							CreateNewtOptionsPoco)
                            .ToList();
					}
				},
				Enumerable.Empty<LegacyOptionPoco>()
				);
		}

		/// <summary>
		/// Stream form of the key lookup: a count of matching rows, then the rows themselves with
		/// the FAST 100 hint.
		/// </summary>
		public Stream GetAllLegacyOptionByKeyAsStream(
			string dcKey,
			Action<object, object> extendedDataAction = null,
			object extendedDataContext = null)
		{
			return ExceptionManager.Process(() =>
				{
					var PermissionCondition = GeneratePermissionSqltOptions();
					var OrderByCondition = GettOptionsOrderBy("");
					var sql = String.Format(
						"SELECT COUNT_BIG(*) FROM {0}{3}{4}{5}; SELECT {1} FROM {0}{2}{3}{4}{5}{6}{7}{8}",
						tOptionsTableName,
						tOptionsDefaulSqlColums,
                        this.tOptionsJoin,
						" WHERE ", 
						"[dbo].[tOptions].[dcKey] = @dcKey",						
						PermissionCondition,
						String.IsNullOrEmpty(OrderByCondition) ? "" : " ORDER BY ",
						OrderByCondition,
						" OPTION (FAST 100)");
					var stream = ServiceLocator.GetInstance<AsyncSerializePocoStream>();

					// As in the id stream, the @dcKey parameter is created per connection by the
					// factory, not up front.
					stream.Initialize(
						sql,
						CommandType.Text,
						CommandBehavior.Default,
						connection => new DbParameter[]
						{
							connection.CreateParameter(
								"@dcKey",
								() => dcKey,
								DbType.String,
								100,
								0,
							0)
						},
						CreateNewtOptionsPoco,
						extendedDataAction,
						extendedDataContext);

					return stream;
				}, null);
		}
    }
}

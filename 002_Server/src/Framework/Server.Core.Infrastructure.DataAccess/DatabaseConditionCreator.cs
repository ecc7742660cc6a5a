using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using Daltetec.Framework.Shared.Core.BasicServices.Common;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>What a column of a table is in the database: its bracketed name and types.</summary>
    public class DatabaseColumnInformation {
        public string ColumnName { get; set; }
        public DbType DataType { get; set; }
        public bool IsNullable { get; set; }
        public SqlDbType SqlDataType { get; set; }
    }

    /// <summary>A table ("[dbo].[T]") and its columns by property name.</summary>
    public interface IDatabaseTableColumnInformation {
        string TableName { get; set; }
        Dictionary<string, DatabaseColumnInformation> Columns { get; }
    }

    public class DatabaseTableColumnInformation : IDatabaseTableColumnInformation {
        public string TableName { get; set; }
        public Dictionary<string, DatabaseColumnInformation> Columns { get; } = new Dictionary<string, DatabaseColumnInformation>();
    }

    public enum FilterOperator {
        Equal,
        NotEqual,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
        Like,
        IsNull,
        /// <summary>Value is a sequence of values.</summary>
        In
    }

    /// <summary>One condition on a property of a poco: PropertyName Operator Value.</summary>
    [DataContract, Serializable]
    public class FilterConditionPoco {
        [DataMember]
        public string PropertyName { get; set; }
        [DataMember]
        public FilterOperator Operator { get; set; }
        [DataMember]
        public object Value { get; set; }
    }

    /// <summary>A template that carries filter conditions, all of which a row must meet.</summary>
    public interface IFilterConditions {
        List<FilterConditionPoco> FilterConditions { get; }
    }

    /// <summary>
    /// Handed to a data layer's SetCustomConditionParameter for each condition; a data layer that handles the
    /// condition itself sets Condition (and DbParameter) and returns true.
    /// </summary>
    public class ConditionParameter {
        public FilterConditionPoco FilterCondition { get; set; }
        public string ParameterName { get; set; }
        public string Condition { get; set; }
        public DbParameter[] DbParameter { get; set; }
    }

    public class DatabaseConditionResult {
        /// <summary>A bare predicate (no WHERE), the conditions joined with AND; empty for no condition.</summary>
        public string Condition { get; set; }
        public DbParameter[] DbParameter { get; set; }
        public ErrorInfo Error { get; set; }
        public bool HasErrors {
            get { return Error != null; }
        }
    }

    public static class DatabaseConditionCreator {
        /// <summary>
        /// IsNull and In are not listed because they are built without a single-value operator.
        /// </summary>
        private static readonly Dictionary<FilterOperator, string> _Operators = new Dictionary<FilterOperator, string> {
            { FilterOperator.Equal, "=" }, { FilterOperator.NotEqual, "<>" }, { FilterOperator.Less, "<" }, { FilterOperator.Greater, ">" },
            { FilterOperator.LessOrEqual, "<=" }, { FilterOperator.GreaterOrEqual, ">=" }, { FilterOperator.Like, "LIKE" }
        };

        /// <summary>
        /// Turns the filter conditions into a predicate such as "[dbo].[T].[col] = @p0 AND [dbo].[T].[other] IS NULL" with its parameters.
        /// A condition on a property the table has no column for gives a result with an Error.
        /// </summary>
        public static DatabaseConditionResult CreateDatabaseCondition<T>(IEnumerable<T> filterConditions, IDatabaseTableColumnInformation tableColumnInformation,
            IDatabaseConnection connection, Func<string, ConditionParameter, IDatabaseConnection, bool> setCustomConditionParameter) where T : FilterConditionPoco {
            var predicates = new List<string>();
            var parameters = new List<DbParameter>();
            // With null or no conditions the result has an empty Condition and no parameters.
            foreach (T filterCondition in filterConditions ?? Enumerable.Empty<T>()) {
                DatabaseColumnInformation column;
                // An unknown or null property ends the whole call with an error, and the
                // predicates built so far are dropped.
                if (filterCondition.PropertyName == null || !tableColumnInformation.Columns.TryGetValue(filterCondition.PropertyName, out column)) {
                    return new DatabaseConditionResult {
                        Error = new ErrorInfo(string.Format("Filter condition on {0}: {1} has no such column", tableColumnInformation.TableName, filterCondition.PropertyName))
                    };
                }
                // Names are numbered by the parameters added so far, so they stay unique across
                // conditions. Equal, then In of two values, then Equal gives @p0, @p1 @p2, @p3.
                string parameterName = "@p" + parameters.Count;
                var conditionParameter = new ConditionParameter { FilterCondition = filterCondition, ParameterName = parameterName };
                // The custom handler sees each condition first, and its Condition is taken as is.
                // Its parameters are appended, so the next name continues after them. A null
                // DbParameter adds none.
                if (setCustomConditionParameter != null && setCustomConditionParameter(filterCondition.PropertyName, conditionParameter, connection)) {
                    predicates.Add(conditionParameter.Condition);
                    parameters.AddRange(conditionParameter.DbParameter ?? new DbParameter[0]);
                    continue;
                }
                // Both parts are already bracketed, giving for example [dbo].[T].[col].
                string columnName = tableColumnInformation.TableName + "." + column.ColumnName;
                // Value is ignored for IsNull, and no parameter is added.
                if (filterCondition.Operator == FilterOperator.IsNull) {
                    predicates.Add(columnName + " IS NULL");
                } else if (filterCondition.Operator == FilterOperator.In) {
                    var names = new List<string>();
                    // Value must be a sequence; each element gets its own parameter.
                    foreach (object value in (IEnumerable)filterCondition.Value) {
                        names.Add("@p" + parameters.Count);
                        parameters.Add(CreateParameter(connection, names.Last(), column, value));
                    }
                    // An empty sequence gives IN (NULL), which matches no row.
                    predicates.Add(string.Format("{0} IN ({1})", columnName, string.Join(", ", names.DefaultIfEmpty("NULL"))));
                } else {
                    // An operator missing from _Operators throws KeyNotFoundException.
                    predicates.Add(string.Format("{0} {1} {2}", columnName, _Operators[filterCondition.Operator], parameterName));
                    parameters.Add(CreateParameter(connection, parameterName, column, filterCondition.Value));
                }
            }
            return new DatabaseConditionResult { Condition = string.Join(" AND ", predicates), DbParameter = parameters.ToArray() };
        }

        private static DbParameter CreateParameter(IDatabaseConnection connection, string name, DatabaseColumnInformation column, object value) {
            // The value is captured in a function, so DatabaseConnection reads it only when the
            // command runs. The column decides the DbType.
            return connection.CreateParameter(name, () => value, column.DataType);
        }
    }
}

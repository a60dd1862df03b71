/*
 * Builds one SQL command text and its parameter list step by step through chained calls. Every
 * method appends to the same StringBuilder in call order, so the caller supplies a base query with
 * AddQuery and then adds conditions, groups, GROUP BY and ORDER BY in the order SQL needs them.
 * Condition methods go through the private AddWhere, which either emits a generated comparison
 * with a unique parameter or appends raw SQL, and it registers each parameter name only once.
 * SqlCommandText and Parameters are read at the end to run the command.
 */
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace LANBENEX.Framework.Core
{
    public class SqlQueryBuilder : ISqlQueryBuilder
    {
        /// <summary>
        /// Accumulated command text; nothing is ever removed from it, so each instance builds a
        /// single command.
        /// </summary>
        StringBuilder builder;
        /// <summary>
        /// Parameters registered so far, with unique names; CreateComparisonClause checks this list
        /// to pick a free name.
        /// </summary>
        List<DbParameter> _parameters;
        public SqlQueryBuilder()
        {
            builder = new StringBuilder();
            _parameters = new List<DbParameter>();
        }

        public List<DbParameter> Parameters
        {
            // Returns the field itself, so later AddWhere calls still change the list a caller
            // already holds.
            get { return _parameters; }
        }

        private void AddWhere(WhereClause condition)
        {
            // Generated conditions always get an AND or OR prefix, so the text before them must
            // accept one, such as a WHERE 1=1 in the base query or the 1=1 opened by
            // BeginCondtionGroup.
            if (string.IsNullOrEmpty(condition.WhereStatement))
            {
                DbParameter dbParameter = null;
                builder.AppendLine(((condition.LogicOperator == LogicOperator.And) ? " AND " : " OR ") + CreateComparisonClause(out dbParameter, condition.FieldName, condition.Comparison, condition.Value, condition.ParameterName, condition.Type));
                // In, NotIn, InStr, IsNull and IsNotNull return no parameter, so nothing is
                // registered for them.
                if (dbParameter != null && !_parameters.Exists(p => p.ParameterName == dbParameter.ParameterName))
                {
                    _parameters.Add(dbParameter);
                }
            }
            else
            {
                // Raw SQL is appended unchanged with no AND or OR, so it must carry its own
                // connector.
                builder.AppendLine(condition.WhereStatement);
                // The name is used exactly as given and must match the placeholder in the SQL; if
                // that name is already registered, the first value is kept and this one is
                // dropped.
                if (!string.IsNullOrEmpty(condition.ParameterName) && !_parameters.Exists(p => p.ParameterName == condition.ParameterName))
                {
                    _parameters.Add(DataAccessHelper.CreateParameter(condition.ParameterName, condition.Value));
                }
            }
        }
        public string SqlCommandText
        {
            // Built from the current text each time it is read, so read it after the last append.
            get { return builder.ToString(); }
        }
        public long LastInsertedId
        {
            get;
            set;
        }

        /// <summary>
        /// Begins the condtion group. The group will be wrapped into a '()' bracket.
        /// The where condition by default is 'AND'.  If like to use 'OR', Set the "operation" param to LogicOperator.Or.
        /// Notice: remember to call EndConditionGroup after wrapping.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>Instance of <see cref="SqlQueryBuilder"/></returns>
        public SqlQueryBuilder BeginCondtionGroup(LogicOperator operation)
        {
            // The 1=1 lets the first condition inside the group begin with AND: a group opened
            // with And, then AddWhere(And, "T.CODE", Equal, x), then EndCondtionGroup gives
            // roughly AND (1=1 AND T.CODE = @CODE ).
            builder.Append(string.Format(" {0} (1=1 ", (operation == LogicOperator.And) ? " AND " : " OR "));
            return this;
        }

        /// <summary>
        /// Ends the condtion group.
        /// </summary>
        /// <returns>Instance of <see cref="SqlQueryBuilder"/></returns>
        public SqlQueryBuilder EndCondtionGroup()
        {
            // Must balance each BeginCondtionGroup; no count of open groups is kept.
            builder.Append(" ) ");
            return this;
        }


        /// <summary>
        /// Add a query
        /// </summary>
        /// <param name="query">The query</param>
        /// <returns>Instance of <see cref="SqlQueryBuilder"/></returns>
        public SqlQueryBuilder AddQuery(string query)
        {
            // Appended as its own line without checks; conditions only append after it, so the
            // statement they follow must come first.
            builder.AppendLine(query);
            return this;
        }


        /// <summary>
        /// Add new Condition with a parameter
        /// </summary>
        public SqlQueryBuilder AddWhere(LogicOperator operation, string fieldName, Comparison comparation, object value, string parameterName = "", DataType type = DataType.String)
        {
            // An empty WhereStatement sends this clause down the generated-comparison path.
            WhereClause clause = new WhereClause()
            {
                LogicOperator = operation,
                FieldName = fieldName,
                Comparison = comparation,
                Value = value,
                ParameterName = parameterName,
                Type = type
            };
            AddWhere(clause);
            return this;
        }


        public SqlQueryBuilder AddWhere(params FilterCondition[] filter)
        {
            foreach (var fi in filter)
            {
                // In and NotIn put their values inline in the SQL, so no parameter name is passed,
                // and with the default DataType.String the values are handled as a string list.
                if (fi.Comparison == Comparison.In || fi.Comparison == Comparison.NotIn)
                {
                    AddWhere(LogicOperator.And, fi.FieldName, fi.Comparison, fi.Value);
                    continue;
                }
                // Other comparisons use the field name as the parameter name, so T.CODE becomes
                // @CODE; every filter is joined with AND.
                AddWhere(LogicOperator.And, fi.FieldName, fi.Comparison, fi.Value, fi.FieldName ?? "");
            }
            return this;
        }

        public SqlQueryBuilder AddWhere(string sql)
        {
            WhereClause clause = new WhereClause()
            {
                WhereStatement = sql
            };
            AddWhere(clause);
            return this;
        }

        public SqlQueryBuilder AddWhere(string sql, string parameterName, object value)
        {
            WhereClause clause = new WhereClause()
            {
                ParameterName = parameterName,
                Value = value,
                WhereStatement = sql
            };
            AddWhere(clause);
            return this;
        }

        public SqlQueryBuilder AddIfWhere(bool TrueFalseCondition, string sql)
        {
            // Lets callers chain optional filters without breaking the fluent chain; a false flag
            // appends nothing.
            if (TrueFalseCondition)
            {
                AddWhere(sql);
            }
            return this;
        }

        public SqlQueryBuilder AddIfWhere(bool TrueFalseCondition, string sql, string parameterName, object value)
        {
            if (TrueFalseCondition)
                AddWhere(sql, parameterName, value);
            return this;
        }

        public SqlQueryBuilder AddIfWhere(bool TrueFalseCondition, LogicOperator operation, string fieldName, Comparison comparation, object value, string parameterName = "", DataType type = DataType.String)
        {
            if (TrueFalseCondition)
                AddWhere(operation, fieldName, comparation, value, parameterName, type);
            return this;
        }

        /// <summary>
        /// Add Order by fieldName asc/desc
        /// </summary>
        /// <param name="sorting">The sorting.</param>
        /// <param name="fieldName">Name of the field.</param>
        public SqlQueryBuilder AddOrderBy(string fieldName, Sorting sorting = Sorting.Ascending)
        {
            // Ascending adds no keyword and uses the SQL default; since text is appended in order,
            // call this after all conditions and GROUP BY.
            builder.AppendLine(string.Format(" ORDER BY {0} {1}", fieldName, (sorting == Sorting.Descending) ? "DESC" : ""));

            return this;
        }


        /// <summary>
        /// Add Then Order by fieldName asc/desc
        /// </summary>
        /// <param name="sorting">The sorting.</param>
        /// <param name="fieldName">Name of the field.</param>
        public SqlQueryBuilder AddThenOrderBy(string fieldName, Sorting sorting = Sorting.Ascending)
        {
            // Valid only after AddOrderBy, because the text starts with a comma.
            builder.AppendLine(string.Format(", {0} {1}", fieldName, (sorting == Sorting.Descending) ? "DESC" : ""));
            return this;
        }

        /// <summary>
        /// Selects the fields.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public void SelectFields(string fieldName)
        {
        }

        internal string CreateComparisonClause(
                                        out DbParameter parameter,
                                        string fieldName,
                                        Comparison comparisonOperator,
                                        object value,
                                        string parameterName = "",
                                        DataType type = DataType.String)
        {
            string cause = "";
            parameter = null;
            // Without an explicit name the parameter comes from the field, so T.CODE gives @CODE.
            string paraName = string.IsNullOrEmpty(parameterName) ? GetParameterName(fieldName) : parameterName;
            // Adds underscores until the name is free: if @CODE is registered this yields @CODE_,
            // then @CODE__, so the same field can appear in several conditions.
            while (_parameters.Exists(p => p.ParameterName == GetParameterName(paraName)))
            {
                paraName = GetParameterName(paraName) + "_";
            }

            string valueStr = string.Empty;

            // An array value such as new[] {1, 2, 3} becomes "1,2,3" for the In, NotIn and InStr
            // cases.
            if (value != null && value.GetType().BaseType.FullName == typeof(Array).FullName)
            {
                valueStr = string.Join(",", ((Array)value).Cast<object>());
            }
            else
            {
                // A null or DBNull value becomes an empty string here, though the parameter built
                // below still receives the original value.
                valueStr = value == null ? string.Empty : (value != DBNull.Value ? value.ToString() : string.Empty);
            }

            // For the plain comparisons cause holds only the operator; the Like and In families
            // get the whole clause from SqlFunction.
            switch (comparisonOperator)
            {
                case Comparison.Equal:
                    cause = "=";
                    break;
                case Comparison.NotEqual:
                    cause = "<>";
                    break;
                case Comparison.Greater:
                    cause = ">";
                    break;
                case Comparison.GreaterEqual:
                    cause = ">=";
                    break;
                case Comparison.Less:
                    cause = "<";
                    break;
                case Comparison.LessEqual:
                    cause = "<=";
                    break;
                case Comparison.Like:
                    cause = SqlFunction.Like(fieldName, GetParameterName(paraName));
                    break;
                case Comparison.LikeB:
                    cause = SqlFunction.LikeB(fieldName, GetParameterName(paraName));
                    break;
                case Comparison.NotLike:
                    cause = SqlFunction.Like(fieldName, GetParameterName(paraName), true);
                    break;
                case Comparison.NotLikeB:
                    cause = SqlFunction.LikeB(fieldName, GetParameterName(paraName), true);
                    break;
                case Comparison.IsNull:
                    cause = string.Format("{0} IS NULL", fieldName);
                    break;
                case Comparison.IsNotNull:
                    cause = string.Format("{0} IS NOT NULL", fieldName);
                    break;
                case Comparison.In:
                    // Numeric lists go to INNumeric and all others go to INString, so pass
                    // DataType.Numeric for number columns.
                    if (type == DataType.Numeric)
                        cause = SqlFunction.INNumeric(fieldName, valueStr);
                    else
                        cause = SqlFunction.INString(fieldName, valueStr);
                    break;
                case Comparison.NotIn:
                    if (type == DataType.Numeric)
                        cause = SqlFunction.INNumeric(fieldName, valueStr, true);
                    else
                        cause = SqlFunction.INString(fieldName, valueStr, true);
                    break;
                case Comparison.InStr:
                    // Each comma-separated item becomes its own INSTR test, and the tests are
                    // joined by OR. The trailing 1<>1 is always false, so it closes the last OR
                    // without changing the result. For "a, b" the shape is ( test-for-a OR
                    // test-for-b OR 1<>1).
                    string[] arr = valueStr.Split(',');
                    StringBuilder sb = new StringBuilder();
                    sb.Append(" (");
                    foreach (string s in arr)
                    {
                        sb.Append(string.Format("{0} OR ", SqlFunction.INSTR(fieldName, s.Trim())));
                    }
                    sb.Append("1<>1) ");
                    cause = sb.ToString();
                    break;
            }

            string ret = string.Empty;
            // These clauses carry their values inline or use none, so parameter stays null.
            if (comparisonOperator == Comparison.In || comparisonOperator == Comparison.NotIn || comparisonOperator == Comparison.InStr
                || comparisonOperator == Comparison.IsNull || comparisonOperator == Comparison.IsNotNull)
            {
                ret = cause;
            }
            else
            {
                // The parameter holds the original value object rather than the string form built
                // above.
                parameter = DataAccessHelper.CreateParameter(GetParameterName(paraName), value);
                if (comparisonOperator == Comparison.Like || comparisonOperator == Comparison.NotLike
                    || comparisonOperator == Comparison.LikeB || comparisonOperator == Comparison.NotLikeB)
                {
                    ret = cause;
                }
                else
                {
                    // For example, Greater on T.AGE gives "T.AGE > @AGE".
                    ret = string.Format("{0} {1} {2}", fieldName, cause, GetParameterName(paraName));
                }
            }

            return ret;
        }

        private string GetParameterName(string fieldName)
        {
            // A plain or dotted name keeps only its last segment, so "T.CODE" becomes "@CODE".
            if (fieldName.IndexOf('@') == -1)
            {
                return string.Format("@{0}", fieldName.Split('.').LastOrDefault());
            }
            else if (fieldName.StartsWith("@"))
            {
                // The name is already a parameter name, as when the uniqueness loop passes @CODE_,
                // so it is returned as it is.
                return fieldName;
            }
            else
            {
                // An expression that contains a parameter, such as "UPPER(@name)", yields the
                // first matching token "@name"; if no letters, digits or underscores follow the @,
                // an exception is thrown.
                var regExp = new System.Text.RegularExpressions.Regex("(?<param>[@][a-z,0-9,_]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var match = regExp.Match(fieldName);
                if (match.Success)
                {
                    return match.Groups["param"].Value;
                }
                else
                {
                    throw new Exception(string.Format("Parameter [{0}] is not in format", fieldName));
                }
            }
        }

        public void AddGroupBy(string groupby)
        {
            // Appended in call order, so call it after the conditions and before AddOrderBy.
            builder.AppendLine(String.Format(" GROUP BY {0}", groupby));
        }
    }
}

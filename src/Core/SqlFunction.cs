/*
 * Builds SQL text fragments whose syntax depends on the configured server, reading
 * DbConfig.ServerType on every call so the same caller code yields MySQL or SQL Server syntax.
 * Each method returns a string to be spliced into a larger command, and most return an empty
 * string when the server type is neither of the two they check. Arguments are mostly inserted as
 * raw SQL expressions, so a column name, a parameter such as @id or a quoted literal passes
 * through unchanged. Only FindInSet, the INString overloads and INSTR quote and escape their
 * values, through EscapeLiteral.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace LANBENEX.Framework.Core
{
    public  class SqlFunction
    {
        /// <summary>
        /// Wraps an identifier in the server's quoting characters: order becomes `order` on MySQL
        /// and [order] on SQL Server. Any other server gets the name unquoted.
        /// </summary>
        public static string SpecialFieldName(string fieldName)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"`{fieldName}`";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"[{fieldName}]";
            }
            return fieldName;
        }
        public static string Like(string fieldName, string value, bool isNotLike = false)
        {
            return $"{(isNotLike ? " NOT " : "")}{fieldName} LIKE {CONCAT("'%'", value, "'%'")}";
        }

        /// <summary>
        /// Has the same shape as Like but uses LIKE BINARY, which MySQL compares as binary strings
        /// and so case-sensitively. The keyword is emitted whatever the server type.
        /// </summary>
        public static string LikeB(string fieldName, string value, bool isNotLike = false)
        {
            return $"{(isNotLike ? " NOT " : "")}{fieldName} LIKE BINARY {CONCAT("'%'", value, "'%'")}";
        }

        /// <summary>
        /// MySQL takes the pieces as CONCAT arguments and SQL Server joins them with +. For
        /// example, ("a", "'-'", "b") becomes CONCAT(a,'-',b) or a+'-'+b.
        /// </summary>
        public static string CONCAT(params string[] expression)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"CONCAT({string.Join(",", expression)})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return string.Join("+", expression);
            return string.Empty;
        }

        public static string CONCAT(string expression)
        {
            // Splits on every comma, so a comma inside a quoted literal or a nested function call
            // is also taken as a separator. The pieces are not trimmed.
            var parameters = expression.Split(',');
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"CONCAT({string.Join(",", parameters)})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return string.Join("+", parameters);
            return string.Empty;
        }
        /// <summary>
        /// Returns the current date and time as the database server evaluates it, not the client
        /// clock.
        /// </summary>
        public static string SystemDate()
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return "SYSDATE()";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return "SYSDATETIME()";
            return string.Empty;
        }
        /// <summary>
        /// Only SQL Server gets a clause here: OUTPUT inserted.ID makes the INSERT return the
        /// inserted row's column as a result row. MySQL gets an empty string.
        /// </summary>
        public static string GetInsertId(string fieldName = "ID")
        {
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"OUTPUT inserted.{fieldName}";
            return string.Empty;
        }
        /// <summary>
        /// Top and Limited each return text only for their own server: Top(5) belongs after SELECT
        /// on SQL Server and LIMIT 5 at the end on MySQL. A statement can therefore carry both
        /// calls and get one row limit on either server.
        /// </summary>
        public static string Top(int number)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"Top({number})";
            return string.Empty;
        }
        public static string Limited(int number)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"LIMIT {number}";
            return string.Empty;
        }
        /// <summary>
        /// Each value is trimmed and escaped, then joined into one comma-separated literal.
        /// FindInSet("id", 1, 2, 3) gives FIND_IN_SET(id,'1,2,3') &gt; 0 on MySQL.
        /// </summary>
        internal static string FindInSet(string fieldName, params object[] values)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"FIND_IN_SET({fieldName},'{string.Join(",", values.Select(p => EscapeLiteral(p.ToString().Trim())))}') > 0";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                // Both sides are wrapped in commas so that only whole items match. The list
                // becomes ',1,2,3,': a field value 2 yields ',2,', which is found, while 12 yields
                // ',12,', which is not. CONVERT to varchar lets a numeric column be concatenated.
                return $"CHARINDEX(','+CONVERT(varchar,{fieldName.Trim()})+',',',{string.Join(",", values.Select(p => EscapeLiteral(p.ToString().Trim())))},')> 0";
            }
            return string.Empty;
        }

        /// <summary>
        /// Values are joined unquoted and unescaped, so they must already be valid SQL. Because
        /// isNotIn comes before params, a caller has to pass it before any values: INNumeric("id",
        /// false, 1, 2) gives id IN (1,2), and true puts NOT before IN.
        /// </summary>
        internal static string INNumeric(string fieldName, bool isNotIn = false, params object[] args)
        {
            return string.Format("{0}{1} IN ({2})", fieldName, isNotIn ? " NOT " : "", string.Join(",", args));
        }
        internal static string INNumeric(string fieldName, string parameters, bool isNotIn = false)
        {
            // Trims each comma-separated item, so "1, 2 ,3" becomes 1,2,3 inside the parentheses.
            // Items are not quoted or escaped.
            var parameter = parameters.Split(',').Select(p => p.Trim()).ToArray();
            return string.Format("{0}{1} IN ({2})", fieldName, isNotIn ? " NOT " : "", string.Join(",", parameter));
        }
        internal static string INString(string fieldName, bool isNotIn = false, params object[] args)
        {
            // Each value is escaped and the list is joined with ',' inside one pair of quotes, so
            // ("a", "O'Neil") gives IN ('a','O''Neil'). A null value becomes the empty literal ''.
            return string.Format("{0} {1} IN ('{2}')", fieldName, isNotIn ? " NOT " : "", string.Join("','", args.Select(a => EscapeLiteral(a?.ToString()))));
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted literal: O'Neil becomes
        /// O''Neil. On MySQL, backslashes are doubled as well, since MySQL string literals treat a
        /// backslash as an escape character by default. Null comes back as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            if (value == null)
                return null;
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                value = value.Replace("\\", "\\\\");
            return value.Replace("'", "''");
        }

        internal static string INString(string fieldName, string parameters, bool isNotIn = false)
        {
            // Gives the same output as the params overload, but reads the values from one
            // comma-separated string and trims each before escaping: "a, b" gives IN ('a','b').
            var parameter = parameters.Split(',').Select(p => EscapeLiteral(p.Trim())).ToArray();
            return string.Format("{0} {1} IN ('{2}')", fieldName, isNotIn ? " NOT " : "", string.Join("','", parameter));
        }
        /// <summary>
        /// Both servers get identical text, so the checks only make other server types return an
        /// empty string.
        /// </summary>
        public static string CAST(string fieldName, string dataType)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"CAST({fieldName} AS {dataType})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"CAST({fieldName} AS {dataType})";
            return string.Empty;
        }
        /// <summary>
        /// MySQL IFNULL and SQL Server ISNULL both return the second argument when the first is
        /// NULL.
        /// </summary>
        public static string IFNULL(string value, string nullValue)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"IFNULL({value},{nullValue})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"ISNULL({value},{nullValue})";
            return string.Empty;
        }
        /// <summary>
        /// The servers take the arguments in opposite order: CONVERT("price", "CHAR") gives
        /// CONVERT(price,CHAR) on MySQL and CONVERT(CHAR,price) on SQL Server. dataType must name a
        /// type that the current server accepts.
        /// </summary>
        public static string CONVERT(string value, string dataType)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"CONVERT({value},{dataType})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"CONVERT({dataType},{value})";
            return string.Empty;
        }
        /// <summary>
        /// MySQL spells the three-argument conditional IF and SQL Server spells it IIF. All three
        /// arguments are SQL expressions.
        /// </summary>
        public static string IIF(string expression, string trueExpression, string falseExpression)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"IF({expression},{trueExpression},{falseExpression})";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"IIF({expression},{trueExpression},{falseExpression})";
            }
            return string.Empty;
        }

        /// <summary>
        /// On SQL Server the numbering is ordered by a constant, so rows get consecutive numbers in
        /// no guaranteed order. MySQL gets an empty string, the same as an unknown server.
        /// </summary>
        public static string ROW_NUMBER()
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return "";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return "ROW_NUMBER() OVER (ORDER BY (SELECT NULL))";
            }
            return string.Empty;
        }
        /// <summary>
        /// Both forms count days as endDate minus startDate. MySQL's DATEDIFF takes the end first,
        /// while SQL Server's takes a day unit and then the start, so a start two days before the
        /// end gives 2 on either server.
        /// </summary>
        public static string DATEDIFF(string startDate, string endDate)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"DATEDIFF({endDate}, {startDate})";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"DATEDIFF(day,{startDate}, {endDate})";
            }
            return string.Empty;
        }

        /// <summary>
        /// type goes unchanged to both servers, so it must be a unit name both accept, such as
        /// MINUTE or HOUR. The result is endDate minus startDate in that unit.
        /// </summary>
        public static string TIMESTAMPDIFF(string type, string startDate, string endDate)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"TIMESTAMPDIFF({type},{startDate}, {endDate})";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"DATEDIFF({type},{startDate}, {endDate})";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the hour of day, 0 to 23, from a date-time expression.
        /// </summary>
        public static string HOUR(string date)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"HOUR({date})";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"DATEPART(hour,{date})";
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops the time part so that a date-time value compares as a plain date.
        /// </summary>
        public static string TRUNDATE(string dateValue)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"DATE({dateValue})";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"CAST({dateValue} As Date)";
            }
            return string.Empty;
        }

        public static string ExecProcedure(string command)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"CALL {command}";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                command = command.Trim().TrimEnd(';');
                var regex = new Regex(@"(?<Name>[a-z,0-9_.]+)(?:\s*[(]\s*)(?<param>[^)]*)\s*[)]",
                           RegexOptions.IgnoreCase);
                var m = regex.Match(command);
                if (m.Success)
                {
                    // Only the first name(...) match is used, and any text after its closing
                    // parenthesis is dropped.
                    return $"EXEC {m.Groups["Name"].Value} {m.Groups["param"].Value}";
                }
                else
                {
                    // Text without parentheses does not match and is sent as EXEC followed by the
                    // trimmed command.
                    return $"EXEC {command}";
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Combines a separate INSERT and UPDATE into one upsert statement. updateCommandText is
        /// expected in the form UPDATE table SET ... WHERE ....
        /// </summary>
        public static string InsertOrUpdate(string insertCommandText, string updateCommandText)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                // The regex strips the UPDATE table SET prefix, any WHERE to the end of its line,
                // and any AND column = value conditions on later lines, leaving only the
                // assignments. INSERT INTO t(a,b) VALUES(@a,@b) with UPDATE t SET b=@b WHERE a=@a
                // becomes INSERT INTO t(a,b) VALUES(@a,@b) ON DUPLICATE KEY UPDATE b=@b.
                var regex = new Regex(@"((?:UPDATE)\s+(?:[a-z,0-9_]+)\s+(?:SET))|((WHERE).+$)|((AND)\s+(?:[a-z,0-9_]+)\s*=\s*(?:[@,a-z,0-9_]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                updateCommandText = regex.Replace(updateCommandText, string.Empty);
                return $@" {insertCommandText.Trim().TrimEnd(';')}
                             ON DUPLICATE KEY UPDATE
                            {updateCommandText.Trim().TrimEnd(';')}";
            }
            else if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                // Runs the update first inside a transaction. @@ROWCOUNT holds the number of rows
                // it changed, and the IF governs only the next statement, the insert, so the
                // insert runs only when no row matched.
                return $@"BEGIN TRAN
                             {updateCommandText.Trim().TrimEnd(';')};
                            IF @@ROWCOUNT <=0
                            {insertCommandText.Trim().TrimEnd(';')};
                          COMMIT TRAN;";
            }
            return string.Empty;
        }
        /// <summary>
        /// format is spliced in as given, so it must carry its own quotes, such as 'dd/MM/yyyy'. On
        /// MySQL, .NET-style tokens are turned into DATE_FORMAT specifiers, while SQL Server FORMAT
        /// takes the .NET pattern directly.
        /// </summary>
        public static string DATE_FORMAT(string date, string format)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                var formatResult = format;
                // Each test looks at the original format while replacing in formatResult, and the
                // two-letter token wins over its one-letter form. For example, 'M/d h:mm' becomes
                // '%c/%e %l:%i': M to %c, d to %e, h to %l and mm to %i.
                if (format.Contains("yyyy"))
                {
                    formatResult = formatResult.Replace("yyyy", "%Y");
                }
                else if (format.Contains("yy"))
                {
                    formatResult = formatResult.Replace("yy", "%y");
                }

                if (format.Contains("MM"))
                {
                    formatResult = formatResult.Replace("MM", "%m");
                }
                else if (format.Contains("M"))
                {
                    formatResult = formatResult.Replace("M", "%c");
                }

                if (format.Contains("dd"))
                {
                    formatResult = formatResult.Replace("dd", "%d");
                }
                else if (format.Contains("d"))
                {
                    formatResult = formatResult.Replace("d", "%e");
                }

                if (format.Contains("HH"))
                {
                    formatResult = formatResult.Replace("HH", "%H");
                }
                else if (format.Contains("H"))
                {
                    formatResult = formatResult.Replace("H", "%k");
                }

                if (format.Contains("hh"))
                {
                    formatResult = formatResult.Replace("hh", "%h");
                }
                else if (format.Contains("h"))
                {
                    formatResult = formatResult.Replace("h", "%l");
                }

                if (format.Contains("mm"))
                {
                    formatResult = formatResult.Replace("mm", "%i");
                }

                if (format.Contains("ss"))
                {
                    formatResult = formatResult.Replace("ss", "%s");
                }

                // fff maps to %f, which MySQL prints as six digits of microseconds.
                if (format.Contains("fff"))
                {
                    formatResult = formatResult.Replace("fff", "%f");
                }


                return $"DATE_FORMAT({date},{formatResult})";

            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"FORMAT({date},{format})";
            return string.Empty;
        }

        /// <summary>
        /// SQL Server has no built-in SUBSTRING_INDEX, so that branch calls a function of that name
        /// in the dbo schema, which must exist in the database.
        /// </summary>
        public static string SUBSTRING_INDEX(string source, string delim, int iIndex)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
                return $"SUBSTRING_INDEX({source},{delim},{iIndex})";
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
                return $"dbo.SUBSTRING_INDEX({source},{delim},{iIndex})";
            return string.Empty;
        }
        /// <summary>
        /// Unlike Like, the search text is a literal that is escaped and quoted. INSTR("name",
        /// "a'b") gives INSTR(name,'a''b')&gt;0 on MySQL and CHARINDEX('a''b',name,0)&gt;0 on SQL
        /// Server, and both are true when the text occurs anywhere in the field.
        /// </summary>
        public static string INSTR(string fieldName, string expression)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MYSQL)
            {
                return $"INSTR({fieldName},'{EscapeLiteral(expression)}')>0";
            }
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                return $"CHARINDEX('{EscapeLiteral(expression)}',{fieldName},0)>0";
            }
            return string.Empty;
        }
    }
}

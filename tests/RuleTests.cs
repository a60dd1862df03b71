/*
 * xUnit tests that check the SQL-building rules. They cover how DataAccessHelper turns database
 * exceptions into numeric codes, how SqlFunction renders SQL fragments for the MySql and MSSQL
 * server types, and how SqlQueryBuilder writes WHERE conditions and parameters from filters.
 * DbConfig.ServerType is static state shared by every test, so it is set back to MySql both before
 * and after each test. The Where and Filter helpers keep single-condition assertions short.
 */
using System;
using System.Data;
using System.Linq;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that the jobs rest on: error codes, SqlFunction's two dialects, SqlQueryBuilder's comparisons
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, so every test starts with the MySql dialect
        /// that the MySql-form assertions expect.
        /// </summary>
        public RuleTests()
        {
            DbConfig.ServerType = DbConfig.DbType.MySql;
        }

        /// <summary>
        /// Resets the dialect after each test, so the MSSQL switch in SqlFunction_MsSqlForms does
        /// not carry over into later tests.
        /// </summary>
        public void Dispose()
        {
            DbConfig.ServerType = DbConfig.DbType.MySql;
        }

        /// <summary>
        /// Builds a new builder each time and returns only the trimmed text. The parameters are
        /// discarded, so use this helper only where the SQL text alone is being checked.
        /// </summary>
        static string Where(params FilterCondition[] filters)
        {
            return new SqlQueryBuilder().AddWhere(filters).SqlCommandText.Trim();
        }

        /// <summary>
        /// The value defaults to null for comparisons such as IsNull and IsNotNull, which write no
        /// value.
        /// </summary>
        static FilterCondition Filter(string fieldName, Comparison comparison, object value = null)
        {
            return new FilterCondition { FieldName = fieldName, Comparison = comparison, Value = value };
        }

        [Fact]
        public void ProcessDbException_MapsTheMySqlErrorNumber()
        {
            // The code comes from the inner MySqlException's number. 1062, MySQL's duplicate-key
            // error, gives 2. Any other number, or no inner exception at all, gives 10.
            Assert.Equal(2, DataAccessHelper.ProcessDbException(new Exception("outer", new Devart.Data.MySql.MySqlException("duplicate", 1062))));
            Assert.Equal(10, DataAccessHelper.ProcessDbException(new Exception("outer", new Devart.Data.MySql.MySqlException("other", 9999))));
            Assert.Equal(10, DataAccessHelper.ProcessDbException(new Exception("no inner exception")));
        }

        [Fact]
        public void ParametersAddedWithADirection_KeepIt()
        {
            Assert.Equal(ParameterDirection.Output, new Devart.Data.MySql.MySqlCommand().Parameters.Add("@Id", null, ParameterDirection.Output).Direction);
        }

        [Fact]
        public void SqlFunction_MySqlForms()
        {
            Assert.Equal("`Name`", SqlFunction.SpecialFieldName("Name"));
            Assert.Equal("CONCAT(a,b)", SqlFunction.CONCAT("a,b"));
            Assert.Equal("IFNULL(Qty,0)", SqlFunction.IFNULL("Qty", "0"));
            Assert.Equal("CONVERT(Qty,CHAR)", SqlFunction.CONVERT("Qty", "CHAR"));
            // The arguments are given as (from, to) but come out swapped, because MySQL's DATEDIFF
            // takes the later date first.
            Assert.Equal("DATEDIFF(@To, @From)", SqlFunction.DATEDIFF("@From", "@To"));
            Assert.Equal("TIMESTAMPDIFF(DAY,@From, @To)", SqlFunction.TIMESTAMPDIFF("DAY", "@From", "@To"));
            // The .NET-style pattern is translated into MySQL specifiers: dd→%d, MM→%m, yyyy→%Y,
            // HH→%H, mm→%i, ss→%s.
            Assert.Equal("DATE_FORMAT(d,'%d/%m/%Y %H:%i:%s')", SqlFunction.DATE_FORMAT("d", "'dd/MM/yyyy HH:mm:ss'"));
            Assert.Equal("LIMIT 5", SqlFunction.Limited(5));
            // Only one of Limited and Top yields text in each dialect. Under MSSQL the roles are
            // reversed.
            Assert.Equal("", SqlFunction.Top(5));
            Assert.Equal("CALL sp(@a, @b)", SqlFunction.ExecProcedure("sp(@a, @b)"));
            // The INSERT loses its semicolon and gains ON DUPLICATE KEY UPDATE with the SET list
            // of the UPDATE; the UPDATE's WHERE is dropped. Splitting and rejoining on whitespace
            // means the exact spacing is not checked.
            Assert.Equal("INSERT INTO t (a) VALUES (@a) ON DUPLICATE KEY UPDATE a = @a",
                string.Join(" ", SqlFunction.InsertOrUpdate("INSERT INTO t (a) VALUES (@a);", "UPDATE t SET a = @a WHERE id = @id")
                    .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
            // The quote is doubled, and the backslash is doubled for MySQL: the C# literal holds
            // two backslashes in the SQL. Under MSSQL the backslash stays single.
            Assert.Equal("INSTR(Name,'O''Neil\\\\')>0", SqlFunction.INSTR("Name", "O'Neil\\"));
        }

        [Fact]
        public void SqlFunction_MsSqlForms()
        {
            DbConfig.ServerType = DbConfig.DbType.MSSQL;
            Assert.Equal("[Name]", SqlFunction.SpecialFieldName("Name"));
            Assert.Equal("a+b", SqlFunction.CONCAT("a", "b"));
            Assert.Equal("ISNULL(Qty,0)", SqlFunction.IFNULL("Qty", "0"));
            // The argument order is reversed compared with the MySQL form.
            Assert.Equal("CONVERT(CHAR,Qty)", SqlFunction.CONVERT("Qty", "CHAR"));
            Assert.Equal("DATEDIFF(day,@From, @To)", SqlFunction.DATEDIFF("@From", "@To"));
            Assert.Equal("DATEDIFF(DAY,@From, @To)", SqlFunction.TIMESTAMPDIFF("DAY", "@From", "@To"));
            Assert.Equal("FORMAT(d,'dd/MM/yyyy')", SqlFunction.DATE_FORMAT("d", "'dd/MM/yyyy'"));
            Assert.Equal("Top(5)", SqlFunction.Top(5));
            Assert.Equal("", SqlFunction.Limited(5));
            // The parentheses are stripped. An empty argument list leaves trailing space, which is
            // why the next assertion trims.
            Assert.Equal("EXEC sp @a, @b", SqlFunction.ExecProcedure("sp(@a, @b)"));
            Assert.Equal("EXEC sp", SqlFunction.ExecProcedure("sp()").Trim());
            Assert.Equal("OUTPUT inserted.ID", SqlFunction.GetInsertId());
            Assert.StartsWith("BEGIN TRAN", SqlFunction.InsertOrUpdate("INSERT INTO t (a) VALUES (@a)", "UPDATE t SET a = @a"));
            Assert.Equal("CHARINDEX('O''Neil\\',Name,0)>0", SqlFunction.INSTR("Name", "O'Neil\\"));
        }

        [Fact]
        public void Comparisons_WithAParameter_UseTheAtName()
        {
            // The parameter name is the field name without its table prefix, so t.Code becomes
            // @Code. Carriage returns are removed so the check does not depend on line endings.
            var builder = new SqlQueryBuilder().AddWhere(Filter("t.Code", Comparison.Equal, "A01"), Filter("Name", Comparison.Like, "lue"));
            Assert.Equal("AND t.Code = @Code\n AND Name LIKE CONCAT('%',@Name,'%')", builder.SqlCommandText.Trim().Replace("\r", ""));
            Assert.Equal(new[] { "@Code", "@Name" }, builder.Parameters.Select(p => p.ParameterName));
            Assert.Equal(new object[] { "A01", "lue" }, builder.Parameters.Select(p => p.Value));
            // The negated forms insert " NOT ", which leaves a double space after AND.
            Assert.Equal("AND  NOT Name LIKE CONCAT('%',@Name,'%')", Where(Filter("Name", Comparison.NotLike, "x")));
            Assert.Equal("AND Name LIKE BINARY CONCAT('%',@Name,'%')", Where(Filter("Name", Comparison.LikeB, "x")));
            Assert.Equal("AND  NOT Name LIKE BINARY CONCAT('%',@Name,'%')", Where(Filter("Name", Comparison.NotLikeB, "x")));
            // An explicit parameter name, MinQty, replaces the field-derived one.
            Assert.Equal("OR Qty >= @MinQty", new SqlQueryBuilder().AddWhere(LogicOperator.Or, "Qty", Comparison.GreaterEqual, 1, "MinQty").SqlCommandText.Trim());
        }

        [Fact]
        public void Comparisons_WithoutAParameter_WriteTheirValues()
        {
            var builder = new SqlQueryBuilder().AddWhere(Filter("Qty", Comparison.IsNull), Filter("Name", Comparison.IsNotNull));
            Assert.Equal("AND Qty IS NULL\n AND Name IS NOT NULL", builder.SqlCommandText.Trim().Replace("\r", ""));
            Assert.Empty(builder.Parameters);
            // A string value is split on commas, trimmed, quoted and quote-escaped, and no
            // parameters are added.
            Assert.Equal("AND Code  IN ('A01','O''B')", Where(Filter("Code", Comparison.In, "A01, O'B")));
            Assert.Equal("AND Code  NOT  IN ('A01','B02')", Where(Filter("Code", Comparison.NotIn, new[] { "A01", "B02" })));
            // With DataType.Numeric the values are written unquoted.
            Assert.Equal("AND Id NOT  IN (1,2)", new SqlQueryBuilder().AddWhere(LogicOperator.And, "Id", Comparison.NotIn, "1, 2", type: DataType.Numeric).SqlCommandText.Trim());
            Assert.Equal("AND Id IN (3,4)", new SqlQueryBuilder().AddWhere(LogicOperator.And, "Id", Comparison.In, new[] { 3, 4 }, type: DataType.Numeric).SqlCommandText.Trim());
            // Each item becomes an INSTR test joined by OR. The trailing 1<>1 is always false, so
            // it does not change the result.
            Assert.Equal("AND  (INSTR(Name,'a')>0 OR INSTR(Name,'b')>0 OR 1<>1)", Where(Filter("Name", Comparison.InStr, "a, b")));
        }

        [Fact]
        public void Builder_WritesGroupsOrderAndGroupBy()
        {
            // The group opens as "OR (1=1", so the AND inside attaches to it. AddIfWhere with
            // false adds nothing; with true it adds the text and the @Name parameter.
            var builder = new SqlQueryBuilder().AddQuery("SELECT Code FROM items WHERE 1=0")
                .BeginCondtionGroup(LogicOperator.Or).AddWhere("AND Qty > 1").EndCondtionGroup()
                .AddIfWhere(false, "AND never")
                .AddIfWhere(true, "AND Name = @Name", "@Name", "Apple");
            builder.AddGroupBy("Code");
            builder.AddOrderBy("Code", Sorting.Descending).AddThenOrderBy("Name");
            var words = builder.SqlCommandText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("SELECT Code FROM items WHERE 1=0 OR (1=1 AND Qty > 1 ) AND Name = @Name GROUP BY Code ORDER BY Code DESC , Name", string.Join(" ", words));
            Assert.Equal("Apple", builder.Parameters.Single(p => p.ParameterName == "@Name").Value);
        }
    }
}

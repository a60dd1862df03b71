/*
 * Runs every job once against the live database and prints each return code and result row. It
 * points DbConfig at the server, empties both tables and drives ItemBl through insert, update,
 * exist, search, LoadCbb and delete. Then it calls DataAccessHelper's run methods and a
 * transaction directly, prints a grouped SqlQueryBuilder query, and prints SqlFunction text for
 * each server type. The steps build on each other: the rows left by the BL part, plus C03 added
 * directly, feed the later parts. DbConfig.ServerType is a shared static that the last loop
 * changes and then sets back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Interfaces;

namespace Example
{
    /// <summary>
    /// The library's example: the calling program's part, then every job, printing what comes back
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // LoggerManager writes through Trace.WriteLine, so this listener is what makes its log
            // lines appear on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            ExampleDb.Setup();
            ExampleDb.Execute("DELETE FROM order_lines");
            // Both tables are emptied on every run so the fixed codes below give the same return
            // codes each time; otherwise the first A01 insert would itself hit the unique Code.
            ExampleDb.Execute("DELETE FROM items");

            Console.WriteLine("== BL (BaseBl<ItemDao, Item>)");
            var bl = new ItemBl();
            var apple = new Item { Code = "A01", Name = "Apple", Qty = 10 };
            Code("InsertData A01 Apple", bl.InsertData(apple));
            Code("InsertData B02 Blueberry (no Qty)", bl.InsertData(new Item { Code = "B02", Name = "Blueberry" }));
            // The same A01 again: Code is UNIQUE in items, so this insert is expected to be
            // refused.
            Code("InsertData A01 again, 5 = duplicate key", bl.InsertData(apple));
            Code("UpdateData A01 Qty 12", bl.UpdateData(new Item { Code = "A01", Name = "Apple", Qty = 12 }));
            // Z99 was never inserted, so the UPDATE matches no row.
            Code("UpdateData Z99, 8 = data not found", bl.UpdateData(new Item { Code = "Z99", Name = "Nothing" }));
            bool existed;
            Code("ExistData A01", bl.ExistData(new List<IDto> { new Item { Code = "A01" } }, out existed));
            Console.WriteLine($"   existed: {existed}");
            DataTable table;
            // Of Apple and Blueberry, only Blueberry contains lue, so one row is expected.
            Code("SearchData Name like 'lue'", bl.SearchData(new Item { Name = "lue" }, out table));
            Print(table);
            // An empty Item has a null Name, which OnSelectData turns into false for its name
            // condition, so this lists the rows ordered by Code.
            Code("SearchData with no filter", bl.SearchData(new Item(), out table));
            Print(table);
            Code("LoadCbb Code = A01", bl.LoadCbb(out table, new FilterCondition { FieldName = "Code", Comparison = Comparison.Equal, Value = "A01" }));
            Print(table);
            Code("LoadCbb Name like 'lue'", bl.LoadCbb(out table, new FilterCondition { FieldName = "Name", Comparison = Comparison.Like, Value = "lue" }));
            Print(table);
            // This order line references A01, so the in-use count for A01 is 1 when the next
            // delete runs.
            ExampleDb.Execute("INSERT INTO order_lines (ItemCode, Qty) VALUES (@ItemCode, @Qty)", "@ItemCode", "A01", "@Qty", 3);
            Code("DeleteData A01 (in order_lines), 13 = document cannot delete", bl.DeleteData(new List<IDto> { new Item { Code = "A01" } }));
            Code("DeleteData B02", bl.DeleteData(new List<IDto> { new Item { Code = "B02" } }));
            // Added outside the BL with no Qty. If the steps above succeeded, the items left are
            // A01 (Qty 12) and C03 (Qty null).
            ExampleDb.Execute("INSERT INTO items (Code, Name) VALUES (@Code, @Name)", "@Code", "C03", "@Name", "Cherry");

            Console.WriteLine("== DataAccessHelper");
            DataSet dataSet;
            Code("ExecuteDataSet", DataAccessHelper.ExecuteDataSet(Query("SELECT Code, Name, Qty FROM items ORDER BY Code"), out dataSet));
            Print(dataSet.Tables[0]);
            List<Item> items;
            Code("ExecuteQuery<Item>", DataAccessHelper.ExecuteQuery(Query("SELECT Id, Code, Name, Qty FROM items ORDER BY Code"), out items));
            foreach (var item in items)
            {
                Console.WriteLine($"   Item Id={item.Id} Code={item.Code} Name={item.Name} Qty={item.Qty?.ToString() ?? "null"}");
            }
            int count;
            Code("ExecuteScalar COUNT(*) FROM items", DataAccessHelper.ExecuteScalar(Query("SELECT COUNT(*) FROM items"), out count));
            Console.WriteLine($"   count: {count}");
            using (IDataReader reader = DataAccessHelper.ExecuteDataReader(Query("SELECT Code, Name FROM items ORDER BY Code")))
            {
                Console.WriteLine("ExecuteDataReader");
                while (reader.Read())
                {
                    Console.WriteLine($"   {reader["Code"]} {reader["Name"]}");
                }
            }
            // ExampleDb.Execute hands back its builder, which is how LastInsertedId can be read
            // after the run.
            var insert = ExampleDb.Execute("INSERT INTO order_lines (ItemCode, Qty) VALUES (@ItemCode, @Qty)", "@ItemCode", "C03", "@Qty", 1);
            Console.WriteLine($"ExecuteNoneQuery INSERT order_lines: LastInsertedId {insert.LastInsertedId}");

            // The same D04 insert is rolled back, then committed, so the counts should read 0 and
            // then 1. The committed pass avoids the unique Code only if the rollback really
            // removed the first row.
            foreach (bool commit in new[] { false, true })
            {
                using (var context = new LanbenexFWDataContext())
                {
                    context.BeginTransaction(IsolationLevel.ReadCommitted);
                    var query = Query("INSERT INTO items (Code, Name) VALUES (@Code, @Name)");
                    query.Parameters.Add("@Code", "D04");
                    query.Parameters.Add("@Name", "Date");
                    DataAccessHelper.ExecuteNoneQuery(query, context);
                    if (commit) context.CommitTransaction();
                    else context.RollbackTransaction();
                }
                // Counted after the context's using block has ended, so the transaction is
                // finished either way; this return code is not printed.
                DataAccessHelper.CountDataInTable("items", out count, new FilterCondition { FieldName = "Code", Comparison = Comparison.Equal, Value = "D04" });
                Console.WriteLine($"LanbenexFWDataContext transaction {(commit ? "committed" : "rolled back")}: rows D04 = {count}");
            }
            // With A01 (Qty 12), C03 and D04 left, the two rows without a Qty make the expected
            // count 2.
            Code("CountDataInTable items Qty IS NULL", DataAccessHelper.CountDataInTable("items", out count, new FilterCondition { FieldName = "Qty", Comparison = Comparison.IsNull }));
            Console.WriteLine($"   count: {count}");

            Console.WriteLine("== SqlQueryBuilder");
            var builder = new SqlQueryBuilder();
            // WHERE 1=0 lets each group below be joined with Or, so each group on its own picks
            // rows.
            builder.AddQuery("SELECT Code, COUNT(*) AS N FROM items WHERE 1=0");
            builder.BeginCondtionGroup(LogicOperator.Or)
                .AddWhere(LogicOperator.And, "Code", Comparison.In, "A01,C03")
                .AddWhere(LogicOperator.And, "Code", Comparison.NotIn, new[] { "C03" })
                .EndCondtionGroup();
            builder.BeginCondtionGroup(LogicOperator.Or)
                .AddWhere(LogicOperator.And, "Name", Comparison.InStr, "ate, xyz")
                .EndCondtionGroup();
            // Gives one row per Code with its row count as N, sorted by Code descending and then
            // by N.
            builder.AddGroupBy("Code");
            builder.AddOrderBy("Code", Sorting.Descending).AddThenOrderBy("N");
            Console.WriteLine(builder.SqlCommandText.TrimEnd());
            Code("ExecuteDataTable of it", DataAccessHelper.ExecuteDataTable(builder, out table));
            Print(table);

            Console.WriteLine("== SqlFunction");
            foreach (var type in new[] { DbConfig.DbType.MySql, DbConfig.DbType.MSSQL })
            {
                // ServerType is a shared static, set before the SqlFunction calls so each pass
                // prints that server's text.
                DbConfig.ServerType = type;
                Console.WriteLine($"{type}: {SqlFunction.SpecialFieldName("Name")} | {SqlFunction.CONCAT("Code", "'-'", "Name")} | {SqlFunction.IFNULL("Qty", "0")} | "
                    + $"{SqlFunction.IIF("Qty > 5", "'many'", "'few'")} | {SqlFunction.DATEDIFF("@From", "@To")} | {SqlFunction.TIMESTAMPDIFF("DAY", "@From", "@To")} | "
                    + $"{SqlFunction.DATE_FORMAT("Created", "'dd/MM/yyyy'")} | {SqlFunction.ExecProcedure("sp_items(@Code)")}");
            }
            // Set back to MySql, the type that Setup's connection settings are for.
            DbConfig.ServerType = DbConfig.DbType.MySql;
        }

        static SqlQueryBuilder Query(string sql)
        {
            return new SqlQueryBuilder().AddQuery(sql);
        }

        static void Code(string job, int code)
        {
            Console.WriteLine($"{job}: return code {code}");
        }

        static void Print(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                // DBNull cells are printed as null, so a missing Qty is visible.
                Console.WriteLine("   " + string.Join(" | ", row.ItemArray.Select(v => v == DBNull.Value ? "null" : v)));
            }
        }
    }
}

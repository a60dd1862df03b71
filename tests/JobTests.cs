/*
 * xUnit tests that run every job against the live MariaDB through the example's Item, ItemDao and
 * ItemBl, and call DataAccessHelper directly. xUnit builds the class once per test, so the
 * constructor runs before each test. It sets up DbConfig and the tables and deletes every row
 * whose code starts with T-, leaving other rows in place. Each test uses its own T- codes, and the
 * assembly attribute turns off parallel runs because all tests share one database and the static
 * DbConfig. The helpers make a setup insert that must succeed, read one value looked up by Code,
 * and list a table's Code column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Example;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each job against the MariaDB of .ci/mariadb, through the example's entity, DAO and BL; every test owns the codes "T-..."
    /// </summary>
    public class JobTests
    {
        readonly ItemBl bl = new ItemBl();

        public JobTests()
        {
            ExampleDb.Setup();
            ExampleDb.Execute("DELETE FROM order_lines WHERE ItemCode LIKE 'T-%'");
            ExampleDb.Execute("DELETE FROM items WHERE Code LIKE 'T-%'");
        }

        void Insert(string code, string name, int? qty = null)
        {
            // Asserting 0 stops a test at its setup insert, instead of letting a failed insert
            // show up later as a wrong count.
            Assert.Equal(0, bl.InsertData(new Item { Code = code, Name = name, Qty = qty }));
        }

        static T Scalar<T>(string sql, string code)
        {
            // The sql must end in a WHERE clause, as with WHERE 1=1 in the callers, because the
            // Code condition is appended after it with And.
            var query = new SqlQueryBuilder().AddQuery(sql).AddWhere(LogicOperator.And, "Code", Comparison.Equal, code);
            T value;
            Assert.Equal(0, DataAccessHelper.ExecuteScalar(query, out value));
            return value;
        }

        static string[] Codes(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r["Code"]).ToArray();
        }

        [Fact]
        public void InsertData_ThenSearchData_FindsTheRow()
        {
            Insert("T-I1", "Tangerine", 4);
            DataTable table;
            // angerin is a substring of Tangerine; the single expected row also assumes no other
            // row's Name contains it.
            Assert.Equal(0, bl.SearchData(new Item { Name = "angerin" }, out table));
            Assert.Equal(new[] { "T-I1" }, Codes(table));
            // Qty is an INT column, so the cell holds a boxed Int32 that equals 4.
            Assert.Equal(4, table.Rows[0]["Qty"]);
        }

        [Fact]
        public void UpdateData_ChangesTheRow()
        {
            Insert("T-U1", "Ugli", 1);
            Assert.Equal(0, bl.UpdateData(new Item { Code = "T-U1", Name = "Ugli fruit", Qty = 7 }));
            Assert.Equal("Ugli fruit", Scalar<string>("SELECT Name FROM items WHERE 1=1", "T-U1"));
            Assert.Equal(7, Scalar<int>("SELECT Qty FROM items WHERE 1=1", "T-U1"));
        }

        [Fact]
        public void ExistData_TellsWhetherTheCodeIsThere()
        {
            Insert("T-E1", "Elderberry");
            bool existed;
            Assert.Equal(0, bl.ExistData(new List<IDto> { new Item { Code = "T-E1" } }, out existed));
            Assert.True(existed);
            // T-E2 was never inserted: a missing code still gives return code 0, with existed
            // false.
            Assert.Equal(0, bl.ExistData(new List<IDto> { new Item { Code = "T-E2" } }, out existed));
            Assert.False(existed);
        }

        [Fact]
        public void LoadCbb_ReturnsOnlyTheRowsThatMatchTheFilters()
        {
            Insert("T-L1", "Tlemon");
            Insert("T-L2", "Tlime");
            DataTable table;
            Assert.Equal(0, bl.LoadCbb(out table, new FilterCondition { FieldName = "Name", Comparison = Comparison.Like, Value = "lemo" }));
            Assert.Equal(new[] { "T-L1" }, Codes(table));
            Assert.Equal(0, bl.LoadCbb(out table, new FilterCondition { FieldName = "Code", Comparison = Comparison.Equal, Value = "T-L2" }));
            Assert.Equal(new[] { "T-L2" }, Codes(table));
            // Both filters apply together: T-L1 <= Code <= T-L2 by string order, so rows such as
            // A01 fall outside.
            Assert.Equal(0, bl.LoadCbb(out table, new FilterCondition { FieldName = "Code", Comparison = Comparison.GreaterEqual, Value = "T-L1" },
                new FilterCondition { FieldName = "Code", Comparison = Comparison.LessEqual, Value = "T-L2" }));
            Assert.Equal(new[] { "T-L1", "T-L2" }, Codes(table));
        }

        [Fact]
        public void DeleteData_RefusesAnItemInUse_AndDeletesAFreeOne()
        {
            Insert("T-D1", "Durian");
            Insert("T-D2", "Damson");
            ExampleDb.Execute("INSERT INTO order_lines (ItemCode, Qty) VALUES (@ItemCode, 1)", "@ItemCode", "T-D1");
            Assert.Equal((int)ReturnCodeEnum.DocumentCannotDelete, bl.DeleteData(new List<IDto> { new Item { Code = "T-D1" }, new Item { Code = "T-D2" } }));
            // The delete of both codes was refused because T-D1 is in use, yet T-D2 is still
            // there: the whole list is refused, not just the code in use.
            Assert.Equal(1L, Scalar<long>("SELECT COUNT(*) FROM items WHERE 1=1", "T-D2"));
            Assert.Equal(0, bl.DeleteData(new List<IDto> { new Item { Code = "T-D2" } }));
            Assert.Equal(0L, Scalar<long>("SELECT COUNT(*) FROM items WHERE 1=1", "T-D2"));
        }

        [Fact]
        public void InsertAndUpdate_AnswerDuplicateAndNotFound()
        {
            Insert("T-K1", "Kiwi");
            Assert.Equal(5, bl.InsertData(new Item { Code = "T-K1", Name = "Kiwi again" }));
            Assert.Equal("Kiwi", Scalar<string>("SELECT Name FROM items WHERE 1=1", "T-K1"));
            // The DAO called directly is expected to give DuplicateKey too, not only the BL.
            Assert.Equal((int)ReturnCodeEnum.DuplicateKey, new ItemDao().InsertData(new Item { Code = "T-K1", Name = "Kiwi twice" }));
            Assert.Equal(8, bl.UpdateData(new Item { Code = "T-K2", Name = "Kumquat" }));
        }

        [Fact]
        public void ADaoStepWhoseSqlFails_ReturnsACode_AndTheBlRollsBack()
        {
            // This code has 32 characters, more than Code's VARCHAR(20). The test expects the
            // server to reject the value, so the insert ends in ExceptionOccured.
            var tooLong = "T-" + new string('x', 30);
            Assert.Equal((int)ReturnCodeEnum.ExceptionOccured, bl.InsertData(new Item { Code = tooLong, Name = "Too long" }));
            // No row is left, so no shortened copy of the code was kept either.
            Assert.Equal(0L, Scalar<long>("SELECT COUNT(*) FROM items WHERE 1=1", tooLong));
        }

        [Fact]
        public void Selects_WhoseSqlFails_ReturnTheErrorCode()
        {
            var missing = new SqlQueryBuilder().AddQuery("SELECT Code FROM no_such_table");
            DataTable table;
            DataSet dataSet;
            List<Item> items;
            // A missing table is expected to yield ExceptionOccured from each of the three calls,
            // so the error comes back as a return code rather than as an exception reaching the
            // test.
            Assert.Equal((int)ReturnCodeEnum.ExceptionOccured, DataAccessHelper.ExecuteDataTable(missing, out table));
            Assert.Equal((int)ReturnCodeEnum.ExceptionOccured, DataAccessHelper.ExecuteDataSet(missing, out dataSet));
            Assert.Equal((int)ReturnCodeEnum.ExceptionOccured, DataAccessHelper.ExecuteQuery(missing, out items));
        }

        [Fact]
        public void ExecuteDataSet_FillsATable()
        {
            Insert("T-S1", "Sloe", 2);
            DataSet dataSet;
            Assert.Equal(0, DataAccessHelper.ExecuteDataSet(new SqlQueryBuilder().AddQuery("SELECT Code, Qty FROM items WHERE Code LIKE 'T-S%'"), out dataSet));
            Assert.Equal(new[] { "T-S1" }, Codes(dataSet.Tables[0]));
        }

        [Fact]
        public void ExecuteQuery_FillsATypedList()
        {
            Insert("T-Q1", "Quince", 3);
            Insert("T-Q2", "Quandong");
            List<Item> items;
            Assert.Equal(0, DataAccessHelper.ExecuteQuery(new SqlQueryBuilder().AddQuery("SELECT Id, Code, Name, Qty FROM items WHERE Code LIKE 'T-Q%' ORDER BY Code"), out items));
            Assert.Equal(new[] { "T-Q1", "T-Q2" }, items.Select(i => i.Code));
            Assert.Equal(3, items[0].Qty);
            // T-Q2 was inserted with no Qty, so its NULL must come back as null in the int?
            // property.
            Assert.Null(items[1].Qty);
            Assert.True(items[0].Id > 0);
        }

        [Fact]
        public void ExecuteScalar_ReturnsTheValue()
        {
            Insert("T-C1", "Cranberry", 9);
            object value;
            var query = new SqlQueryBuilder().AddQuery("SELECT Qty FROM items WHERE 1=1").AddWhere(LogicOperator.And, "Code", Comparison.Equal, "T-C1");
            Assert.Equal(0, DataAccessHelper.ExecuteScalar(query, out value));
            Assert.Equal(9, Convert.ToInt32(value));
            // T-C2 does not exist: the expected result is return code 0 and int's default 0, not
            // an error.
            Assert.Equal(0, Scalar<int>("SELECT Qty FROM items WHERE 1=1", "T-C2"));
        }

        [Fact]
        public void ExecuteDataReader_ReadsTheRows()
        {
            Insert("T-R1", "Raspberry");
            Insert("T-R2", "Rambutan");
            var names = new List<string>();
            using (IDataReader reader = DataAccessHelper.ExecuteDataReader(new SqlQueryBuilder().AddQuery("SELECT Name FROM items WHERE Code LIKE 'T-R%' ORDER BY Code")))
            {
                while (reader.Read()) names.Add(reader.GetString(0));
            }
            // ORDER BY Code puts T-R1 first, so Raspberry comes before Rambutan even though
            // Rambutan sorts first by name.
            Assert.Equal(new[] { "Raspberry", "Rambutan" }, names);
        }

        [Fact]
        public void ExecuteNoneQuery_GivesTheNewId()
        {
            var query = ExampleDb.Execute("INSERT INTO order_lines (ItemCode, Qty) VALUES (@ItemCode, 5)", "@ItemCode", "T-N1");
            // The constructor clears T- order lines, so exactly one row has ItemCode T-N1 and its
            // Id is the one just inserted.
            var id = new SqlQueryBuilder().AddQuery("SELECT Id FROM order_lines WHERE ItemCode = @ItemCode");
            id.Parameters.Add("@ItemCode", "T-N1");
            long expected;
            DataAccessHelper.ExecuteScalar(id, out expected);
            Assert.True(expected > 0);
            Assert.Equal(expected, query.LastInsertedId);
        }

        [Fact]
        public void Transaction_RolledBackLeavesNothing_CommittedKeepsTheRow()
        {
            // Rollback runs first: if it left the T-T1 row behind, the committed pass would hit
            // the UNIQUE Code and the counts would be off.
            foreach (bool commit in new[] { false, true })
            {
                using (var context = new LanbenexFWDataContext())
                {
                    context.BeginTransaction(IsolationLevel.ReadCommitted);
                    var query = new SqlQueryBuilder().AddQuery("INSERT INTO items (Code, Name) VALUES ('T-T1', 'Tamarind')");
                    DataAccessHelper.ExecuteNoneQuery(query, context);
                    if (commit) context.CommitTransaction();
                    else context.RollbackTransaction();
                    // A second transaction on the same context, begun and rolled back at once,
                    // must not undo the commit before it. The context must also accept a new
                    // transaction after the first has ended.
                    context.BeginTransaction(IsolationLevel.ReadCommitted);
                    context.RollbackTransaction();
                }
                Assert.Equal(commit ? 1L : 0L, Scalar<long>("SELECT COUNT(*) FROM items WHERE 1=1", "T-T1"));
            }
        }

        [Fact]
        public void CountDataInTable_CountsNullAndNotNull()
        {
            Insert("T-Z1", "Zucchini");
            Insert("T-Z2", "Zante", 1);
            Insert("T-Z3", "Ziziphus");
            // Like with T-Z keeps the count to this test's three rows.
            var ours = new FilterCondition { FieldName = "Code", Comparison = Comparison.Like, Value = "T-Z" };
            int count;
            Assert.Equal(0, DataAccessHelper.CountDataInTable("items", out count, ours, new FilterCondition { FieldName = "Qty", Comparison = Comparison.IsNull }));
            // T-Z1 and T-Z3 were inserted with no Qty, so 2 are null and T-Z2's 1 is the one not
            // null.
            Assert.Equal(2, count);
            Assert.Equal(0, DataAccessHelper.CountDataInTable("items", out count, ours, new FilterCondition { FieldName = "Qty", Comparison = Comparison.IsNotNull }));
            Assert.Equal(1, count);
        }
    }
}

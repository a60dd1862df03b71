/*
 * Maps the Item entity onto the items table for BaseDao<Item>. Each On... override builds one
 * statement with SqlQueryBuilder, runs it through DataAccessHelper and returns that call's int
 * code. The writing overrides pass any given IFWDataContext on. Rows are keyed by Code, not Id.
 * ByCodes supplies the Code list for the delete, the count and the in-use check, and the in-use
 * check counts order_lines rows by ItemCode.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Core.Base;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Interfaces;
using LANBENEX.Framework.Interfaces.Core;

namespace Example
{
    /// <summary>
    /// The example's DAO: each step builds its SQL with SqlQueryBuilder and runs it through DataAccessHelper
    /// </summary>
    public class ItemDao : BaseDao<Item>
    {
        protected override int OnSelectData(Item parameter, out DataTable dtResult)
        {
            var query = new SqlQueryBuilder();
            query.AddQuery("SELECT Code, Name, Qty FROM items WHERE 1=1");
            // Starting from WHERE 1=1 lets this condition join with And. The condition is offered
            // only when Name is non-empty, and parameter?.Name keeps a null parameter from
            // throwing here.
            query.AddIfWhere(!string.IsNullOrEmpty(parameter?.Name), LogicOperator.And, "Name", Comparison.Like, parameter?.Name);
            query.AddOrderBy("Code");
            return DataAccessHelper.ExecuteDataTable(query, out dtResult);
        }

        protected override int OnInsertData(Item parameter, IFWDataContext context = null)
        {
            var query = new SqlQueryBuilder();
            query.AddQuery("INSERT INTO items (Code, Name, Qty) VALUES (@Code, @Name, @Qty)");
            query.Parameters.Add("@Code", parameter.Code);
            query.Parameters.Add("@Name", parameter.Name);
            query.Parameters.Add("@Qty", parameter.Qty);
            int ret = DataAccessHelper.ExecuteNoneQuery(query, context);
            // Read after the run: the tests expect LastInsertedId to equal the new row's
            // AUTO_INCREMENT Id, which is copied onto the caller's Item.
            parameter.Id = query.LastInsertedId;
            return ret;
        }

        protected override int OnUpdateData(Item parameter, IFWDataContext context = null)
        {
            var query = new SqlQueryBuilder();
            query.AddQuery("UPDATE items SET Name = @Name, Qty = @Qty WHERE 1=1");
            query.Parameters.Add("@Name", parameter.Name);
            query.Parameters.Add("@Qty", parameter.Qty);
            // The row is found by Code, and Code is never in the SET list, so an update cannot
            // change an item's Code.
            query.AddWhere(LogicOperator.And, "Code", Comparison.Equal, parameter.Code);
            return DataAccessHelper.ExecuteNoneQuery(query, context);
        }

        protected override int OnDeleteData(List<Item> parameter, IFWDataContext context = null)
        {
            return DataAccessHelper.ExecuteNoneQuery(ByCodes("DELETE FROM items", "Code", parameter), context);
        }

        protected override int OnLoadCbb(out DataTable dtResult, params IFilterCondition[] parameter)
        {
            var query = new SqlQueryBuilder();
            query.AddQuery("SELECT Code, Name FROM items WHERE 1=1");
            // Cast throws InvalidCastException if any filter is another kind of IFilterCondition,
            // so callers must pass FilterCondition objects.
            query.AddWhere(parameter.Cast<FilterCondition>().ToArray());
            query.AddOrderBy("Code");
            return DataAccessHelper.ExecuteDataTable(query, out dtResult);
        }

        protected override int OnCountData(List<Item> parameter, out int count)
        {
            return DataAccessHelper.ExecuteScalar(ByCodes("SELECT COUNT(*) FROM items", "Code", parameter), out count);
        }

        protected override int OnDataIsUsing(List<Item> parameter, out int count)
        {
            return DataAccessHelper.ExecuteScalar(ByCodes("SELECT COUNT(*) FROM order_lines", "ItemCode", parameter), out count);
        }

        // "<sql> WHERE 1=0 OR field = @Code0 OR field = @Code1 ..." for the items' codes
        static SqlQueryBuilder ByCodes(string sql, string fieldName, List<Item> items)
        {
            var query = new SqlQueryBuilder();
            // Beginning at 1=0 makes an empty list match no row: the DELETE removes nothing and
            // each COUNT gives 0, instead of acting on the whole table.
            query.AddQuery(sql + " WHERE 1=0");
            for (int i = 0; i < items.Count; i++)
            {
                // Each parameter name is numbered by position, so every code gets its own name,
                // @Code0 for the first. The @Code prefix stays even when fieldName is ItemCode.
                query.AddWhere(LogicOperator.Or, fieldName, Comparison.Equal, items[i].Code, "@Code" + i);
            }
            return query;
        }
    }
}

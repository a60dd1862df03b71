/*
 * The data-access contract over an entity type: select, insert, update, delete a list, count a
 * list and filtered LoadCbb, each returning an int code; writes take an optional IFWDataContext.
 */
using System.Collections.Generic;
using System.Data;
using LANBENEX.Framework.Interfaces.Core;

namespace LANBENEX.Framework.Interfaces
{
    public interface IBaseDao<T> : IBaseEmptyDao<T>
    {
        int SelectData(T dto, out DataTable dtResult);
        int InsertData(T dto, IFWDataContext context = null);
        int UpdateData(T dto, IFWDataContext context = null);
        int DeleteData(List<T> listDeleteData, IFWDataContext context = null);
        int CountData(List<T> parameter, out int count);
        int LoadCbb(out DataTable dtResult, params IFilterCondition[] dto);
    }
}

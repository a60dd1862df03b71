/*
 * The business-layer contract over IDto entities: each job returns an int code with results passed
 * out; SearchData comes as a list or a DataTable.
 */
using System.Collections.Generic;
using System.Data;
using LANBENEX.Framework.Interfaces.Core;

namespace LANBENEX.Framework.Interfaces
{
    public interface IBl
    {
        int DeleteData(List<IDto> deleteData);
        int ExistData(List<IDto> parameter, out bool existed);
        int InsertData(IDto insertDto);
        int LoadCbb(out DataTable dtResult, params IFilterCondition[] parameter);
        int SearchData(IDto dto, out List<IDto> lstResult);
        int SearchData(IDto selectDto, out DataTable dtResult);
        int UpdateData(IDto updateDto);
    }
}

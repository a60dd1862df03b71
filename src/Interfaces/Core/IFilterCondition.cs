/*
 * An empty marker interface; ItemDao.OnLoadCbb casts each one to FilterCondition.
 */
namespace LANBENEX.Framework.Interfaces.Core
{
    public interface IFilterCondition
    {
    }
}

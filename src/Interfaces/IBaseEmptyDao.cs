/*
 * Holds only SaveSystemJournalData, optionally inside a given data context.
 */
namespace LANBENEX.Framework.Interfaces
{
    public interface IBaseEmptyDao<T>
    {
        int SaveSystemJournalData(T parameter, IFWDataContext context = null);
    }
}

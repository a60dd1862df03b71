/*
 * Ascending or descending order, as passed to AddOrderBy.
 */
namespace LANBENEX.Framework.Entities.Enums
{
    public enum Sorting
    {
        Ascending,
        Descending
    }
}

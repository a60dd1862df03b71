/*
 * Two value kinds, string or numeric, held by WhereClause.Type.
 */
namespace LANBENEX.Framework.Entities.Enums
{
    public enum DataType
    {
        String,
        Numeric
    }
}

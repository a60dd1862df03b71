/*
 * And or Or: how a condition joins the ones before it.
 */
namespace LANBENEX.Framework.Entities.Enums
{
    public enum LogicOperator
    {
        And,
        Or
    }
}

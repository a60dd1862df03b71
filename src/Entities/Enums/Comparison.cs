/*
 * Lists the comparison kinds a filter or where condition can use, from Equal through IsNotNull.
 */
namespace LANBENEX.Framework.Entities.Enums
{
    public enum Comparison
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
        Like,
        LikeB,
        NotLike,
        NotLikeB,
        In,
        NotIn,
        InStr,
        IsNull,
        IsNotNull
    }
}

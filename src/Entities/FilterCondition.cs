/*
 * One field, comparison and value; ItemDao casts its IFilterCondition arguments to this type.
 */
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Interfaces.Core;

namespace LANBENEX.Framework.Entities
{
    public class FilterCondition : IFilterCondition
    {
        public string FieldName { get; set; }
        public Comparison Comparison { get; set; }
        public object Value { get; set; }
    }
}

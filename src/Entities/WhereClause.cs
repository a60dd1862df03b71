/*
 * Holds one condition's parts: a statement text, the joining operator, field, comparison, value,
 * parameter name and value type.
 */
using LANBENEX.Framework.Entities.Enums;

namespace LANBENEX.Framework.Entities
{
    public class WhereClause
    {
        public string WhereStatement { get; set; }
        public LogicOperator LogicOperator { get; set; }
        public string FieldName { get; set; }
        public Comparison Comparison { get; set; }
        public object Value { get; set; }
        public string ParameterName { get; set; }
        public DataType Type { get; set; }
    }
}

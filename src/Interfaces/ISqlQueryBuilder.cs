/*
 * The built SQL text, its parameters, and the id of the last insert.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace LANBENEX.Framework.Interfaces
{
    public interface ISqlQueryBuilder
    {
        string SqlCommandText { get; }
        List<DbParameter> Parameters { get; }
        long LastInsertedId { get; set; }
    }
}

/*
 * Carries a connection and its current transaction so several data calls can share one context;
 * BeginTransaction defaults to ReadUncommitted.
 */
using System.Data;
using System.Data.Common;

namespace LANBENEX.Framework.Interfaces
{
    public interface IFWDataContext
    {
        DbConnection Connection { get; set; }
        DbTransaction Transaction { get; set; }
        void BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadUncommitted);
        void CommitTransaction();
        void RollbackTransaction();
    }
}

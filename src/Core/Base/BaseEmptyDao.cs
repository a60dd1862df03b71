/*
 * Base data-access class that supplies the journal hooks and an existence helper. The two
 * SaveSystemJournalData overloads, one for an entity and one for a DTO, write start and end log
 * entries and return 0, which the business layer reads as success before it commits. IsExists
 * counts rows in the named table that match the given filters through DataAccessHelper.
 */
using System;
using System.Data.Common;
using LANBENEX.Framework.Common.Helper;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Interfaces;

namespace LANBENEX.Framework.Core.Base
{
    public class BaseEmptyDao<T>:IBaseEmptyDao<T>
    {
        public int SaveSystemJournalData(T parameter, IFWDataContext context = null)
        {
            LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo Start");
            try
            {
                return 0;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex);
                // Errors are turned into the framework's int return code instead of being thrown,
                // which fits the business-layer rule that nonzero means failure.
                return DataAccessHelper.ProcessDbException(ex);
            }
            finally
            {
                LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo End");
            }
        }

        public int SaveSystemJournalData(IDto parameter, IFWDataContext context = null)
        {
            LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo Start");
            try
            {
                return 0;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex);
                return DataAccessHelper.ProcessDbException(ex);
            }
            finally
            {
                LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo End");
            }
        }

        protected bool IsExists(string tableName, params FilterCondition[] filter)
        {
            LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo Start");
            try
            {
                int count = 0;
                DataAccessHelper.CountDataInTable(tableName, out count, filter);
                // Only the out count decides the answer: at least one matching row gives true, and
                // zero gives false.
                return count > 0;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex);
                // Unlike the journal methods, this logs and rethrows the failure, so callers see
                // the exception rather than a return code.
                throw;
            }
            finally
            {
                LoggerManager.Write(LoggerManager.Level.Info, "CreateSySystemJournalInfo End");
            }
        }

    }
}

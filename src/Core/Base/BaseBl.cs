/*
 * Business-logic base classes that pass DTO operations to a data-access object built through the
 * parameterless constructor. BaseEmptyBl owns that object, and BaseBl supplies the working
 * members. Searches and combo-box loads go straight to the DAO. Insert and update first count
 * matching rows through ExistData, and only then write inside a transaction together with a
 * journal entry. Every member returns an int where 0 means success, so callers must check the code
 * to learn about duplicate or missing keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LANBENEX.Framework.Common.Helper;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Interfaces;

namespace LANBENEX.Framework.Core.Base
{
    public class BaseEmptyBl<T, TEntity> : IBl where T : IBaseEmptyDao<TEntity>, new()
    {
        /// <summary>
        /// Created once per business object through the new() constraint and used by all of its
        /// calls, including those in subclasses.
        /// </summary>
        protected readonly T DaoObject;

        public BaseEmptyBl()
        {
            DaoObject = new T();
        }
        public virtual int DeleteData(List<IDto> deleteData)
        {
            throw new NotImplementedException();
        }

        public int ExistData(List<IDto> parameter, out bool existed)
        {
            throw new NotImplementedException();
        }

        public virtual int InsertData(IDto insertDto) {
            throw new NotImplementedException();
        }

        public int LoadCbb(out DataTable dtResult, params LANBENEX.Framework.Interfaces.Core.IFilterCondition[] parameter)
        {
            throw new NotImplementedException();
        }

        public virtual int SearchData(IDto dto, out List<IDto> lstResult)
        {
            throw new NotImplementedException();
        }

        public virtual int SearchData(IDto selectDto, out DataTable dtResult)
        {
            throw new NotImplementedException();
        }

        public virtual int UpdateData(IDto updateDto)
        {
            throw new NotImplementedException();
        }
    }

    public class BaseBl<T, TEntity> : BaseEmptyBl<T, TEntity>, IBl where T : IBaseDao<TEntity>, new()
    {
        public BaseBl()
        {
        }
        public virtual int SearchData(IDto selectDto, out DataTable dtResult)
        {
            // The DTO is cast to the entity type, so a DTO of any other type throws
            // InvalidCastException before the DAO is reached.
            return DaoObject.SelectData((TEntity)selectDto, out dtResult);
        }
        public int SearchData(IDto dto, out List<IDto> lstResult)
        {
            throw new NotImplementedException();
        }
        public virtual int InsertData(IDto insertDto)
        {
            // Check dublicate Key
            bool existed;
            // The existence check runs through its own count on the DAO, outside the transaction
            // opened below.
            var nRes = ExistData(new List<IDto>() { insertDto }, out existed);
            if (nRes == 0 && !existed)
            {
                using (var dataContext = new LanbenexFWDataContext())
                {
                    // Insert and journal share this context, so a failure in either rolls both
                    // back; commit happens only when both return 0.
                    dataContext.BeginTransaction(IsolationLevel.ReadUncommitted);
                    nRes = DaoObject.InsertData((TEntity)insertDto, dataContext);
                    if (nRes == 0) nRes = DaoObject.SaveSystemJournalData((TEntity)insertDto, dataContext);
                    if (nRes == 0)
                    {
                        dataContext.CommitTransaction();
                    }
                    else dataContext.RollbackTransaction();
                }
            }
            // When a matching row exists the result is DuplicateKey whatever ExistData returned;
            // otherwise it is the ExistData error or the insert or journal code.
            if (existed)
            {
                LoggerManager.Write(LoggerManager.Level.Error, "DuplicateKey");
                return CommonData.DbReturnCode.DuplicateKey;
            }
            return nRes;
        }

        public virtual int UpdateData(IDto updateDto)
        {
            // Check exist Key
            bool existed;
            var nRes = ExistData(new List<IDto>() { updateDto }, out existed);
            if (nRes == 0 && existed)
            {
                using (var dataContext = new LanbenexFWDataContext())
                {
                    dataContext.BeginTransaction(IsolationLevel.ReadUncommitted);
                    nRes = DaoObject.UpdateData((TEntity)updateDto, dataContext);
                    if (nRes == 0) nRes = DaoObject.SaveSystemJournalData((TEntity)updateDto, dataContext);
                    if (nRes == 0)
                    {
                        dataContext.CommitTransaction();
                    }
                    else dataContext.RollbackTransaction();
                }
            }
            // With existed false no write was tried, so a successful count of zero becomes
            // DataNotFound, while a failing count keeps its own code.
            if (nRes == 0 && !existed)
            {
                LoggerManager.Write(LoggerManager.Level.Error, "DataNotFound");
                return CommonData.DbReturnCode.DataNotFound;
            }
            return nRes;
        }

        public virtual int DeleteData(List<IDto> deleteData) {
            // Every item is cast to the entity type and the whole list goes to the DAO in one
            // call, with no transaction or journal added here.
            return DaoObject.DeleteData(deleteData.Select(p=>(TEntity)p).ToList());
        }

        public int ExistData(List<IDto> parameter, out bool existed)
        {
            int count = 0;
            var nRes = DaoObject.CountData(parameter.Select(p=>(TEntity)p).ToList(), out count);
            // The list is counted in one call, so existed only says whether the combined count is
            // above zero, not which item matched.
            existed = count > 0;
            return nRes;
        }

        public int LoadCbb(out DataTable dtResult, params LANBENEX.Framework.Interfaces.Core.IFilterCondition[] parameter)
        {
            return DaoObject.LoadCbb(out dtResult, parameter);
        }
    }
}

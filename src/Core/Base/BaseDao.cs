using System;
using System.Collections.Generic;
using System.Data;
using LANBENEX.Framework.Common.Helper;
using LANBENEX.Framework.Data.DataContext;
using LANBENEX.Framework.Interfaces;
using LANBENEX.Framework.Interfaces.Core;

namespace LANBENEX.Framework.Core.Base
{
	/// <summary>
	/// BaseDao có 1 param
	/// </summary>
	/// <typeparam name="T">Kiểu dữ liệu param</typeparam>
	public abstract class BaseDao<T> : BaseEmptyDao<T>, IBaseDao<T>
	{
		/// <summary>
		/// Select DataTable DaoImpl
		/// </summary>
		protected abstract int OnSelectData(T parameter, out DataTable dtResult);

		/// <summary>
		/// Insert DaoImpl
		/// </summary>
        protected abstract int OnInsertData(T parameter, IFWDataContext context = null);

		/// <summary>
		/// Update DaoImpl
		/// </summary>
        protected abstract int OnUpdateData(T parameter, IFWDataContext context = null);

		/// <summary>
		/// Delete DaoImpl
		/// </summary>
        protected abstract int OnDeleteData(List<T> parameter, IFWDataContext context = null);

		/// <summary>
		/// Load Combobox
		/// </summary>
		protected abstract int OnLoadCbb(out DataTable dtResult, params IFilterCondition[] parameter);

		/// <summary>
		/// Đếm bản ghi
		/// </summary>
		protected abstract int OnCountData(List<T> parameter, out int count);

		/// <summary>
		/// Kiểm tra bản ghi có bị sử dụng trong bảng khác hay không
		/// </summary>
		protected abstract int OnDataIsUsing(List<T> parameter, out int count);

		#region IBaseDao<DataTable, T> Members
		/// <summary>
		/// Select DataTable Dao
		/// </summary>
		public int SelectData(T dto, out  DataTable dtResult)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "Select Data Start");
			dtResult = new DataTable();

			try
			{
				return OnSelectData(dto, out dtResult);
			}
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "Select Data End");
			}
		}

		/// <summary>
		/// Insert Dao
		/// </summary>
        public int InsertData(T dto, IFWDataContext context = null)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "Insert Data Start");
			try
			{
                return OnInsertData(dto, context);
			}
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "Insert Data End");
			}
		}

		/// <summary>
		/// Update Dao
		/// </summary>
        public int UpdateData(T dto, IFWDataContext context = null)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "UpdateData Start");
			try
			{
                return OnUpdateData(dto, context);
			}
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "UpdateData End");
			}
		}

		/// <summary>
		/// Delete Dao
		/// </summary>
        public int DeleteData(List<T> listDeleteData, IFWDataContext context = null)
		{
            LoggerManager.Write(LoggerManager.Level.DEBUG, "DeleteData Start");
			try
			{
                int countedData = 0;
                int deleteResult = OnDataIsUsing(listDeleteData, out countedData);
                // check có tồn tại bản ghi trong bảng khác hay không
                if (deleteResult == (int)ReturnCodeEnum.Success && countedData == 0) {
                    deleteResult = OnDeleteData(listDeleteData, context);
                }

                // Phản hồi mã lỗi cho Delete
                if (countedData > 0) {
                    return (int)ReturnCodeEnum.DocumentCannotDelete;
                }
                return deleteResult;
                
            }
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "DeleteData End");
			}
		}

		/// <summary>
		/// Load Combobox
		/// </summary>
		public int LoadCbb(out DataTable dtResult, params IFilterCondition[] dto)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "Load Combobox Start");
			dtResult = new DataTable();

			try
			{
				return OnLoadCbb(out dtResult, dto);
			}
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "Load ComboboxCombobox End");
			}

		}

		/// <summary>
		/// Đếm bản ghi
		/// </summary>
		public int CountData(List<T> parameter, out int count)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "CountData Start");
			count = 0;

			try
			{
				return OnCountData(parameter, out count);
			}
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "CountData End");
			}
		}

		/// <summary>
		/// Kiểm tra bản ghi có bị sử dụng trong bảng khác hay không
		/// </summary>
		public int DataIsUsing(List<T> parameter, out int count)
		{
			LoggerManager.Write(LoggerManager.Level.DEBUG, "DataIsUsing Start");
			count = 0;
			try
			{
				return OnDataIsUsing(parameter, out count);
            }
			catch (Exception ex)
			{
				LoggerManager.Write(LoggerManager.Level.FATAL, ex); return DataAccessHelper.ProcessDbException(ex);
			}
			finally
			{
				LoggerManager.Write(LoggerManager.Level.DEBUG, "DataIsUsing End");
			}

		}

		#endregion
	}
}

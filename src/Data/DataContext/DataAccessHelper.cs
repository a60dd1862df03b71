/*
 * Static entry points that run an ISqlQueryBuilder's command text and parameters against the
 * configured MySql or SQL Server database. Each read method creates a short-lived
 * LanbenexFWDataContext per call and passes back its ReturnCode. A write either joins a caller's
 * context and transaction or wraps itself in a serializable transaction of its own. Scalar and
 * reader calls build provider commands through LanbenexFWDataContext.GetDbCommand and open the
 * connection themselves. The Execute methods that catch an exception log it and rethrow it, while
 * ProcessDbException turns provider exceptions into CommonData.DbReturnCode values and
 * CreateParameter builds the parameter type matching DbConfig.ServerType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LANBENEX.Framework.Interfaces;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Entities.Enums;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Common.Helper;
namespace LANBENEX.Framework.Data.DataContext
{
    /// <summary>
    /// Tool để truy xuất DB
    /// </summary>
    public static class DataAccessHelper
    {
        #region Select methods

        /// <summary>
        /// Select From DB Return DataTable object
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dtResult"></param>
        /// <returns></returns>
        public static int ExecuteDataTable(ISqlQueryBuilder query, out DataTable dtResult)
        {
            // The empty table is replaced by what SelectDataTable returns, which is null when the
            // select fails inside the context; in that case the mapped error arrives as the return
            // code rather than as an exception.
            dtResult = new DataTable();
            try
            {
                using (LanbenexFWDataContext context = new LanbenexFWDataContext())
                {
                    dtResult = context.SelectDataTable(query.SqlCommandText, query.Parameters.ToArray());
                    // A new context's ReturnCode starts at Succeed, so this stays Succeed unless
                    // SelectDataTable caught an error and stored a mapped code such as
                    // DuplicateKey or LostConnection.
                    return context.ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the context, such as a null query, reach this point;
                // they are logged and rethrown unchanged.
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Select From DB Return DataSet object
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dtResult"></param>
        /// <returns></returns>
        public static int ExecuteDataSet(ISqlQueryBuilder query, out DataSet dtResult)
        {
            dtResult = new DataSet();
            try
            {
                using (LanbenexFWDataContext context = new LanbenexFWDataContext())
                {
                    // Same flow as ExecuteDataTable; Fill puts one table in the DataSet for each
                    // result set the command text produces.
                    dtResult = context.SelectDataSet(query.SqlCommandText, query.Parameters.ToArray());
                    return context.ReturnCode;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Select From DB Return List object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="listObject"></param>
        /// <returns></returns>
        public static int ExecuteQuery<T>(ISqlQueryBuilder query, out List<T> listObject)
        {
            listObject = new List<T>();
            try
            {
                using (LanbenexFWDataContext context = new LanbenexFWDataContext())
                {
                    // SelectObject reads through a connection and transaction of its own and
                    // returns null on a caught error, so listObject can be null whenever the
                    // return code is not Succeed.
                    listObject = context.SelectObject<T>(query.SqlCommandText, query.Parameters.ToArray());
                    return context.ReturnCode;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }
        #endregion

        #region "Insert, Update, Delete"
        /// <summary>
        /// Execute NoneQuery
        /// </summary>
        /// <param name="query"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static int ExecuteNoneQuery(ISqlQueryBuilder query, IFWDataContext context = null)
        {
            // A null context means the call runs alone and creates, transacts, commits and
            // disposes its own context. A supplied context keeps control of its transaction: the
            // command only enlists in context.Transaction, and nothing is committed or rolled back
            // here.
            bool autoCreateTransaction = (context == null);
            if (autoCreateTransaction)
            {
                // Nếu không gọi trong một transaction => Tự tạo transaction cục bộ.
                context = new LanbenexFWDataContext();
            }
            try
            {
                if (autoCreateTransaction)
                {
                    // BeginTransaction also opens the connection, which the command below needs
                    // because it never opens one itself.
                    context.BeginTransaction(IsolationLevel.Serializable);
                }
                // With a caller-supplied context, its connection must already be open
                // (BeginTransaction on that context ensures this). CommitTransaction closes it
                // again, so a command after a commit needs a new transaction first.
                using (DbCommand command = LanbenexFWDataContext.GetDbCommand(query.SqlCommandText, context.Connection, context.Transaction))
                {
                    command.Parameters.AddRange(query.Parameters.ToArray());
                    command.ExecuteNonQuery();
                    // The generated id is read from the same command right after execution and
                    // kept on the query, where callers can read it back.
                    query.LastInsertedId = SqlExtension.InsertId(command);
                }
                if (autoCreateTransaction)
                {
                    // CommitTransaction also closes the self-created connection.
                    context.CommitTransaction();
                }
                // This is always Succeed; failures are reported only by throwing.
                return CommonData.DbReturnCode.Succeed;
            }
            catch (Exception ex)
            {
                if (autoCreateTransaction)
                {
                    // Only the transaction this call created is rolled back; a caller's
                    // transaction is left for the caller.
                    context.RollbackTransaction();
                }
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
            finally
            {
                // Disposing in finally closes the self-created connection on both the success path
                // and the failure path.
                if (autoCreateTransaction)
                {
                    ((LanbenexFWDataContext)context).Dispose();
                }
            }
        }
        #endregion

        #region "Other execute"

        /// <summary>
        /// Execute scalar: Object
        /// </summary>
        /// <param name="query"></param>
        /// <param name="scalarValue"></param>
        /// <returns></returns>
        public static int ExecuteScalar(ISqlQueryBuilder query, out object scalarValue)
        {
            // Each scalar overload uses a dedicated context whose Transaction is null, so the
            // command runs outside any transaction.
            scalarValue = null;
            try
            {
                using (LanbenexFWDataContext ctx = new LanbenexFWDataContext())
                {
                    using (DbCommand command = LanbenexFWDataContext.GetDbCommand(query.SqlCommandText, ctx.Connection, ctx.Transaction))
                    {
                        // The connection is opened explicitly because ExecuteScalar, unlike a data
                        // adapter's Fill, does not open a closed connection.
                        if (ctx.Connection.State != ConnectionState.Open)
                        {
                            ctx.Connection.Open();
                        }
                        command.Parameters.AddRange(query.Parameters.ToArray());
                        scalarValue = command.ExecuteScalar();
                        ctx.Connection.Close();
                    }
                }
                // scalarValue is null when the query returns no rows, and DBNull.Value when the
                // first column of the first row is SQL NULL.
                return CommonData.DbReturnCode.Succeed;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Delegates to the object overload. Convert.ToInt32 turns a null result (no rows) into 0
        /// and converts numeric provider types; for example, a long COUNT(*) of 7 becomes 7.
        /// </summary>
        public static int ExecuteScalar(ISqlQueryBuilder query, out int scalarValue)
        {
            object outValue;
            int ret = ExecuteScalar(query, out outValue);
            scalarValue = Convert.ToInt32(outValue);
            return ret;
        }

        /// <summary>
        /// Execute scalar đa dạng kiểu
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="scalarValue"></param>
        /// <returns></returns>
        public static int ExecuteScalar<T>(ISqlQueryBuilder query, out T scalarValue)
        {
            scalarValue = default(T);
            try
            {
                using (LanbenexFWDataContext ctx = new LanbenexFWDataContext())
                {
                    using (DbCommand command = LanbenexFWDataContext.GetDbCommand(query.SqlCommandText, ctx.Connection, ctx.Transaction))
                    {
                        if (ctx.Connection.State != ConnectionState.Open)
                        {
                            ctx.Connection.Open();
                        }
                        command.Parameters.AddRange(query.Parameters.ToArray());
                        object result = command.ExecuteScalar();
                        // Resolution order: null or DBNull gives default(T) (0 for int, null for
                        // string); an exact type match is unboxed; anything else goes through
                        // Convert.ChangeType, so a long 42 with T = int becomes 42.
                        if (result == null || Convert.IsDBNull(result))
                        {
                            scalarValue = default(T);
                        }
                        else if (result is T)
                        {
                            scalarValue = (T)result;
                        }
                        else
                        {
                            // Convert.ChangeType throws InvalidCastException when the value cannot
                            // become T; that exception is logged and rethrown below.
                            scalarValue = (T)Convert.ChangeType(result, typeof(T));
                        }
                        ctx.Connection.Close();
                    }
                }
                return CommonData.DbReturnCode.Succeed;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Execute Data Reader
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static IDataReader ExecuteDataReader(ISqlQueryBuilder query)
        {
            // On success the context is deliberately left open because the returned reader still
            // uses its connection.
            LanbenexFWDataContext context = new LanbenexFWDataContext();
            try
            {
                IDataReader dataReader;
                using (DbCommand command = LanbenexFWDataContext.GetDbCommand(query.SqlCommandText, context.Connection, context.Transaction))
                {
                    if (context.Connection.State != ConnectionState.Open)
                    {
                        context.Connection.Open();
                    }
                    command.Parameters.AddRange(query.Parameters.ToArray());
                    // CommandBehavior.CloseConnection makes closing the reader also close the
                    // connection, so the caller must close or dispose the reader to release it.
                    dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                return dataReader;
            }
            catch (Exception ex)
            {
                // On failure no reader will ever own the connection, so the context is disposed
                // here before the exception is rethrown.
                context.Dispose();
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Đếm số bản ghi trong 1 table dựa vào 1 filter
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="scalarValue"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static int CountDataInTable(string tableName, out int scalarValue,  params FilterCondition[] filter)
        {
            object outScalarValue = null;
            SqlQueryBuilder query = new SqlQueryBuilder();
            // tableName goes into the SQL text as given. WHERE 1=1 lets every filter be appended
            // the same way with AND; for example, table Orders with one filter on Status produces
            // 'SELECT COUNT(*) FROM Orders WHERE 1=1' followed by the AND clause that AddWhere
            // builds.
            query.AddQuery(string.Format("SELECT COUNT(*) FROM {0} WHERE 1=1", tableName));
            foreach (FilterCondition condition in filter)
            {
                // IsNull and IsNotNull are added without a parameter name. Every other comparison
                // binds its value through a parameter named after the field, or an empty name when
                // FieldName is null.
                if (condition.Comparison == Comparison.IsNull || condition.Comparison == Comparison.IsNotNull)
                {
                    query.AddWhere(LogicOperator.And, condition.FieldName, condition.Comparison, condition.Value);
                }
                else
                {
                    query.AddWhere(LogicOperator.And, condition.FieldName, condition.Comparison, condition.Value, parameterName: condition.FieldName ?? "");
                }
            }
            // COUNT(*) always returns one row, so after Convert.ToInt32 the value is the count
            // itself; an empty filter list counts every row.
            int ret = ExecuteScalar(query, out outScalarValue);
            scalarValue = Convert.ToInt32(outScalarValue);
            return ret;
        }
        #endregion

        #region "Process Code"
        /// <summary>
        /// ProcessDbException
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static int ProcessDbException(Exception ex)
        {
            // Dispatches on DbConfig.ServerType. An unknown server type, or any exception raised
            // while mapping (for example when neither ex nor its InnerException is the provider's
            // exception type), yields ExceptionOccured and logs the original exception.
            try
            {
                // Process Error Code by databease type
                switch (DbConfig.ServerType)
                {
                    case DbConfig.DbType.MySql:
                        return ProcessMySqlException(ex);
                    case DbConfig.DbType.MSSQL:
                        return ProcessMsSqlException(ex);
                    default:
                        return (int)ReturnCodeEnum.ExceptionOccured;
                }
            }
            catch
            {
                // Service Error Code

                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                return (int)ReturnCodeEnum.ExceptionOccured;
            }
        }
        private static int ProcessMySqlException(Exception ex)
        {
            // Uses ex itself when it is a MySqlException and otherwise casts InnerException. A
            // null or differently typed inner exception throws, and ProcessDbException catches
            // that.
            switch ((ex as Devart.Data.MySql.MySqlException ?? (Devart.Data.MySql.MySqlException)ex.InnerException).ErrorCode)
            {
                case MySqlErrorNumber.AccessDenied:
                    // Sai tai khoan hoac mat khau
                    return CommonData.DbReturnCode.AccessDenied;
                case MySqlErrorNumber.DuplicateKey:
                    // Trung khoa chinh
                    return (int)ReturnCodeEnum.DuplicateKey;
                case MySqlErrorNumber.ForgeignKeyNotExist:
                    // Khong tim duoc khoa ngoai
                    return (int)ReturnCodeEnum.ForgeignKeyNotExist;
                case MySqlErrorNumber.ForgeignKeyViolation:
                    // Dang su dung khoa ngoai nay
                    return (int)ReturnCodeEnum.ForeignKeyViolation;
                case MySqlErrorNumber.InvalidDatabase:
                    // Khong tim thay database
                    return (int)ReturnCodeEnum.InvalidDatabase;
                case MySqlErrorNumber.InvalidHost:
                    // Khong tim thay host
                    return (int)ReturnCodeEnum.InvalidHost;
                case MySqlErrorNumber.LostConnection:
                    // Mat ket noi den database
                    return (int)ReturnCodeEnum.LostConnection;
                case MySqlErrorNumber.LockWaitTimeoutExceeded:
                    //Lock wait timeout exceeded; try restarting transaction
                    return (int)ReturnCodeEnum.LockWaitTimeoutExceeded;
                case MySqlErrorNumber.DeadlockFound:
                    //Deadlock found when trying to get lock; try restarting transaction
                    return (int)ReturnCodeEnum.DeadlockFound;
                default:
                    // Loi ky the
                    return (int)ReturnCodeEnum.ExceptionOccured;
            }
        }
        private static int ProcessMsSqlException(Exception ex)
        {
            // The initial Succeed is always overwritten, because every branch of the switch,
            // including default, assigns a code.
            int returnCode = CommonData.DbReturnCode.Succeed;

            // Unwraps the same way as the MySql path but reads SqlException.Number; a failed cast
            // or a null inner exception falls through to ProcessDbException's catch.
            int errCode = (ex as System.Data.SqlClient.SqlException ?? (System.Data.SqlClient.SqlException)ex.InnerException).Number;

            #region Error Code

            switch (errCode)
            {
                case MsSqlErrorNumber.AccessDenied: // Tên đăng nhập hoặc mật khẩu không chính xác
                    returnCode = CommonData.DbReturnCode.AccessDenied;
                    break;
                case MsSqlErrorNumber.DuplicateKey: // Sai Khóa (key) trên bảng
                    returnCode = CommonData.DbReturnCode.DuplicateKey;
                    break;
                case MsSqlErrorNumber.InvalidHost: // Sai Hostname
                    returnCode = CommonData.DbReturnCode.InvalidHost;
                    break;
                // Two SQL Server error numbers, IsCloseConnection and LostConnection, both map to
                // LostConnection.
                case MsSqlErrorNumber.IsCloseConnection:
                    returnCode = CommonData.DbReturnCode.LostConnection;
                    break;
                case MsSqlErrorNumber.ForgeignKeyViolation: // FK Error , Câu lệnh CONSTRAINT bị xung đột với khóa FOREIGN KEY
                    returnCode = CommonData.DbReturnCode.ForeignKeyViolation;
                    break;
                case MsSqlErrorNumber.InvalidDatabase: // Database không tồn tại
                    returnCode = CommonData.DbReturnCode.InvalidDatabase;
                    break;
                case MsSqlErrorNumber.LostConnection: // Lost connection
                    returnCode = CommonData.DbReturnCode.LostConnection;
                    break;
                // SQL Server timeouts share the LockWaitTimeoutExceeded code with the MySql
                // lock-wait timeout.
                case MsSqlErrorNumber.TimeOut: // Time out
                    returnCode = CommonData.DbReturnCode.LockWaitTimeoutExceeded;
                    break;
                default:
                    returnCode = CommonData.DbReturnCode.ExceptionOccured;
                    break;
            }

            #endregion
            return returnCode;
        }
        #endregion

        #region "Common"

        /// <summary>
        /// Return a paraemter object depends on database type
        /// </summary>
        /// <param name="parameterName">The name alias of the parameter.</param>
        /// <param name="value">The value of the parameter as an Object.</param>
        /// <returns></returns>
        public static DbParameter CreateParameter(string parameterName, object value)
        {
            // MySql parameters receive the value unchanged, including null. SQL Server parameters
            // get DBNull.Value in place of null, so a null value is sent as SQL NULL.
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new Devart.Data.MySql.MySqlParameter(parameterName: parameterName, value: value);
            }
            return new System.Data.SqlClient.SqlParameter(parameterName: parameterName, value: (value == null ? System.DBNull.Value : value));
        }

        /// <summary>
        /// Return a paraemter object depends on database type
        /// </summary>
        /// <param name="parameterName">The name alias of the parameter.</param>
        /// <param name="value">The value of the parameter as an Object.</param>
        /// <param name="direction">To return parameterDirection value</param>
        /// <returns></returns>
        public static DbParameter CreateParameter(string parameterName, object value, ParameterDirection direction)
        {
            // Same null handling as the two-argument overload, plus the given direction; for
            // example, Output lets the value be read back after execution.
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new Devart.Data.MySql.MySqlParameter(parameterName: parameterName, value: value)
                {
                    Direction = direction
                };
            }
            else
            {
                return new System.Data.SqlClient.SqlParameter(parameterName: parameterName, value: (value == null ? System.DBNull.Value : value))
                {
                    Direction = direction
                };
            }
        }

        /// <summary>
        /// Reads ParameterName and Value by property name through GetPropertyValue and builds a new
        /// parameter for the current server type. A ParameterName that is not a string becomes null
        /// because of the 'as string' cast.
        /// </summary>
        public static DbParameter CreateParameter(object @object)
        {
            string name = @object.GetPropertyValue("ParameterName") as string;
            object value = @object.GetPropertyValue("Value");
            return CreateParameter(name, value);
        }
        #endregion
    }
}

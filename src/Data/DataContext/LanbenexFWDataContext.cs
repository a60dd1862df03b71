/*
 * Wraps one ADO.NET connection, either Devart MySql or SQL Server depending on
 * DbConfig.ServerType, together with an optional transaction and a ReturnCode. A caller creates a
 * context, may call BeginTransaction, runs commands against Connection and Transaction, then
 * commits or rolls back and disposes. The instance select methods check ReturnCode first; on a
 * caught error they store the code mapped by ProcessDbException and return null, so after one
 * failure every later select on the same context returns null without querying. Static helpers
 * create provider-specific connections, commands, adapters and connection strings, and keep the
 * last SQL Server insert id per thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using Devart.Data.MySql;
using LANBENEX.Framework.Entities;
using LANBENEX.Framework.Core;
using LANBENEX.Framework.Interfaces;
using LANBENEX.Framework.Common.Helper;
using System.Reflection;


namespace LANBENEX.Framework.Data.DataContext
{
    #region "LanbenexFWDataContext"
    /// <summary>
    /// Summary description for DataContext.
    /// </summary>
    public class LanbenexFWDataContext : IFWDataContext, IDisposable
    {
        /// <summary>
        /// Insert ID
        /// </summary>
        [ThreadStatic]
        static long InsertId;
        /// <summary>
        /// The constructor creates the connection but does not open it; BeginTransaction, a data
        /// adapter's Fill or the caller opens it as needed.
        /// </summary>
        public DbConnection Connection { get; set; }
        public DbTransaction Transaction { get; set; }
        /// <summary>
        /// Starts at 0 (Succeed). Within this class, once a select stores an error code it never
        /// returns to Succeed, because the selects only assign Succeed after passing the check.
        /// </summary>
        public int ReturnCode { get; set; }

        #region "Constructors"
        /// <summary>
        /// Builds the provider connection from the shared connection string without opening it.
        /// </summary>
        public LanbenexFWDataContext()
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                this.Connection = new MySqlConnection(GetConnectionStringRawSql());
            }
            else
            {
                this.Connection = new SqlConnection(GetConnectionStringRawSql());
            }
        }
        #endregion

        #region "Functions"
        /// <summary>
        /// Closes the connection if needed and drops both references, so the context cannot be
        /// reused afterwards; an open transaction is not committed here.
        /// </summary>
        public void Dispose()
        {
            if (Connection.State != ConnectionState.Closed)
            {
                Connection.Close();
            }
            Connection = null;
            Transaction = null;
        }
        /// <summary>
        /// Khởi tạo 1 Transaction
        /// </summary>
        /// <param name="isolationLevel"></param>
        public void BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadUncommitted)
        {
            // Only one transaction per context at a time, so the current one must be committed or
            // rolled back before another begins. The default isolation here is ReadUncommitted,
            // while ExecuteNoneQuery asks for Serializable.
            if (Transaction != null)
            {
                throw new Exception("Transaction đã được khởi tạo rồi. Mỗi Context chỉ được khởi tạo 1 transaction tại 1 thời điểm.");
            }
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
            Transaction = Connection.BeginTransaction(isolationLevel);
        }
        /// <summary>
        /// Rollback
        /// </summary>
        public void RollbackTransaction()
        {
            if (Transaction == null)
            {
                throw new Exception("Transaction chưa được khởi tạo. Không thể rollback.");
            }
            // Rollback clears Transaction but, unlike CommitTransaction, leaves the connection
            // open until Dispose.
            Transaction.Rollback();
            Transaction = null;
        }
        /// <summary>
        /// Commit
        /// </summary>
        public void CommitTransaction()
        {
            if (Transaction == null)
            {
                throw new Exception("Transaction chưa được khởi tạo. Không thể commit.");
            }
            Transaction.Commit();
            Transaction = null;
            // Because the connection is closed after a commit, a later command on this context
            // needs it reopened; BeginTransaction does that itself.
            Connection.Close();
        }

        #endregion

        #region "LanbenexDataContext: Implement"

        #region "Select"
        internal DataTable SelectDataTable(string sql, params DbParameter[] parameters)
        {
            // A context whose earlier select failed returns null immediately and keeps the first
            // error code.
            if (ReturnCode != CommonData.DbReturnCode.Succeed)
            {
                return null;
            }
            try
            {
                // Runs on this context's connection and inside any transaction begun on it.
                using (DbCommand command = GetDbCommand(sql, Connection, Transaction))
                {
                    foreach (DbParameter parm in parameters)
                    {
                        command.Parameters.Add(parm);
                    }
                    using (DbDataAdapter ada = GetDataAdapter(command))
                    {
                        DataTable tb = new DataTable();
                        // Fill opens a closed connection and closes it again afterwards, so no
                        // explicit Open is needed; an already open connection is left open.
                        ada.Fill(tb);
                        ReturnCode = CommonData.DbReturnCode.Succeed;
                        return tb;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is absorbed here: the mapped code goes into ReturnCode and the
                // caller receives null instead of an exception.
                ReturnCode = ProcessDbException(ex);
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                return null;
            }
        }

        internal DataSet SelectDataSet(string sql, params DbParameter[] parameters)
        {
            if (ReturnCode != CommonData.DbReturnCode.Succeed)
            {
                return null;
            }
            try
            {
                using (DbCommand command = GetDbCommand(sql, Connection, Transaction))
                {
                    foreach (DbParameter parm in parameters)
                    {
                        command.Parameters.Add(parm);
                    }
                    using (DbDataAdapter ada = GetDataAdapter(command))
                    {
                        DataSet dataSet = new DataSet();
                        // Each result set of the command text becomes one table in the DataSet.
                        ada.Fill(dataSet);
                        ReturnCode = CommonData.DbReturnCode.Succeed;
                        return dataSet;
                    }
                }
            }
            catch (Exception ex)
            {
                ReturnCode = ProcessDbException(ex);
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                return null;
            }
        }
        internal List<T> SelectObject<T>(string sql, params DbParameter[] parameters)
        {
            if (ReturnCode != CommonData.DbReturnCode.Succeed)
            {
                return null;
            }
            try
            {
                // Unlike the other selects, this one uses a new connection and its own
                // transaction, not this context's Connection or Transaction, so it runs apart from
                // any transaction begun on this context.
                using (DbConnection conn = CreateConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    // The transaction is never committed; disposing it at the end of the block
                    // rolls it back, which changes no data for a read.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        using (DbCommand command = GetDbCommand(sql, conn, trans))
                        {
                            foreach (DbParameter item in parameters)
                            {
                                command.Parameters.Add(item);
                            }
                            // GetDataReader is a lazy iterator, so ToList must run here, inside
                            // the using blocks, while the reader's connection is still open.
                            IEnumerable<T> objs = GetDataReader<T>(command.ExecuteReader());
                            return objs != null ? objs.ToList() : null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReturnCode = ProcessDbException(ex);
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                return null;
            }
        }
        #endregion
        #endregion

        #region "MDBMySqlDataContext: Protect"
        /// <summary>
        /// Runs lazily: the schema read, the column check and every row read happen only when the
        /// result is enumerated. For value types and string, T comes straight from the single
        /// column. Any other T is created with its parameterless constructor and filled property by
        /// property.
        /// </summary>
        internal IEnumerable<T> GetDataReader<T>(IDataReader reader)
        {
            List<string> columnDefines = reader.GetSchemaTable().Rows.Cast<DataRow>().Select(row => row["ColumnName"] as string).ToList();
            if (typeof(T).IsValueType || typeof(T) == typeof(string))
            {
                // A scalar T needs exactly one selected column, as in 'SELECT Id FROM ...';
                // selecting two columns throws on the first enumeration.
                if (columnDefines.Count != 1)
                {
                    throw new Exception("Select 1 cột thôi!");
                }
                else
                {
                    // For Nullable<U>, DBNull yields null and any other value is converted to U;
                    // for example, a long 5 with T = int? becomes 5.
                    Type type = Nullable.GetUnderlyingType(typeof(T));
                    if (type != null)
                    {
                        while (reader.Read())
                        {
                            if (object.Equals(reader[columnDefines[0]], DBNull.Value))
                            {
                                yield return default(T);
                            }
                            else
                            {
                                yield return (T)Convert.ChangeType(reader[columnDefines[0]], type);
                            }
                        }
                    }
                    else
                    {
                        while (reader.Read())
                        {
                            yield return (T)Convert.ChangeType(reader[columnDefines[0]], typeof(T));
                        }
                    }
                }
            }
            else
            {
                while (reader.Read())
                {
                    T row = Activator.CreateInstance<T>();
                    foreach (PropertyInfo pi in row.GetType().GetProperties())
                    {
                        // A property is set only when it is writable, a column with exactly its
                        // name exists and the value is not DBNull. List.Contains compares names
                        // ordinally, so case must match. Other properties keep the values the
                        // constructor gave them.
                        if (pi.CanWrite && columnDefines.Contains(pi.Name) && !object.Equals(reader[pi.Name], DBNull.Value))
                        {
                            Type t = Nullable.GetUnderlyingType(pi.PropertyType);
                            if (t != null)
                            {
                                // Nullable properties are converted to their underlying type; for
                                // example, a decimal 3 column becomes 3 in an int? property.
                                pi.SetValue(row, Convert.ChangeType(reader[pi.Name], t));
                            }
                            else
                            {
                                pi.SetValue(row, Convert.ChangeType(reader[pi.Name], pi.PropertyType));
                            }
                        }
                    }
                    yield return row;
                }
            }
        }
        /// <summary>
        /// Quotes the name for the server type: backticks for MySql with embedded backticks
        /// doubled, or brackets for SQL Server with ']' doubled. A null name becomes an empty
        /// identifier. Every row is selected, so the table carries the column schema plus the data,
        /// and the instance SelectDataTable applies its ReturnCode check.
        /// </summary>
        internal DataTable GetDataTableStructure(string tableName)
        {
            return SelectDataTable("SELECT * FROM " + SetCommandText("`" + (tableName ?? "").Replace("`", "``") + "`", "[" + (tableName ?? "").Replace("]", "]]") + "]") + " WHERE 1 = 1;");
        }

        /// <summary>
        /// Both providers get a string built by SqlConnectionStringBuilder. MARS is added only for
        /// SQL Server, Port and Charset only for MySql, and both end with a 120-second connection
        /// timeout; for example, with DBPort 3306 a MySql string ends in
        /// ';Port=3306;Charset=utf8;Connection Timeout=120;'.
        /// </summary>
        internal static string GetConnectionStringRawSql()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = DbConfig.ServerName;
            builder.InitialCatalog = DbConfig.DbName;
            if (DbConfig.ServerType == DbConfig.DbType.MSSQL)
            {
                builder.MultipleActiveResultSets = true;
            }
            builder.UserID = DbConfig.Username;
            builder.Password = DbConfig.PassWord;
            string connectionSql = builder.ToString();

            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                connectionSql += string.Format(";Port={0};Charset=utf8", DbConfig.DBPort);
            }
            connectionSql += ";Connection Timeout=120;";
            return connectionSql;
        }

        /// <summary>
        /// Static variant that needs no context. The adapter opens and closes its own connection
        /// from the connection string and the query runs without parameters. Any error yields
        /// ExceptionOccured without mapping the provider's error number.
        /// </summary>
        internal static int SelectDataTable(string query, ref DataTable tbResult)
        {
            tbResult = new DataTable();
            try
            {
                (DbConfig.ServerType == DbConfig.DbType.MySql ? (DbDataAdapter)new MySqlDataAdapter(query, GetConnectionStringRawSql()) : new SqlDataAdapter(query, GetConnectionStringRawSql())).Fill(tbResult);
                return CommonData.DbReturnCode.Succeed;
            }
            catch (Exception ex)
            {
                LoggerManager.Write(LoggerManager.Level.Error, ex.ToString());
                return CommonData.DbReturnCode.ExceptionOccured;
            }
        }
        /// <summary>
        /// ProcessDbException
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static int ProcessDbException(Exception ex)
        {
            // Same dispatch as DataAccessHelper.ProcessDbException; it is used by the select
            // methods, and any failure while mapping falls back to ExceptionOccured.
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
            // Uses ex or its InnerException as a MySqlException; a type mismatch or a null inner
            // exception throws into ProcessDbException's catch.
            switch ((ex as MySqlException ?? (MySqlException)ex.InnerException).ErrorCode)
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
        internal static int ProcessMsSqlException(Exception ex)
        {
            // The initial value is always replaced, since every branch of the switch assigns a
            // code.
            int returnCode = CommonData.DbReturnCode.Succeed;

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

        /// <summary>
        /// The command must come from GetDbCommand for the same server type, because the 'as' cast
        /// yields null for any other command type.
        /// </summary>
        DbDataAdapter GetDataAdapter(DbCommand command)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new MySqlDataAdapter(command as MySqlCommand);
            }
            return new SqlDataAdapter(command as SqlCommand);

        }
        /// <summary>
        /// Instance overload without a transaction; the static overload below also enlists the
        /// command in the given transaction, which may be null.
        /// </summary>
        internal DbCommand GetDbCommand(string commandText, DbConnection connection)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new MySqlCommand(commandText, connection as MySqlConnection);
            }
            return new SqlCommand(commandText, connection as SqlConnection);
        }
        internal static DbCommand GetDbCommand(string commandText, DbConnection connection, DbTransaction transaction)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new MySqlCommand(commandText, connection as MySqlConnection, transaction as MySqlTransaction);
            }
            return new SqlCommand(commandText, connection as SqlConnection, transaction as SqlTransaction);
        }
        internal static DbCommand GetDbCommand()
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new MySqlCommand();
            }
            return new SqlCommand();
        }

        /// <summary>
        /// MySql reads the id from the command itself. SQL Server ignores the command and returns
        /// the thread-static value that ExecuteNonQuery stored with insertId set, so both calls
        /// must run on the same thread; a thread with no stored id returns 0.
        /// </summary>
        internal static long GetInsertId(DbCommand command)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return (command as MySqlCommand).InsertId;
            }
            return InsertId;
        }

        /// <summary>
        /// On MySql the insertId flag is ignored and the affected-row count is returned. On SQL
        /// Server with insertId, the command runs through ExecuteScalar, its first value is stored
        /// as the thread's InsertId and 0 is returned, so the SQL text itself must select the new
        /// id.
        /// </summary>
        internal static long ExecuteNonQuery(DbCommand command, bool insertId)
        {
            long result = 0;
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                result = command.ExecuteNonQuery();
            }
            else
            {
                if (insertId)
                {
                    InsertId = Convert.ToInt64(command.ExecuteScalar());
                }
                else
                {
                    result = command.ExecuteNonQuery();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a new, unopened connection on each call, which the caller owns and must dispose.
        /// </summary>
        private static DbConnection CreateConnection()
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return new MySqlConnection(GetConnectionStringRawSql());
            }
            return new SqlConnection(GetConnectionStringRawSql());
        }
        #endregion

        #region Common

        /// <summary>
        /// Expects the MySql variant first and the SQL Server variant second; with fewer than two
        /// arguments, the SQL Server path throws IndexOutOfRangeException.
        /// </summary>
        public static string SetCommandText(params string[] args)
        {
            if (DbConfig.ServerType == DbConfig.DbType.MySql)
            {
                return args[0];
            }
            return args[1];
        }
        #endregion

    }
    #endregion
}

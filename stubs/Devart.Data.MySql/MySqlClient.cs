// Stand-in for Devart's MySQL driver (namespace Devart.Data.MySql), which NuGet does not
// serve here. It holds only the members that the project calls; each class hands its work on
// to the MySqlConnector package, and an error that the server reports comes out as this
// namespace's MySqlException, whose ErrorCode is the server's error number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Connector = MySqlConnector;

namespace Devart.Data.MySql
{
    public class MySqlConnection : DbConnection
    {
        internal readonly Connector.MySqlConnection Inner;

        public MySqlConnection(string connectionString)
        {
            Inner = new Connector.MySqlConnection(connectionString);
        }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => MySqlException.Run(() => { Inner.Open(); return 0; });
        public override void Close() => Inner.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new MySqlTransaction(this, MySqlException.Run(() => Inner.BeginTransaction(isolationLevel)));

        protected override DbCommand CreateDbCommand() => new MySqlCommand(null, this);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class MySqlTransaction : DbTransaction
    {
        internal readonly Connector.MySqlTransaction Inner;
        readonly MySqlConnection connection;

        internal MySqlTransaction(MySqlConnection connection, Connector.MySqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;

        public override void Commit() => MySqlException.Run(() => { Inner.Commit(); return 0; });
        public override void Rollback() => MySqlException.Run(() => { Inner.Rollback(); return 0; });

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class MySqlCommand : DbCommand
    {
        readonly Connector.MySqlCommand inner = new Connector.MySqlCommand();
        readonly MySqlParameterCollection parameters = new MySqlParameterCollection();

        public MySqlCommand()
        {
        }

        public MySqlCommand(string commandText, MySqlConnection connection) : this(commandText, connection, null)
        {
        }

        public MySqlCommand(string commandText, MySqlConnection connection, MySqlTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// The id that the last insert of this command made
        /// </summary>
        public long InsertId => inner.LastInsertedId;

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;

        public override void Cancel() => inner.Cancel();
        public override void Prepare() => Run(() => { inner.Prepare(); return 0; });
        protected override DbParameter CreateDbParameter() => new MySqlParameter(null, null);

        public override int ExecuteNonQuery() => Run(() => inner.ExecuteNonQuery());
        public override object ExecuteScalar() => Run(() => inner.ExecuteScalar());
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(() => inner.ExecuteReader(behavior));

        // Hands the connection, the transaction and the parameters on to MySqlConnector's command, then runs it
        T Run<T>(Func<T> execute)
        {
            inner.Connection = (DbConnection as MySqlConnection)?.Inner;
            inner.Transaction = (DbTransaction as MySqlTransaction)?.Inner;
            inner.Parameters.Clear();
            foreach (MySqlParameter p in parameters)
            {
                // Only name, value and direction are handed on in this stub. DbType, Size and the
                // other parameter settings are dropped, and an Output or ReturnValue parameter
                // keeps its old Value after the run. A full ADO.NET provider such as Devart's
                // binds with those settings and writes such values back into the command's
                // parameters.
                inner.Parameters.Add(new Connector.MySqlParameter(p.ParameterName, p.Value) { Direction = p.Direction });
            }
            return MySqlException.Run(execute);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class MySqlParameter : DbParameter
    {
        public MySqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// Here DbType is only a stored value and setting Value never infers it, whereas a real
        /// provider's parameter infers its DbType from the value when none is set.
        /// </summary>
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = default;
    }

    internal class MySqlParameterCollection : DbParameterCollection
    {
        readonly List<MySqlParameter> items = new List<MySqlParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;

        public override int Add(object value)
        {
            items.Add((MySqlParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains(value as MySqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        public override int IndexOf(object value) => items.IndexOf(value as MySqlParameter);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (MySqlParameter)value);
        public override void Remove(object value) => items.Remove((MySqlParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => items[index] = (MySqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (MySqlParameter)value;
    }

    public class MySqlDataAdapter : DbDataAdapter
    {
        public MySqlDataAdapter(MySqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public MySqlDataAdapter(string selectCommandText, string connectionString)
            : this(new MySqlCommand(selectCommandText, new MySqlConnection(connectionString)))
        {
        }
    }

    public class MySqlException : DbException
    {
        public MySqlException(string message, int errorCode) : base(message, errorCode)
        {
        }

        // Runs a call of MySqlConnector's, turning an error that the server reports into this exception
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Connector.MySqlException ex)
            {
                throw new MySqlException(ex.Message, ex.Number);
            }
        }
    }
}

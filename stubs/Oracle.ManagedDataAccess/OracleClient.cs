// Stand-in for Oracle.ManagedDataAccess (Oracle's ADO.NET client), which NuGet does not serve for net48.
// Compile-only use: it carries just the members SCADA.CommonLib's OracleDB/OracleHelper call. There is no
// Oracle wire protocol here, so opening a connection fails with a clear message; no Oracle server runs on
// this machine either.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Clob = 105,
        Date = 106,
        Decimal = 107,
        NVarchar2 = 119,
    }

    public sealed class OracleConnection : DbConnection
    {
        private ConnectionState state = ConnectionState.Closed;

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database => "";
        public override string DataSource => "";
        public override string ServerVersion => "";
        public override ConnectionState State => state;

        public override void ChangeDatabase(string databaseName) => throw NoClient();
        public override void Close() => state = ConnectionState.Closed;
        public override void Open() => throw NoClient();

        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (state != ConnectionState.Open)
            {
                throw new InvalidOperationException("Connection must be open.");
            }
            return new OracleTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

        internal static NotSupportedException NoClient()
        {
            return new NotSupportedException("Oracle client is not available in this build (Oracle.ManagedDataAccess stand-in).");
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private OracleConnection connection;
        private readonly IsolationLevel isolationLevel;

        internal OracleTransaction(OracleConnection connection, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            this.isolationLevel = isolationLevel;
        }

        public new OracleConnection Connection => connection;
        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => isolationLevel;
        public override void Commit() => connection = null;
        public override void Rollback() => connection = null;
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>No Oracle client here to bind the type for, so only the name is kept.</summary>
        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
        }

        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override int Size { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.Object;
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((System.Collections.ICollection)items).CopyTo(array, index);
        public override System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public OracleCommand() { }

        public int ArrayBindCount { get; set; }
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters => parameters;
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override int ExecuteNonQuery() => throw OracleConnection.NoClient();
        public override object ExecuteScalar() => throw OracleConnection.NoClient();
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw OracleConnection.NoClient();
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }
    }
}

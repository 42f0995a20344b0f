// SQL Server 的替身 (stand-in for SQL Server): a small ADO.NET provider that runs the project's T-SQL on SQLite.
// It is not SQL Server; it runs only what the project's SQL uses (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQL Server 替身的提供程序工厂 (DbProviderFactories 通过 Instance 取得)
    /// </summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    /// <summary>
    /// 连接：Data Source=SQLite 文件 (相对路径以程序目录为准)
    /// </summary>
    public sealed class StandInConnection : DbConnection
    {
        private string connectionString = "";
        internal SqliteConnection Sqlite;

        static StandInConnection()
        {
            TSqlFunctions.Register();
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }
        /// <summary>
        /// This is always empty here; SqlConnection.Database gives the name of the current
        /// database.
        /// </summary>
        public override string Database { get { return ""; } }
        public override string DataSource
        {
            get
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                object file;
                return builder.TryGetValue("Data Source", out file) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.ToString()) : "";
            }
        }
        public override string ServerVersion { get { return "15.0 (SQLite " + SqliteConnection.SQLiteVersion + ")"; } }
        public override ConnectionState State { get { return Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; } }
        /// <summary>
        /// This does nothing here, while SqlConnection switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }

        /// <summary>
        /// Each call opens a new SQLite connection and replaces Sqlite without checking State.
        /// SqlConnection.Open throws InvalidOperationException when the connection is already open.
        /// </summary>
        public override void Open()
        {
            Sqlite = new SqliteConnection("Data Source=" + DataSource + ";Version=3");
            Sqlite.Open();
            using (SqliteCommand cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS __Procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Body TEXT)", Sqlite))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SqlConnection.BeginTransaction starts a transaction and returns it, but here the
            // call always throws.
            throw new NotSupportedException("Use BEGIN TRANSACTION in the SQL text.");
        }

        protected override DbCommand CreateDbCommand()
        {
            StandInCommand cmd = new StandInCommand();
            cmd.Connection = this;
            return cmd;
        }
    }

    /// <summary>
    /// 命令：CommandType.Text 为 T-SQL 批处理，StoredProcedure 为过程名
    /// </summary>
    public sealed class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// The value is stored but never read. It starts at 0, whereas SqlCommand starts at 30
        /// seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel does nothing here, while SqlCommand tries to stop a running command. Every
        /// command here has already finished inside Run before any caller gets control back.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        private Session Run()
        {
            StandInConnection conn = DbConnection as StandInConnection;
            if (conn == null || conn.Sqlite == null)
                throw new InvalidOperationException("The connection is not open.");
            Session session = new Session(conn.Sqlite);
            session.Run(CommandText, CommandType == CommandType.StoredProcedure, parameters.Items);
            return session;
        }

        public override int ExecuteNonQuery()
        {
            return Run().Changed;
        }

        public override object ExecuteScalar()
        {
            List<DataTable> results = Run().Results;
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The behavior argument is ignored, so CommandBehavior.CloseConnection and SingleRow
            // have no effect. Every batch runs to its end and is buffered before the first row is
            // read, whereas a SqlDataReader streams rows from the server.
            List<DataTable> results = Run().Results;
            if (results.Count == 0)
                results.Add(new DataTable());
            return new DataTableReader(results.ToArray());
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        internal readonly List<StandInParameter> Items = new List<StandInParameter>();

        public override int Count { get { return Items.Count; } }
        public override object SyncRoot { get { return Items; } }
        public override int Add(object value) { Items.Add((StandInParameter)value); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { Items.Clear(); }
        public override bool Contains(object value) { return Items.Contains(value as StandInParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        public override int IndexOf(object value) { return Items.IndexOf(value as StandInParameter); }
        public override int IndexOf(string parameterName)
        {
            return Items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { Items.Insert(index, (StandInParameter)value); }
        public override void Remove(object value) { Items.Remove(value as StandInParameter); }
        public override void RemoveAt(int index) { Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { Items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return Items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { Items[index] = (StandInParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { Items[IndexOf(parameterName)] = (StandInParameter)value; }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }
}

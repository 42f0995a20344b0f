/*
 * Static gateway for SQL text and stored procedures. Each call opens a new connection from the
 * COSystem connection string, copies the ParameterList into the provider's own parameters, runs
 * one delegate that fills a DataTable or DataSet or calls ExecuteNonQuery, and closes the
 * connection. Run wraps all of this, so an exception becomes a ReturnCode with Code set to
 * FuncReturnCode.Error and the exception's Message instead of reaching the caller. On success Code
 * is the delegate's result: the rows filled for a query or the rows affected for an execute.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 数据访问：连接字符串 COSystem 及其 providerName 决定 ADO.NET 提供程序；出错时不抛出，返回 FuncReturnCode.Error
    /// </summary>
    public static class DataSource
    {
        /// <summary>
        /// 查询，第一个结果集写入 dt
        /// </summary>
        public static ReturnCode Query(string sql, ParameterList pl, DataTable dt)
        {
            // Fill returns the number of rows it added, which becomes rc.Code; dt is filled in
            // place.
            return Run(sql, CommandType.Text, pl, (factory, cmd) => Adapter(factory, cmd).Fill(dt));
        }

        /// <summary>
        /// 查询，所有结果集写入 ds
        /// </summary>
        public static ReturnCode Query(string sql, DataSet ds)
        {
            return QueryDataSet(sql, null, ds);
        }

        /// <summary>
        /// 带参数查询，所有结果集写入 ds
        /// </summary>
        public static ReturnCode QueryDataSet(string sql, ParameterList pl, DataSet ds)
        {
            return Run(sql, CommandType.Text, pl, (factory, cmd) => Adapter(factory, cmd).Fill(ds));
        }

        /// <summary>
        /// 执行，Code 为改变的行数
        /// </summary>
        public static ReturnCode Execute(string sql, ParameterList pl)
        {
            return Run(sql, CommandType.Text, pl, (factory, cmd) => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 执行存储过程，第一个结果集写入 dt
        /// </summary>
        public static ReturnCode RunProc(string procName, ParameterList pl, DataTable dt)
        {
            return Run(procName, CommandType.StoredProcedure, pl, (factory, cmd) => Adapter(factory, cmd).Fill(dt));
        }

        /// <summary>
        /// 执行存储过程，所有结果集写入 ds
        /// </summary>
        public static ReturnCode RunProc(string procName, ParameterList pl, DataSet ds)
        {
            return Run(procName, CommandType.StoredProcedure, pl, (factory, cmd) => Adapter(factory, cmd).Fill(ds));
        }

        /// <summary>
        /// 执行存储过程，Code 为改变的行数
        /// </summary>
        public static ReturnCode RunProc(string procName, ParameterList pl)
        {
            return Run(procName, CommandType.StoredProcedure, pl, (factory, cmd) => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 启动存储过程 (ExecuteNonQueryAsync)，不等待其结束
        /// </summary>
        public static void RunProcAsync(string procName, ParameterList pl)
        {
            // Nothing is returned: an exception while opening is discarded by the empty catch, and
            // the continuation closes the connection whether the procedure succeeded or failed.
            try
            {
                DbProviderFactory factory;
                DbCommand cmd = Open(procName, CommandType.StoredProcedure, pl, out factory);
                // Close runs only when the procedure finishes, so the connection stays open after
                // this method returns.
                cmd.ExecuteNonQueryAsync().ContinueWith(task => Close(cmd));
            }
            catch
            {
            }
        }

        private static DbDataAdapter Adapter(DbProviderFactory factory, DbCommand cmd)
        {
            DbDataAdapter adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            return adapter;
        }

        /// <summary>
        /// The provider comes from the connection string's providerName, so the same code works
        /// with any registered ADO.NET provider; if the COSystem entry is missing, settings is null
        /// and the exception that follows turns into an Error ReturnCode in Run.
        /// </summary>
        private static DbCommand Open(string sql, CommandType type, ParameterList pl, out DbProviderFactory factory)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["COSystem"];
            factory = DbProviderFactories.GetFactory(settings.ProviderName);
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = settings.ConnectionString;
            conn.Open();
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandType = type;
            if (pl != null)
            {
                // Only name, DbType, Size and Value are copied into the provider's parameter type,
                // so settings such as Direction or Precision on the SqlParameter are not passed
                // on.
                foreach (SqlParameter p in pl)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = p.ParameterName;
                    // DbType follows from the SqlDbType set earlier, e.g. NVarChar gives String
                    // and BigInt gives Int64.
                    parameter.DbType = p.DbType;
                    parameter.Size = p.Size;
                    parameter.Value = p.Value ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
            }
            return cmd;
        }

        private static void Close(DbCommand cmd)
        {
            // cmd is null when Open threw before returning, which Run passes straight through.
            if (cmd != null)
            {
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
        }

        private static ReturnCode Run(string sql, CommandType type, ParameterList pl, Func<DbProviderFactory, DbCommand, int> work)
        {
            ReturnCode rc = new ReturnCode();
            DbCommand cmd = null;
            try
            {
                DbProviderFactory factory;
                cmd = Open(sql, type, pl, out factory);
                rc.Code = work(factory, cmd);
            }
            catch (Exception ex)
            {
                // Error is -102, so callers compare Code with FuncReturnCode.Error rather than
                // testing for a negative value; ExecuteNonQuery may itself return -1.
                rc.Code = FuncReturnCode.Error;
                rc.Message = ex.Message;
            }
            finally
            {
                Close(cmd);
            }
            return rc;
        }
    }
}

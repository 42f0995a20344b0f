/*
 * Base for table classes that build INSERT, UPDATE or DELETE statements from whatever a caller has
 * placed in Parameters, each parameter name without its @ becoming a column. A caller fills
 * Parameters, and Conditions for an UPDATE or DELETE, then calls submit; the private Submit
 * generates the SQL, runs it through DataSource, clears both lists whatever the outcome, and on
 * success can add a System_Log row for the current user. Read helpers run plain SELECTs against
 * the table and report a row count or the highest ID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 业务基类：按 Parameters (列 = 参数名去掉 @) 及条件生成对 TableName 的 INSERT、UPDATE、DELETE
    /// </summary>
    public class BusinessBase
    {
        private readonly string tableName;
        /// <summary>
        /// State shared between filling and submitting, so one instance holds one pending statement
        /// at a time.
        /// </summary>
        private readonly ParameterList parameters = new ParameterList();

        public BusinessBase(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// 参数及条件，每次 submit 后清空
        /// </summary>
        public ParameterList Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// 提交：Insert 返回新记录的 ID，Update、Delete 返回改变的行数，异常时返回 -1
        /// </summary>
        public int submit(OperatorType operatorType)
        {
            return Submit(operatorType, null);
        }

        /// <summary>
        /// 提交并写一条 System_Log
        /// </summary>
        public int submit(OperatorType operatorType, LoggerType loggerType)
        {
            return Submit(operatorType, loggerType);
        }

        /// <summary>
        /// 执行查询，返回行数
        /// </summary>
        public int submit(string sql, OperatorType operatorType)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            // Rows are loaded only to be counted; an error gives -1, which sets it apart from the
            // 0 of an empty result.
            return rc.Code == FuncReturnCode.Error ? -1 : dt.Rows.Count;
        }

        /// <summary>
        /// 查询全部记录，返回行数
        /// </summary>
        public virtual int findAll()
        {
            return submit("SELECT * FROM " + TableName, OperatorType.Select);
        }

        /// <summary>
        /// 最大的 ID
        /// </summary>
        public long getMaxBusinessId()
        {
            DataTable dt = new DataTable();
            // ISNULL makes an empty table give 0 instead of NULL; the value is read, not reserved.
            DataSource.Query("SELECT ISNULL(MAX(ID),0) FROM " + TableName, null, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
        }

        private int Submit(OperatorType operatorType, LoggerType? loggerType)
        {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (SqlParameter p in parameters)
            {
                // Parameter @DepartmentName becomes column [DepartmentName]; for Update the pair
                // is [DepartmentName]=@DepartmentName, otherwise the column and value lists stay
                // aligned in parameter order.
                string column = "[" + p.ParameterName.TrimStart('@') + "]";
                columns.Append(columns.Length > 0 ? "," : "").Append(operatorType == OperatorType.Update ? column + "=" + p.ParameterName : column);
                values.Append(values.Length > 0 ? "," : "").Append(p.ParameterName);
            }
            // WHERE 1=1 lets every stored fragment begin with its own AND or OR; with no
            // conditions, an UPDATE or DELETE reaches every row of the table.
            string where = " WHERE 1=1" + string.Concat(parameters.Conditions);
            int result;
            try
            {
                if (operatorType == OperatorType.Insert)
                {
                    DataTable dt = new DataTable();
                    // The INSERT and SCOPE_IDENTITY() run as one batch on one connection, so the
                    // ID read back is the one this insert created.
                    ReturnCode rc = DataSource.Query("INSERT INTO " + TableName + " (" + columns + ") VALUES (" + values + ") \n SELECT SCOPE_IDENTITY()", parameters, dt);
                    // A failed query or an empty result gives -1; otherwise the first cell is read
                    // as an int.
                    result = rc.Code == FuncReturnCode.Error || dt.Rows.Count == 0 ? -1 : PublicFuction.CNullToInt(dt.Rows[0][0]);
                }
                else
                {
                    string sql = operatorType == OperatorType.Update
                        ? "UPDATE " + TableName + " SET " + columns + where
                        : "DELETE FROM " + TableName + where;
                    ReturnCode rc = DataSource.Execute(sql, parameters);
                    // Code holds ExecuteNonQuery's affected-row count, e.g. 0 when no row matched
                    // the conditions.
                    result = rc.Code == FuncReturnCode.Error ? -1 : rc.Code;
                }
            }
            finally
            {
                // Cleared in finally so a failed submit leaves nothing behind for the next
                // statement built on this instance.
                parameters.Clear();
                parameters.Conditions.Clear();
            }
            // Any result of 0 or more is logged, so an UPDATE that matched no rows is logged but a
            // -1 failure is not; the result of the log insert is not checked.
            if (result >= 0 && loggerType != null)
            {
                ParameterList log = new ParameterList();
                log.addParameter("@TableName", TableName);
                log.addParameter("@OperatorType", operatorType.ToString());
                // On a nullable with a value, ToString gives the enum name, e.g. "Edit".
                log.addParameter("@LoggerType", loggerType.ToString());
                log.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.Execute("INSERT INTO System_Log (TableName,OperatorType,LoggerType,UserID,LogTime) VALUES (@TableName,@OperatorType,@LoggerType,@UserID,GETDATE())", log);
            }
            return result;
        }
    }
}

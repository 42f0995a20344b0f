/*
 * Records that the signed-in user read one row of a given table, by inserting into Office_ReadLog
 * through BusinessBase's parameter list and insert submission.
 */
using System;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace AdministrationLib.Document
{
    /// <summary>
    /// 阅读记录 (Office_ReadLog)
    /// </summary>
    public class ReadLog : BusinessBase
    {
        public ReadLog() : base("Office_ReadLog")
        {
        }

        /// <summary>
        /// 记录当前用户阅读了该条数据，返回新记录的 ID (失败为负数)
        /// </summary>
        public long add(string dataTable, string cid)
        {
            Parameters.addParameter("@DataTable", dataTable);
            Parameters.addParameter("@CID", cid);
            // The reader and the read time come from the session user and the local clock, to the
            // second, not from the caller.
            Parameters.addParameter("@ReadUserID", SystemUsers.UserID.ToString());
            Parameters.addParameter("@ReadTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return submit(OperatorType.Insert);
        }
    }
}

/*
 * Pages through the read log of one mail by sending the mail ID, a status flag and paging values
 * to the stored procedure Office_Mail_ReadLog and returning whatever rows it fills into a new
 * DataTable.
 */
using System.Data;
using COSystemLib.Base;

namespace AdministrationLib.Mail
{
    /// <summary>
    /// 邮件业务操作
    /// </summary>
    public class ReadLog : COSystemLib.BusinessBase
    {
        public ReadLog()
            : base("Office_MailUser")
        {
        }

        /// <summary>
        ///  邮件查询
        /// </summary>
        /// <param name="ID">邮件ID</param>
        /// <param name="Flag">查询状态</param>
        /// <param name="Page">当前页码</param>
        /// <param name="PageSize">分页大小</param>
        /// <returns></returns>
        public DataTable Query(long ID, int Flag, int Page, int PageSize)
        {           
            ParameterList pl = new ParameterList();
            DataTable dt = new DataTable();
            // All four values are sent as BigInt, so the int arguments are widened; only the
            // procedure decides how Flag and the page numbers are applied.
            pl.addParameter("@MailID", SqlDbType.BigInt, 0, ID);
            pl.addParameter("@Flag", SqlDbType.BigInt, 0, Flag);
            pl.addParameter("@Page", SqlDbType.BigInt, 0, Page);
            pl.addParameter("@PageSize", SqlDbType.BigInt, 0, PageSize);

            COSystemLib.DataSource.RunProc("Office_Mail_ReadLog", pl, dt);
            return dt;
        }
    }
}

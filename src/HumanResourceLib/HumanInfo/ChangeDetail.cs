/*
 * Table class for HR_ChangeDetail that adds a lookup of the latest ChangeDate recorded for a user.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace HumanResourceLib.HumanInfo
{
    /// <summary>
    /// 人事异动 (HR_ChangeDetail)
    /// </summary>
    public class ChangeDetail : BusinessBase
    {
        public ChangeDetail() : base("HR_ChangeDetail")
        {
        }

        /// <summary>
        /// 用户最近一次部门异动的日期，没有时为 DateTime.MinValue
        /// </summary>
        public DateTime GetLastDepartmentChange(string userId)
        {
            ParameterList pl = new ParameterList();
            // A non-numeric userId becomes 0 through CNullToInt64, so the query runs for user 0.
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(userId));
            DataTable dt = new DataTable();
            DataSource.Query("Select Max(ChangeDate) From HR_ChangeDetail WITH(NOLOCK) Where UserID=@UserID", pl, dt);
            // MAX over no rows returns one row holding NULL, and a failed query leaves dt empty;
            // both give DateTime.MinValue.
            if (dt.Rows.Count == 0 || dt.Rows[0][0] is DBNull)
                return DateTime.MinValue;
            return Convert.ToDateTime(dt.Rows[0][0]);
        }
    }
}

/*
 * Looks up document kinds through the stored procedure Office_ResourceKind_Query, adding the
 * current user and a management level to the caller's conditions; the one-argument overload passes
 * isCommon 0.
 */
using System;
using System.Data;

namespace AdministrationLib.News
{
    /// <summary>
    /// 文档类型表格业务
    /// </summary>
    public class ResourceKind : COSystemLib.BusinessBase
    {

        public ResourceKind()
            : base("WEB_ResourceKind")
        {
        }

        public DataTable QueryKind(System.Collections.Hashtable ht)
        {
            return QueryKind(ht, 0);
        }

        /// <summary>
        /// 参照文档类别
        /// </summary>
        /// <param name="ht">参照检查</param>
        /// <param name="isCommon">是否直接调用--读取权限和是否共享</param>
        /// <returns>参照数据集</returns>
        public DataTable QueryKind(System.Collections.Hashtable ht, int isCommon)
        {
            COSystemLib.Ado.SystemParamValue svp = new COSystemLib.Ado.SystemParamValue();
            bool isComManage = svp.getParamValue("10000000", "203", 1).Equals("1");
            int manageLevel = 3;
            // isCommon 1 gives level 4 whatever the parameter; otherwise the parameter being
            // exactly "1" gives 1, any other value 3.
            if (isCommon == 1)
            {
                manageLevel = 4;
            }
            else
            {
                if (isComManage) { manageLevel = 1; }
            }
            if (ht["@UserID"] == null) ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            // Hashtable.Add throws if @ManageLevel is already present, so passing the same table
            // twice fails on the second call.
            ht.Add("@ManageLevel", manageLevel);
            COSystemLib.Base.ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            COSystemLib.DataSource.RunProc("Office_ResourceKind_Query", pl, dt);
            return dt;
        }
    }
}

/*
 * Looks up one value in System_ParamValue by type ID and value ID, with a second overload that
 * substitutes a numeric default when the lookup comes back empty.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统参数 (System_ParamValue)
    /// </summary>
    public class SystemParamValue
    {
        /// <summary>
        /// 参数值，没有时为 ""
        /// </summary>
        public string getParamValue(string paramTypeId, string paramValueId)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParamTypeID", paramTypeId);
            pl.addParameter("@ParamValueID", paramValueId);
            DataTable dt = new DataTable();
            // DataSource does not throw on a query error; it leaves dt empty, so a failure also
            // yields "".
            DataSource.Query("Select ParamValue From System_ParamValue WITH(NOLOCK) Where ParamTypeID=@ParamTypeID And ParamValueID=@ParamValueID", pl, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToStr(dt.Rows[0][0]) : "";
        }

        /// <summary>
        /// 参数值，没有时为默认值
        /// </summary>
        public string getParamValue(string paramTypeId, string paramValueId, int defaultValue)
        {
            string value = getParamValue(paramTypeId, paramValueId);
            // A stored empty or NULL ParamValue counts the same as a missing row, e.g. with
            // defaultValue 5 either case returns "5".
            return value.Equals("") ? defaultValue.ToString() : value;
        }
    }
}

/*
 * Turns a Hashtable of parameter names and values into a ParameterList for DataSource, either
 * doubling quotes in string values or keeping them as given, and copies the Code and Summary
 * columns of a result row into a ReturnCode.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace COSystemLib.Base
{
    /// <summary>
    /// 公共函数 (参数与结果)
    /// </summary>
    public class PublicFunction
    {
        /// <summary>
        /// Hashtable 转为参数列表，字符串值转义
        /// </summary>
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            return ToParameterList(ht, true);
        }

        /// <summary>
        /// Hashtable 转为参数列表，值不变
        /// </summary>
        public static ParameterList Hashtable2PlNoTrans(Hashtable ht)
        {
            return ToParameterList(ht, false);
        }

        private static ParameterList ToParameterList(Hashtable ht, bool trans)
        {
            ParameterList pl = new ParameterList();
            // Parameters come out in Hashtable enumeration order, not insertion order; they are
            // bound by name.
            foreach (DictionaryEntry entry in ht)
            {
                // Only string values become NVarChar parameters and, when trans is set, get their
                // quotes doubled; any other value, including null as DBNull, gets an SqlParameter
                // whose type is inferred from the value.
                if (entry.Value is string)
                    pl.addParameter(entry.Key.ToString(), trans ? PublicFuction.CStrToSqlStr((string)entry.Value) : (string)entry.Value);
                else
                    pl.Add(new SqlParameter(entry.Key.ToString(), entry.Value ?? DBNull.Value));
            }
            return pl;
        }

        /// <summary>
        /// 把结果行的 Code、Summary 写入 ReturnCode
        /// </summary>
        public static ReturnCode Data2Code(DataTable dt, ref ReturnCode rc)
        {
            // If dt is null, empty or has no Code column, rc comes back unchanged; rc is both
            // updated through ref and returned.
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("Code"))
            {
                rc.Code = PublicFuction.CNullToInt(dt.Rows[0]["Code"]);
                rc.Summary = PublicFuction.CNullToStr(dt.Rows[0]["Summary"]);
            }
            return rc;
        }
    }
}

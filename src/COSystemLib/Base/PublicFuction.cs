/*
 * Static conversions that turn database and form values into int, long or string, with 0 or "" for
 * null, DBNull and unparsable input, plus helpers that build SQL IN lists and write a JavaScript
 * alert into the current response.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;

namespace COSystemLib.Base
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public class PublicFuction
    {
        /// <summary>
        /// 转为 int；null、DBNull 或不能转换的为 0
        /// </summary>
        public static int CNullToInt(object value)
        {
            // In the default unchecked context, a long outside int range wraps instead of failing.
            return (int)CNullToInt64(value);
        }

        /// <summary>
        /// 转为 long；null、DBNull 或不能转换的为 0
        /// </summary>
        public static long CNullToInt64(object value)
        {
            decimal result;
            // Parsing goes through decimal so "12.7" and "1,234" are accepted; the cast truncates
            // toward zero ("12.7" gives 12, "-3.9" gives -3), and a number beyond long range
            // throws OverflowException.
            if (decimal.TryParse(CNullToStr(value), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return (long)result;
            return 0;
        }

        /// <summary>
        /// 转为字符串；null、DBNull 为 ""
        /// </summary>
        public static string CNullToStr(object value)
        {
            // The invariant culture makes numbers and dates convert the same way on any server
            // locale.
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SQL 字符串转义 (单引号加倍)
        /// </summary>
        public static string CStrToSqlStr(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 以","隔开的数字列表，非数字的去掉
        /// </summary>
        public static string FormatIN(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in (value ?? "").Split(','))
            {
                long id;
                // Items that fail long.TryParse are dropped and the rest are written from the
                // parsed value, e.g. " 3, x,07,4.5" gives "3,7"; null or empty input gives "".
                if (long.TryParse(part.Trim(), out id))
                    sb.Append(sb.Length > 0 ? "," : "").Append(id);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 以","隔开的字符串列表转为 'a','b'
        /// </summary>
        public static string FormatStrIN(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in (value ?? "").Split(','))
            {
                // Blank items are skipped and each kept item is trimmed, has its quotes doubled
                // and is wrapped, e.g. "a, O'Neil,," gives 'a','O''Neil'.
                if (part.Trim().Length > 0)
                    sb.Append(sb.Length > 0 ? "," : "").Append("'" + CStrToSqlStr(part.Trim()) + "'");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 向页面输出提示框
        /// </summary>
        public static void PopMsg(string msg)
        {
            // JavaScriptStringEncode escapes quotes, backslashes and line breaks so msg fits
            // inside the single-quoted alert argument; HttpContext.Current must be set, as there
            // is no null check.
            HttpContext.Current.Response.Write("<script type=\"text/javascript\">alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');</script>");
        }
    }
}

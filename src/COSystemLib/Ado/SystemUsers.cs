/*
 * Reads the signed-in user's ID from the current request's session, giving 0 outside a request or
 * without session state.
 */
using System.Web;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统用户
    /// </summary>
    public class SystemUsers
    {
        /// <summary>
        /// 当前登录用户 (Session["UserID"])，未登录为 0
        /// </summary>
        public static long UserID
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // CNullToInt64 also turns a missing or non-numeric UserID into 0.
                return context == null || context.Session == null ? 0 : PublicFuction.CNullToInt64(context.Session["UserID"]);
            }
        }
    }
}

/*
 * Marks a user's mobile push messages about one item as read by setting IsRead to 1 on each
 * System_MobileMsgPush row that matches the type ID, work ID and user ID.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 移动端推送消息 (System_MobileMsgPush)
    /// </summary>
    public class SystemMobileMsgPush
    {
        /// <summary>
        /// 该用户关于该事项的推送标记为已读
        /// </summary>
        public void SetPushMsgRead(int typeId, long workId, long userId)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@TypeID", SqlDbType.Int, 0, typeId);
            pl.addParameter("@WorkID", SqlDbType.BigInt, 0, workId);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
            DataSource.Execute("Update System_MobileMsgPush Set IsRead=1 Where TypeID=@TypeID And WorkID=@WorkID And UserID=@UserID", pl);
        }
    }
}

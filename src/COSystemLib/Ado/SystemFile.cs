/*
 * Issues the next attachment-group number from the System_FileNo counter, which is kept above
 * every FileID already stored in System_File.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 附件 (System_File)
    /// </summary>
    public class SystemFile
    {
        /// <summary>
        /// 新的附件组编号：System_File 及已发出编号 (System_FileNo) 中最大者 + 1，发出即记下，同时取号的用户不会拿到同一编号
        /// </summary>
        public long getFileId()
        {
            DataTable dt = new DataTable();
            // Example: if the largest FileID is 40 and the counter is 35, the counter is raised to
            // 40 and then incremented, and 41 is returned.
            DataSource.Query(@"Begin Transaction 
Declare @MaxID bigint 
Select @MaxID=IsNull(Max(FileID),0) From System_File WITH(NOLOCK) 
Update System_FileNo Set FileID=@MaxID Where FileID<@MaxID 
Update System_FileNo Set FileID=FileID+1 
Select FileID From System_FileNo 
Commit Transaction", null, dt);
            // No row gives 0.
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
        }
    }
}

/*
 * Reads announcement resources for the current user and marks them read. Query sends a
 * caller-built condition table to a stored procedure, always with the current user's ID.
 * getResource and getResourceAndNoAddHits run the same ad-hoc SQL, which returns a resource only
 * if the user may see it; only getResource also raises its hit counter. ReadAll feeds Query's rows
 * to the read-log writer of the Document namespace.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib.Base;
namespace AdministrationLib.News
{
    /// <summary>
    /// 文档类型表格业务
    /// </summary>
    public class Resource : COSystemLib.BusinessBase
    {
        
        public Resource()
            : base("WEB_Resource")
        {
        }

        /// <summary>
        /// 根据条件查询文档内容
        /// </summary>
        /// <param name="ht">查询条件</param>
        /// <returns></returns>
        public DataTable Query(Hashtable ht)
        {
            // Fills in the current user when the caller gave none; this writes into the caller's
            // Hashtable, and a key present with a null value makes Add throw because the key
            // already exists.
            if (ht["@UserID"] == null) ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);

            ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);

            DataTable dt = new DataTable();
            COSystemLib.DataSource.RunProc("Office_Resource_Query", pl, dt);
            return dt;
        }
        /// <summary>
        /// 获取指定公告资料，通过主键获取
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable getResource(long ID)
        {
            // The script first resolves the ResourceID behind row ID, then returns the row with
            // its creator name, this user's read count, date-only strings and labels for state 1,
            // 2 or 3. Status is normal when LimitDay is 0 or StartDate plus LimitDay days is not
            // before today: started 10 days ago with LimitDay 7 gives expired.
            string strSql = @"Declare @ResourceID bigint
Select @ResourceID=ResourceID From WEB_Resource  WITH(NOLOCK)  Where ID=@ID 
Select  
A.* ,B.UserName As CreateUserName,IsNull(R.ReadCount,0) As ReadCount,
CONVERT(VARCHAR(10),A.CreateDate,120) AS CDateTime,CONVERT(VARCHAR(10),A.StartDate,120) AS FStartData, 
 case when A.state=2 then '内网'
when A.state=1 then '外网' when A.state=3 then '内、外网' end AS TypeName, 
 case When A.LimitDay=0 Then '正常' when Convert(VARCHAR(10),DATEADD(day,A.LimitDay,A.StartDate),120)>=Convert(VARCHAR(10),getDate(),120) then '正常' else '过期' end as Status 
From WEB_Resource A WITH(NOLOCK) 
Left Join System_Users B WITH(NOLOCK)  On A.CreateBy=B.UserID 
Left Join (
	Select CID,Count(*) As ReadCount From Office_ReadLog WITH(NOLOCK) 
	Where DataTable='WEB_Resource' And ReadUserID=@UserID And CID=@ResourceID  
	Group By CID 
) R ON A.ResourceID=R.CID
Where 
A.ResourceID IN(
	Select A.RelateID From Office_RelateUser A WITH(NOLOCK) 
	Where  A.RelateID=@ResourceID And A.TableName='WEB_Resource' And 
	(
		A.TypeID=0
		Or (A.TypeID=1 And A.CID=@UserID)
		Or (A.TypeID=2 And A.CID IN(Select DepartmentID From System_Users  WITH(NOLOCK) Where UserID=@UserID))
		Or (A.TypeID=3 And A.CID IN(Select RoleID From System_RoleUser  WITH(NOLOCK) Where UserID=@UserID))
	)
Union  
Select ResourceID As RelateID From  WEB_Resource A  WITH(NOLOCK) 
Left Join Office_RelateUser B WITH(NOLOCK)  ON  B.TableName='WEB_Resource' And A.ResourceID=B.RelateID 
 Where B.ID Is Null And A.ID=@ID )
 And  A.ID =@ID 
If @@ROWCOUNT>0 
Update WEB_Resource Set Hits=IsNull(Hits,0)+1 Where ID=@ID 
";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            // A row comes back only if Office_RelateUser grants the resource to everyone (TypeID
            // 0), this user (1), the user's department (2) or one of the user's roles (3), or if
            // it has no relation rows; the Hits update runs only when the select returned a row.
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, COSystemLib.Ado.SystemUsers.UserID);
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            COSystemLib.DataSource.Query(strSql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 获取指定公告资料，通过主键获取
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable getResourceAndNoAddHits(long ID)
        {
            // Same SQL as getResource minus the trailing Hits update, so reading the row here
            // leaves the counter unchanged.
            string strSql = @"Declare @ResourceID bigint
Select @ResourceID=ResourceID From WEB_Resource  WITH(NOLOCK)  Where ID=@ID 
Select  
A.* ,B.UserName As CreateUserName,IsNull(R.ReadCount,0) As ReadCount,
CONVERT(VARCHAR(10),A.CreateDate,120) AS CDateTime,CONVERT(VARCHAR(10),A.StartDate,120) AS FStartData, 
 case when A.state=2 then '内网'
when A.state=1 then '外网' when A.state=3 then '内、外网' end AS TypeName, 
 case When A.LimitDay=0 Then '正常' when Convert(VARCHAR(10),DATEADD(day,A.LimitDay,A.StartDate),120)>=Convert(VARCHAR(10),getDate(),120) then '正常' else '过期' end as Status 
From WEB_Resource A WITH(NOLOCK) 
Left Join System_Users B WITH(NOLOCK)  On A.CreateBy=B.UserID 
Left Join (
	Select CID,Count(*) As ReadCount From Office_ReadLog WITH(NOLOCK) 
	Where DataTable='WEB_Resource' And ReadUserID=@UserID And CID=@ResourceID  
	Group By CID 
) R ON A.ResourceID=R.CID
Where 
A.ResourceID IN(
	Select A.RelateID From Office_RelateUser A WITH(NOLOCK) 
	Where  A.RelateID=@ResourceID And A.TableName='WEB_Resource' And 
	(
		A.TypeID=0
		Or (A.TypeID=1 And A.CID=@UserID)
		Or (A.TypeID=2 And A.CID IN(Select DepartmentID From System_Users  WITH(NOLOCK) Where UserID=@UserID))
		Or (A.TypeID=3 And A.CID IN(Select RoleID From System_RoleUser  WITH(NOLOCK) Where UserID=@UserID))
	)
Union  
Select ResourceID As RelateID From  WEB_Resource A  WITH(NOLOCK) 
Left Join Office_RelateUser B WITH(NOLOCK)  ON  B.TableName='WEB_Resource' And A.ResourceID=B.RelateID 
 Where B.ID Is Null And A.ID=@ID )
 And  A.ID =@ID 
";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, COSystemLib.Ado.SystemUsers.UserID);
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            COSystemLib.DataSource.Query(strSql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 全部标记为已读
        /// </summary>
        /// <returns></returns>
        public ReturnCode ReadAll()
        {
            ReturnCode rc = new ReturnCode();
            rc.Code = FuncReturnCode.Succeed;
            Hashtable Q = new Hashtable();
            // A very large page size with page 0 and IsRead 0 lets one Query call return up to
            // that many rows; Query adds the user ID itself.
            Q.Add("@PageSize", "9999999");
            Q.Add("@Page", 0);
            Q.Add("@IsRead", 0);
            DataTable dt = new Resource().Query(Q);
            try
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        //ID为新闻档案ID
                        long ID = PublicFuction.CNullToInt64(dr["ResourceId"].ToString());
                        // Each row's ResourceId, not its ID, is logged against WEB_Resource; a
                        // negative return sets Exception and stops the loop, and rows already
                        // logged stay logged.
                        long ReturnID = new Document.ReadLog().add("WEB_Resource", ID.ToString());
                        if (ReturnID < 0)
                        {
                            rc.Code = FuncReturnCode.Exception;
                            rc.Summary = "操作失败，执行脚本出错！";
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while logging becomes an Error code carrying its message; one
                // thrown by the Query call above is outside the try and reaches the caller.
                rc.Code = FuncReturnCode.Error;
                rc.Summary = "操作失败，原因：" + ex.Message + "！";
            }
            return rc;
        }
    }
}

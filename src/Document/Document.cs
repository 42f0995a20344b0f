/*
 * Reads and writes office documents stored in Office_Document for the user of the current web
 * request. The read methods either build T-SQL text or call search procedures, and each returns a
 * DataTable. The write methods insert or update the document row and record its recipients. One
 * pair of Send and Edit overloads writes recipients inline into Office_RelateUser under shared RID
 * groups. The other pair hands the recipient lists to Office_Document_Send_InsertUser. Every write
 * then clears cached page-document entries. Most methods read
 * HttpContext.Current.Session["UserID"], so they must run inside a request that has a session.
 */
namespace AdministrationLib.Document
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Web;
    using COSystemLib;
    using COSystemLib.Ado;
    using COSystemLib.Base;
    using COSystemLib.Tools.NSCache;
    using COSystemLib.Tools.NSCache.CacheKey;
    using HumanResourceLib.HumanInfo;

    /// <summary>
    /// Business object bound to the Office_Document table; delete and update work through the
    /// Parameters and submit members inherited from BusinessBase.
    /// </summary>
    public class Document : BusinessBase
    {
        /// <summary>
        /// Hands the table name to BusinessBase, which the inherited Parameters and submit used by
        /// delete and update rely on.
        /// </summary>
        public Document() : base("Office_Document")
        {
        }

        /// <summary>
        /// Increments the document's hit counter; IsNull turns a NULL counter into 1 instead of
        /// leaving it NULL.
        /// </summary>
        public void Hits(long ID)
        {
            string Sql = " Update Office_Document Set Hits=IsNull(Hits,0)+1 Where ID=" + ID;
            // With a logged-in user, a second statement is added to the same batch. It marks that
            // user's pending time messages of this type for this document as woken and read, so
            // viewing the document clears its reminder. Without a user only the counter changes.
            if (HttpContext.Current.Session["UserID"] != null)
            {
                Sql = Sql + @" 
 Update System_TimeMessage 
 Set IsWake=1,IsRead=1,Remark=IsNull(Remark,'')+'浏览发文后取消提醒' 
 Where ToUserID=" + HttpContext.Current.Session["UserID"].ToString() + @"  
And TypeID='10052010' And WorkID=" + ID + @" And (IsNull(IsWake,0)=0 Or IsNull(IsRead,0)=0  )   
";
            }
            DataSource.Execute(Sql, null);
        }

        /// <summary>
        /// Marks every unread received document as read by the current user. It fetches them
        /// through queryMyReceive and writes a ReadLog entry per row. A negative ReadLog result
        /// stops the loop with an Exception code, and rows logged before it stay logged. An
        /// exception inside the loop yields an Error code carrying the message.
        /// </summary>
        public ReturnCode ReadAll()
        {
            ReturnCode rCode = new ReturnCode();
            rCode.Code = FuncReturnCode.Succeed;
            Hashtable ht = new Hashtable();
            // The values are strings or ints, but queryMyReceive sends every one as VarChar; a
            // page size this large makes page 0 cover all unread documents.
            ht.Add("@PageSize", "9999999");
            ht.Add("@Page", 0);
            ht.Add("@IsRead", 0);
            // queryMyReceive swallows its own errors and returns an empty table, in which case
            // ReadAll logs nothing and still reports Succeed.
            DataTable dt = new Document().queryMyReceive(ht);
            try
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        long ID = PublicFuction.CNullToInt64(dr["ID"].ToString());
                        long ReturnID = new ReadLog().add("Office_Document", ID.ToString());
                        if (ReturnID < 0)
                        {
                            rCode.Code = FuncReturnCode.Exception;
                            rCode.Summary = "操作失败，执行脚本出错！";
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                rCode.Code = FuncReturnCode.Error;
                rCode.Summary = "操作失败，原因：" + ex.Message + "！";
            }
            return rCode;
        }

        /// <summary>
        /// Recomputes FileNum for every document that shares this file group. For FileID 5 on a
        /// document whose DocFileID is 8, files under 5 and under 8 are counted. That count is
        /// written to each document whose FileID or DocFileID is 5.
        /// </summary>
        public void SetFileNum(long FileID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"Declare @FileNum int ,@FileID bigint 
Select @FileID=" + FileID + @" 
 Select @FileNum=Count(*) From System_File WITH(NOLOCK) Where FileID =@FileID or FileID in (select DocFileID from Office_Document WITH(NOLOCK) where FileID=@FileID) or FileID in (select FileID from Office_Document WITH(NOLOCK) where DocFileID=@FileID )
  Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where FileID=@FileID or DocFileID=@FileID 
");
            DataSource.Execute(sb.ToString(), null);
        }

        /// <summary>
        /// Home-page list of documents received by the session user, with the sender name, class
        /// name and the user's own read count. A document qualifies through a chief or minor relate
        /// row naming the user (TypeID 1) or one of the user's departments (TypeID 2), primary or
        /// extra. Documents the user deleted, documents deleted on the sending side that the user
        /// never read, and documents with Status 0 or NULL are excluded.
        /// </summary>
        public DataTable HomeMyReceive(string Condition, int Num)
        {
            string TopStr = "";
            // Num 5 gives " Top 5 ", and zero or a negative Num returns all rows.
            if (Num > 0)
            {
                TopStr = " Top " + Num.ToString() + " ";
            }
            string Sql = " Declare @UserID bigint,@DepartmentID bigint \r\nSet @UserID=" + HttpContext.Current.Session["UserID"].ToString() + @"
Select " + TopStr + @" A.*,U.UserName As SendUserName,
MR.MyReadNum, 
P.ParamValueName As ClassName 
From Office_Document A WITH(NOLOCK) 
Left Join System_ParamValue P WITH(NOLOCK) On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
Left Join System_Users U WITH(NOLOCK) On A.CreateUserID=U.UserID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS MyReadNum From Office_ReadLog WITH(NOLOCK) 
Where DataTable='Office_Document' And ReadUserID=@UserID 
Group by CID  
) MR On A.ID=MR.CID 
Where
 A.ID IN(
Select RelateID From Office_RelateUser WITH(NOLOCK) 
Where 
	TableName in ('Office_Document_C','Office_Document_M') 
	And 
	(
		(TypeID=1 And CID=@UserID)
		Or 
		(TypeID=2 And CID IN(Select DepartmentID From System_Users WITH(NOLOCK) Where UserID=@UserID  Union select DepartmentID from System_UserDepartment where UserID=@UserID))
	)
)
And A.ID Not IN (
     Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document' And  UserID=@UserID 
 Union 
     Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document_Send' And CID Not IN(Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID  ) 
) 
And IsNull(A.Status,0) Not IN (0)

";
            // Condition is appended straight after the last predicate, so it must start with a
            // conjunction such as "And" and be valid SQL.
            if (Condition != null)
            {
                Sql += Condition;
            }
            // When the setting read with key 10052002 and default "1" is "1", documents sent to
            // the user's current primary department are dropped if their SendDate is before the
            // date of the user's last department change. DateDiff(d, SendDate, changeDate) is 1
            // when the change came one day after sending, so that document is excluded.
            if (new SystemParamValue().getParamValue("10052002", "1").Equals("1"))
            {
                Sql = Sql +
                      @" And A.ID Not IN( 
     Select A.ID From Office_Document A Where A.ID IN( Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=2 And CID IN(Select DepartmentID From System_Users Where UserID=@UserID) )      And  DateDiff(d,A.SendDate,'" + (new ChangeDetail().GetLastDepartmentChange(HttpContext.Current.Session["UserID"].ToString())).ToString("yyyy-MM-dd") + @"')>0 ";
                // Closes the Not IN subquery opened just above.
                Sql += ") \r\n";
            }
            Sql += " Order By A.ID Desc ";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        public DataTable HomeMyReceive(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList parameters = new ParameterList();
                IDictionaryEnumerator enumerator = ht.GetEnumerator();
                while (enumerator.MoveNext())
                {

                    parameters.addParameter(enumerator.Key.ToString(), SqlDbType.VarChar, 2000, enumerator.Value.ToString());

                }
                parameters.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("Office_Document_HomeSearch", parameters, dt);
                return dt;
            }
            catch
            {
                return dt;
            }
        }
        public DataTable queryMyReceive(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList parameters = new ParameterList();
                IDictionaryEnumerator enumerator = ht.GetEnumerator();
                while (enumerator.MoveNext())
                {

                    parameters.addParameter(enumerator.Key.ToString(), SqlDbType.VarChar, 2000,PublicFuction.CStrToSqlStr(enumerator.Value.ToString()));

                }
                parameters.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("Office_Document_Search", parameters, dt);
                return dt;
            }
            catch
            {
                return dt;
            }
        }
        public DataTable queryMyReceive(string Condition)
        {
            // A document reaches the user through four routes. A direct user row matches on its
            // own. A department row counts only when the document has no post rows, and a post row
            // counts only when it has no department rows. When the document targets both, the user
            // must match the post and the department. Targeting department 7 and post 3 admits a
            // user in 7 with post 3 but not one in 7 with post 4.
            string Sql = @" Declare @UserID bigint,@DepartmentID bigint 
 Declare @DeptId  varchar(20),	@PostId  varchar(20) 
Select @DeptId=DepartmentID,@PostId=ISNULL(post,'0') from System_Users with (nolock) where UserID=" + SystemUsers.UserID + @" 
Set @UserID=" + HttpContext.Current.Session["UserID"].ToString() + @"
Select A.*,U.UserName As SendUserName,
R.ReadNum as ReadNum,MR.MyReadNum,IsNull(DC.CommentNum,0) As CommentNum,IsNull(DCR.NotCommentReadNum,0) As NotCommentReadNum, 
P.ParamValueName As ClassName,D.DepartmentName SendDepartmentName,D.AncestorName As SendAncestorName 
From Office_Document A WITH(NOLOCK) 
Left Join System_ParamValue P WITH(NOLOCK) On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
Left Join System_Users U WITH(NOLOCK) On A.CreateUserID=U.UserID 
Left Join System_Department D WITH(NOLOCK) On U.DepartmentID=D.DepartmentID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS ReadNum From Office_ReadLog WITH(NOLOCK) 
     Where DataTable='Office_Document' 
     Group by CID  
) R On A.ID=R.CID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS MyReadNum From Office_ReadLog WITH(NOLOCK) 
     Where DataTable='Office_Document' And ReadUserID=@UserID 
     Group by CID  
) MR On A.ID=MR.CID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS CommentNum From Office_Comment WITH(NOLOCK) 
     Where TableName='Office_Document'  
     Group by CID  
) DC On A.ID=DC.CID 
Left Join (
	Select A.CID,Count(*) As NotCommentReadNum From Office_Comment  A WITH(NOLOCK)		
	Left Join (
		Select * From Office_Readlog WITH(NOLOCK) 
			Where DataTable='Office_Comment' And ReadUserID=@UserID
		) B On A.ID=B.CID
	Where A.TableName='Office_Document'  
		And B.ID Is Null
		Group by A.CID
) DCR On A.ID=DCR.CID
Where
 A.ID IN(
 Select RelateID From Office_RelateUser  WITH(NOLOCK) Where TableName IN ('Office_Document_C','Office_Document_M') And TypeID=1 And CID=@UserID 
Union 
select RelateID from Office_RelateUser WITH(NOLOCK) where 
TypeID=2 and CID=@DeptId and  TableName IN ('Office_Document_C','Office_Document_M') and RelateID not in (select RelateID from Office_RelateUser WITH(NOLOCK) where TypeID=3)
Union 
select RelateID from Office_RelateUser WITH(NOLOCK) where 
TypeID=3 and CID=@PostId and  TableName IN ('Office_Document_C','Office_Document_M') and RelateID not in (select RelateID from Office_RelateUser WITH(NOLOCK) where TypeID=2)
Union 
select RelateID from Office_RelateUser WITH(NOLOCK) where 
TypeID=3 and CID=@PostId and  TableName IN ('Office_Document_C','Office_Document_M') and RelateID in (select RelateID from Office_RelateUser WITH(NOLOCK) where TypeID=2 and CID=@DeptId)
     )
 And A.ID Not IN (
     Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document' And  UserID=@UserID 
     Union 
     Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document_Send' And CID Not IN(Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID  ) 
 ) 
And IsNull(A.Status,0) Not IN (0)

";
            // Condition is appended raw after the Status predicate, so it must begin with "And".
            if (Condition != null)
            {
                Sql += Condition;
            }
            if (new SystemParamValue().getParamValue("10052002", "1").Equals("1"))
            {
                ChangeDetail changeDetail = new ChangeDetail();
                DateTime dTime = changeDetail.GetLastDepartmentChange(HttpContext.Current.Session["UserID"].ToString());
                // A date whose year is 1900 or earlier, or is 9999, skips the department-change
                // filter entirely.
                if (dTime.Year > 1900 && dTime.Year < 9999)
                {
                    // The correlated Not Exists drops A when it was sent to the user's current
                    // primary department with a SendDate before the change date. This is the same
                    // rule HomeMyReceive applies with Not IN.
                    Sql = Sql +
                          @" And Not Exists ( 
     Select 1 From Office_Document AA Where Exists(
		    Select 1 From Office_RelateUser WITH(NOLOCK) Where TypeID=2 
							And Exists( 
									Select 1 From System_Users 
									Where UserID=@UserID And DepartmentID=Office_RelateUser.CID 
  						)
					And AA.ID=RelateID
				)  
         And  DateDiff(d,AA.SendDate,'" + dTime.ToString("yyyy-MM-dd") + @"')>0          And A.ID=AA.ID
";
                    // Closes the Not Exists opened above.
                    Sql += ") \r\n";
                }
            }
            // Newest SendDate first, with ID breaking ties between documents sent on the same
            // date.
            Sql += " Order By A.SendDate Desc,A.ID Desc ";

            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }
        public DataTable Send(Hashtable ht)
        {
            if (ht["@UserID"] == null) ht.Add("@UserID", SystemUsers.UserID);
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            DataSource.RunProc("Office_Document_Send_Search", pl,dt);
            return dt;
        }

        /// <summary>
        /// Lists all documents not deleted on the sending side, with no recipient filter. Each row
        /// carries total reads, the comment count, the session user's unread comment count, and the
        /// class and kind names. The kind joins on ParamValue rather than ParamValueID.
        /// </summary>
        public DataTable query(string Condition)
        {
            string Sql = @"Declare @UserID bigint 
Set @UserID=" + HttpContext.Current.Session["UserID"].ToString() + @"
 Select A.*,
IsNull(R.ReadNum,0) as ReadNum, IsNull(DC.CommentNum,0) CommentNum, 
 IsNull(DCR.NotCommentReadNum,0) As NotCommentReadNum,U.UserName SendUserName,
P.ParamValueName As ClassName, 
P1.ParamValueName As KindName 
From Office_Document A WITH(NOLOCK) 
Left Join System_Users U On A.CreateUserID=U.UserID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS ReadNum From Office_ReadLog WITH(NOLOCK) 
Where DataTable='Office_Document' 
Group by CID  
) R On A.ID=R.CID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS CommentNum From Office_Comment WITH(NOLOCK) 
Where TableName='Office_Document'  
Group by CID  
) DC On A.ID=DC.CID 
Left Join System_ParamValue P WITH(NOLOCK) On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
Left Join System_ParamValue P1 WITH(NOLOCK) On A.KindID=P1.ParamValue And P1.ParamTypeID='10052008' 
 Left Join ( 
	Select A.CID,Count(*) As NotCommentReadNum From Office_Comment A WITH(NOLOCK)	 
		Where A.TableName='Office_Document'  
			And Not Exists( 
				Select 1 From Office_Readlog WITH(NOLOCK)  
					Where DataTable='Office_Comment' And ReadUserID=@UserID  
						And CID=A.ID 
				)			 
			Group by A.CID 
	) DCR On A.ID=DCR.CID 
where Not Exists (
  Select 1 From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document_Send' And A.ID =CID 
) 
";
            // Appended after the Not Exists clause, so Condition must begin with "And".
            if (Condition != null)
            {
                Sql += Condition;
            }

            Sql += " Order By A.ID Desc ";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Sends a document in one transactional batch. It inserts the row, then gives the chief
        /// recipients (C) and the minor recipients (M) their own new RID group in
        /// Office_RelateUser. It recomputes FileNum, stores the group ids on the document and
        /// selects the new ID. Notifications follow when requested, and cached page-document
        /// entries are cleared.
        /// </summary>
        public ReturnCode Send(Hashtable ht, string Cuserid, string Cdepartmentid, string Muserid, string Mdepartmentid, out long ID)
        {
            List<string> paras = new List<string>();
            // The cache key prefix collected here is removed with DeleteLike once the write has
            // run.
            paras.Add(KeyRule.GenKey(SystemCacheKey.PageDocuments));

            ID = 0;
            // CreateUserID defaults to the session user. CreateDate is always added, so ht must
            // not already hold it, because Hashtable.Add throws on a duplicate key.
            if (!ht.ContainsKey("CreateUserID"))
            {
                ht.Add("CreateUserID", HttpContext.Current.Session["UserID"].ToString());
            }
            ht.Add("CreateDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Quotes are stripped and the list is split on commas: "'12','15'" becomes 12 and 15.
            // A null list gives one empty entry, which the insert loops skip.
            string[] sCU = (Cuserid == null ? "" : Cuserid.Replace("'", "")).Split(',');
            string[] sCD = (Cdepartmentid == null ? "" : Cdepartmentid.Replace("'", "")).Split(',');
            string[] sMU = (Muserid == null ? "" : Muserid.Replace("'", "")).Split(',');
            string[] sMD = (Mdepartmentid == null ? "" : Mdepartmentid.Replace("'", "")).Split(',');
            ReturnCode rCode = new ReturnCode();
            StringBuilder sbFiledNames = new StringBuilder();
            StringBuilder sbFiledValues = new StringBuilder();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(@"Begin Transaction 
Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Insert Into Office_Document
(");
            // Names and values are appended in the same enumeration, so the columns line up even
            // though Hashtable order is unspecified. Empty values become NULL.
            IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                sbFiledNames.Append("[" + PublicFuction.CStrToSqlStr(enumerator.Key.ToString()) + "],");
                if (!enumerator.Value.ToString().Equals(""))
                {
                    sbFiledValues.Append("'" + PublicFuction.CStrToSqlStr(enumerator.Value.ToString()) + "',");
                }
                else
                {
                    sbFiledValues.Append("NULL,");
                }
            }
            if (!sbFiledNames.ToString().Equals(""))
            {
                // Substring drops the trailing comma; ht always holds at least CreateDate here, so
                // the lists are never empty.
                sbSQL.Append(sbFiledNames.ToString().Substring(0, sbFiledNames.ToString().Length - 1) + @"
)Values(
" + sbFiledValues.ToString().Substring(0, sbFiledValues.ToString().Length - 1) + ")\r\n");
            }
            // SCOPE_IDENTITY returns the id from this insert. With a current maximum RID of 40,
            // every chief row shares group 41.
            sbSQL.Append(@"Select @ID=SCOPE_IDENTITY() 
Select @RID_C=IsNull(Max(RID),0)+1 From Office_RelateUser 
");
            for (int i = 0; i < sCU.Length; i++)
                if (!sCU[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'1','" + sCU[i] + "') \r\n");
                }
            for (int i = 0; i < sCD.Length; i++)
                if (!sCD[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'2','" + sCD[i] + "') \r\n");
                }


            // Allocated after the chief rows are inserted, so the minor group becomes 42 in that
            // example. If no chief rows were written it is also 41, and @RID_C is then zeroed
            // below.
            sbSQL.Append(@"Select @RID_M=IsNull(Max(RID),0)+1 From Office_RelateUser 
");
            for (int i = 0; i < sMU.Length; i++)
                if (!sMU[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'1','" + sMU[i] + "') \r\n");
                }
            for (int i = 0; i < sMD.Length; i++)
                if (!sMD[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'2','" + sMD[i] + "') \r\n");
                }

            // Counts the files under the new document's FileID and DocFileID and stores the total
            // in FileNum.
            sbSQL.Append(@"Declare @FileNum int 
 Select @FileNum=Count(*) From System_File WITH(NOLOCK) Where (FileID IN(Select FileID From Office_Document Where ID=@ID ) or FileID IN (Select DocFileID From Office_Document Where ID=@ID )) 
  Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where ID=@ID 
");
            // A role with no recipient rows gets 0, so the document never points at an empty
            // group.
            sbSQL.Append(@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser WITH(NOLOCK) Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
");
            // If the document row is missing, its relate rows are removed and 0 is selected
            // instead of the ID.
            sbSQL.Append(@"IF Exists(Select ID From Office_Document WITH(NOLOCK) Where ID=@ID )
Begin 
Update Office_Document 
Set ChiefRelateUser=@RID_C,MinorRelateUser=@RID_M 
Where ID=@ID 
End 
Else
Begin
Delete Office_RelateUser 
Where RelateID=@ID And TableName in ('Office_Document_C','Office_Document_M') 

Delete Office_Document Where ID=@ID 
Set @ID=0 
 End
Select @ID 
" + " Commit Transaction");
            DataTable dt = new DataTable();
            rCode = DataSource.Query(sbSQL.ToString(), null, dt);
            // ID stays 0 when the batch returns no rows.
            if (dt.Rows.Count > 0)
            {
                ID = PublicFuction.CNullToInt64(dt.Rows[0][0]);
                // Notifications are sent only when both TimeMsg and Status are the string "1".
                if (ht["TimeMsg"] != null && ht["TimeMsg"].ToString().Equals("1") && ht["Status"] != null && ht["Status"].ToString().Equals("1"))
                {
                    SendTimeMessage(ID);
                }
            }
            try
            {
                // Cache failures are ignored so that they do not change the returned code.
                if (CacheManage.isCacheEnabled)
                {

                    CacheManage.DeleteLike(paras);
                }
            }
            catch { }
            return rCode;
        }

        /// <summary>
        /// Rewrites a document and its recipients in one transaction. Each role keeps its existing
        /// RID group, or gets Max(RID)+1 when it has none. The group is emptied and refilled from
        /// the new lists, and then the field updates from ht are applied.
        /// </summary>
        public ReturnCode Edit(Hashtable ht, string Cuserid, string Cdepartmentid, string Muserid, string Mdepartmentid, long ID)
        {
            List<string> paras = new List<string>();
            paras.Add(KeyRule.GenKey(SystemCacheKey.PageDocuments));
            string[] sCU = (Cuserid == null ? "" : Cuserid.Replace("'", "")).Split(',');
            string[] sCD = (Cdepartmentid == null ? "" : Cdepartmentid.Replace("'", "")).Split(',');
            string[] sMU = (Muserid == null ? "" : Muserid.Replace("'", "")).Split(',');
            string[] sMD = (Mdepartmentid == null ? "" : Mdepartmentid.Replace("'", "")).Split(',');
            ReturnCode rCode = new ReturnCode();
            StringBuilder sbFiledNames = new StringBuilder();
            StringBuilder sbSQL = new StringBuilder();

            // ChiefRelateUser of NULL or 0 means the document has no chief group yet, so a new one
            // is allocated before the old rows are deleted.
            sbSQL.Append(@"Begin Transaction 
Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Select @ID=ID,@RID_C=ChiefRelateUser,@RID_M=MinorRelateUser From Office_Document Where ID=" + ID.ToString() + @" 
IF (IsNull(@RID_C,0)=0) Select @RID_C=IsNull(Max(RID),0)+1 From Office_RelateUser 
Delete Office_RelateUser Where RID=@RID_C 
");
            for (int i = 0; i < sCU.Length; i++)
                if (!sCU[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'1','" + sCU[i] + "') \r\n");
                }
            for (int i = 0; i < sCD.Length; i++)
                if (!sCD[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'2','" + sCD[i] + "') \r\n");
                }

            // The minor group is allocated after the chief inserts, so a newly allocated id cannot
            // equal the chief group.
            sbSQL.Append(@"IF (IsNull(@RID_M,0)=0) Select @RID_M=IsNull(Max(RID),0)+1 From Office_RelateUser 
Delete Office_RelateUser Where RID=@RID_M 
");
            for (int i = 0; i < sMU.Length; i++)
                if (!sMU[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'1','" + sMU[i] + "') \r\n");
                }
            for (int i = 0; i < sMD.Length; i++)
                if (!sMD[i].Trim().Equals(""))
                {
                    sbSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'2','" + sMD[i] + "') \r\n");
                }


            // Column names go in bracketed as given. Quotes in values are doubled, and blank or
            // whitespace-only values are set to NULL.
            IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                sbFiledNames.Append("\n [" + enumerator.Key.ToString() + "]=");
                if (!enumerator.Value.ToString().Trim().Equals(""))
                {
                    sbFiledNames.Append("'" + enumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    sbFiledNames.Append("Null,");
                }
            }
            if (!sbFiledNames.ToString().Equals(""))
            {
                sbSQL.Append("Update Office_Document Set ");
                sbSQL.Append(sbFiledNames.ToString().Substring(0, sbFiledNames.ToString().Length - 1) + @" 
 Where ID=" + ID + @" 
");
            }
            sbSQL.Append(@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
");
            sbSQL.Append(@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
");
            // The group ids are written back, and @ID selected, only when neither group holds rows
            // of another document. This Select is the batch's only result row.
            sbSQL.Append(@"IF Not Exists(Select RID From Office_RelateUser Where RID=@RID_C And RelateID Not IN(@ID) UNION Select RID From Office_RelateUser Where RID=@RID_M And RelateID Not IN(@ID)  )
Begin 
Update Office_Document 
Set ChiefRelateUser=@RID_C,MinorRelateUser=@RID_M 
Where ID=@ID 
Select @ID 
End 
");
            // Besides recounting files, this clears recipients' deletions of the document, so it
            // reappears in their received lists.
            sbSQL.Append(@"
Declare @FileNum int 
 Select @FileNum=Count(*) From System_File Where (FileID IN(Select FileID From Office_Document Where ID=@ID ) or FileID IN(Select DocFileID From Office_Document Where ID=@ID )) 
  Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where ID=@ID 


Delete Office_UserDelete Where TableName='Office_Document' And CID=@ID 
");
            sbSQL.Append("Commit Transaction");
            DataTable dt = new DataTable();
            rCode = DataSource.Query(sbSQL.ToString(), null, dt);
            // A row exists only when the group check above passed, so notifications depend on it
            // as well as on TimeMsg and Status.
            if (dt.Rows.Count > 0)
            {
                if (ht["TimeMsg"] != null && ht["TimeMsg"].ToString().Equals("1") && ht["Status"] != null && ht["Status"].ToString().Equals("1"))
                {
                    SendTimeMessage(ID);
                }
            }
            try
            {
                if (CacheManage.isCacheEnabled)
                {

                    CacheManage.DeleteLike(paras);
                }
            }
            catch { }
            return rCode;
        }

        /// <summary>
        /// Runs Office_Document_ToMessage for the document as the current user; Data2Code turns the
        /// procedure's result table into the returned code.
        /// </summary>
        public ReturnCode SendTimeMessage(long ID)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            parms.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            ReturnCode rcode = DataSource.RunProc("Office_Document_ToMessage", parms, dt);
            PublicFunction.Data2Code(dt, ref rcode);
            return rcode;
        }

        public ReturnCode CommentMessage(long ID,string type)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            parms.addParameter("@TypeName", type);
            parms.addParameter("@FromUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            ReturnCode rcode = DataSource.RunProc("Office_Comment_ToMessage", parms, dt);
            PublicFunction.Data2Code(dt, ref rcode);
            return rcode;
        }


        /// <summary>
        /// CNullToInt64 turns Id into a number before it enters the condition; the return value is
        /// whatever submit reports for the delete.
        /// </summary>
        public int delete(String Id)
        {

            this.Parameters.addConditions("AND", "Id=" + PublicFuction.CNullToInt64(Id));
            return this.submit(OperatorType.Delete);
        }

        /// <summary>
        /// Only arguments that are not null become parameters, so a null argument is simply not
        /// sent in the update.
        /// </summary>
        public int update(String DocCode, String Title, String Content, String ClassID, String FileID, String ChiefRelateUser, String ChiefRelateUserName, String MinorRelateUser, String MinorRelateUserName, String SendOrg, String SendDate, String ValidData, String Status, String Id)
        {
            if (DocCode != null) this.Parameters.addParameter("@DocCode", DocCode);
            if (Title != null) this.Parameters.addParameter("@Title", Title);
            if (Content != null) this.Parameters.addParameter("@Content", Content);
            if (ClassID != null) this.Parameters.addParameter("@ClassID", ClassID);
            if (FileID != null) this.Parameters.addParameter("@FileID", FileID);
            if (ChiefRelateUser != null) this.Parameters.addParameter("@ChiefRelateUser", ChiefRelateUser);
            if (ChiefRelateUserName != null) this.Parameters.addParameter("@ChiefRelateUserName", ChiefRelateUserName);
            if (MinorRelateUser != null) this.Parameters.addParameter("@MinorRelateUser", MinorRelateUser);
            if (MinorRelateUserName != null) this.Parameters.addParameter("@MinorRelateUserName", MinorRelateUserName);
            if (SendOrg != null) this.Parameters.addParameter("@SendOrg", SendOrg);
            if (SendDate != null) this.Parameters.addParameter("@SendDate", SendDate);
            // ValidData is always sent: a null or empty argument sends a null parameter instead of
            // being skipped.
            if (ValidData != null && !ValidData.Equals("")) this.Parameters.addParameter("@ValidData", ValidData); else this.Parameters.addParameter("@ValidData", null);
            if (Status != null) this.Parameters.addParameter("@Status", Status);

            this.Parameters.addConditions("AND", "Id=" + PublicFuction.CNullToInt64(Id));
            return this.submit(OperatorType.Update, LoggerType.Edit);
        }
        /// <summary>
        /// Inserts the document without a transaction and returns its new ID. Recipients for users,
        /// departments and posts are then handed to InsertSendUsers with IsEdit 0. CreateUserID is
        /// always added here, so ht must not contain it.
        /// </summary>
        public ReturnCode Send(Hashtable ht, string Cuserid, string Cdepartmentid, string Cpostid, string Muserid, string Mdepartmentid, string Mpostid, out long ID)
        {
            List<string> paras = new List<string>();
            paras.Add(KeyRule.GenKey(SystemCacheKey.PageDocuments));

            ID = 0;
            ht.Add("CreateUserID", HttpContext.Current.Session["UserID"].ToString());
            ht.Add("CreateDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            ReturnCode rCode = new ReturnCode();
            StringBuilder sbFiledNames = new StringBuilder();
            StringBuilder sbFiledValues = new StringBuilder();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(@"Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Insert Into Office_Document
(");
            IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                sbFiledNames.Append("[" + PublicFuction.CStrToSqlStr(enumerator.Key.ToString()) + "],");
                if (!enumerator.Value.ToString().Equals(""))
                {
                    sbFiledValues.Append("'" + PublicFuction.CStrToSqlStr(enumerator.Value.ToString()) + "',");
                }
                else
                {
                    sbFiledValues.Append("NULL,");
                }
            }
            if (!sbFiledNames.ToString().Equals(""))
            {
                sbSQL.Append(sbFiledNames.ToString().Substring(0, sbFiledNames.ToString().Length - 1) + @"
)Values(
" + sbFiledValues.ToString().Substring(0, sbFiledValues.ToString().Length - 1) + ")\r\n");
            }
            sbSQL.Append(@"Select @ID=SCOPE_IDENTITY() 
");
            sbSQL.Append(@" Select @ID 
");
            DataTable dt = new DataTable();
            rCode = DataSource.Query(sbSQL.ToString(), null, dt);
            if (dt.Rows.Count > 0)
            {
                ID = PublicFuction.CNullToInt64(dt.Rows[0][0]);
                // TimeMsg and Status go to the procedure as integers (via CNullToInt); this
                // overload does not call SendTimeMessage itself.
                InsertSendUsers(ID, Cuserid, Cdepartmentid, Cpostid, Muserid, Mdepartmentid, Mpostid, PublicFuction.CNullToInt(ht["TimeMsg"]), PublicFuction.CNullToInt(ht["Status"]), 0);
            }
            try
            {
                if (CacheManage.isCacheEnabled)
                {

                    CacheManage.DeleteLike(paras);
                }
            }
            catch { }
            return rCode;
        }

        /// <summary>
        /// Comma lists are passed whole as VarChar with size -1 for the procedure to expand. The
        /// result of RunProcAsync is not used, so the calling Send or Edit returns only the outcome
        /// of its own insert or update.
        /// </summary>
        private void InsertSendUsers(long DocumentID, string CUserID, string CDepartmentID, string CPostId, string MUserID, string MDepartmentID, string MPostId, int TimeMsg, int Status, int IsEdit) {
            ParameterList parms = new ParameterList();
            parms.addParameter("@DocumentID", SqlDbType.BigInt, 0,  DocumentID);
            parms.addParameter("@CUserID", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(CUserID));
            parms.addParameter("@CDepartmentID", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(CDepartmentID));
            parms.addParameter("@CPostId", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(CPostId));
            parms.addParameter("@MUserID", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(MUserID));
            parms.addParameter("@MDepartmentID", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(MDepartmentID));
            parms.addParameter("@MPostId", SqlDbType.VarChar, -1,  PublicFuction.CNullToStr(MPostId));
            parms.addParameter("@TimeMsg", SqlDbType.Int,0,  TimeMsg);
            parms.addParameter("@Status", SqlDbType.Int, 0,  Status);
            parms.addParameter("@IsEdit", SqlDbType.Int, 0,  IsEdit);
            parms.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProcAsync("Office_Document_Send_InsertUser", parms);
        }

        public ReturnCode Edit(Hashtable ht, string Cuserid, string Cdepartmentid, string Cpostid, string Muserid, string Mdepartmentid, string Mpostid, long ID)
        {
            List<string> paras = new List<string>();
            paras.Add(KeyRule.GenKey(SystemCacheKey.PageDocuments));
            ReturnCode rCode = new ReturnCode();
            StringBuilder sbFiledNames = new StringBuilder();
            StringBuilder sbSQL = new StringBuilder();

            sbSQL.Append(@" 
Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Select @ID=ID,@RID_C=ChiefRelateUser,@RID_M=MinorRelateUser From Office_Document Where ID=" + ID.ToString() + @" 
");
            IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Same name/value building as the other Edit: quotes in values are doubled, and
                // blank or whitespace-only values become NULL.
                sbFiledNames.Append("\n [" + enumerator.Key.ToString() + "]=");
                if (!enumerator.Value.ToString().Trim().Equals(""))
                {
                    sbFiledNames.Append("'" + enumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    sbFiledNames.Append("Null,");
                }
            }
            if (!sbFiledNames.ToString().Equals(""))
            {
                sbSQL.Append("Update Office_Document Set ");
                sbSQL.Append(sbFiledNames.ToString().Substring(0, sbFiledNames.ToString().Length - 1) + @" 
 Where ID=" + ID + @" 
");
            }
            sbSQL.Append(@" Select @ID 
 ");
            DataTable dt = new DataTable();
            rCode = DataSource.Query(sbSQL.ToString(), null, dt);
            if (dt.Rows.Count > 0)
            {
                InsertSendUsers(ID, Cuserid, Cdepartmentid, Cpostid, Muserid, Mdepartmentid, Mpostid, PublicFuction.CNullToInt(ht["TimeMsg"]), PublicFuction.CNullToInt(ht["Status"]), 1);
            }
            try
            {
                if (CacheManage.isCacheEnabled)
                {

                    CacheManage.DeleteLike(paras);
                }
            }
            catch { }
            return rCode;
        }
    }
}

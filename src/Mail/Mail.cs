using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;

using COSystemLib.Ado;
using COSystemLib.Base;

namespace AdministrationLib.Mail
{
    /// <summary>
    /// 邮件操作类
    /// </summary>
    public class Mail : COSystemLib.BusinessBase
    {
        /// <summary>
        /// 邮件类构造函数
        /// </summary>
        public Mail()
            : base("Office_Mail")
        {
        }

        /// <summary>
        /// 新用户补充全员邮件的收件记录
        /// </summary>
        /// <returns>ReturnCode(执行结果)</returns>
        public ReturnCode NewUserReadAll()
        {
            // The backfill runs only for a user with no Office_MailUser rows at all, adding a row
            // for every active mail sent to all staff. Once any row exists, calling it again does
            // nothing.
            string tSql = @"
IF Not Exists(Select Top 1 1 From Office_MailUser WITH(NOLOCK) Where UserID=@UserID )  
Begin  
 Insert Into Office_MailUser(MailID,UserID)   
 Select ID,@UserID From Office_Mail A WITH(NOLOCK) Where A.Status=1 And (A.MainUser=0 OR A.MinorUser=0) 
End  
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, COSystemLib.Ado.SystemUsers.UserID);
            return COSystemLib.DataSource.Execute(tSql, pl);
        }

        /// <summary>
        /// 增加1点击量
        /// </summary>
        /// <param name="ID"></param>
        public void Hits(long ID)
        {
            // This increments Office_Document, not Office_Mail.
            string tSql = " Update Office_Document Set Hits=IsNull(Hits,0)+1 Where ID=" + ID;
            // The reminder is cleared only when the session holds a user ID. Without one only the
            // hit count changes.
            if (HttpContext.Current.Session["UserID"] != null)
            {
                tSql = tSql + @" 
 Update System_TimeMessage 
 Set IsWake=1,IsRead=1,Remark=IsNull(Remark,'')+'浏览发文后取消提醒' 
 Where ToUserID=" + HttpContext.Current.Session["UserID"].ToString() + @"  
And TypeID='10052010' And WorkID=" + ID + @" And (IsNull(IsWake,0)=0 Or IsNull(IsRead,0)=0  )   
";
            }
            COSystemLib.DataSource.Execute(tSql, null);
        }

        public void SetFileNum(long FileID)
        {
            System.Text.StringBuilder tSql = new System.Text.StringBuilder();
            // Recounts files for FileID and writes the count to every document sharing it. No
            // files gives 0.
            tSql.Append(@"Declare @FileNum int ,@FileID bigint 
Select @FileID=" + FileID + @" 
 Select @FileNum=Count(1) From System_File WITH(NOLOCK) Where FileID =@FileID
  Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where FileID=@FileID 
");
            COSystemLib.DataSource.Execute(tSql.ToString(), null);
        }


        /// <summary>
        /// 首页我的邮件
        /// </summary>
        /// <returns>DataTable(邮件数据列表)</returns>
        public DataTable HomeMyReceive(System.Collections.Hashtable ht)
        {
            DataTable oT = new DataTable();

            // Each Hashtable key is used as the parameter name as given, typed varchar(2000). Any
            // exception is swallowed and the table is returned as it stands, so a failure looks
            // like no results.
            try
            {
                ParameterList pl = new ParameterList();
                IDictionaryEnumerator htEnum = ht.GetEnumerator();
                while (htEnum.MoveNext())
                {
                    pl.addParameter(htEnum.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, htEnum.Value.ToString());
                }
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                COSystemLib.DataSource.RunProc("Office_Mail_HomeSearch", pl, oT);
                return oT;
            }
            catch
            {
                return oT;
            }
        }

        /// <summary>
        /// 查询所有邮件（查询所有记录）
        /// </summary>
        /// <returns>DataTable(邮件数据列表)</returns>
        public DataTable Query(System.Collections.Hashtable ht)
        {
            DataTable oT = new DataTable();

            // Values pass through CStrToSqlStr first. As above, an exception returns the table as
            // it stands.
            try
            {
                ParameterList pl = new ParameterList();
                IDictionaryEnumerator htEnum = ht.GetEnumerator();
                while (htEnum.MoveNext())
                {
                    pl.addParameter(htEnum.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, COSystemLib.Base.PublicFuction.CStrToSqlStr(htEnum.Value.ToString()));
                }
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                COSystemLib.DataSource.RunProc("Office_Mail_Search", pl, oT);
                return oT;
            }
            catch
            {
                return oT;
            }
        }

        /// <summary>
        /// 查询所有已发邮件
        /// </summary>
        /// <param name="ht">查询条件</param>
        /// <returns>DataTable(邮件数据列表)</returns>
        public DataTable SendSearch(System.Collections.Hashtable ht)
        {
            DataTable oT = new DataTable();

            try
            {
                ParameterList pl = new ParameterList();
                IDictionaryEnumerator htEnum = ht.GetEnumerator();
                while (htEnum.MoveNext())
                {
                    pl.addParameter(htEnum.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, COSystemLib.Base.PublicFuction.CStrToSqlStr(htEnum.Value.ToString()));
                }
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                COSystemLib.DataSource.RunProc("Office_Mail_SendSearch", pl, oT);
                return oT;
            }
            catch
            {
                return oT;
            }
        }


        /// <summary>
        /// 评论后取消相关通知提醒
        /// </summary>
        /// <param name="MailID"></param>
        /// <returns></returns>
        public ReturnCode CommentToSendUser(long MailID)
        {
            Hashtable ht = new Hashtable();
            ht.Add("@MailID", MailID);
            ht.Add("@UserID", SystemUsers.UserID);

            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable oT = new DataTable();
            ReturnCode oRc = COSystemLib.DataSource.RunProc("Office_Mail_CommentToSendUser", pl, oT);
            // Data2Code folds the procedure's result rows into the return code.
            oRc = PublicFunction.Data2Code(oT, ref oRc);

            return oRc;
        }

        /// <summary>
        /// 查看邮件
        /// </summary>
        /// <param name="ID">邮件编号</param>
        /// <returns></returns>
        public DataTable Read(long ID)
        {
            StringBuilder tSql = new StringBuilder();
            // Step one: @Mail gets the ID only if the mail is active (Status=1) and the current
            // user is either a listed recipient or covered by an all-staff flag of 0 on MainUser
            // or MinorUser. Everything below branches on whether this table is empty.
            tSql.Append(@"Declare @Mail Table (ID bigint) 
Insert Into  @Mail(ID) 
Select A.ID From Office_Mail A with (nolock) 
 Where Exists(
	Select 1 From (
     Select MailID As ID From Office_MailUser with (nolock) Where UserID=@UserID and MailID=@ID 
	    Union 
     Select ID From Office_Mail with (nolock) Where MainUser=0  and ID=@ID 
	    Union 
		Select ID From Office_Mail with (nolock) Where MinorUser=0 and ID=@ID 
		) R Where R.ID=A.ID 
	)
	And A.Status=1 And A.ID=@ID 
");
            // A visible mail comes back with ShowType 1. Otherwise the Else branch returns it with
            // ShowType 0, and only to its creator, with no read recorded. Anyone else gets no
            // rows.
            tSql.Append(@"IF Exists(Select 1 From @Mail ) 
Begin 
  Select A.*,P.ParamValueName SendTagName, U.UserName SendUserName,D.DepartmentName,D.AncestorName,1 ShowType From Office_Mail A with (nolock) 
 Left Join System_Users U with (nolock) On A.CreateUserID=U.UserID 
 Left Join System_ParamValue P with (nolock) ON P.ParamTypeID='10052201' And A.SendTag=P.ParamValueID 
 Left Join System_Department D with (nolock) On U.DepartmentID=D.DepartmentID 
     Where Exists(Select 1 From @Mail M Where M.ID=A.ID) 
");
            // For a visible mail the read is recorded. An existing recipient row has NewComment
            // cleared, ReadCount raised and its first ReadTime kept; otherwise a row is inserted,
            // which is how all-staff readers get one. Mail ReadCount counts distinct readers while
            // Hits counts every view, so three users reading four times in total give ReadCount 3
            // and Hits up by 4.
            tSql.Append(@"IF Exists(Select Top 1 1 From Office_MailUser with (nolock) Where MailID=@ID And UserID=@UserID )
Update Office_MailUser WITH(ROWLOCK) Set NewComment=0,ReadCount=IsNull(ReadCount,0)+1,LastReadTime=GetDate(),ReadTime=(Case When ReadTime Is Null Then GetDate() Else ReadTime End) 
Where MailID=@ID And UserID=@UserID 
Else 
Insert Into Office_MailUser(MailID,UserID,ReadCount,ReadTime,LastReadTime)
  Select @ID,@UserID,1,GetDate(),GetDate() From Office_Mail with (nolock) Where ID=@ID 
 Declare @ReadCount int 
Select @ReadCount=Count(1) From (Select Distinct UserID From Office_MailUser with (nolock) Where MailID=@ID And ReadCount>0) A 
Update Office_Mail WITH(ROWLOCK) Set Hits=IsNull(Hits,0)+1,ReadCount=IsNull(@ReadCount,0) Where ID=@ID 
End 
Else 
Begin 
Select A.*,P.ParamValueName SendTagName,U.UserName SendUserName ,D.DepartmentName,D.AncestorName,0 ShowType From Office_Mail A with (nolock) 
Left Join System_Users U with (nolock) On A.CreateUserID=U.UserID 
 Left Join System_Department D with (nolock) On U.DepartmentID=D.DepartmentID 
 Left Join System_ParamValue P with (nolock) ON P.ParamTypeID='10052201' And A.SendTag=P.ParamValueID 
 Where A.ID=@ID  And A.CreateUserID=@UserID End 
");
            // The mail reminder of type 100522, the type Edit creates, is cleared whether or not
            // the mail was visible. An existing ReadDateTime is kept.
            tSql.Append(@"IF EXISTS(SELECT 1 FROM System_TimeMessage with (nolock) WHERE ToUserID=@UserID AND TypeID='100522' AND IsRead=0 AND WorkID=CONVERT(VARCHAR(50),@ID)) 
Begin 
 UPDATE System_TimeMessage WITH(ROWLOCK) SET IsRead=1,IsWake=1,Remark='浏览邮件后取消提醒', 
 ReadDateTime=(Case When ReadDateTime Is Null Then getDate() Else ReadDateTime End) 
 WHERE ToUserID=@UserID AND TypeID='100522' AND IsRead=0 AND WorkID=CONVERT(VARCHAR(50),@ID) 
END 
");

            ParameterList pl = new ParameterList();
            DataTable oT = new DataTable();
            pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
            COSystemLib.DataSource.Query(tSql.ToString(), pl, oT);


            //推送-已阅读件
            new SystemMobileMsgPush().SetPushMsgRead(3, ID, COSystemLib.Ado.SystemUsers.UserID);


            return oT;
        }

        /// <summary>
        /// 所有邮件标记为已读
        /// </summary>
        /// <returns>ReturnCode(消息对象)</returns>
        public ReturnCode ReadAll()
        {
            // Marks mail read by calling Read on each unread mail from Query (@IsRead=0, one page
            // of up to 9,999,999 rows). It stops at the first mail Read returns no rows for and
            // reports Exception. Mails handled before that point stay read.
            COSystemLib.Base.ReturnCode oRc = new ReturnCode();
            oRc.Code = FuncReturnCode.Succeed;
            Hashtable ht = new Hashtable();
            ht.Add("@PageSize", "9999999");
            ht.Add("@Page", 0);
            ht.Add("@IsRead", 0);
            DataTable oT = new Mail().Query(ht);
            try
            {
                if (oT != null && oT.Rows.Count > 0)
                {
                    for (int i = 0; i < oT.Rows.Count; i++)
                    {
                        DataRow row = oT.Rows[i];
                        long ID = PublicFuction.CNullToInt64(row["ID"].ToString());
                        DataTable oT2 = new Mail().Read(ID);
                        if (oT2 == null || oT2.Rows.Count == 0)
                        {
                            oRc.Code = FuncReturnCode.Exception;
                            oRc.Summary = "操作失败，邮件不存在或已删除！";
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                oRc.Code = FuncReturnCode.Error;
                oRc.Summary = "操作失败，原因：" + ex.Message + "！";
            }
            return oRc;
        }

        /// <summary>
        /// 查询一条邮件
        /// </summary>
        /// <param name="ID">邮件编号</param>
        /// <returns>DataTable（邮件对象）</returns>
        public DataTable GetMail(long ID)
        {
            // Only the creator gets a row. For anyone else the table is empty.
            string tSql = @"Select A.*,U.UserName SendUserName From Office_Mail A  WITH(NOLOCK)  
Left Join System_Users U  WITH(NOLOCK)  On A.CreateUserID=U.UserID  Where A.ID=@ID  And A.CreateUserID=@UserID  
";
            ParameterList pl = new ParameterList();
            DataTable oT = new DataTable();
            pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
            COSystemLib.DataSource.Query(tSql, pl, oT);
            return oT;
        }

        /// <summary>
        /// 查询收件用户 1=主送 2=抄送
        /// </summary>
        /// <param name="MailID">邮件编号</param>
        /// <param name="TypeID">收件方式</param>
        /// <returns></returns>
        public DataTable MailUser(long MailID, int TypeID)
        {
            // TypeID 1 is main and 2 is copy. Rows come back in insertion order.
            string tSql = @"Select A.UserID,U.UserName From Office_MailUser A  WITH(NOLOCK)  
 Left Join System_Users U  WITH(NOLOCK) on A.UserID=U.UserID 
 Where MailID=@MailID And TypeID=@TypeID  Order By A.ID 
";
            ParameterList pl = new ParameterList();
            DataTable oT = new DataTable();
            pl.addParameter("@MailID", System.Data.SqlDbType.BigInt, 0, MailID);
            pl.addParameter("@TypeID", System.Data.SqlDbType.BigInt, 0, TypeID);
            COSystemLib.DataSource.Query(tSql, pl, oT);
            return oT;
        }
        /// <summary>
        /// 判断用户是否包括在内
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="MainUser"></param>
        /// <returns></returns>
        private bool SendUserExists(string UserID, string[] MainUser)
        {
            // The comparison is exact and ordinal, so " 5" does not match "5".
            for (int i = 0; i < MainUser.Length; i++)
            {
                if (UserID.Equals(MainUser[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 添加邮件
        /// </summary>
        /// <param name="ht">添加参数</param>
        /// <returns>发送结果</returns>
        public ReturnCode Send(System.Collections.Hashtable ht, out long ID)
        {
            ID = 0;
            //添加发送人
            if (ht["CreateUserID"] == null)
            {
                ht.Add("CreateUserID", SystemUsers.UserID);
            }

            //收件人
            string[] MainUser = (ht["MainUserID"] == null ? string.Empty : ht["MainUserID"].ToString()).Split(',');
            //调件人
            string[] MinorUser = (ht["MinorUserID"] == null ? string.Empty : ht["MinorUserID"].ToString()).Split(',');
            //抄件人需去掉收件人
            string[] ToUsers = MinorUser.Except(MainUser).ToArray();

            // MainUser and MinorUser are recomputed below as flag columns. Recipients are read
            // only from MainUserID and MinorUserID.
            if (ht["MainUser"] != null)
            {
                ht.Remove("MainUser");
            }
            if (ht["MinorUser"] != null)
            {
                ht.Remove("MinorUser");
            }

            int LastType = 0;
            long SourceMailID = 0;
            int Status = PublicFuction.CNullToInt(ht["Status"]);
            // SourceMailID is read only together with LastType. LastType is removed so it is not
            // inserted as a column of the new mail.
            if (ht["LastType"] != null)
            {
                LastType = PublicFuction.CNullToInt(ht["LastType"]);
                SourceMailID = ht["SourceMailID"] != null ? PublicFuction.CNullToInt64(ht["SourceMailID"]) : 0;
                ht.Remove("LastType");
            }

            //附件传递
            if (ht["FileID"] == null)
                ht.Add("FileID", (new SystemFile()).getFileId());

            DataTable tT = new DataTable();
            // This runs before the insert so FileCount can be stored. The current user's
            // unattached files (FileID<=0) are moved onto this mail's FileID and then counted. A
            // FileCount supplied by the caller is kept.
            COSystemLib.DataSource.Query("Update System_File Set FileID=" + PublicFuction.CNullToInt64(ht["FileID"]) + " Where FileID<=0 And CreateUserID=" + SystemUsers.UserID + @" 
 Select Count(1) As FileCount From System_File A WITH(NOLOCK) Where FileID=" + PublicFuction.CNullToInt64(ht["FileID"]), null, tT);
            int FileCount = 0;
            if (ht["FileCount"] == null && tT.Rows.Count > 0)
            {
                FileCount = PublicFuction.CNullToInt(tT.Rows[0][0]);
                ht.Add("FileCount", FileCount);
            }

            int MainCount = 0;
            int MinorCount = 0;
            string MainUserFlag = "NULL";
            string MinorUserFlag = "NULL";

            ArrayList list = new System.Collections.ArrayList();

            // An ID of 0 means all staff and only sets the flag. Every other non-empty ID counts
            // as an explicit recipient.
            for (int i = 0; i < MainUser.Length; i++)
            {
                if (!string.IsNullOrEmpty(MainUser[i]))
                {
                    if (MainUser[i] == "0")
                    {
                        MainUserFlag = "0";
                    }
                    else
                    {
                        list.Add("(1,@ID," + MainUser[i] + ")");
                        MainCount++;
                    }

                }
            }
            // ToUsers comes from Except, which also drops duplicates. MainUserID 3,5 and
            // MinorUserID 5,7,7 leave only 7 as a copy recipient.
            for (int i = 0; i < ToUsers.Length; i++)
            {
                if (!string.IsNullOrEmpty(ToUsers[i]) && !SendUserExists(ToUsers[i], MainUser))
                {
                    if (ToUsers[i] == "0")
                    {
                        MinorUserFlag = "0";
                    }
                    else
                    {
                        list.Add("(2,@ID," + ToUsers[i] + ")");
                        MinorCount++;
                    }

                }
            }
           

            // Stored flags are 1 or 2 when explicit recipients exist, else 0 for all staff, else
            // the text NULL, which the value loop writes as SQL NULL.
            ht.Add("MainUser", MainCount > 0 ? "1" : MainUserFlag);
            ht.Add("MinorUser", MinorCount > 0 ? "2" : MinorUserFlag);

            ReturnCode oRc = new ReturnCode();
            StringBuilder tSql1 = new StringBuilder();
            StringBuilder tSql2 = new StringBuilder();
            StringBuilder tSql = new StringBuilder();

            tSql.Append(@"Begin Transaction 
Declare @ID bigint  
Insert Into Office_Mail
(");
            // Column and value lists are built in one pass over the Hashtable, so they stay
            // aligned even though Hashtable order is unspecified. A blank value or the text NULL
            // becomes SQL NULL, GetDate() in any case is emitted unquoted, and anything else is
            // quoted.
            IDictionaryEnumerator htEnum = ht.GetEnumerator();
            while (htEnum.MoveNext())
            {
                tSql1.Append("[" + PublicFuction.CStrToSqlStr(htEnum.Key.ToString()) + "],");
                if (!string.IsNullOrEmpty(htEnum.Value.ToString()))
                {
                    if (htEnum.Value.ToString().Equals("NULL"))
                        tSql2.Append("NULL,");
                    else if (htEnum.Value.ToString().Equals("GetDate()", StringComparison.OrdinalIgnoreCase))
                    {
                        tSql2.Append(htEnum.Value.ToString() + ",");
                    }
                    else
                    {
                        tSql2.Append("'" + PublicFuction.CStrToSqlStr(htEnum.Value.ToString()) + "',");
                    }

                }
                else
                    tSql2.Append("NULL,");
            }
            if (!tSql1.ToString().Equals(""))
            {
                tSql.Append(tSql1.ToString().Substring(0, tSql1.ToString().Length - 1) + "\n)Values(\n" + tSql2.ToString().Substring(0, tSql2.ToString().Length - 1) + ")\n");
            }
            tSql.Append("Select @ID=SCOPE_IDENTITY() \n");
            tSql.AppendLine("\n Commit Transaction");
            // The new ID is selected only when positive. An empty result leaves ID at 0, which
            // skips the source update and recipient insertion.
            tSql.AppendLine("IF(@ID>0)");
            tSql.AppendLine("Begin");
            tSql.Append("Select @ID \n");
            tSql.AppendLine("End");

            DataTable oT = new DataTable();
            oRc = COSystemLib.DataSource.Query(tSql.ToString(), null, oT);
            if (oT.Rows.Count > 0)
            {
                ID = PublicFuction.CNullToInt64(oT.Rows[0][0]);
            }
            if (ID > 0)
            {
                // The source mail's LastType changes only after the new mail exists, and only when
                // Status is above 0.
                if (LastType > 0 && SourceMailID > 0 && Status > 0)
                {
                    COSystemLib.DataSource.Execute("Update Office_Mail Set LastType=" + LastType + " Where ID=" + SourceMailID + @" 
", null);
                }


                // Recipient rows are built from the raw MainUserID and MinorUserID strings, not
                // from the lists filtered above.
                InsertSendUsers(ID, PublicFuction.CNullToStr(ht["MainUserID"]), PublicFuction.CNullToStr(ht["MinorUserID"]), PublicFuction.CNullToStr(ht["TimeMsg"]), PublicFuction.CNullToStr(ht["Status"]), PublicFuction.CNullToStr(ht["Title"].ToString()));
            }
            return oRc;
        }
        /// <summary>
        /// The loop runs as many times as the longer batch list, and the shorter side sends an
        /// empty string. BatchNo starts at 1. The call's return value is not checked, so a failed
        /// batch leaves Send's result unchanged.
        /// </summary>
        private void InsertSendUsers(long MailID, string MainUserID, string MinorUserID, string TimeMsg, string Status, string Title)
        {
            string[] mArr = SplitStr(MainUserID, 10000);
            string[] cArr = SplitStr(MinorUserID, 10000);

            for (int i = 0; i < mArr.Length || i < cArr.Length; i++)
            {
                ParameterList pl = new ParameterList();
                pl.addParameter("@MailID", System.Data.SqlDbType.BigInt, 0, MailID);
                pl.addParameter("@MainUserID", System.Data.SqlDbType.VarChar, -1, i < mArr.Length ? mArr[i] : "");
                pl.addParameter("@MinorUserID", System.Data.SqlDbType.VarChar, -1, i < cArr.Length ? cArr[i] : "");
                pl.addParameter("@BatchNo", (i + 1).ToString());
                pl.addParameter("@TimeMsg", System.Data.SqlDbType.BigInt, 0, TimeMsg);
                pl.addParameter("@Status", System.Data.SqlDbType.BigInt, 0, Status);
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, COSystemLib.Ado.SystemUsers.UserID);
                pl.addParameter("@Title", System.Data.SqlDbType.VarChar, -1, Title != null ? PublicFuction.CStrToSqlStr(Title) : string.Empty);
                COSystemLib.DataSource.RunProcAsync("Office_Mail_Send_InsertUser", pl);
            }
        }
        /// <summary>
        /// Example: 25,000 IDs with Len 10000 give ceiling(2.5)=3 parts holding 10,000, 10,000 and
        /// 5,000 IDs. An empty string still yields one empty part, because Split returns one
        /// element.
        /// </summary>
        public string[] SplitStr(string Str, int Len = 10000)
        {
            var strList = Str.Split(',');
            string[] sArray = new string[int.Parse(Math.Ceiling(strList.Length * 1.0 / Len).ToString())];
            for (int i = 0; i < sArray.Length; i++)
            {
                sArray[i] = string.Join(",", strList.Skip(i * Len).Take(Len).ToList());
            }
            return sArray;

        }

        /// <summary>
        /// Rows are grouped into INSERT statements of at most 500 rows, under SQL Server's limit of
        /// 1,000 rows per VALUES list. Example: 1,203 rows give statements of 500, 500 and 203.
        /// </summary>
        private string GetInsertSql(System.Collections.ArrayList list)
        {
            StringBuilder value = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            int num = 0;
            for (int i = 0; i < list.Count; i++)
            {
                num++;
                string temp = list[i].ToString();
                // A comma follows each row except the 500th of a batch and the last row overall.
                if (i < list.Count - 1)
                {
                    if (num < 500)
                    {
                        temp = temp + ",";
                    }
                }
                sb.AppendLine(temp);
                if (num == 500)
                {
                    value.AppendLine("Insert Into Office_MailUser(TypeID,MailID,UserID)values");
                    value.AppendLine(sb.ToString());
                    sb = new StringBuilder();
                    num = 0;
                }
            }
            if (num != 0)
            {
                value.AppendLine("Insert Into Office_MailUser(TypeID,MailID,UserID)values");
                value.AppendLine(sb.ToString());
            }
            return value.ToString();
        }
        /// <summary>
        /// 修改邮件
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Edit(System.Collections.Hashtable ht, long ID)
        {
            //收件人
            string mailUser = ht["MainUser"] != null ? ht["MainUser"].ToString().Trim() : string.Empty;
            // Edit reads recipients from MainUser and MinorUser, not from the MainUserID keys that
            // Send uses.
            string[] MainUser = mailUser.Split(',');
            //调件人
            string ccUser = ht["MinorUser"] != null ? ht["MinorUser"].ToString().Trim() : string.Empty;
            string[] MinorUser = ccUser.Split(',');

            if (ht["LastType"] != null)
            {
                ht.Remove("LastType");
            }
            if (ht["MainUser"] != null)
            {
                ht.Remove("MainUser");
            }
            if (ht["MinorUser"] != null)
            {
                ht.Remove("MinorUser");
            }


            //附件传递

            if (ht["FileID"] == null)
                ht.Add("FileID", (new SystemFile()).getFileId());

            // A FileID that is missing, zero or negative is replaced by a new one.
            if (!(PublicFuction.CNullToInt64(ht["FileID"]) > 0))
            {
                ht["FileID"] = (new SystemFile()).getFileId();
            }

            // Hashtable.Add throws if the caller already supplied SendDate. The value is written
            // unquoted, so the database clock sets the send date.
            ht.Add("SendDate", "GetDate()");

            ReturnCode oRc = new ReturnCode();
            StringBuilder tSql1 = new StringBuilder();
            StringBuilder tSql = new StringBuilder();

            tSql.Append(@"Begin Transaction 
Declare @ID bigint 
Select @ID=" + ID + @" 
Update Office_Mail Set ");
            IDictionaryEnumerator htEnum = ht.GetEnumerator();
            while (htEnum.MoveNext())
            {
                tSql1.Append("\n [" + htEnum.Key.ToString() + "]=");
                if (!htEnum.Value.ToString().Trim().Equals(""))
                {
                    if (htEnum.Value.ToString().Equals("GetDate()", StringComparison.OrdinalIgnoreCase))
                        tSql1.Append(htEnum.Value.ToString() + ",");
                    else
                    {
                        tSql1.Append("'" + PublicFuction.CStrToSqlStr(htEnum.Value.ToString()) + "',");
                    }
                }
                else
                    tSql1.Append("Null,");
            }
            if (!tSql1.ToString().Equals(""))
            {
                tSql.Append(tSql1.ToString().Substring(0, tSql1.ToString().Length - 1) + @" 
 Where ID=@ID 
");
            }

            int mCount = 0, cCount = 0;
            string mFlag = "Null", cFlag = "Null";
            StringBuilder tSql3 = new StringBuilder();
            // Old recipient rows are deleted only when at least one explicit numeric recipient
            // exists, as checked further down. With only 0 flags or no recipients the previous
            // rows are kept. Non-numeric IDs are skipped and not counted.
            tSql3.Append("Delete From Office_MailUser Where MailID=@ID \n");
            for (int i = 0; i < MainUser.Length; i++)
            {
                if (!string.IsNullOrEmpty(MainUser[i]))
                {
                    if (MainUser[i] == "0")
                    {
                        mFlag = "0";
                    }
                    else
                    {
                        long uid;
                        if (long.TryParse(MainUser[i], out uid))
                        {
                            tSql3.Append("Insert Into Office_MailUser(TypeID,MailID,UserID)\nSelect 1,@ID," + uid + "\n");
                            mCount++;
                        }
                    }

                }
            }
            for (int i = 0; i < MinorUser.Length; i++)
            {
                if (!string.IsNullOrEmpty(MinorUser[i]) && !SendUserExists(MinorUser[i], MainUser))
                {
                    if (MinorUser[i] == "0")
                    {
                        cFlag = "0";
                    }
                    else
                    {
                        long uid;
                        if (long.TryParse(MinorUser[i], out uid))
                        {
                            tSql3.Append("Insert Into Office_MailUser(TypeID,MailID,UserID)\nSelect 2,@ID," + uid + "\n");
                            cCount++;
                        }
                    }

                }
            }
            if (mCount > 0 || cCount > 0)
            {
                tSql.Append(tSql3);
            }

            // @UserID here is the mail's CreateUserID, so the attachment step below moves the
            // creator's files, not the editing user's.
            tSql.Append(@"Declare @Title varchar(2000),@UserID int,@FileID bigint 
Select @Title=Title,@FileID=FileID,@UserID=CreateUserID From Office_Mail WITH(NOLOCK) Where ID=@ID 
IF (IsNull(@ID,0)<=0)
Delete From Office_MailUser Where MailID=@ID 
");
            // When both flags are 0 only the copy branch runs, so all-staff rows get TypeID 2,
            // while the main branch leaves TypeID unset. Users already listed for this mail, or
            // matched in parameter type 10052006, are skipped, and only active users with an
            // account are added. The ORDER BY fixes insertion order, which MailUser later returns
            // by row ID.
            if (cFlag == "0" || mFlag == "0")
            {
                if (cFlag == "0")
                {
                    tSql.Append(@"Insert Into Office_MailUser(TypeID,MailID,UserID)	
                    Select 2, @ID,A.UserID From System_Users A WITH(NOLOCK)
                    Left Join System_ParamValue P WITH(NOLOCK) ON P.ParamTypeID='10052006' And P.ParamValue=A.UserID 
                    Left Join Office_MailUser R WITH(NOLOCK) ON R.MailID=@ID And R.UserID=A.UserID 
                    Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                    Left join System_ParamValue P1 WITH(NOLOCK) on A.Post = P1.ParamValue and P1.ParamTypeId='30' 
                    left join system_paramvalue f WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
                    left join system_paramvalue g WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                    left join system_paramvalue e WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                    Where R.ID Is Null And P.ID Is Null And IsNull(A.Account,'')!='' And A.UserStatus=1  
                    ORDER BY d.OrderStr,P1.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ");
                }
                else
                {
                    tSql.Append(@"Insert Into Office_MailUser(MailID,UserID)	
                        Select @ID,A.UserID From System_Users A WITH(NOLOCK) 
                        Left Join System_ParamValue P WITH(NOLOCK) ON P.ParamTypeID='10052006' And P.ParamValue=A.UserID
                        Left Join Office_MailUser R WITH(NOLOCK) ON R.MailID=@ID And R.UserID=A.UserID 
                        Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                        Left join System_ParamValue P1 WITH(NOLOCK) on A.Post = P1.ParamValue and P1.ParamTypeId='30' 
                        left join system_paramvalue f WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
                        left join system_paramvalue g WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                        left join system_paramvalue e WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 

                    Where R.ID Is Null And P.ID Is Null And IsNull(A.Account,'')!='' And A.UserStatus=1 
                    ORDER BY d.OrderStr,P1.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ");
                }
            }
            // Reminders are added only when TimeMsg and Status are both the text 1, one per
            // distinct recipient row. This must stay after the recipient inserts so the new rows
            // are included.
            if (ht["TimeMsg"] != null && ht["TimeMsg"].ToString().Equals("1") && ht["Status"] != null && ht["Status"].ToString().Equals("1"))
            {
                tSql.Append("Insert Into System_TimeMessage (ToUserID,SendUserID,[Content],Location,TypeID,WorkID,BusinessDateTime) \n Select Distinct A.UserID," + HttpContext.Current.Session["UserID"].ToString() + @",'您有新的邮件《'+@Title+'》请及时查看',
'javascript:top.ActionPerform(''100522'',''内部邮件'',''../OfficeManagement/RoutinelyManager/Mail/MailIndex.aspx?ID='+Convert(varchar(20),@ID)+''');',
100522,@ID,GetDate() From Office_MailUser A WITH(NOLOCK) Where MailID=@ID 
");
            }

            // This must run after the recipient SQL. It attaches the creator's unlinked files
            // (FileID<=0) to the mail, stores the file count, and writes the final
            // MainUser/MinorUser values: 1 or 2 with explicit recipients, else the flag 0, else
            // Null.
            tSql.Append(@"Declare @FileCount int 
Update System_File Set FileID=@FileID Where FileID<=0 And CreateUserID=@UserID 
 Select @FileCount=Count(1) From System_File A WITH(NOLOCK) Where FileID=@FileID 
 Update Office_Mail Set FileCount=IsNull(@FileCount,0),MainUser=" + (mCount > 0 ? "1" : mFlag) + @",MinorUser=" + (cCount > 0 ? "2" : cFlag) + @" Where ID=@ID 
Select @ID 
");
            tSql.Append("Commit Transaction");
            DataTable oT = new DataTable();
            oRc = COSystemLib.DataSource.Query(tSql.ToString(), null, oT);
            return oRc;
        }

        /// <summary>
        /// 统计评论数
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode CommentCount(long ID)
        {
            // NewComment is set for every recipient only when the count rose, for example stored 4
            // and now 5. A drop leaves the flags as they are. Read resets the flag for the reader.
            string tSql = @"Declare @CommentCount int,@LastComment int 
Select @LastComment= IsNull(CommentCount,0) From Office_Mail WITH(NOLOCK) Where ID=@ID Select  @CommentCount=Count(1) from Office_Comment A WITH(NOLOCK) 
 Where A.TableName='Office_Mail' And A.CID=@ID 
 Update Office_Mail Set CommentCount=IsNull(@CommentCount,0) Where ID=@ID 
Update Office_MailUser Set NewComment=Case When IsNull(@LastComment,0)<IsNull(@CommentCount,0) Then 1 Else NewComment End Where MailID=@ID  ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            return COSystemLib.DataSource.Execute(tSql, pl);
        }
        /// <summary>
        /// 批量删除邮件
        /// </summary>
        /// <param name="ht">删除参数</param>
        /// <returns>删除结果</returns>
        public ReturnCode Del(System.Collections.Hashtable ht)
        {
            ReturnCode oRc = new ReturnCode();

            // Every exception becomes an Error code carrying its message.
            try
            {
                ParameterList pl = new ParameterList();
                IDictionaryEnumerator htEnum = ht.GetEnumerator();
                while (htEnum.MoveNext())
                {
                    pl.addParameter(htEnum.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, COSystemLib.Base.PublicFuction.CStrToSqlStr(htEnum.Value.ToString()));
                }
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                oRc = COSystemLib.DataSource.RunProc("Office_Mail_Del", pl);
            }
            catch (Exception ex)
            {
                oRc.Code = FuncReturnCode.Error;
                oRc.Summary = "操作失败，原因：" + ex.Message + "！";
            }
            return oRc;
        }

        /// <summary>
        /// 保存邮件标签
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode SaveTags(System.Collections.Hashtable ht)
        {
            ParameterList pl = new ParameterList();

            IDictionaryEnumerator htEnum = ht.GetEnumerator();
            while (htEnum.MoveNext())
            {
                pl.addParameter(htEnum.Key.ToString(), System.Data.SqlDbType.VarChar, 8000, htEnum.Value.ToString());
            }
            // Here UserID is sent as varchar(20), while the other calls bind it as bigint.
            pl.addParameter("@UserID", System.Data.SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"].ToString());
            return COSystemLib.DataSource.RunProc("Office_Mail_UserTagsSave", pl);
        }

        public DataTable QueryTags(string CID)
        {
            // Without a session the filter uses user 0. CID is expanded by FormatIN into the IN
            // list, and rows are ordered by mail, then by tag order.
            string tSql = @"Select A.*,P.ParamValueName TagName,P.ParamValue  TagColor From Office_MailTags A  WITH(NOLOCK)  
 Left Join System_ParamValue P  WITH(NOLOCK) ON P.ParamTypeID='10052005' And P.ParamValueID=A.TagID 
 Where A.UserID=" + (HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "0") + @" And A.MailID IN(" + PublicFuction.FormatIN(CID) + @")  
 Order By A.MailID,P.OrderID ";
            DataTable oT = new DataTable();
            COSystemLib.DataSource.Query(tSql, null, oT);
            return oT;
        }
    }
}

/*
 * Stores and reads comments and their replies in Office_Comment, each tied to a record by
 * TableName and CID. A top-level comment has ReplyID null or 0, and a reply stores its parent
 * comment's ID there. addReply and DeleteReply keep the parent's ReplyCount in step with its
 * replies. Some methods run hand-built SQL through DataSource; the rest fill the inherited
 * Parameters and call submit with an operation type. Reads join System_Users for the author's
 * UserName, and list reads also join System_Department.
 */
using System;
using COSystemLib;
using COSystemLib.Base;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using COSystemLib.Ado;

namespace AdministrationLib.Document
{
    public class Comment: BusinessBase
    {
        /// <summary>
        /// Passes Office_Comment to BusinessBase, the same table the hand-written queries use.
        /// </summary>
        public Comment()
            : base("Office_Comment")
        {
        }
        #region 查询
        public DataTable Find(long ID)
        {
            // The left join keeps the comment even when its creator has no System_Users row;
            // UserName is then null.
            string sqlCommand = "select a.*,b.UserName from Office_Comment a WITH(NOLOCK) \n left join System_Users b WITH(NOLOCK) on a.CreateUserID=b.UserID \n where a.ID=" + ID;
            DataTable dt = new DataTable();
            DataSource.Query(sqlCommand, null, dt);
            return dt;
        }
        public DataTable FindList(string TableName, long CID)
        {
            // ISNULL(a.ReplyID,0)<1 keeps only top-level comments, so a null ReplyID counts as 0
            // and replies are left out; the newest comments come first.
            string sqlCommand = "select a.*,b.UserName,C.DepartmentName,C.AncestorName from Office_Comment a WITH(NOLOCK) \n left join System_Users b WITH(NOLOCK) on a.CreateUserID=b.UserID \n left join System_Department C WITH(NOLOCK) on b.DepartmentID=C.DepartmentID \n where A.TableName=@TableName And a.CID=" + CID + " And  ISNULL(a.ReplyID,0)<1 order by a.ID Desc ";
            ParameterList pl = new ParameterList();
            // A null TableName is sent as DBNull, and comparing with NULL matches no row, so the
            // table comes back empty.
            pl.addParameter("@TableName", SqlDbType.NVarChar, 0, (object)TableName ?? DBNull.Value);
            DataTable dt = new DataTable();
            DataSource.Query(sqlCommand, pl, dt);
            return dt;
        }
        public DataTable FindReplyList(string TableName, long CommentID)
        {
            // Returns the direct replies to one comment, newest first, still filtered by
            // TableName.
            string sqlCommand = "select a.*,b.UserName,C.DepartmentName,C.AncestorName from Office_Comment a WITH(NOLOCK) \n left join System_Users b WITH(NOLOCK) on a.CreateUserID=b.UserID \n left join System_Department C WITH(NOLOCK) on b.DepartmentID=C.DepartmentID \n where A.TableName=@TableName And a.ReplyID=" + CommentID + "  order by a.ID Desc ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@TableName", SqlDbType.NVarChar, 0, (object)TableName ?? DBNull.Value);
            DataTable dt = new DataTable();
            DataSource.Query(sqlCommand, pl, dt);
            return dt;
        }
        public int MyCount(long UserID)
        {
            // datediff in days equal to 0 counts only comments the user created on the database
            // server's current date; one made at 23:59 the day before is not counted.
            string sqlStatement = "select count(1) ct from Office_Comment a WITH(NOLOCK) \n left join System_Users b WITH(NOLOCK) on a.CreateUserID=b.UserID \n where datediff(D,a.CreateDate,GetDate())=0 And a.CreateUserID=" + UserID;
            DataSet objDataSet = new DataSet();
            DataSource.Query(sqlStatement, objDataSet);
            return PublicFuction.CNullToInt(objDataSet.Tables[0].Rows[0][0]);
        }
        #endregion
        public int add(string TableName, long CID, string Content)
        {
            Parameters.addParameter("@TableName", TableName);
            Parameters.addParameter("@CID", CID.ToString());
            Parameters.addParameter("@Content", Content);
            // Needs a web request whose session holds UserID; otherwise ToString throws.
            Parameters.addParameter("@CreateUserID", HttpContext.Current.Session["UserID"].ToString());  //发文者
            // CreateDate is sent as text from the web server's clock, while addReply uses the
            // database's GETDATE().
            Parameters.addParameter("@CreateDate", System.DateTime.Now.ToString());
            return submit(OperatorType.Insert, LoggerType.Insert);
        }
        public ReturnCode addReply(string TableName, long CID, long CommentID, string Content, out long ReplyID)
        {
            DataSet objDataSet = new DataSet();
            // Runs as one batch: the insert, then the select that returns the new ID as the first
            // result set, then the parent update.
            string sqlStatement = " insert into Office_Comment(TableName,CID,Content,CreateDate,CreateUserID,ReplyID) ";
            sqlStatement += " values (@TableName," + CID + ",@Content,GETDATE()," + SystemUsers.UserID + "," + CommentID + ") \n";
            sqlStatement += " select @@IDENTITY \n";
            // ISNULL turns a parent ReplyCount of null into 0, so its first reply sets it to 1.
            sqlStatement += " update Office_Comment WITH(ROWLOCK) set ReplyCount=ISNULL(ReplyCount,0)+1 where ID=" + CommentID + " \n";
            ParameterList pl = new ParameterList();
            pl.addParameter("@TableName", SqlDbType.NVarChar, 0, TableName ?? string.Empty);
            pl.addParameter("@Content", SqlDbType.NVarChar, 0, Content ?? string.Empty);
            ReturnCode rc = DataSource.QueryDataSet(sqlStatement, pl, objDataSet);
            // If the batch returns no result set, ReplyID is 0.
            ReplyID = objDataSet.Tables.Count > 0 ? PublicFuction.CNullToInt64(objDataSet.Tables[0].Rows[0][0]) : 0;
            return rc;
        }
        public ReturnCode DeleteReply(long ReplyID)
        {
            string sqlCommand = " declare @CommentID bigint; \n";
            // The parent ID must be read before the delete, because the reply row is gone
            // afterwards.
            sqlCommand += "select @CommentID=ReplyID from  Office_Comment WITH(NOLOCK) where ID=@ID \n";
            sqlCommand += "update Office_Comment WITH(ROWLOCK) set ReplyCount=ReplyCount-1 where ID =@CommentID \n";
            sqlCommand += "delete Office_Comment WITH(ROWLOCK) where ID=@ID \n";
            // Also removes type '101000' messages that the current user sent for this reply.
            sqlCommand += "delete System_TimeMessage WITH(ROWLOCK) where SendUserID=@SendUserID and TypeID='101000' and WorkID=@ID \n";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ReplyID);
            pl.addParameter("@SendUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ReturnCode rc = DataSource.Execute(sqlCommand, pl);
            return rc;
        }
        //删除
        public int Delete(long ID)
        {
            Parameters.addConditions("AND", "Id=" + ID.ToString());
            return submit(OperatorType.Delete, LoggerType.Insert);
        }
        public int AppDelete(long ID, long DocumentID, long UserID)
        {
            // Deletes the row only if it also belongs to that document and that creator.
            Parameters.addConditions("AND", "Id=" + ID.ToString());
            Parameters.addConditions("AND", "CId=" + DocumentID.ToString());
            Parameters.addConditions("AND", "CreateUserId=" +UserID.ToString());
            return submit(OperatorType.Delete, LoggerType.Insert);
        }
        public int Delete1(long CID)
        {
            // Removes every comment and reply with this CID, whatever its TableName.
            Parameters.addConditions("AND", "CID=" + CID);
            return submit(OperatorType.Delete);
        }
        //修改
        public int Update(long ID, string Content)
        {
            Parameters.addParameter("@Content", Content);
            Parameters.addConditions("AND", "ID=" + ID.ToString());
            return submit(OperatorType.Update, LoggerType.Insert);
        }
        /// <summary>
        /// Unlike the two-argument overload, this one also resets the creator and the creation
        /// time.
        /// </summary>
        public int Update(long ID, string Content, string UserID)
        {
            Parameters.addParameter("@Content", Content);
            Parameters.addParameter("@CreateUserID", UserID);  //发文者
            Parameters.addParameter("@CreateDate", System.DateTime.Now.ToString());
            Parameters.addConditions("AND", "ID=" + ID.ToString());
            return submit(OperatorType.Update, LoggerType.Insert);
        }
    }
}

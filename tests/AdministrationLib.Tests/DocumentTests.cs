using System;
using System.Collections;
using System.Data;
using AdministrationLib.Document;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class DocumentTests
    {
        /// <summary>
        /// Status and TimeMsg are "1"; tests using this expect one TypeID 10052010 reminder per
        /// recipient.
        /// </summary>
        internal static Hashtable Doc(string title, string sendDate)
        {
            Hashtable ht = new Hashtable();
            ht.Add("Title", title);
            ht.Add("Status", "1");
            ht.Add("TimeMsg", "1");
            ht.Add("SendDate", sendDate);
            return ht;
        }

        internal static long Send(string title, string users, string departments)
        {
            long id;
            new Document.Document().Send(Doc(title, DateTime.Now.ToString("yyyy-MM-dd")), users, departments, "", "", out id);
            return id;
        }

        /// <summary>
        /// IDs are compared as Int64, whatever the column type.
        /// </summary>
        internal static bool Has(DataTable dt, long id)
        {
            foreach (DataRow row in dt.Rows)
                if (PublicFuction.CNullToInt64(row["ID"]) == id) return true;
            return false;
        }


        [Fact]
        public void Send_ReachesRecipientWithReminderAndAttachments_AndHitsCancelsReminder()
        {
            // Two files share FileID 9001, so FileNum should be 2.
            Database.Execute("Insert Into System_File(FileID,FileName,CreateUserID) Values (9001,'a.doc',1) Insert Into System_File(FileID,FileName,CreateUserID) Values (9001,'b.doc',1)");
            Database.SignIn(1);
            Hashtable ht = Doc("放假通知", DateTime.Now.ToString("yyyy-MM-dd"));
            ht.Add("FileID", "9001");
            long id;
            new Document.Document().Send(ht, "2", "", "", "", out id);
            Assert.True(id > 0);
            Assert.Equal(2, Database.Scalar("Select FileNum From Office_Document Where ID=" + id));
            string reminder = " From System_TimeMessage Where TypeID=10052010 And ToUserID=2 And WorkID=" + id;
            Assert.Equal(1, Database.Scalar("Select Count(*)" + reminder));

            Database.SignIn(2);
            Assert.True(Has(new Document.Document().queryMyReceive((string)null), id));
            // Hits both increments Hits and marks the recipient's reminder read.
            new Document.Document().Hits(id);
            Assert.Equal(1, Database.Scalar("Select Hits From Office_Document Where ID=" + id));
            Assert.Equal(1, Database.Scalar("Select IsRead" + reminder));
            Database.SignIn(3);
            // User 3 was not a recipient.
            Assert.False(Has(new Document.Document().queryMyReceive((string)null), id));
        }

        [Fact]
        public void SendWithPosts_InsertsRecipientsThroughProcedure()
        {
            Database.SignIn(1);
            long id;
            // User 1 holds post 7 in the seed, so the sender also receives it; user 2 does not.
            new Document.Document().Send(Doc("岗位发文", DateTime.Now.ToString("yyyy-MM-dd")), "", "", "7", "3", "", "", out id);
            DataTable doc = Database.Query("Select ChiefRelateUser,MinorRelateUser From Office_Document Where ID=" + id);
            Assert.NotEqual(0L, doc.Rows[0][0]);
            Assert.NotEqual(doc.Rows[0][0], doc.Rows[0][1]);
            Assert.Equal(2, Database.Scalar("Select Count(*) From System_TimeMessage Where TypeID=10052010 And WorkID=" + id));
            Assert.True(Has(new Document.Document().queryMyReceive((string)null), id));
            Database.SignIn(3);
            Assert.True(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));
            Database.SignIn(2);
            Assert.False(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));

            Database.SignIn(1);
            new Document.Document().Send(Doc("部门岗位发文", DateTime.Now.ToString("yyyy-MM-dd")), "", "1", "7", "3", "", "", out id);
            DataTable reminded = Database.Query("Select ToUserID From System_TimeMessage Where TypeID=10052010 And WorkID=" + id + " Order By ToUserID");
            Assert.Equal(2, reminded.Rows.Count);
            // ToUserID comes back as Int64, so the expected values must be boxed longs; a boxed 1
            // does not equal 1L. Only users 1 and 3 are reminded, each once, even though
            // department 1 also holds user 2.
            Assert.Equal(new object[] { 1L, 3L }, new[] { reminded.Rows[0][0], reminded.Rows[1][0] });
        }

        [Fact]
        public void Edit_ReplacesRecipients_InBothForms()
        {
            Database.SignIn(1);
            long id = Send("待改发文", "2", "");
            Hashtable ht = new Hashtable();
            ht.Add("Title", "已改发文");
            Assert.Equal(1, new Document.Document().Edit(ht, "3", "", "", "", id).Code);
            Assert.Equal("已改发文", Database.Query("Select Title From Office_Document Where ID=" + id).Rows[0][0]);
            Database.SignIn(3);
            Assert.True(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));
            Database.SignIn(2);
            Assert.False(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));

            Database.SignIn(1);
            // An empty Hashtable keeps the title; the recipients go back to user 2 alone.
            Assert.Equal(1, new Document.Document().Edit(new Hashtable(), "2", "", "", "", "", "", id).Code);
            Database.SignIn(2);
            Assert.True(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));
            Database.SignIn(3);
            Assert.False(Has(new Document.Document().queryMyReceive(Database.Page(null)), id));
        }

        [Fact]
        public void ReceivedLists_ShowTheDocument()
        {
            Database.SignIn(1);
            long id = Send("首页发文", "2", "");
            Database.SignIn(2);
            Hashtable home = new Hashtable();
            home.Add("@Num", "5");
            Assert.True(Has(new Document.Document().HomeMyReceive(null, 5), id));
            Assert.True(Has(new Document.Document().HomeMyReceive(home), id));
            DataTable page = new Document.Document().queryMyReceive(Database.Page(null));
            Assert.True(Has(page, id));
            Assert.Equal("张三", page.Select("ID=" + id)[0]["SendUserName"]);
        }

        [Fact]
        public void SentAndAllLists_ShowTheDocumentWithReadNum()
        {
            Database.SignIn(1);
            long id = Send("已发发文", "2", "");
            // This Send overload lists sent documents instead of sending.
            Assert.True(Has(new Document.Document().Send(Database.Page(null)), id));
            DataTable all = new Document.Document().query(" And A.ID=" + id);
            Assert.Equal(1, all.Rows.Count);
            // No recipient has opened the document yet.
            Assert.Equal(0L, all.Rows[0]["ReadNum"]);
            Database.SignIn(2);
            Assert.False(Has(new Document.Document().Send(Database.Page(null)), id));
            int comment = new Comment().add("Office_Document", id, "一");
            new Comment().add("Office_Document", id, "二");
            Database.SignIn(1);
            // Both comments are unread by user 1; logging a read of one leaves 1.
            Assert.Equal(2L, new Document.Document().query(" And A.ID=" + id).Rows[0]["NotCommentReadNum"]);
            new ReadLog().add("Office_Comment", comment.ToString());
            Assert.Equal(1L, new Document.Document().query(" And A.ID=" + id).Rows[0]["NotCommentReadNum"]);
        }

        [Fact]
        public void ReadAll_LeavesNothingUnread()
        {
            Database.SignIn(1);
            Send("未读一", "2", "");
            Send("未读二", "", "1");
            Database.SignIn(2);
            Hashtable unread = Database.Page("0");
            // At least two, since earlier tests may leave more unread.
            Assert.True(new Document.Document().queryMyReceive(unread).Rows.Count >= 2);
            Assert.Equal(FuncReturnCode.Succeed, new Document.Document().ReadAll().Code);
            Assert.Equal(0, new Document.Document().queryMyReceive(unread).Rows.Count);
        }

        [Fact]
        public void UpdateSetFileNumAndDelete()
        {
            Database.SignIn(1);
            long id = Send("待更新", "2", "");
            Assert.Equal(1, new Document.Document().update("DOC-1", "已更新", null, null, "9002", null, null, null, null, null, null, "", "1", id.ToString()));
            Assert.Equal("已更新", Database.Query("Select Title From Office_Document Where ID=" + id).Rows[0][0]);
            // Exactly one Edit log is expected, so no other test in the collection may log an
            // Office_Document edit.
            Assert.Equal(1, Database.Scalar("Select Count(*) From System_Log Where TableName='Office_Document' And LoggerType='Edit'"));
            // The file is added after the update, so SetFileNum must recount to 1.
            Database.Execute("Insert Into System_File(FileID,FileName,CreateUserID) Values (9002,'c.doc',1)");
            new Document.Document().SetFileNum(9002);
            Assert.Equal(1, Database.Scalar("Select FileNum From Office_Document Where ID=" + id));
            Assert.Equal(1, new Document.Document().delete(id.ToString()));
            Assert.Equal(0, Database.Scalar("Select Count(*) From Office_Document Where ID=" + id));
        }

        [Fact]
        public void CommentMessage_RemindsTheDocumentCreator()
        {
            Database.SignIn(1);
            long id = Send("评论提醒", "2", "");
            Database.SignIn(2);
            int comment = new Comment().add("Office_Document", id, "收到");
            ReturnCode rc = new Document.Document().CommentMessage(comment, "发文");
            // 100 is the code CommentMessage returns here. The reminder goes to the document's
            // creator, user 1.
            Assert.Equal(100, rc.Code);
            Assert.Equal(1, Database.Scalar("Select Count(*) From System_TimeMessage Where TypeID=101000 And ToUserID=1 And SendUserID=2 And WorkID=" + comment));
        }

        [Fact]
        public void DepartmentDocumentsSentBeforeTheUserJoined_AreHidden()
        {
            Database.SignIn(1);
            long before, after;
            // One send date falls before user 3's ChangeDate and one after. With parameter
            // 10052002 on, department members do not see the earlier one.
            new Document.Document().Send(Doc("调入前", "2026-05-01"), "", "2", "", "", out before);
            new Document.Document().Send(Doc("调入后", "2026-07-01"), "", "2", "", "", out after);
            Database.SignIn(3);
            DataTable list = new Document.Document().queryMyReceive((string)null);
            DataTable page = new Document.Document().queryMyReceive(Database.Page(null));
            Assert.True(Has(list, after) && Has(page, after));
            Assert.False(Has(list, before) || Has(page, before));
        }
    }
}

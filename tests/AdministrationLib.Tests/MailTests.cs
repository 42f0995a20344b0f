/*
 * Tests of Mail.Mail cover sending, editing, listing, reading, tagging, deleting and commenting on
 * mail. Results are checked against Office_Mail, Office_MailUser, System_TimeMessage and related
 * tables. Send builds the field Hashtable that Mail.Send takes and returns the new mail id. In
 * that table MainUserID and MinorUserID are comma-separated user ids, TimeMsg "1" is set when
 * reminders are checked, and SendDate is the string GetDate(). Users extracts the UserID column as
 * a list, so recipient sets can be compared in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AdministrationLib.Document;
using COSystemLib.Ado;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class MailTests
    {
        internal static long Send(string title, string main, string minor, string timeMsg)
        {
            Hashtable ht = new Hashtable();
            ht.Add("Title", title);
            ht.Add("Content", "正文");
            ht.Add("MainUserID", main);
            ht.Add("MinorUserID", minor);
            ht.Add("Status", "1");
            ht.Add("TimeMsg", timeMsg);
            ht.Add("SendDate", "GetDate()");
            long id;
            new Mail.Mail().Send(ht, out id);
            return id;
        }

        private static List<long> Users(DataTable dt)
        {
            List<long> users = new List<long>();
            foreach (DataRow row in dt.Rows)
                users.Add(PublicFuction.CNullToInt64(row["UserID"]));
            return users;
        }


        [Fact]
        public void SendToZero_ReachesEveryActiveUserWithAnAccount_WithReminders()
        {
            Database.SignIn(1);
            // A main recipient of "0" reaches users 1 to 3 but not user 4 (status 0) or user 5 (no
            // account). It creates one reminder for each of the three, and Office_Mail stores
            // MainUser 0.
            long id = Send("全员邮件", "0", "", "1");
            Assert.Equal(new List<long> { 1, 2, 3 }, Users(Database.Query("Select UserID From Office_MailUser Where MailID=" + id + " Order By UserID")));
            Assert.Equal(3, Database.Scalar("Select Count(*) From System_TimeMessage Where TypeID=100522 And WorkID=" + id));
            Assert.Equal(0L, Database.Query("Select MainUser From Office_Mail Where ID=" + id).Rows[0][0]);
        }

        [Fact]
        public void SendWithCopiesAttachmentsAndLastType()
        {
            Database.SignIn(1);
            long source = Send("原邮件", "3", "", "0");
            // Two System_File rows with FileID 0 are inserted. After the send, no row with FileID
            // <= 0 is left and the new mail's FileCount is 2.
            Database.Execute("Insert Into System_File(FileID,FileName,CreateUserID) Values (0,'a.doc',1) Insert Into System_File(FileID,FileName,CreateUserID) Values (0,'b.doc',1)");
            Hashtable ht = new Hashtable();
            ht.Add("Title", "转发");
            ht.Add("MainUserID", "2");
            ht.Add("MinorUserID", "2,3");
            ht.Add("Status", "1");
            ht.Add("TimeMsg", "0");
            // LastType together with SourceMailID makes Send write LastType 2 onto the source
            // mail, as checked below.
            ht.Add("LastType", "2");
            ht.Add("SourceMailID", source.ToString());
            long id;
            new Mail.Mail().Send(ht, out id);
            // MailUser's second argument selects the recipient kind: 1 returns main recipients and
            // 2 returns copies. User 2, listed in both, appears only as a main recipient.
            Assert.Equal(new List<long> { 2 }, Users(new Mail.Mail().MailUser(id, 1)));
            Assert.Equal(new List<long> { 3 }, Users(new Mail.Mail().MailUser(id, 2)));
            Assert.Equal(2, Database.Scalar("Select FileCount From Office_Mail Where ID=" + id));
            Assert.Equal(0, Database.Scalar("Select Count(*) From System_File Where FileID<=0"));
            Assert.Equal(2, Database.Scalar("Select LastType From Office_Mail Where ID=" + source));
            // Two successive calls to getFileId must return different numbers.
            Assert.NotEqual(new SystemFile().getFileId(), new SystemFile().getFileId());
        }

        [Fact]
        public void Edit_ReplacesTitleAndRecipients()
        {
            Database.SignIn(1);
            long id = Send("待改 Init() 邮件", "2", "", "0");
            Assert.Equal("待改 Init() 邮件", new Mail.Mail().GetMail(id).Rows[0]["Title"]);
            Hashtable ht = new Hashtable();
            ht.Add("Title", "已改 Init() 邮件");
            ht.Add("MainUser", "3");
            ht.Add("MinorUser", "2");
            ht.Add("Status", "1");
            ht.Add("TimeMsg", "1");
            // Edit takes the keys MainUser and MinorUser, not Send's MainUserID and MinorUserID,
            // and replaces both recipient lists. With TimeMsg "1", each of the two recipients gets
            // a reminder.
            new Mail.Mail().Edit(ht, id);
            Assert.Equal("已改 Init() 邮件", new Mail.Mail().GetMail(id).Rows[0]["Title"]);
            Assert.Equal(new List<long> { 3 }, Users(new Mail.Mail().MailUser(id, 1)));
            Assert.Equal(new List<long> { 2 }, Users(new Mail.Mail().MailUser(id, 2)));
            Assert.Equal(2, Database.Scalar("Select Count(*) From System_TimeMessage Where TypeID=100522 And WorkID=" + id));
        }

        [Fact]
        public void Lists_ShowReceivedAndSentMail()
        {
            Database.SignIn(1);
            long id = Send("列表邮件", "2", "", "0");
            Assert.True(DocumentTests.Has(new Mail.Mail().SendSearch(Database.Page(null)), id));
            Assert.Equal("张三", new Mail.Mail().GetMail(id).Rows[0]["SendUserName"]);
            Database.SignIn(2);
            Hashtable home = new Hashtable();
            home.Add("@Num", "3");
            Assert.True(DocumentTests.Has(new Mail.Mail().Query(Database.Page(null)), id));
            Assert.True(DocumentTests.Has(new Mail.Mail().HomeMyReceive(home), id));
            // GetMail returns the row to the sender but none to user 2, the recipient, who finds
            // the mail through Query and HomeMyReceive instead.
            Assert.Equal(0, new Mail.Mail().GetMail(id).Rows.Count);
        }

        [Fact]
        public void Read_CountsTheReaderAndClearsRemindersAndPushes_OnlyForRecipients()
        {
            Database.SignIn(1);
            long id = Send("阅读邮件", "2", "", "1");
            Database.Execute("Insert Into System_MobileMsgPush(TypeID,WorkID,UserID) Values (3," + id + ",2)");
            // The sender's Read gives ShowType 0, and user 3, who is not a recipient, gets no row.
            // Recipient user 2 gets ShowType 1. Only that read raises ReadCount, marks the
            // reminder and the mobile push as read, and writes a read-log row.
            Assert.Equal(0L, new Mail.Mail().Read(id).Rows[0]["ShowType"]);
            Database.SignIn(3);
            Assert.Equal(0, new Mail.Mail().Read(id).Rows.Count);
            Database.SignIn(2);
            DataTable mail = new Mail.Mail().Read(id);
            Assert.Equal(1L, mail.Rows[0]["ShowType"]);
            Assert.Equal("办公室", mail.Rows[0]["DepartmentName"]);
            Assert.Equal(1, Database.Scalar("Select ReadCount From Office_Mail Where ID=" + id));
            Assert.Equal(1, Database.Scalar("Select IsRead From System_TimeMessage Where TypeID=100522 And ToUserID=2 And WorkID=" + id));
            Assert.Equal(1, Database.Scalar("Select IsRead From System_MobileMsgPush Where WorkID=" + id));
            // The read log of kind 1 lists user 2 once, with ReadCount 1. Kind 2 returns nothing
            // here.
            DataTable log = new Mail.ReadLog().Query(id, 1, 0, 20);
            Assert.Equal(new List<long> { 2 }, Users(log));
            Assert.Equal(1L, log.Rows[0]["ReadCount"]);
            Assert.Equal(0, new Mail.ReadLog().Query(id, 2, 0, 20).Rows.Count);
        }

        [Fact]
        public void ReadAll_LeavesNothingUnread_AndNewUserReadAllAddsMailForAll()
        {
            Database.SignIn(1);
            Send("未读一", "3", "", "0");
            long all = Send("未读全员", "0", "", "0");
            Database.SignIn(3);
            // Uses >= because mail from other tests in the shared database may also be unread for
            // user 3.
            Assert.True(new Mail.Mail().Query(Database.Page("0")).Rows.Count >= 2);
            Assert.Equal(100, new Mail.Mail().ReadAll().Code);
            // After ReadAll, the unread filter (@IsRead "0") returns no rows for this user.
            Assert.Equal(0, new Mail.Mail().Query(Database.Page("0")).Rows.Count);

            Database.SignIn(5);
            // User 5 has no account, so the send to everyone gave them no row. NewUserReadAll adds
            // that mail for user 5.
            Assert.True(new Mail.Mail().NewUserReadAll().Code >= 1);
            Assert.Equal(1, Database.Scalar("Select Count(*) From Office_MailUser Where UserID=5 And MailID=" + all));
        }

        [Fact]
        public void Tags_AreReplacedAndRead()
        {
            Database.SignIn(1);
            long id = Send("标签邮件", "2", "", "0");
            Database.SignIn(2);
            Hashtable ht = new Hashtable();
            ht.Add("@MailID", id.ToString());
            ht.Add("@TagID", "1,2");
            // SaveTags replaces the mail's tag set. "1,2" gives two tags, listed in OrderID order,
            // and then "2" leaves only tag 2 with its seeded colour.
            new Mail.Mail().SaveTags(ht);
            DataTable tags = new Mail.Mail().QueryTags(id.ToString());
            Assert.Equal(2, tags.Rows.Count);
            Assert.Equal("重要", tags.Rows[0]["TagName"]);
            ht["@TagID"] = "2";
            new Mail.Mail().SaveTags(ht);
            tags = new Mail.Mail().QueryTags(id.ToString());
            Assert.Equal(1, tags.Rows.Count);
            Assert.Equal("blue", tags.Rows[0]["TagColor"]);
        }

        [Fact]
        public void Del_RemovesReceivedRowsHidesSentMailAndDeletesDrafts()
        {
            Database.SignIn(1);
            long sent = Send("删除邮件", "2", "", "0");
            Hashtable draft = new Hashtable();
            draft.Add("Title", "草稿");
            draft.Add("Status", "0");
            long draftId;
            new Mail.Mail().Send(draft, out draftId);
            Database.SignIn(2);
            Hashtable ht = new Hashtable();
            ht.Add("@ID", sent.ToString());
            // For a recipient, Del removes the mail from their list. For the sender, a sent mail
            // disappears from the list but stays in Office_Mail, while a draft (Status 0) is
            // deleted outright.
            new Mail.Mail().Del(ht);
            Assert.False(DocumentTests.Has(new Mail.Mail().Query(Database.Page(null)), sent));
            Database.SignIn(1);
            ht["@ID"] = sent + "," + draftId;
            new Mail.Mail().Del(ht);
            DataTable list = new Mail.Mail().SendSearch(Database.Page(null));
            Assert.False(DocumentTests.Has(list, sent) || DocumentTests.Has(list, draftId));
            Assert.Equal(1, Database.Scalar("Select Count(*) From Office_Mail Where ID=" + sent));
            Assert.Equal(0, Database.Scalar("Select Count(*) From Office_Mail Where ID=" + draftId));
        }

        [Fact]
        public void Comments_AreCountedAndCancelTheReminder()
        {
            Database.SignIn(1);
            long id = Send("评论邮件", "2", "", "1");
            Database.SignIn(2);
            new Comment().add("Office_Mail", id, "好");
            // CommentCount writes the comment total into Office_Mail and sets NewComment on the
            // recipient row.
            new Mail.Mail().CommentCount(id);
            Assert.Equal(1, Database.Scalar("Select CommentCount From Office_Mail Where ID=" + id));
            Assert.Equal(1, Database.Scalar("Select NewComment From Office_MailUser Where MailID=" + id));
            // CommentToSendUser returns 100, and the recipient's reminder ends up marked read.
            Assert.Equal(100, new Mail.Mail().CommentToSendUser(id).Code);
            Assert.Equal(1, Database.Scalar("Select IsRead From System_TimeMessage Where TypeID=100522 And ToUserID=2 And WorkID=" + id));
        }

        [Fact]
        public void HitsAndSetFileNum_UpdateTheDocument()
        {
            Database.SignIn(1);
            long doc = DocumentTests.Send("邮件计数", "2", "");
            Database.Execute("Update Office_Document Set FileID=9003 Where ID=" + doc + " Insert Into System_File(FileID,FileName,CreateUserID) Values (9003,'d.doc',1)");
            // Both calls act on Office_Document. Hits adds one view to the document id. SetFileNum
            // writes the count of System_File rows for FileID 9003, here 1, into FileNum.
            new Mail.Mail().Hits(doc);
            new Mail.Mail().SetFileNum(9003);
            Assert.Equal(1, Database.Scalar("Select Hits From Office_Document Where ID=" + doc));
            Assert.Equal(1, Database.Scalar("Select FileNum From Office_Document Where ID=" + doc));
        }

        [Fact]
        public void SplitStr_BatchesTheList()
        {
            // SplitStr cuts a comma list into chunks of the given size: "1,2,3" with 2 gives "1,2"
            // and "3".
            Assert.Equal(new[] { "1,2", "3" }, new Mail.Mail().SplitStr("1,2,3", 2));
        }
    }
}

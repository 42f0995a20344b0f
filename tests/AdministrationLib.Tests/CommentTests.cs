/*
 * Database-backed tests of Comment cover adding, listing, editing and deleting comments and
 * replies, and the reply counts and reminders that follow them. Each test switches the session
 * user with Database.SignIn between steps. All tests share one Database fixture, so rows from
 * other tests may exist. Counts are therefore compared with a value taken before the change, or
 * tied to freshly returned ids.
 */
using System.Data;
using AdministrationLib.Document;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class CommentTests
    {
        [Fact]
        public void Comment_AddFindUpdateAndCountToday()
        {
            Database.SignIn(1);
            long doc = DocumentTests.Send("评论发文", "2", "");
            Database.SignIn(2);
            // MyCount is read first, because other tests in the shared database may already have
            // added comments by user 2.
            int before = new Comment().MyCount(2);
            int id = new Comment().add("Office_Document", doc, "收到");
            Assert.True(id > 0);
            Assert.Equal(before + 1, new Comment().MyCount(2));
            DataTable list = new Comment().FindList("Office_Document", doc);
            Assert.Equal(1, list.Rows.Count);
            Assert.Equal("李四", list.Rows[0]["UserName"]);
            Assert.Equal("办公室", list.Rows[0]["DepartmentName"]);
            // The two-argument Update changes only the content. The three-argument form below also
            // rewrites CreateUserID, as the following assert checks.
            Assert.Equal(1, new Comment().Update(id, "已收到"));
            Assert.Equal("已收到", new Comment().Find(id).Rows[0]["Content"]);
            Database.SignIn(3);
            Assert.Equal(1, new Comment().Update(id, "王五改", "3"));
            Assert.Equal(3L, new Comment().Find(id).Rows[0]["CreateUserID"]);
            // Uses >= rather than an exact count, since each Update should log a row and the
            // shared database may already hold matching log rows.
            Assert.True(Database.Scalar("Select Count(*) From System_Log Where TableName='Office_Comment' And OperatorType='Update' And LoggerType='Insert'") >= 2);
        }

        [Fact]
        public void Delete_AppDeleteOnlyByItsAuthor_AndDelete1ClearsTheItem()
        {
            Database.SignIn(2);
            int first = new Comment().add("Office_Mail", 7001, "一");
            int second = new Comment().add("Office_Mail", 7001, "二");
            int third = new Comment().add("Office_Mail", 7001, "三");
            Assert.Equal(1, new Comment().Delete(first));
            // AppDelete with user 3, who did not write the comment, removes nothing. With the
            // author, user 2, it removes one row.
            Assert.Equal(0, new Comment().AppDelete(second, 7001, 3));
            Assert.Equal(1, new Comment().AppDelete(second, 7001, 2));
            // Delete1 works on the item id 7001. It clears the one comment still left on that
            // item, so the third comment is gone.
            Assert.Equal(1, new Comment().Delete1(7001));
            Assert.Equal(0, new Comment().Find(third).Rows.Count);
        }

        [Fact]
        public void Replies_KeepReplyCountAndRemoveTheirReminder()
        {
            Database.SignIn(2);
            int comment = new Comment().add("Office_Document", 7002, "原评论");
            Database.SignIn(3);
            long reply, other;
            // addReply reports 1 in Code and returns the reply's id through the out parameter.
            // That id is used for the reminder checks.
            Assert.Equal(1, new Comment().addReply("Office_Document", 7002, comment, "回复一", out reply).Code);
            new Comment().addReply("Office_Document", 7002, comment, "回复二", out other);
            Assert.Equal(2L, new Comment().Find(comment).Rows[0]["ReplyCount"]);
            Assert.Equal(2, new Comment().FindReplyList("Office_Document", comment).Rows.Count);
            // Replies are not listed by FindList for the item; only the top-level comment appears.
            Assert.Equal(1, new Comment().FindList("Office_Document", 7002).Rows.Count);
            // CommentMessage on the reply creates a reminder for user 2, who wrote the original
            // comment. The query below counts that reminder.
            Assert.Equal(100, new Document.Document().CommentMessage(reply, "发文").Code);
            string reminder = "Select Count(*) From System_TimeMessage Where TypeID=101000 And ToUserID=2 And WorkID=" + reply;
            Assert.Equal(1, Database.Scalar(reminder));

            // DeleteReply must lower the parent's ReplyCount from 2 to 1 and remove both the reply
            // row and its reminder.
            new Comment().DeleteReply(reply);
            Assert.Equal(1L, new Comment().Find(comment).Rows[0]["ReplyCount"]);
            Assert.Equal(0, new Comment().Find(reply).Rows.Count);
            Assert.Equal(0, Database.Scalar(reminder));
        }
    }
}

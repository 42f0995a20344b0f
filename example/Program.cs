/*
 * Builds a fresh database from the scripts in the Database folder, seeds one department and two
 * users, then has user 1 send a mail and a document that user 2 lists, reads and marks. SignIn
 * puts a new HttpContext with Session["UserID"] in place, so code that reads SystemUsers.UserID
 * sees user 1 during the sends and user 2 afterwards. The IDs returned by the two sends are reused
 * by the second user's Read, Hits and ReadLog calls, so the steps must run in this order.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using COSystemLib.Base;

namespace Example
{
    /// <summary>
    /// 示例：建库，用户甲给用户乙发一封邮件和一份发文，乙查看并阅读
    /// </summary>
    class Program
    {
        static void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Removes any Example.db left by an earlier run; File.Delete does nothing when the
            // file is absent.
            File.Delete(Path.Combine(dir, "Example.db"));
            foreach (string file in new[] { "Schema.sql", "Procedures.sql" })
            {
                // DataSource.Execute puts failures into the ReturnCode instead of throwing, so a
                // broken script prints its error Message and the loop goes on; a null Message
                // means the script ran.
                ReturnCode rc = DataSource.Execute(File.ReadAllText(Path.Combine(dir, "Database", file)), null);
                Console.WriteLine("{0}: {1}", file, rc.Message ?? "ok");
            }
            // The fixed IDs 1 and 2 are the ones SignIn and the receiver value "2" below refer to.
            DataSource.Execute(@"Insert Into System_Department(DepartmentID,DepartmentName,AncestorName) Values (1,'办公室','总部/办公室')
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (1,'张三','zhangsan',1,1)
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (2,'李四','lisi',1,1)", null);

            SignIn(1);
            Hashtable mail = new Hashtable();
            mail.Add("Title", "周例会通知");
            mail.Add("Content", "周五下午三点开会。");
            mail.Add("MainUserID", "2");
            mail.Add("Status", "1");
            mail.Add("TimeMsg", "0");
            mail.Add("SendDate", "GetDate()");
            long mailId;
            new AdministrationLib.Mail.Mail().Send(mail, out mailId);
            Console.WriteLine("张三 Mail.Send: ID {0}", mailId);

            Hashtable doc = new Hashtable();
            doc.Add("Title", "关于放假的通知");
            doc.Add("Status", "1");
            doc.Add("SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
            long docId;
            ReturnCode sent = new AdministrationLib.Document.Document().Send(doc, "2", "", "", "", out docId);
            Console.WriteLine("张三 Document.Send: ID {0}, Code {1}", docId, sent.Code);

            SignIn(2);
            Hashtable page = new Hashtable();
            page.Add("@Page", "0");
            page.Add("@PageSize", "20");
            foreach (DataRow row in new AdministrationLib.Mail.Mail().Query(page).Rows)
                Console.WriteLine("李四 收件箱: {0} 《{1}》 发件人 {2}", row["ID"], row["Title"], row["SendUserName"]);
            DataTable read = new AdministrationLib.Mail.Mail().Read(mailId);
            Console.WriteLine("李四 Mail.Read: 《{0}》 {1}", read.Rows[0]["Title"], read.Rows[0]["Content"]);
            // The cast gives the null argument the type string for overload resolution.
            foreach (DataRow row in new AdministrationLib.Document.Document().queryMyReceive((string)null).Rows)
                Console.WriteLine("李四 收文: {0} 《{1}》 发文人 {2}", row["ID"], row["Title"], row["SendUserName"]);
            new AdministrationLib.Document.Document().Hits(docId);
            Console.WriteLine("李四 Document.ReadAll: Code {0}", new AdministrationLib.Document.Document().ReadAll().Code);
            foreach (DataRow row in new AdministrationLib.Mail.ReadLog().Query(mailId, 1, 0, 20).Rows)
                Console.WriteLine("邮件已读: {0} 阅读 {1} 次", row["UserName"], row["ReadCount"]);
        }

        /// <summary>
        /// 以该用户登录 (Session["UserID"])；站点的虚拟路径与物理路径让 System.Web 读到本程序的配置
        /// </summary>
        static void SignIn(long userId)
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // A new context on every call, so signing in again replaces the whole session rather
            // than changing the old one.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // Timeout 20 minutes, marked as a new session, and writable because the last argument
            // (isReadonly) is false, which the UserID assignment below needs.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = userId;
            // Published only after Session holds UserID, so SystemUsers.UserID never sees this
            // context without a user.
            HttpContext.Current = context;
        }
    }
}

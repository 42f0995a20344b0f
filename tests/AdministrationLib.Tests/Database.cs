/*
 * Provides the fixture and helpers shared by every test class in the "Database" collection. The
 * constructor runs once per collection. It deletes Tests.db next to the test binaries, runs the
 * schema and procedure scripts, and seeds departments, users and parameter values. The assembly
 * attribute turns off parallel runs, so tests use this data one at a time. SignIn installs an
 * HttpContext whose session holds the user. Execute, Query and Scalar run SQL through DataSource
 * and fail the test on any error message.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using COSystemLib.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdministrationLib.Tests
{
    /// <summary>
    /// 一个新库 (src/Database/*.sql)：两个部门，用户 1 张三、2 李四 (办公室)，3 王五 (财务部，2026-06-01 调入)，
    /// 4 赵六 (离职)，5 钱七 (无账号)；参数 10052002 开启
    /// </summary>
    public class Database
    {
        public Database()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Removes a Tests.db left by a previous run before the scripts below run. File.Delete
            // does not throw when the file is missing.
            File.Delete(Path.Combine(dir, "Tests.db"));
            // The schema script runs first because the seed inserts below write into its tables.
            Execute(File.ReadAllText(Path.Combine(dir, "Database", "Schema.sql")));
            Execute(File.ReadAllText(Path.Combine(dir, "Database", "Procedures.sql")));
            // Other tests depend on this seed data. User 4 has UserStatus 0 and user 5 has an
            // empty Account, while users 1 to 3 are active with accounts. User 3 is in department
            // 2 and has an HR_ChangeDetail row.
            Execute(@"Insert Into System_Department(DepartmentID,DepartmentName,AncestorName,OrderStr) Values (1,'办公室','总部/办公室','01')
Insert Into System_Department(DepartmentID,DepartmentName,AncestorName,OrderStr) Values (2,'财务部','总部/财务部','02')
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus,Post) Values (1,'张三','zhangsan',1,1,'7')
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (2,'李四','lisi',1,1)
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (3,'王五','wangwu',2,1)
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (4,'赵六','zhaoliu',2,0)
Insert Into System_Users(UserID,UserName,Account,DepartmentID,UserStatus) Values (5,'钱七','',2,1)
Insert Into HR_ChangeDetail(UserID,DepartmentID,ChangeDate) Values (3,2,'2026-06-01')
Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue,ParamValueName) Values ('10052002',1,'1','部门异动前的发文不可见')
Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue,ParamValueName) Values ('10052001',1,'1','通知')
Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue,ParamValueName,OrderID) Values ('10052005',1,'red','重要',1)
Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue,ParamValueName,OrderID) Values ('10052005',2,'blue','待办',2)
Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue,ParamValueName) Values ('30',7,'7','主任')");
        }

        /// <summary>
        /// 以该用户登录 (Session["UserID"])。Mono 的 System.Web 一经使用便以站点的 Web.config 读配置，
        /// 而测试宿主不是站点：这时换回读测试程序集配置的客户端配置系统
        /// </summary>
        public static void SignIn(long userId)
        {
            // A minimal request, with a response writing to a StringWriter, is enough to build the
            // context. The session container is in-process, with a 20-minute timeout.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Each call builds a new context and assigns it to HttpContext.Current, replacing the
            // previous one. A later SignIn therefore switches the user seen by code that reads
            // Session["UserID"].
            context.Session["UserID"] = userId;
            HttpContext.Current = context;
            Type manager = typeof(ConfigurationManager);
            // Creates the non-public ClientConfigurationSystem by reflection and installs it
            // through ConfigurationManager's non-public static ChangeConfigurationSystem. This is
            // done on every SignIn, after the context has been set.
            object client = Activator.CreateInstance(manager.Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);
            manager.GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { client });
        }

        /// <summary>
        /// 第一页 (100 行)，可只查未读 ("0") 或已读 ("1")
        /// </summary>
        public static Hashtable Page(string isRead)
        {
            Hashtable ht = new Hashtable();
            // @Page "0" is the first page. A null isRead leaves @IsRead out, so read and unread
            // rows both come back.
            ht.Add("@Page", "0");
            ht.Add("@PageSize", "100");
            if (isRead != null) ht.Add("@IsRead", isRead);
            return ht;
        }

        public static void Execute(string sql)
        {
            ReturnCode rc = DataSource.Execute(sql, null);
            // A null Message means success. Any message fails the test and becomes the assertion
            // text.
            Assert.True(rc.Message == null, rc.Message);
        }

        public static DataTable Query(string sql)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            Assert.True(rc.Message == null, rc.Message);
            return dt;
        }

        public static long Scalar(string sql)
        {
            // Takes row 0, column 0 of the result. A query that returns no rows throws instead of
            // returning a value.
            return PublicFuction.CNullToInt64(Query(sql).Rows[0][0]);
        }
    }

    /// <summary>
    /// This name must match the [Collection("Database")] attribute on each test class, so that all
    /// of them share one Database instance.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}

/*
 * Tests of Resource cover listing, viewing and read marking, and tests of ResourceKind cover kind
 * listing. Resource inserts a WEB_Resource row with State 2, a start date and a LimitDay, and
 * returns its generated ID, while assertions identify resources by ResourceID. HasResource checks
 * whether a list contains a given ResourceID.
 */
using System.Collections;
using System.Data;
using AdministrationLib.News;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class NewsTests
    {
        private static long Resource(long resourceId, string startDate, int limitDay)
        {
            // CreateBy 1 makes user 1 the creator. CreateDate is fixed so that the date-only
            // CDateTime can be asserted.
            Database.Execute("Insert Into WEB_Resource(ResourceID,Title,State,StartDate,LimitDay,CreateBy,CreateDate) Values (" + resourceId + ",'资料" + resourceId + "',2,'" + startDate + "'," + limitDay + ",1,'2026-01-02 08:30:00')");
            return Database.Scalar("Select ID From WEB_Resource Where ResourceID=" + resourceId);
        }

        private static bool HasResource(DataTable dt, long resourceId)
        {
            foreach (DataRow row in dt.Rows)
                if (PublicFuction.CNullToInt64(row["ResourceID"]) == resourceId) return true;
            return false;
        }


        [Fact]
        public void QueryAndView_FollowWhoMaySeeTheResource()
        {
            long open = Resource(501, "2026-01-01", 0);
            long forWangWu = Resource(502, "2026-01-01", 0);
            long forOffice = Resource(503, "2020-01-01", 10);
            // Resource 502 gets a relation with CID 3 and is hidden from user 2. Resource 503 gets
            // one with CID 1 and stays visible to user 2, who is in department 1. Resource 501,
            // which has no relation, is visible too.
            Database.Execute("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID) Values (0,'WEB_Resource',502,1,3) Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID) Values (0,'WEB_Resource',503,2,1)");
            Database.SignIn(2);
            DataTable list = new Resource().Query(Database.Page(null));
            Assert.True(HasResource(list, 501) && HasResource(list, 503));
            Assert.False(HasResource(list, 502));
            Assert.Equal("张三", list.Select("ResourceID=501")[0]["CreateUserName"]);

            DataTable view = new Resource().getResource(open);
            Assert.Equal("正常", view.Rows[0]["Status"]);
            Assert.Equal("内网", view.Rows[0]["TypeName"]);
            Assert.Equal("2026-01-02", view.Rows[0]["CDateTime"]);
            // Resource 503 started long ago with a 10-day limit, so its Status is the expired one.
            // getResourceAndNoAddHits leaves Hits untouched, whereas getResource raised the open
            // resource's Hits to 1.
            Assert.Equal("过期", new Resource().getResourceAndNoAddHits(forOffice).Rows[0]["Status"]);
            // The resource tied to user 3 returns no row to user 2.
            Assert.Equal(0, new Resource().getResource(forWangWu).Rows.Count);
            Assert.Equal(1, Database.Scalar("Select Hits From WEB_Resource Where ID=" + open));
            Assert.Equal(0, Database.Scalar("Select IsNull(Hits,0) From WEB_Resource Where ID=" + forOffice));
        }

        [Fact]
        public void ReadAll_LeavesNothingUnread()
        {
            Resource(511, "2026-01-01", 0);
            Database.SignIn(3);
            // Uses >= because unread resources from other tests may also exist.
            Assert.True(new Resource().Query(Database.Page("0")).Rows.Count >= 1);
            Assert.Equal(FuncReturnCode.Succeed, new Resource().ReadAll().Code);
            Assert.Equal(0, new Resource().Query(Database.Page("0")).Rows.Count);
            // After ReadAll, the unfiltered list shows ReadCount 1 on this resource.
            Assert.Equal(1L, new Resource().Query(Database.Page(null)).Select("ResourceID=511")[0]["ReadCount"]);
        }

        [Fact]
        public void QueryKind_AllKindsUnlessManagedByCreator_OwnOrOwnAndShared()
        {
            Database.Execute(@"Insert Into WEB_ResourceKind(KindName,IsShare,OrderID,CreateUserID) Values ('李四的',0,1,2)
Insert Into WEB_ResourceKind(KindName,IsShare,OrderID,CreateUserID) Values ('共享的',1,2,1)
Insert Into WEB_ResourceKind(KindName,IsShare,OrderID,CreateUserID) Values ('张三的',0,3,1)");
            Database.SignIn(2);
            // With no parameter row, all three kinds are listed. Once ParamTypeID 10000000, value
            // 203, is '0', user 2 sees only their own kind. The second argument 1 adds shared
            // kinds, with the shared kind second.
            Assert.Equal(3, new ResourceKind().QueryKind(new Hashtable()).Rows.Count);
            Database.Execute("Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue) Values ('10000000',203,'0')");
            DataTable own = new ResourceKind().QueryKind(new Hashtable());
            Assert.Equal(1, own.Rows.Count);
            Assert.Equal("李四的", own.Rows[0]["KindName"]);
            DataTable shared = new ResourceKind().QueryKind(new Hashtable(), 1);
            Assert.Equal(2, shared.Rows.Count);
            Assert.Equal("共享的", shared.Rows[1]["KindName"]);
        }
    }
}

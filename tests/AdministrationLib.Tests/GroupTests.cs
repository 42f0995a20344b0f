/*
 * Tests of Group cover creating groups, filling members by user-id list or by account list,
 * setting members as users or contacts, renaming, and deleting. Membership is read directly from
 * System_GroupList. Members returns a group's ContactIDs in ascending order, so lists can be
 * compared exactly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AdministrationLib.Public;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class GroupTests
    {
        private static List<long> Members(long groupId)
        {
            List<long> users = new List<long>();
            foreach (DataRow row in Database.Query("Select ContactID From System_GroupList Where GroupID=" + groupId + " Order By ContactID").Rows)
                users.Add(PublicFuction.CNullToInt64(row[0]));
            return users;
        }

        [Fact]
        public void SaveGroupByIdsAndAccounts_MyGroupUserReturnsExactlyThoseUsers()
        {
            Database.SignIn(4);
            // User 2 joins by id and user 3 by the account "wangwu". MyGroupUser then returns
            // exactly those two, with account and department name.
            Assert.Equal(5, new Group().SaveGroup("项目组", "2", "wangwu").Code);
            DataTable users = new Group().MyGroupUser(4);
            Assert.Equal(2, users.Rows.Count);
            Assert.Equal(1, users.Select("UserName='李四' And Account='lisi'").Length);
            Assert.Equal(1, users.Select("UserName='王五' And DepartmentName='财务部'").Length);
            Assert.Equal("项目组", users.Rows[0]["GroupName"]);
            DataTable groups = new Group().Query(null);
            Assert.Equal(1, groups.Rows.Count);
            Assert.Equal(2L, groups.Rows[0]["GroupNum"]);
            Assert.Equal("项目组", new Group().MyGroup(null).Rows[0]["Name"]);
        }

        [Fact]
        public void Members_AreReplacedByEachForm()
        {
            Database.SignIn(1);
            // add returns the new group's id, which must equal the largest ID in System_Group.
            int id = new Group().add("同事", "System_Users", "0");
            Assert.Equal(id, (int)Database.Scalar("Select Max(ID) From System_Group"));
            // Each SaveGroup call replaces the whole member list. "2,3" gives members 2 and 3, and
            // the account "wangwu" alone then leaves only 3.
            new Group().SaveGroup(id, "2,3", "");
            Assert.Equal(new List<long> { 2, 3 }, Members(id));
            new Group().SaveGroup(id, "", "wangwu");
            Assert.Equal(new List<long> { 3 }, Members(id));
            // SetGroupAgentUsers also replaces the members. It returns 2 for "1,2", after which
            // the members are exactly 1 and 2.
            Assert.Equal(2, new Group().SetGroupAgentUsers("1,2", id.ToString()));
            Assert.Equal(new List<long> { 1, 2 }, Members(id));
            Database.Execute("Insert Into Office_Contact(Name) Values ('客户甲') Insert Into Office_Contact(Name) Values ('客户乙')");
            long contact = Database.Scalar("Select Max(ID) From Office_Contact");
            // Of the new contact and the id 99999, which has no contact row, only one is counted.
            // An empty list gives 0.
            Assert.Equal(1, new Group().SetGroupAgent(contact + ",99999", id.ToString()));
            Assert.Equal(0, new Group().SetGroupAgent("", id.ToString()));
        }

        [Fact]
        public void RenameAndDelete()
        {
            Database.SignIn(1);
            int id = new Group().add("旧名", "System_Users", "0");
            Assert.Equal(1, new Group().update("新名", "System_Users", "1", id.ToString()));
            Assert.Equal("新名", Database.Query("Select Name From System_Group Where ID=" + id).Rows[0][0]);
            Hashtable ht = new Hashtable();
            ht.Add("Name", "再改");
            Assert.Equal(1, new Group().Save(ht, id.ToString()).Code);
            Assert.Equal("再改", Database.Query("Select Name From System_Group Where ID=" + id).Rows[0][0]);
            // An empty Hashtable changes nothing: Code is 0 and the name stays as it was.
            Assert.Equal(0, new Group().Save(new Hashtable(), id.ToString()).Code);
            Assert.Equal("再改", Database.Query("Select Name From System_Group Where ID=" + id).Rows[0][0]);
            new Group().SaveGroup(id, "2", "");
            Database.SignIn(2);
            // User 2 is a member but not the creator, so Delete returns 0. The creator's Delete
            // returns 2, and the group row is gone.
            Assert.Equal(0, new Group().Delete(id.ToString()));
            Database.SignIn(1);
            Assert.Equal(2, new Group().Delete(id.ToString()));
            Assert.Equal(0, Database.Scalar("Select Count(*) From System_Group Where ID=" + id));
            // After a delete, add still returns the id of the row it just inserted.
            Assert.Equal(new Group().add("新组", "System_Users", "0"), (int)Database.Scalar("Select Max(ID) From System_Group"));
        }
    }
}

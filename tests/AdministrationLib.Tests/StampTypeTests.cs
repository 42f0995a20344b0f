/*
 * Exercises the stamp-type tree in StampTypeSet and StampTypeItem against a live database. Each
 * test inserts its own rows with add, which returns the new ID. Those IDs are passed back as
 * strings to link a child to its father. The assertions cover layers, leaf detection, deleting a
 * subtree, subtree and report lookups, the parent-before-child order, the slash-joined ancestor
 * path and an item tree built by hand. Counts are compared with a direct Count(*) so rows left by
 * other tests do not matter.
 */
using System.Collections.Generic;
using System.Data;
using AdministrationLib.Stamp;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so the Count(*) comparisons never see rows
    /// another test is inserting.
    /// </summary>
    [Collection("Database")]
    public class StampTypeTests
    {
        /// <summary>
        /// The other arguments are fixed values, and an empty fatherId makes the new type a root.
        /// </summary>
        private static int Add(string name, string fatherId)
        {
            return new StampTypeSet().add(name, "", fatherId, "1", "");
        }

        [Fact]
        public void AddAndUpdate_SetLayerFromTheFather()
        {
            int root = Add("行政类", "");
            int child = Add("公章类", root.ToString());
            StampTypeSet set = new StampTypeSet();
            // The root gets layer 1 and its child layer 2, which shows add sets a child one layer
            // below its father.
            Assert.Equal(1, set.getLayer(root.ToString()));
            Assert.Equal(2, set.getLayer(child.ToString()));
            Assert.False(set.isLeaf(root.ToString()));
            Assert.True(set.isLeaf(child.ToString()));
            Assert.Equal(1, set.update("印章类", "备注", "5", child));
            // Query takes a filter fragment that starts with And and uses alias A.
            DataTable rows = set.Query(" And A.FatherID='" + root + "'");
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal("印章类", rows.Rows[0]["StampTypeName"]);
            Assert.Equal("00000000", rows.Rows[0]["Flag"]);
            Assert.Equal(1, set.findClass(child.ToString()));
            Assert.Equal(Database.Scalar("Select Count(*) From Administration_StampType"), set.findAll());
        }

        [Fact]
        public void Delete_RemovesTheWholeSubtreeAndNothingElse()
        {
            int root = Add("待删", "");
            int child = Add("待删子", root.ToString());
            Add("待删孙", child.ToString());
            int other = Add("保留", "");
            Add("保留子", other.ToString());
            long before = Database.Scalar("Select Count(*) From Administration_StampType");
            Database.SignIn(1);
            Assert.True(new StampTypeSet().delete(root) > 0);
            // The removed subtree held three rows (root, child, grandchild), so the count drops by
            // exactly 3 while the other root and its child stay.
            Assert.Equal(before - 3, Database.Scalar("Select Count(*) From Administration_StampType"));
            Assert.Equal(0, Database.Scalar("Select Count(*) From Administration_StampType Where StampTypeName Like '待删%'"));
        }

        [Fact]
        public void TreeQueries_FindASubtreeReportSetAndOrder()
        {
            StampTypeSet set = new StampTypeSet();
            int root = set.add("树根", "", "", "9", "");
            int other = set.add("另根", "", "", "9", "");
            int child = set.add("树枝", "", root.ToString(), "5", "");
            int leaf = set.add("树叶", "", child.ToString(), "1", "");
            // Only the two roots get a ReportID, so GetReportSet on the leaf must reach up to the
            // root to find one.
            Database.Execute("Update Administration_StampType Set ReportID='R' Where StampTypeID IN(" + root + "," + other + ")");
            DataTable tree = new StampTypeSet().findA(root.ToString());
            Assert.Equal(3, tree.Rows.Count);
            // The leaf sits two levels below the searched root, and findA reports LayerID 2 for it
            // as a long.
            Assert.Equal(2L, tree.Select("StampTypeName='树叶'")[0]["LayerID"]);
            Assert.Equal(root.ToString(), tree.Select("StampTypeName='树枝'")[0]["FatherID"]);
            Assert.Equal((long)root, new StampTypeSet().GetReportSet(leaf).Rows[0]["StampTypeID"]);

            List<long> mine = new List<long> { root, other, child, leaf };
            List<string> seen = new List<string>();
            // Only this test's four rows are checked, and each must follow its father in
            // queryAll's order.
            foreach (DataRow row in new StampTypeSet().queryAll().Rows)
            {
                if (!mine.Contains((long)row["StampTypeID"])) continue;
                Assert.True(row["FatherID"].ToString() == "" || seen.Contains(row["FatherID"].ToString()), row["StampTypeName"] + " 在其父节点之前");
                seen.Add(row["StampTypeID"].ToString());
            }
            Assert.Equal(4, seen.Count);
            string path = " And A.StampTypeID=" + leaf;
            Assert.Equal("树根/树枝/树叶", set.Query(path).Rows[0]["AncestorName"]);
            // Renaming the middle node must change the middle part of the leaf's ancestor path.
            set.update("新枝", "", "5", child);
            Assert.Equal("树根/新枝/树叶", set.Query(path).Rows[0]["AncestorName"]);
            Assert.Equal(Database.Scalar("Select Count(*) From Administration_StampType"), new StampTypeSet().queryAll("").Rows.Count);
            // The doubled quote stores a literal apostrophe, and the test expects queryAll to
            // match that text against StyleID.
            Database.Execute("Update Administration_StampType Set StyleID='红头''A' Where StampTypeID=" + leaf);
            Assert.Equal("树叶", new StampTypeSet().queryAll("红头'A").Rows[0]["StampTypeName"]);
        }

        [Fact]
        public void StampTypeItem_FindsAGrandchild()
        {
            int root = Add("项根", "");
            int child = Add("项枝", root.ToString());
            int leaf = Add("项叶", child.ToString());
            // Ordering by LayerID puts the root, child and leaf in rows 0, 1 and 2.
            DataTable rows = Database.Query("Select * From Administration_StampType Where StampTypeID IN(" + root + "," + child + "," + leaf + ") Order By LayerID");
            StampTypeItem top = new StampTypeItem(rows.Rows[0]);
            StampTypeItem middle = new StampTypeItem(rows.Rows[1]);
            middle.addChild(new StampTypeItem(rows.Rows[2]));
            top.addChild(middle);
            Assert.True(top.hasChild);
            Assert.Single(top.Childs);
            // The leaf is found through the middle item, and the unknown ID 0 yields null.
            Assert.Equal("项叶", top.getChildById(leaf.ToString()).StampTypeName);
            Assert.Null(top.getChildById("0"));
        }
    }
}

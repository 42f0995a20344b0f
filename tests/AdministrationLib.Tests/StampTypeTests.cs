using System.Collections.Generic;
using System.Data;
using AdministrationLib.Stamp;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class StampTypeTests
    {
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
            Assert.Equal(1, set.getLayer(root.ToString()));
            Assert.Equal(2, set.getLayer(child.ToString()));
            Assert.False(set.isLeaf(root.ToString()));
            Assert.True(set.isLeaf(child.ToString()));
            Assert.Equal(1, set.update("印章类", "备注", "5", child));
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
            Assert.Equal(before - 3, Database.Scalar("Select Count(*) From Administration_StampType"));
            Assert.Equal(0, Database.Scalar("Select Count(*) From Administration_StampType Where StampTypeName Like '待删%'"));
        }

        [Fact]
        public void TreeQueries_FindASubtreeReportSetAndOrder()
        {
            int root = Add("树根", "");
            int other = Add("另根", "");
            int child = Add("树枝", root.ToString());
            int leaf = Add("树叶", child.ToString());
            Database.Execute("Update Administration_StampType Set AncestorID='9|',ReportID='R' Where StampTypeID IN(" + root + "," + other + ")"
                + " Update Administration_StampType Set AncestorID='9|" + root + "|' Where StampTypeID=" + child
                + " Update Administration_StampType Set AncestorID='9|" + root + "|" + child + "|' Where StampTypeID=" + leaf);
            DataTable tree = new StampTypeSet().findA(root.ToString());
            Assert.Equal(3, tree.Rows.Count);
            Assert.Equal(2L, tree.Select("StampTypeName='树叶'")[0]["LayerID"]);
            Assert.Equal(root.ToString(), tree.Select("StampTypeName='树枝'")[0]["FatherID"]);
            Assert.Equal((long)root, new StampTypeSet().GetReportSet(leaf).Rows[0]["StampTypeID"]);

            List<string> order = new List<string>();
            foreach (DataRow row in new StampTypeSet().queryAll().Rows)
                if (row["AncestorID"].ToString().StartsWith("9|")) order.Add(row["StampTypeName"].ToString());
            Assert.Equal(new[] { "树根", "树枝", "树叶", "另根" }, order.ToArray());
            Assert.Equal(Database.Scalar("Select Count(*) From Administration_StampType"), new StampTypeSet().queryAll("").Rows.Count);
        }

        [Fact]
        public void StampTypeItem_FindsAGrandchild()
        {
            int root = Add("项根", "");
            int child = Add("项枝", root.ToString());
            int leaf = Add("项叶", child.ToString());
            DataTable rows = Database.Query("Select * From Administration_StampType Where StampTypeID IN(" + root + "," + child + "," + leaf + ") Order By LayerID");
            StampTypeItem top = new StampTypeItem(rows.Rows[0]);
            StampTypeItem middle = new StampTypeItem(rows.Rows[1]);
            middle.addChild(new StampTypeItem(rows.Rows[2]));
            top.addChild(middle);
            Assert.True(top.hasChild);
            Assert.Single(top.Childs);
            Assert.Equal("项叶", top.getChildById(leaf.ToString()).StampTypeName);
            Assert.Null(top.getChildById("0"));
        }
    }
}

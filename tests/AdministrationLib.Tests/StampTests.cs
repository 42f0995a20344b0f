/*
 * Tests of StampManage on WF_StampManage. Stamp builds the field Hashtable for a stamp name and
 * type, created by user 1. State returns "valid/total" for a name and counts State 0 rows as
 * valid, so "2/3" means two valid rows out of three.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AdministrationLib.Stamp;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class StampTests
    {
        private static Hashtable Stamp(string name, string typeId)
        {
            Hashtable ht = new Hashtable();
            ht.Add("StampName", name);
            ht.Add("StampTypeID", typeId);
            ht.Add("CreateUserId", "1");
            return ht;
        }

        private static string State(string name)
        {
            return Database.Query("Select Count(*) From WF_StampManage Where StampName='" + name + "' And State=0").Rows[0][0] + "/"
                + Database.Query("Select Count(*) From WF_StampManage Where StampName='" + name + "'").Rows[0][0];
        }

        [Fact]
        public void Add_RefusesASecondValidStampOfTheSameNameAndType_ButReplacesItsSource()
        {
            StampManage stamps = new StampManage();
            // The same name with a different type is accepted. Repeating both name and type is
            // refused, with the name in Summary and no row added, and Copy is refused the same
            // way.
            Assert.Equal(1, stamps.Add(Stamp("合同章", "1")).Code);
            Assert.Equal(1, stamps.Add(Stamp("合同章", "2")).Code);
            ReturnCode refused = stamps.Add(Stamp("合同章", "1"));
            Assert.Equal("合同章", refused.Summary);
            Assert.Equal("2/2", State("合同章"));
            Assert.Equal("合同章", stamps.Copy(Stamp("合同章", "1")).Summary);

            // CheckVal returns the matching valid stamp's ID. Passing that ID as SourceId lets Add
            // go through, and it sets the old row's State to 1, leaving three rows of which two
            // are valid.
            string oldId = stamps.CheckVal(Stamp("合同章", "1"))["ID"].ToString();
            Hashtable replace = Stamp("合同章", "1");
            replace.Add("SourceId", oldId);
            Assert.Equal(1, stamps.Add(replace).Code);
            Assert.Equal("2/3", State("合同章"));
            Assert.Equal(1L, Database.Query("Select State From WF_StampManage Where ID=" + oldId).Rows[0][0]);
            Hashtable failed = Stamp("合同章", "1");
            failed.Add("SourceId", stamps.CheckVal(failed)["ID"]);
            // Remark is not a column, so this Add returns Error and nothing changes: the counts
            // stay at 2/3.
            failed.Add("Remark", "无此列");
            Assert.Equal(FuncReturnCode.Error, stamps.Add(failed).Code);
            Assert.Equal("2/3", State("合同章"));
            // When no valid stamp matches, CheckVal gives ID "0".
            Assert.Equal("0", stamps.CheckVal(Stamp("合同章", "3"))["ID"]);
        }

        [Fact]
        public void QueryByPartOfTheName_AndQueryName()
        {
            StampManage stamps = new StampManage();
            stamps.Add(Stamp("财务专用章", "5"));
            stamps.Add(Stamp("发票专用章", "5"));
            stamps.Add(Stamp("财务专用章", "6"));
            Hashtable ht = new Hashtable();
            // @StampName matches part of the name and @StampTypeID limits results to type 5. The
            // total counts both matches, while @PageSize 1 returns one row, the second stamp
            // added.
            ht.Add("@StampName", "专用");
            ht.Add("@StampTypeID", 5L);
            ht.Add("@PageSize", 1);
            long total;
            DataTable page = stamps.Query(ht, out total);
            Assert.Equal(2, total);
            Assert.Equal(1, page.Rows.Count);
            Assert.Equal("发票专用章", page.Rows[0]["StampName"]);
            Assert.Equal(2, stamps.QueryName("财务专用章").Rows.Count);
        }

        [Fact]
        public void UpdateStateAndDel()
        {
            Database.SignIn(2);
            StampManage stamps = new StampManage();
            stamps.Add(Stamp("人事章", "7"));
            stamps.Add(Stamp("行政章", "7"));
            long first = Database.Scalar("Select ID From WF_StampManage Where StampName='人事章'");
            long second = Database.Scalar("Select ID From WF_StampManage Where StampName='行政章'");
            // UpdateState(1, ids) sets the listed stamp to State 1, so the valid count falls to
            // 0/1.
            Assert.Equal(1, stamps.UpdateState(1, new List<long> { first }).Code);
            Assert.Equal("0/1", State("人事章"));
            // Del takes a comma list and still reports 1 with the non-numeric "x" in it. The stamp
            // is kept but no longer valid, and UpdateUserId records the signed-in user 2.
            Assert.Equal(1, stamps.Del(second + ",x").Code);
            Assert.Equal(2L, Database.Query("Select UpdateUserId From WF_StampManage Where ID=" + second).Rows[0][0]);
            Assert.Equal("0/1", State("行政章"));
        }
    }
}

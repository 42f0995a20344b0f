/*
 * Reads and edits the stamp category tree in Administration_StampType. In each row, FatherID names
 * the parent, LayerID gives the depth, AncestorID lists ancestor IDs each followed by '|', and
 * AncestorName joins names with '/'. add derives LayerID, AncestorID and AncestorName from the
 * parent before inserting, and update rewrites AncestorName across a node's subtree, which keeps
 * these path columns matched to the tree. Queries either return a DataTable or load the base class
 * through submit, and text IDs go through EscapeSql before they are placed in SQL.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;


namespace AdministrationLib.Stamp
{
    /// <summary>
    /// 印章类别
    /// </summary>
    public class StampTypeSet : BusinessBase
    {
        /// <summary>
        /// Passes the category table name to BusinessBase.
        /// </summary>
        public StampTypeSet(): base("Administration_StampType")
        {
        }

        /// <summary>
        /// 查询直上直下树(包括子节点及所有父辈节点，所有子辈节点,按层次及排序ＩＤ排序)
        /// </summary>
        /// <param name="StampTypeID"></param>
        /// <returns></returns>
        public DataTable findA(string StampTypeID)
        {
            // Walks downward with a stack table. Each pass takes one node at the current level,
            // records it in #FileList with that level, removes it from the stack, and pushes its
            // children one level deeper. When a level is empty, the walk backs up one level, and
            // it ends when the level falls to -1. The result is the starting node and its
            // descendants in depth-first order, with LayerID counted from the start. Example: node
            // 1 with children 2 and 3 gives 1 at level 0 and 2 and 3 at level 1.
            string sql = " DECLARE @lvl smallint          --层次关系 \n" +
  "  DECLARE @c_ID int \n" +
  " DECLARE @title varchar(250)    --标题 \n" +
  "  DECLARE @Child_node varchar(50) \n" +
  "  select @Child_node='" + EscapeSql(StampTypeID) + "' \n" +
  "  --create temporary table  \n" +
  "  CREATE TABLE #stack (Child_node varchar(50),Lvl smallint) \n" +
  "  --create target table \n" +
  "  CREATE TABLE #FileList( \n" +
  "  LayerID smallint, \n" +
  "  FatherID varchar(250), \n" +
  "  StampTypeID int, \n" +
  "  StampTypeName varchar(250)  \n" +
  "  ) \n" +
  "  --initial \n" +
  "  INSERT INTO #stack VALUES(@Child_node,0) \n" +
  "   \n" +
  "  SELECT @Lvl = 0 \n" +
  "  --main loop \n" +
  "  WHILE @Lvl > -1 \n" +
  "  BEGIN \n" +
  "     IF EXISTS(SELECT * FROM #stack WHERE Lvl = @Lvl) \n" +
  "     BEGIN \n" +
  "  \tSELECT @Child_node = Child_node \n" +
  "  \tFROM #stack \n" +
  "  \tWHERE Lvl = @Lvl \n" +
  "  \tINSERT INTO #FileList (LayerID,FatherID,StampTypeID,StampTypeName ) \n" +
  "  \t ( SELECT @lvl,FatherID,StampTypeID,StampTypeName FROM Administration_StampType WHERE StampTypeID = @Child_node ) \n" +
  "  \t DELETE FROM #stack \n" +
  "  \tWHERE Lvl = @Lvl AND Child_node = @Child_node \n" +
  "  \tINSERT INTO #stack \n" +
  "  \tSELECT StampTypeID,@Lvl +1 \n" +
  "  \tFROM Administration_StampType \n" +
  "  \tWHERE FatherID = @Child_node \n" +
  "  \tIF @@ROWCOUNT > 0 \n" +
  "      \t SELECT @Lvl = @Lvl + 1 \n" +
  "     END \n" +
  "     ELSE \n" +
  "     \tSELECT @Lvl = @Lvl - 1 \n" +
  "  END \n" +
  "  SELECT * FROM #FileList \n" +
  "   \n" +
  "  DROP Table #FileList \n" +
  "  DROP Table #stack \n" +
  " ";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 检索印章类目
        /// </summary>
        /// <returns>datatable</returns>
        public DataTable queryAll()
        {
            // The key is AncestorID plus the node's own ID and '|', so every node sorts directly
            // after its ancestors' keys. Example: root 1 has key '1|', and its child 4 has
            // AncestorID '1|' and key '1|4|'.
            string sql = " SELECT * FROM " + TableName + " \n ORDER BY [AncestorID]+CONVERT(VARCHAR(20),[StampTypeID])+'|'," +
                "[OrderID],[StampTypeID] \n";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 检索印章类目
        /// </summary>
        /// <returns>datatable</returns>
        public DataTable GetReportSet(long ID)
        {
            // Climbs through FatherID until it reaches a node with no parent or one with a
            // non-empty ReportID, then returns that row. A starting node that has a ReportID
            // returns itself. Example: the chain 9 → 5 → 2, where only 5 has a ReportID, returns
            // row 5.
            string sql = "Declare @ID bigint \n" +
                    "Set @ID=" + ID + " \n" +
                    "While Exists(select * from Administration_StampType Where StampTypeID= @ID And IsNull(FatherID,'')!='' \n" +
                    "\tAnd StampTypeID Not IN(Select StampTypeID From Administration_StampType Where StampTypeID= @ID And IsNull(ReportID,'')!='') ) \n" +
                    "Begin\n" +
                    "\tselect @ID=Convert(bigint,FatherID) from Administration_StampType Where StampTypeID=@ID\n" +
                    "End\n" +
                    "select * from Administration_StampType Where StampTypeID=@ID \n" ;
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 检索印章类目
        /// </summary>
        public override int findAll()
        {
            // Loads every category into the base class sorted by LayerID, so shallower layers come
            // first, then by OrderID; the method returns submit's result.
            string sql = " SELECT * FROM " + TableName + " ORDER BY LayerID,OrderID";
            return this.submit(sql, OperatorType.Select);
        }

        /// <summary>
        /// 按样式查询印章类别
        /// </summary>
        /// <returns>datatable</returns>
        public DataTable queryAll(string StyleCatalog)
        {
            string sql = " SELECT * FROM " + TableName + " \n";
            ParameterList pl = new ParameterList();
            if (StyleCatalog != null && !StyleCatalog.Equals(""))
            {
                // IN holds a single parameter, so a comma-separated StyleCatalog is compared as
                // one whole string and not as a list.
                sql += " Where StyleID IN(@StyleID) \n";
                pl.addParameter("@StyleID", StyleCatalog.Trim());
            }
            sql += " ORDER BY LayerID,OrderID";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 根据ID查找印章类别的层级
        /// </summary>
        /// <param name="StampTypeID">印章类别ID</param>
        /// <returns>层级</returns>
        public int getLayer(string StampTypeID)
        {

            // A missing row and a null LayerID both give 0, so in add a child of an unknown
            // FatherID gets layer 1.
            string sql = " SELECT ISNULL(LayerID,0) AS LayerID FROM " + TableName +
                " WHERE StampTypeID = '" + EscapeSql(StampTypeID) + "'";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dataTable.Rows[0].ItemArray[0]);
            }
            return 0;
        }

        /// <summary>
        /// 查询符合条件的记录集
        /// </summary>
        /// <param name="Condition">查询条件</param>
        /// <returns>datatable</returns>
        public DataTable Query(string Condition)
        {
            // Condition follows 'Where 1=1', so it must begin with a connector such as And, as add
            // does.
            string sql = " SELECT A.* FROM " + TableName + " A  \n Where 1=1 ";
            if (!string.IsNullOrEmpty(Condition))
                sql += Condition;

            sql += " ORDER BY A.LayerID,A.OrderID";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 按印章类别ID查询印章类别
        /// </summary>
        /// <param name="StampTypeID">印章类别ID</param>
        public int findClass(string StampTypeID)
        {
            // Loads the matching category rows into the base class and returns submit's result.
            string sql = " SELECT * From " + TableName +
                " Where StampTypeID = '" + EscapeSql(StampTypeID) + "' order by OrderID";
            return this.submit(sql, OperatorType.Select);
        }

        /// <summary>
        /// 是否是页节点
        /// </summary>
        /// <param name="stampTypeID">StampTypeID</param>
        /// <returns>是否是叶结点</returns>
        public bool isLeaf(string StampTypeID)
        {
            // A node is a leaf when no row names it as FatherID, so an ID that does not exist also
            // counts as a leaf.
            string sql = " SELECT * From " + TableName +
                " Where FatherID = '" + EscapeSql(StampTypeID) + "'";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            if (dataTable.Rows.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 新增印章类别
        /// </summary>
        public int add(string StampTypeName, string Remark, string FatherID,
            string OrderID, string Flag)
        {
            // The layer is the parent's layer plus one. When the parent row exists, its ID and '|'
            // are appended to its AncestorID, and '/' plus the new name are appended to its
            // AncestorName. Example: parent 3 at layer 2 with '1|' and 'A/B' gives a child at
            // layer 3 with '1|3|' and 'A/B/New'. With no parent row, AncestorID is empty and
            // AncestorName is just the name.
            int LayerID = this.getLayer(FatherID) + 1;
            string AncestorID = "", AncestorName = StampTypeName;
            DataTable father = this.Query(" And A.StampTypeID='" + EscapeSql(FatherID) + "'");
            if (father.Rows.Count > 0)
            {
                AncestorID = PublicFuction.CNullToStr(father.Rows[0]["AncestorID"]) + father.Rows[0]["StampTypeID"] + "|";
                AncestorName = PublicFuction.CNullToStr(father.Rows[0]["AncestorName"]) + "/" + StampTypeName;
            }
            this.Parameters.addParameter("@StampTypeName", StampTypeName);
            this.Parameters.addParameter("@Remark", Remark);
            this.Parameters.addParameter("@FatherID", FatherID);
            this.Parameters.addParameter("@LayerID", LayerID.ToString());
            this.Parameters.addParameter("@AncestorID", AncestorID);
            this.Parameters.addParameter("@AncestorName", AncestorName);
            this.Parameters.addParameter("@OrderID", OrderID);
            // A null or empty Flag is stored as eight zeros.
            this.Parameters.addParameter("@Flag", string.IsNullOrEmpty(Flag) ? "00000000" : Flag);
            return this.submit(OperatorType.Insert);
        }

        /// <summary>
        /// 删除节点本身以及其子节点
        /// </summary>
        /// <param name="Id">ID</param>
        /// <returns>删除的记录数</returns>
        public int delete(long Id)
        {

            // Collects the node and its descendants one layer at a time. Starting at the node's
            // own layer and going up to the deepest LayerID in the table, each pass adds rows
            // whose FatherID is already in #temp1 and whose LayerID equals the current layer.
            // Children sit one layer deeper, so they are picked up on the pass after their parent
            // has been added.
            string sql = "declare @inID int \n" +
                "declare @curlayer int \n" +
                "declare @maxlayer int \n" +
                "set @inID=" + System.Convert.ToString(Id) +
                " \nselect @curlayer=ISNULL(LayerID,0) from " + TableName + " where  StampTypeID= @inID \n" +
                "select @maxlayer=ISNULL(max(LayerID),0) from " + TableName + "  \n" +
                "CREATE TABLE  #temp1( \n" +
                "\tStampTypeID bigint not null \n" +
                " ) \n" +
                "insert into #temp1 (StampTypeID) values(@inID) \n" +
                "while @curlayer<=@maxlayer \n" +
                "\tbegin \n" +
                "\tinsert into #temp1 (StampTypeID)  select StampTypeID from Administration_StampType where FatherID in(select StampTypeID from #temp1) and LayerID=@curlayer \n" +
                "\tset @curlayer=@curlayer+1 \n" +
                "\tend \n" +
                "Delete  " +  TableName +  " where StampTypeID in (select DISTINCT  StampTypeID from #temp1) \n" +
                "DROP Table #temp1 ";

            ReturnCode rc = DataSource.Execute(sql, null);
            if (rc.Code > 0)
            {
                // Reports the outcome through PublicFuction.PopMsg and then returns rc.Code.
                PublicFuction.PopMsg("处理成功!");
            }
            else
            {
                PublicFuction.PopMsg("处理失败!" + rc.Message);
            }

            return rc.Code;
        }

        public int update(string StampTypeName, string Remark,
            string OrderID, long id)
        {
            //节点及其子辈节点的全称随名称更新
            string sql = "Declare @Old nvarchar(1000),@New nvarchar(1000),@AncestorID varchar(250) \n" +
                "Select @Old=A.AncestorName,@AncestorID=A.AncestorID+CONVERT(VARCHAR(20),A.StampTypeID)+'|', \n" +
                "\t@New=ISNULL(F.AncestorName+'/','')+'" + EscapeSql(StampTypeName) + "' \n" +
                "From " + TableName + " A Left Join " + TableName + " F On F.StampTypeID=A.FatherID Where A.StampTypeID=" + id + " \n" +
                "Update " + TableName + " Set AncestorName=Replace('|'+AncestorName,'|'+@Old,@New) \n" +
                "Where StampTypeID=" + id + " Or AncestorID Like @AncestorID+'%' ";
            DataSource.Execute(sql, null);
            this.Parameters.addParameter("@StampTypeName", StampTypeName);
            this.Parameters.addParameter("@OrderID", OrderID);
            this.Parameters.addParameter("@Remark", Remark);
            this.Parameters.addConditions("AND", "StampTypeID=" + System.Convert.ToString(id));
            return this.submit(OperatorType.Update);
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal; null stays null and is
            // added to a concatenated string as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}

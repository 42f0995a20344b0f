/*
 * Reads and maintains user groups kept in System_Group and their member rows in System_GroupList,
 * linked by GroupID and ContactID. Most methods build SQL text and run it through DataSource, and
 * several take the current user's ID from the web session so that they see or change only groups
 * that user created. Member saves work as a sync: the wanted members are gathered into a temporary
 * table, rows missing from it are deleted, and absent ones are inserted, so repeating a call
 * leaves the same set. The group row itself is inserted or updated through the base class's
 * Parameters and submit.
 */
using System;
using System.Data;
using COSystemLib;
using System.Web;
using System.Text;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Collections;
namespace AdministrationLib.Public
{
    public class Group : BusinessBase
    {
        /// <summary>
        /// Passes the table name System_Group to BusinessBase; the Parameters and submit calls in
        /// update and add are made on this instance.
        /// </summary>
        public Group() : base("System_Group")
        { 
        }

        /// <summary>
        /// 得出组
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // The left join keeps groups that have no member rows; for those, Count(B.ID) counts
            // no non-null IDs, so GroupNum is 0.
            string sql =
            "Select A.ID,A.[Name],Count(B.ID) As GroupNum From System_Group A  WITH(NOLOCK) \n" +
            "Left Join System_GroupList B  WITH(NOLOCK)  \n" +
            " ON A.ID=B.GroupID \n Where  \n" +
            " A.CreateUserID IN(" + HttpContext.Current.Session["UserID"].ToString() + ") \n" +
            " \n";

            // The WHERE clause ends right after the creator filter, so Condition is appended as is
            // and must begin with a connector such as And; Group By is added after it.
            if (Condition != null)
            {
                sql += Condition;
            }
            // Both selected columns are grouped so that Count is computed per group.
            sql += " Group By A.ID,A.[Name] \n";
            DataTable dataTable = new DataTable();
            // No parameter list is passed because every value is already in the SQL text.
            DataSource.Query(sql, null, dataTable);
            return dataTable;

        }
        /// <summary>
        /// 得出自己的组
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable MyGroup(string Condition)
        {
            // Uses the same creator filter as Query, with = in place of IN and no member count,
            // and sorts by ascending group ID.
            string sql =
            "Select A.ID,A.[Name] From System_Group A  WITH(NOLOCK) \n" +
            " Where A.CreateUserID =" + HttpContext.Current.Session["UserID"].ToString() + " \n" +
            " \n";
            // Condition goes between the creator filter and Order By, so it must begin with a
            // connector such as And.
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += " Order By A.ID  \n";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 查询userid用户创建的组的用户成员
        /// </summary>
        /// <returns></returns>
        public DataTable MyGroupUser(long userID)
        {
            // Starts from membership rows, so each result row is one member of one group. The
            // WHERE tests on g.TableName and g.CreateUserID drop rows with no matching group even
            // though that join is a left join. Users whose IsDifficulty is 0 are kept only when
            // ShowState is 0 or null, and users with a non-zero IsDifficulty are kept whatever
            // their ShowState. Rows come newest group first by CreateDate, and ties go to the
            // higher group ID.
            string sql = @"
            SELECT A.UserID,A.UserName,a.Account,a.MobilePhone,a.Sex,
            D.DepartmentName,D.AncestorName,gl.GroupID,g.Name as GroupName,f.ParamValueName As BusinessName
	            FROM System_GroupList gl  WITH(NOLOCK)  
             left join System_Group g  WITH(NOLOCK) on g.ID = gl.GroupID 
             left join System_Users A  WITH(NOLOCK) on A.UserID = gl.ContactID
             Left join System_Department D  WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
             left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 

             WHERE g.TableName='System_Users' and gl.ContactID is not null
             and g.CreateUserID =@UserID AND ((a.IsDifficulty = 0 AND ISNULL(a.ShowState,0) = 0) OR ISNULL(A.IsDifficulty,'') <>0) 
             order by g.CreateDate desc,g.ID desc
            ";
            ParameterList parameterList = new ParameterList();
            // Here the owner is a caller-supplied bigint parameter instead of the session value.
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, userID);

            DataTable dataTable = new DataTable();
            DataSource.Query(sql, parameterList, dataTable);
            return dataTable;
        }

        /// <summary>
        /// Replaces the members of an existing group with the union of users found by ID in UserID
        /// and by account in Account. UserID and Account must not be null because their Length is
        /// read. An empty list is replaced by -1 or '-1' so that its IN list is never empty, which
        /// SQL Server rejects. Example: UserID '5,7' and an Account that resolves to user 9 give
        /// #Table {5,7,9}; if the current members are 3 and 5, then 3 is deleted, 7 and 9 are
        /// inserted, and 5 stays.
        /// </summary>
        public ReturnCode SaveGroup(long GroupID, string UserID, string Account)
        {
            // Union drops duplicates, and only IDs that exist in System_Users reach #Table. The
            // delete runs before the insert, and the index serves the two Not Exists lookups.
            string sql =
            "create table  #Table (UserID bigint)\n" +
            "create index idx_#Table_UserID on #Table (UserID) \n" +
            "Insert Into  #Table(UserID) \n" +
            "Select A.UserID From (Select UserID From System_Users Where UserID IN(" +
            (UserID.Length > 0 ? PublicFuction.FormatIN(UserID) : "-1") +
            ") \nUnion \nSelect UserID From System_Users Where Account IN(" +
            (Account.Length > 0 ? PublicFuction.FormatStrIN(Account) : "'-1'") +
            ") \n) A  \n" +
            "Delete System_GroupList From System_GroupList A Where " +
            " GroupID=@GroupID And Not Exists(Select 1 From #Table T Where T.UserID=A.ContactID) \n" +
            "Insert Into System_GroupList(GroupID,ContactID) \n" +
            "Select @GroupID,T.UserID From #Table T \n Where Not Exists(Select 1 From System_GroupList G Where GroupID=@GroupID And G.ContactID=T.UserID) \n" +
            "drop table #Table \n";

            // Only GroupID is passed as a parameter; both member lists are written into the SQL
            // text.
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@GroupID", SqlDbType.BigInt, 0, GroupID);
            return DataSource.Execute(sql, parameterList);
        }

        /// <summary>
        /// Builds one UPDATE of System_Group from the hashtable. Each key becomes a bracketed
        /// column, and each value becomes a quoted literal with its single quotes doubled; a value
        /// that is blank after trimming becomes Null. Example: Name "A's" and IsPublic "" give
        /// [Name]='A''s',[IsPublic]=Null. Values must not be null because ToString is called on
        /// each of them.
        /// </summary>
        public ReturnCode Save(Hashtable ht, string ID)
        {
            StringBuilder sqlstr = new StringBuilder();
            string SqlTrans = "Begin Transaction \n";
            IDictionaryEnumerator ienum = ht.GetEnumerator();
            while (ienum.MoveNext())
            {

                sqlstr.Append("\n [" + ienum.Key.ToString() + "]=");
                if (!ienum.Value.ToString().Trim().Equals(""))
                    sqlstr.Append("'" + ienum.Value.ToString().Replace("'", "''") + "',");
                else
                    sqlstr.Append("Null,");

            }
            ReturnCode rc;
            // An empty hashtable adds no Update, so the batch only begins and commits a
            // transaction.
            if (!sqlstr.ToString().Equals(""))
            {
                SqlTrans += "Update System_Group Set ";
                // Substring drops the comma the loop left after the last assignment, and
                // FormatIdList turns an ID of 'x,3, 4' into 3,4.
                SqlTrans += sqlstr.ToString().Substring(0, sqlstr.ToString().Length - 1) + " \n Where ID=" + FormatIdList(ID) +
                    " \n";
            }
            SqlTrans += "Commit Transaction";
            rc = DataSource.Execute(SqlTrans, null);
            return rc;
        }

        /// <summary>
        /// 保存群组
        /// </summary>
        /// <param name="GroupName">组名称</param>
        /// <param name="UserID">链接用户的ID列表，以","隔开</param>
        /// <param name="Account">链接用户的账号列表，以","隔开</param>
        /// <returns></returns>
        public ReturnCode SaveGroup(string GroupName, string UserID, string Account)
        {
            // Creates a non-public group with TableName System_Users, owned by the session user,
            // and then fills it the same way as the other SaveGroup. SCOPE_IDENTITY gives the ID
            // generated by this batch's insert, so the member rows attach to the new group.
            // Because the group is new, the delete step finds nothing to remove. A table variable
            // is used in place of a temp table, so nothing needs to be dropped.
            string sql =
            "Declare @GroupID bigint\n" +
            "Insert Into System_Group([Name],[TableName],IsPublic,CreateUserID) \n" +
            "Select @GroupName,'System_Users',0,@UserID \n" +
            "Select @GroupID=SCOPE_IDENTITY() \n" +
            "Declare @Table Table(UserID bigint)\n" +
            "Insert Into  @Table(UserID) \n" +
            "Select A.UserID From (Select UserID From System_Users Where UserID IN(" +
            (UserID.Length > 0 ? PublicFuction.FormatIN(UserID) : "-1") +
            ") \nUnion \nSelect UserID From System_Users Where Account IN(" +
            (Account.Length > 0 ? PublicFuction.FormatStrIN(Account) : "'-1'") +
            ") \n) A  \n" +
            "Delete System_GroupList From System_GroupList A Where " +
            " GroupID=@GroupID And Not Exists(Select 1 From @Table T Where T.UserID=A.ContactID) \n" +
            "Insert Into System_GroupList(GroupID,ContactID) \n" +
            "Select @GroupID,T.UserID From @Table T \n Where Not Exists(Select 1 From System_GroupList G Where GroupID=@GroupID And G.ContactID=T.UserID) \n";

            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@GroupName", SqlDbType.VarChar, 0, GroupName);
            // CreateUserID comes from the session, not from the caller.
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(sql, parameterList);
        }


        /// <summary>
        /// 将某个（多个）用户设为组成员（多选）
        /// </summary>
        /// <param name="CID"></param>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public long SetGroupAgentUsers(string CID, string GroupID)
        {
            // Split always returns at least one element, so the branch below depends only on
            // whether CID is blank after trimming; a null CID throws.
            string[] CIDAry = CID.Split(Convert.ToChar(","));
            string sql = string.Empty;
            if (!CID.Trim().Equals("") && CIDAry.Length > 0)
            {

                // #Temp1 receives the listed IDs that exist in System_Users. Group rows outside it
                // are deleted, and listed users who are not yet members are added through the left
                // join with L.ID Is Null. Example: members {1,2} and CID '2,3', where 3 is a user:
                // 1 is deleted, 3 is inserted, and the count returned is 2.
                sql += "Declare @GroupID bigint \n" +
                    "Set @GroupID=" + FormatIdList(GroupID) + " \n" +
                    "Create Table #Temp1(\n" +
                    "ID bigint\n" +
                    ")\n" +
                    "Insert Into #Temp1\n" +
                    "Select UserID From System_Users \n" +
                    "Where  UserID IN(" + FormatIdList(CID) + ")" +
                    "\n" +
                    "Delete System_GroupList \n" +
                    "Where GroupID=@GroupID \n" +
                    "And ContactID Not IN(\n" +
                    "	Select ID From #Temp1\n" +
                    ")\n" +
                    "\n" +
                    "Insert Into System_GroupList(GroupID,ContactID)\n" +
                    "Select @GroupID,A.ID From #Temp1 A\n" +
                    "Left Join System_GroupList L On L.GroupID=@GroupID And A.ID=L.ContactID\n" +
                    "Where L.ID Is Null\n" +
                    "\n" +
                    "Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID\n" +
                    "Drop Table #Temp1\n" +
                    "\n";
            }
            else
            {
                // A blank CID clears every member of the group, so the count returned is 0.
                sql += "Declare @GroupID bigint \n" +
                   "Set @GroupID=" + FormatIdList(GroupID) + " \n" +
                   "Delete System_GroupList Where  GroupID=@GroupID \n" +
                    "Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID\n" +
                    "\n";
            }
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            // Reads the count from the first row of the only result set, which the final SELECT
            // produces.
            return PublicFuction.CNullToInt64(dataTable.Rows[0][0]);
        }

        /// <summary>
        /// 将某个（多个）联系人设为组成员
        /// </summary>
        /// <param name="CID"></param>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public long SetGroupAgent(string CID, string GroupID)
        {
            // Runs the same sync as SetGroupAgentUsers, but checks candidate IDs against
            // Office_Contact, so in this case ContactID holds contact IDs.
            string[] CIDAry = CID.Split(Convert.ToChar(","));
            string sql = string.Empty;
            if (!CID.Trim().Equals("") && CIDAry.Length > 0)
            {

                sql += "Declare @GroupID bigint \n" +
                    "Set @GroupID=" + FormatIdList(GroupID) + " \n" +
                    "Create Table #Temp1(\n" +
                    "ID bigint\n" +
                    ")\n" +
                    "Insert Into #Temp1\n" +
                    "Select ID From Office_Contact \n" +
                    "Where  ID IN(" + FormatIdList(CID) + ")" +
                    "\n" +
                    "Delete System_GroupList \n" +
                    "Where GroupID=@GroupID \n" +
                    "And ContactID Not IN(\n" +
                    "	Select ID From #Temp1\n" +
                    ")\n" +
                    "\n" +
                    "Insert Into System_GroupList(GroupID,ContactID)\n" +
                    "Select @GroupID,A.ID From #Temp1 A\n" +
                    "Left Join System_GroupList L On L.GroupID=@GroupID And A.ID=L.ContactID\n" +
                    "Where L.ID Is Null\n" +
                    "\n" +
                    "Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID\n" +
                    "Drop Table #Temp1\n" +
                    "\n";
            }
            else
            {
                sql += "Declare @GroupID bigint \n" +
                   "Set @GroupID=" + FormatIdList(GroupID) + " \n" +
                   "Delete System_GroupList Where  GroupID=@GroupID \n" +
                    "Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID\n" +
                    "\n";
            }
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return PublicFuction.CNullToInt64(dataTable.Rows[0][0]);
        }

        /// <summary>
        /// Deletes member rows first and then the groups. Both steps keep only numeric IDs from CID
        /// and only groups created by the session user, so a group owned by someone else is left
        /// untouched together with its members. Returns the Code of the Execute result.
        /// </summary>
        public int Delete(string CID)
        {
            string sql =
            " Delete System_GroupList Where GroupID In (\n" +
            " Select ID From System_Group Where ID IN(" + FormatIdList(CID) + ") And CreateUserID IN(" +
            HttpContext.Current.Session["UserID"].ToString() +
            ") \n" +
            ") \n" +
            "Delete System_Group Where ID IN(" + FormatIdList(CID) + ") And CreateUserID IN(" +
            HttpContext.Current.Session["UserID"].ToString() +
            ") \n" +
            "\n";
            return DataSource.Execute(sql, null).Code;
        }

        /// <summary>
        /// 修改组名
        /// </summary>
        /// <param name="GroupName">组名</param>
        /// <param name="TableName">组类型</param>
        /// <param name="IsPublic">是否公开</param>
        /// <param name="ID">组名ID</param>
        /// <returns>-1：出现异常 0为失败 大于0将生成的记录的ID</returns>
        public int update(string GroupName, string TableName, string IsPublic, string ID)
        {
            Parameters.addParameter("@Name", GroupName);
            Parameters.addParameter("@TableName", TableName);
            Parameters.addParameter("@IsPublic", IsPublic);
            // FormatIdList keeps only numeric parts, so an ID of '4,5' updates both rows and any
            // other text is dropped.
            Parameters.addConditions("AND", "ID=" + FormatIdList(ID));
            return submit(OperatorType.Update, LoggerType.Log); //调用submit方法执行update操作
        }

        /// <summary>
        ///  插入记录
        /// </summary>
        /// <param name="GroupName">组名</param>
        /// <param name="TableName">组类型</param>
        /// <param name="IsPublic">是否公开</param>
        /// <returns>
        /// -1：出现异常 0为失败 大于0将生成的记录的ID
        /// </returns>
        public int add(string GroupName, string TableName, string IsPublic)
        {
            Parameters.addParameter("@Name", GroupName);
            Parameters.addParameter("@TableName", TableName);
            Parameters.addParameter("@IsPublic", IsPublic);
            // CreateUserID comes from the session, and CreateDate is the local time in yyyy-MM-dd
            // HH:mm, so seconds are dropped.
            Parameters.addParameter("@CreateUserID", HttpContext.Current.Session["UserID"].ToString());
            Parameters.addParameter("@CreateDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            return submit(OperatorType.Insert, LoggerType.Log); //调用submit方法执行insert操作
        }

        /// <summary>
        /// 只保留以","隔开的数字ID
        /// </summary>
        private static string FormatIdList(string ids)
        {
            // Splits on commas, trims each part, and keeps only the parts that long.TryParse
            // accepts, writing back the parsed value. Example: '7, x,007' gives '7,7', so
            // duplicates stay. Null input, or input with no numeric part, gives an empty string.
            StringBuilder sb = new StringBuilder();
            if (ids != null)
            {
                foreach (string part in ids.Split(','))
                {
                    long value;
                    if (long.TryParse(part.Trim(), out value))
                        sb.Append(sb.Length > 0 ? "," : "").Append(value);
                }
            }
            return sb.ToString();
        }
    }
}

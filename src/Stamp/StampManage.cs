/*
 * Manages stamp records in WF_StampManage: adding or copying a stamp after a name check, querying,
 * and setting State. Add and Copy turn a hashtable into matching column and value lists and call
 * CheckVal to look for a State 0 stamp with the same StampName and StampTypeID. They insert
 * through InsertStamp only when that lookup finds no conflict. After a successful insert, Add sets
 * State 1 on the row named by SourceId, and Del also sets State 1, so these changes move rows out
 * of what CheckVal compares against.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Data.SqlClient;
using System.Data;

namespace AdministrationLib.Stamp
{
    /// <summary>
    /// 印章管理
    /// </summary>
    public class StampManage
    {
        /// <summary>
        /// 印章新增接口
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht)
        {
            // Every entry becomes a bracketed column and a quoted value, SourceId included; the
            // key is matched case-insensitively here, and its value is also collected for the
            // later state update.
            long sourceId = 0; 
            List<long> IDlist = new List<long>();
            StringBuilder ColumnNames = new StringBuilder();
            StringBuilder ColumnValues = new StringBuilder();
            IDictionaryEnumerator ienum = ht.GetEnumerator();
            while (ienum.MoveNext())
            {
                ColumnNames.Append("[" + PublicFuction.CStrToSqlStr(ienum.Key.ToString()) + "],");
                ColumnValues.Append("'" + PublicFuction.CStrToSqlStr(ienum.Value.ToString()) + "',");
                if (ienum.Key.ToString().ToLower() == ("sourceid"))
                {
                    sourceId = PublicFuction.CNullToInt64(ienum.Value.ToString());
                    IDlist.Add(sourceId);
                }
            }

            ReturnCode rc = new ReturnCode();

            Hashtable retHt = CheckVal(ht);
            // The Hashtable lookup is case-sensitive, unlike the loop, so a SourceId key spelled
            // with different case takes this branch. Here the insert goes ahead only when CheckVal
            // found no stamp; otherwise Summary holds the conflicting name and Code keeps its
            // default.
            if (ht["SourceId"] == null)
            {
                if (retHt["ID"].ToString().Equals("0"))
                {
                    rc =  InsertStamp(ColumnNames, ColumnValues,IDlist);
                }
                else
                {
                    rc.Summary = retHt["StampName"].ToString();
                    return rc;
                }
            }
            else
            {  long sourceStampId = PublicFuction.CNullToInt64(ht["SourceId"]);
               // A match on the source stamp itself is allowed. Example: SourceId 12 with CheckVal
               // ID 12 inserts, but with CheckVal ID 15 the method returns with Summary set.
               if (sourceStampId == long.Parse(retHt["ID"].ToString()) || retHt["ID"].ToString().Equals("0"))
               {
                   rc = InsertStamp(ColumnNames, ColumnValues,IDlist);
               }
               else
               {
                   rc.Summary = retHt["StampName"].ToString();
                   return rc;
               }
            }
            return rc;
            


        }

        /// <summary>
        /// 印章新增接口
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Copy(Hashtable ht)
        {

            StringBuilder ColumnNames = new StringBuilder();
            StringBuilder ColumnValues = new StringBuilder();
            IDictionaryEnumerator ienum = ht.GetEnumerator();
            while (ienum.MoveNext())
            {
                // SourceId is left out of the columns and an empty ID list is passed, so the
                // source row's State stays as it is.
                if (ienum.Key.ToString().ToLower() == ("sourceid"))
                {
                    continue;
                }
                ColumnNames.Append("[" + PublicFuction.CStrToSqlStr(ienum.Key.ToString()) + "],");
                ColumnValues.Append("'" + PublicFuction.CStrToSqlStr(ienum.Value.ToString()) + "',");
            }

            ReturnCode rc = new ReturnCode();

            Hashtable retHt = CheckVal(ht);
            if (retHt["ID"].ToString().Equals("0"))
            {
                rc = InsertStamp(ColumnNames, ColumnValues, new List<long>() );
            }
            else
            {
                rc.Summary = retHt["StampName"].ToString();
                return rc;
            }
            return rc;

        }

        /// <summary>
        /// 插入印章
        /// </summary>
        /// <param name="ColumnNames"></param>
        /// <param name="ColumnValues"></param>
        /// <returns></returns>
        private ReturnCode InsertStamp(StringBuilder ColumnNames, StringBuilder ColumnValues,List<long>IDList)
        {
            ReturnCode rc = new ReturnCode();
            // Substring drops the trailing comma from each list. Both lists were built in the same
            // enumeration, so names and values line up.
            string sql = "Insert into WF_StampManage (" + ColumnNames.ToString().Substring(0, ColumnNames.ToString().Length - 1) + ") "
                               + "Values(" + ColumnValues.ToString().Substring(0, ColumnValues.ToString().Length - 1) + ")";
            rc = DataSource.Execute(sql, null);
            // Source rows go to State 1 only when Execute returns a positive Code and IDs are
            // present; the update's own result is not returned.
            if (rc.Code > 0 && IDList.Count>0)
            {
                UpdateState(1, IDList);
            }
            return rc;
        }

        /// <summary>
        /// 拿到当前名称及类别所对应的有效印章的ID以及印章名称，若不存在则ID为0
        /// 作用是做印章名称的检测工作
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public Hashtable CheckVal(Hashtable ht)
        {
            // Only State 0 rows are considered, and ht must contain StampName and StampTypeID
            // because ToString is called on both. Only the first matching row is read, and the ID
            // is returned as text, with '0' meaning no match.
            DataSet ds = new DataSet();
            StringBuilder sb = new StringBuilder();
            sb.Append("select id,StampName from WF_StampManage Where State = 0 And ");
            sb.Append(" StampName = '" + ht["StampName"].ToString().Replace("'", "''") + "' And ");
            sb.Append(" StampTypeID = '" + ht["StampTypeID"].ToString().Replace("'", "''") + "' ");
            DataSource.Query(sb.ToString(), ds);
            Hashtable ret = new Hashtable();
            if (ds == null)
            {
                ret["ID"] = "0";
                ret["StampName"] = "";
            }
            else
            {
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    ret["ID"] = "0";
                    ret["StampName"] = "";
                }
                else
                {
                    ret["ID"] = ds.Tables[0].Rows[0][0].ToString();
                    ret["StampName"] = ds.Tables[0].Rows[0][1].ToString();
                }
            }
            return ret;
        }

        /// <summary>
        /// 做多条件的组合查询
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable Query(Hashtable ht, out long totalCount)
        {
            DataSet ds = new DataSet();
            ParameterList param = PublicFunction.Hashtable2PlNoTrans(ht);
            // Reads two result sets: the first column of the first row of the first table is the
            // total count, and the second table holds the rows returned.
            DataSource.RunProc("Proc_StampManage_Query", param, ds);
            totalCount = PublicFuction.CNullToInt(ds.Tables[0].Rows[0][0]);
            return ds.Tables[1];
        }

        public DataTable QueryName(string stampName)
        {
            DataSet ds = new DataSet();
            // Matches StampName exactly, with quotes doubled and State ignored; a null name
            // searches for an empty name. Returns null when no table comes back.
            DataSource.Query(String.Format("select * from WF_StampManage where stampName = '{0}'", (stampName ?? "").Replace("'", "''")), ds);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// 根据印章ID对印章的状态进行更改
        /// </summary>
        /// <param name="IDList"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        public ReturnCode UpdateState(int State, List<long> IDList)
        {
            // Joins the IDs with commas and removes the final comma. IDList must hold at least one
            // ID: with none, Remove gets index -1 and throws ArgumentOutOfRangeException.
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();
            List<long>.Enumerator en = IDList.GetEnumerator();
            while (en.MoveNext())
            {
                sb.Append(en.Current.ToString()+",");
            }
            sb.Remove(sb.Length - 1, 1);
            sql = "Update WF_StampManage Set State = '" + State + "' Where ID in (" + sb.ToString() + ")";
            return COSystemLib.DataSource.Execute(sql, null);
        }


        /// <summary>
        /// 删除印章
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ReturnCode Del(string ids)
        {
            string sql ="";
            // Marks rows with State 1 and records the updating user and time, and does not delete
            // them; only numeric IDs from ids are used.
            sql="update WF_StampManage set State=1,UpdateUserId="+SystemUsers.UserID+",UpdateTime='"+DateTime.Now.ToString()+"' where ID in ("+FormatIdList(ids)+")";
            return DataSource.Execute(sql, null);
        }

        /// <summary>
        /// 只保留以","隔开的数字ID
        /// </summary>
        private static string FormatIdList(string ids)
        {
            // Uses the same filter as in Group: for example, ' 3,a,4' gives '3,4'.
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

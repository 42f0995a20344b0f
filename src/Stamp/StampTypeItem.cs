/*
 * Holds one stamp category row in memory and links categories into a tree through a child list.
 * The DataRow constructor copies the row's columns into fields, addChild builds the tree, and
 * getChildById searches it depth first by StampTypeID. Childs returns a new array on each call, so
 * callers cannot change the node's list through it.
 */
using System;
using System.Data;
using COSystemLib.Base;
using System.Collections;

namespace AdministrationLib.Stamp
{
    /// <summary>
    /// 印章类标类
    /// </summary>
    public class StampTypeItem
    {
        #region 存储Stamp类别的相关字段

        /// <summary>
        /// Filled from the StampTypeID column as an int and exposed read-only, so only the DataRow
        /// constructor sets it.
        /// </summary>
        private int id;




        /// <summary>
        ///
        /// 印章存储分类的ID
        /// </summary>
        private string stampTypeID;

        /// <summary>
        /// 印章分类的名称
        /// </summary>
        private string stampTypeName;

        private string fatherid;

        /// <summary>
        /// 当前层级
        /// </summary>
        private long layerid;

        /// <summary>
        /// 排序ID
        /// </summary>
        private int orderid;

        /// <summary>
        /// Flag,用于更加细节的放置权限
        /// </summary>
        private string flag;

        /// <summary>
        /// 备注信息
        /// </summary>
        private string remark;
        private string ancestorName;

        #endregion

        /// <summary>
        /// Holds StampTypeItem objects; addChild is the only member that adds to it.
        /// </summary>
        private ArrayList childs = new ArrayList();//子结点

        public StampTypeItem()
        {
        }

        public StampTypeItem(DataRow dr)
        {
            // Every column read here must exist in the row; StampTypeID is read twice, once as an
            // int for Id and once as text.
            id = PublicFuction.CNullToInt(dr["StampTypeID"]);
            StampTypeID = PublicFuction.CNullToStr(dr["StampTypeID"]);
            StampTypeName = PublicFuction.CNullToStr(dr["StampTypeName"]);
            fatherid = PublicFuction.CNullToStr(dr["FatherID"]);
            layerid = PublicFuction.CNullToInt64(dr["LayerID"]);
            orderid = PublicFuction.CNullToInt(dr["OrderID"]);
            flag = PublicFuction.CNullToStr(dr["Flag"]);
            remark = PublicFuction.CNullToStr(dr["Remark"]);
            ancestorName = PublicFuction.CNullToStr(dr["AncestorName"]);
        }





        #region 印章类标Set 和Get 操作

        public int Id
        {
            get
            {
                return id;
            }
        }

        public string StampTypeID
        {
            get
            {
                return stampTypeID;
            }
            set
            {
                stampTypeID = value;
            }
        }

        public string StampTypeName
        {
            get
            {
                return stampTypeName;
            }
            set
            {
                stampTypeName = value;
            }
        }

        /// <summary>
        /// 当前层级
        /// </summary>
        public long LayerID
        {
            get
            {
                return layerid;
            }
            set
            {
                layerid = value;
            }
        }

        /// <summary>
        /// 排序ID
        /// </summary>
        public int OrderID
        {
            get
            {
                return orderid;
            }
            set
            {
                orderid = value;
            }
        }

        /// <summary>
        /// Flag,用于更加细节的放置权限
        /// </summary>
        public string Flag
        {
            get
            {
                return flag;
            }
            set
            {
                flag = value;
            }
        }

        /// <summary>
        /// 备注信息
        /// </summary>
        public string Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
            }
        }

        /// <summary>
        /// 父节点ＩＤ
        /// </summary>
        public string ParentId
        {
            get
            {
                return fatherid;
            }
            set
            {
                fatherid = value;
            }
        }

        public bool hasChild
        {
            get
            {
                // Childs copies the list, and its length equals the number of children.
                return Childs.Length > 0;
            }
        }

        public string AncestorName
        {
            get
            {
                return ancestorName;
            }
            set
            {
                ancestorName = value;
            }
        }

        public StampTypeItem[] Childs
        {
            get
            {
                // A fresh copy on each call, so writing into the returned array leaves the node
                // unchanged.
                StampTypeItem[] ret = new StampTypeItem[childs.Count];
                childs.CopyTo(ret);
                return ret;
            }
        }

        #endregion

        public void addChild(StampTypeItem item)
        {
            childs.Add(item);
        }

        /// <summary>
        /// Searches the subtree below this node, not the node itself, child by child and depth
        /// first, and returns the first match or null. The comparison is ordinal string Equals, so
        /// '5' and '05' differ.
        /// </summary>
        public StampTypeItem getChildById(string StampTypeID)
        {
            StampTypeItem ret = null;
            for (int i = 0; i < childs.Count; i++)
            {
                if (Childs[i].StampTypeID.Equals(StampTypeID))
                    ret = Childs[i];
                else if (Childs[i].hasChild)
                {
                    // A descendant's result is assigned to ret, and the loop stops at the first
                    // result that is not null.
                    ret = Childs[i].getChildById(StampTypeID);
                }
                if (ret != null)
                    break;
            }
            return ret;
        }
    }
}

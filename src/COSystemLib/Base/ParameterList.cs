/*
 * Collects SqlParameters for DataSource calls and, on the side, the WHERE fragments that
 * BusinessBase appends to its generated UPDATE or DELETE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace COSystemLib.Base
{
    /// <summary>
    /// 参数列表 (SqlParameter) 及 submit 的条件
    /// </summary>
    public class ParameterList : List<SqlParameter>
    {
        /// <summary>
        /// Kept apart from the list itself, so iterating the list yields only SqlParameters;
        /// BusinessBase clears both after each submit.
        /// </summary>
        internal readonly List<string> Conditions = new List<string>();

        /// <summary>
        /// 添加字符参数，null 为 DBNull
        /// </summary>
        public void addParameter(string name, string value)
        {
            // NVarChar with no size; DataSource later copies only name, DbType, Size and Value.
            SqlParameter parameter = new SqlParameter(name, SqlDbType.NVarChar);
            parameter.Value = (object)value ?? DBNull.Value;
            Add(parameter);
        }

        /// <summary>
        /// 添加指定类型的参数
        /// </summary>
        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            SqlParameter parameter = new SqlParameter(name, type, size);
            parameter.Value = value ?? DBNull.Value;
            Add(parameter);
        }

        /// <summary>
        /// 添加条件，如 addConditions("AND", "ID=1")
        /// </summary>
        public void addConditions(string andOr, string condition)
        {
            // Each fragment starts with a space and its connective, e.g. ("AND", "ID=1") gives "
            // AND ID=1", ready to follow "WHERE 1=1"; the condition text goes into the SQL as
            // written.
            Conditions.Add(" " + andOr + " " + condition);
        }
    }
}

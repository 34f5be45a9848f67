/*
 * Wraps MySQL access for the data classes. Each call opens its own connection from the "WA"
 * connection string and builds a command whose @Name placeholders are bound from the same-named
 * properties of an anonymous or model object. It then runs the command and closes the connection.
 * Query, ExecuteSql and GetSingle run commands; QueryTable and QueryModelList build on Query, and
 * QueryModel builds on QueryModelList, mapping rows onto new objects by column name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace QuasaLia.WADAL
{
    /// <summary>
    /// 数据库访问帮助类：SQL中的@Name参数取自values对象的同名属性
    /// </summary>
    public static class DbHelperMySQL
    {
        private static MySqlCommand CreateCommand(MySqlConnection conn, string sql, object values)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            if (values != null)
            {
                foreach (Match m in Regex.Matches(sql, @"@(\w+)"))
                {
                    // A name repeated in the SQL, such as @userId used twice, is added only once;
                    // m.Value keeps the "@".
                    if (!cmd.Parameters.Contains(m.Value))
                    {
                        // The property lookup is exact and case-sensitive, so every placeholder
                        // needs a matching public property; otherwise GetProperty returns null and
                        // this line throws. A null property value is sent as DBNull.
                        cmd.Parameters.AddWithValue(m.Value, values.GetType().GetProperty(m.Groups[1].Value).GetValue(values) ?? DBNull.Value);
                    }
                }
            }
            return cmd;
        }

        private static MySqlConnection Open()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["WA"].ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 查询，返回DataSet
        /// </summary>
        public static DataSet Query(string sql, object values = null)
        {
            using (MySqlConnection conn = Open())
            {
                DataSet ds = new DataSet();
                // The adapter runs the command on the open connection. The connection is disposed
                // when the using block ends, after Fill has read all rows.
                new MySqlDataAdapter(CreateCommand(conn, sql, values)).Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 查询第一张表
        /// </summary>
        public static DataTable QueryTable(string sql, object values = null)
        {
            return Query(sql, values).Tables[0];
        }

        /// <summary>
        /// 执行SQL，返回影响的行数
        /// </summary>
        public static int ExecuteSql(string sql, object values = null)
        {
            using (MySqlConnection conn = Open())
            {
                return CreateCommand(conn, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 返回第一行第一列
        /// </summary>
        public static object GetSingle(string sql, object values = null)
        {
            using (MySqlConnection conn = Open())
            {
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows. For "INSERT ...; SELECT LAST_INSERT_ID();" that value is the inserted
                // ID.
                return CreateCommand(conn, sql, values).ExecuteScalar();
            }
        }

        /// <summary>
        /// 查询实体列表
        /// </summary>
        public static List<T> QueryModelList<T>(string sql, object values = null) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in QueryTable(sql, values).Rows)
            {
                T model = new T();
                foreach (DataColumn column in row.Table.Columns)
                {
                    var property = typeof(T).GetProperty(column.ColumnName);
                    // Columns with no same-named property are ignored, and NULL values leave the
                    // property at its default (null for nullable types).
                    if (property != null && row[column] != DBNull.Value)
                    {
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        // Nullable properties are converted to their underlying type: a BIGINT 5
                        // read for an int? property becomes int 5 before it is assigned.
                        property.SetValue(model, Convert.ChangeType(row[column], type));
                    }
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 查询一个实体，没有时返回默认值
        /// </summary>
        public static T QueryModel<T>(string sql, object values = null) where T : class, new()
        {
            List<T> list = QueryModelList<T>(sql, values);
            // All matching rows are loaded and only the first is returned; no rows gives null.
            return list.Count > 0 ? list[0] : null;
        }
    }
}

/*
 * Reads MySQL tables into Newtonsoft JSON objects or plain dictionaries. It also checks whether
 * tables and columns exist, runs raw statements, reports when a table last changed and launches a
 * mysqldump backup. Each database call opens its own MySqlConnection from
 * FlushData.Target.mysqlConnStr inside a using block, so no connection is shared between calls.
 * Every Read* converter goes through ReadTabel, which runs SELECT * and hands the open reader to a
 * callback. The indexed converters first check their key columns through HasFiledInTable, which
 * calls TableExist and GetTableFieldsInfo, so one conversion issues several separate queries.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace FlushingConfigs.Utils
{
    /// <summary>
    /// Instances come only through the singleton I, and the class holds no per-instance state, so
    /// every call works only from its arguments and the shared connection string.
    /// </summary>
    public class MysqlUtil
    {
        /// <summary>
        /// Names the per-column attributes that SHOW FULL FIELDS reports; GetTableFieldsInfo stores
        /// these attributes under their column names as plain string keys rather than through this
        /// enum.
        /// </summary>
        public enum EFieldInfo
        {
            Type,//类型
            Null,//允许为空
            Key,
            Default,//默认值
            Comment,//注释
            Collation,
            Extra,
            Privileges
        }
        static MysqlUtil mInst = null;
        /// <summary>
        /// Created lazily on first access and then reused for every later call.
        /// </summary>
        public static MysqlUtil I
        {
            get { if (mInst == null) { mInst = new MysqlUtil(); } return mInst; }
        }

        /// <summary>
        /// Private, so the only instance is the one handed out by I.
        /// </summary>
        private MysqlUtil()
        {
        }

        /// <summary>
        /// Turns text of the form key=value;key=value into a dictionary, e.g. "server=db;port=3306"
        /// gives {server: db, port: 3306}. Keys keep their exact case, and Backup looks up
        /// lowercase names, so the connection string must spell them that way.
        /// </summary>
        private Dictionary<string, string> paraseConnStr(string mysqlConnStr)
        {
            string[] strs = mysqlConnStr.Split(';');
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string line in strs)
            {
                string[] srcs = line.Split('=');
                // Each segment needs an '='; a segment without one, including the empty segment
                // after a trailing ';', makes srcs[1] throw, and a repeated key makes Add throw.
                // Text after a second '=' in a segment is dropped.
                dic.Add(srcs[0], srcs[1]);
            }
            return dic;
        }

        /// <summary>
        /// 读取数据库表
        /// </summary>
        public void ReadTabel(string tableName, Action<MySqlDataReader> working)
        {
            // A fresh connection is opened per call; the TableExist check below opens a second
            // connection while this one is still open.
            using (MySqlConnection conn = new MySqlConnection(FlushData.Target.mysqlConnStr))
            {
                conn.Open();
                Trace.Assert(conn.State == ConnectionState.Open, "连接到数据库失败");
                Trace.Assert(TableExist(tableName), "表 " + tableName + " 不存在！");

                // No ORDER BY is given, so rows come in whatever order the server returns them,
                // and every converter builds its result in that order.
                String sqlcmd = String.Format("SELECT * FROM {0};", tableName);
                using (MySqlCommand cmd = new MySqlCommand(sqlcmd, conn))
                {
                    // The reader is disposed as soon as working returns, so the callback must
                    // consume every row it needs before returning; with a null callback the query
                    // still runs but nothing is read.
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (working != null)
                        {
                            working(rdr);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns one JObject per row, holding every column except the excluded ones under its
        /// column name. Unlike the indexed variants, database NULLs go to JToken.FromObject
        /// unchanged instead of being replaced by 0 or an empty string.
        /// </summary>
        public JArray ReadTabelToJArray(string tableName, params string[] excludeFields)
        {
            List<string> ex = new List<string>(excludeFields);
            JArray arr = new JArray();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    JObject jobj = new JObject();
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            // Property order inside each object follows the reader's column order.
                            jobj.Add(rdr.GetName(i), JToken.FromObject(rdr.GetValue(i)));
                        }
                    }
                    arr.Add(jobj);
                }
            });
            return arr;
        }

        /// <summary>
        /// Groups rows by the string form of indexFieldName. While every key is unique, each key
        /// maps to one row object and isArray is false; once any key repeats, every key maps to an
        /// array and isArray is true. Ids 1, 1, 2 give {"1":[r1,r2],"2":[r3]}, while ids 1, 2 give
        /// {"1":r1,"2":r2}.
        /// </summary>
        public JObject ReadTabelToJObject(string tableName, string indexFieldName, out bool isArray, params string[] excludeFields)
        {
            Trace.Assert(HasFiledInTable(tableName, indexFieldName), $"在表[{tableName}]中未找到key:[{indexFieldName}]");
            bool _isArray = false;

            List<string> ex = new List<string>(excludeFields);
            JObject obj = new JObject();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    JObject jobj = new JObject();
                    string indexValue = "";
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == indexFieldName)
                        {
                            // The key is taken even when the index column is excluded from the row
                            // object; a NULL key becomes "" because DBNull converts to an empty
                            // string.
                            indexValue = rdr.GetValue(i).ToString();
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            object val = rdr.GetValue(i);
                            // NULLs in Int32 and Single columns become 0 and in String columns
                            // become ""; NULLs in any other column type stay DBNull.
                            if (DBNull.Value == val)
                            {
                                switch (rdr.GetFieldType(i).Name)
                                {
                                    case "Int32":
                                    case "Single":
                                        val = 0; break;
                                    case "String":
                                        val = ""; break;
                                    default:
                                        break;
                                }
                            }
                            jobj.Add(rdr.GetName(i), JToken.FromObject(val));
                        }
                    }
                    // The first row for a key is stored as a bare object; the second row wraps
                    // both into an array, and later rows are appended to that array.
                    if (obj[indexValue] == null)
                    {
                        obj.Add(indexValue, jobj);
                    }
                    else
                    {
                        if (!_isArray)
                        {
                            _isArray = true;
                        }
                        JArray arr = obj[indexValue] as JArray;
                        if (arr != null)
                        {
                            arr.Add(jobj);
                        }
                        else
                        {
                            obj[indexValue] = new JArray() { obj[indexValue], jobj };
                        }
                    }
                }
            });

            // Once any key has repeated, the remaining single-row entries are wrapped as well, so
            // callers see one uniform shape: all objects or all arrays.
            if (_isArray)
            {
                foreach (var field in obj.Properties())
                {
                    if (!(field.Value is JArray))
                    {
                        obj[field.Name] = new JArray() { field.Value };
                    }
                }
            }
            // Tells the caller which of the two shapes the returned object has.
            isArray = _isArray;
            return obj;
        }

        /// <summary>
        /// Uses the same row conversion and NULL replacement as ReadTabelToJObject, but every key
        /// maps to an array from the first row on, so no isArray flag is needed; ids 1, 1, 2 give
        /// {"1":[r1,r2],"2":[r3]}, and a key with one row gets a one-element array.
        /// </summary>
        public JObject ReadTabelToJObjectWithArrayValues(string tableName, string indexFieldName, params string[] excludeFields)
        {
            Trace.Assert(HasFiledInTable(tableName, indexFieldName), $"在表[{tableName}]中未找到key:[{indexFieldName}]");

            List<string> ex = new List<string>(excludeFields);
            JObject obj = new JObject();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    JObject jobj = new JObject();
                    string indexValue = "";
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == indexFieldName)
                        {
                            indexValue = rdr.GetValue(i).ToString();
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            object val = rdr.GetValue(i);
                            if (DBNull.Value == val)
                            {
                                switch (rdr.GetFieldType(i).Name)
                                {
                                    case "Int32":
                                    case "Single":
                                        val = 0; break;
                                    case "String":
                                        val = ""; break;
                                    default:
                                        break;
                                }
                            }
                            jobj.Add(rdr.GetName(i), JToken.FromObject(val));
                        }
                    }
                    // For a key not seen yet the indexer yields null, the as-cast gives null, and
                    // a new one-element array is stored.
                    JArray arr = obj[indexValue] as JArray;
                    if (arr != null)
                    {
                        arr.Add(jobj);
                    }
                    else
                    {
                        obj[indexValue] = new JArray() { jobj };
                    }
                }
            });
            return obj;
        }

        /// <summary>
        /// Builds a flat map from the string form of keyName to the raw value of valueName for each
        /// row; no columns are excluded and NULLs are not replaced. A repeated key makes
        /// JObject.Add throw, so keyName has to be unique in the table.
        /// </summary>
        public JObject ReadTabelToSimpleJObject(string tableName, string keyName, string valueName)
        {
            Trace.Assert(HasFiledInTable(tableName, keyName), $"在表[{tableName}]中未找到key:[{keyName}]");
            Trace.Assert(HasFiledInTable(tableName, valueName), $"在表[{tableName}]中未找到字段:[{valueName}]");

            JObject jobj = new JObject();
            // Goes through the singleton, which is this same instance.
            MysqlUtil.I.ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    string __key = "";
                    object __value = null;
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == keyName)
                        {
                            __key = rdr.GetValue(i).ToString();
                        }
                        if (rdr.GetName(i) == valueName)
                        {
                            __value = rdr.GetValue(i);
                        }
                    }
                    jobj.Add(__key, JToken.FromObject(__value));
                }
            });
            return jobj;
        }

        /// <summary>
        /// Works like ReadTabelToJObject, but the key joins two columns with a dash, so values 3
        /// and 7 give the key "3-7". The same switch from single objects to arrays happens when any
        /// joined key repeats, and isArray reports it.
        /// </summary>
        public JObject ReadTabelToJObjectWithCombinedIndex(string tableName, string firstFieldName, string secondFieldName,
            out bool isArray, params string[] excludeFields)
        {
            Trace.Assert(HasFiledInTable(tableName, firstFieldName), $"在表[{tableName}]中未找到字段:[{firstFieldName}]");
            Trace.Assert(HasFiledInTable(tableName, secondFieldName), $"在表[{tableName}]中未找到字段:[{secondFieldName}]");

            bool _isArray = false;
            List<string> ex = new List<string>(excludeFields);
            JObject obj = new JObject();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    JObject jobj = new JObject();
                    string firstIndexValue = "";
                    string secondIndexValue = "";
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == firstFieldName)
                        {
                            firstIndexValue = rdr.GetValue(i).ToString();
                        }
                        if (rdr.GetName(i) == secondFieldName)
                        {
                            secondIndexValue = rdr.GetValue(i).ToString();
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            object val = rdr.GetValue(i);
                            if (DBNull.Value == val)
                            {
                                switch (rdr.GetFieldType(i).Name)
                                {
                                    case "Int32":
                                    case "Single":
                                        val = 0; break;
                                    case "String":
                                        val = ""; break;
                                    default:
                                        break;
                                }
                            }
                            jobj.Add(rdr.GetName(i), JToken.FromObject(val));
                        }
                    }
                    // A NULL in either column adds an empty string, so NULL and 7 give "-7".
                    string indexValue = firstIndexValue + "-" + secondIndexValue;
                    if (obj[indexValue] == null)
                    {
                        obj.Add(indexValue, jobj);
                    }
                    else
                    {
                        if (!_isArray)
                        {
                            _isArray = true;
                        }
                        JArray arr = obj[indexValue] as JArray;
                        if (arr != null)
                        {
                            arr.Add(jobj);
                        }
                        else
                        {
                            obj[indexValue] = new JArray() { obj[indexValue], jobj };
                        }
                    }
                }
            });

            if (_isArray)
            {
                foreach (var field in obj.Properties())
                {
                    if (!(field.Value is JArray))
                    {
                        obj[field.Name] = new JArray() { field.Value };
                    }
                }
            }
            isArray = _isArray;
            return obj;
        }

        //第二索引需使用Dictionary作为值
        public JObject ReadTabelToJObjectWithSecondaryIndex(string tableName, string indexFieldName, string secondaryIndexName,
            out bool isArray, params string[] excludeFields)
        {
            // Builds two levels: outer keys are the string values of indexFieldName, inner keys
            // those of secondaryIndexName, and each inner entry holds the row. Rows (1,a), (1,b),
            // (2,a) give {"1":{"a":r1,"b":r2},"2":{"a":r3}}. Only a repeated inner pair sets
            // isArray; the outer level never becomes an array.
            Trace.Assert(HasFiledInTable(tableName, indexFieldName), $"在表[{tableName}]中未找到字段:[{indexFieldName}]");
            Trace.Assert(HasFiledInTable(tableName, secondaryIndexName), $"在表[{tableName}]中未找到字段:[{secondaryIndexName}]");

            bool _isArray = false;
            List<string> ex = new List<string>(excludeFields);
            JObject obj = new JObject();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    JObject jobj = new JObject();
                    string indexValue = "";
                    string secondaryIndexValue = "";
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == indexFieldName)
                        {
                            indexValue = rdr.GetValue(i).ToString();
                        }
                        if (rdr.GetName(i) == secondaryIndexName)
                        {
                            secondaryIndexValue = rdr.GetValue(i).ToString();
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            object val = rdr.GetValue(i);
                            if (DBNull.Value == val)
                            {
                                switch (rdr.GetFieldType(i).Name)
                                {
                                    case "Int32":
                                    case "Single":
                                        val = 0; break;
                                    case "String":
                                        val = ""; break;
                                    default:
                                        break;
                                }
                            }
                            jobj.Add(rdr.GetName(i), JToken.FromObject(val));
                        }
                    }

                    if (obj[indexValue] == null)
                    {
                        JObject secondaryIndexValueObj = new JObject();
                        secondaryIndexValueObj.Add(secondaryIndexValue, jobj);
                        obj.Add(indexValue, secondaryIndexValueObj);
                    }
                    else
                    {
                        // The outer value can only be a JObject stored by the branch above, so
                        // this cast always yields an object.
                        JObject secondaryIndexValueObj = obj[indexValue] as JObject;
                        if (secondaryIndexValueObj[secondaryIndexValue] == null)
                        {
                            secondaryIndexValueObj.Add(secondaryIndexValue, jobj);
                        }
                        else
                        {
                            if (!_isArray)
                            {
                                _isArray = true;
                            }
                            JArray arr = secondaryIndexValueObj[secondaryIndexValue] as JArray;
                            if (arr != null)
                            {
                                arr.Add(jobj);
                            }
                            else
                            {
                                secondaryIndexValueObj[secondaryIndexValue] = 
                                    new JArray() { secondaryIndexValueObj[secondaryIndexValue], jobj };
                            }
                        }
                    }
                }
            });

            // After any inner repeat, every inner entry under every outer key is wrapped, so an
            // extra (1,a) row r4 turns the example into
            // {"1":{"a":[r1,r4],"b":[r2]},"2":{"a":[r3]}}.
            if (_isArray)
            {
                foreach (var field in obj.Properties())
                {
                    foreach (var s_field in (field.Value as JObject).Properties())
                    {
                        if (!(obj[field.Name][s_field.Name] is JArray))
                        {
                            obj[field.Name][s_field.Name] = new JArray() { obj[field.Name][s_field.Name] };
                        }
                    }
                }
            }
            isArray = _isArray;
            return obj;
        }

        /// <summary>
        /// Returns rows as dictionaries from column name to raw reader value, in server order;
        /// excluded columns are left out and NULLs stay DBNull.
        /// </summary>
        public Dictionary<string, object>[] ReadTabelToArray(string tableName, params string[] excludeFields)
        {
            List<string> ex = new List<string>(excludeFields);
            List<Dictionary<string, object>> arr = new List<Dictionary<string, object>>();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    // The capacity is only an initial size hint; the dictionary grows if more
                    // columns are kept.
                    Dictionary<string, object> row = new Dictionary<string, object>(rdr.FieldCount - 1);
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            row.Add(rdr.GetName(i), rdr.GetValue(i));
                        }
                    }
                    arr.Add(row);
                }
            });
            return arr.ToArray();
        }

        /// <summary>
        /// Maps each row's indexFieldName value to that row's dictionary. The value is unboxed
        /// directly with (T), so T must be the exact CLR type the reader returns for the column,
        /// such as int for an Int32 column; any other type, or a NULL unless T is object, throws
        /// InvalidCastException. A repeated key makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<T, Dictionary<string, object>> ReadTabelToDic_Dic<T>(string tableName, string indexFieldName, params string[] excludeFields)
        {
            Trace.Assert(HasFiledInTable(tableName, indexFieldName), $"在表[{tableName}]中未找到字段:[{indexFieldName}]");
            List<string> ex = new List<string>(excludeFields);
            Dictionary<T, Dictionary<string, object>> dic = new Dictionary<T, Dictionary<string, object>>();
            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(rdr.FieldCount - 1);
                    T key = default(T);
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == indexFieldName)
                        {
                            key = (T)rdr.GetValue(i);
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            // The key column stays in the row unless excludeFields names it.
                            row.Add(rdr.GetName(i), rdr.GetValue(i));
                        }
                    }
                    dic.Add(key, row);
                }
            });
            return dic;
        }

        /// <summary>
        /// Groups rows by the unboxed indexFieldName value, keeping server order inside each list,
        /// with the same exact-type rule for T as ReadTabelToDic_Dic; ids 1, 1, 2 give {1:[r1,r2],
        /// 2:[r3]}.
        /// </summary>
        public Dictionary<T, List<Dictionary<string, object>>> ReadTabelToDic_List<T>(string tableName, string indexFieldName, params string[] excludeFields)
        {
            Trace.Assert(HasFiledInTable(tableName, indexFieldName), $"在表[{tableName}]中未找到字段:[{indexFieldName}]");
            List<string> ex = new List<string>(excludeFields);
            Dictionary<T, List<Dictionary<string, object>>> dic = new Dictionary<T, List<Dictionary<string, object>>>();

            ReadTabel(tableName, rdr =>
            {
                while (rdr.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(rdr.FieldCount - 1);
                    T key = default(T);
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == indexFieldName)
                        {
                            key = (T)rdr.GetValue(i);
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            row.Add(rdr.GetName(i), rdr.GetValue(i));
                        }
                    }
                    if (dic.ContainsKey(key))
                    {
                        dic[key].Add(row);
                    }
                    else
                    {
                        dic.Add(key, new List<Dictionary<string, object>>() { row });
                    }
                }
            });
            return dic;
        }

        /// <summary>
        /// Matches the column name exactly and case-sensitively against the keys from
        /// GetTableFieldsInfo, so one check costs the existence probe plus both of that method's
        /// queries.
        /// </summary>
        public bool HasFiledInTable(string tableName, string fieldName)
        {
            Trace.Assert(TableExist(tableName), tableName + " 未找到");
            return GetTableFieldsInfo(tableName).ContainsKey(fieldName);
        }

        /// <summary>
        /// 数据库是否存在指定的表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool TableExist(string tableName)
        {
            // Probes the table by selecting at most one row; the rows are never read, and the
            // statement succeeding is taken as proof that the table exists.
            try
            {
                using (MySqlConnection conn = new MySqlConnection(FlushData.Target.mysqlConnStr))
                {
                    conn.Open();
                    Trace.Assert(conn.State == ConnectionState.Open, "连接到数据库失败");

                    String sqlcmd = "select * from " + tableName + " limit 1;";
                    MySqlCommand cmd = new MySqlCommand(sqlcmd, conn);

                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (MySqlException ex)
            {
                // Error number 1146 returns false silently; any other MySqlException is shown in a
                // message box and also returns false, so the result alone does not tell the two
                // cases apart. Exceptions of other types propagate.
                switch (ex.Number)
                {
                    case 1146: return false;
                    default: MessageBox.Show(ex.Message); return false;
                }
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows on its own connection; a MySqlException is shown
        /// in a message box and swallowed, so the caller gets no return value or exception that
        /// marks the failure.
        /// </summary>
        public void Query(string sql)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(FlushData.Target.mysqlConnStr))
                {
                    conn.Open();
                    Trace.Assert(conn.State == ConnectionState.Open, "连接到数据库失败");
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 查询结果不能因为写入数据库而发生变化
        /// </summary>
        /// <param name="sqlcmd"></param>
        /// <param name="working"></param>
        public void QueryTable(String sqlcmd, Action<MySqlDataReader> working)
        {
            // Like ReadTabel but for any SQL text and without the table check; a MySqlException
            // from the query or from the callback is shown in a message box instead of being
            // thrown.
            try
            {
                using (MySqlConnection conn = new MySqlConnection(FlushData.Target.mysqlConnStr))
                {
                    conn.Open();
                    Trace.Assert(conn.State == ConnectionState.Open, "连接到数据库失败");
                    using (MySqlCommand cmd = new MySqlCommand(sqlcmd, conn))
                    {
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (working != null)
                            {
                                working(rdr);
                            }
                        }
                    }

                }
            }
            catch (MySqlException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 获取源数据库信息，只能读取一次，不能和其他读取操作同时使用（会导致报错）
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, object>> GetTableFieldsInfo(string tableName)
        {
            // Left empty, so every column of the SHOW FULL FIELDS output is kept.
            List<string> ex = new List<string>();
            Dictionary<string, Dictionary<string, object>> dic = new Dictionary<string, Dictionary<string, object>>();
            // First pass: one entry per table column, keyed by its Field value and holding every
            // attribute of that row under the attribute's column name.
            this.QueryTable($"show full fields from {tableName}", rdr =>
            {
                while (rdr.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    // Column 0 serves as the name when the result has no column called Field.
                    string fieldName = rdr.GetString(0);
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (rdr.GetName(i) == "Field")
                        {
                            fieldName = rdr.GetString(i);
                        }
                        if (!ex.Contains(rdr.GetName(i)))
                        {
                            row.Add(rdr.GetName(i), rdr.GetValue(i));
                        }
                    }
                    dic.Add(fieldName, row);
                }
            });
            // Second pass reads only the reader's schema, never calling Read, and overwrites Type
            // for each column already found with the CLR type name the reader maps it to, such as
            // Int32 or String. It must run after the first pass because it only updates existing
            // entries.
            this.ReadTabel(tableName, rdr =>
            {
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    string fieldName = rdr.GetName(i);
                    string fieldType = rdr.GetFieldType(i).Name;
                    if (dic.ContainsKey(fieldName))
                    {
                        dic[fieldName]["Type"] = fieldType;
                    }
                }
            });
            return dic;
        }

        /// <summary>
        /// 获取数据表最后一次修改时间
        /// </summary>
        public DateTime TableLastModified(string tableName)
        {
            // Looks the table up in information_schema within the connection's current database,
            // with schema and table passed as parameters.
            using (MySqlConnection conn = new MySqlConnection(FlushData.Target.mysqlConnStr))
            {
                String sqlcmd = "SELECT UPDATE_TIME, CREATE_TIME FROM information_schema.tables " +
                    "where TABLE_SCHEMA=@schema and TABLE_NAME=@table";
                conn.Open();
                Trace.Assert(conn.State == ConnectionState.Open, "连接到数据库失败");
                using (MySqlCommand cmd = new MySqlCommand(sqlcmd, conn))
                {
                    cmd.Parameters.AddWithValue("@schema", conn.Database);
                    cmd.Parameters.AddWithValue("@table", tableName);
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            // Prefers UPDATE_TIME; if it is NULL, falls back to CREATE_TIME, and
                            // if both are NULL returns the current local time.
                            return rdr.IsDBNull(0) ? rdr.IsDBNull(1) ? DateTime.Now : rdr.GetDateTime(1) : rdr.GetDateTime(0);
                        }
                    }
                }
                // Reached only when information_schema has no row for the table in the
                // connection's database.
                throw new Exception("没有找到对应的表");
            }
        }

        /// <summary>
        /// 备份
        /// </summary>
        public void Backup()
        {
            try
            {
                // A missing server, port, user, password or database key throws
                // KeyNotFoundException, which the catch below shows to the user.
                Dictionary<string, string> dic = paraseConnStr(FlushData.Target.mysqlConnStr);

                string server = dic["server"];
                string port = dic["port"];
                string user = dic["user"];
                string password = dic["password"];
                string DatabaseName = dic["database"];

                string strpath = Application.StartupPath + "\\" + "sqlback";
                CodeGen.VerifyFolder(strpath);
                // The dump file goes into the sqlback folder under the startup path and is named
                // after the database followed by the current time as 14 digits in yyyyMMddHHmmss
                // order.
                string strsql = String.Format(@"{0}\{1}{2}.sql", strpath, DatabaseName, DateTime.Now.ToString("yyyyMMddHHmmss"));

                // Builds a cmd start line that runs mysqldump in a minimized window and waits for
                // it, writing the dump to strsql through -r; the quotes around strsql let the path
                // contain spaces.
                string str = String.Format("start \"backing mysql data \" /min /w mysqldump --quick --host={0} --default-character-set=utf8 --lock-tables --verbose  --force --port={1} --user={2} --password={3} {4} -r \"{5}\"",
                    server, port, user, password, DatabaseName, strsql);


                string cmdDir = System.IO.Path.Combine(Application.StartupPath, "bintool");
                // The bintool folder under the startup path is passed together with the command
                // line.
                Cmd.StartCmd(cmdDir, str);
            }
            catch (Exception et)
            {
                // Any exception raised while preparing or starting the command is shown in a
                // message box and swallowed.
                MessageBox.Show("数据库备份失败！" + et.Message);
            }
        }
    }
}

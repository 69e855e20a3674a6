/*
 * Reads a table into a JSON object keyed by one field, where each key holds an array of rows. The
 * key column is excluded from the output when FieldsExcludeKey is set.
 */
using FlushingConfigs.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 用于读取键值表
    /// </summary>
    class SimpleKArrayReader : AFlushedInfo
    {
        internal readonly string indexFieldName;//用做key的字段名

        public SimpleKArrayReader(string TableName, string ModelName, FlushDataType flsType, string IndexFieldName,params string[] ExFields) : base(TableName, ModelName, flsType)
        {
            indexFieldName = IndexFieldName;

            // The key is added to the excluded fields before the caller's extra fields, and a null
            // ExFields array adds nothing.
            if(JsonConfig.Ins.FieldsExcludeKey)
            {
                exFields.Add(indexFieldName);
            }

            exFields.AddRange(ExFields ?? new string[] { });
        }

        public override string Json()
        {
            // The read is redone from the table on each call.
            return MysqlUtil.I.ReadTabelToJObjectWithArrayValues(tabelName, indexFieldName,exFields.ToArray()).ToString();
        }
    }
}

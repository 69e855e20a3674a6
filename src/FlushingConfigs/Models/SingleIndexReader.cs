/*
 * Reads a table into a JSON object keyed by one field, leaving out excluded fields. The key column
 * is also excluded when FieldsExcludeKey is set.
 */
using FlushingConfigs.Utils;
using System.Collections.Generic;
using System.Linq;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 用单字段做key的reader
    /// </summary>
    public class SingleIndexReader : AFlushedInfo
    {
        internal readonly string indexFieldName;//用做key的字段名

        public SingleIndexReader(string TableName, string ModelName,FlushDataType flsType, string IndexFieldName,params string[] ExFields) : base(TableName, ModelName, flsType)
        {
            indexFieldName = IndexFieldName;

            if (JsonConfig.Ins.FieldsExcludeKey)
            {
                exFields.Add(indexFieldName);
            }

            exFields.AddRange(ExFields ?? new string[] { });
        }


        /// <summary>
        /// The array flag from the read is discarded, so only the JSON text is returned.
        /// </summary>
        public  override string Json()
        {
            bool isArray;
            return MysqlUtil.I.ReadTabelToJObject(tabelName, indexFieldName, out isArray, exFields.ToArray()).ToString();
        }

        /// <summary>
        /// This runs the whole table read again only to get the array flag, so each call queries
        /// the table once more.
        /// </summary>
        public bool isArray()
        {
            bool isArray;
            MysqlUtil.I.ReadTabelToJObject(tabelName, indexFieldName, out isArray, exFields.ToArray());
            return isArray;
        }


    }
}

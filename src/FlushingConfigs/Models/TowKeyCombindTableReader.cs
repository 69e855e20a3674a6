/*
 * Reads a table into a JSON object indexed by two key fields combined. It drops excluded fields,
 * and drops both key columns when FieldsExcludeKey is set.
 */
using FlushingConfigs.Utils;
using System.Collections.Generic;
using System.Linq;

namespace FlushingConfigs.Models
{
    public class TowKeyCombindTableReader : AFlushedInfo
    {
        internal readonly string indexFieldName;//用做key的字段名
        internal readonly string secondFieldName;
        public TowKeyCombindTableReader(string TableName, string ModelName, FlushDataType flsType, string IndexFieldName, string SecondIdName, params string[] ExFields) : base(TableName, ModelName, flsType)
        {

            indexFieldName = IndexFieldName;
            secondFieldName = SecondIdName;

            if (JsonConfig.Ins.FieldsExcludeKey)
            {
                // Both key field names are excluded together, before any extra fields the caller
                // passes.
                exFields.AddRange(new string[] { indexFieldName, secondFieldName });
            }

            exFields.AddRange(ExFields ?? new string[] { });
        }

        public override string Json()
        {
            bool isArray;
            // The combined-index read sets isArray, but this method returns only the JSON text.
            return MysqlUtil.I.ReadTabelToJObjectWithCombinedIndex(tabelName, indexFieldName, secondFieldName, out isArray, exFields.ToArray()).ToString();
        }


        public bool isArray()
        {
            bool isArray;
            // The table is read and serialized again here, the JSON text is thrown away, and only
            // the array flag is kept.
            MysqlUtil.I.ReadTabelToJObjectWithCombinedIndex(tabelName, indexFieldName, secondFieldName, out isArray, exFields.ToArray()).ToString();
            return isArray;
        }
    }
}

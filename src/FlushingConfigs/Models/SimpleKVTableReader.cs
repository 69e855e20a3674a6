/*
 * Reads a two-column table into a flat JSON object that maps the value of each key field to its
 * value field.
 */
using FlushingConfigs.Utils;
using Newtonsoft.Json.Linq;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 用于读取键值表
    /// </summary>
    public class SimpleKVTableReader : AFlushedInfo
    {
        public readonly string valueFieldName;
        public readonly string keyFieldName;
        /// <summary>
        /// Unlike the other readers, flsType defaults to normal here. Only the key and value field
        /// names are used to build the output.
        /// </summary>
        public SimpleKVTableReader(string TableName, string ModelName,string IndexFieldName,string ValueFieldName, FlushDataType flsType = FlushDataType.normal, params string[] ExFields) : base(TableName, ModelName, flsType)
        {
            keyFieldName = IndexFieldName;
            valueFieldName = ValueFieldName;
        }

        public override string Json()
        {
            return MysqlUtil.I.ReadTabelToSimpleJObject(tabelName, keyFieldName,valueFieldName).ToString();
        }
    }
}

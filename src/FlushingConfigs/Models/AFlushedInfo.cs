/*
 * Base of the model readers: each subclass builds the model's JSON from its table, and this class
 * caches that text so sending, the client configuration and code generation share one read.
 * Factory maps a configuration row's reader name to a concrete reader, parses exFields and copies
 * description and dataSite. flush and getClientJson return this so that calls can be chained.
 */
using System.Collections.Generic;
using System.Linq;
using FlushingConfigs.Utils;
using Newtonsoft.Json.Linq;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 一个数据模型: 从表中读出的Json, 发送到服务器, 放入客户端配置, 并生成代码.
    /// </summary>
    public abstract class AFlushedInfo
    {
        public string tabelName;
        public string modelName;
        public FlushDataType flushDataType;
        public string description = "";
        public List<string> exFields = new List<string>();
        /// <summary>
        /// bit 1: 服务器(PHP), bit 2: 客户端(C#, Lua); 3 两者都有.
        /// </summary>
        public int DataSite = 3;

        string json;

        protected AFlushedInfo(string tableName, string modelName, FlushDataType flushDataType)
        {
            tabelName = tableName;
            this.modelName = modelName;
            this.flushDataType = flushDataType;
        }

        public abstract string Json();

        /// <summary>
        /// 表只读一次, 发送、客户端配置和代码生成都用这份结果.
        /// </summary>
        internal string JsonText
        {
            // Json() runs once per instance. If it returns null, it runs again on every access.
            get { return json ?? (json = Json()); }
        }

        public AFlushedInfo flush()
        {
            FlushData.Instance.Send(modelName, JsonText, flushDataType);
            return this;
        }

        public AFlushedInfo getClientJson(JObject clientJObj)
        {
            // Only bit 2 decides here. DataSite 2 or 3 adds the model under its name; 1, as
            // ClientCfg uses, leaves it out. Parsing means the client object holds JSON, not a
            // quoted string.
            if (2 == (DataSite & 2))
            {
                clientJObj[modelName] = JToken.Parse(JsonText);
            }
            return this;
        }

        public T Flusher<T>() where T : Flusher, new()
        {
            // new() lets the flusher be created without arguments and then bound to this model
            // through _modle.
            return new T { _modle = this };
        }

        /// <summary>
        /// 按配置表一行的reader创建对应的读取器.
        /// </summary>
        public static AFlushedInfo Factory(Config_Item c)
        {
            // Example: " a, ,b " gives ["a","b"], and null gives an empty array, so no column is
            // excluded.
            var ex = (c.exFields ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
            AFlushedInfo info;
            switch (c.reader)
            {
                case nameof(SingleIndexReader):
                    info = new SingleIndexReader(c.tableName, c.moduleName, c.dataType, c.indexField, ex); break;
                case nameof(TowKeyCombindTableReader):
                    info = new TowKeyCombindTableReader(c.tableName, c.moduleName, c.dataType, c.indexField, c.secondField, ex); break;
                case nameof(SimpleKArrayReader):
                    info = new SimpleKArrayReader(c.tableName, c.moduleName, c.dataType, c.indexField, ex); break;
                case nameof(SimpleKVTableReader):
                    info = new SimpleKVTableReader(c.tableName, c.moduleName, c.indexField, c.secondField, c.dataType, ex); break;
                default:
                    // The message names the row id, table and module so that the bad row can be
                    // found; the tests check this text.
                    throw new System.ArgumentException($"配置表第 {c.id} 行 ({c.tableName},{c.moduleName}) 的 reader 未知: {c.reader}");
            }
            info.description = c.description;
            info.DataSite = c.dataSite;
            return info;
        }
    }
}

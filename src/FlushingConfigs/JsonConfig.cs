/*
 * Holds the tool's settings, read once from settings.json in the current directory on first access
 * to Ins and written back by Save; Json.NET maps JSON keys onto the properties by name.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace FlushingConfigs
{
    public class JsonConfig
    {
        public const string FileName = "settings.json";

        static JsonConfig _ins;
        public static JsonConfig Ins
        {
            get
            {
                // Loading is lazy, so a missing or malformed file throws here on first use; after
                // a successful load every later call reuses the parsed object.
                if (_ins == null)
                {
                    using (StreamReader sr = new StreamReader(FileName))
                    {
                        string json = sr.ReadToEnd();
                        JObject jo = JObject.Parse(json);
                        _ins = jo.ToObject<JsonConfig>();
                    }
                }
                return _ins;
            }
        }

        public void Save()
        {
            using (StreamWriter sw = new StreamWriter(FileName))
            {
                // Serializes Ins rather than this, so calling Save on any instance writes the
                // shared settings.
                sw.WriteLine(JObject.FromObject(Ins).ToString());
            }
        }

        public class Proxy
        {
            public string proxyHost { get; set; }
            public string proxyPort { get; set; }
            public bool useProxy { get; set; }
            public bool proxyNeedAccount { get; set; }
            public string proxyUserName { get; set; }
            public string proxyPwd { get; set; }
        }
        /// <summary>
        /// Per-target values: Send builds its URL from host and api and passes clientVersion with
        /// each request.
        /// </summary>
        public class Target
        {
            public string mysqlConnStr { get; set; }
            public string host { get; set; }
            public string api { get; set; }
            public string clientVersion { get; set; }
        }

        public string project { get; set; }

        public string table_flushing_cfg { get; set; }
        public string title { get; set; }
        public string prikey { get; set; }
        public Proxy proxy { get; set; }
        /// <summary>
        /// Keyed by target name; the console mode looks up its first argument here.
        /// </summary>
        public Dictionary<string, Target> Targets { get; set; }

        /// <summary>
        /// These three flags choose which code generators FlushData runs.
        /// </summary>
        public bool Gen_PHP { get; set; }
        public bool Gen_Cs { get; set; }
        public bool Gen_Lua { set; get; }
        public bool Gen_Bytes { get; set; }
        public bool Gen_Json { get; set; }
        public string PHP_OutDir { get; set; }
        public string Cs_OutDir { get; set; }
        public string Lua_OutDir { get; set; }
        public string Json_OutDir { get; set; }
        public string Bytes_OutDir { get; set; }
        public string Prefix { get; set; }

        public bool FieldsExcludeKey { get; set; }
    }
}

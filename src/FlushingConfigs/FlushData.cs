/*
 * Rebuilds the client configuration from MySQL, generates code and data files from it, and uploads
 * results through Send. Flush stores the chosen target in a static property and clears the
 * generated-code folder and CodeGen's flusher list. It then flushes every row of the settings
 * table, a version entry and the minified client JSON; each one adds its part to a shared JObject
 * and registers a flusher. CodeGen then emits PHP, C# or Lua as the settings choose, and the JSON
 * is written, the database backed up and the log flushed. Send reads the stored target, and each
 * failed send raises the count that Flush checks last.
 */
using System;
using System.Diagnostics;
using System.Linq;
using FlushingConfigs.Utils;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using FlushingConfigs.Models;

namespace FlushingConfigs
{
    public class FlushData
    {
        internal const string JsonFileName = "ClientJson.txt";  //客户端用的动态配置格式.
        const string IniFileName = "FlushConfig.ini";

        /// <summary>
        /// Set by each Send from its own target's host: false for the hosts contacted without TLS.
        /// </summary>
        public static bool useHttps { get; set;  } = true;
        public static JsonConfig.Target Target { get; private set; }

        /// <summary>
        /// Counts failed Send calls since the last Flush reset it; Flush's final assertion reports
        /// this number.
        /// </summary>
        volatile int fails = 0;
        public static string debMsg = "";
        #region singleton
        private static readonly FlushData mInst = mInst ?? new FlushData();

        public static FlushData Instance { get { return mInst; } }
        private FlushData()
        {

        } 
        #endregion


        /// <summary>
        /// Each property reads the loaded settings on every access, so a changed setting applies to
        /// the next generation.
        /// </summary>
        bool GenPHP { get { return JsonConfig.Ins.Gen_PHP; } }
        bool GenCS { get { return JsonConfig.Ins.Gen_Cs; } }
        bool GenLua { get { return JsonConfig.Ins.Gen_Lua; } }

        void _flushSettingsInTable(JObject clientJObj)
        {
            var settingsTName = JsonConfig.Ins.table_flushing_cfg;
            Trace.Assert(MysqlUtil.I.TableExist(settingsTName), "未找到配置表fls_cfg");
            // Each value of the returned object becomes a Config_Item and is flushed in table
            // order, and all of them write into the same clientJObj.
            var jobj = MysqlUtil.I.ReadTabelToJObject(settingsTName, "id", out var ok, "lastupdate");
            jobj.Values().Select(x => x.ToObject<Config_Item>())
                .ToList().ForEach(c => Fls(c, clientJObj));
        }

        void Fls(Config_Item fi, JObject clientJObj)
        {
            // Records the table and module in progress before flushing, so it still names the item
            // whose flush threw.
            debMsg = fi.tableName + "," + fi.moduleName;
            
            CodeGen.Inst.AddFlusher(AFlushedInfo.Factory(fi).flush().getClientJson(clientJObj));

        }

        public void Flush(JsonConfig.Target t)
        {
            Target = t;
            CodeGen.ClearFolder(AppDomain.CurrentDomain.BaseDirectory + "/codegen");
            CodeGen.Inst.ClearFlusher();
            fails = 0;
            JObject clientJObj = new JObject();
            _flushSettingsInTable(clientJObj);
            // The version entry is added after the table items, so the minified JSON taken next
            // contains both.
            CodeGen.Inst.AddFlusher(new CfgVersion().flush().getClientJson(clientJObj));
            string jsSource = FlushHelp.JsMin(clientJObj.ToString());
            CodeGen.Inst.AddFlusher(new ClientCfg(jsSource).flush());
            // Code generation runs once every flusher is registered; the list is cleared
            // afterwards so a later Flush starts empty.
            CodeGen.Inst.GenPHP(GenPHP).GenCs(GenCS).GenLua(GenLua);
            CodeGen.Inst.ClearFlusher();
            FlushHelp.WriteJsonFile(jsSource);// json body without md5
            FlushHelp.WriteJsonBytes(jsSource);// bytes from body and md5
            MysqlUtil.I.Backup();
            Log.Flush();
            Trace.Assert(fails == 0, $"发生{fails}个错误, 请检查日志.\n /Log/log.txt");
        }

        /// <summary>
        /// async void: callers cannot await it, and an exception after the await does not reach
        /// Flush's try/catch. MakeRequest returns a finished task and no exception, so each Send
        /// is over, and counted, before it returns.
        /// </summary>
        public async void Send(string key, string data, FlushDataType dataType = FlushDataType.normal)
        {
            string prikey = JsonConfig.Ins.prikey;
            var host = Target.host;
            if (string.IsNullOrEmpty(host))
            {
                Log.Info("未配置ip地址，不发生网络发送。");
                return;
            }
            useHttps = !(host == "192.168.10.86" || host == "devhost.example" || host == "localhost" || host == "127.0.0.1");
            var url = $"http{(useHttps ? "s" : "")}://{host}{Target.api}";
            var ret = await FlushHelp.MakeRequest(url, prikey, key, data, Target.clientVersion, dataType);
            if (ret == "success") Log.Info(key, " ", ret);
            else { Log.Err(key, " ", ret); fails++; }
            Trace.Assert(ret == "success", ret);
        }
    }
}

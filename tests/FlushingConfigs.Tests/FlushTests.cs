/*
 * Integration tests that run Program.Flush against a MySQL test database and a local receiver.
 * They check the client JSON and bytes files, the log, the backup dump, the stored uploads and the
 * generated C#. FlushRun is an xUnit class fixture, so one shared flush serves every FlushTests
 * case. FlushErrorTests rebuild tables and change JsonConfig.Ins themselves, restoring settings in
 * finally blocks because that object is shared process state.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FlushingConfigs;
using Microsoft.CSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FlushingConfigs.Tests
{
    /// <summary>
    /// One flush of the dev target through Program.Flush, as the console and the window run it.
    /// </summary>
    public class FlushRun
    {
        public readonly string Result;
        public readonly string ClientJson;
        public readonly JObject Client;
        public readonly string Dump;

        public FlushRun()
        {
            // Fresh tables, and the old backup folder is removed so that the one dump found
            // afterwards belongs to this run.
            TestDb.MakeTables();
            string sqlback = Path.Combine(TestDb.Bin, "sqlback");
            if (Directory.Exists(sqlback)) Directory.Delete(sqlback, true);
            // Key columns stay in the rows here; FieldsExcludeKey_DropsTheKeyColumns covers the
            // other setting.
            JsonConfig.Ins.FieldsExcludeKey = false;
            Result = Program.Flush(TestDb.Dev);
            // SingleOrDefault gives null when no dump exists and throws when more than one file
            // matches.
            Dump = Directory.GetFiles(sqlback, "flushing_dev*.sql").Select(File.ReadAllText).SingleOrDefault();
            ClientJson = File.ReadAllText(Path.Combine(TestDb.Bin, "codegen/json/ClientJson.txt"));
            Client = JObject.Parse(ClientJson);
        }
    }

    public class FlushTests : IClassFixture<FlushRun>
    {
        readonly FlushRun run;

        public FlushTests(FlushRun run)
        {
            this.run = run;
        }

        [Fact]
        public void Flush_WritesClientJsonBytesAndLog()
        {
            Assert.Equal("ok", run.Result);
            // const is absent because it is server-only; the names follow the order in which
            // models were added to the client object.
            Assert.Equal(new[] { "item", "drop", "level", "reward", "ver" }, run.Client.Properties().Select(p => p.Name));
            // The file must equal the compact serialisation, which means no whitespace outside
            // strings.
            Assert.Equal(run.Client.ToString(Newtonsoft.Json.Formatting.None), run.ClientJson);

            byte[] bytes = File.ReadAllBytes(Path.Combine(TestDb.Bin, "codegen/bytes/ClientJson.bytes"));
            // WriteJsonBytes lays the file out as 16 hash bytes followed by the UTF-8 body.
            byte[] body = bytes.Skip(16).ToArray();
            Assert.Equal(MD5.Create().ComputeHash(body), bytes.Take(16).ToArray());
            Assert.Equal(run.ClientJson, Encoding.UTF8.GetString(body));

            Assert.Contains("[info] item success", File.ReadAllText(Path.Combine(TestDb.Bin, "Log/log.txt")));
        }

        [Fact]
        public void Readers_ShapeTheirTables()
        {
            // NULL int and float become 0, NULL string "", and exFields drop a column.
            Assert.Equal(JObject.Parse(@"{""1"":{""id"":1,""name"":""剑"",""price"":1.5,""stock"":3},""2"":{""id"":2,""name"":"""",""price"":0,""stock"":0}}"), run.Client["item"]);
            // A repeated index wraps every value in an array.
            Assert.Equal(JObject.Parse(@"{""1"":[{""id"":1,""item"":10},{""id"":1,""item"":11}],""2"":[{""id"":2,""item"":12}]}"), run.Client["drop"]);
            // Keys join two values with a hyphen and keep the order of the test rows.
            Assert.Equal(new[] { "1-1", "1-2", "2-1" }, ((JObject)run.Client["level"]).Properties().Select(p => p.Name));
            Assert.Equal(JObject.Parse(@"{""5"":[{""grp"":5,""item"":1},{""grp"":5,""item"":2}],""6"":[{""grp"":6,""item"":3}]}"), run.Client["reward"]);
            // The server-only KV model, as the receiver stored it.
            Assert.Equal(JObject.Parse(@"{""max_lv"":""60"",""name"":""测试""}"), JObject.Parse(File.ReadAllText(Path.Combine(TestDb.ReceiverDir, "const"))));
        }

        [Fact]
        public void Upload_ReceiverHoldsEveryModelAsSent()
        {
            // The ordinal sort keeps the expected order independent of culture. Each of the seven
            // models uploaded, server-only const and clientCfg included, left one file.
            Assert.Equal(new[] { "clientCfg", "const", "drop", "item", "level", "reward", "ver" },
                Directory.GetFiles(TestDb.ReceiverDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // DeepEquals compares JSON structure, so formatting differences between sent and
            // stored text don't matter.
            foreach (var model in run.Client.Properties())
                Assert.True(JToken.DeepEquals(model.Value, JToken.Parse(File.ReadAllText(Path.Combine(TestDb.ReceiverDir, model.Name)))), model.Name);
            Assert.Equal(run.ClientJson, File.ReadAllText(Path.Combine(TestDb.ReceiverDir, "clientCfg")));
        }

        [Fact]
        public void Backup_DumpsTheDatabase()
        {
            // The dump is complete when Flush returns.
            Assert.Contains("INSERT INTO `t_item` VALUES", run.Dump);
            // The x column that exFields drop from the JSON still appears here, because the dump
            // copies the table itself.
            Assert.Contains("(1,'剑',1.5,3,'x')", run.Dump);
            Assert.Contains("-- Dump completed", run.Dump);
        }

        [Fact]
        public void GeneratedCSharp_CompilesAndReadsTheClientJson()
        {
            // Compiles every generated .cs file in memory against the Newtonsoft.Json copy in the
            // test output folder.
            var parms = new CompilerParameters(new[] { Path.Combine(TestDb.Bin, "Newtonsoft.Json.dll"), "System.dll", "System.Core.dll" }) { GenerateInMemory = true };
            var result = new CSharpCodeProvider().CompileAssemblyFromFile(parms, Directory.GetFiles(Path.Combine(TestDb.Bin, "codegen/cs"), "*.cs"));
            Assert.Empty(result.Errors);
            var data = result.CompiledAssembly.GetType("GameConfigData");
            // Setting Data to the parsed client object makes the generated Get read the same JSON
            // that the flush wrote.
            data.GetField("Data").SetValue(null, run.Client);
            // JToken.FromObject turns the typed result back into JSON so it can be compared with
            // the client object.
            Func<string, object[], JToken> call = (name, args) => JToken.FromObject(data.GetMethod(name).Invoke(null, args));
            Assert.Equal(run.Client["item"]["1"], call("itemItem", new object[] { "1" }));
            Assert.Equal(run.Client["drop"], call("drop", null));
            // No per-key accessor is expected because drop is not a hash model.
            Assert.Null(data.GetMethod("dropItem"));
        }
    }

    public class FlushErrorTests
    {
        [Fact]
        public void FieldsExcludeKey_DropsTheKeyColumns()
        {
            TestDb.MakeTables();
            JsonConfig.Ins.FieldsExcludeKey = true;
            try
            {
                Assert.Equal("ok", Program.Flush(TestDb.Dev));
            }
            finally
            {
                JsonConfig.Ins.FieldsExcludeKey = false;
            }
            var client = JObject.Parse(File.ReadAllText(Path.Combine(TestDb.Bin, "codegen/json/ClientJson.txt")));
            Assert.Equal(JObject.Parse(@"{""name"":""剑"",""price"":1.5,""stock"":3}"), client["item"]["1"]);
            Assert.Equal(JObject.Parse(@"{""exp"":200}"), client["level"]["1-2"]);
            Assert.Equal(JObject.Parse(@"{""item"":3}"), client["reward"]["6"][0]);
        }

        [Fact]
        public void UnknownReader_NamesTheRow()
        {
            // Adds a sixth configuration row with an unknown reader. The result must start with
            // Factory's message for row 6, and debMsg must name the same table and model.
            TestDb.MakeTables("('t_drop', 'bad', 'NoSuchReader')");
            string result = Program.Flush(TestDb.Dev);
            Assert.StartsWith("配置表第 6 行 (t_drop,bad) 的 reader 未知: NoSuchReader", result);
            Assert.Equal("t_drop,bad", FlushData.debMsg);
        }

        [Fact]
        public void MissingKeyFile_GivesTheKeyMessage()
        {
            string key = JsonConfig.Ins.prikey;
            // A missing key file must end the flush with the key-file message rather than an
            // exception.
            JsonConfig.Ins.prikey = "no_such_key.pem";
            try
            {
                Assert.Equal("没有找到密钥文件！请检查配置信息并确认密钥文件存在。", Program.Flush(TestDb.Dev));
            }
            finally
            {
                JsonConfig.Ins.prikey = key;
            }
        }

        [Fact]
        public void RejectedUploads_AreCountedAsFailures()
        {
            TestDb.MakeTables();
            // A receiver whose public key is not the pair of the settings' private key.
            string wrongKey = Path.Combine(Path.GetTempPath(), "wrong_public.pem");
            var lines = File.ReadAllLines(TestDb.PublicKey);
            // Changes the character at index 10 of the third line, choosing B when it was A so
            // that it always differs.
            lines[2] = lines[2].Substring(0, 10) + (lines[2][10] == 'A' ? 'B' : 'A') + lines[2].Substring(11);
            File.WriteAllLines(wrongKey, lines);
            var wrong = TestDb.Receiver("/api/wrong", wrongKey, Path.Combine(Path.GetTempPath(), "flushing_wrong"));
            try
            {
                // Signed with a key that isn't the receiver's, and sent where no receiver serves.
                foreach (var api in new[] { "/api/wrong", "/api/none" })
                {
                    // Once with a signature the receiver rejects, and once with no server, each
                    // run must count all seven models as errors.
                    var target = new JsonConfig.Target { mysqlConnStr = TestDb.Dev.mysqlConnStr, host = "127.0.0.1", api = api, clientVersion = "1.0.0" };
                    var asserts = TestDb.Asserts(() => Program.Flush(target));
                    // Seven errors: one per uploaded model, matching the seven files that the dev
                    // receiver stores.
                    Assert.Equal("发生7个错误, 请检查日志.\n /Log/log.txt", asserts.Last());
                }
                // The log must record the receiver's sign error reply for the item model.
                Assert.Contains("[err] item sign error", File.ReadAllText(Path.Combine(TestDb.Bin, "Log/log.txt")));
            }
            finally
            {
                // Closing the listener ends its background thread, whose GetContext call then
                // throws.
                wrong.Close();
            }
        }

        [Fact]
        public void CreateConfigTable_CreatesOnlyWhereMissing()
        {
            string cfg = JsonConfig.Ins.table_flushing_cfg;
            JsonConfig.Ins.table_flushing_cfg = "fls_cfg_ct";
            try
            {
                // Dropping the table first forces the first call to take the create branch.
                TestDb.Sql("DROP TABLE IF EXISTS fls_cfg_ct");
                Assert.Equal(new[] { "dev: 已创建 flushing_dev.fls_cfg_ct" }, Config_Item.CreateTable());
                // The row inserted before the second call lets the count below show that the
                // existing table and its data were left alone.
                TestDb.Sql("INSERT INTO fls_cfg_ct (tableName, moduleName) VALUES ('t_item', 'item')");
                Assert.Equal(new[] { "dev: flushing_dev.fls_cfg_ct 已存在, 未改动" }, Config_Item.CreateTable());
                using (var conn = new MySql.Data.MySqlClient.MySqlConnection(TestDb.Dev.mysqlConnStr))
                {
                    conn.Open();
                    // MySQL returns COUNT(*) as a long, hence 1L.
                    Assert.Equal(1L, new MySql.Data.MySqlClient.MySqlCommand("SELECT COUNT(*) FROM fls_cfg_ct", conn).ExecuteScalar());
                }
            }
            finally
            {
                JsonConfig.Ins.table_flushing_cfg = cfg;
            }
        }
    }
}

/*
 * Shared setup for the database tests: it points the working directory at the build output to load
 * the dev target, starts the receiver stub once, rebuilds the sample tables and config rows, and
 * captures Trace.Assert failures. Parallel runs are disabled for the assembly because every test
 * drops and recreates the same tables.
 */
extern alias receiver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using FlushingConfigs;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlushingConfigs.Tests
{
    /// <summary>
    /// The dev target of bin/settings.json, its tables, and the receiver stub, shared by the tests.
    /// </summary>
    public static class TestDb
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The receiver writes into this temp folder, which is deleted before its first start so
        /// earlier runs leave nothing behind.
        /// </summary>
        public static readonly string ReceiverDir = Path.Combine(Path.GetTempPath(), "flushing_receiver");
        public static readonly string PublicKey = Path.Combine(Bin, "../stubs/keys/public.pem");
        /// <summary>
        /// Held for the whole process so the stub is started only once.
        /// </summary>
        static HttpListener receiver;

        /// <summary>
        /// Sets the working directory to the output folder before reading JsonConfig.Ins, where the
        /// summary places settings.json.
        /// </summary>
        public static JsonConfig.Target Dev
        {
            get
            {
                Environment.CurrentDirectory = Bin;
                return JsonConfig.Ins.Targets["dev"];
            }
        }

        /// <summary>
        /// Opens one connection per call and runs the statements in order without a transaction; a
        /// failing statement throws and leaves the earlier ones applied.
        /// </summary>
        public static void Sql(params string[] statements)
        {
            using (var conn = new MySqlConnection(Dev.mysqlConnStr))
            {
                conn.Open();
                foreach (var s in statements) new MySqlCommand(s, conn).ExecuteNonQuery();
            }
        }

        static void StartReceiver()
        {
            if (receiver != null) return;
            if (Directory.Exists(ReceiverDir)) Directory.Delete(ReceiverDir, true);
            // Listens on the dev target's api address and is given the stub public key.
            receiver = Receiver(Dev.api, PublicKey, ReceiverDir);
        }

        public static HttpListener Receiver(string api, string publicKey, string dir)
        {
            // The extern alias at the top reaches the Receiver type of the assembly referenced
            // under that name.
            return receiver::Receiver.Start(api, publicKey, dir);
        }

        /// <summary>
        /// One table per reader, with a repeated index, NULL int, float and string cells and an
        /// excluded column, and the config table naming them.
        /// </summary>
        public static void MakeTables(params string[] extraConfigRows)
        {
            StartReceiver();
            var cfg = JsonConfig.Ins.table_flushing_cfg;
            // Everything is dropped first, so calling this again resets the tables and clears any
            // extra config rows.
            Sql("DROP TABLE IF EXISTS t_item, t_drop, t_level, t_reward, t_const, `" + cfg + "`",
                string.Format(Config_Item.CreateTableSql, cfg),
                "CREATE TABLE t_item (id INT PRIMARY KEY, name VARCHAR(20) COMMENT '名字', price FLOAT, stock INT, secret VARCHAR(20))",
                "INSERT INTO t_item VALUES (1, '剑', 1.5, 3, 'x'), (2, NULL, NULL, NULL, 'y')",
                "CREATE TABLE t_drop (id INT, item INT)",
                "INSERT INTO t_drop VALUES (1, 10), (1, 11), (2, 12)",
                "CREATE TABLE t_level (lv INT, star INT, exp INT)",
                "INSERT INTO t_level VALUES (1, 1, 100), (1, 2, 200), (2, 1, 300)",
                "CREATE TABLE t_reward (grp INT, item INT)",
                "INSERT INTO t_reward VALUES (5, 1), (5, 2), (6, 3)",
                "CREATE TABLE t_const (k VARCHAR(20), v VARCHAR(20))",
                "INSERT INTO t_const VALUES ('max_lv', '60'), ('name', '测试')",
                $@"INSERT INTO `{cfg}` (tableName, moduleName, reader, indexField, secondField, exFields, dataType, dataSite, description) VALUES
                    ('t_item', 'item', 'SingleIndexReader', 'id', '', 'secret', 'hash', 3, '物品'),
                    ('t_drop', 'drop', 'SingleIndexReader', 'id', '', '', 'normal', 2, '掉落'),
                    ('t_level', 'level', 'TowKeyCombindTableReader', 'lv', 'star', '', 'normal', 3, '等级'),
                    ('t_reward', 'reward', 'SimpleKArrayReader', 'grp', '', '', 'normal', 2, '奖励'),
                    ('t_const', 'const', 'SimpleKVTableReader', 'k', 'v', '', 'normal', 1, '常量')");
            // Each extra row is a raw SQL value tuple for just three columns; the others take the
            // table's defaults.
            foreach (var row in extraConfigRows)
                Sql($"INSERT INTO `{cfg}` (tableName, moduleName, reader) VALUES {row}");
        }

        /// <summary>
        /// Runs act and returns what Trace.Assert reported meanwhile.
        /// </summary>
        public static List<string> Asserts(Action act)
        {
            var listener = new FailListener();
            Trace.Listeners.Add(listener);
            // Removing the listener in finally keeps a throwing act from leaving it attached; the
            // exception then propagates and the collected messages are lost.
            try { act(); }
            finally { Trace.Listeners.Remove(listener); }
            return listener.Failed;
        }

        /// <summary>
        /// Keeps only Fail messages and drops the detail text; ordinary trace writes are ignored.
        /// </summary>
        class FailListener : TraceListener
        {
            public readonly List<string> Failed = new List<string>();
            public override void Fail(string message) { Failed.Add(message); }
            public override void Fail(string message, string detail) { Failed.Add(message); }
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
        }
    }
}

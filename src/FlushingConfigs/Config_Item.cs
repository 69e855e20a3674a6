/*
 * Holds one row of the flushing configuration table and creates that table where it is missing.
 * CreateTable visits every target in JsonConfig.Ins.Targets and opens its MySQL connection. It
 * asks information_schema whether a table with the configured name exists in the connection's
 * current database, and runs CreateTableSql only when the count is zero. Each target adds exactly
 * one line to the returned list: exists, created, or the MySqlException message. Other exception
 * types are not caught and end the loop.
 */
using System.Collections.Generic;
using FlushingConfigs.Utils;
using MySql.Data.MySqlClient;

namespace FlushingConfigs
{
    /// <summary>
    /// 配置表的一行: 要刷的表, 模型名, 读取方式.
    /// </summary>
    public class Config_Item
    {
        public int id;
        public string tableName;
        public string moduleName;
        /// <summary>SingleIndexReader, TowKeyCombindTableReader, SimpleKArrayReader 或 SimpleKVTableReader</summary>
        public string reader;
        public string indexField;
        /// <summary>第二个key, SimpleKVTableReader 的值字段</summary>
        public string secondField;
        /// <summary>不输出的字段, 逗号分隔</summary>
        public string exFields;
        public FlushDataType dataType;
        /// <summary>1 服务器, 2 客户端, 3 两者</summary>
        public int dataSite;
        public string description;

        /// <summary>
        /// 配置表的建表语句, {0} 为表名.
        /// </summary>
        public const string CreateTableSql = @"CREATE TABLE IF NOT EXISTS `{0}` (
  `id` INT NOT NULL AUTO_INCREMENT,
  `tableName` VARCHAR(64) NOT NULL,
  `moduleName` VARCHAR(64) NOT NULL,
  `reader` VARCHAR(64) NOT NULL DEFAULT 'SingleIndexReader',
  `indexField` VARCHAR(64) NOT NULL DEFAULT 'id',
  `secondField` VARCHAR(64) NOT NULL DEFAULT '',
  `exFields` VARCHAR(255) NOT NULL DEFAULT '',
  `dataType` VARCHAR(16) NOT NULL DEFAULT 'normal' COMMENT 'normal, hash',
  `dataSite` INT NOT NULL DEFAULT 3 COMMENT '1 服务器, 2 客户端, 3 两者',
  `description` VARCHAR(255) NOT NULL DEFAULT '',
  `lastupdate` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4 COMMENT='配置刷新工具的配置表'";

        /// <summary>
        /// 在 settings.json 每个目标的数据库中创建配置表, 已有的表和数据不动. 返回每个目标做了什么.
        /// </summary>
        public static List<string> CreateTable()
        {
            var done = new List<string>();
            string name = JsonConfig.Ins.table_flushing_cfg;
            foreach (var t in JsonConfig.Ins.Targets)
            {
                try
                {
                    using (var conn = new MySqlConnection(t.Value.mysqlConnStr))
                    {
                        conn.Open();
                        // The name is passed as a parameter because here it is compared as a
                        // value. DATABASE() limits the check to the schema that the target's
                        // connection string selects.
                        var exists = new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @name", conn);
                        exists.Parameters.AddWithValue("@name", name);
                        if (0 != System.Convert.ToInt32(exists.ExecuteScalar()))
                        {
                            done.Add($"{t.Key}: {conn.Database}.{name} 已存在, 未改动");
                            // continue leaves the using block, so the connection is still disposed
                            // before the next target.
                            continue;
                        }
                        // The name is formatted into the SQL text because an identifier can't be a
                        // parameter. IF NOT EXISTS also leaves alone a table created between the
                        // check and this statement.
                        new MySqlCommand(string.Format(CreateTableSql, name), conn).ExecuteNonQuery();
                        done.Add($"{t.Key}: 已创建 {conn.Database}.{name}");
                    }
                }
                catch (MySqlException ex)
                {
                    done.Add($"{t.Key}: 创建失败 {ex.Message}");
                }
            }
            return done;
        }
    }
}

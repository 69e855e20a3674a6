/*
 * Supplies a version entry whose JSON value is the current local time, formatted as a 14-digit
 * timestamp string.
 */
using FlushingConfigs.Utils;
using System;

namespace FlushingConfigs.Models
{
    class CfgVersion : AFlushedInfo
    {
        public CfgVersion():base("", "",  FlushDataType.hash)
        {
            modelName = "ver";
            // Replaces the hash type given to the base constructor, so this entry is flushed as
            // normal.
            flushDataType = FlushDataType.normal;
            description = "当前版本(时间戳)";
        }
        public override string Json()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }
    }
}

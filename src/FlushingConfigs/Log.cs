/*
 * Collects timestamped log lines in memory and appends them to a file only when Flush is called.
 * The static Err, Warn, Debug and Info methods all go through one shared instance. That instance
 * filters by level and guards its buffer with a lock that Flush also takes. SetLogPath should run
 * before Flush.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace FlushingConfigs
{
    public sealed class Log
    {
        public enum Level
        {
            err = 0,
            warn = 1,
            debug = 2,
            info = 0x4,
        }

        private StringBuilder strBlder = new StringBuilder();
        public Level LogLevel = Level.info; // default log level info
        public Log() {}

        private void Append(Level lvl, params object[] msg)
        {
            // Levels compare by number: err 0, warn 1, debug 2, info 4. With the default info
            // every level is kept; setting warn keeps only err and warn.
            if (lvl > LogLevel) return;

            lock (strBlder)
            {
                strBlder.AppendFormat("[{0}] [{1}] ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), lvl);
                msg.ToList().ForEach(o =>
                {
                    // Message parts are joined with no separator between them.
                    strBlder.Append(o);
                });
                strBlder.AppendLine();
            }
        }

        
        private static string logFile = "Log/log.txt";
        private static readonly Log _inst = _inst ?? new Log();
        private static Log Inst
        {
            get { return _inst; }
        }
        /// <summary>
        /// 要先设置日志保存路径
        /// </summary>
        public static void SetLogPath(string path)
        {
            logFile = path;
        }
        public static void Err(params object[] msg) { Inst.Append(Level.err, msg); }
        public static void Warn(params object[] msg) { Inst.Append(Level.warn, msg); }
        public static void Debug(params object[] msg) { Inst.Append(Level.debug, msg); }
        public static void Info(params object[] msg) { Inst.Append(Level.info, msg); }
        
        public static void Flush()
        {
            string dir = Path.GetDirectoryName(logFile);
            // A bare file name has no directory part, so no folder is created.
            if (!string.IsNullOrEmpty(dir))
                CodeGen.VerifyFolder(dir);

            using (StreamWriter fs = new StreamWriter(File.Open(logFile, FileMode.OpenOrCreate)))
            {
                // Seeking to the end makes each flush append to what earlier flushes wrote.
                fs.BaseStream.Seek(0, SeekOrigin.End);
                // Reading and clearing happen under the lock that Append takes, so no line added
                // meanwhile is lost.
                lock (Inst.strBlder)
                {
                    fs.Write(Inst.strBlder.ToString());
                    Inst.strBlder.Clear();
                }
            }
        }
    }
}

/*
 * Generates Lua, PHP and C# source from registered model descriptions and writes each to disk.
 * Callers register AFlushedInfo items through the shared Inst singleton, then chain GenLua, GenPHP
 * and GenCs, each of which returns the same instance. Every generator filters the shared list by
 * DataSite bits: bit value 2 selects models for Lua and C#, and bit value 1 selects them for PHP,
 * so a DataSite of 3 is emitted in all three. Each generator first has a per-model flusher write
 * its own file, then writes one entrance file that lists every selected model, all through
 * WriteCode2File.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FlushingConfigs.Models;
using System.IO;
using System.Data;

namespace FlushingConfigs
{
    public class CodeGen
    {
        private CodeGen() {}

        /// <summary>
        /// Models are kept in registration order, and the entrance files list them in that order;
        /// nothing removes duplicates, so a model added twice is emitted twice.
        /// </summary>
        readonly List<AFlushedInfo> modles = new List<AFlushedInfo>();
        private static CodeGen _inst = _inst ?? new CodeGen();
        public static CodeGen Inst
        {
            get { return _inst; }
        }


        public void AddFlusher(AFlushedInfo model)
        {
            modles.Add(model);
        }

        public void ClearFlusher()
        {
            modles.Clear();
        }

        public CodeGen GenLua(bool gen)
        {
            // When gen is false, neither the per-model files nor the entrance file are written.
            if (!gen) return this;

            modles.Where(f => 2 == (f.DataSite & 2)).ToList()
                .ForEach(m =>
                {
                    m.Flusher<LuaFlusher>().GenCode(gen);
                });
            GenEntrance_lua();

            return this;
        }

        private void GenEntrance_lua()
        {
            StringBuilder sb = new StringBuilder();
            InsertCopyRight(sb, "--", DateTime.Now);

            sb.AppendLine("\n-------- 静态数据模型入口 --------");            
            modles.Where(f => 2 == (f.DataSite & 2))
                .ToList()
                .ForEach(m =>
                {
                    var flusher = new LuaFlusher(m);
                    // Each selected model becomes a comment holding its description, followed by a
                    // require of the flusher's class name.
                    sb.AppendFormat("\n--[[ {0} --]]\nrequire \"{1}\";\r\n", m.description, flusher.GetClassName);
                });
            sb.AppendLine("\n-------- end --------");

            WriteCode2File("import_all_sm", "lua", sb.ToString());
        }

        public CodeGen GenPHP(bool gen)
        {
            if (!gen) return this;

            modles.Where(f => 1 == (f.DataSite & 1))
                .ToList()
                .ForEach(fi =>
                {
                    fi.Flusher<PHPFlusher>().GenCode(gen);
                });
            GenEntrance_php();

            return this;
        }
        private void GenEntrance_php()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?php");

            InsertCopyRight(sb, "//", DateTime.Now);
            sb.AppendLine(res.Res1.phpGameCfg);
            modles.Where(f => 1 == (f.DataSite & 1))
                .ToList()
                .ForEach(fi =>
                {
                    // Each PHP model adds its getter methods to the one shared builder, after the
                    // template text taken from the resources.
                    new PHPFlusher(fi).AddModelGetMethod(sb)
                    .AddHashItemGetMethod(sb);
                });

            sb.AppendLine("}");
            WriteCode2File("GameConfig", "php", sb.ToString());
        }

        public CodeGen GenCs(bool gen)
        {
            if (gen)
            {
                modles.Where(f => 2 == (f.DataSite & 2))
                    .ToList()
                    .ForEach(m =>
                    {
                        var flusher = m.Flusher<CSharpFlusher>();
                        flusher.GenCode(gen);
                    });
            }

            // Unlike GenLua and GenPHP, this writes the entrance file even when gen is false, so
            // GameConfigData.cs is rebuilt from the current list on every call.
            GenEntrance_CS();
            return this;
        }
        private void GenEntrance_CS()
        {
            StringBuilder sb = new StringBuilder();
            InsertCopyRight(sb, "//", DateTime.Now);

            sb.Append(res.Res1.csGameCfg);

            modles.Where(f => 2 == (f.DataSite & 2)).ToList()
                .ForEach(fi =>
                {
                    new CSharpFlusher(fi).AddModelGetMethod(sb).AddHashItemGetMethod(sb);
                });

            sb.AppendLine("}");
            WriteCode2File("GameConfigData", "cs", sb.ToString());
        }

        public static void InsertCopyRight(StringBuilder sb, string commentChar, DateTime lastModified)
        {
            sb.AppendFormat(FlushingConfigs.res.Res1.copyRight, "**********".Replace("*", commentChar), commentChar, lastModified.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static void WriteCode2File(string name, string ext, string text)
        {
            // C#, PHP and Lua honour their configured output folders, otherwise codegen/<ext> under
            // the base directory.
            string dir = AppDomain.CurrentDomain.BaseDirectory + "/codegen/" + ext;
            switch (ext)
            {
                case "cs":
                    dir = string.IsNullOrEmpty(JsonConfig.Ins.Cs_OutDir) ? dir : JsonConfig.Ins.Cs_OutDir;
                    break;
                case "php":
                    dir = string.IsNullOrEmpty(JsonConfig.Ins.PHP_OutDir) ? dir : JsonConfig.Ins.PHP_OutDir;
                    break;
                case "lua":
                    dir = string.IsNullOrEmpty(JsonConfig.Ins.Lua_OutDir) ? dir : JsonConfig.Ins.Lua_OutDir;
                    break;
            }

            VerifyFolder(dir);

            string path = dir + "/" + name + "." + ext;
            // Append is false and the UTF-8 encoding has no byte order mark, so an existing file
            // is replaced and begins directly with the text; WriteLine adds a final line break.
            using (StreamWriter file = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                file.WriteLine(text);
            }
        }

        public static void VerifyFolder(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        public static void ClearFolder(string dir)
        {
            if (Directory.Exists(dir))
            {
                // Deletes the folder recursively, then recreates it, so the caller always ends up
                // with an empty folder that exists.
                Directory.Delete(dir, true);
            }

            VerifyFolder(dir);
        }
    }
}

using System;
using System.Linq;
using System.Text;
using FlushingConfigs.Utils;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 为一个模型生成一种语言的代码: 一个文件, 表中每个输出的字段一个属性;
    /// 入口类中的取模型方法和 hash 模型的按键取项方法.
    /// </summary>
    public abstract class Flusher
    {
        /// <summary>
        /// Holds one file's text. GenCode never clears it, so calling it twice on one instance
        /// writes the text twice.
        /// </summary>
        protected StringBuilder sb = new StringBuilder();
        protected internal AFlushedInfo _modle;

        public Flusher()
        {
        }

        public Flusher(AFlushedInfo modle)
        {
            _modle = modle;
        }

        public abstract string LineCommer { get; }
        /// <summary>
        /// 注释中换行后的行首.
        /// </summary>
        public abstract string NewlineCommer { get; }
        public abstract string FileExt { get; }

        public virtual string GetClassName => JsonConfig.Ins.Prefix + _modle.modelName;

        public string CommReplaceNewline(string text)
        {
            // Line endings are normalised first, and then each continuation line gets
            // NewlineCommer. Example: for PHP, "a\r\nb" becomes "a\n * b".
            return (text ?? "").Replace("\r\n", "\n").Replace("\n", "\n" + NewlineCommer + " ");
        }

        public virtual Flusher ModuleStart()
        {
            return this;
        }

        protected virtual Flusher AddProperty(string type, string name, string desc, string deft)
        {
            return this;
        }

        public virtual Flusher ModuleEnd()
        {
            return this;
        }

        /// <summary>
        /// 在入口类中加入取整个模型的方法.
        /// </summary>
        public virtual Flusher AddModelGetMethod(StringBuilder entry)
        {
            return this;
        }

        /// <summary>
        /// hash 模型在入口类中加入按键取一项的方法.
        /// </summary>
        public virtual Flusher AddHashItemGetMethod(StringBuilder entry)
        {
            return this;
        }

        public void GenCode(bool gen)
        {
            if (!gen) return;
            CodeGen.InsertCopyRight(sb, LineCommer, DateTime.Now);
            ModuleStart();
            // ClientCfg has an empty table name, so it gets a class with no properties.
            if (!string.IsNullOrEmpty(_modle.tabelName))
            {
                foreach (var field in MysqlUtil.I.GetTableFieldsInfo(_modle.tabelName).Where(f => !_modle.exFields.Contains(f.Key)))
                {
                    AddProperty(field.Value[nameof(MysqlUtil.EFieldInfo.Type)].ToString(), field.Key,
                        field.Value[nameof(MysqlUtil.EFieldInfo.Comment)].ToString(), field.Value[nameof(MysqlUtil.EFieldInfo.Default)].ToString());
                }
            }
            ModuleEnd();
            CodeGen.WriteCode2File(GetClassName, FileExt, sb.ToString());
        }
    }
}

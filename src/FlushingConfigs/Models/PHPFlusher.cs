/*
 * Emits PHP for one model: a class with a docblock and a public property per column. It also
 * writes static entry methods that fetch the model through self::get and, for hash models, look up
 * one key.
 */
using System.Text;
using FlushingConfigs.Utils;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// PHP: 每个模型一个类, 每个字段一个带注释的属性; 入口类 GameConfig 的 get 读取服务器保存的模型数据.
    /// </summary>
    class PHPFlusher : Flusher
    {
        public PHPFlusher()
        {
        }

        public PHPFlusher(AFlushedInfo modle) : base(modle)
        {
        }

        public override string LineCommer => "//";

        public override string NewlineCommer => " *";

        public override string FileExt => "php";

        public override Flusher ModuleStart()
        {
            sb.Insert(0, "<?php\n");
            sb.Append($@"
/**
 * {CommReplaceNewline(_modle.description)}
 */
class {GetClassName}
{{");
            return base.ModuleStart();
        }

        protected override Flusher AddProperty(string type, string name, string desc, string deft)
        {
            sb.Append($@"
    /** @var {type} {CommReplaceNewline(desc)} {deft} */
    public ${name};
");
            return base.AddProperty(type, name, desc, deft);
        }

        public override Flusher ModuleEnd()
        {
            sb.AppendLine("}");
            return base.ModuleEnd();
        }

        public override Flusher AddModelGetMethod(StringBuilder entry)
        {
            entry.Append($@"
    /** {CommReplaceNewline(_modle.description)} */
    public static function {_modle.modelName}()
    {{
        return self::get('{_modle.modelName}');
    }}
");
            return this;
        }

        public override Flusher AddHashItemGetMethod(StringBuilder entry)
        {
            // Normal models get no item method. The generated lookup returns null for a missing
            // key instead of indexing an undefined key.
            if (_modle.flushDataType != FlushDataType.hash) return this;
            entry.Append($@"
    /** {CommReplaceNewline(_modle.description)}: 按键取一项 */
    public static function {_modle.modelName}Item($key)
    {{
        $model = self::{_modle.modelName}();
        return isset($model[$key]) ? $model[$key] : null;
    }}
");
            return this;
        }
    }
}

/*
 * Emits C# for one model: a public class with a doc comment and one field per table column. It
 * also writes entry methods that read the model from the client configuration through Get<T>.
 * ItemType inspects the cached model JSON to pick the dictionary value type used by those methods.
 * AddHashItemGetMethod adds a per-key accessor only for hash models whose JSON is an object.
 */
using System;
using System.Linq;
using System.Text;
using FlushingConfigs.Utils;
using Newtonsoft.Json.Linq;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// C#: 每个模型一个行类, 每个字段一个字段; 入口类 GameConfigData 的 Get 从客户端配置中取模型.
    /// </summary>
    class CSharpFlusher : Flusher
    {
        public CSharpFlusher()
        {
        }

        public CSharpFlusher(AFlushedInfo modle) : base(modle)
        {
        }

        public override string LineCommer => "//";

        public override string NewlineCommer => "///";

        public override string FileExt => "cs";

        public override Flusher ModuleStart()
        {
            sb.Append($@"
/// <summary>
/// {CommReplaceNewline(_modle.description)}
/// </summary>
public class {GetClassName}
{{");
            return base.ModuleStart();
        }

        protected override Flusher AddProperty(string type, string name, string desc, string deft)
        {
            // 值类型可为 null, 读取器对 Int32, Single 以外的空值输出 null.
            bool valueType = Type.GetType("System." + type)?.IsValueType ?? false;
            // Type.GetType resolves only System type names such as Int32. An unresolved name
            // counts as a reference type, so it gets no "?".
            sb.Append($@"
    /// <summary>{type} {CommReplaceNewline(desc)} {deft}</summary>
    public System.{type}{(valueType ? "?" : "")} {name};
");
            return base.AddProperty(type, name, desc, deft);
        }

        public override Flusher ModuleEnd()
        {
            sb.AppendLine("}");
            return base.ModuleEnd();
        }

        /// <summary>
        /// 模型中一项的类型, 由读出的Json决定: 数组为行的列表, 对象为行, 其他(键值表)为 JToken;
        /// 模型本身不是对象时为 null.
        /// </summary>
        string ItemType
        {
            get
            {
                var model = JToken.Parse(_modle.JsonText) as JObject;
                if (model == null) return null;
                // Only the first value is inspected. {"1":[…]} gives List<Class>, {"1":{…}} gives
                // the class, {"k":"v"} gives JToken, and an empty object gives the class.
                var first = model.PropertyValues().FirstOrDefault();
                if (first is JArray) return $"List<{GetClassName}>";
                return first == null || first is JObject ? GetClassName : "JToken";
            }
        }

        public override Flusher AddModelGetMethod(StringBuilder entry)
        {
            // A model whose JSON is not an object, such as a bare array, is returned as a raw
            // JToken.
            string type = ItemType == null ? "JToken" : $"Dictionary<string, {ItemType}>";
            entry.Append($@"
    /// <summary>{CommReplaceNewline(_modle.description)}</summary>
    public static {type} {_modle.modelName}()
    {{
        return Get<{type}>(""{_modle.modelName}"");
    }}
");
            return this;
        }

        public override Flusher AddHashItemGetMethod(StringBuilder entry)
        {
            string item = ItemType;
            // Normal models and non-object JSON get no accessor; the tests expect none for drop.
            if (_modle.flushDataType != FlushDataType.hash || item == null) return this;
            entry.Append($@"
    /// <summary>{CommReplaceNewline(_modle.description)}: 按键取一项</summary>
    public static {item} {_modle.modelName}Item(string key)
    {{
        return {_modle.modelName}()[key];
    }}
");
            return this;
        }
    }
}

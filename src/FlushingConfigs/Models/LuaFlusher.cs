/*
 * Writes a Lua module. The module start declares an empty table named after the class, and each
 * property adds a commented doc block and then assigns the field to nil on that table.
 */
using System.Linq;

namespace FlushingConfigs.Models
{
    class LuaFlusher : Flusher
    {
        public LuaFlusher()
        {

        }

        public LuaFlusher(AFlushedInfo modle) : base(modle)
        {

        }

        public override string LineCommer => "--";

        /// <summary>
        /// Lua uses "--" for a line comment, so newline comments reuse the same marker.
        /// </summary>
        public override string NewlineCommer => LineCommer;

        public override string FileExt => "lua";

        public override Flusher ModuleStart()
        {
            sb.Append($@"
-- Static Model {_modle.modelName}
  {GetClassName} = {{}};
");
            return base.ModuleStart();
        }
        /// <summary>
        /// The description goes through CommReplaceNewline so that a multi-line description stays
        /// inside the comment block.
        /// </summary>
        protected override Flusher AddProperty(string type, string name, string desc, string deft)
        {
            sb.Append(
            $@"
--[
-- @var {type} {CommReplaceNewline(desc)} {deft}
--]
  {GetClassName}.{name} = nil
");
            return base.AddProperty(type, name, desc, deft);
        }
    }
}

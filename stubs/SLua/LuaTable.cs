// Stands in for SLua's LuaTable: a handle on a MoonSharp table.
using MoonSharp.Interpreter;

namespace SLua
{
    public class LuaTable
    {
        internal readonly Table table;

        public LuaTable(LuaState state)
        {
            table = new Table(state.script);
        }

        internal LuaTable(Table table)
        {
            this.table = table;
        }

        /// <summary>
        /// This indexer is set-only here; SLua's LuaTable can also read by index.
        /// </summary>
        public object this[int i]
        {
            set { table.Set(i, LuaState.ToLua(table.OwnerScript, value)); }
        }

        public object this[string key]
        {
            get { return LuaState.ToClr(table.Get(key)); }
            set { table.Set(key, LuaState.ToLua(table.OwnerScript, value)); }
        }
    }
}

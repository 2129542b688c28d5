// Stands in for SLua's LuaFunction: a handle on a MoonSharp closure.
using System;
using MoonSharp.Interpreter;

namespace SLua
{
    public class LuaFunction
    {
        internal readonly Closure function;

        internal LuaFunction(Closure function)
        {
            this.function = function;
        }

        /// <summary>Calls the function and gives its first result (converted as LuaState's indexer does).</summary>
        public object call(params object[] args)
        {
            args = args ?? new object[0];
            DynValue[] values = new DynValue[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = LuaState.ToLua(function.OwnerScript, args[i]);
            }
            return LuaState.ToClr(function.Call(values));
        }
    }
}

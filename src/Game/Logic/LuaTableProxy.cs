using SLua;

namespace Game.Logic
{
	/// <summary>
	/// A Lua global table by name. CallMethod calls its function with the table as self; a missing
	/// table or function is logged, not thrown, since GameStart calls Update every frame.
	/// </summary>
	public class LuaTableProxy
	{
		private string name;

		public LuaTableProxy(string name)
		{
			this.name = name;
		}

		public object CallMethod(string method, params object[] args)
		{
			LuaState luaState = LuaSvrManager.GetInstance().LuaState;
			LuaTable table = luaState == null ? null : luaState[this.name] as LuaTable;
			LuaFunction func = table == null ? null : table[method] as LuaFunction;
			if (func == null)
			{
				Log.Error("Lua方法不存在:" + this.name + "." + method);
				return null;
			}
			object[] callArgs = new object[args.Length + 1];
			callArgs[0] = table;
			args.CopyTo(callArgs, 1);
			return func.call(callArgs);
		}
	}
}

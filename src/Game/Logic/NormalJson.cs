/*
 * Turns a JSON string into a LuaTable bound to the game's shared LuaState. The constructor parses
 * only non-blank text whose root is an object or an array; any other input leaves table null.
 * Parse walks the data recursively, so nested arrays and objects become nested tables, while
 * strings and numbers both become Lua strings and booleans stay booleans.
 */
using SLua;
using System;
using System.Collections.Generic;
using LitJson;

namespace Game.Logic
{
    /// <summary>
    /// 只是为了lua能解析。
    /// </summary>
	[CustomLuaClass]
	public class NormalJson {
        string srcString;
        /// <summary>
        /// Null when the source is null, blank or a scalar such as "5".
        /// </summary>
        public LuaTable table;

        public NormalJson(string srcString)
        {
            this.srcString = srcString;
            if (srcString != null && srcString.Trim().Length > 0)
            {
                LitJson.JsonData data = LitJson.JsonMapper.ToObject(this.srcString);
                if (data != null)
                {
                    if (data.IsObject || data.IsArray)
                    {
                        table=Parse(data);
                    }
                }
            }
        }

        private LuaTable Parse(JsonData data)
        {
            // Every call, the recursive ones included, builds a separate table, so each nested
            // array or object gets its own table.
            LuaTable table = new LuaTable(GameContext.GetInstance().LuaState);

            // Lua arrays are 1-based: ["a",5] becomes {[1]="a",[2]="5"}. Numbers are stored as
            // strings, booleans as booleans, and a null leaves a nil.
            if (data.IsArray)
            {
                for (int i = 0, count = data.Count; i < count; i++)
                {
                    JsonData item = data[i];
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.IsString)
                    {
                        table[i + 1] = item.ToString();
                    }
                    else if (item.IsInt || item.IsLong || item.IsDouble)
                    {
                        // A JSON 1.5 is stored as the string "1.5", not as a Lua number.
                        table[i + 1] = item.ToString();
                    }
                    else if (item.IsBoolean)
                    {
                        table[i + 1] = (bool)item;
                    }
                    else if (item.IsArray)
                    {
                        table[i + 1] = Parse(item);
                    }
                    else if (item.IsObject)
                    {
                        table[i + 1] = Parse(item);
                    }else
                    {
                        Log.Error("出错了：" + srcString);
                    }
                }
            }
            else if (data.IsObject)
            {
                // The object's member names are read through its IDictionary view; each is used as
                // a string key of the table.
                System.Collections.IDictionary dict = data as System.Collections.IDictionary;
                foreach (string key in dict.Keys)
                {
                    JsonData item = data[key];
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.IsString)
                    {
                        // Same rules as the array branch but keyed by name: {"hp":10,"ok":true}
                        // gives {hp="10", ok=true}.
                        table[key] = item.ToString();
                    }
                    else if (item.IsInt || item.IsLong || item.IsDouble)
                    {
                        table[key] = item.ToString();
                    }
                    else if (item.IsBoolean)
                    {
                        table[key] = (bool)item;
                    }
                    else if (item.IsArray)
                    {
                        table[key] = Parse(item);
                    }
                    else if (item.IsObject)
                    {
                        table[key]=Parse(item);
                    }
                }
            }else
            {
                Log.Error("json数量解析异常:"+data.ToString());
                // Keeps the raw text at key 0 instead of returning an empty table.
                table[0] = data.ToString();
            }
            return table;
        }
    }
}

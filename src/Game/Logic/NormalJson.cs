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
        public LuaTable table;

        /// <summary>
        /// table stays null for null or blank text or a top-level JSON scalar. Malformed JSON
        /// throws from ToObject.
        /// </summary>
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
            LuaTable table = new LuaTable(GameContext.GetInstance().LuaState);

            // Lua arrays are 1-based: ["a",5] becomes {[1]="a",[2]="5"}. Numbers are stored as
            // strings, booleans as booleans, and a null leaves a nil.
            if (data.IsArray)
            {
                for (int i = 0, count = data.Count; i < count; i++)
                {
                    JsonData song = data[i];
                    if (song == null)
                    {
                        continue;
                    }
                    if (song.IsString)
                    {
                        table[i + 1] = song.ToString();
                    }
                    else if (song.IsInt || song.IsLong || song.IsDouble)
                    {
                        table[i + 1] = song.ToString();
                    }
                    else if (song.IsBoolean)
                    {
                        table[i + 1] = (bool)song;
                    }
                    else if (song.IsArray)
                    {
                        table[i + 1] = Parse(song);
                    }
                    else if (song.IsObject)
                    {
                        table[i + 1] = Parse(song);
                    }else
                    {
                        // Other value types are logged here and leave a gap at index i + 1.
                        Log.Error("出错了：" + srcString);
                    }
                }
            }
            else if (data.IsObject)
            {
                System.Collections.IDictionary dict = data as System.Collections.IDictionary;
                foreach (string key in dict.Keys)
                {
                    JsonData song = data[key];
                    if (song == null)
                    {
                        continue;
                    }
                    if (song.IsString)
                    {
                        table[key] = song.ToString();
                    }
                    else if (song.IsInt || song.IsLong || song.IsDouble)
                    {
                        table[key] = song.ToString();
                    }
                    else if (song.IsBoolean)
                    {
                        table[key] = (bool)song;
                    }
                    else if (song.IsArray)
                    {
                        table[key] = Parse(song);
                    }
                    else if (song.IsObject)
                    {
                        table[key]=Parse(song);
                    }
                }
            }else
            {
                Log.Error("json数量解析异常:"+data.ToString());
                table[0] = data.ToString();
            }
            return table;
        }
    }
}

// Stands in for SLua's binding attributes (CustomLuaClass, DoNotToLua).
using System;

namespace SLua
{
    /// <summary>Marks a class that a new LuaState exposes to Lua under its namespace path.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CustomLuaClassAttribute : Attribute
    {
    }

    /// <summary>Leaves a member of a [CustomLuaClass] type out of the Lua binding.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Constructor)]
    public class DoNotToLuaAttribute : Attribute
    {
    }
}

// Stands in for SLua's LuaState (the Unity-to-Lua binding), here a plain MoonSharp script.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Loaders;

namespace SLua
{
    public class LuaState
    {
        internal readonly Script script;

        /// <summary>Gives the source text of a module for Lua's require; null means not found.</summary>
        public Func<string, string> loaderDelegate;

        static List<Type> boundTypes;
        static readonly Dictionary<Type, Func<Closure, Delegate>> delegateMakers = new Dictionary<Type, Func<Closure, Delegate>>();

        public LuaState()
        {
            Bind();
            script = new Script();
            // Lua's print goes to standard output in this stub, unlike SLua, which sends it to
            // Unity's console.
            script.Options.DebugPrint = s => Console.Out.WriteLine(s);
            script.Options.ScriptLoader = new Loader(this);
            foreach (Type type in boundTypes)
            {
                Table parent = script.Globals;
                foreach (string part in (type.Namespace ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
                {
                    DynValue child = parent.Get(part);
                    if (child.Type != DataType.Table)
                    {
                        child = DynValue.NewTable(script);
                        parent.Set(part, child);
                    }
                    parent = child.Table;
                }
                parent.Set(type.Name, StaticTable(script, type));
            }
        }

        /// <summary>Global variables, converted as doString's result is.</summary>
        public object this[string name]
        {
            get { return ToClr(script.Globals.Get(name)); }
            set { script.Globals.Set(name, ToLua(script, value)); }
        }

        /// <summary>Runs code; gives its first result (string, double, bool, LuaTable, LuaFunction or the CLR object).</summary>
        public object doString(string code)
        {
            return ToClr(script.DoString(code));
        }

        internal static object ToClr(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Nil:
                case DataType.Void:
                    return null;
                case DataType.Table:
                    return new LuaTable(v.Table);
                case DataType.Function:
                    return new LuaFunction(v.Function);
                case DataType.UserData:
                    return v.UserData.Object;
                case DataType.Tuple:
                    return v.Tuple.Length == 0 ? null : ToClr(v.Tuple[0]);
                default:
                    return v.ToObject();
            }
        }

        internal static DynValue ToLua(Script script, object value)
        {
            return DynValue.FromObject(script, value);
        }

        // The static side of a [CustomLuaClass] type; calling it runs the constructor (MoonSharp's __new).
        static DynValue StaticTable(Script script, Type type)
        {
            DynValue statics = UserData.CreateStatic(type);
            DynValue ctor = statics.UserData.Descriptor.Index(script, null, DynValue.NewString("__new"), true);
            Table meta = new Table(script);
            meta.Set("__index", statics);
            meta.Set("__newindex", statics);
            if (ctor != null)
            {
                meta.Set("__call", DynValue.NewCallback((ctx, args) => ctx.GetScript().Call(ctor, args.GetArray(1))));
            }
            Table table = new Table(script);
            table.MetaTable = meta;
            return DynValue.NewTable(table);
        }

        // Once per process: MoonSharp's type registry and converters are global.
        static void Bind()
        {
            if (boundTypes != null)
            {
                return;
            }
            // MoonSharp takes the engine's types for a Unity player and fails to set up Unity's
            // script loader, which it reports on the console; a loader is given per state below.
            System.IO.TextWriter console = Console.Out;
            Console.SetOut(System.IO.TextWriter.Null);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle);
            Console.SetOut(console);
            UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
            CustomConvertersCollection conv = Script.GlobalOptions.CustomConverters;
            conv.SetClrToScriptCustomConversion<LuaTable>((s, t) => DynValue.NewTable(t.table));
            conv.SetClrToScriptCustomConversion<LuaFunction>((s, f) => DynValue.NewClosure(f.function));
            conv.SetScriptToClrCustomConversion(DataType.Table, typeof(LuaTable), v => new LuaTable(v.Table));
            conv.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v.Function));
            // This stub finds [CustomLuaClass] types by scanning the loaded assemblies at run
            // time, while SLua exposes them through wrapper code generated in the editor.
            boundTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.IsDefined(typeof(CustomLuaClassAttribute), false)).ToList();
            const BindingFlags all = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            foreach (Type type in boundTypes)
            {
                StandardUserDataDescriptor descriptor = (StandardUserDataDescriptor)UserData.RegisterType(type);
                foreach (MemberInfo m in type.GetMembers(all).Where(m => m.IsDefined(typeof(DoNotToLuaAttribute), true)))
                {
                    descriptor.RemoveMember(m.Name);
                }
                IEnumerable<Type> used = type.GetMethods(all).Cast<MethodBase>().Concat(type.GetConstructors())
                    .SelectMany(m => m.GetParameters()).Select(p => p.ParameterType)
                    .Concat(type.GetProperties(all).Select(p => p.PropertyType))
                    .Concat(type.GetFields(all).Select(f => f.FieldType));
                foreach (Type d in used.Where(t => typeof(Delegate).IsAssignableFrom(t) && t.GetMethod("Invoke") != null).Distinct())
                {
                    conv.SetScriptToClrCustomConversion(DataType.Function, d, v => MakeDelegate(d, v.Function));
                }
            }
        }

        // Builds, once per delegate type, closure => (a, b, ...) => CallClosure(closure, returnType, new object[] { a, b, ... }).
        static Delegate MakeDelegate(Type type, Closure function)
        {
            Func<Closure, Delegate> maker;
            if (!delegateMakers.TryGetValue(type, out maker))
            {
                MethodInfo invoke = type.GetMethod("Invoke");
                ParameterExpression closure = Expression.Parameter(typeof(Closure));
                ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                Expression body = Expression.Call(typeof(LuaState).GetMethod("CallClosure", BindingFlags.NonPublic | BindingFlags.Static),
                    closure, Expression.Constant(invoke.ReturnType),
                    Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                if (invoke.ReturnType != typeof(void))
                {
                    body = Expression.Convert(body, invoke.ReturnType);
                }
                maker = Expression.Lambda<Func<Closure, Delegate>>(Expression.Lambda(type, body, ps), closure).Compile();
                delegateMakers[type] = maker;
            }
            return maker(function);
        }

        static object CallClosure(Closure function, Type returnType, object[] args)
        {
            DynValue result = function.Call(args.Select(a => ToLua(function.OwnerScript, a)).ToArray());
            return returnType == typeof(void) ? null : result.ToObject(returnType);
        }

        // Lua's require asks loaderDelegate for the module's text; MoonSharp's require caches the result in package.loaded.
        class Loader : IScriptLoader
        {
            readonly LuaState state;

            public Loader(LuaState state)
            {
                this.state = state;
            }

            public object LoadFile(string file, Table globalContext)
            {
                // Here the delegate gives source text, while SLua's loaderDelegate gives the
                // module's bytes.
                string text = state.loaderDelegate == null ? null : state.loaderDelegate(file);
                if (text == null)
                {
                    throw new ScriptRuntimeException("module '" + file + "' not found");
                }
                return text;
            }

            public string ResolveFileName(string filename, Table globalContext)
            {
                return filename;
            }

            public string ResolveModuleName(string modname, Table globalContext)
            {
                return modname;
            }
        }
    }
}

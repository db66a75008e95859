// Stand-in for the tolua runtime (LuaInterface), outside code that no registry serves. There is no
// Lua VM: a LuaState keeps each registered function under its class's full dotted name, and Call
// runs one by that name with its arguments on a managed stack.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaState
    {
        internal readonly List<object> stack = new List<object>();
        internal string error;
        private readonly Dictionary<string, LuaCSFunction> _functions = new Dictionary<string, LuaCSFunction>();
        private readonly IntPtr _handle;
        private string _className;

        public LuaState()
        {
            _handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        internal static LuaState Get(IntPtr L)
        {
            return (LuaState)GCHandle.FromIntPtr(L).Target;
        }

        public void BeginClass(Type t, Type baseType, string name = null)
        {
            _className = name ?? t.FullName.Replace('+', '.');
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            _functions[_className + "." + name] = func;
        }

        public void EndClass()
        {
            _className = null;
        }

        /// <summary>
        /// Calls a registered function with these arguments and returns what it pushed;
        /// an error it raised comes back as a LuaException.
        /// </summary>
        public object[] Call(string name, params object[] args)
        {
            stack.Clear();
            stack.AddRange(args);
            error = null;
            int count = _functions[name](_handle);
            if (error != null)
            {
                throw new LuaException(error);
            }
            return stack.GetRange(stack.Count - count, count).ToArray();
        }
    }

    public static class LuaDLL
    {
        public static int lua_gettop(IntPtr L)
        {
            return LuaState.Get(L).stack.Count;
        }

        public static int luaL_throw(IntPtr L, string message)
        {
            LuaState.Get(L).error = message;
            return 0;
        }

        public static int toluaL_exception(IntPtr L, Exception e)
        {
            return luaL_throw(L, e.Message);
        }
    }

    public static class ToLua
    {
        public static void PushObject(IntPtr L, object obj)
        {
            LuaState.Get(L).stack.Add(obj);
        }

        public static int op_ToString(IntPtr L)
        {
            LuaState state = LuaState.Get(L);
            state.stack.Add(state.stack[0] == null ? "nil" : state.stack[0].ToString());
            return 1;
        }
    }
}

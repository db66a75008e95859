/*
 * Exposes ScrollRect.ScrollRectEvent to Lua as a class based on UnityEvent<Vector2>, with a New
 * constructor and string conversion; Register sets up the class the constructor callback serves.
 */
using System;
using LuaInterface;

public class UnityEngine_UI_ScrollRect_ScrollRectEventWrap {
	public static void Register(LuaState L) {
		L.BeginClass(typeof(UnityEngine.UI.ScrollRect.ScrollRectEvent), typeof(UnityEngine.Events.UnityEvent<UnityEngine.Vector2>), null);
		L.RegFunction("New", _CreateUnityEngine_UI_ScrollRect_ScrollRectEvent);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateUnityEngine_UI_ScrollRect_ScrollRectEvent(System.IntPtr L) {
		try {
			int count = LuaDLL.lua_gettop(L);

			// Only the argument-free form builds an event; a call such as New(1) raises a Lua
			// error.
			if (count == 0) {
				UnityEngine.UI.ScrollRect.ScrollRectEvent obj = new UnityEngine.UI.ScrollRect.ScrollRectEvent();
				ToLua.PushObject(L, obj);
				return 1;
			}
			else {
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: UnityEngine.UI.ScrollRect.ScrollRectEvent.New");
			}
		}
		catch(Exception e) {
			// Turns managed exceptions into Lua errors rather than letting them escape the native
			// callback.
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}

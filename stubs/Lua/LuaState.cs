// Stand-in for the NLua Lua state: each ILuaState call is handed on to a real Lua 5.4 state of KeraLua.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace NLua
{
	public class LuaState : ILuaState
	{
		const string kObjectMetaTable = "NLua.object";

		// Lua keeps only native pointers to the functions it is given, so every delegate handed to
		// it is kept here for the life of the process. Equal delegates share one entry.
		static readonly Dictionary<CSharpFunctionDelegate, KeraLua.LuaFunction> functions_ = new Dictionary<CSharpFunctionDelegate, KeraLua.LuaFunction>();
		static readonly KeraLua.LuaFunction object_gc_ = CollectObject;

		readonly KeraLua.Lua lua_;
		// Set on the state handed to a C# function called from Lua; L_Error then leaves its
		// message for the caller in Lua to raise once the function returns.
		readonly bool in_call_;
		bool error_pending_;

		/// <summary>
		/// A new Lua state with the standard libraries open; strings pass as UTF-8.
		/// </summary>
		public LuaState()
		{
			lua_ = new KeraLua.Lua(true);
			lua_.Encoding = Encoding.UTF8;
		}

		LuaState(KeraLua.Lua lua, bool in_call)
		{
			lua_ = lua;
			in_call_ = in_call;
		}

		#region stack

		public int GetTop()
		{
			return lua_.GetTop();
		}

		public void SetTop(int index)
		{
			lua_.SetTop(index);
		}

		public void Pop(int n)
		{
			lua_.Pop(n);
		}

		public void PushValue(int index)
		{
			lua_.PushCopy(index);
		}

		#endregion

		#region read

		public bool IsTable(int index)
		{
			return lua_.IsTable(index);
		}

		public bool IsFunction(int index)
		{
			return lua_.IsFunction(index);
		}

		public bool ToBoolean(int index)
		{
			return lua_.ToBoolean(index);
		}

		/// <summary>
		/// A float is cut toward zero; a value that is no number reads as 0.
		/// </summary>
		public int ToInteger(int index)
		{
			if (lua_.IsInteger(index))
			{
				return (int)lua_.ToInteger(index);
			}
			return (int)lua_.ToNumber(index);
		}

		public double ToNumber(int index)
		{
			return lua_.ToNumber(index);
		}

		/// <summary>
		/// The string or number at index as a string, null for any other value.
		/// </summary>
		public string ToString(int index)
		{
			return lua_.ToString(index, false);
		}

		/// <summary>
		/// An object pushed with PushObject, or a boolean, number or string; null for any other value.
		/// </summary>
		public object ToObject(int index)
		{
			switch (lua_.Type(index))
			{
			case KeraLua.LuaType.Boolean:
				return lua_.ToBoolean(index);
			case KeraLua.LuaType.Number:
				return lua_.ToNumber(index);
			case KeraLua.LuaType.String:
				return lua_.ToString(index, false);
			case KeraLua.LuaType.UserData:
				IntPtr block = lua_.TestUserData(index, kObjectMetaTable);
				if (block == IntPtr.Zero)
				{
					return null;
				}
				return GCHandle.FromIntPtr(Marshal.ReadIntPtr(block)).Target;
			default:
				return null;
			}
		}

		#endregion

		#region push

		public void PushNil()
		{
			lua_.PushNil();
		}

		public void PushBoolean(bool b)
		{
			lua_.PushBoolean(b);
		}

		public void PushInteger(long n)
		{
			lua_.PushInteger(n);
		}

		public void PushNumber(double n)
		{
			lua_.PushNumber(n);
		}

		public void PushString(string s)
		{
			lua_.PushString(s);
		}

		/// <summary>
		/// Pushes a C# object as a userdata that ToObject reads back; null is pushed as nil.
		/// </summary>
		public void PushObject(object o)
		{
			if (o == null)
			{
				lua_.PushNil();
				return;
			}
			IntPtr block = lua_.NewUserData(IntPtr.Size);
			Marshal.WriteIntPtr(block, GCHandle.ToIntPtr(GCHandle.Alloc(o)));
			if (lua_.NewMetaTable(kObjectMetaTable))
			{
				lua_.PushCFunction(object_gc_);
				lua_.SetField(-2, "__gc");
			}
			lua_.SetMetaTable(-2);
		}

		// The __gc also runs while a finalizer closes the state, when KeraLua's wrapper is gone.
		[DllImport("lua54", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr lua_touserdata(IntPtr state, int index);

		static int CollectObject(IntPtr state)
		{
			IntPtr block = lua_touserdata(state, 1);
			IntPtr handle = Marshal.ReadIntPtr(block);
			if (handle != IntPtr.Zero)
			{
				GCHandle.FromIntPtr(handle).Free();
				Marshal.WriteIntPtr(block, IntPtr.Zero);
			}
			return 0;
		}

		#endregion

		#region tables

		public void NewTable()
		{
			lua_.NewTable();
		}

		public void GetField(int index, string key)
		{
			lua_.GetField(index, key);
		}

		public void SetField(int index, string key)
		{
			lua_.SetField(index, key);
		}

		/// <summary>
		/// Sets t[n] to the value on top of the stack (popped), t at index, without metamethods.
		/// </summary>
		public void RawSetI(int index, int n)
		{
			lua_.RawSetInteger(index, n);
		}

		public void SetMetaTable(int index)
		{
			lua_.SetMetaTable(index);
		}

		public void GetGlobal(string name)
		{
			lua_.GetGlobal(name);
		}

		public void SetGlobal(string name)
		{
			lua_.SetGlobal(name);
		}

		#endregion

		#region libraries

		/// <summary>
		/// Runs openFunction as the loader of moduleName unless the module is loaded already, stores
		/// its result in package.loaded and leaves it on the stack (as luaL_requiref does); with
		/// global it is also set as a global of that name. An error in the loader is thrown as an
		/// InvalidOperationException.
		/// </summary>
		public void L_RequireF(string moduleName, CSharpFunctionDelegate openFunction, bool global)
		{
			lua_.GetSubTable((int)KeraLua.LuaRegistry.Index, "_LOADED");
			lua_.GetField(-1, moduleName);
			if (!lua_.ToBoolean(-1))
			{
				lua_.Pop(1);
				PushFunction(openFunction);
				lua_.PushString(moduleName);
				if (lua_.PCall(1, 1, 0) != KeraLua.LuaStatus.OK)
				{
					string message = lua_.ToString(-1, false);
					lua_.Pop(2);
					throw new InvalidOperationException(message);
				}
				lua_.PushCopy(-1);
				lua_.SetField(-3, moduleName);
			}
			lua_.Remove(-2);
			if (global)
			{
				lua_.PushCopy(-1);
				lua_.SetGlobal(moduleName);
			}
		}

		/// <summary>
		/// Pushes a new table holding each pair's function under its name.
		/// </summary>
		public void L_NewLib(NameFuncPair[] define)
		{
			lua_.CreateTable(0, define.Length);
			foreach (NameFuncPair pair in define)
			{
				PushFunction(pair.Func);
				lua_.SetField(-2, pair.Name);
			}
		}

		/// <summary>
		/// Raises a Lua error with the message, prefixed by the calling script's position. Called
		/// from a C# function, it takes effect when that function returns its result; called
		/// outside Lua, it throws an InvalidOperationException.
		/// </summary>
		public int L_Error(string message)
		{
			if (!in_call_)
			{
				throw new InvalidOperationException(message);
			}
			lua_.PushString(message);
			error_pending_ = true;
			return 0;
		}

		/// <summary>
		/// Loads a chunk of script text as a function on the stack; true when it compiled. On
		/// failure the error message is pushed instead.
		/// </summary>
		public bool L_LoadBuffer(string chunk, string name)
		{
			return lua_.LoadString(chunk, name) == KeraLua.LuaStatus.OK;
		}

		/// <summary>
		/// Calls the function below the numArgs arguments in protected mode; true when it ran
		/// without error. On failure the error message is pushed instead of the results.
		/// </summary>
		public bool PCall(int numArgs, int numResults)
		{
			return lua_.PCall(numArgs, numResults, 0) == KeraLua.LuaStatus.OK;
		}

		/// <summary>
		/// Loads and runs a script file; true when it ran without error. On failure the error
		/// message is left on the stack.
		/// </summary>
		public bool DoFile(string fileName)
		{
			return !lua_.DoFile(fileName);
		}

		#endregion

		#region calls from Lua

		// A C# function reaches Lua as this closure around its native entry. The entry returns
		// false and a message for an error, and the closure raises it from Lua, so no error ever
		// jumps over managed frames (which the runtime does not survive).
		const string kWrapperChunk =
			"local raw = ...\n" +
			"local error = error\n" +
			"local function check(ok, ...)\n" +
			"	if ok then return ... end\n" +
			"	error((...), 2)\n" +
			"end\n" +
			"return function(...) return check(raw(...)) end\n";
		const string kWrapperKey = "NLua.wrapper";

		void PushFunction(CSharpFunctionDelegate function)
		{
			if (lua_.GetField((int)KeraLua.LuaRegistry.Index, kWrapperKey) != KeraLua.LuaType.Function)
			{
				lua_.Pop(1);
				lua_.LoadString(kWrapperChunk, "=NLua");
				lua_.PushCopy(-1);
				lua_.SetField((int)KeraLua.LuaRegistry.Index, kWrapperKey);
			}
			lua_.PushCFunction(ToLuaFunction(function));
			lua_.Call(1, 1);
		}

		static KeraLua.LuaFunction ToLuaFunction(CSharpFunctionDelegate function)
		{
			lock (functions_)
			{
				KeraLua.LuaFunction lua_function;
				if (!functions_.TryGetValue(function, out lua_function))
				{
					lua_function = (IntPtr state) => Invoke(function, state);
					functions_.Add(function, lua_function);
				}
				return lua_function;
			}
		}

		/// <summary>
		/// Runs a C# function for Lua on the state (or coroutine) that called it, and returns true
		/// below its results, or false and the message of an L_Error or an exception.
		/// </summary>
		static int Invoke(CSharpFunctionDelegate function, IntPtr state)
		{
			LuaState lua = new LuaState(KeraLua.Lua.FromIntPtr(state), true);
			int result;
			string exception_message = null;
			try
			{
				result = function(lua);
			}
			catch (Exception e)
			{
				exception_message = e.ToString();
				result = 0;
			}
			if (exception_message != null)
			{
				lua.lua_.PushBoolean(false);
				lua.lua_.PushString(exception_message);
				return 2;
			}
			if (lua.error_pending_)
			{
				lua.lua_.PushBoolean(false);
				lua.lua_.Insert(-2);
				return 2;
			}
			lua.lua_.PushBoolean(true);
			lua.lua_.Insert(-(result + 1));
			return result + 1;
		}

		#endregion
	}
}

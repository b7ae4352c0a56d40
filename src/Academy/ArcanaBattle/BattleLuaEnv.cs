/*
 * Runs battle rule scripts and calls their global Lua functions by name, converting C# arguments
 * into Lua values and the returned values back into objects. GetFunction returns a small handle
 * that stores the name and forwards each Call to the environment. Every entry point records the
 * stack top first and restores it before returning, so the Lua stack does not grow across calls,
 * even when a call fails.
 */
using System;
using System.Collections;
using NLua;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 戦闘ルールのスクリプト環境
	/// The battle rule script's global functions, called by name: env.GetFunction("Name").Call(args)
	/// returns the function's results. Lists are passed as Lua arrays (from index 1).
	/// </summary>
	public class BattleLuaEnv
	{
		private readonly ILuaState lua_ = new LuaState();

		/// <summary>
		/// スクリプトファイルを実行 (成功でtrue)
		/// </summary>
		public bool DoFile(string file_name)
		{
			int top = lua_.GetTop();
			bool ok = lua_.DoFile(file_name);
			if (!ok)
			{
				UnityEngine.Debug.LogError("BattleLuaEnv: " + lua_.ToString(-1));
			}
			// Restoring the saved top drops whatever the chunk left on the stack, including the
			// error message that was just logged.
			lua_.SetTop(top);
			return ok;
		}

		public BattleLuaFunction GetFunction(string name)
		{
			return new BattleLuaFunction(this, name);
		}

		/// <summary>
		/// グローバル関数を呼ぶ. 失敗したときは例外
		/// </summary>
		internal object[] Call(string name, object[] args)
		{
			int top = lua_.GetTop();
			lua_.GetGlobal(name);
			if (!lua_.IsFunction(-1))
			{
				lua_.SetTop(top);
				throw new InvalidOperationException("BattleLuaEnv: no function " + name);
			}
			foreach (object arg in args)
			{
				Push(arg);
			}
			// -1 follows Lua's convention of keeping every returned value, so the result count is
			// how far the stack grew above top. For example, GetDamageSwing returning six numbers
			// gives a count of 6.
			if (!lua_.PCall(args.Length, -1))
			{
				string message = lua_.ToString(-1);
				lua_.SetTop(top);
				throw new InvalidOperationException("BattleLuaEnv: " + name + ": " + message);
			}
			int count = lua_.GetTop() - top;
			object[] results = new object[count];
			for (int i = 0; i < count; i++)
			{
				// The results sit at top+1 through top+count, so element 0 of the array is the
				// function's first result.
				results[i] = lua_.ToObject(top + 1 + i);
			}
			lua_.SetTop(top);
			return results;
		}

		private void Push(object value)
		{
			if (value == null)
			{
				lua_.PushNil();
			}
			else if (value is bool)
			{
				lua_.PushBoolean((bool)value);
			}
			else if (value is int || value is long || value is short || value is byte)
			{
				// Every integral type is widened to long before it is pushed. Any type not matched
				// by these branches, such as an enum, reaches the last branch and is pushed as its
				// ToString text.
				lua_.PushInteger(Convert.ToInt64(value));
			}
			else if (value is float || value is double)
			{
				lua_.PushNumber(Convert.ToDouble(value));
			}
			else if (value is string)
			{
				lua_.PushString((string)value);
			}
			else if (value is IList)
			{
				IList list = (IList)value;
				lua_.NewTable();
				for (int i = 0; i < list.Count; i++)
				{
					Push(list[i]);
					// The new table sits just below the value that was pushed, at -2. Storing at
					// i+1 makes C# element 0 become Lua index 1, and nested lists recurse into
					// tables of their own.
					lua_.RawSetI(-2, i + 1);
				}
			}
			else
			{
				lua_.PushString(value.ToString());
			}
		}
	}

	/// <summary>
	/// スクリプトの関数
	/// </summary>
	public class BattleLuaFunction
	{
		private readonly BattleLuaEnv env_;
		private readonly string name_;

		public BattleLuaFunction(BattleLuaEnv env, string name)
		{
			env_ = env;
			name_ = name;
		}

		public object[] Call(params object[] args)
		{
			return env_.Call(name_, args);
		}
	}
}

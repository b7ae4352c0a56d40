// Stand-in for the NLua Lua API the scripts bind against (ILuaState, NameFuncPair, CSharpFunctionDelegate); LuaState hands each call on to KeraLua's real Lua 5.4.

namespace NLua
{
	/// <summary>
	/// A C# function callable from Lua. It reads its arguments from the stack and returns how many
	/// results it pushed.
	/// </summary>
	public delegate int CSharpFunctionDelegate(ILuaState lua);

	public struct NameFuncPair
	{
		public string Name;
		public CSharpFunctionDelegate Func;

		public NameFuncPair(string name, CSharpFunctionDelegate func)
		{
			Name = name;
			Func = func;
		}
	}

	public interface ILuaState
	{
		int GetTop();
		void SetTop(int index);
		void Pop(int n);
		void PushValue(int index);

		bool IsTable(int index);
		bool IsFunction(int index);
		bool ToBoolean(int index);
		int ToInteger(int index);
		double ToNumber(int index);
		string ToString(int index);
		object ToObject(int index);

		void PushNil();
		void PushBoolean(bool b);
		void PushInteger(long n);
		void PushNumber(double n);
		void PushString(string s);
		void PushObject(object o);

		void NewTable();
		void GetField(int index, string key);
		void SetField(int index, string key);
		void RawSetI(int index, int n);
		void SetMetaTable(int index);
		void GetGlobal(string name);
		void SetGlobal(string name);

		void L_RequireF(string moduleName, CSharpFunctionDelegate openFunction, bool global);
		void L_NewLib(NameFuncPair[] define);
		int L_Error(string message);

		bool L_LoadBuffer(string chunk, string name);
		bool PCall(int numArgs, int numResults);
		bool DoFile(string fileName);
	}
}

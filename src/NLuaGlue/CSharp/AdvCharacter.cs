/*
 * Exposes a C# character object of type NLuaHelper.CSharp.AdvCharacter to Lua as a library of
 * functions, called with method syntax on a Lua table whose _this field holds that object. LoadTo
 * loads the library through require. OpenLib builds the function table and makes it its own
 * __index. Every wrapper finds its target through GetSelf before it does anything else. Most
 * wrappers read their stack arguments, clear the stack, call the matching C# member and push
 * either nothing or one result. The visible, color and alpha entries act as getters or setters
 * depending on whether a value argument is passed.
 */
using System;
using NLua;
using UnityEngine;

namespace NLuaGlue.CSharp
{
	public class AdvCharacter : NLuaBinder.BindInterface
	{
	    /// <summary>
	    /// Serves as both the module name given to require and the name passed to RegisterLib, so
	    /// the two stay in step.
	    /// </summary>
	    private const string kLibName = "CSharp.AdvCharacter";
		public AdvCharacter()
	    {
	    }
	    public void LoadTo(ILuaState lua)
	    {
			// OpenLib runs as the loader for kLibName; the false flag means the resulting table is
			// not also stored as a global variable.
			lua.L_RequireF(kLibName, OpenLib, false);
			NLuaHelper.Utility.RegisterLib(lua, kLibName);
	    }
	    /// <summary>
	    /// Returns one value, the library table, which require keeps as the module's result.
	    /// </summary>
	    public static int OpenLib(ILuaState lua)
	    {
	        // Starts from an empty stack so that the negative indices below point at the table
	        // built here.
	        lua.SetTop(0);
	        lua.L_NewLib(new NameFuncPair []{
	            new NameFuncPair("Destroy", Destroy),
	            new NameFuncPair("SetPosition", SetPosition),
	            new NameFuncPair("SetScale", SetScale),
	            new NameFuncPair("IsBusy", IsBusy),
	            new NameFuncPair("SetPoseData", SetPoseData),
	            new NameFuncPair("SetAutoPoseData", SetAutoPoseData),
	            new NameFuncPair("SetPriority", SetPriority),
	            new NameFuncPair("GetPriority", GetPriority),
	            new NameFuncPair("Fade", Fade),
	            new NameFuncPair("Move", Move),
	            new NameFuncPair("MoveAdd", MoveAdd),
	            new NameFuncPair("StopMove", StopMove),
	            new NameFuncPair("Shake", Shake),
	            new NameFuncPair("EnabledShader", EnabledShader),
	            new NameFuncPair("SetOverlay", SetOverlay),
	            new NameFuncPair("GetCharacterName", GetCharacterName),
	            new NameFuncPair("IsExistSprite", IsExistSprite),
	            new NameFuncPair("visible", visible),
	            new NameFuncPair("color", color),
	            new NameFuncPair("alpha", alpha),
	        });
	        // Pushes the shared BindClassDefaultMetaTable value on top of the new library table,
	        // and SetMetaTable(-2) then pops it and attaches it to that table.
	        lua.GetField(-1001000, "BindClassDefaultMetaTable");
	        lua.SetMetaTable(-2);
	        // Pushes a copy of the library table and stores it as the table's own __index. Tables
	        // using it as a metatable then find Destroy, Move and the others by key.
	        lua.PushValue(-1);
	        lua.SetField(-2, "__index");
	
	        // Associates the library table, still on top of the stack, with the wrapped C# type's
	        // full name.
	        NLuaHelper.Utility.SetBindTable(lua, typeof(NLuaHelper.CSharp.AdvCharacter).FullName);
	        
	        return 1;
	    }
	
	    /// <summary>
	    /// Expects the Lua self table at stack index 1. Returns null if index 1 is not a table, if
	    /// it has no _this field, or if _this holds some other type, because the as cast yields
	    /// null in those cases.
	    /// </summary>
	    static NLuaHelper.CSharp.AdvCharacter GetSelf(ILuaState lua)
	    {
  			if (!lua.IsTable(1))
            {
                return null;
            }
			// Pushes self._this, and Pop(1) below removes it again, so the caller's argument
			// indices are unchanged on return.
			lua.GetField(1, "_this");
	        
	        NLuaHelper.CSharp.AdvCharacter o = lua.ToObject(-1) as NLuaHelper.CSharp.AdvCharacter;
	        lua.Pop(1);
	        return o;
	    }

	    /// <summary>
	    /// Each wrapper below rejects a call without a valid self by raising a Lua error through
	    /// L_Error instead of returning normally.
	    /// </summary>
	    static int Destroy(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Destroy() is not static.");

	        // Clears the stack before calling into C#, so the zero returned next leaves nothing
	        // behind for Lua.
	        lua.SetTop(0);
	        self.Destroy();

	        return 0; 
	    }
	    
	    static int SetPosition(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetPosition() is not static.");


			// Arguments are read from index 2 onward before SetTop(0), because clearing the stack
			// first would discard them.
			UnityEngine.Vector2 __arg_pos = NLuaHelper.UnityClasses.Convert.Vector2.Get(lua, 2);
 	
	        lua.SetTop(0);
	        self.SetPosition(__arg_pos);

	        return 0; 
	    }
	    
	    static int SetScale(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetScale() is not static.");


			// The Lua number is cast from double to float, so precision beyond float range is lost
			// here and in the other float arguments.
			float __arg_scale = (float)lua.ToNumber(2);
 	
	        lua.SetTop(0);
	        self.SetScale(__arg_scale);

	        return 0; 
	    }
	    
	    static int IsBusy(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("IsBusy() is not static.");

	        // Reads the busy value while self is still resolved, then clears the stack and pushes
	        // only the boolean as the single result.
	        bool __ret = self.busy; 
	        lua.SetTop(0);

	        lua.PushBoolean(__ret);
	        return 1;
	    }
	    
	    static int SetPoseData(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetPoseData() is not static.");


			System.String __arg_pose_name = lua.ToString(2);
 	
	        lua.SetTop(0);
	        self.SetPoseData(__arg_pose_name);

	        return 0; 
	    }
	    
	    static int SetAutoPoseData(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetAutoPoseData() is not static.");


			System.String __arg_pose_name_pre = lua.ToString(2);

			System.String __arg_pose_name = lua.ToString(3);

			// Argument order follows the Lua call, so ch:SetAutoPoseData("a", "b", 1.5) passes "a"
			// as the earlier pose, "b" as the pose and 1.5 seconds.
			float __arg_sec = (float)lua.ToNumber(4);
 	
	        lua.SetTop(0);
	        self.SetAutoPoseData(__arg_pose_name_pre, __arg_pose_name, __arg_sec);

	        return 0; 
	    }
	    
	    static int SetPriority(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetPriority() is not static.");


			int __arg_priority = lua.ToInteger(2);
 	
	        lua.SetTop(0);
	        self.SetPriority(__arg_priority);

	        return 0; 
	    }
	    
	    static int GetPriority(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("GetPriority() is not static.");

	        lua.SetTop(0);

	        // Returns the priority as a Lua integer, the same kind of value that SetPriority reads
	        // with ToInteger.
	        lua.PushInteger(self.GetPriority());
	        return 1;
	    }
	    
	    static int Fade(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Fade() is not static.");


			// Fade takes three numbers in the order target alpha, delay seconds and fade seconds,
			// from stack slots 2, 3 and 4.
			float __arg_alpha = (float)lua.ToNumber(2);

			float __arg_delay_sec = (float)lua.ToNumber(3);

			float __arg_fade_sec = (float)lua.ToNumber(4);
 	
	        lua.SetTop(0);
	        self.Fade(__arg_alpha, __arg_delay_sec, __arg_fade_sec);

	        return 0; 
	    }
	    
	    static int Move(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Move() is not static.");


			UnityEngine.Vector2 __arg_pos = NLuaHelper.UnityClasses.Convert.Vector2.Get(lua, 2);

			float __arg_time = (float)lua.ToNumber(3);
 	
	        lua.SetTop(0);
	        self.Move(__arg_pos, __arg_time);

	        return 0; 
	    }
	    
	    static int MoveAdd(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Move() is not static.");


			UnityEngine.Vector2 __arg_pos = NLuaHelper.UnityClasses.Convert.Vector2.Get(lua, 2);

			float __arg_time = (float)lua.ToNumber(3);
 	
	        lua.SetTop(0);
	        self.MoveAdd(__arg_pos, __arg_time);

	        return 0; 
	    }
	    
	    static int StopMove(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Move() is not static.");

	        lua.SetTop(0);
	        self.StopMove();

	        return 0; 
	    }
	    
	    static int Shake(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("Shake() is not static.");


			// Shake reads its count as an integer, while its strength and time are read as floats.
			int __arg_count = lua.ToInteger(2);

			float __arg_pow = (float)lua.ToNumber(3);

			float __arg_time = (float)lua.ToNumber(4);
 	
	        lua.SetTop(0);
	        self.Shake(__arg_count, __arg_pow, __arg_time);

	        return 0; 
	    }
	    
	    static int EnabledShader(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetPriority() is not static.");


			// Reads slot 2 with Lua truthiness, so nil or a missing argument gives false.
			bool __arg_flg = lua.ToBoolean(2);
 	
	        lua.SetTop(0);
	        self.EnabledShader(__arg_flg);

	        return 0; 
	    }
	    
	    static int SetOverlay(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("SetOverlay() is not static.");


			// Slot 2 is converted to a UnityEngine.Color by the shared converter, the same one the
			// color accessor uses.
			UnityEngine.Color __arg_rate = NLuaHelper.UnityClasses.Convert.Color.Get(lua, 2);
 	
	        lua.SetTop(0);
	        self.SetOverlay(__arg_rate);

	        return 0; 
	    }

	    static int GetCharacterName(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("character_name() is not static.");

	        // Returns the character_name property as a Lua string.
	        System.String __ret = self.character_name; 
	        lua.SetTop(0);

	        lua.PushString(__ret);
	        return 1;
	    }
	    
	    static int IsExistSprite(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("character_name() is not static.");

	        bool __ret = self.exist_sprite; 
	        lua.SetTop(0);

	        lua.PushBoolean(__ret);
	        return 1;
	    }
	    
	    /// <summary>
	    /// With only self on the stack it acts as a getter. For example, ch:visible() returns the
	    /// current flag, while ch:visible(true) sets it and returns ch.
	    /// </summary>
	    static int visible(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("visible() is not static.");

	        // GetTop counts self, so a value of 1 means no value argument was given. Any arguments
	        // beyond slot 2 are ignored.
	        if (lua.GetTop() < 2)
	        {
				bool prop = self.visible;
				lua.SetTop(0);
	
				lua.PushBoolean(prop);
	        }
	        else
	        {
			    bool value = lua.ToBoolean(2);
				self.visible = value;
				// Drops the value argument and keeps self at slot 1, so the setter returns self
				// and the single return count stays the same in both branches.
				lua.SetTop(1);
			}

	        return 1;
	    }
	    
	    /// <summary>
	    /// Follows the same getter and setter pattern as visible, pushing the color back through
	    /// the converter.
	    /// </summary>
	    static int color(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("color() is not static.");

	        if (lua.GetTop() < 2)
	        {
				UnityEngine.Color prop = self.color;
				lua.SetTop(0);
	
				NLuaHelper.UnityClasses.Convert.Color.Push(lua, prop);
	        }
	        else
	        {
				// Sets the color, then truncates the stack to self so the call can be chained.
				UnityEngine.Color value = NLuaHelper.UnityClasses.Convert.Color.Get(lua, 2);
				self.color = value;
				lua.SetTop(1);
			}

	        return 1;
	    }
	    
	    /// <summary>
	    /// Acts as a getter when given only self. For example, ch:alpha() pushes the float widened
	    /// to double, while ch:alpha(0.5) stores 0.5f and returns ch.
	    /// </summary>
	    static int alpha(ILuaState lua)
	    {
	        NLuaHelper.CSharp.AdvCharacter self = GetSelf(lua);
	        if (self == null)
	            return lua.L_Error("alpha() is not static.");

	        if (lua.GetTop() < 2)
	        {
				float prop = self.alpha;
				lua.SetTop(0);
	
				lua.PushNumber((double)(prop));
	        }
	        else
	        {
			    // The number in slot 2 is narrowed to float before it is assigned.
			    float value = (float)lua.ToNumber(2);
				self.alpha = value;
				lua.SetTop(1);
			}

	        return 1;
	    }
	    
	}
}

/*
 * Exposes the instance methods of NLuaHelper.CSharp.AdvLuaController to Lua as a library named
 * CSharp.AdvLuaController. LoadTo hands OpenLib to the Lua state, and OpenLib builds a table of
 * static wrapper functions, attaches a shared metatable and makes the table its own __index. Every
 * wrapper except GetController recovers the C# receiver from the _this field of the table passed
 * as argument 1. It then reads the remaining arguments from stack index 2 upward, empties the
 * stack, calls the same-named instance method and pushes zero or one result. A wrapper called
 * without that instance table first raises a Lua error naming the function, for example when dot
 * syntax is used instead of colon syntax.
 */
using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Binder object with no fields of its own: everything it contributes is the library name and
    /// the static wrappers that OpenLib registers.
    /// </summary>
    public class AdvLuaController : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            // L_RequireF runs OpenLib and stores the table it returns under kLibName among the
            // loaded modules. Passing false means no global variable of that name is created by
            // this call.
            lua.L_RequireF (kLibName, OpenLib, false);
            // Runs only after the require step, so the library table has already been built and
            // stored by the time RegisterLib receives the name.
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        /// <summary>
        /// Single key shared by L_RequireF and RegisterLib; renaming it changes the name under
        /// which the library table is stored.
        /// </summary>
        private const string kLibName = "CSharp.AdvLuaController";
        /// <summary>
        /// Lua-callable opener: receives the state and returns how many values it left on top of
        /// the stack for its caller.
        /// </summary>
        public static int OpenLib (ILuaState lua) {
            // Discards whatever the require step passed in, such as the module name, so the table
            // created next is the only stack entry and the relative indices -1 and -2 below point
            // where the code expects.
            lua.SetTop (0);
            // Lua name to C# function map. Each entry except GetController points to a private
            // wrapper below that needs the instance table as argument 1. GetController is taken
            // straight from NLuaHelper.CSharp.AdvLuaController and never goes through GetSelf. A
            // wrapper defined below but not listed here cannot be reached from Lua.
            var methods = new NameFuncPair[] {
                new NameFuncPair ("GetController", NLuaHelper.CSharp.AdvLuaController.GetController),
                new NameFuncPair ("EnabledOtherAction", EnabledOtherAction),
                new NameFuncPair ("ResaveOpenStory", ResaveOpenStory),
                new NameFuncPair ("MakeResumeSection", MakeResumeSection),
                new NameFuncPair ("GetSectionIndex", GetSectionIndex),
                new NameFuncPair ("EnabledBattleDarkArcana", EnabledBattleDarkArcana),
                new NameFuncPair ("EnabledBattleWinOnly", EnabledBattleWinOnly),
                new NameFuncPair ("EnabledBattleCapture", EnabledBattleCapture),
                new NameFuncPair ("EnabledBattleBossEffect", EnabledBattleBossEffect),
                new NameFuncPair ("AddEncounterList", AddEncounterList),
                new NameFuncPair ("SetupEncounter", SetupEncounter),
                new NameFuncPair ("GetEncounterStatus", GetEncounterStatus),
                new NameFuncPair ("IsWinForBattle", IsWinForBattle),
                new NameFuncPair ("StartSelectCharacter", StartSelectCharacter),
                new NameFuncPair ("GetSelectCharacterId", GetSelectCharacterId),
                new NameFuncPair ("CreateCharaMakeSystem", CreateCharaMakeSystem),
                new NameFuncPair ("DeleteCharaMakeSystem", DeleteCharaMakeSystem),
                new NameFuncPair ("IsBusyCharaMakeSystem", IsBusyCharaMakeSystem),
                new NameFuncPair ("OpenTodayPrint", OpenTodayPrint),
                new NameFuncPair ("IsBusyTodayPrint", IsBusyTodayPrint),
                new NameFuncPair ("ActiveTextInputSystem", ActiveTextInputSystem),
                new NameFuncPair ("GetInputText", GetInputText),
                new NameFuncPair ("IsBusyTextInputSystem", IsBusyTextInputSystem),
                new NameFuncPair ("IsTextInputSuccess", IsTextInputSuccess),
                new NameFuncPair ("SetVisibleLookAroundButton", SetVisibleLookAroundButton),
                new NameFuncPair ("CreateCharacter", CreateCharacter),
                new NameFuncPair ("FadeIn", FadeIn),
                new NameFuncPair ("FadeOut", FadeOut),
                new NameFuncPair ("IsFade", IsFade),
                new NameFuncPair ("VertexIn", VertexIn),
                new NameFuncPair ("VertexOut", VertexOut),
                new NameFuncPair ("AddChoiceItem", AddChoiceItem),
                new NameFuncPair ("SetupChoice", SetupChoice),
                new NameFuncPair ("GetChoiceResult", GetChoiceResult),
                new NameFuncPair ("IsBusyChoice", IsBusyChoice),
                new NameFuncPair ("ShakeAll", ShakeAll),
                new NameFuncPair ("EnableMonoTone", EnableMonoTone),
                new NameFuncPair ("EnableSepiaTone", EnableSepiaTone),
                new NameFuncPair ("PlayBGM", PlayBGM),
                new NameFuncPair ("PlayME", PlayME),
                new NameFuncPair ("PlaySE", PlaySE),
                new NameFuncPair ("StopBGM", StopBGM),
                new NameFuncPair ("StopME", StopME),
                new NameFuncPair ("PauseBGM", PauseBGM),
                new NameFuncPair ("SetSoundVolume", SetSoundVolume),
                new NameFuncPair ("CreateEffect", CreateEffect),
                new NameFuncPair ("CreatePicture", CreatePicture),
                new NameFuncPair ("ScrollToCharacter", ScrollToCharacter),
                new NameFuncPair ("ScrollToPositionX", ScrollToPositionX),
                new NameFuncPair ("SetAutoLoopScroll", SetAutoLoopScroll),
                new NameFuncPair ("SetAutoScroll", SetAutoScroll),
                new NameFuncPair ("GetTextWindow", GetTextWindow),
                new NameFuncPair ("GetBackground", GetBackground),
                new NameFuncPair ("IsNotUser", IsNotUser),
                new NameFuncPair ("IsPlayerMale", IsPlayerMale),
                new NameFuncPair ("IsTutorialMode", IsTutorialMode),
                new NameFuncPair ("IsCompletedReading", IsCompletedReading),
                new NameFuncPair ("IsContinueSkipping", IsContinueSkipping),
                new NameFuncPair ("IsScrolling", IsScrolling),
                new NameFuncPair ("IsShaking", IsShaking),
            };
            // Builds a new table holding one field per pair and leaves it at the top of the stack.
            lua.L_NewLib (methods);

            // Pushes the shared BindClassDefaultMetaTable value, which moves the library table
            // down to index -2.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            // Pops that value and installs it as the metatable of the library table, which is back
            // on top at -1.
            lua.SetMetaTable (-2);
            // Duplicates the library table so the following SetField consumes the copy and the
            // original stays on the stack to be returned.
            lua.PushValue (-1);
            // Sets library.__index to the library itself. When the library table is used as the
            // metatable of an instance table, a missing key on that instance, such as a method
            // name, then resolves to the wrapper stored here.
            lua.SetField (-2, "__index");

            // Called while the finished library table is still on top of the stack. SetBindTable
            // receives only the state and the C# class name, not the table itself.
            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.AdvLuaController");
            // The one returned value is the library table left on top, which is what the require
            // step stores.
            return 1;
        }
        /// <summary>
        /// Resolves the receiver of a colon call from the _this field of argument 1. It returns
        /// null when argument 1 is not a table, when _this is absent, or when _this holds an object
        /// of another type, because the as cast yields null instead of throwing.
        /// </summary>
        private static NLuaHelper.CSharp.AdvLuaController GetSelf (ILuaState lua) {
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.AdvLuaController;
            // Removes the _this value it pushed, so the stack again holds only the caller's
            // arguments and callers can read them at fixed indices starting at 2.
            lua.Pop (1);
            return obj;
        }

        /// <summary>
        /// Sets the pattern every wrapper below follows: resolve self, read arguments, empty the
        /// stack, call, push the result. The reads must happen before SetTop(0), because after it
        /// the arguments are no longer on the stack.
        /// </summary>
        private static int EnabledOtherAction (ILuaState lua) {
            var self = GetSelf (lua);
            // A null self means argument 1 was not a bound instance table. The error message calls
            // such a call static, because it arrives without the receiver that colon syntax
            // supplies.
            if (self == null) { return lua.L_Error ("EnabledOtherAction() is not static."); }
            // No argument count or type is checked; whatever sits at index 2, including nothing,
            // is converted by ToBoolean as is.
            var enabled = lua.ToBoolean (2);
            // Emptying the stack before the call means any result pushed afterward lands at index
            // 1, the position the return count refers to. Wrappers that return 0 clear it the same
            // way so all wrappers share one shape.
            lua.SetTop (0);
            self.EnabledOtherAction (enabled);
            return 0;
        }
        /// <summary>
        /// Forwards two integers unchanged: the script id from argument 2 and the resume section
        /// index from argument 3. No range check is made at this layer.
        /// </summary>
        private static int ResaveOpenStory (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ResaveOpenStory() is not static."); }
            var scriptId = lua.ToInteger (2);
            var resumeSectionIndex = lua.ToInteger (3);
            lua.SetTop (0);
            self.ResaveOpenStory (scriptId, resumeSectionIndex);
            return 0;
        }
        /// <summary>
        /// Uses nothing but the instance table; any extra Lua arguments are simply dropped by
        /// SetTop(0).
        /// </summary>
        private static int MakeResumeSection (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("MakeResumeSection() is not static."); }
            lua.SetTop (0);
            self.MakeResumeSection ();
            return 0;
        }
        /// <summary>
        /// The section index comes back as a Lua integer and is the only entry on the cleared
        /// stack, which matches the return count of 1.
        /// </summary>
        private static int GetSectionIndex (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetSectionIndex() is not static."); }
            lua.SetTop (0);
            lua.PushInteger (self.GetSectionIndex ());
            return 1;
        }

        /// <summary>
        /// The four EnabledBattle wrappers share one form: a single boolean from argument 2 is
        /// passed to the instance method of the same name.
        /// </summary>
        private static int EnabledBattleDarkArcana (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnabledBattleDarkArcana() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnabledBattleDarkArcana (enabled);
            return 0;
        }
        private static int EnabledBattleWinOnly (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnabledBattleWinOnly() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnabledBattleWinOnly (enabled);
            return 0;
        }
        private static int EnabledBattleCapture (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnabledBattleCapture() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnabledBattleCapture (enabled);
            return 0;
        }
        private static int EnabledBattleBossEffect (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnabledBattleBossEffect() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnabledBattleBossEffect (enabled);
            return 0;
        }
        /// <summary>
        /// Each call forwards exactly one integer from argument 2, so adding several entries takes
        /// one Lua call per entry.
        /// </summary>
        private static int AddEncounterList (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("AddEncounterList() is not static."); }
            var index = lua.ToInteger (2);
            lua.SetTop (0);
            self.AddEncounterList (index);
            return 0;
        }
        /// <summary>
        /// The integer in argument 2 is passed on as the default enemy group id.
        /// </summary>
        private static int SetupEncounter (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetupEncounter() is not static."); }
            var defaultEnemyGroupId = lua.ToInteger (2);
            lua.SetTop (0);
            self.SetupEncounter (defaultEnemyGroupId);
            return 0;
        }
        /// <summary>
        /// The status is pushed as a plain Lua integer; what each value means is decided by the
        /// instance method, not here.
        /// </summary>
        private static int GetEncounterStatus (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetEncounterStatus() is not static."); }
            lua.SetTop (0);
            lua.PushInteger (self.GetEncounterStatus ());
            return 1;
        }
        /// <summary>
        /// Pushes the instance method's result as a Lua boolean.
        /// </summary>
        private static int IsWinForBattle (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsWinForBattle() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsWinForBattle ());
            return 1;
        }

        /// <summary>
        /// Starts the selection and returns nothing. The chosen id is read through the separate
        /// GetSelectCharacterId wrapper, and nothing here waits between the two calls.
        /// </summary>
        private static int StartSelectCharacter (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("StartSelectCharacter() is not static."); }
            lua.SetTop (0);
            self.StartSelectCharacter ();
            return 0;
        }
        /// <summary>
        /// Pushes the selected id as a Lua integer.
        /// </summary>
        private static int GetSelectCharacterId (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetSelectCharacterId() is not static."); }
            lua.SetTop (0);
            lua.PushInteger (self.GetSelectCharacterId ());
            return 1;
        }

        /// <summary>
        /// Create, busy check and delete are three independent wrappers. This class keeps no record
        /// between them, so any ordering is left to the Lua script and the instance methods.
        /// </summary>
        private static int CreateCharaMakeSystem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("CreateCharaMakeSystem() is not static."); }
            lua.SetTop (0);
            self.CreateCharaMakeSystem ();
            return 0;
        }
        /// <summary>
        /// Takes no arguments beyond the instance table and returns nothing to Lua.
        /// </summary>
        private static int DeleteCharaMakeSystem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("DeleteCharaMakeSystem() is not static."); }
            lua.SetTop (0);
            self.DeleteCharaMakeSystem ();
            return 0;
        }
        /// <summary>
        /// Returns the busy flag so a Lua script can poll it between frames or steps.
        /// </summary>
        private static int IsBusyCharaMakeSystem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsBusyCharaMakeSystem() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsBusyCharaMakeSystem ());
            return 1;
        }

        /// <summary>
        /// Opens and returns immediately with no result; the separate IsBusyTodayPrint query
        /// reports whether it is still active.
        /// </summary>
        private static int OpenTodayPrint (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("OpenTodayPrint() is not static."); }
            lua.SetTop (0);
            self.OpenTodayPrint ();
            return 0;
        }
        private static int IsBusyTodayPrint (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsBusyTodayPrint() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsBusyTodayPrint ());
            return 1;
        }

        /// <summary>
        /// Argument 2 is the integer passed as maxWords and argument 3 the string passed as text.
        /// No default is supplied here when either is missing.
        /// </summary>
        private static int ActiveTextInputSystem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ActiveTextInputSystem() is not static."); }
            var maxWords = lua.ToInteger (2);
            var text = lua.ToString (3);
            lua.SetTop (0);
            self.ActiveTextInputSystem (maxWords, text);
            return 0;
        }
        /// <summary>
        /// The string returned by the instance method is pushed as a Lua string.
        /// </summary>
        private static int GetInputText (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetInputText() is not static."); }
            lua.SetTop (0);
            lua.PushString (self.GetInputText ());
            return 1;
        }
        /// <summary>
        /// Busy state of the text input, pushed as a boolean.
        /// </summary>
        private static int IsBusyTextInputSystem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsBusyTextInputSystem() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsBusyTextInputSystem ());
            return 1;
        }
        /// <summary>
        /// Outcome flag of the text input, kept separate from the busy flag and the entered text.
        /// </summary>
        private static int IsTextInputSuccess (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsTextInputSuccess() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsTextInputSuccess ());
            return 1;
        }

        /// <summary>
        /// Single boolean from argument 2 passed on as the visibility.
        /// </summary>
        private static int SetVisibleLookAroundButton (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetVisibleLookAroundButton() is not static."); }
            var visible = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetVisibleLookAroundButton (visible);
            return 0;
        }
        /// <summary>
        /// Reads the file string from index 2, the layer integer from 3 and the priority boolean
        /// from 4. The created object is pushed through PushInstance tagged
        /// NLuaHelper.CSharp.AdvCharacter, so Lua receives it wrapped as that bound class.
        /// </summary>
        private static int CreateCharacter (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("CreateCharacter() is not static."); }
            var file = lua.ToString (2);
            var layer = lua.ToInteger (3);
            var priority = lua.ToBoolean (4);
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.AdvCharacter", self.CreateCharacter (file, layer, priority));
            return 1;
        }

        /// <summary>
        /// Convert.Color.Get reads the color from argument 2 while the arguments are still present.
        /// The speed is a Lua number narrowed from double to float.
        /// </summary>
        private static int FadeIn (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("FadeIn() is not static."); }
            var color = NLuaHelper.UnityClasses.Convert.Color.Get (lua, 2);
            var speed = (float) lua.ToNumber (3);
            var blockInput = lua.ToBoolean (4);
            lua.SetTop (0);
            self.FadeIn (color, speed, blockInput);
            return 0;
        }
        /// <summary>
        /// Same argument layout as FadeIn: color at index 2, float speed at 3, boolean blockInput
        /// at 4.
        /// </summary>
        private static int FadeOut (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("FadeOut() is not static."); }
            var color = NLuaHelper.UnityClasses.Convert.Color.Get (lua, 2);
            var speed = (float) lua.ToNumber (3);
            var blockInput = lua.ToBoolean (4);
            lua.SetTop (0);
            self.FadeOut (color, speed, blockInput);
            return 0;
        }
        /// <summary>
        /// Reports the fade state as a boolean and takes no arguments.
        /// </summary>
        private static int IsFade (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsFade() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsFade ());
            return 1;
        }

        /// <summary>
        /// Speed is at index 2 and blockInput at 3; there is no color argument, unlike the fade
        /// wrappers.
        /// </summary>
        private static int VertexIn (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("VertexIn() is not static."); }
            var speed = (float) lua.ToNumber (2);
            var blockInput = lua.ToBoolean (3);
            lua.SetTop (0);
            self.VertexIn (speed, blockInput);
            return 0;
        }
        /// <summary>
        /// Reads four arguments in order: radius, x, y as floats at indices 2 to 4, then blockInput
        /// as a boolean at 5.
        /// </summary>
        private static int VertexOut (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("VertexOut() is not static."); }
            var radius = (float) lua.ToNumber (2);
            var x = (float) lua.ToNumber (3);
            var y = (float) lua.ToNumber (4);
            var blockInput = lua.ToBoolean (5);
            lua.SetTop (0);
            self.VertexOut (radius, x, y, blockInput);
            return 0;
        }

        /// <summary>
        /// Each call adds one item, with the text from argument 2 and the integer from argument 3
        /// as the value that item stands for.
        /// </summary>
        private static int AddChoiceItem (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("AddChoiceItem() is not static."); }
            var text = lua.ToString (2);
            var returnValue = lua.ToInteger (3);
            lua.SetTop (0);
            self.AddChoiceItem (text, returnValue);
            return 0;
        }
        /// <summary>
        /// No arguments; items added before this call are held by the instance, not by this
        /// wrapper.
        /// </summary>
        private static int SetupChoice (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetupChoice() is not static."); }
            lua.SetTop (0);
            self.SetupChoice ();
            return 0;
        }
        /// <summary>
        /// Pushes the choice result as a Lua integer, one of the values supplied through
        /// AddChoiceItem only if the instance method returns them that way.
        /// </summary>
        private static int GetChoiceResult (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetChoiceResult() is not static."); }
            lua.SetTop (0);
            lua.PushInteger (self.GetChoiceResult ());
            return 1;
        }
        /// <summary>
        /// Busy state of the choice, pushed as a boolean for polling.
        /// </summary>
        private static int IsBusyChoice (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsBusyChoice() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsBusyChoice ());
            return 1;
        }

        /// <summary>
        /// Mode is read as an integer; magnitude and roughness are Lua numbers narrowed to float.
        /// </summary>
        private static int ShakeAll (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ShakeAll() is not static."); }
            var mode = lua.ToInteger (2);
            var magnitude = (float) lua.ToNumber (3);
            var roughness = (float) lua.ToNumber (4);
            lua.SetTop (0);
            self.ShakeAll (mode, magnitude, roughness);
            return 0;
        }
        /// <summary>
        /// A boolean from argument 2 switches the tone on or off; EnableSepiaTone below has the
        /// same form.
        /// </summary>
        private static int EnableMonoTone (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnableMonoTone() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnableMonoTone (enabled);
            return 0;
        }
        private static int EnableSepiaTone (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("EnableSepiaTone() is not static."); }
            var enabled = lua.ToBoolean (2);
            lua.SetTop (0);
            self.EnableSepiaTone (enabled);
            return 0;
        }

        /// <summary>
        /// Reads path at index 2, channel at 3, fadeMode at 4 and fadeTime as a float at 5. For
        /// example, ctrl:PlayBGM(path, 0, 1, 1.5) passes channel 0, fadeMode 1 and fadeTime 1.5f.
        /// </summary>
        private static int PlayBGM (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("PlayBGM() is not static."); }
            var path = lua.ToString (2);
            var channel = lua.ToInteger (3);
            var fadeMode = lua.ToInteger (4);
            var fadeTime = (float) lua.ToNumber (5);
            lua.SetTop (0);
            self.PlayBGM (path, channel, fadeMode, fadeTime);
            return 0;
        }
        /// <summary>
        /// Same layout as PlayBGM with one extra float, pauseTime, at index 6.
        /// </summary>
        private static int PlayME (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("PlayME() is not static."); }
            var path = lua.ToString (2);
            var channel = lua.ToInteger (3);
            var fadeMode = lua.ToInteger (4);
            var fadeTime = (float) lua.ToNumber (5);
            var pauseTime = (float) lua.ToNumber (6);
            lua.SetTop (0);
            self.PlayME (path, channel, fadeMode, fadeTime, pauseTime);
            return 0;
        }
        /// <summary>
        /// Has no fadeMode argument, so fadeTime sits at index 4 here rather than index 5 as in
        /// PlayBGM and PlayME.
        /// </summary>
        private static int PlaySE (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("PlaySE() is not static."); }
            var path = lua.ToString (2);
            var channel = lua.ToInteger (3);
            var fadeTime = (float) lua.ToNumber (4);
            lua.SetTop (0);
            self.PlaySE (path, channel, fadeTime);
            return 0;
        }
        /// <summary>
        /// The fade time here is read through ToInteger and passed on as an integer.
        /// </summary>
        private static int StopBGM (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("StopBGM() is not static."); }
            var fadeTime = lua.ToInteger (2);
            lua.SetTop (0);
            self.StopBGM (fadeTime);
            return 0;
        }
        /// <summary>
        /// Same form as StopBGM: one integer fade time from argument 2.
        /// </summary>
        private static int StopME (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("StopME() is not static."); }
            var fadeTime = lua.ToInteger (2);
            lua.SetTop (0);
            self.StopME (fadeTime);
            return 0;
        }
        /// <summary>
        /// The boolean at index 2 comes first, followed by the integer fade time at index 3.
        /// </summary>
        private static int PauseBGM (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("PauseBGM() is not static."); }
            var enabled = lua.ToBoolean (2);
            var fadeTime = lua.ToInteger (3);
            lua.SetTop (0);
            self.PauseBGM (enabled, fadeTime);
            return 0;
        }
        /// <summary>
        /// A single float volume from argument 2; no clamping or range check is done at this layer.
        /// </summary>
        private static int SetSoundVolume (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetSoundVolume() is not static."); }
            var volume = (float) lua.ToNumber (2);
            lua.SetTop (0);
            self.SetSoundVolume (volume);
            return 0;
        }

        /// <summary>
        /// The file string from argument 2 is passed in, and the returned object is pushed through
        /// PushInstance tagged NLuaHelper.CSharp.StoryEffectObject.
        /// </summary>
        private static int CreateEffect (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("CreateEffect() is not static."); }
            var file = lua.ToString (2);
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.StoryEffectObject", self.CreateEffect (file));
            return 1;
        }
        /// <summary>
        /// Same form as CreateEffect, but the result is tagged NLuaHelper.CSharp.AdvPictureObject.
        /// </summary>
        private static int CreatePicture (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("CreatePicture() is not static."); }
            var file = lua.ToString (2);
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.AdvPictureObject", self.CreatePicture (file));
            return 1;
        }
        /// <summary>
        /// Reads the integer character id at index 2, the float speed at 3 and the boolean
        /// blockInput at 4.
        /// </summary>
        private static int ScrollToCharacter (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ScrollToCharacter() is not static."); }
            var id = lua.ToInteger (2);
            var speed = (float) lua.ToNumber (3);
            var blockInput = lua.ToBoolean (4);
            lua.SetTop (0);
            self.ScrollToCharacter (id, speed, blockInput);
            return 0;
        }
        /// <summary>
        /// Reads worldX at index 2, speed at 3, blockInput at 4 and offsetFactor at 5. The boolean
        /// sits between numbers, so a Lua call has to keep exactly this order.
        /// </summary>
        private static int ScrollToPositionX (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ScrollToPositionX() is not static."); }
            float worldX = (float) lua.ToNumber (2);
            var speed = (float) lua.ToNumber (3);
            var blockInput = lua.ToBoolean (4);
            var offsetFactor = (float) lua.ToNumber (5);
            lua.SetTop (0);
            self.ScrollToPositionX (worldX, speed, blockInput, offsetFactor);
            return 0;
        }
        /// <summary>
        /// All three arguments are Lua numbers narrowed to float: axis value, one-shot speed and
        /// hold speed.
        /// </summary>
        private static int SetAutoLoopScroll (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetAutoLoopScroll() is not static."); }
            var axisHorizontalValue = (float) lua.ToNumber (2);
            var oneShotSpeed = (float) lua.ToNumber (3);
            var holdSpeed = (float) lua.ToNumber (4);
            lua.SetTop (0);
            self.SetAutoLoopScroll (axisHorizontalValue, oneShotSpeed, holdSpeed);
            return 0;
        }
        /// <summary>
        /// Reads two floats, speed from argument 2 and interval from argument 3.
        /// </summary>
        private static int SetAutoScroll (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetAutoScroll() is not static."); }
            var speed = (float) lua.ToNumber (2);
            var interval = (float) lua.ToNumber (3);
            lua.SetTop (0);
            self.SetAutoScroll (speed, interval);
            return 0;
        }
        /// <summary>
        /// Takes no arguments and pushes the returned window object through PushInstance tagged
        /// NLuaHelper.CSharp.TextWindow.
        /// </summary>
        private static int GetTextWindow (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetTextWindow() is not static."); }
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.TextWindow", self.GetTextWindow ());
            return 1;
        }
        /// <summary>
        /// Same form as GetTextWindow, with the result tagged NLuaHelper.CSharp.AdvBackground.
        /// </summary>
        private static int GetBackground (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetBackground() is not static."); }
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.AdvBackground", self.GetBackground ());
            return 1;
        }
        /// <summary>
        /// This and the remaining Is queries take no arguments beyond the instance table and each
        /// push exactly one boolean.
        /// </summary>
        private static int IsNotUser (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsNotUser() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsNotUser ());
            return 1;
        }
        private static int IsPlayerMale (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsPlayerMale() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsPlayerMale ());
            return 1;
        }
        private static int IsTutorialMode (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsTutorialMode() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsTutorialMode ());
            return 1;
        }
        private static int IsCompletedReading (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsCompletedReading() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsCompletedReading ());
            return 1;
        }
        private static int IsContinueSkipping (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsContinueSkipping() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsContinueSkipping ());
            return 1;
        }
        /// <summary>
        /// Scrolling state, which a Lua script can poll after the scroll wrappers above return.
        /// </summary>
        private static int IsScrolling (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsScrolling() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsScrolling ());
            return 1;
        }
        /// <summary>
        /// Shake state, which a Lua script can poll after ShakeAll returns.
        /// </summary>
        private static int IsShaking (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsShaking() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsShaking ());
            return 1;
        }
    }
}

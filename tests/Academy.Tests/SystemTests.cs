using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NLua;
using UnityEngine;
using Academy.Story;
using Xunit;

// The engine stand-in's frame loop and objects are shared by the whole process, so tests that run
// frames must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs before Main when the test assembly is started with DOTNET_STARTUP_HOOKS naming it: a Lua
/// state given an object is dropped and finalized, and the process must still end with code 0.
/// </summary>
static class StartupHook
{
    /// <summary>
    /// Drops a Lua state, then forces a collection and waits for finalizers, so the state's
    /// finalizer runs before Main; if that finalizer faults, the child process does not exit with
    /// code 0.
    /// </summary>
    static void Initialize()
    {
        // The state is made in a separate method so that no local in this frame still refers to it
        // when GC.Collect runs.
        DropState();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    static void DropState()
    {
        // The state is given an object and then left with no reference, which makes it eligible
        // for collection at once.
        new LuaState().PushObject(new object());
    }
}

namespace Academy.Tests
{
    /// <summary>
    /// A script host as the story and event engines are: it loads one C# library and plays the
    /// scripts it is given.
    /// </summary>
    public class ProbeLuaController : LuaThreadController
    {
        /// <summary>
        /// Rises once per ended thread, whether the thread finished normally or stopped on a script
        /// error, so tests can count thread endings.
        /// </summary>
        public int end_count = 0;

        protected override void UnityClassesToLoad()
        {
            base.UnityClassesToLoad();
            // Runs after the base classes load, so every script this controller plays can call
            // CSharp.Probe.
            lua.Require<ProbeLibrary>();
        }

        protected override void OnEndThread()
        {
            base.OnEndThread();
            // Counted after the base handling, so a test sees the count only once the thread's end
            // has been handled.
            end_count++;
        }

        public void Play(string path, string text, params object[] arguments)
        {
            // The values in arguments reach the script as its varargs: with 2 and 3, "local a, b =
            // ..." gives a + b = 5.
            DoPlayThreadFromString(path, text, arguments);
        }
    }

    /// <summary>
    /// The object a script gets from ProbeLibrary.GetObject.
    /// </summary>
    public class ProbeObject
    {
        public string name;
    }

    /// <summary>
    /// A library bound the way the story's glue binds its classes ("CSharp.Probe"): Record keeps a
    /// value, GetObject pushes an instance, Name reads it back through method syntax.
    /// </summary>
    public class ProbeLibrary : NLuaBinder.BindInterface
    {
        /// <summary>
        /// Static and shared by all tests, so it is locked on every access; each key is overwritten
        /// by a later Record with the same name.
        /// </summary>
        public static readonly Dictionary<string, string> records = new Dictionary<string, string>();

        public void LoadTo(ILuaState lua)
        {
            // With false, requiref sets no global under this name; the scripts reach the library
            // as CSharp.Probe once RegisterLib has run.
            lua.L_RequireF("CSharp.Probe", OpenLib, false);
            NLuaHelper.Utility.RegisterLib(lua, "CSharp.Probe");
        }

        static int OpenLib(ILuaState lua)
        {
            // Clears whatever requiref passed in, so the new library table is the only value on
            // the stack.
            lua.SetTop(0);
            lua.L_NewLib(new NameFuncPair[] {
                new NameFuncPair("Record", Record),
                new NameFuncPair("GetObject", GetObject),
                new NameFuncPair("Name", Name),
            });
            // Gives the library table the shared BindClassDefaultMetaTable as its metatable.
            lua.GetField(-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable(-2);
            // Sets table.__index to the table itself, so instances pushed under Tests.Probe find
            // Name through it, as obj:Name() in the first test relies on.
            lua.PushValue(-1);
            lua.SetField(-2, "__index");
            NLuaHelper.Utility.SetBindTable(lua, "Tests.Probe");
            // The single result is the library table, which becomes the module's value.
            return 1;
        }

        static int Record(ILuaState lua)
        {
            lock (records)
            {
                // ToString turns numbers into text, so the sum 5 is stored as "5".
                records[lua.ToString(1)] = lua.ToString(2);
            }
            lua.SetTop(0);
            // Record leaves nothing on the stack and returns no values to the script.
            return 0;
        }

        static int GetObject(ILuaState lua)
        {
            // The name is read before the stack is cleared, because SetTop(0) would discard it.
            string name = lua.ToString(1);
            lua.SetTop(0);
            NLuaHelper.Utility.PushInstance(lua, "Tests.Probe", new ProbeObject { name = name });
            return 1;
        }

        static int Name(ILuaState lua)
        {
            // Method syntax passes the instance as argument 1, and its _this field holds the
            // wrapped C# object.
            lua.GetField(1, "_this");
            var self = lua.ToObject(-1) as ProbeObject;
            lua.SetTop(0);
            // Returns "none" when _this does not hold a ProbeObject, rather than failing.
            lua.PushString(self != null ? self.name : "none");
            return 1;
        }
    }

    /// <summary>
    /// Stands in for the scene object that runs the coroutines of file and save work.
    /// </summary>
    public class ProbeBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// The system layer: Lua threads, the fixed-layout temp saves, resume saves and the file binder.
    /// </summary>
    public class SystemTests
    {
        static void RunFrames(int in_count)
        {
            for (int i = 0; i < in_count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>
        /// Returns null for a key that was never recorded, which lets a test show that a script
        /// step has not run yet.
        /// </summary>
        static string Recorded(string key)
        {
            lock (ProbeLibrary.records)
            {
                string value;
                return ProbeLibrary.records.TryGetValue(key, out value) ? value : null;
            }
        }

        #region Lua
        [Fact]
        public void StoryScriptRunsAsAThreadAcrossFramesThroughABoundLibrary()
        {
            var controller = new GameObject("lua").AddComponent<ProbeLuaController>();
            // One frame lets the new controller start up, so it reports is_completed before
            // anything is played.
            RunFrames(1);
            Assert.True(controller.is_completed);

            controller.Play("story/probe_01.lua",
                "local a, b = ...\n" +
                "CSharp.Probe.Record('t1.sum', a + b)\n" +
                "coroutine.yield()\n" +
                "local obj = CSharp.Probe.GetObject('Sarah')\n" +
                "CSharp.Probe.Record('t1.name', obj:Name())\n",
                2, 3);

            // The first step runs at once, up to the yield.
            Assert.Equal("5", Recorded("t1.sum"));
            // The second Record sits after the yield, so it cannot have run before any frame
            // passes.
            Assert.Null(Recorded("t1.name"));
            Assert.True(controller.is_playing);
            Assert.Equal(0, controller.end_count);

            // Two frames are enough for the thread to resume past the yield, run to its end and
            // call OnEndThread once.
            RunFrames(2);

            Assert.Equal("Sarah", Recorded("t1.name"));
            Assert.False(controller.is_playing);
            Assert.Equal(1, controller.end_count);
        }

        [Fact]
        public void AScriptErrorEndsItsThreadAndAGlobalFunctionCanBePlayedLater()
        {
            var controller = new GameObject("lua").AddComponent<ProbeLuaController>();
            RunFrames(1);

            controller.Play("story/probe_02.lua",
                "function Refresh() CSharp.Probe.Record('t2.refresh', 'yes') end\n" +
                "CSharp.Probe.Record('t2.before', 'yes')\n" +
                "error('broken script')\n" +
                "CSharp.Probe.Record('t2.after', 'yes')\n");
            // The error stops the chunk partway: the Record before it ran and the one after it
            // never does.
            RunFrames(1);

            Assert.Equal("yes", Recorded("t2.before"));
            Assert.Null(Recorded("t2.after"));
            Assert.False(controller.is_playing);
            // A thread that stopped on an error still counts as ended once.
            Assert.Equal(1, controller.end_count);

            // Refresh was defined as a global before the error, so it is still there to call;
            // asking for a function that does not exist raises end_count by no more than one
            // across both calls.
            controller.CallFunction("Refresh");
            controller.CallFunction("NoSuchFunction");
            RunFrames(1);

            Assert.Equal("yes", Recorded("t2.refresh"));
            Assert.Equal(2, controller.end_count);
        }

        [Fact]
        public void ADroppedStateThatHeldAnObjectIsFinalizedWithoutEndingTheProcess()
        {
            // A fault in Lua's __gc aborts the process, so it is tried in a child (see StartupHook).
            var start = new ProcessStartInfo("dotnet", "exec \"" + typeof(SystemTests).Assembly.Location + "\"");
            // Naming the assembly as its own startup hook makes the child run
            // StartupHook.Initialize before Main; exit code 0 means finalizing the dropped state
            // did not abort the process.
            start.Environment["DOTNET_STARTUP_HOOKS"] = typeof(SystemTests).Assembly.Location;
            using (var child = Process.Start(start))
            {
                child.WaitForExit();
                Assert.Equal(0, child.ExitCode);
            }
        }
        #endregion

        #region temp saves
        [Fact]
        public void StoryTempDataIsWrittenAndReadBack()
        {
            var save = new StoryTempData("system_test_story_temp.bin");
            save.data_.chapter_ = 4;
            save.data_.part_ = 7;
            save.data_.read_index_ = 123;
            save.data_.version_ = 3;
            save.data_.tutorial_mode_read_index_ = -2;
            save.data_.bgm_name_ = "bgm06_Academy_standard";
            save.data_.me_vol_ = 80;
            Assert.True(save.Save());

            string path = Path.Combine(CRI.BindModule.installTargetPath, "system_test_story_temp.bin");
            // The file length equals dataSize exactly, so Save writes the fixed layout with no
            // header or trailer.
            Assert.Equal(save.dataSize, new FileInfo(path).Length);

            var load = new StoryTempData("system_test_story_temp.bin");
            Assert.True(load.Load());
            Assert.Equal(4, load.data_.chapter_);
            Assert.Equal(7, load.data_.part_);
            Assert.Equal(123, load.data_.read_index_);
            Assert.Equal((short)3, load.data_.version_);
            Assert.Equal((short)-2, load.data_.tutorial_mode_read_index_);
            Assert.Equal("bgm06_Academy_standard", load.data_.bgm_name_);
            // A name that was never set reads back as an empty string, not null.
            Assert.Equal(string.Empty, load.data_.me_name_);
            Assert.Equal(80, load.data_.me_vol_);
        }

        [Fact]
        public void TempSaveOfAnotherSizeIsIgnoredAndTheDefaultsStay()
        {
            string path = Path.Combine(CRI.BindModule.installTargetPath, "system_test_story_short.bin");
            // Four bytes do not match dataSize, so Load rejects the file and the -1 defaults stay
            // in place.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });

            var load = new StoryTempData("system_test_story_short.bin");
            Assert.False(load.Load());
            Assert.Equal(-1, load.data_.chapter_);
            Assert.Equal(-1, load.data_.part_);
        }

        [Fact]
        public void FixedSizeFieldsGiveTheFileLayout()
        {
            // Two ints and eleven shorts for the event flags; 4 * 7 + 2 * 2 + 128 * 2 for the story
            // temp file.
            Assert.Equal(32, StructConverter.GetDataSize(new SpecialEventTempData.Data()));
            Assert.Equal(288, StructConverter.GetDataSize(new StoryTempData.Data()));

            // A name longer than its width is cut to the width.
            var data = new StoryTempData.Data();
            data.bgm_name_ = new string('a', 200);
            StoryTempData.Data back;
            // Writes the struct to bytes and reads it back, and the 200-character name comes back
            // as 128 characters.
            StructConverter.SetBytes(out back, StructConverter.GetBytes(data));
            Assert.Equal(new string('a', 128), back.bgm_name_);
        }

        [Fact]
        public void StoryDataTakesOverAnOldTempFileOnlyWhenItHasAVersion()
        {
            // Uses the file name that StoryExternalData.Load picks up, so this save is the old
            // temp file it can take over.
            string temp_path = Path.Combine(CRI.BindModule.installTargetPath, "story_temp_main.bin");
            var temp = new StoryTempData("story_temp_main.bin");
            temp.data_.chapter_ = 2;
            temp.data_.part_ = 5;
            temp.data_.read_index_ = 40;
            temp.data_.tutorial_mode_read_index_ = 12;
            temp.data_.bgm_name_ = "bgm_story";
            temp.data_.version_ = 1;
            temp.Save();

            StoryExternalData ext = StoryExternalData.Instance;
            ext.Load(true);
            Assert.Equal(2, ext.data.chapter);
            Assert.Equal(5, ext.data.part);
            Assert.Equal("bgm_story", ext.data.bgm.name);
            // A tutorial read index forces the resume point.
            Assert.True(ext.data.forceReadIndex);
            Assert.Equal(12, ext.data.currentReadIndex);

            // Version 0 means no valid data: the file is deleted and the saved data is used.
            temp.data_.version_ = 0;
            temp.Save();
            // Clearing before the reload makes the -1 below prove that nothing came from the
            // version-0 file, rather than being left over from the first load.
            ext.ClearData();
            ext.Load(true);
            Assert.False(File.Exists(temp_path));
            Assert.Equal(-1, ext.data.chapter);
        }
        #endregion

        #region resume saves
        [Fact]
        public void ResumeSaveIsReadBackAndABackupIsRestoredOnce()
        {
            GurimoireExternalData ext = GurimoireExternalData.Instance;
            // The instance is shared, so it is cleared first to keep state from earlier tests out.
            ext.ClearData();
            ext.data.chapter = 3;
            ext.data.part = 9;
            ext.data.selectList.Add(2);
            ext.data.entryEnemyList.Add(new List<int> { 11, 12 });
            ext.Save();

            // The in-memory chapter is changed to 99, so reading 3 afterwards proves that Load
            // read the saved copy.
            ext.data.chapter = 99;
            ext.Load(true);
            Assert.Equal(3, ext.data.chapter);
            Assert.Equal(new List<int> { 2 }, ext.data.selectList);
            Assert.Equal(new List<int> { 11, 12 }, ext.data.entryEnemyList[0]);
            // A bookmark is found only for the saved chapter and part, 3 and 9.
            Assert.True(ext.IsExistBookmarkData(3, 9));
            Assert.False(ext.IsExistBookmarkData(0, 9));

            ext.BackupData();
            ext.data.chapter = 4;
            ext.RestoreData();
            Assert.Equal(3, ext.data.chapter);
            // A restore uses up the backup, which is why a second restore has nothing to apply.
            Assert.Null(ext.data.resume_backup);
            // Without a backup a second restore changes nothing.
            ext.data.chapter = 6;
            ext.RestoreData();
            Assert.Equal(6, ext.data.chapter);

            // After ClearData, a load gives the default -1, so the resume save written above is
            // not read back.
            ext.ClearData();
            ext.Load(true);
            Assert.Equal(-1, ext.data.chapter);
        }
        #endregion

        #region binder
        [Fact]
        public void BinderLoadsFilesFromABoundPackUntilItIsUnbound()
        {
            string pack = Path.Combine(CRI.BindModule.installTargetPath, "system_test_pack.cpk");
            // The pack is made as a directory under the install path, holding atlas/probe.bin.
            Directory.CreateDirectory(Path.Combine(pack, "atlas"));
            File.WriteAllBytes(Path.Combine(pack, "atlas", "probe.bin"), new byte[] { 7, 8, 9 });
            var mono = new GameObject("binder").AddComponent<ProbeBehaviour>();
            var binder = new CRI.BindModule();

            bool? bound = null;
            // The bind and the load are started in the same frame, and two frames are enough for
            // the file to be read.
            mono.StartCoroutine(binder.BindCpk(mono, CRI.BindModule.installTargetPath, "system_test_pack.cpk", false, ok => bound = ok));
            mono.StartCoroutine(binder.LoadFile(mono, "atlas/probe.bin"));
            RunFrames(2);

            Assert.True(bound);
            Assert.Equal(new byte[] { 7, 8, 9 }, binder.load_files["atlas/probe.bin"]);

            binder.RemoveFile("atlas/probe.bin");
            // Keeping only other.cpk unbinds the test pack, so the same file can no longer be
            // loaded.
            binder.RemoveBindExcept(new string[] { "other.cpk" });
            mono.StartCoroutine(binder.LoadFile(mono, "atlas/probe.bin"));
            RunFrames(2);
            Assert.False(binder.load_files.ContainsKey("atlas/probe.bin"));

            // A pack that is not there is reported and not recorded.
            mono.StartCoroutine(binder.BindCpk(mono, CRI.BindModule.installTargetPath, "system_test_missing.cpk", false, ok => bound = ok));
            RunFrames(1);
            Assert.False(bound);
            binder.Dispose();
        }

        [Fact]
        public void InstallCopiesEachFileReportsItAndCompletesOnce()
        {
            string server = Path.Combine(Path.GetTempPath(), "academy_system_test_server");
            Directory.CreateDirectory(Path.Combine(server, "story"));
            File.WriteAllText(Path.Combine(server, "story", "a.bin"), "A");
            File.WriteAllText(Path.Combine(server, "b.bin"), "B");
            var mono = new GameObject("install").AddComponent<ProbeBehaviour>();
            var binder = new CRI.BindModule();
            binder.SetInstallerSize(1);

            var installed = new List<string>();
            int complete = 0;
            binder.installed = name => installed.Add(name);
            binder.installComplete = () => complete++;
            var list = new List<CRI.BindModule.InstallPath> {
                new CRI.BindModule.InstallPath(server, "story/a.bin"),
                new CRI.BindModule.InstallPath(server, "missing.bin"),
                new CRI.BindModule.InstallPath(server, "b.bin"),
            };
            mono.StartCoroutine(binder.InstallRequest(mono, list));
            // isInstall is already true as soon as the coroutine starts, before any frame runs.
            Assert.True(binder.isInstall);
            RunFrames(6);

            // The missing file is skipped without being reported, and the other two are reported
            // in list order.
            Assert.Equal(new List<string> { "story/a.bin", "b.bin" }, installed);
            Assert.Equal(1, complete);
            Assert.False(binder.isInstall);
            // Progress ends at 100 once every entry in the list has been handled.
            Assert.Equal(100, binder.loading_progress);
            Assert.Equal("A", File.ReadAllText(Path.Combine(CRI.BindModule.installTargetPath, "story", "a.bin")));

            // An empty request still completes.
            mono.StartCoroutine(binder.InstallRequest(mono, new List<CRI.BindModule.InstallPath>()));
            RunFrames(1);
            Assert.Equal(2, complete);
        }
        #endregion
    }
}

// Stand-in for the game engine's scripting API (not the engine): the engine-side driver used by the host and by tests.
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ScriptingSystem
{
    public static class Engine
    {
        public const string MainConfigFileName = "MainConfig.ini";
        public const string ModuleConfigFileName = "ModuleConfig.ini";

        static readonly List<KeyValuePair<string, bool>> PendingLoads = new List<KeyValuePair<string, bool>>();
        static bool startedBefore;
        static MWorld pendingNewWorld;

        // Game time added each frame (MHelpers.Seconds and DeltaTime).
        public static float FixedStep = 1.0f / 30.0f;

        // Where MainConfig.ini and ModuleConfig.ini are read and written; defaults to the folder of
        // the running program (beside Host.exe).
        public static string ConfigDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public static LogicCore Core { get; private set; }

        public static Assembly GameAssembly { get; private set; }

        public static bool IsRunning { get; private set; }

        public static int FrameCount { get; private set; }

        // A server listens, or a client is connected or looks for LAN servers: the engine's frames
        // then go on in real time.
        public static bool IsNetworked
        {
            get { return MServer.IsListening || MClient.IsConnected || MClient.IsBroadcasting(); }
        }

        // Set by MHelpers.ShutdownApp / RestartApp / ChangeModule; the host then calls Shutdown.
        public static bool ShutdownRequested { get; internal set; }

        public static bool RestartRequested { get; internal set; }

        internal static bool InWorldTick;

        // Starts the game as the engine does: flags, the two config files, the LogicCore subclass of
        // the game assembly, Initialize, then WorldLoaded for the empty world that NewWorld made.
        public static void Start(Assembly gameAssembly, string[] args)
        {
            if (IsRunning)
            {
                Shutdown();
            }
            bool again = startedBefore;
            if (again)
            {
                ResetStandIn();
            }
            startedBefore = true;

            GameAssembly = gameAssembly;
            ShutdownRequested = false;
            RestartRequested = false;
            FrameCount = 0;
            PendingLoads.Clear();
            pendingNewWorld = null;

            bool dedicated = false;
            bool editor = false;
            List<string> flags = new List<string>();
            foreach (string arg in args ?? new string[0])
            {
                if (string.Equals(arg, "-dedicated", StringComparison.OrdinalIgnoreCase))
                {
                    dedicated = true;
                }
                else if (string.Equals(arg, "-editor", StringComparison.OrdinalIgnoreCase))
                {
                    editor = true;
                }
                else if (arg.Length > 0)
                {
                    flags.Add(arg);
                }
            }

            MConfigFile.MainConfig.Load(Path.Combine(ConfigDirectory, MainConfigFileName));
            MConfigFile.ModuleConfig.Load(Path.Combine(ConfigDirectory, ModuleConfigFileName));

            MHelpers.Dedicated = dedicated;
            MHelpers.GameApp = !editor;
            MHelpers.EditorMode = editor;
            MNxPhysics.SimulationStopped = editor;
            MHelpers.GameModuleName = MConfigFile.MainConfig.GetString("GameModule");
            MHelpers.GameModuleCommandLineFlags = string.Join(" ", flags.ToArray());
            MHelpers.ShowStats = MConfigFile.MainConfig.GetBool("ShowStats") || dedicated;
            MHelpers.Seconds = 0;
            MHelpers.DeltaTime = FixedStep;
            MHelpers.UnscaledDeltaTime = FixedStep;

            Type coreType = FindCoreType(gameAssembly);
            if (coreType == null)
            {
                throw new InvalidOperationException("No LogicCore subclass in " + gameAssembly.FullName);
            }
            if (again)
            {
                ClearStatics(GameTypes(gameAssembly));
                RunTypeInitializers(new Type[] { coreType }, null);
            }
            try
            {
                Core = (LogicCore)Activator.CreateInstance(coreType);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            if (again)
            {
                // A new engine process makes the game's statics on first use, with the settings
                // loaded and the logic core made; so they are made again here, not before.
                RunTypeInitializers(GameTypes(gameAssembly), coreType);
            }
            IsRunning = true;
            Core.Initialize();
            // The game's preferences follow the config files just read (in-process restarts too).
            Core.ReloadPreferences();

            if (pendingNewWorld == null && MWorld.AllWorlds.Count > 0)
            {
                pendingNewWorld = MWorld.AllWorlds[0];
            }
            RunPendingNewWorld();
        }

        static Type FindCoreType(Assembly assembly)
        {
            foreach (Type t in GameTypes(assembly))
            {
                if (t != null && !t.IsAbstract && typeof(LogicCore).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    return t;
                }
            }
            return null;
        }

        // Called by MWorld.NewWorld: the engine follows it with WorldLoaded (after Initialize, or
        // after the frame's TickApplication).
        internal static void WorldMadeNew(MWorld world)
        {
            pendingNewWorld = world;
        }

        static void RunPendingNewWorld()
        {
            MWorld world = pendingNewWorld;
            pendingNewWorld = null;
            if (world != null && Core != null)
            {
                Core.WorldLoaded(world);
            }
        }

        // One frame: advance time, TickApplication, then (except on a dedicated server) FrameRender,
        // where the game has the world PostRender, and so draws its dialogs.
        public static void Frame()
        {
            if (!IsRunning || Core == null)
            {
                return;
            }
            MHelpers.Seconds += FixedStep;
            MHelpers.DeltaTime = FixedStep;
            FrameCount++;
            MProfiler.CountFrame();
            Core.TickApplication();
            RunPendingNewWorld();
            RunPendingLoads();
            if (!IsRunning || Core == null)
            {
                return;
            }
            if (!MHelpers.IsDedicated())
            {
                Core.FrameRender();
                MGUISystem.UpdateMessageBox();
            }
            MInput.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && IsRunning && !ShutdownRequested; i++)
            {
                Frame();
            }
        }

        // Has the logic core load a map (LoadMap, then WorldLoaded), clears IsLoadingMap and gives
        // the loaded world. Asked for during a world tick, it runs when that frame's tick is over
        // (and gives null).
        public static MWorld LoadMap(string map, bool server)
        {
            if (Core == null)
            {
                return null;
            }
            if (InWorldTick)
            {
                PendingLoads.Add(new KeyValuePair<string, bool>(map, server));
                return null;
            }
            MWorld world = Core.LoadMap(map ?? "", server);
            if (world != null && Core != null)
            {
                Core.WorldLoaded(world);
                world.CompleteDeserialization();
            }
            MHelpers.IsLoadingMap = false;
            return world;
        }

        static void RunPendingLoads()
        {
            while (PendingLoads.Count > 0 && Core != null)
            {
                KeyValuePair<string, bool> load = PendingLoads[0];
                PendingLoads.RemoveAt(0);
                LoadMap(load.Key, load.Value);
            }
        }

        // ShutDown as the engine does; afterwards no frames run.
        public static void Shutdown()
        {
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;
            LogicCore core = Core;
            try
            {
                if (core != null)
                {
                    core.ShutDown();
                }
            }
            finally
            {
                Core = null;
                MClient.Disconnect();
                MServer.Disconnect();
            }
        }

        // Empties the stand-in's static state (every internal static ResetStatics() of this
        // library); Start then runs the game assembly's static initializers again.
        static void ResetStandIn()
        {
            foreach (Type t in typeof(Engine).Assembly.GetTypes())
            {
                if (t.IsGenericTypeDefinition)
                {
                    continue;
                }
                MethodInfo m = t.GetMethod("ResetStatics", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(null, null);
                }
            }
        }

        static Type[] GameTypes(Assembly gameAssembly)
        {
            try
            {
                return gameAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }

        // A new process starts with every static field at its default: the fields of a type with
        // no static initializer (one that sets only defaults is no code at all) are cleared here;
        // the others are set again by their initializers.
        static void ClearStatics(Type[] types)
        {
            foreach (Type t in types)
            {
                if (t == null || t.IsGenericTypeDefinition || t.TypeInitializer != null)
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral)
                    {
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                }
            }
        }

        // Field initializers first, then explicit static constructors (which may make objects
        // whose constructors set other types' statics); as on first use, the types a static
        // initializer uses get theirs run before it.
        static void RunTypeInitializers(Type[] types, Type skip)
        {
            types = Array.FindAll(types, t => t != null && (t.Attributes & TypeAttributes.BeforeFieldInit) != 0)
                .Concat(Array.FindAll(types, t => t != null && (t.Attributes & TypeAttributes.BeforeFieldInit) == 0)).ToArray();
            HashSet<Type> done = new HashSet<Type>();
            if (skip != null)
            {
                done.Add(skip);
            }
            foreach (Type t in types)
            {
                RunTypeInitializer(t, done);
            }
        }

        static void RunTypeInitializer(Type t, HashSet<Type> done)
        {
            if (t == null || t.IsGenericTypeDefinition || t.TypeInitializer == null || !done.Add(t))
            {
                return;
            }
            MethodBody body = t.TypeInitializer.GetMethodBody();
            byte[] il = body != null ? body.GetILAsByteArray() : new byte[0];
            for (int i = 0; i + 4 < il.Length; i++)
            {
                // ldsfld, ldsflda, stsfld, call, newobj and a field or method token after them.
                byte op = il[i];
                if (op != 0x7E && op != 0x7F && op != 0x80 && op != 0x28 && op != 0x73)
                {
                    continue;
                }
                MemberInfo used = null;
                try
                {
                    used = t.Module.ResolveMember(BitConverter.ToInt32(il, i + 1));
                }
                catch (ArgumentException)
                {
                }
                Type owner = used != null ? used.DeclaringType : null;
                if (owner != null && owner != t && owner.Assembly == t.Assembly)
                {
                    RunTypeInitializer(owner, done);
                }
            }
            try
            {
                t.TypeInitializer.Invoke(null, null);
            }
            catch (TargetInvocationException)
            {
            }
        }
    }
}

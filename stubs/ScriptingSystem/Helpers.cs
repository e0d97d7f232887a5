// Stand-in for the game engine's scripting API (not the engine): engine helper calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ScriptingSystem
{
    public static partial class MHelpers
    {
        public const float HALFPI = (float)(Math.PI / 2.0);
        public const float HALF_PI = HALFPI;
        public const int TICK_RATE = 30;
        public const string RealityBuildVersion = "1.0";

        public static Random random = new Random(1);

        // Game time; the engine advances it by its fixed step each frame.
        public static float Seconds;
        public static float DeltaTime;
        public static float UnscaledDeltaTime;
        public static float SpeedScale = 1.0f;

        public static bool EditorMode;
        public static bool IsLoadingMap;
        public static bool ShowStats;
        public static float PlaybackTime;

        public static string GameModuleName = "";
        public static string GameModuleCommandLineFlags = "";

        internal static bool GameApp = true;
        internal static bool Dedicated;

        public static uint FullBrightColor
        {
            get { return 0xFFFFFFFF; }
        }

        public static MVector NullVector
        {
            get { return new MVector(0, 0, 0); }
        }

        public static MVector VectorUp
        {
            get { return new MVector(0, 1, 0); }
        }

        public static MVector VectorDown
        {
            get { return new MVector(0, -1, 0); }
        }

        public static MVector VectorRight
        {
            get { return new MVector(1, 0, 0); }
        }

        public static MVector VectorLeft
        {
            get { return new MVector(-1, 0, 0); }
        }

        public static MVector VectorForward
        {
            get { return new MVector(0, 0, 1); }
        }

        public static MMatrix IdentityMatrix
        {
            get { return new MMatrix(); }
        }

        // A random unit vector.
        public static MVector RandomVector
        {
            get
            {
                MVector v = new MVector((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
                if (v.Length() < 1e-4f)
                {
                    return new MVector(0, 1, 0);
                }
                return v.Normalized();
            }
        }

        // Each component random in [-x, x], [-y, y], [-z, z].
        public static MVector GetRandomVector(float x, float y, float z)
        {
            return new MVector(((float)random.NextDouble() * 2 - 1) * x, ((float)random.NextDouble() * 2 - 1) * y, ((float)random.NextDouble() * 2 - 1) * z);
        }

        public static bool IsGameApp()
        {
            return GameApp;
        }

        public static bool IsDedicated()
        {
            return Dedicated;
        }

        public static bool IsPlayback()
        {
            return MClient.IsPlayback;
        }

        public static bool IsRecording()
        {
            return MClient.IsRecording;
        }

        public static bool VideoActivelyRecording()
        {
            return false;
        }

        public static float GetAbsoluteSeconds()
        {
            return Seconds;
        }

        // ---- colours (packed ARGB)

        public static uint ColorFromRGBA(int r, int g, int b, int a)
        {
            return ((uint)(a & 0xFF) << 24) | ((uint)(r & 0xFF) << 16) | ((uint)(g & 0xFF) << 8) | (uint)(b & 0xFF);
        }

        public static uint ColorSetAlpha(uint color, int alpha)
        {
            return (color & 0x00FFFFFF) | ((uint)(alpha & 0xFF) << 24);
        }

        public static uint ColorFromFloatColor(MFloatColor color)
        {
            return color.ToARGB();
        }

        // x, y, z as red, green, blue in 0..1; opaque.
        public static uint ColorFromVector(MVector color)
        {
            return new MFloatColor(color.x, color.y, color.z, 1).ToARGB();
        }

        // ---- angles

        public static float Deg2Rad(float degrees)
        {
            return degrees * (float)Math.PI / 180.0f;
        }

        public static float Rad2Deg(float radians)
        {
            return radians * 180.0f / (float)Math.PI;
        }

        // Yaw of a direction in degrees (0 along +Z, 90 along +X), as MVector.MakeDirection takes it.
        public static float GetYawFromDir(MVector dir)
        {
            return Rad2Deg((float)Math.Atan2(dir.x, dir.z));
        }

        // Pitch of a direction in degrees (positive looks down), as MVector.MakeDirection takes it.
        public static float GetPitchFromDir(MVector dir)
        {
            float l = dir.Length();
            if (l < 1e-12f)
            {
                return 0;
            }
            return Rad2Deg((float)-Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, dir.y / l))));
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static MVector Lerp(MVector a, MVector b, float t)
        {
            return a + (b - a) * t;
        }

        // ---- output and the application

        public static void Printf(string text)
        {
            Console.WriteLine(text);
        }

        public static void DoSeriousWarning(string text)
        {
            Console.WriteLine("WARNING: " + text);
        }

        public static void PrintStats()
        {
            int actors = 0;
            foreach (MWorld world in MWorld.AllWorlds)
            {
                actors += world.MActors.Count;
            }
            float frames = MProfiler.GetNumFrames();
            Console.WriteLine("Stats: time " + Seconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                + "s, frame " + (MProfiler.GetTotalMS() / frames).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                + " ms, actors " + actors);
            MProfiler.Update();
        }

        // Asks the host to stop after this frame (ShutDown, then exit).
        public static void ShutdownApp()
        {
            Engine.ShutdownRequested = true;
        }

        // Asks the host to shut down and start again.
        public static void RestartApp()
        {
            Engine.RestartRequested = true;
            Engine.ShutdownRequested = true;
        }

        public static bool ShouldRestartOnGameWin()
        {
            return false;
        }

        public static bool ShouldConnectToHost()
        {
            return false;
        }

        // Restarts with another game module (written to the main config).
        public static void ChangeModule(string moduleName)
        {
            MConfigFile.MainConfig.SetString("GameModule", moduleName);
            RestartApp();
        }

        public static ArrayList ReturnAllLocalizedTexts()
        {
            return new ArrayList();
        }

        // ---- plain engine calls with nothing to do here

        public static void UpdateEngine(MCamera camera)
        {
        }

        public static void EnableFramerateCap(int framesPerSecond)
        {
        }

        public static void SetViewportZ(float minZ, float maxZ)
        {
        }

        public static void TakeScreenshot()
        {
        }

        public static void StopVideo()
        {
        }

        public static void AddToVideo()
        {
        }

        public static float GlobalVolume = 1.0f;

        public static void SetGlobalVolume(float volume)
        {
            GlobalVolume = volume;
        }

        public static void SetLoadingBarStatus(MWorld world, float percent, string status)
        {
        }

        public static int GetAvailableTextureMem()
        {
            return 512;
        }

        // ---- actors by class name

        // A new actor of the named class (with or without namespace) in world, or null.
        public static MActor CreateActor(MWorld world, string className)
        {
            Type type = FindActorType(className);
            if (type == null)
            {
                return null;
            }
            return MWorld.Instantiate(type, world);
        }

        internal static Type FindActorType(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            className = className.Trim();
            List<Assembly> assemblies = new List<Assembly>();
            if (Engine.GameAssembly != null)
            {
                assemblies.Add(Engine.GameAssembly);
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assemblies.Contains(a))
                {
                    assemblies.Add(a);
                }
            }
            foreach (Assembly a in assemblies)
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t == null || t.IsAbstract || !typeof(MActor).IsAssignableFrom(t))
                    {
                        continue;
                    }
                    if (t.FullName == className || t.Name == className)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        // ---- media files

        // The media roots: MainConfig's SearchPath, relative to the working folder and to the config folder.
        internal static List<string> SearchRoots()
        {
            string path = NormalizePath(MConfigFile.MainConfig.GetString("SearchPath")).TrimEnd('/');
            if (path.Length == 0)
            {
                path = ".";
            }
            List<string> roots = new List<string>();
            roots.Add(ResolveCase(path));
            if (!Path.IsPathRooted(path))
            {
                string beside = ResolveCase(NormalizePath(Engine.ConfigDirectory).TrimEnd('/') + "/" + path);
                if (Directory.Exists(beside) && Path.GetFullPath(beside) != Path.GetFullPath(roots[0]))
                {
                    roots.Add(beside);
                }
            }
            return roots;
        }

        // A path as given (any letter case); a relative one that isn't there is tried in the config folder.
        internal static string ResolveMediaPath(string path)
        {
            string found = ResolveCase(path);
            if (found.Length == 0 || File.Exists(found) || Directory.Exists(found) || Path.IsPathRooted(found))
            {
                return found;
            }
            string beside = ResolveCase(NormalizePath(Engine.ConfigDirectory).TrimEnd('/') + "/" + found);
            if (File.Exists(beside) || Directory.Exists(beside))
            {
                return beside;
            }
            return found;
        }

        internal static string NormalizePath(string path)
        {
            return (path ?? "").Replace('\\', '/');
        }

        // Finds a media file as given, or in folder under the module and the search path (any depth,
        // any letter case). On success fileName becomes the found path in the engine's form, with '\'
        // between its parts.
        public static bool findMedia(ref string fileName, string folder)
        {
            if (!FindFile(ref fileName, folder))
            {
                return false;
            }
            fileName = fileName.Replace('/', '\\');
            return true;
        }

        internal static bool FindFile(ref string fileName, string folder)
        {
            string name = NormalizePath(fileName).Trim();
            if (name.Length == 0)
            {
                return false;
            }
            string found = ResolveMediaPath(name);
            if (File.Exists(found))
            {
                fileName = found;
                return true;
            }
            string justName = Path.GetFileName(name);
            List<string> places = new List<string>();
            foreach (string root in SearchRoots())
            {
                if (GameModuleName.Length > 0)
                {
                    places.Add(root + "/" + GameModuleName + "/" + folder);
                    places.Add(root + "/" + GameModuleName);
                }
                places.Add(root + "/" + folder);
                places.Add(root);
            }
            foreach (string place in places)
            {
                string dir = ResolveCase(place);
                if (dir == null || !Directory.Exists(dir))
                {
                    continue;
                }
                string direct = ResolveCase(dir + "/" + name);
                if (direct != null && File.Exists(direct))
                {
                    fileName = direct;
                    return true;
                }
                string deep = SearchTree(dir, justName, 6);
                if (deep != null)
                {
                    fileName = deep;
                    return true;
                }
            }
            return false;
        }

        static string SearchTree(string dir, string name, int depth)
        {
            try
            {
                foreach (string f in Directory.GetFiles(dir))
                {
                    if (string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return NormalizePath(f);
                    }
                }
                if (depth <= 0)
                {
                    return null;
                }
                foreach (string d in Directory.GetDirectories(dir))
                {
                    string r = SearchTree(d, name, depth - 1);
                    if (r != null)
                    {
                        return r;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }

        // The existing path that matches path ignoring letter case, or path itself.
        internal static string ResolveCase(string path)
        {
            path = NormalizePath(path);
            if (path.Length == 0 || File.Exists(path) || Directory.Exists(path))
            {
                return path;
            }
            string current = path.StartsWith("/") ? "/" : "";
            foreach (string part in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string candidate = JoinPath(current, part);
                string parent = current.Length == 0 ? "." : current;
                if (!File.Exists(candidate) && !Directory.Exists(candidate) && Directory.Exists(parent))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(parent))
                    {
                        string entryName = Path.GetFileName(entry);
                        if (string.Equals(entryName, part, StringComparison.OrdinalIgnoreCase))
                        {
                            candidate = JoinPath(current, entryName);
                            break;
                        }
                    }
                }
                current = candidate;
            }
            return current;
        }

        static string JoinPath(string a, string b)
        {
            if (a.Length == 0)
            {
                return b;
            }
            return a.EndsWith("/") ? a + b : a + "/" + b;
        }

        // Files directly in path ending with extension. mode 0: name without extension,
        // 1: name with extension, 2: full path, 3: full path without extension.
        public static ArrayList EnumerateFiles(string path, string extension, int mode)
        {
            ArrayList list = new ArrayList();
            string dir = ResolveMediaPath(NormalizePath(path).TrimEnd('/'));
            if (dir.Length == 0 || !Directory.Exists(dir))
            {
                return list;
            }
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string f in files)
            {
                string name = Path.GetFileName(f);
                if (!string.IsNullOrEmpty(extension) && !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string full = NormalizePath(f);
                switch (mode)
                {
                    case 0: list.Add(Path.GetFileNameWithoutExtension(name)); break;
                    case 1: list.Add(name); break;
                    case 2: list.Add(full); break;
                    default: list.Add(full.Substring(0, full.Length - Path.GetExtension(full).Length)); break;
                }
            }
            return list;
        }

        // Folders directly in path. mode 0 or 1: folder name; 2 or 3: full path ending with '/'.
        public static ArrayList EnumerateDirectories(string path, int mode)
        {
            ArrayList list = new ArrayList();
            string dir = ResolveMediaPath(NormalizePath(path).TrimEnd('/'));
            if (dir.Length == 0 || !Directory.Exists(dir))
            {
                return list;
            }
            string[] dirs = Directory.GetDirectories(dir);
            Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
            foreach (string d in dirs)
            {
                string full = NormalizePath(d);
                if (mode <= 1)
                {
                    list.Add(Path.GetFileName(full));
                }
                else
                {
                    list.Add(full + "/");
                }
            }
            return list;
        }

        // A scene fits the module unless its root element names another one (Module="...").
        public static bool IsCompatibleWithGameModule(string mapFile, string moduleName)
        {
            string path = mapFile;
            if (!FindFile(ref path, "Maps"))
            {
                return false;
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(path))
                {
                    if (reader.MoveToContent() != XmlNodeType.Element)
                    {
                        return true;
                    }
                    string module = reader.GetAttribute("Module");
                    return string.IsNullOrEmpty(module) || string.Equals(module, moduleName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (XmlException)
            {
                return false;
            }
        }

        internal static void ResetStatics()
        {
            random = new Random(1);
            Seconds = 0;
            DeltaTime = 0;
            UnscaledDeltaTime = 0;
            SpeedScale = 1.0f;
            EditorMode = false;
            IsLoadingMap = false;
            ShowStats = false;
            PlaybackTime = 0;
            GameModuleName = "";
            GameModuleCommandLineFlags = "";
            GameApp = true;
            Dedicated = false;
            GlobalVolume = 1.0f;
        }
    }
}
